/*
 * NumericUpDown variant whose edit text is shown and parsed as hexadecimal with a 0x prefix.
 */
using System;
using System.Windows.Forms;

namespace eqCOMM
{
    ///<summary>
    ///http://msdn.microsoft.com/en-us/library/system.windows.forms.numericupdown(v=vs.80).aspx
    ///</summary>
    public class HexUpDown : NumericUpDown
    {
        public HexUpDown()
        {
            Hexadecimal = true;
        }

        /// <summary>
        /// Parses the text as base 16 after dropping a leading 0x, clamps it to Minimum..Maximum
        /// and stores it. Text that fails to parse or exceeds Int32 is swallowed, so Value keeps
        /// its old number and the text is then redrawn from it.
        /// </summary>
        protected override void ValidateEditText()
        {
            try
            {
                string hexText = Text;
                if (!String.IsNullOrEmpty(hexText))
                {
                    if (hexText.StartsWith("0x"))
                        hexText = hexText.Substring(2);
                    decimal val = Convert.ToDecimal(Convert.ToInt32(hexText, 16));
                    val = Math.Max(val, Minimum);
                    val = Math.Min(val, Maximum);
                    Value = val;
                }
            }
            catch
            {
            }

            this.UserEdit = false;
            UpdateEditText();
        }

        protected override void UpdateEditText()
        {
            int val = Convert.ToInt32(Value);
            // X4 pads to at least four digits, so Value 255 shows as 0x00FF.
            this.Text = "0x" + val.ToString("X4");
        }
    }
}
