using System.Collections.Generic;
using System.Deployment.Application;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Microsoft.Office.Tools;

namespace SyreRo.Model
{
    /// <summary>
    /// State shared by the whole add-in while Excel runs: known and open connections, the table
    /// tree cache, the task panes and the layout of the internal columns of a managed sheet.
    /// </summary>
    public static class ApplicationState
    {
        public const string ApplicationName = "BRALERIX MDM Add-in";

        /// <summary>
        /// Column A of a managed sheet holds the internal key of each row: the values of the
        /// primary-key columns (of all columns without a primary key) joined by
        /// InternalKeySeparator. Row 1 of that column holds InternalKeyColumn as header text.
        /// </summary>
        public const int InternalKeyColumnNumber = 1;

        public const string InternalKeyColumn = "MDM_InternalKey";

        public const string InternalKeySeparator = "|~|";

        /// <summary>
        /// Number of internal columns in front of the data, so database column j (0-based) sits
        /// in sheet column j + 1 + ColumnOffsetForInternalColumns.
        /// </summary>
        public const int ColumnOffsetForInternalColumns = 1;

        /// <summary>
        /// SQL Server system databases left out of the database lists, as a list of SQL literals.
        /// </summary>
        public const string ExcludedDatabases = "'master', 'tempdb', 'model', 'msdb'";

        /// <summary>
        /// Saved connections by key "server#authentication type".
        /// </summary>
        public static Dictionary<string, MdmConnection> AvailableConnections { get; } = new Dictionary<string, MdmConnection>();

        /// <summary>
        /// Position of each saved connection in the settings, by the same key.
        /// </summary>
        public static Dictionary<string, int> AvailableConnectionsIndex { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Keys of the connections shown in the table selector.
        /// </summary>
        public static List<string> OpenConnections { get; } = new List<string>();

        /// <summary>
        /// Databases and tables read per open connection, by connection key.
        /// </summary>
        public static Dictionary<string, TableCacheEntry> TableCache { get; } = new Dictionary<string, TableCacheEntry>();

        /// <summary>
        /// The workbook that was active when the connection was made.
        /// </summary>
        public static string WorkbookName { get; set; }

        /// <summary>
        /// True only while a debugger is attached.
        /// </summary>
        public static bool Debug
        {
            get { return Debugger.IsAttached; }
        }

        /// <summary>
        /// Language of the user interface; the VSTO runtime sets the add-in's UI culture to the one
        /// of Office.
        /// </summary>
        public static string ApplicationTwoLetterISOLanguageName
        {
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; }
        }

        public static bool IsNetworkDeployed()
        {
            return ApplicationDeployment.IsNetworkDeployed;
        }

        /// <summary>
        /// The ClickOnce version of the installed add-in, or the assembly version when it is not
        /// installed through ClickOnce.
        /// </summary>
        public static string GetPublishVersion()
        {
            return ApplicationDeployment.IsNetworkDeployed
                ? ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString()
                : Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Major version of the running Excel (e.g. 16 for "16.0"), or 0 when it cannot be read.
        /// </summary>
        public static int GetOfficeVersion()
        {
            var version = Globals.ThisAddIn.Application.Version;
            return int.TryParse(version.Split('.')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int majorVersion) ? majorVersion : 0;
        }

        public static class Options
        {
            /// <summary>
            /// On at start, as the ribbon's toggle starts checked ("Disable Dropdowns").
            /// </summary>
            public static bool EnableDropdownHelper { get; set; } = true;
        }

        /// <summary>
        /// The task panes are created on connect and disposed on disconnect.
        /// </summary>
        public static class TaskPanes
        {
            public static CustomTaskPane TaskPaneDatabaseTableSelector { get; set; }

            public static CustomTaskPane TaskPaneDropdownHelper { get; set; }
        }
    }
}
