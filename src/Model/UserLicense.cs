/*
 * Pairs a user's license key with that user's settings.
 */
namespace SyreRo.Model
{
    using SyreRo.Controller;

    public class UserLicense
    {
        public string LicenseKey { get; set; }
        public MdmUserSettings UserSettings { get; set; }
    }
}
