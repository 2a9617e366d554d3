/*
 * Checks for installed software by scanning the Windows uninstall entries in the registry for one
 * whose DisplayName equals a given name, then reading one of its values. Driver detection looks in
 * the 64-bit machine-wide view, while the add-in installer path comes from the current user's
 * entries.
 */
namespace SyreRo.Model
{
    using Microsoft.Win32;

    internal class RegistryLookup
    {
        private enum RootLevelType : int
        {
            CurrentUser = 0,
            LocalMachine64Bit = 1,
            LocalMachine32Bit = 2
        }

        private const string MdmAddInInstallerApplicationName = "Mdm Add-in Installer";

        /// <summary>
        /// The driver counts as installed only when its entry has a non-empty DisplayVersion.
        /// </summary>
        internal static bool IsSimbaSparkDriverInstalled()
        {
            string version = GetValueFromRegistry("Simba Spark ODBC Driver 64-bit", "DisplayVersion", RootLevelType.LocalMachine64Bit);

            return !string.IsNullOrEmpty(version);
        }

        internal static string GetMdmAddInInstallerPath()
        {
            return GetValueFromRegistry(MdmAddInInstallerApplicationName, "UrlUpdateInfo", RootLevelType.CurrentUser)?.Replace("file:///", string.Empty);
        }

        /// <summary>
        /// Returns the value from the first subkey whose DisplayName matches exactly and
        /// case-sensitively, without checking later subkeys. A missing uninstall key, no match, a
        /// missing value or any exception all give null.
        /// </summary>
        private static string GetValueFromRegistry(string applicationName, string valueName, RootLevelType rootLevelType = RootLevelType.CurrentUser)
        {
            try
            {
                using (RegistryKey key = GetRootLevelRegistryKey(rootLevelType))
                using (RegistryKey subKey = key.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                {
                    if (subKey == null)
                        return null;

                    foreach (string valueKey in subKey.GetSubKeyNames())
                    {
                        using (RegistryKey valueSubKey = subKey.OpenSubKey(valueKey))
                        {
                            if (valueSubKey == null)
                                continue;

                            if (valueSubKey.GetValue("DisplayName")?.ToString() == applicationName)
                            {
                                return valueSubKey.GetValue(valueName)?.ToString();
                            }
                        }
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Chooses the root hive and, for the local machine, the 64-bit or 32-bit registry view; an
        /// unknown type falls back to the current user.
        /// </summary>
        private static RegistryKey GetRootLevelRegistryKey(RootLevelType rootLevelType)
        {
            return rootLevelType switch
            {
                RootLevelType.CurrentUser => Registry.CurrentUser,
                RootLevelType.LocalMachine64Bit => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64),
                RootLevelType.LocalMachine32Bit => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                _ => Registry.CurrentUser,
            };
        }
    }
}
