using System;
using System.Text;

namespace Garverio.OLE.Cryptography
{
    /// <summary>
    /// Decodes the passwords that the Hotel stores: "Shl" texts have each character shifted left
    /// one bit; Base64 texts hold the password's UTF-8 bytes.
    /// </summary>
    public static class SimpleEncrypter
    {
        public static string DecryptShl(string encrypted)
        {
            var clear = new StringBuilder();
            foreach (char c in encrypted ?? "")
                clear.Append((char)(c >> 1));
            return clear.ToString();
        }

        /// <summary>"" or a text that is not Base64 gives "".</summary>
        public static string DecryptBase64(this string encrypted)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(encrypted ?? ""));
            }
            catch (FormatException)
            {
                return "";
            }
        }
    }
}
