/*
 * Builds a fixed-size modal notice whose centred label fills the space above a bottom-docked OK
 * button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BrisaLix
{
    /// <summary>
    /// A notice shown as a dialog: the message and an OK button that closes it.
    /// </summary>
    public class fMessage : Form
    {
        public fMessage(string message)
        {
            Label lbMessage = new Label();
            Button btnOK = new Button();
            lbMessage.Text = message;
            lbMessage.Dock = DockStyle.Fill;
            lbMessage.TextAlign = ContentAlignment.MiddleCenter;
            btnOK.Text = "OK";
            btnOK.Dock = DockStyle.Bottom;
            // The OK result closes the form when it is shown with ShowDialog, with no click
            // handler needed.
            btnOK.DialogResult = DialogResult.OK;
            // Controls added later are docked first, so the button takes the bottom strip before
            // the label fills the rest.
            this.Controls.Add(lbMessage);
            this.Controls.Add(btnOK);
            this.AcceptButton = btnOK;
            this.ClientSize = new Size(420, 120);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Message";
        }
    }
}
