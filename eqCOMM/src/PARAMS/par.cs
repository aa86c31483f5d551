using System;
using System.Linq;
using eqCOMM;

namespace PARAMS
{
	public class PAR
	{
		/// <summary>
		/// Writes today's date as the tool's calibration date.
		/// </summary>
		public static bool setCalibrationDate(ref RCVREC dd)
		{
			DateTime dt = DateTime.Today;
			return setCalibrationDate(ref dd, dt.Day | (dt.Month << 5) | ((dt.Year - 2000) << 9));
		}

		/// <summary>
		/// Writes the packed date (day, month &lt;&lt; 5, (year - 2000) &lt;&lt; 9) to the two bytes
		/// at 0x38 of the fixed memory. It is true when the tool echoes them, and calDate then
		/// holds the date.
		/// </summary>
		public static bool setCalibrationDate(ref RCVREC dd, int date)
		{
			if (dd == null) return false;
			byte[] val = BitConverter.GetBytes((ushort)date);
			byte[] rec = COMMS.accParam2(ref dd, 0, 0x38, val.Length, val);
			if (rec == null || !val.SequenceEqual(rec)) return false;
			dd.calDate = (uint)(ushort)date;
			return true;
		}

		/// <summary>
		/// The 4 little-endian bytes of a decimal serial number. It returns 0, -1 for a value above
		/// 4294967295, -2 for text longer than 10 digits, or -3 for text that is not a number.
		/// </summary>
		public static int stringToSerial(int pVER, string text, out byte[] bytes)
		{
			bytes = null;
			text = (text ?? "").Trim();
			if (text.Length > 10) return -2;
			if (text.Length == 0 || !text.All(char.IsDigit)) return -3;
			ulong val = ulong.Parse(text);
			if (val > uint.MaxValue) return -1;
			bytes = BitConverter.GetBytes((uint)val);
			return 0;
		}
	}
}
