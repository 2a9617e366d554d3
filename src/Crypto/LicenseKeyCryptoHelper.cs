/*
 * Builds and reads license keys: a key is the encrypted text "email;yyyyMMdd", and reading one
 * decrypts it, splits it on the semicolon and parses the date. Validation and key renewal both go
 * through the decrypt path, so its format and failure rules apply to them too.
 */
using System;
using System.Globalization;

namespace SyreRo.Crypto
{
    public class LicenseKeyCryptoHelper
    {
        public static bool IsValidLicenseKey(string licenseKey, out string errorMessage)
        {
            return DecryptLicenseKey(licenseKey, out _, out _, out errorMessage);
        }

        public static bool DecryptLicenseKey(string licenseKey, out string email, out DateTime expirationDate, out string errorMessage)
        {
            try
            {
                if (string.IsNullOrEmpty(licenseKey))
                {
                    email = string.Empty;
                    expirationDate = DateTime.MinValue;
                    errorMessage = "BRALERIX MDM Add-in LicenseKey required.";
                    return false;
                }

                // Any exception from decryption or from ParseExact below lands in the catch block,
                // so a malformed key returns false with the generic message instead of throwing.
                var data = CryptoHelper.Decrypt(licenseKey, true);
                var tokens = data.Split(';');
                // Exactly two tokens are required, so an email containing ';' makes the key
                // unreadable.
                if (tokens.Length != 2)
                {
                    email = string.Empty;
                    expirationDate = DateTime.MinValue;
                    errorMessage = "Invalid BRALERIX MDM Add-in LicenseKey.";
                    return false;
                }

                email = tokens[0];
                expirationDate = string.IsNullOrEmpty(tokens[1]) 
                    ? DateTime.MaxValue 
                    : DateTime.ParseExact(tokens[1], "yyyyMMdd", CultureInfo.InvariantCulture);

                errorMessage = string.Empty;
                return true;
            }
            catch
            {
                email = string.Empty;
                expirationDate = DateTime.MinValue;
                errorMessage = "BRALERIX MDM Add-in LicenseKey is not valid.";
                return false;
            }
        }

        public static string EncryptLicenseKey(string email, DateTime expirationDate)
        {
            try
            {
                // The date is always written, so keys made here never carry the empty no-expiry
                // part; a null email is written as empty.
                var data = string.Format("{0};{1}", email ?? string.Empty, expirationDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                return CryptoHelper.Encrypt(data);
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string EncryptNewLicenseKey(string licenseKey, DateTime newExpirationDate)
        {
            try
            {
                // Keeps the email of the existing key and replaces only the date; an unreadable
                // key gives an empty string.
                if (!DecryptLicenseKey(licenseKey, out var email, out _, out _)) return string.Empty;
                
                return EncryptLicenseKey(email, newExpirationDate);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
