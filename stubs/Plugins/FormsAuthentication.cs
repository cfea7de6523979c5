// Stand-in for System.Web.Security.FormsAuthentication (System.Web.dll, .NET Framework only):
// the one member the project calls, computing the real hash.
using System;
using System.Security.Cryptography;
using System.Text;

namespace System.Web.Security
{
    public static class FormsAuthentication
    {
        /// <summary>
        /// Upper-case hex of the SHA1 or MD5 hash of the password's UTF-8 bytes.
        /// </summary>
        public static string HashPasswordForStoringInConfigFile(string password, string passwordFormat)
        {
            var bytes = Encoding.UTF8.GetBytes(password);
            switch (passwordFormat.ToLowerInvariant())
            {
                case "sha1": return Convert.ToHexString(SHA1.HashData(bytes));
                case "md5": return Convert.ToHexString(MD5.HashData(bytes));
                default: throw new ArgumentException("Unknown password format " + passwordFormat, nameof(passwordFormat));
            }
        }
    }
}
