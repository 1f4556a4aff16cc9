/*
 * Holds a card's raw id bytes and turns them into numbers: either a big-endian long, or a CRC32 of
 * a copy of the bytes with each nibble bit-reversed. Bytes starts empty, and Reset restores that
 * state.
 */
using Garverio.IO.Cryptography;
using System;

namespace Garverio.LaserSol.Metadata
{
    public class TransponderId
    {
        public TransponderId()
        {
            Bytes = new byte[0];
        }

        public byte[] Bytes { get; set; }

        internal void Reset()
        {
            Bytes = new byte[0];
        }

        /// <summary>
        /// Reads Bytes as a big-endian unsigned number, so {0x01, 0x02} gives 0x0102 = 258. Null or
        /// empty Bytes gives 0. With more than eight bytes, C# takes shifts above 63 modulo 64, so
        /// the high bytes land on the same positions as lower ones.
        /// </summary>
        public long GetIntValue()
        {
            long cardId = 0;

            if (Bytes != null && Bytes.Length > 0)
            {
                for (int idx = 0; idx < Bytes.Length; idx++)
                {
                    long value = Bytes[idx];
                    int bytesShift = (Bytes.Length - 1 - idx) * 8;

                    value <<= bytesShift;

                    cardId += value;
                }
            }
            return cardId;
        }
     
        #region Card Reading GERI compatibility

        private bool IsBitSet(byte b, int pos)
        {
            return (b & (1 << pos)) != 0;
        }

        /// <summary>
        /// Reverses the four low bits, so 0x1 (0001) becomes 0x8 (1000) and 0x3 becomes 0xC. Any
        /// higher bits of value are ignored.
        /// </summary>
        private byte TranscodeHalfByte(byte value)
        {
            byte geriByte = 0x00;

            for (int i = 0; i < 4; i++)
            {
                bool bit = IsBitSet(value, i);
                geriByte |= (byte)((bit == true ? 1 : 0) << (3 - i));
            }

            return geriByte;
        }

        /// <summary>
        /// Uses the plain encoding, with no substitution of unsupported codes.
        /// </summary>
        public int GetHalfByteEncoding()
        {
            return GetHalfByteEncoding(false);
        }

        /// <summary>
        /// Bit-reverses each byte's two nibbles in place, so 0x12 becomes 0x84. With
        /// geriBugCompatibility, a result listed in GERI_UNSUPPORTED_CODES is replaced by
        /// GERI_UNSUPPORTED_ENCODING_CODE, so 0x84 becomes 0x3F. The method returns
        /// CRC32.ComputeMasked over the resulting array, cast to int. Null Bytes are hashed as an
        /// empty array.
        /// </summary>
        public int GetHalfByteEncoding(bool geriBugCompatibility)
        {
            byte[] geriBytes = new byte[this.Bytes != null ? this.Bytes.Length : 0];

            if (this.Bytes != null && this.Bytes.Length > 0)
            {
                for (int i = 0; i < this.Bytes.Length; i++)
                {
                    byte originalByte = this.Bytes[i];
                    byte leftHalfByte = (byte)((originalByte & 0xF0) >> 4);
                    byte rightHalfByte = (byte)(originalByte & 0x0F);

                    byte leftHalfDecoded = (byte)(TranscodeHalfByte(leftHalfByte) << 4);
                    byte rightHalfDecoded = TranscodeHalfByte(rightHalfByte);

                    byte geriByte = (byte)(leftHalfDecoded + rightHalfDecoded);

                    if (geriBugCompatibility)
                    {
                        if (Array.IndexOf(GERI_UNSUPPORTED_CODES, geriByte) >= 0)
                        {
                            geriByte = GERI_UNSUPPORTED_ENCODING_CODE;
                        }
                    }

                    geriBytes[i] = geriByte;
                }
            }

            return (int)Garverio.IO.Cryptography.CRC32.ComputeMasked(geriBytes);
        }

        //BADCODES IN GERI ENCODING TABLE
        static readonly byte[] GERI_UNSUPPORTED_CODES = new byte[]
            { 0x80, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x8A, 0x8B, 0x8C, 0x8E, 0x91, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98,
            0x99, 0x9A, 0x9B, 0x9C, 0x9E, 0x9F};
        static readonly byte GERI_UNSUPPORTED_ENCODING_CODE = 0x3F;

        #endregion
    }
}
