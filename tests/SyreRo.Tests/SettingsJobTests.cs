/*
 * Drives the add-in's ribbon through AddInHost and checks that option check boxes, the preload
 * row-count threshold, settings export and import, the license dialog and the support and info
 * buttons reach the application configuration and come back from it. Modal forms are handed to a
 * Dialogs callback. The callback returns None for forms whose controls are filled and whose
 * buttons are pressed by work queued with BeginInvoke, and OK for forms the test does not handle.
 * Stored values are read straight from the executable's config file through Setting, so each check
 * sees what was written to disk, not only the in-memory ApplicationConfig values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyreRo.Crypto;
using SyreRo.Forms;
using SyreRo.Model;
using Xunit;

namespace SyreRo.Tests
{
    public class SettingsJobTests
    {
        /// <summary>
        /// Opens the executable's configuration on every call instead of using the cached
        /// ConfigurationManager.AppSettings, so the value is whatever was last saved to the file.
        /// Returns null when the key is absent.
        /// </summary>
        private static string Setting(string key)
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[key]?.Value;
        }

        /// <summary>
        /// Each check box is clicked twice so it ends in its starting state. Between the clicks the
        /// option is set back in memory, and LoadConfiguration must bring the flipped value back,
        /// which proves the click saved it to the file.
        /// </summary>
        [Fact]
        public void OptionCheckBoxesAndThePreloadThresholdAreStoredInTheConfigAndReadBack()
        {
            using (var host = new AddInHost())
            {
                var ribbon = host.Ribbon;
                // Each key is both the appSettings key and the name of a static ApplicationConfig
                // property looked up by reflection, so the key must match the property name
                // exactly.
                var checkBoxes = new[]
                {
                    (ribbon.cbSaveEmptyValueAsNull, "SaveEmptyValueAsNullWhenPossible"), (ribbon.cbHideAutoIncrementColumns, "HideAutoIncrementColumns"),
                    (ribbon.cbKeepSelectedFiltersAndSortingOnSave, "KeepSelectedFiltersAndSortingOnSave"), (ribbon.cbTrimOnSave, "TrimOnSave"),
                    (ribbon.cbDisplayNullAsBlank, "DisplayNullAsBlank"), (ribbon.cbShowHiddenTables, "ShowHiddenTables"),
                    (ribbon.cbShowMyFavoritesByDefault, "ShowMyFavoritesByDefault"), (ribbon.cbShowHiddenColumns, "ShowHiddenColumns")
                };
                foreach (var (checkBox, key) in checkBoxes)
                {
                    var option = typeof(ApplicationConfig).GetProperty(key);
                    var was = checkBox.Checked;
                    // Before any click, the box must mirror the current option.
                    Assert.Equal(was, (bool)option.GetValue(null));

                    checkBox.PerformClick();
                    // Options are stored as "1" or "0", so a box that was checked writes "0" after
                    // the click.
                    Assert.Equal(was ? "0" : "1", Setting(key));
                    // Putting the old value back in memory means the next assertion can only pass
                    // if LoadConfiguration reads the flipped value from the config file.
                    option.SetValue(null, was);
                    ApplicationConfig.LoadConfiguration();
                    Assert.Equal(!was, (bool)option.GetValue(null));

                    // The second click restores the original state, so the test leaves each option
                    // as it found it.
                    checkBox.PerformClick();
                    Assert.Equal(was ? "1" : "0", Setting(key));
                }

                // the threshold: one beyond the sheet's rows is refused, the dialog stays open for another value
                var threshold = ApplicationConfig.PreloadFilterRowCountThreshold;
                var seen = SetThreshold(ribbon, ExcelLimitations.MaximumNumberOfRows + 1, 5000);
                // The refused value produces a recorded message prefixed with the threshold
                // caption, and the dialog then accepts 5000.
                Assert.Contains(seen, x => x.StartsWith("Preload Filter RowCount Threshold: "));
                Assert.Equal("5000", Setting("PreloadFilterRowCountThreshold"));
                // The button label shows the accepted value followed by an ellipsis.
                Assert.Equal("Preload Filter RowCount Threshold: 5000...", ribbon.btnPreloadFilterRowCountThreshold.Label);
                // As with the check boxes, the old value is put back in memory and reloaded to
                // prove that 5000 came from the file.
                ApplicationConfig.PreloadFilterRowCountThreshold = threshold;
                ApplicationConfig.LoadConfiguration();
                Assert.Equal(5000, ApplicationConfig.PreloadFilterRowCountThreshold);

                // Writes the original threshold back so later tests see the configuration
                // unchanged.
                SetThreshold(ribbon, threshold);
                Assert.Equal(threshold.ToString(), Setting("PreloadFilterRowCountThreshold"));
            }
        }

        /// <summary>Enters each value in turn in the threshold dialog and confirms it.</summary>
        private static string[] SetThreshold(CustomRibbon ribbon, params int[] values)
        {
            // Only PreloadFilterThresholdForm is handled, and every other form gets OK. The values
            // are entered and confirmed later on the form's thread, after this callback has
            // returned None.
            using (var dialogs = new Dialogs(form =>
            {
                if (!(form is PreloadFilterThresholdForm thresholdForm)) return DialogResult.OK;
                thresholdForm.BeginInvoke((Action)(() =>
                {
                    // With (MaximumNumberOfRows + 1, 5000), the first confirm is refused and the
                    // dialog stays open. The second confirm, with 5000, is the one kept.
                    foreach (var value in values)
                    {
                        PgJobHost.Control<NumericUpDown>(thresholdForm, "nudPreloadFilterRowCountThreshold").Value = value;
                        PgJobHost.Control<Button>(thresholdForm, "btnConfirm").PerformClick();
                    }
                }));
                return DialogResult.None;
            }))
            {
                ribbon.btnPreloadFilterRowCountThreshold.PerformClick();
                // Returns the texts Dialogs recorded during the click, including any refusal
                // message.
                return dialogs.Seen.ToArray();
            }
        }

        /// <summary>
        /// Exports the settings to a temp file and checks the JSON against the live configuration.
        /// It then imports a changed copy and finally imports the export again, which must restore
        /// the original state.
        /// </summary>
        [Fact]
        public void ExportSettingsWritesTheJsonFileAndImportSettingsAppliesOne()
        {
            var exported = Path.Combine(Path.GetTempPath(), "syrero_job_jconnect_export.json");
            var changed = Path.Combine(Path.GetTempPath(), "syrero_job_jconnect_import.json");
            // The export file is deleted first, so the read below can only see what this run
            // wrote.
            File.Delete(exported);
            using (var host = new AddInHost())
            {
                // (what a failed run may have left)
                foreach (var left in ApplicationConfig.GetMyFavoriteTables("srv").ToList())
                    ApplicationConfig.RemoveFavoriteTable(left.ServerName, left.DatabaseName, left.TableName, left.DisplayName);
                // ChooseFile answers the save dialog opened by the export button with the temp
                // path.
                using (new Dialogs(form => ChooseFile(form, exported, "Save")))
                    host.Ribbon.btnExportSettings.PerformClick();

                var json = JObject.Parse(File.ReadAllText(exported));
                Assert.Equal(ApplicationConfig.TrimOnSave, (bool)json["TrimOnSave"]);
                Assert.Equal(ApplicationConfig.PreloadFilterRowCountThreshold, (int)json["PreloadFilterRowCountThreshold"]);
                // Favourites are stored encrypted in the export. Once decrypted, they must give
                // the same server and display-name pairs as the MyFavorites config value.
                Assert.Equal(Favorites(Setting("MyFavorites")), Favorites(CryptoHelper.Decrypt((string)json["MyFavoriteTables"], false)));
                // The export holds one JSON entry per configured connection string.
                Assert.Equal(ConfigurationManager.ConnectionStrings.Count, json["Connections"].Count());

                // import a changed copy: the values land in the config, the options and the ribbon
                json["TrimOnSave"] = !ApplicationConfig.TrimOnSave;
                json["PreloadFilterRowCountThreshold"] = 777;
                // A single favourite on server srv named T, encrypted the same way the export
                // stores favourites.
                json["MyFavoriteTables"] = CryptoHelper.Encrypt("[{\"ServerName\":\"srv\",\"DatabaseName\":\"db\",\"TableName\":\"public.t\",\"DisplayName\":\"T\"}]");
                File.WriteAllText(changed, json.ToString());
                // The value is kept before the import, because the import changes
                // ApplicationConfig.TrimOnSave.
                var trimOnSave = ApplicationConfig.TrimOnSave;
                using (new Dialogs(form => ChooseFile(form, changed, "Open")))
                    host.Ribbon.btnImportSettings.PerformClick();

                // The import must reach three places: the config file, the in-memory option and
                // the ribbon check box.
                Assert.Equal(trimOnSave ? "0" : "1", Setting("TrimOnSave"));
                Assert.Equal(!trimOnSave, host.Ribbon.cbTrimOnSave.Checked);
                Assert.Equal(777, ApplicationConfig.PreloadFilterRowCountThreshold);
                Assert.Equal("Preload Filter RowCount Threshold: 777...", host.Ribbon.btnPreloadFilterRowCountThreshold.Label);
                // Single proves that exactly one favourite exists on srv after the import. The
                // cleanup at the start of the test ensured there was none before.
                Assert.Equal("T", ApplicationConfig.GetMyFavoriteTables("srv").Single().DisplayName);

                // importing the export restores what was there
                using (new Dialogs(form => ChooseFile(form, exported, "Open")))
                    host.Ribbon.btnImportSettings.PerformClick();
                Assert.Equal(trimOnSave, ApplicationConfig.TrimOnSave);
                // The export was written while srv had no favourites, so importing it again
                // removes the one just added.
                Assert.Empty(ApplicationConfig.GetMyFavoriteTables("srv"));
            }
        }

        /// <summary>
        /// Reduces a favourites JSON array to "server/display name" strings so two lists can be
        /// compared without the other fields. JSON null deserializes to null and yields an empty
        /// array.
        /// </summary>
        private static string[] Favorites(string json)
        {
            return (JsonConvert.DeserializeObject<List<MyFavoriteTableInfo>>(json) ?? new List<MyFavoriteTableInfo>()).Select(x => x.ServerName + "/" + x.DisplayName).ToArray();
        }

        /// <summary>Types the path into the file dialog's file name box and presses its Save/Open button.</summary>
        private static DialogResult ChooseFile(Form form, string path, string button)
        {
            // The file dialog is recognised by its file-name box holding the default name. Any
            // other form is closed with OK.
            var fileName = form.Controls.OfType<ComboBox>().SingleOrDefault(x => x.Text == "MdmUserSettings.json");
            if (fileName == null) return DialogResult.OK;
            fileName.Text = path;
            // The Save or Open click is queued with BeginInvoke, so it runs after this callback
            // has returned None and the new path is in the box.
            form.BeginInvoke((Action)(() => form.Controls.OfType<Button>().Single(x => x.Text == button).PerformClick()));
            return DialogResult.None;
        }

        /// <summary>
        /// Opens the license dialog and reads its status before and after typing text that is not a
        /// key. It then requests a key and cancels, and checks the recorded messages and that no
        /// key was stored.
        /// </summary>
        [Fact]
        public void LicenseInfoShowsTheKeyStatusChecksAPastedKeyAndRequestsOneFromTheService()
        {
            using (var host = new AddInHost())
            {
                // These are filled inside the callback and asserted only after the ribbon click
                // returns.
                string empty = null, pasted = null;
                bool confirmable = true;
                using (var dialogs = new Dialogs(form =>
                {
                    // The email form is filled and confirmed directly inside the callback.
                    if (form is EmailAddressForm email)
                    {
                        PgJobHost.Control<TextBox>(email, "tbEmailAddress").Text = "user@example.org";
                        PgJobHost.Control<Button>(email, "btnConfirm").PerformClick();
                        return DialogResult.None;
                    }
                    if (!(form is LicenseKeyForm license)) return DialogResult.OK;
                    // Status text while the key box is still empty.
                    empty = PgJobHost.Control<Label>(license, "lblStatus").Text;
                    // Typing into the box changes the status label and disables Confirm, as the
                    // assertions below expect.
                    PgJobHost.Control<TextBox>(license, "tbLicenseKey").Text = "not-a-licence-key";
                    pasted = PgJobHost.Control<Label>(license, "lblStatus").Text;
                    confirmable = PgJobHost.Control<Button>(license, "btnConfirm").Enabled;
                    // Request is pressed before Cancel, so its messages are recorded while the
                    // license dialog is still open.
                    license.BeginInvoke((Action)(() =>
                    {
                        PgJobHost.Control<Button>(license, "btnRequestKey").PerformClick();
                        PgJobHost.Control<Button>(license, "btnCancel").PerformClick();
                    }));
                    return DialogResult.None;
                }))
                {
                    host.Ribbon.btnLicenseKey.PerformClick();

                    Assert.Equal("Please enter your BRALERIX MDM Add-in license key.", empty);
                    Assert.NotEqual(empty, pasted);
                    Assert.False(confirmable);
                    // A single request is expected to give both the unreachable-service message
                    // and the processing message.
                    Assert.Contains(dialogs.Seen, x => x.StartsWith("Request LicenseKey: The license service could not be reached."));
                    Assert.Contains(dialogs.Seen, x => x == "Request LicenseKey: " + DialogMessages.NewLicenseKeyRequestProcessing);
                }
                // After Cancel, no license key may be left in the configuration.
                Assert.Null(ApplicationConfig.GetLicenseKey());
            }
        }

        [Fact]
        public void ContactSupportNamesTheSupportAddressAndInfoOpensTheTablesInfoUrl()
        {
            const string url = "http://127.0.0.1:59998/item-info";
            // PgJobHost gets a database name and SQL that creates table item with a comment
            // holding a Key/Value JSON array with an MDM_InfoUrl entry.
            using (var pg = new PgJobHost("syrero_job_jconnect_settings",
                "CREATE TABLE item (id int PRIMARY KEY); COMMENT ON TABLE item IS '[{\"Key\":\"MDM_InfoUrl\",\"Value\":\"" + url + "\"}]';"))
            {
                // Every form is answered with OK. Single below asserts that exactly one message
                // appeared.
                using (var dialogs = new Dialogs(form => DialogResult.OK))
                {
                    pg.Ribbon.btnContactSupport.PerformClick();
                    // (Mono has no COM: GetTypeFromProgID throws and the handler's error message runs)
                    Assert.Equal("Contact Support: " + DialogMessages.ContactSupportError, dialogs.Seen.Single());
                    // The error text itself must contain the support address.
                    Assert.Contains("support@mdm-addin.example", DialogMessages.ContactSupportError);
                }

                // Loading the table reads its comment. The MDM_InfoUrl entry makes the Info group
                // visible and puts the URL in the button's tooltip.
                pg.LoadTable("public.item");
                Assert.True(pg.Ribbon.grpInfo.Visible);
                Assert.Equal(url, pg.Ribbon.btnInfo.SuperTip);
                // Process.Start hands the URL to the shell (a browser on Windows); Mono here opens none and throws
                Assert.Throws<Win32Exception>(() => pg.Ribbon.btnInfo.PerformClick());
            }
        }
    }
}
