/*
 * Looks up the signed-in user's email address from one of two places: the current Windows user's
 * directory account, or the Office identities cached under the current user's registry hive. The
 * Office lookup uses the Excel application's Version to build its key path. It reads each
 * identity's values through the generic registry reader at the end of the class. Failures are
 * swallowed and become an empty string or a default value.
 */
namespace SyreRo.Model
{
    using SyreRo.Controller;
    using System.Collections.Generic;
    using Microsoft.Office.Interop.Excel;
    using System;
    using Microsoft.Win32;
    using System.DirectoryServices.AccountManagement;

    internal static class AccountInfo
    {
        internal static string GetUserEmailFromAD()
        {
            // Any exception while resolving the current principal returns an empty string instead
            // of propagating.
            try
            {
                UserPrincipal current = UserPrincipal.Current;
                return current.EmailAddress;
            }
            catch
            {
                return string.Empty;
            }
        }

        internal static string GetUserEmailFromOffice365(this Application application, out List<string> registeredEmailAddresses)
        {
            // The list is assigned before the try, so the caller always receives one. If an
            // exception occurs midway, the list keeps the addresses found so far.
            registeredEmailAddresses = new List<string>();

            try
            {
                string officeVersion = application.Version;
                string identitiesKeyPath = $@"Software\Microsoft\Office\{officeVersion}\Common\Identity\Identities";
                string email = string.Empty;
                DateTime mostRecentAccessTime = DateTime.MinValue;

                using (RegistryKey identitiesKey = Registry.CurrentUser.OpenSubKey(identitiesKeyPath))
                {
                    if (identitiesKey != null && identitiesKey.SubKeyCount > 0)
                    {
                        foreach (var identityKeyName in identitiesKey.GetSubKeyNames())
                        {
                            string currentIdentityKeyPath = $@"{identitiesKeyPath}\{identityKeyName}";
                            // Identities without an EmailAddress value read as null and are
                            // skipped.
                            string currentUserEmail = GetValueFromRegistryForCurrentUser<string>(currentIdentityKeyPath, "EmailAddress");

                            if (currentUserEmail != null)
                            {
                                if (!registeredEmailAddresses.Contains(currentUserEmail))
                                    registeredEmailAddresses.Add(currentUserEmail);

                                string currentAuthHistoryKeyPath = $@"{identitiesKeyPath}\{identityKeyName}\AuthHistory";
                                // A missing LastLoginTime reads as 0, the file-time epoch, so that
                                // identity still wins when no other identity has a later time.
                                long fileTime = GetValueFromRegistryForCurrentUser<long>(currentAuthHistoryKeyPath, "LastLoginTime");

                                DateTime lastLoginTime = DateTime.FromFileTimeUtc(fileTime);

                                // The >= comparison lets a later identity win a tie, so with equal
                                // times the last identity enumerated is returned.
                                if (lastLoginTime >= mostRecentAccessTime)
                                {
                                    mostRecentAccessTime = lastLoginTime;
                                    email = currentUserEmail;
                                }
                            }
                        }
                    }
                }

                return email;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads one value under HKEY_CURRENT_USER and unboxes it to T. A missing key returns
        /// default. A missing value is null: this gives null for string, but for long the unboxing
        /// throws, so the result is 0. A value stored as another type also fails the cast and
        /// returns default.
        /// </summary>
        internal static T GetValueFromRegistryForCurrentUser<T>(string registryKeyName, string valueName)
        {
            using (RegistryKey regkey = Registry.CurrentUser.OpenSubKey(registryKeyName))
            {
                try
                {
                    if (regkey == null)
                        return default;

                    object value = regkey.GetValue(valueName);
                    return (T)value;
                }
                catch
                {
                    return default;
                }
            }
        }
    }
}
