/*
 * Exception for license key problems, whose two flags tell an invalid key from an expired one; the
 * expired flag defaults to false.
 */
namespace SyreRo.Model
{
    using System;

    public class LicenseKeyException : Exception
    {
        public bool IsInvalidLicenseKey { get; set; }

        public bool IsExpiredLicenseKey { get; set; }

        public LicenseKeyException(string message, bool isInvalidKey, bool isExpiredKey = false)
            : base(message)
        {
            this.IsInvalidLicenseKey = isInvalidKey;
            this.IsExpiredLicenseKey = isExpiredKey;
        }
    }
}
