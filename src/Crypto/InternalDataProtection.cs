using System;
using System.Security.Cryptography;
using System.Text;

namespace SyreRo.Crypto
{
    /// <summary>
    /// Protects the saved connection strings (which hold the passwords) for the current Windows
    /// user with the data protection API; only the same user can read them back.
    /// </summary>
    public static class InternalDataProtection
    {
        /// <summary>
        /// Returns the protected text as Base64.
        /// </summary>
        public static string Protect(string data)
        {
            var protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// Reverses Protect; throws when the text was not protected by the current user.
        /// </summary>
        public static string Unprotect(string data)
        {
            var bytes = ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
