/*
 * Holds the fixed texts shown to the user in dialogs, each one a read-only static property. Every
 * getter returns a literal or joins parts into a new string each time it is read. Messages of two
 * lines join their parts with Environment.NewLine, so the break follows the platform's line
 * ending. A few messages insert live values from ExcelLimitations or ApplicationConfig. Because
 * nothing is cached, each read shows whatever those members return at that moment.
 */
using System;
using System.Linq;

namespace SyreRo.Model
{
    /// <summary>
    /// The class has no fields and no state, so any member can be read from anywhere, in any order,
    /// without setup.
    /// </summary>
    public static class DialogMessages
    {
        /// <summary>
        /// Gives a single-line instruction with no question, so it fits a dialog that only informs
        /// the user.
        /// </summary>
        public static string IsEditingInformation
        {
            get
            {
                return "You are currently editing a cell. Click a random cell in the worksheet to remove the focus from the formula bar.";
            }
        }

        /// <summary>
        /// Two lines: the consequence comes first, then the question, so answering yes reads as
        /// consent to throw away the pending edits.
        /// </summary>
        public static string SaveDialogDisconnectWarning
        {
            get
            {
                return "You have unsaved changes. Disconnecting will discard these changes." + Environment.NewLine + "Are you sure you want to disconnect?";
            }
        }

        /// <summary>
        /// Unlike the disconnect warning, this text says pending changes are saved, not discarded,
        /// before rows are deleted. The two texts describe opposite outcomes for unsaved work.
        /// </summary>
        public static string SaveDialogDeleteWarning
        {
            get
            {
                return "You have unsaved changes. Deleting one or more rows will first save any pending changes." + Environment.NewLine + "Are you sure you want to continue?";
            }
        }

        /// <summary>
        /// Points the user to rows marked red for data type errors. PreSaveDialogError uses the
        /// same red marking for rules that fail before any save is tried.
        /// </summary>
        public static string SaveDialogError
        {
            get
            {
                return "An error occurred during saving. Please check your connection and any rows with data type errors (marked in red).";
            }
        }

        public static string PreSaveDialogError
        {
            get
            {
                return "Some validation rules failed before saving." + Environment.NewLine + "Please check any rows with cells marked in red.";
            }
        }

        /// <summary>
        /// The first part ends with a space placed before Environment.NewLine, so the first line of
        /// the shown text ends with a trailing space.
        /// </summary>
        public static string SaveDialogConfigError
        {
            get
            {
                return "An error occurred while trying to save your last used configuration. " + Environment.NewLine + "Please contact your system administrator for further assistance.";
            }
        }

        /// <summary>
        /// ContactSupportInformation and ContactSupportError differ only in their first sentence,
        /// which says the mail could not be opened or that an error occurred. Both end with the
        /// same second line naming a support mailbox.
        /// </summary>
        public static string ContactSupportInformation
        {
            get
            {
                return "Unable to open an email to contact Support." + Environment.NewLine + "If you wish to contact Support, please send an email to support@mdm-addin.example";
            }
        }

        public static string ContactSupportError
        {
            get
            {
                return "An error occurred while trying to open an email to contact Support." + Environment.NewLine + "If you wish to contact Support, please send an email to support@mdm-addin.example";
            }
        }

        /// <summary>
        /// Has the same shape as ContactSupportError, but its second line names a separate
        /// licensing mailbox.
        /// </summary>
        public static string ContactLicenseKeyError
        {
            get
            {
                return "An error occurred while trying to open an email to contact License Key Support." + Environment.NewLine + "If you wish to contact Support, please send an email to licensedesk@mdm-addin.example";
            }
        }

        public static string TooManyFieldsDataForm
        {
            get
            {
                // MaximumFieldsDataForm is read on every call and joined by concatenation. With
                // its current value of 32, the text reads "contains more than 32 visible fields".
                return "The table you are editing contains more than " + ExcelLimitations.MaximumFieldsDataForm + " visible fields. Due to Excel limitations, the data form cannot be used on tables this size.";
            }
        }

