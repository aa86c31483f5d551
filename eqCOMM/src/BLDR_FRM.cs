/*
 * Field-only record with an address, three length fields and a 288-byte data buffer.
 */
namespace eqCOMM
{
    public class BLDR_FRM
    {
        public int addr;
        public int len;
        public int dLen;
        public int szFrame;
        public byte[] data = new byte[288];
    }
}
