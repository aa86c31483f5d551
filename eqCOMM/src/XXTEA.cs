using System;

namespace eqCommon
{
    /// <summary>
    /// Frame encoding of the encrypted protocol (URTR.encCmd / runCmdEx): XXTEA over little-endian
    /// 32-bit words with a 16-byte key; the output is exactly as long as the input, which must be
    /// a multiple of 4 bytes and at least 8.
    /// </summary>
    public class XXTEA
    {
        private const uint DELTA = 0x9E3779B9;

        /// <summary>
        /// Turns the tool's rotKey into the 16-byte key: word i is rotKey rotated left by 8i+3
        /// bits and mixed with i times DELTA.
        /// </summary>
        public static byte[] rotKey(int key)
        {
            byte[] res = new byte[16];
            uint k = (uint)key;
            for (int i = 0; i < 4; i++)
            {
                int r = 8 * i + 3;
                uint w = ((k << r) | (k >> (32 - r))) ^ (DELTA * (uint)(i + 1));
                Array.Copy(BitConverter.GetBytes(w), 0, res, 4 * i, 4);
            }
            return res;
        }

        /// <summary>
        /// Scrambles the bytes behind the salt byte b[0], each with the byte before it: forward
        /// (true) before encryption, and backward (false) to undo it after decryption.
        /// </summary>
        public static void ranXor(byte[] b, bool forward)
        {
            if (forward)
            {
                for (int i = 1; i < b.Length; i++)
                    b[i] ^= (byte)(b[i - 1] + i);
            }
            else
            {
                for (int i = b.Length - 1; i > 0; i--)
                    b[i] ^= (byte)(b[i - 1] + i);
            }
        }

        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            uint[] v = toWords(data);
            uint[] k = toWords(key);
            int n = v.Length;
            if (n > 1)
            {
                uint z = v[n - 1], y, sum = 0;
                for (int rounds = 6 + 52 / n; rounds > 0; rounds--)
                {
                    sum += DELTA;
                    uint e = (sum >> 2) & 3;
                    for (int p = 0; p < n; p++)
                    {
                        y = v[(p + 1) % n];
                        z = v[p] += mx(sum, y, z, p, e, k);
                    }
                }
            }
            return toBytes(v);
        }

        public static byte[] Decrypt(byte[] data, byte[] key)
        {
            uint[] v = toWords(data);
            uint[] k = toWords(key);
            int n = v.Length;
            if (n > 1)
            {
                int rounds = 6 + 52 / n;
                uint y = v[0], z, sum = (uint)rounds * DELTA;
                for (; rounds > 0; rounds--)
                {
                    uint e = (sum >> 2) & 3;
                    for (int p = n - 1; p >= 0; p--)
                    {
                        z = v[(p + n - 1) % n];
                        y = v[p] -= mx(sum, y, z, p, e, k);
                    }
                    sum -= DELTA;
                }
            }
            return toBytes(v);
        }

        private static uint mx(uint sum, uint y, uint z, int p, uint e, uint[] k)
        {
            return (((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (k[(p & 3) ^ e] ^ z));
        }

        private static uint[] toWords(byte[] b)
        {
            uint[] w = new uint[b.Length / 4];
            for (int i = 0; i < w.Length; i++)
                w[i] = BitConverter.ToUInt32(b, 4 * i);
            return w;
        }

        private static byte[] toBytes(uint[] w)
        {
            byte[] b = new byte[w.Length * 4];
            for (int i = 0; i < w.Length; i++)
                Array.Copy(BitConverter.GetBytes(w[i]), 0, b, 4 * i, 4);
            return b;
        }
    }
}