        /// <summary>
        /// Warns that an old database server version was detected; it informs and asks no question.
        /// </summary>
        public static string SqlServerVersionWarning
        {
            get
            {
                return "SQL Server 2005 or earlier detected. Security features will not work properly and might result in data loss.";
            }
        }

        public static string SelectTableInformation
        {
            get
            {
                return "Please select a table in the dropdown.";
            }
        }

        /// <summary>
        /// Grey marks read-only columns here, as distinct from the red used for errors in the save
        /// messages above.
        /// </summary>
        public static string ReadOnlyColumnChanged
        {
            get
            {
                return "One or more read-only columns were changed (columns marked in grey). These changes will not be saved to the database.";
            }
        }

        public static string CannotConnectError
        {
            get
            {
                return "Cannot establish connection with entered data.";
            }
        }

        public static string NotAllowedToRemoveRows
        {
            get
            {
                return "You're not allowed to delete rows. Please refresh before proceeding.";
            }
        }

        public static string UnableToGenerateDropdownList
        {
            get
            {
                return "Unable to generate the dropdown list(s)." + Environment.NewLine + "Close all Excel instances and try again please.";
            }
        }

        /// <summary>
        /// Ends with a question, so answering yes means reloading the data without the current
        /// filter.
        /// </summary>
        public static string RefreshWithWhereClauseQuestion
        {
            get
            {
                return "The displayed data is a filtered subset of the entire dataset." + Environment.NewLine + "Do you want to reload the entire dataset?";
            }
        }

        /// <summary>
        /// The row and column figures are typed into the text with thousands separators. They are
        /// not read from ExcelLimitations.MaximumNumberOfRows or MaximumNumberOfColumns, so they
        /// stay the same if those members change.
        /// </summary>
        public static string TooMuchData
        {
            get
            {
                return "Excel can only handle up to 1,048,576 rows(including header row) by 16,384 columns.";
            }
        }

        public static string InsufficientReadRights
        {
            get
            {
                return "Insufficient read rights to open this table.";
            }
        }

        /// <summary>
        /// MaximumNumberOfRows is joined with no number formatting, so with 1048576 the first line
        /// reads "Excel can't load more than 1048576 records." without the separators used in
        /// TooMuchData.
        /// </summary>
        public static string PreloadFilterRowCountExcelLimitationsExceeded
        {
            get
            {
                return "Excel can't load more than " + ExcelLimitations.MaximumNumberOfRows + " records." + Environment.NewLine + "Please set a smaller value.";
            }
        }

        /// <summary>
        /// PreloadFilterRowCountThreshold is read each time this property is read, so the text
        /// shows the threshold in force at that moment rather than a value fixed at startup.
        /// </summary>
        public static string PreloadFilterRowCountThresholdExceeded
        {
            get
            {
                return "Preload Filter row count threshold is set to " + ApplicationConfig.PreloadFilterRowCountThreshold + " records." + Environment.NewLine + "Please redefine your filters or increase the threshold in your application settings.";
            }
        }

        /// <summary>
        /// Has the same first line as PreloadFilterRowCountExcelLimitationsExceeded, but its second
        /// line asks the user to change the filters instead of a set value.
        /// </summary>
        public static string PreloadFilterRowCountExceeded
        {
            get
            {
                return "Excel can't load more than " + ExcelLimitations.MaximumNumberOfRows + " records." + Environment.NewLine + "Please redefine your filters.";
            }
        }

        /// <summary>
        /// Covers an empty result, while PreloadFilterNoColumns covers an empty column selection;
        /// each asks the user to change the input.
        /// </summary>
        public static string PreloadFilterNoResult
        {
            get
            {
                return "No data using the current filters." + Environment.NewLine + "Please redefine your filters.";
            }
        }

        public static string PreloadFilterNoColumns
        {
            get
            {
                return "No columns have been selected." + Environment.NewLine + "Please select at least 1 column.";
            }
        }

        /// <summary>
        /// There are three refusals for favorites: a duplicate display name, a 'Top 1000' query and
        /// a history query. Each is one line with no question.
        /// </summary>
        public static string MyFavoriteTableDisplayNameAlreadyExists
        {
            get
            {
                return "There is already a favorite item with the same name.";
            }
        }

