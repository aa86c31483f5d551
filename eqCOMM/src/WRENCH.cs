/*
 * Declares three int-backed enums of mode, fitting and coefficient-type codes. It also declares a
 * field-only class holding paired integer arrays, two flags, a maximum torque and a preset length.
 */
namespace eqCOMM
{
    public enum SMODE:int
    {
        PEAK, 		//0
        TRACK,		//1
        fPEAK,		//2
        ANGLE,		//3
        oSTEP,		//4
        PAL,		//5
        QCt,		//6
        QC,			//7
        TTY,		//8
        QCRT,		//9
    }

    public enum FITTING : int
    {
        SINGLE1,
        CURVE3,
        CURVE3MORE,
        /// <summary>
        /// Members after NUAGE2 count on from 0x20, so NUAGE2CHANGE is 0x21 and NUAGE3CHANGE is
        /// 0x22.
        /// </summary>
        NUAGE2 = 0x20,
        NUAGE2CHANGE,
        NUAGE3CHANGE,
        NONE = 255
    }

    /// <summary>
    /// Values are grouped by their high nibble, with the low nibble numbering members within a
    /// group; for example, TorqLinearCW is 0x31 and TorqCurveCCW is 0x34.
    /// </summary>
    public enum KTYPE : int
    {
        None = 0x00,
        PreAngle = 0x10,
        AngleK = 0x11,
        AngleCompK = 0x21,
        TorqLinearCW = 0x31,
        TorqLinearCCW = 0x32,
        TorqCurveCW = 0x33,
        TorqCurveCCW = 0x34,
        TorqNuCW  = 0x41,
        TorqNuCCW  = 0x42,
        TorqNuChangeHead2 = 0x43,
        TorqNuChangeHead3 = 0x44,
        TorqNuChangeHeadCCW = 0x45
    }

    public class WRENCH
    {
        public int[] k0 = new int[2];
        public int[] k1 = new int[2];
        public int[] k2 = new int[2];
        public int[] k3 = new int[2];
        public int fixP;
        public bool nuGage = false;
        public bool changeHead = false;
        public int angleFix;
        public int[] nk0 = new int[2];
        public int[] nk1 = new int[2];
        public int[] nk2 = new int[2];
        public int[] nk3 = new int[2];
        public int[] nk4 = new int[2];
        public int[] nk5 = new int[2];
        public int[] nk6 = new int[2];
        public int[] nk7 = new int[2];
        public double maxTorq;
		public int[]	ch = new int[3];
		public int[] 	nch = new int[3];
        public int[] KA = new int[4];
		
        /// <summary>
        /// A fixed initial value; nothing in this class derives it from the arrays.
        /// </summary>
        public int length = 1306;
    }
}
