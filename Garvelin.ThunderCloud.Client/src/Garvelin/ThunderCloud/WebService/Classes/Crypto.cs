/*
 * Static helpers for salting and hashing passwords, and for reversible DES encryption of strings
 * to Base64, which DecodeQueryParams uses to turn an encrypted token back into query parameters.
 * Encrypt and Decrypt both rebuild the shared _key from the first eight characters of _stringKey
 * on every call and pair it with the fixed _IV, so text round-trips only while that key string is
 * unchanged. Both swallow every exception and report failure as an empty string.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Garvelin.ThunderCloud.WebService.Classes
{
    public static class Crypto
    {
        private static byte[] _key = new byte[] { };
        private static byte[] _IV = new byte[] { 38, 55, 206, 48, 28, 64, 20, 16 };

        private static string _stringKey = "KEY_PLACEHOLDER";

        public static string CreateSalt()
        {
            // Six random bytes encode to an eight-character Base64 salt: 48 bits split into eight
            // 6-bit digits, with no padding.
            var size = 6;
            var rng = new RNGCryptoServiceProvider();

            var buff = new byte[size];

            rng.GetBytes(buff);
            return Convert.ToBase64String(buff);

        }

        public static string GetPasswordHash(string salt, string password)
        {
            // The salt is prefixed to the password, and the framework helper returns the SHA-1
            // digest as uppercase hex.
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(salt + password, "sha1");
        }

        public static string Encrypt(string text)
        {
            try
            {
                // DES takes an 8-byte key, so eight characters are used; a key string shorter than
                // eight makes Substring throw, which ends in the empty return.
                _key = System.Text.Encoding.UTF8.GetBytes(_stringKey.Substring(0, 8));

                var des = new DESCryptoServiceProvider();
                var inputByteArray = Encoding.UTF8.GetBytes(text);
                var ms = new MemoryStream();
                var cs = new CryptoStream(ms, des.CreateEncryptor(_key, _IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the padded last block; without it the output would lack
                // its final bytes.
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception)
            {
            }
            // Reached after any exception, for example a null text, so callers get an empty string
            // rather than an exception.
            return string.Empty;
        }

        public static string Decrypt(string text)
        {
            try
            {
                if (!string.IsNullOrEmpty(text))
                {
                    _key = System.Text.Encoding.UTF8.GetBytes(_stringKey.Substring(0, 8));

                    var des = new DESCryptoServiceProvider();
                    // Input must be Base64 covering whole DES blocks; malformed text or a
                    // different key throws and is caught below.
                    var inputByteArray = Convert.FromBase64String(text);
                    var ms = new MemoryStream();
                    var cs = new CryptoStream(ms, des.CreateDecryptor(_key, _IV), CryptoStreamMode.Write);
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    cs.FlushFinalBlock();
                    var encoding = System.Text.Encoding.UTF8;
                    return encoding.GetString(ms.ToArray());
                }

                return string.Empty;
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        public static NameValueCollection DecodeQueryParams(string key)
        {
            var urlParams = Decrypt(key);

            var result = new NameValueCollection();

            // An empty decrypt result, from failure or empty input, leaves an empty collection, so
            // callers never get null.
            if (!string.IsNullOrEmpty(urlParams))
                result = HttpUtility.ParseQueryString(urlParams);

            return result;
        }
    }
}
