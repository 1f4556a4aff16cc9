using System.Text;

namespace Garverio.IO.Cryptography
{
    /// <summary>Standard CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320).</summary>
    public static class CRC32
    {
        private static readonly uint[] Table = BuildTable();

        private static uint[] BuildTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        /// <summary>The CRC-32 of the bytes, with the final XOR.</summary>
        public static uint ComputeMasked(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFF;
        }

        /// <summary>The CRC-32 of the text's UTF-8 bytes, as a signed int.</summary>
        public static int Compute(string text)
        {
            return unchecked((int)ComputeMasked(Encoding.UTF8.GetBytes(text ?? "")));
        }
    }
}
