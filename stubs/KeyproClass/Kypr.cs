// Stand-in for the vendor's USB-dongle library, which can't be had here; no dongle exists either.
// Keypro always answers a non-zero "not found" code, so the licence check stays in force.
namespace KeyproClass
{
    public class Kypr
    {
        public const ushort NOT_FOUND = 3;

        public ushort Keypro(int cmd, ref ushort list, ref uint memu, ref uint memp, ref ushort maxProd,
            ref ushort maxDevId, ref ushort prod, ref ushort devId, byte[] memory)
        {
            return NOT_FOUND;
        }
    }
}
