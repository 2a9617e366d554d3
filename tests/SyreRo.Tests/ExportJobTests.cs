/*
 * Runs Export to File(s) from a PostgreSQL database. ExportConnect answers the ExportDataForm by
 * logging in to the source, choosing this instance's folder and pressing Export; the sheet then
 * lists each table with its action. LoadStatisticsAndExport loads the row counts and presses the
 * sync button, which writes one JSON file per exported table. Each test instance gets a new
 * temporary folder, deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using SyreRo.Forms;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SyreRo.Tests
{
    public class ExportJobTests : IDisposable
    {
        /// <summary>
        /// ModifiedBy has a default, so the inserted rows carry 'mdm' in it; the exported JSON at
        /// the end of the first test holds no such key.
        /// </summary>
        private const string Schema =
            "CREATE TABLE category (code varchar(10) PRIMARY KEY, label text);" +
            "INSERT INTO category VALUES ('A', 'Alpha'), ('B', 'Beta');" +
            "CREATE TABLE item (id int PRIMARY KEY, name varchar(20) NOT NULL DEFAULT 'new', category varchar(10) REFERENCES category(code), ModifiedBy text DEFAULT 'mdm');" +
            "INSERT INTO item VALUES (1, 'one', 'A'), (2, 'two', 'B'), (3, 'three', NULL);";

        /// <summary>
        /// xUnit creates a new class instance for every test, so each test writes into its own
        /// folder. The "N" format gives 32 hex digits without hyphens.
        /// </summary>
        private readonly DirectoryInfo _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "syrero_job_jprops_export_" + Guid.NewGuid().ToString("N")));

        /// <summary>
        /// Deletes the folder and the JSON files in it.
        /// </summary>
        public void Dispose() => _folder.Delete(true);

        private static Excel.Worksheet Sheet => (Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;

        /// <summary>
        /// Returns the raw Value2 of the first five columns, so counts come back as double.
        /// </summary>
        private static object[] Row(int row) => Enumerable.Range(1, 5).Select(c => ((Excel.Range)Sheet.Cells[row, c]).Value2).ToArray();

        /// <summary>Export to File(s): ExportDataForm, its LoginForm for the source database, this test's folder, Export.</summary>
        private void ExportConnect(PgJobHost pg)
        {
            using (new Dialogs(form =>
            {
                // Windows other than the export form are answered with OK.
                if (!(form is ExportDataForm export)) return DialogResult.OK;
                // the LoginForm opened from here needs an answerer of its own: the answering timer does not re-enter
                using (new Dialogs(f => f is LoginForm login ? pg.FillLogin(login) : DialogResult.OK))
                    PgJobHost.Control<Button>(export, "btnSelectSourceConnection").PerformClick();
                PgJobHost.Control<TextBox>(export, "tbExportFolder").Text = _folder.FullName;
                PgJobHost.Control<Button>(export, "btnExport").PerformClick();
                // If Export left the form's DialogResult at None, the form is still open and
                // Cancel is answered; otherwise None is returned.
                return export.DialogResult == DialogResult.None ? DialogResult.Cancel : DialogResult.None;
            }))
                pg.Ribbon.btnExportConnect.PerformClick();
        }

        /// <summary>
        /// The sync button becomes enabled only after statistics are loaded; Yes confirms the
        /// export.
        /// </summary>
        private static void LoadStatisticsAndExport(PgJobHost pg)
        {
            using (new Dialogs(form => DialogResult.OK))
                pg.Ribbon.btnSyncLoadStatistics.PerformClick();
            Assert.True(pg.Ribbon.btnSyncData.Enabled);
            using (new Dialogs(form => DialogResult.Yes))
                pg.Ribbon.btnSyncData.PerformClick();
        }

        [Fact]
        public void ExportWritesOneJsonFilePerTable()
        {
            using (var pg = new PgJobHost("syrero_job_jprops_export", Schema, connect: false))
            {
                ExportConnect(pg);
                // NrOfRows and Status stay empty until statistics are loaded and the export has
                // run.
                Assert.Equal(new object[] { "Schema Name", "Table Name", "Action", "NrOfRows", "Status" }, Row(1));
                Assert.Equal(new object[] { "public", "category", "Export", null, null }, Row(2));
                Assert.Equal(new object[] { "public", "item", "Export", null, null }, Row(3));
                // The same ribbon button serves sync and export; before statistics it is labelled
                // Export and disabled.
                Assert.Equal("Export", pg.Ribbon.btnSyncData.Label);
                Assert.False(pg.Ribbon.btnSyncData.Enabled);

                LoadStatisticsAndExport(pg);

                // Counts come back from Excel as double and are cast to int for the compare.
                Assert.Equal(new object[] { "public", "category", "Export", 2, "OK" }, Row(2).Select(x => x is double d ? (object)(int)d : x));
                Assert.Equal(new object[] { "public", "item", "Export", 3, "OK" }, Row(3).Select(x => x is double d ? (object)(int)d : x));
                // One file per table, named schema.table.json.
                Assert.Equal(new[] { "public.category.json", "public.item.json" }, _folder.GetFiles().Select(f => f.Name).OrderBy(x => x));
                var items = JArray.Parse(File.ReadAllText(Path.Combine(_folder.FullName, "public.item.json")));
                // Rows come in key order, a NULL category is written as JSON null, and ModifiedBy
                // appears in no object.
                Assert.Equal("[{\"id\":1,\"name\":\"one\",\"category\":\"A\"},{\"id\":2,\"name\":\"two\",\"category\":\"B\"},{\"id\":3,\"name\":\"three\",\"category\":null}]",
                    items.ToString(Newtonsoft.Json.Formatting.None));
                Assert.False(pg.Ribbon.btnSyncData.Enabled);
            }
        }

        [Fact]
        public void ExportSkipsActionNoneAndOrdersRowsByExportOrderBy()
        {
            // MDM_ExportOrderBy DESC on name orders item's exported rows by name descending: two,
            // three, one.
            using (var pg = new PgJobHost("syrero_job_jprops_exportrules", Schema +
                "COMMENT ON COLUMN item.name IS '[{\"Key\":\"MDM_ExportOrderBy\",\"Value\":\"DESC\"}]';", connect: false))
            {
                // Row 2, column 3 is category's Action cell; None excludes the table from the
                // export.
                ExportConnect(pg);
                ((Excel.Range)Sheet.Cells[2, 3]).Value2 = "None";

                LoadStatisticsAndExport(pg);

                // The row set to None gets no count and no status.
                Assert.Equal(new object[] { "public", "category", "None", null, null }, Row(2));
                Assert.Equal(new[] { "public.item.json" }, _folder.GetFiles().Select(f => f.Name));
                var items = JArray.Parse(File.ReadAllText(Path.Combine(_folder.FullName, "public.item.json")));
                Assert.Equal(new[] { "two", "three", "one" }, items.Select(x => (string)x["name"]));
            }
        }
    }
}
