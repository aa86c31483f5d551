/*
 * Holds ten device and transfer status flags packed into bits 0 to 9 of one private uint, plus an
 * untyped Tag and an integer type.
 */
namespace eqCOMM
{
    public class QPACKET
    {
        private uint f = 0;
        public object Tag;
        public int type;
        public bool deviceFound
        {
            get { return bs(0); }
            set { bs(0, value); }
        }
        public bool deviceRemoved
        {
            get { return bs(1); }
            set { bs(1, value); }
        }
        public bool measured
        {
            get { return bs(2); }
            set { bs(2, value); }
        }
        public bool deviceInserted
        {
            get { return bs(3); }
            set { bs(3, value); }
        }
        public bool uploadHistory
        {
            get { return bs(4); }
            set { bs(4, value); }
        }
        public bool tftpUPA
        {
            get { return bs(5); }
            set { bs(5, value); }
        }
        public bool drainChart
        {
            get { return bs(6); }
            set { bs(6, value); }
        }
        public bool drainTFTChart
        {
            get { return bs(7); }
            set { bs(7, value); }
        }
        public bool deviceInfoLoaded
        {
            get { return bs(8); }
            set { bs(8, value); }
        }
        public bool uploadHistory3
        {
            get { return bs(9); }
            set { bs(9, value); }
        }
        private bool bs(int bit)
        { return ((f & (1 << bit)) > 0); }
        /// <summary>
        /// Sets the bit with OR, or clears it with AND of the inverted mask, leaving the other
        /// flags untouched. Starting from f = 0, measured = true gives f = 4, then deviceFound =
        /// true gives f = 5, and measured = false gives f = 1.
        /// </summary>
        private void bs(int bit, bool set)
        {
            f = (set == true) ? f | (uint)(1 << bit) : f & (uint)~(1 << bit);
        }
    }
}