        public static string MyFavoriteTableTop1000NotSupported
        {
            get
            {
                return "It's not allowed to add a 'Top 1000' table query to your favorites.";
            }
        }

        public static string MyFavoriteHistoryTableNotSupported
        {
            get
            {
                return "It's not allowed to add a table history query to your favorites.";
            }
        }

        /// <summary>
        /// Confirms the key was applied, in contrast to NewLicenseKeyRequestProcessing, which says
        /// the key is still pending.
        /// </summary>
        public static string NewLicenseKeySuccessfullyApplied
        {
            get
            {
                return "BRALERIX MDM Add-in license key successfully applied.";
            }
        }

        public static string NewLicenseKeyRequestProcessing
        {
            get
            {
                return "We're processing your license key request." + Environment.NewLine + "Your license key will be available soon.";
            }
        }

        /// <summary>
        /// States the rule to the user: a selection may hold at most one restore point row per
        /// record.
        /// </summary>
        public static string IncorrectRestorePointSelection
        {
            get
            {
                return "Multiple restore point rows selected for a single record." + Environment.NewLine + "Please only select 1 restore point row per record.";
            }
        }

        public static string RestoreConfirmation
        {
            get
            {
                return "This action will update record(s) to the selected state." + Environment.NewLine + "Are you sure?";
            }
        }

        public static string UpgradeFailed
        {
            get
            {
                return "Upgrade failed." + Environment.NewLine + "The error message was sent to the support team.";
            }
        }

        public static string UpgradeSucceeded
        {
            get
            {
                return "Please restart your application to proceed installing the new version.";
            }
        }

        /// <summary>
        /// The database cannot be left empty. The second line offers two ways to fill it: pick from
        /// the dropdown or type it in.
        /// </summary>
        public static string LoginMandatoryDatabase
        {
            get
            {
                return "Database is mandatory." + Environment.NewLine + "Use the dropdown or enter the database manually.";
            }
        }

        /// <summary>
        /// SyncConfirmation and ExportConfirmation both end with a question. One warns of changes
        /// on the target database, the other of files written to disk.
        /// </summary>
        public static string SyncConfirmation
        {
            get
            {
                return "This action will modify data on the target database." + Environment.NewLine + "Are you sure?";
            }
        }

        public static string ExportConfirmation
        {
            get
            {
                return "This action will export data on disk." + Environment.NewLine + "Do you want to proceed?";
            }
        }

        /// <summary>
        /// Export and import each have a success text and a failure text. The failure texts give no
        /// detail about the cause.
        /// </summary>
        public static string ExportUserSettingsDone
        {
            get
            {
                return "Mdm Add-in User Settings successfully saved.";
            }
        }

        public static string ExportUserSettingsFailed
        {
            get
            {
                return "An error occurred storing the Mdm User Settings.";
            }
        }

        public static string ImportUserSettingsDone
        {
            get
            {
                return "Import Mdm Add-in User Settings done.";
            }
        }

        public static string ImportUserSettingsFailed
        {
            get
            {
                return "An error occurred importing the Mdm User Settings.";
            }
        }

        /// <summary>
        /// The driver prompts have the same shape: a line saying the driver is missing, then a
        /// yes/no question about downloading and installing it. The second prompt names the 64-bit
        /// build.
        /// </summary>
        public static string InstallSapHanaClientDriver
        {
            get
            {
                return "SAP Hana Client (hdbclient) Driver not found." + Environment.NewLine + "Do you want to download (from the SAP website) and proceed installing it?";
            }
        }

        public static string InstallDatabricksSimbaSparkDriver
        {
            get
            {
                return "Databricks Simba Spark (64-bit) Driver not found." + Environment.NewLine + "Do you want to download (from the Databricks website) and proceed installing it?";
            }
        }

        /// <summary>
        /// Names no action, unlike SaveDialogDisconnectWarning, so the text fits any step that
        /// would drop unsaved edits.
        /// </summary>
        public static string PendingChangeLostWarning
        {
            get
            {
                return "You have unsaved changes that will be lost." + Environment.NewLine + "Are you sure you want continue?";
            }
        }
    }
}
