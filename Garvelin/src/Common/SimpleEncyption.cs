/*
 * Turns strings into Base64 text with DES under one fixed static key and IV, and back again: UTF-8
 * bytes in, Base64 out. Because the key and IV never change, equal inputs always give equal
 * outputs. Decrypt only reads text made by Encrypt with these same arrays.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Garvelin.Common
{
    public static class SimpleEncyption
    {
        /// <summary>
        /// Both arrays are 8 bytes, the key and block size DES expects.
        /// </summary>
        private static readonly byte[] _key = {0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88};
        private static readonly byte[] _IV = {0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0};
        [NotNull]
        public static string Decrypt([CanBeNull] string data)
        {
            // Null or empty input skips the cipher and returns an empty string.
            if (string.IsNullOrEmpty(data))
                return "";

            // Malformed Base64 throws FormatException here.
            byte[] inputByteArray = System.Convert.FromBase64String(data);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateDecryptor(_key, _IV),
                CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // Processes the last block and strips its padding; without it the output would be cut
            // short.
            cs.FlushFinalBlock();
            Encoding encoding = Encoding.UTF8;
            return encoding.GetString(ms.ToArray());
        }

        [NotNull]
        public static string Encrypt([CanBeNull] string data)
        {
            if (string.IsNullOrEmpty(data))
                return "";

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            byte[] inputByteArray = Encoding.UTF8.GetBytes(data);

            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateEncryptor(_key, _IV),
                CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // Writes the final padded block into ms before its bytes are read.
            cs.FlushFinalBlock();

            return System.Convert.ToBase64String(ms.ToArray());
        }
    }
}
