/*
 * Forwards license key encryption and decryption to LicenseKeyCryptoHelper, with the same
 * parameters and results.
 */
namespace SyreRo.Model
{
    using System;

    using SyreRo.Crypto;

    public class InternalLicenseKey
    {
        public static bool DecryptLicenseKey(string licenseKey, out string email, out DateTime expirationDate, out string errorMessage)
        {
            return LicenseKeyCryptoHelper.DecryptLicenseKey(licenseKey, out email, out expirationDate, out errorMessage);
        }

        public static string EncryptLicenseKey(string email, DateTime expirationDate)
        {
            return LicenseKeyCryptoHelper.EncryptLicenseKey(email, expirationDate);
        }
    }
}
