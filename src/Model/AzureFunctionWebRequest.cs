using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace SyreRo.Model
{
    /// <summary>
    /// Client of the add-in's web service (licence keys, upgrades, user settings, error reports).
    /// Each call posts its arguments as JSON to the service address (appSetting
    /// "AzureFunctionBaseUrl") plus the call's name. A call that fails (service not reachable,
    /// error status, unreadable answer) gives what callers take as "nothing": no licence key, no
    /// upgrade; settings and error reports are then dropped.
    /// </summary>
    internal static class AzureFunctionWebRequest
    {
        private const string BaseUrlSettingKey = "AzureFunctionBaseUrl";

        /// <summary>
        /// Asks for a renewed key for an existing one; returns an empty string when none is given.
        /// </summary>
        public static string RequestNewLicenseKey(string licenseKey, bool showErrors)
        {
            try
            {
                var userLicense = JsonConvert.DeserializeObject<UserLicense>(Post("RequestNewLicenseKey", new { LicenseKey = licenseKey }));
                return userLicense?.LicenseKey ?? string.Empty;
            }
            catch (Exception e)
            {
                ShowErrorIfNeeded(e, showErrors);
                return string.Empty;
            }
        }

        /// <summary>
        /// Asks for a first key (and the user's stored settings) for this machine and user; returns
        /// null when no key is given.
        /// </summary>
        public static UserLicense RequestInitialLicenseKey(string machineName, string domainName, string userName, string email, string addinVersion, List<string> customProperties, bool showErrors)
        {
            try
            {
                var request = new { MachineName = machineName, DomainName = domainName, UserName = userName, Email = email, AddinVersion = addinVersion, CustomProperties = customProperties };
                var userLicense = JsonConvert.DeserializeObject<UserLicense>(Post("RequestInitialLicenseKey", request));
                // A reply without a key counts as no reply, since callers apply and check the key.
                return string.IsNullOrEmpty(userLicense?.LicenseKey) ? null : userLicense;
            }
            catch (Exception e)
            {
                ShowErrorIfNeeded(e, showErrors);
                return null;
            }
        }

        /// <summary>
        /// Asks whether a newer version is available for this machine; never null.
        /// </summary>
        public static UpgradeResult CheckForMachineUpgrade(string machineName, string domainName, string userName, string addinVersion)
        {
            try
            {
                var request = new { MachineName = machineName, DomainName = domainName, UserName = userName, AddinVersion = addinVersion };
                return JsonConvert.DeserializeObject<UpgradeResult>(Post("CheckForMachineUpgrade", request)) ?? new UpgradeResult();
            }
            catch (Exception)
            {
                return new UpgradeResult { IsUpgradeAvailable = false };
            }
        }

        /// <summary>
        /// Stores the user's settings with the licence; dropped when the service cannot be reached.
        /// </summary>
        public static void UpdateUserConfig(string licenseKey, string machineName, string domainName, string userName, MdmUserSettings userSettings)
        {
            try
            {
                var request = new { LicenseKey = licenseKey, MachineName = machineName, DomainName = domainName, UserName = userName, UserSettings = userSettings };
                Post("UpdateUserConfig", request);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reports a critical error (failed upgrade); dropped when the service cannot be reached.
        /// </summary>
        public static void NotifyCriticalError(string licenseKey, string addinVersion, string errorMessage)
        {
            try
            {
                var request = new { LicenseKey = licenseKey, AddinVersion = addinVersion, ErrorMessage = errorMessage };
                Post("NotifyCriticalError", request);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Posts the request as JSON and returns the answer's body; throws when the call fails.
        /// </summary>
        private static string Post(string functionName, object request)
        {
            var baseUrl = ConfigurationManager.AppSettings[BaseUrlSettingKey];
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(baseUrl), functionName));
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";

            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
            webRequest.ContentLength = body.Length;
            using (var requestStream = webRequest.GetRequestStream())
                requestStream.Write(body, 0, body.Length);

            using (var response = webRequest.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static void ShowErrorIfNeeded(Exception e, bool showErrors)
        {
            if (showErrors)
                System.Windows.Forms.MessageBox.Show("The license service could not be reached." + Environment.NewLine + e.Message, "Request LicenseKey", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }
    }
}
