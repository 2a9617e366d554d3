/*
 * Reads, writes and applies the add-in's settings, all kept in the executable's configuration
 * file. Boolean flags, numbers, favourite tables as JSON and the last used connection live in
 * appSettings. Saved SQL Server connections live in connectionStrings, protected with
 * InternalDataProtection and named as data source plus '#' plus the authentication type number.
 * LoadConfiguration copies these values into the static properties, ConnectionSettings and the
 * ApplicationState connection dictionaries, so it must run before anything reads them. License
 * checking and add-in upgrades call remote endpoints through AzureFunctionWebRequest and show
 * message boxes, which means these paths need an interactive session.
 */
using SyreRo.Crypto;
using SyreRo.Forms;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SyreRo.Model {
    public static class ApplicationConfig {
        /// <summary>
        /// Blob URL from which UpgradeFromProcessStart downloads the upgrader zip; the query string
        /// carries the access token the download needs.
        /// </summary>
        private const string MdmAddinUpgraderDownloadUrl = "https://mdm-addin-storage.example/installer/MdmAddinUpgrader.zip?si=installer&spr=https&sv=2022-11-02&sr=b&sig=<SAS_SIGNATURE>";

        /// <summary>
        /// Key names for appSettings entries, shared by loading, SetSetting and the settings
        /// import. ContactSupportMailTo and ContactLicenseKeyMailTo are mail recipients, not
        /// setting keys.
        /// </summary>
        public static class Label {
            public const string SqlCommandTimeOut = "SqlCommandTimeOut";
            public const string ServerHost = "ServerHost";
            public const string ServerUser = "ServerUser";
            public const string ServerPassword = "ServerPassword";
            public const string Database = "Database";
            public const string SelectedAuthenticationType = "SelectedAuthenticationType";
            public const string IsEncrypt = "IsEncrypt";
            public const string HideAutoIncrementColumns = "HideAutoIncrementColumns";
            public const string SaveEmptyValueAsNullWhenPossible = "SaveEmptyValueAsNullWhenPossible";
            public const string EnableDataFormButton = "EnableDataFormButton";
            public const string EnableManageSheetsGroup = "EnableManageSheetsGroup";

            public const string ContactSupportMailTo = "support@mdm-vendor.example";

            public const string ContactLicenseKeyMailTo = "license@mdm-vendor.example";

            public const string KeepSelectedFiltersAndSortingOnSave = "KeepSelectedFiltersAndSortingOnSave";

            public const string LicenseKey = "LicenseKey";
            public const string TrimOnSave = "TrimOnSave";
            public const string ShowHiddenTables = "ShowHiddenTables";
            public const string DisplayNullAsBlank = "DisplayNullAsBlank";
            public const string PreloadFilterRowCountThreshold = "PreloadFilterRowCountThreshold";
            public const string MyFavorites = "MyFavorites";
            public const string ShowMyFavoritesByDefault = "ShowMyFavoritesByDefault";
            public const string ExportToFileFolder = "ExportToFileFolder";
            public const string AutoRenewLicenseKeyWhenExpired = "AutoRenewLicenseKeyWhenExpired";
            public const string ShowHiddenColumns = "ShowHiddenColumns";
        }

        /// <summary>
        /// The static properties below hold the values LoadApplicationSpecificConfiguration reads
        /// from appSettings; until it runs they keep the type defaults, false, 0 or null.
        /// </summary>
        public static bool HideAutoIncrementColumns { get; set; }
        public static bool SaveEmptyValueAsNullWhenPossible { get; set; }
        public static bool TrimOnSave { get; set; }

        public static bool EnableDataFormButton { get; set; }

        public static bool EnableManageSheetsGroup { get; set; }

        public static bool KeepSelectedFiltersAndSortingOnSave { get; set; }

        public static bool ShowHiddenTables { get; set; }

        public static bool DisplayNullAsBlank { get; set; }

        /// <summary>
        /// Loaded value, or 100000 when the setting is missing or is not an integer.
        /// </summary>
        public static int PreloadFilterRowCountThreshold { get; set; }

        /// <summary>
        /// Null until LoadApplicationSpecificConfiguration runs with an appSettings section
        /// present, and every favourites method below depends on that. After loading it is never
        /// null, because a missing setting yields an empty list.
        /// </summary>
        private static List<MyFavoriteTableInfo> MyFavoriteTables { get; set; }

        public static bool ShowMyFavoritesByDefault { get; set; }

        public static string ExportToFileFolder { get; set; }

        public static bool AutoRenewLicenseKeyWhenExpired { get; set; }

        public static bool ShowHiddenColumns { get; set; }

        /// <summary>
        /// The order is app options, then the last used connection, then saved connections. Each
        /// step returns early when its configuration section is absent, so on a missing section the
        /// values from the previous load stay as they were.
        /// </summary>
        public static void LoadConfiguration()
        {
            LoadApplicationSpecificConfiguration();
            LoadLastUsedConnection();
            LoadSavedConnections();
        }

        /// <summary>
        /// Returns true only when a license key and settings were copied from an older
        /// configuration file. That happens only if appSettings exists, no license key is set and
        /// the add-in is network deployed. Any exception during the copy shows an error box and the
        /// method returns false.
        /// </summary>
        public static bool RecoverAppSettingsAndConnectionStringFromPreviousVersionIfNeeded()
        {
            if (ConfigurationManager.GetSection("appSettings") != null)
            {
                if (string.IsNullOrEmpty(GetLicenseKey()))
                {
                    if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                    {
                        try
                        {
                            // Searches every directory under the parent of the current config's
                            // folder for a file with the same name whose path contains "vsto". It
                            // skips the current file and takes the newest by last write time. This
                            // assumes each installed version sits in a sibling folder under a
                            // shared parent.
                            var currentConfigFilePath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                            var configFileInfo = new FileInfo(currentConfigFilePath);
                            var configFileFound = configFileInfo.Directory.Parent.GetFiles(configFileInfo.Name, SearchOption.AllDirectories)
                                .Where(x => x.FullName != configFileInfo.FullName && x.FullName.Contains("vsto"))
                                .OrderByDescending(x => x.LastWriteTime)
                                .FirstOrDefault();

                            if (configFileFound != null)
                            {
                                var xmlDoc = XDocument.Load(configFileFound.FullName);

                                // Single throws when the file has no appSettings element or more
                                // than one. ToDictionary throws on a duplicate key or name. A
                                // missing key or value attribute throws a NullReferenceException.
                                // All of these end in the catch below.
                                var appSettingsData = xmlDoc.Root.Descendants(XName.Get("appSettings")).Single().Descendants(XName.Get("add"));
                                var appSettings = appSettingsData.Select(x => new { key = x.Attribute(XName.Get("key")).Value, value = x.Attribute(XName.Get("value")).Value }).ToDictionary(x => x.key, y => y.value);

                                var connectionStringsData = xmlDoc.Root.Descendants(XName.Get("connectionStrings")).Single().Descendants(XName.Get("add"));
                                var connectionStrings = connectionStringsData.Select(x => new { key = x.Attribute(XName.Get("name")).Value, value = x.Attribute(XName.Get("connectionString")).Value }).ToDictionary(x => x.key, y => y.value);

                                // A file without a non-empty LicenseKey is not treated as a usable
                                // earlier configuration, and nothing is written.
                                if (!appSettings.ContainsKey("LicenseKey"))
                                    return false;
                                if (string.IsNullOrEmpty(appSettings["LicenseKey"]))
                                    return false;

                                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                                if (config == null)
                                    return false;
                                // Only keys that already exist in the current file are
                                // overwritten, so settings that the current version no longer
                                // defines are dropped. Connection strings, by contrast, are all
                                // added.
                                foreach (var appSettingKey in appSettings.Keys)
                                {
                                    if (config.AppSettings.Settings.AllKeys.Contains(appSettingKey))
                                        config.AppSettings.Settings[appSettingKey].Value = appSettings[appSettingKey];
                                }
                                foreach (var connectionStringKey in connectionStrings.Keys)
                                    config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(connectionStringKey, connectionStrings[connectionStringKey]));

                                // Save writes the file, and RefreshSection makes
                                // ConfigurationManager re-read it. Without the refresh, later
                                // AppSettings and ConnectionStrings reads would still return the
                                // values cached before the save.
                                config.Save(ConfigurationSaveMode.Full, forceSaveAll: true);
                                ConfigurationManager.RefreshSection("appSettings");
                                ConfigurationManager.RefreshSection("connectionStrings");

                                System.Windows.Forms.MessageBox.Show("A new version has been installed." + Environment.NewLine + "Finished recovering app settings and connection strings from previous installed version.", "Settings", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                                return true;
                            }
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Error trying to recover app settings and connection strings from previous installed version", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Each boolean is true only when the trimmed setting is exactly "1". A missing value, a
        /// blank value, "0", "true" or anything else gives false.
        /// </summary>
        private static void LoadApplicationSpecificConfiguration()
        {
            if (ConfigurationManager.GetSection("appSettings") == null)
                return;

            // Falls back to 30 when the setting is missing or not an integer. The value goes to
            // ConnectionSettings, not to a property of this class.
            ConnectionSettings.SqlCommandTimeOut = int.TryParse(ConfigurationManager.AppSettings.Get(Label.SqlCommandTimeOut), out int sqlCommandTimeOutSetting) ? sqlCommandTimeOutSetting : 30;

            var hideAutoIncrementColumnSetting = GetSettingValueIfExists(Label.HideAutoIncrementColumns);
            HideAutoIncrementColumns = hideAutoIncrementColumnSetting != null && hideAutoIncrementColumnSetting == "1";

            var saveEmptyValueAsNullWhenPossibleSetting = GetSettingValueIfExists(Label.SaveEmptyValueAsNullWhenPossible);
            SaveEmptyValueAsNullWhenPossible = saveEmptyValueAsNullWhenPossibleSetting != null && saveEmptyValueAsNullWhenPossibleSetting == "1";

            var enableDataFormButtonSetting = GetSettingValueIfExists(Label.EnableDataFormButton);
            EnableDataFormButton = enableDataFormButtonSetting != null && enableDataFormButtonSetting == "1";

            var enableManageSheetsGroup = GetSettingValueIfExists(Label.EnableManageSheetsGroup);
            EnableManageSheetsGroup = enableManageSheetsGroup != null && enableManageSheetsGroup == "1";

            var keepSelectedFiltersAndSortingOnSaveSetting = GetSettingValueIfExists(Label.KeepSelectedFiltersAndSortingOnSave);
            KeepSelectedFiltersAndSortingOnSave = keepSelectedFiltersAndSortingOnSaveSetting != null && keepSelectedFiltersAndSortingOnSaveSetting == "1";

            var trimOnSaveSetting = GetSettingValueIfExists(Label.TrimOnSave);
            TrimOnSave = trimOnSaveSetting != null && trimOnSaveSetting == "1";

            var showHiddenTablesSetting = GetSettingValueIfExists(Label.ShowHiddenTables);
            ShowHiddenTables = showHiddenTablesSetting != null && showHiddenTablesSetting == "1";

            var showHiddenColumnsSetting = GetSettingValueIfExists(Label.ShowHiddenColumns);
            ShowHiddenColumns = showHiddenColumnsSetting != null && showHiddenColumnsSetting == "1";

            var displayNullAsBlankSetting = GetSettingValueIfExists(Label.DisplayNullAsBlank);
            DisplayNullAsBlank = displayNullAsBlankSetting != null && displayNullAsBlankSetting == "1";

            var preloadFilterRowCountThresholdSetting = GetSettingValueIfExists(Label.PreloadFilterRowCountThreshold);
            PreloadFilterRowCountThreshold = int.TryParse(preloadFilterRowCountThresholdSetting, out int preloadFilterRowCountThreshold) ? preloadFilterRowCountThreshold : 100000;

            var myFavoritesSetting = GetSettingValueIfExists(Label.MyFavorites);
            // A setting that is present but holds invalid JSON makes DeserializeObject throw, and
            // the exception leaves LoadConfiguration. If the JSON text is "null", the list becomes
            // null.
            MyFavoriteTables = myFavoritesSetting != null ? JsonConvert.DeserializeObject<List<MyFavoriteTableInfo>>(myFavoritesSetting) : new List<MyFavoriteTableInfo>();

            var showMyFavoritesByDefaultSetting = GetSettingValueIfExists(Label.ShowMyFavoritesByDefault);
            ShowMyFavoritesByDefault = showMyFavoritesByDefaultSetting != null && showMyFavoritesByDefaultSetting == "1";

            // Stays null when the setting is missing or blank, because GetSettingValueIfExists
            // turns blank into null.
            ExportToFileFolder = GetSettingValueIfExists(Label.ExportToFileFolder);

            var autoRenewLicenseKeyWhenExpiredSetting = GetSettingValueIfExists(Label.AutoRenewLicenseKeyWhenExpired);
            AutoRenewLicenseKeyWhenExpired = autoRenewLicenseKeyWhenExpiredSetting != null && autoRenewLicenseKeyWhenExpiredSetting == "1";
        }

        /// <summary>
        /// Restores the connection last used into ConnectionSettings. Missing strings become "" and
        /// a missing encrypt flag becomes false.
        /// </summary>
        private static void LoadLastUsedConnection()
        {
            if (ConfigurationManager.GetSection("appSettings") == null)
                return;

            var serverUserSetting = GetSettingValueIfExists(Label.ServerUser);
            ConnectionSettings.ServerUser = serverUserSetting ?? "";

            var serverPasswordSetting = GetSettingValueIfExists(Label.ServerPassword);
            ConnectionSettings.ServerPassword = serverPasswordSetting ?? "";

            var serverHostSetting = GetSettingValueIfExists(Label.ServerHost);
            ConnectionSettings.ServerHost = serverHostSetting ?? "";

            var selectedAuthenticationTypeSetting = GetSettingValueIfExists(Label.SelectedAuthenticationType);
            // A missing value maps to enum value 0. A non-numeric value makes int.Parse throw, and
            // that is not caught here.
            var selectedAuthenticationType = (selectedAuthenticationTypeSetting == null) ? 0 : int.Parse(selectedAuthenticationTypeSetting);
            ConnectionSettings.SelectedAuthenticationType = (AuthenticationType.AuthenticationTypeEnum)selectedAuthenticationType;

            var databaseSetting = GetSettingValueIfExists(Label.Database);
            ConnectionSettings.Database = databaseSetting ?? "";

            var isEncryptSetting = GetSettingValueIfExists(Label.IsEncrypt);
            ConnectionSettings.IsEncrypt = (isEncryptSetting != null && isEncryptSetting == "1");
        }

        /// <summary>
        /// Fills ApplicationState.AvailableConnections by name and AvailableConnectionsIndex with
        /// each name's position. Entries that cannot be decrypted, split or parsed are skipped by
        /// the empty catch and take no position. Example: "A#0", a bad entry, then "B#1" gives A
        /// position 0 and B position 1.
        /// </summary>
        private static void LoadSavedConnections()
        {
            if (ConfigurationManager.GetSection("connectionStrings") == null)
                return;

            var connectionsCount = 0;
            var configConnections = ConfigurationManager.ConnectionStrings;

            foreach (ConnectionStringSettings connection in configConnections)
            {
                try
                {
                    // The name carries the authentication type after '#', such as "server1#2"
                    // giving type 2. A name without '#' throws IndexOutOfRange and is skipped. A
                    // data source that itself contains '#' would put the wrong segment at index 1.
                    var name = connection.Name;
                    var decryptedConnectionString = InternalDataProtection.Unprotect(connection.ConnectionString);
                    var datasourceAuthType = name.Split('#');
                    var selectedAuthenticationType = (AuthenticationType.AuthenticationTypeEnum)int.Parse(datasourceAuthType[1]);

                    // The decrypted text is parsed as a SQL Server connection string, and host,
                    // user, password, database and encrypt flag are read back from it.
                    var sqlConnectionStringBuilder = new SqlConnectionStringBuilder(decryptedConnectionString);

                    var connectionSettings = new MdmConnection
                    {
                        DataSource = sqlConnectionStringBuilder.DataSource,
                        UserID = sqlConnectionStringBuilder.UserID,
                        Password = sqlConnectionStringBuilder.Password,
                        SelectedAuthenticationType = selectedAuthenticationType,
                        Database = sqlConnectionStringBuilder.InitialCatalog,
                        IsEncrypt = sqlConnectionStringBuilder.Encrypt
                    };

                    // On a reload, a name that is already known gets new settings but keeps its
                    // original position in the index.
                    if (!ApplicationState.AvailableConnections.ContainsKey(name))
                    {
                        ApplicationState.AvailableConnectionsIndex.Add(name, connectionsCount);
                        ApplicationState.AvailableConnections.Add(name, connectionSettings);
                    }
                    else
                    {
                        ApplicationState.AvailableConnections[name] = connectionSettings;
                    }

                    // Incremented only after an entry was parsed and stored, so positions stay
                    // consecutive across skipped entries.
                    connectionsCount++;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns the trimmed value, or null when the key is missing, empty or only whitespace; "
        /// 1 " becomes "1". This reads the cached section, which SetSetting and the other writers
        /// refresh after each save.
        /// </summary>
        public static string GetSettingValueIfExists(string key)
        {
            var setting = ConfigurationManager.AppSettings[key];
            return string.IsNullOrWhiteSpace(setting) ? null : setting.Trim();
        }

        /// <summary>
        /// Adds the key if the file lacks it and overwrites it otherwise. It saves the whole
        /// configuration and refreshes appSettings so that GetSettingValueIfExists sees the new
        /// value at once. The static properties are not updated here, so callers assign those
        /// themselves.
        /// </summary>
        public static void SetSetting(string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (!config.AppSettings.Settings.AllKeys.Contains(key))
            {
                config.AppSettings.Settings.Add(key, value);
            }
            else
            {
                config.AppSettings.Settings[key].Value = value;
            }
            config.Save(ConfigurationSaveMode.Full, forceSaveAll: true);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Storing a new key always turns automatic renewal back on, both in the file and in
        /// memory, which undoes the switch-off CheckLicenseKey makes when a renewal fails.
        /// </summary>
        public static void SetLicenseKey(string licenseKey)
        {
            SetSetting(Label.LicenseKey, licenseKey);

            SetSetting(Label.AutoRenewLicenseKeyWhenExpired, "1");
            AutoRenewLicenseKeyWhenExpired = true;
        }

        /// <summary>
        /// Stores a connection under the name data source + "#" + authentication type number,
        /// encrypted with InternalDataProtection. The file is written only when the name is new or
        /// the stored plain text differs.
        /// </summary>
        public static void SetConnectionString(string dataSource, AuthenticationType.AuthenticationTypeEnum selectedAuthenticationType, string username, string password, string database, bool isEncrypt)
        {
            // Single quotes in the password are doubled here, and the other values are doubled
            // inline below. Example: a'b becomes 'a''b' in the string.
            if(!string.IsNullOrEmpty(password) && password.Contains("'"))
            {
                password = password.Replace("'", "''");
            }

            // Example: data source "srv" with authentication type 1 gives the name "srv#1". The
            // same server under another authentication type is a separate entry.
            var name = dataSource + "#" + ((int)selectedAuthenticationType).ToString();
            // Each value is quoted as the connection string syntax escapes it: a quote inside is doubled.
            var connectionString = $@"server='{dataSource?.Replace("'", "''")}';User ID='{username?.Replace("'", "''")}';Password='{password}'" + (!string.IsNullOrEmpty(database) ? $@";Database='{database.Replace("'", "''")}'" : "") + (!isEncrypt ? $@";Encrypt=" + isEncrypt : string.Empty);
            // The stored value is protected text. Callers get the plain string only through
            // InternalDataProtection.Unprotect, as LoadSavedConnections and the comparison below
            // do.
            var encryptedConnectionString = InternalDataProtection.Protect(connectionString);

            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // The loop matches names exactly, case included.
            var found = false;
            foreach (ConnectionStringSettings cs in config.ConnectionStrings.ConnectionStrings)
            {
                if (cs.Name == name)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                var newConnectionStringSettings = new ConnectionStringSettings(name, encryptedConnectionString);
                config.ConnectionStrings.ConnectionStrings.Add(newConnectionStringSettings);
                config.Save(ConfigurationSaveMode.Full, forceSaveAll: true);
                ConfigurationManager.RefreshSection("connectionStrings");
            }
            else
            {
                // The stored value is decrypted and compared to the new plain string, rather than
                // comparing ciphertexts. The entry is then removed and added again, not edited in
                // place.
                var storedConnectionString = config.ConnectionStrings.ConnectionStrings[name].ConnectionString;
                var decryptedConnectionString = InternalDataProtection.Unprotect(storedConnectionString);
                if (decryptedConnectionString != connectionString)
                {
                    config.ConnectionStrings.ConnectionStrings.Remove(name);
                    var changedConnectionStringSettings = new ConnectionStringSettings(name, encryptedConnectionString);
                    config.ConnectionStrings.ConnectionStrings.Add(changedConnectionStringSettings);
                    config.Save(ConfigurationSaveMode.Full, forceSaveAll: true);
                    ConfigurationManager.RefreshSection("connectionStrings");
                }
            }
        }

        /// <summary>
        /// Deletes the saved connection from the file and from AvailableConnections, then rebuilds
        /// AvailableConnectionsIndex. The rebuilt index counts only names that are still loaded, in
        /// file order.
        /// </summary>
        public static void RemoveConnectionString(string dataSource, AuthenticationType.AuthenticationTypeEnum selectedAuthenticationType)
        {
            var name = dataSource + "#" + ((int)selectedAuthenticationType).ToString();
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // A settings object carrying only the name, with an empty connection string, is passed
            // to Remove to pick the entry.
            config.ConnectionStrings.ConnectionStrings.Remove(new ConnectionStringSettings(name, string.Empty));
            config.Save(ConfigurationSaveMode.Full, forceSaveAll: true);
            ConfigurationManager.RefreshSection("connectionStrings");

            if (ApplicationState.AvailableConnections.ContainsKey(name))
                ApplicationState.AvailableConnections.Remove(name);

            // Example: with "A#0", "B#1" and "C#1" loaded and B removed, the index becomes A at 0
            // and C at 1, so positions stay consecutive.
            var connectionsCount = 0;
            ApplicationState.AvailableConnectionsIndex.Clear();
            var configConnections = ConfigurationManager.ConnectionStrings;
            foreach (ConnectionStringSettings connection in configConnections)
            {
                var connectionName = connection.Name;
                if (ApplicationState.AvailableConnections.ContainsKey(connectionName))
                {
                    ApplicationState.AvailableConnectionsIndex.Add(connectionName, connectionsCount);
                    connectionsCount++;
                }
            }
        }

        public static string GetLicenseKey()
        {
            return GetSettingValueIfExists(Label.LicenseKey);
        }

        public enum CheckLicenseKeyResult
        {
            ValidLicenseKey,
            InvalidLicenseKey,
            ExpiredLicenseKey
        }

        /// <summary>
        /// Returns ValidLicenseKey when the key is usable, including during the week before expiry,
        /// where only a warning is shown. Invalid and expired keys open LicenseKeyForm. Any entry
        /// of a new key, whether by auto fetch, renewal or the form, stores it and calls this
        /// method again to validate it.
        /// </summary>
        public static CheckLicenseKeyResult CheckLicenseKey()
        {
            try
            {
                //Skip add-in licensing for local deployment
                if (!System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed || ApplicationState.Debug)
                    return CheckLicenseKeyResult.ValidLicenseKey;

                // DecryptLicenseKey reports validity and returns the expiration date through an
                // out parameter. The computer name it also returns is not used here.
                var licenseKey = GetLicenseKey();
                var isValid = InternalLicenseKey.DecryptLicenseKey(licenseKey, out string computerName, out DateTime expirationDate, out string errorMessage);

                // With an unusable stored key, a license is first requested from the server for
                // this user's email. Only if that yields nothing is the invalid-key exception
                // raised.
                if (!isValid)
                {
                    var autoUserLicense = TryAutoFetchUserLicense();
                    if(autoUserLicense != null)
                    {
                        SetLicenseKey(autoUserLicense.LicenseKey);
                        if (autoUserLicense.UserSettings != null)
                            ImportMdmUserSettings(autoUserLicense.UserSettings);
                        return CheckLicenseKey();
                    }
                    
                    throw new LicenseKeyException(errorMessage, !isValid, false);
                }

                // A renewal is requested when the key has expired and auto renewal is on, or when
                // it expires within the next 7 days. Example, with today as day D: expiry D+3
                // matches the second test, expiry D-1 with auto renewal on matches the first, and
                // expiry D+10 matches neither.
                if (((DateTime.Today > expirationDate) && AutoRenewLicenseKeyWhenExpired) || ((DateTime.Today.AddDays(7) > expirationDate) && expirationDate >= DateTime.Today))
                {
                    // An empty result means no new key was issued, and the current key is checked
                    // against its date below.
                    var newLicenceKey = AzureFunctionWebRequest.RequestNewLicenseKey(licenseKey, false);

                    if (!string.IsNullOrEmpty(newLicenceKey))
                    {
                        SetLicenseKey(newLicenceKey);
                        return CheckLicenseKey();
                    }
                    else if ((string.IsNullOrEmpty(newLicenceKey)) && (DateTime.Today > expirationDate) && AutoRenewLicenseKeyWhenExpired)
                    {
                        //Disable AutoRenewLicenseKeyWhenExpired if requesting new licensekey returns an error
                        //Prevents loosing the successful checkLicenseKey check result while using Excel and the Azure License updater fails
                        SetSetting(Label.AutoRenewLicenseKeyWhenExpired, "0");
                        AutoRenewLicenseKeyWhenExpired = false;
                    }
                }

                // Example: expiry D-1 is thrown as expired. Expiry D+3 is thrown only as a
                // warning, which the catch answers with ValidLicenseKey.
                if (DateTime.Today > expirationDate)
                    throw new LicenseKeyException($"BRALERIX MDM Add-in LicenseKey has expired on {expirationDate.ToShortDateString()}", false, true);
                else if (DateTime.Today.AddDays(7) > expirationDate)
                    throw new LicenseKeyException($"BRALERIX MDM Add-in LicenseKey will expire on {expirationDate.ToShortDateString()}", false, false);

                return CheckLicenseKeyResult.ValidLicenseKey;
            }
            catch (LicenseKeyException e)
            {
                // Only an invalid key gets the error box. Invalid and expired keys then open the
                // key form, and the near-expiry warning goes to the else branch.
                if (e.IsInvalidLicenseKey)
                    System.Windows.Forms.MessageBox.Show($"{e.Message}", "LicenseKey", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                if (e.IsInvalidLicenseKey || e.IsExpiredLicenseKey)
                {
                    // For an invalid key the form opens blank; for an expired key it is prefilled
                    // with the stored key.
                    string currentLicenseKey = (e.IsInvalidLicenseKey) ? string.Empty : GetLicenseKey();
                    var licenseKeyForm = new LicenseKeyForm(currentLicenseKey);
                    if (licenseKeyForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        SetLicenseKey(licenseKeyForm.LicenseKey);
                        System.Windows.Forms.MessageBox.Show(DialogMessages.NewLicenseKeySuccessfullyApplied, "New License Key", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);

                        if (licenseKeyForm.UserLicense != null && licenseKeyForm.UserLicense.UserSettings != null)
                            ImportMdmUserSettings(licenseKeyForm.UserLicense.UserSettings);

                        return CheckLicenseKey();
                    }
                    // Closing the form without OK leaves the stored key unchanged and reports
                    // expired or invalid, as the exception said.
                    return e.IsExpiredLicenseKey ? CheckLicenseKeyResult.ExpiredLicenseKey : CheckLicenseKeyResult.InvalidLicenseKey;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"{e.Message}", "LicenseKey", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return CheckLicenseKeyResult.ValidLicenseKey;
                }
            }
            catch (Exception)
            {
                // Any other failure, such as from decryption, the web requests or the settings
                // import, is reported as an invalid key.
                System.Windows.Forms.MessageBox.Show("Something went wrong checking the LicenseKey.", "LicenseKey", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return CheckLicenseKeyResult.InvalidLicenseKey;
            }
        }

        /// <summary>
        /// Returns null when no email address can be found. Otherwise it asks the server for a
        /// first license for this machine, user and add-in version. Both email lookups run even
        /// when the directory already gave an address, because the Office call also fills the list
        /// of Excel hosts that is sent along.
        /// </summary>
        private static UserLicense TryAutoFetchUserLicense()
        {
            string machineName = Environment.MachineName;
            string machineDomain = Environment.UserDomainName;
            string machineUserName = Environment.UserName;

            string emailAd = AccountInfo.GetUserEmailFromAD();
            string emailOffice = AccountInfo.GetUserEmailFromOffice365(Globals.ThisAddIn.Application, out List<string> excelHosts);

            var emailAddress = !string.IsNullOrEmpty(emailAd) ? emailAd : emailOffice;
            if(string.IsNullOrEmpty(emailAddress))
                return null;

            string addinAssemblyVersion = ApplicationState.GetPublishVersion();

            return AzureFunctionWebRequest.RequestInitialLicenseKey(machineName, machineDomain, machineUserName, emailAddress, addinAssemblyVersion, excelHosts, false);
        }

        #region MyFavorites Methods
        /// <summary>
        /// Returns a deferred query over the live list, so enumerating it after a favourite is
        /// added or removed shows the change. A null databaseNames means all databases on that
        /// server.
        /// </summary>
        public static IEnumerable<MyFavoriteTableInfo> GetMyFavoriteTables(string serverName, IList<string> databaseNames = null)
        {
            var results = MyFavoriteTables.Where(x => x.ServerName == serverName);
            if (databaseNames != null)
                results = results.Where(x => databaseNames.Contains(x.DatabaseName));
            return results;
        }

        /// <summary>
        /// A favourite is identified by all four values. SingleOrDefault throws
        /// InvalidOperationException if two entries match all four, because AddFavoriteTable does
        /// not check for an existing match.
        /// </summary>
        public static MyFavoriteTableInfo GetMyFavoriteTable(string serverName, string databaseName, string tableName, string displayName)
        {
            return MyFavoriteTables.SingleOrDefault(x => x.ServerName == serverName && x.DatabaseName == databaseName && x.TableName == tableName && x.DisplayName == displayName);
        }

        /// <summary>
        /// Each change is written straight to the configuration file as JSON through
        /// SaveMyFavoritesToConfig.
        /// </summary>
        public static void AddFavoriteTable(MyFavoriteTableInfo newFavoriteTable)
        {
            MyFavoriteTables.Add(newFavoriteTable);
            SaveMyFavoritesToConfig();
        }

        public static bool UpdateFavoriteTableDisplayName(string serverName, string databaseName, string tableName, string displayName, string newDisplayName)
        {
            MyFavoriteTableInfo tableInfo = GetMyFavoriteTable(serverName, databaseName, tableName, displayName);
            if (tableInfo == null)
                return false;
            tableInfo.DisplayName = newDisplayName;
            SaveMyFavoritesToConfig();
            return true;
        }

        public static bool RemoveFavoriteTable(string serverName, string databaseName, string tableName, string displayName)
        {
            MyFavoriteTableInfo tableInfo = GetMyFavoriteTable(serverName, databaseName, tableName, displayName);
            if (tableInfo == null)
                return false;
            MyFavoriteTables.Remove(tableInfo);
            SaveMyFavoritesToConfig();
            return true;
        }

        /// <summary>
        /// Stores the whole list as one JSON string under MyFavorites, which
        /// LoadApplicationSpecificConfiguration reads back.
        /// </summary>
        private static void SaveMyFavoritesToConfig()
        {
            SetSetting(Label.MyFavorites, JsonConvert.SerializeObject(MyFavoriteTables));
        }
        #endregion MyFavorites Methods

        /// <summary>
        /// Asks the server whether this machine should upgrade. UpgradeType "ASK" prompts first,
        /// "FORCE" upgrades without asking, and any other value does nothing. CanUpgradeFromExcel
        /// chooses between copying files in process and launching the separate upgrader.
        /// </summary>
        public static void CheckForUpgrade()
        {
            string machineName = Environment.MachineName;
            string machineDomain = Environment.UserDomainName;
            string machineUserName = Environment.UserName;
            var upgradeResult = AzureFunctionWebRequest.CheckForMachineUpgrade(machineName, machineDomain, machineUserName, ApplicationState.GetPublishVersion());
            if (upgradeResult.IsUpgradeAvailable)
            {
                if (!upgradeResult.CanUpgradeFromExcel)
                {
                    switch (upgradeResult.UpgradeType)
                    {
                        case "ASK":
                            if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show($"A new MDM Add-in version ({upgradeResult.Version}) is available." + Environment.NewLine + "Do you want to upgrade?", "Upgrade?", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question))
                                UpgradeFromProcessStart();
                            break;
                        case "FORCE":
                            UpgradeFromProcessStart();
                            break;
                    }
                }
                else
                {
                    switch (upgradeResult.UpgradeType)
                    {
                        case "ASK":
                            if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show($"A new MDM Add-in version ({upgradeResult.Version}) is available." + Environment.NewLine + "Do you want to upgrade?", "Upgrade?", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question))
                                Upgrade(upgradeResult.DownloadUrl);
                            break;
                        case "FORCE":
                            Upgrade(upgradeResult.DownloadUrl);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the upgrader zip to the temp folder, extracts it into a fresh temp subfolder
        /// and starts its executable through explorer.exe. Any failure causes one retry with retry
        /// set to true. A second failure is reported to the server and shown to the user.
        /// </summary>
        public static void UpgradeFromProcessStart(bool retry = false)
        {
            try
            {
                //Download MdmAddinUpgrader
                var mdmAddinUpgraderDownloadLocation = Path.Combine(Path.GetTempPath(), "mdmaddinupgrader.zip");
                var mdmAddinUpgraderDownloadClient = new Azure.Storage.Blobs.BlobClient(new Uri(MdmAddinUpgraderDownloadUrl));
                mdmAddinUpgraderDownloadClient.DownloadTo(mdmAddinUpgraderDownloadLocation);

                // We copy MdmAddinUpgrader to a Temp folder for security reasons and to remove prior installations
                var updateUpgraderSourceLocation = Path.Combine(Path.GetTempPath(), "MdmAddinUpgrader");
                // Deleting an earlier extraction first avoids mixing old and new files, since
                // ExtractToDirectory throws when a file it writes already exists.
                if (Directory.Exists(updateUpgraderSourceLocation))
                    new DirectoryInfo(updateUpgraderSourceLocation).Delete(true);

                System.IO.Compression.ZipFile.ExtractToDirectory(mdmAddinUpgraderDownloadLocation, updateUpgraderSourceLocation);
                File.Delete(mdmAddinUpgraderDownloadLocation);

                //Start Update MdmAddinUpgrader located in Temp
                System.Diagnostics.Process.Start("explorer.exe", Path.Combine(updateUpgraderSourceLocation, "MdmAddinUpgrader.exe"));
            }
            catch (Exception e)
            {
                // The retry repeats the whole download and extraction from the start.
                if (!retry)
                    UpgradeFromProcessStart(true);
                else
                {
                    var errorMessage = e.Message + Environment.NewLine + Environment.NewLine + e.StackTrace + Environment.NewLine + $"Installer UpdateLocation: {GetInstallerUpdateLocation()}";

                    AzureFunctionWebRequest.NotifyCriticalError(GetLicenseKey(), ApplicationState.GetPublishVersion(), errorMessage);
                    System.Windows.Forms.MessageBox.Show(DialogMessages.UpgradeFailed, "Upgrade Failed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Downloads the new version from downloadUrl, extracts it under the temp folder and copies
        /// it over the folder of the deployment's update location. The temp files are then deleted.
        /// Any failure is reported with the update location and shown as a failed upgrade.
        /// </summary>
        public static void Upgrade(string downloadUrl)
        {
            try
            {
                //Download new version to update add-in
                var updateLocation = GetInstallerUpdateLocation().Replace("%20", " ");
                // GetInstallerUpdateLocation returns null when the add-in is not network deployed,
                // and Replace then throws, which lands in the catch. Encoded spaces ("%20") are
                // turned back into spaces so the path is a valid folder.
                var updateFolder = Path.GetDirectoryName(updateLocation);
                var updateDownloadLocation = Path.Combine(Path.GetTempPath(), "mdmaddin.zip");
                var updateDownloadClient = new Azure.Storage.Blobs.BlobClient(new Uri(downloadUrl));
                updateDownloadClient.DownloadTo(updateDownloadLocation);

                //We copy the files to a Temp folder for security reasons
                var updateSourceLocation = Path.Combine(Path.GetTempPath(), "MdmAddinInstaller");
                // Earlier extractions are removed so that ExtractToDirectory does not meet
                // existing files.
                if (Directory.Exists(updateSourceLocation))
                    new DirectoryInfo(updateSourceLocation).Delete(true);
                System.IO.Compression.ZipFile.ExtractToDirectory(updateDownloadLocation, updateSourceLocation);

                // The extracted files overwrite those at the update location. Files that exist
                // only in the target folder are left in place.
                CopyDirectory(new DirectoryInfo(updateSourceLocation), new DirectoryInfo(updateFolder));
                if (Directory.Exists(updateSourceLocation))
                    new DirectoryInfo(updateSourceLocation).Delete(true);
                File.Delete(updateDownloadLocation);

                System.Windows.Forms.MessageBox.Show(DialogMessages.UpgradeSucceeded, "Upgrade applied", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
            catch (Exception e)
            {
                var errorMessage = e.Message + Environment.NewLine + Environment.NewLine + e.StackTrace + Environment.NewLine + $"Installer UpdateLocation: {GetInstallerUpdateLocation()}";

                AzureFunctionWebRequest.NotifyCriticalError(GetLicenseKey(), ApplicationState.GetPublishVersion(), errorMessage);
                System.Windows.Forms.MessageBox.Show(DialogMessages.UpgradeFailed, "Upgrade Failed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Recurses into subfolders first and then copies the files at this level, overwriting
        /// existing ones. CreateDirectory returns the existing folder when a target subfolder is
        /// already there.
        /// </summary>
        private static void CopyDirectory(DirectoryInfo sourceDirectory, DirectoryInfo targetDirectory)
        {
            var diSourceSubDir = sourceDirectory.GetDirectories();

            foreach (var item in diSourceSubDir)
            {
                var nextTargetSubDir = Path.Combine(targetDirectory.FullName, item.Name);
                var diTargetSubDir = Directory.CreateDirectory(nextTargetSubDir);
                CopyDirectory(item, diTargetSubDir);
            }

            // Access and missing-folder errors are written to the console and rethrown, so
            // Upgrade's catch still reports them.
            try
            {
                var files = sourceDirectory.GetFiles("*.*");
                foreach (var file in files)
                    File.Copy(file.FullName, Path.Combine(targetDirectory.FullName, file.Name), true);
            }
            catch (UnauthorizedAccessException e)
            {
                Console.WriteLine(e.Message);
                throw e;
            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine(e.Message);
                throw e;
            }
        }

        /// <summary>
        /// CurrentDeployment throws when the add-in is not network deployed, and that case yields
        /// null here.
        /// </summary>
        private static string GetInstallerUpdateLocation()
        {
            try
            {
                return System.Deployment.Application.ApplicationDeployment.CurrentDeployment.UpdateLocation.LocalPath;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /* MDM Connection Settings */
        internal static MdmUserSettings GetMdmUserSettings()
        {
            // Builds the settings snapshot sent by UpdateUserConfig. Connection strings go out as
            // stored, still protected, and the favourites JSON is encrypted with CryptoHelper. The
            // data form button, manage sheets group and auto-renew flags are not included.
            List<KeyValuePair<string, string>> connections = new List<KeyValuePair<string, string>>();
            if (ConfigurationManager.GetSection("connectionStrings") != null)
            {
                var configConnections = ConfigurationManager.ConnectionStrings;
                foreach (ConnectionStringSettings connection in configConnections)
                    connections.Add(new KeyValuePair<string, string>(connection.Name, connection.ConnectionString));
            }

            return new MdmUserSettings
            {
                Connections = connections,
                HideAutoIncrementColumns = HideAutoIncrementColumns,
                SaveEmptyValueAsNullWhenPossible = SaveEmptyValueAsNullWhenPossible,
                KeepSelectedFiltersAndSortingOnSave = KeepSelectedFiltersAndSortingOnSave,
                TrimOnSave = TrimOnSave,
                ShowHiddenTables = ShowHiddenTables,
                ShowHiddenColumns = ShowHiddenColumns,
                DisplayNullAsBlank = DisplayNullAsBlank,
                PreloadFilterRowCountThreshold = PreloadFilterRowCountThreshold,
                MyFavoriteTables = CryptoHelper.Encrypt(JsonConvert.SerializeObject(MyFavoriteTables)),
                ShowMyFavoritesByDefault = ShowMyFavoritesByDefault,
                ExportToFileFolder = ExportToFileFolder
            };
        }

        /// <summary>
        /// Applies a settings snapshot to the configuration file and reloads all static state
        /// through LoadConfiguration. Returns false only when the configuration cannot be opened.
        /// </summary>
        internal static bool ImportMdmUserSettings(MdmUserSettings mdmUserSettings)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config == null)
                return false;

            // Only keys that already exist in the file are taken from the snapshot, and an empty
            // value from it leaves the current value unchanged.
            foreach (var appSettingKey in config.AppSettings.Settings.AllKeys)
            {
                string mdmUserSettingValue = mdmUserSettings.GetSettingValue(appSettingKey);
                if (!string.IsNullOrEmpty(mdmUserSettingValue))
                    config.AppSettings.Settings[appSettingKey].Value = mdmUserSettingValue;
            }

            // Connections are inserted or updated by name, and connections missing from the
            // snapshot are kept. Values are written as given, so they must already be protected
            // text that LoadSavedConnections can unprotect.
            foreach (var connection in mdmUserSettings.Connections)
            {
                bool connectionExists = false;
                foreach (ConnectionStringSettings cs in config.ConnectionStrings.ConnectionStrings)
                {
                    if (cs.Name == connection.Key)
                    {
                        connectionExists = true;
                        break;
                    }
                }
                if (connectionExists)
                    config.ConnectionStrings.ConnectionStrings[connection.Key].ConnectionString = connection.Value;
                else
                {
                    var newConnection = new ConnectionStringSettings(connection.Key, connection.Value);
                    config.ConnectionStrings.ConnectionStrings.Add(newConnection);
                }
            }

            config.Save(ConfigurationSaveMode.Full, forceSaveAll: true);
            ConfigurationManager.RefreshSection("appSettings");
            ConfigurationManager.RefreshSection("connectionStrings");

            // The reload rereads every section into the static properties and merges saved
            // connections into the ApplicationState dictionaries, whose existing entries stay.
            LoadConfiguration();

            return true;
        }

        internal static void UpdateUserConfig(MdmUserSettings userSettings)
        {
            // The key is read before CheckLicenseKey runs. If that check stores a new key through
            // a renewal or the form, the value read here is still the one sent with the settings.
            string licenseKey = GetLicenseKey();
            if (CheckLicenseKey() == CheckLicenseKeyResult.ValidLicenseKey && !string.IsNullOrEmpty(licenseKey))
            {
                string machineName = Environment.MachineName;
                string machineDomain = Environment.UserDomainName;
                string machineUserName = Environment.UserName;
                AzureFunctionWebRequest.UpdateUserConfig(licenseKey, machineName, machineDomain, machineUserName, userSettings);
            }
        }
    }
}
