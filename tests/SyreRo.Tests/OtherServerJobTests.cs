/*
 * Each test loads a PostgreSQL table through PgJobHost, then replaces the sheet entry's Connection
 * with one from Server for SQL Server, SAP HANA or Databricks. It compares the SQL that the sheet
 * entry, the controllers and the providers build with the expected text of each dialect. Private
 * methods are reached through Call. The SQL Server restore provider is created without running its
 * constructor, so building its statement opens no connection. The sync-sheet test feeds made-up
 * index lists, and the file-import test reads a small CSV file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SyreRo.Controller;
using SyreRo.Controller.DataController;
using SyreRo.DataAccess;
using SyreRo.DataAccess.Databricks;
using SyreRo.DataAccess.Sap;
using SyreRo.DataAccess.SqlServer;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using SyreRo.Model.SyncData;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Auth = SyreRo.Model.AuthenticationType.AuthenticationTypeEnum;

namespace SyreRo.Tests
{
    /// <summary>
    /// Issue 7: the jobs on SQL Server, SAP HANA and Databricks, which are not on these machines. A sheet is
    /// loaded from PostgreSQL through the ribbon and its entry then pointed at the other server, so the
    /// history, restore and data-job code builds its SQL for real rows; the sync sheet is filled from given
    /// provider answers. Every path is followed up to the first call that needs the server.
    /// </summary>
    public class OtherServerJobTests
    {
        /// <summary>
        /// price has a three-column key whose first column is a timestamp with six fractional
        /// digits, the shape of a history row, so precision and the order of the key columns both
        /// show up in the SQL. In lot the key is not the first column.
        /// </summary>
        private const string Schema =
            "CREATE TABLE price (valid_from timestamp, id int, day timestamp, amount numeric(8,2), PRIMARY KEY (valid_from, id, day));" +
            "INSERT INTO price VALUES ('2024-05-01 10:20:30.123456', 7, '2024-01-31', 1.5);" +
            "CREATE TABLE item (id int PRIMARY KEY, name varchar(20) NOT NULL, price numeric(8,2), note text);" +
            "INSERT INTO item VALUES (1, 'one', 1.5, 'a'), (2, 'two', NULL, NULL);" +
            "CREATE TABLE lot (qty int, code varchar(10) PRIMARY KEY); INSERT INTO lot VALUES (5, '07');";

        private static Excel.Worksheet Sheet => (Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
        private static Excel.Range Cell(int row, int column) => (Excel.Range)Sheet.Cells[row, column];

        /// <summary>
        /// Every field but the authentication type is fixed, so the type alone picks the server
        /// type and with it the SQL dialect.
        /// </summary>
        private static MdmConnection Server(Auth authenticationType) =>
            new MdmConnection { DataSource = "other01", UserID = "MDM", Password = "pw", Database = "MD", SelectedAuthenticationType = authenticationType };

        /// <summary>
        /// Reads one sheet row across the internal columns and the table's headers as the object
        /// array the controllers take.
        /// </summary>
        private static object[,] RowData(ManagedSheetEntry se, int row) =>
            se.Sheet.GetRange(row, 1, 1, se.SchemaInfo.Headers.Count + ApplicationState.ColumnOffsetForInternalColumns).ToObjectArray();

        /// <summary>
        /// Finds only non-public instance methods; an exception thrown inside reaches the test
        /// wrapped in TargetInvocationException.
        /// </summary>
        private static object Call(object target, string method, params object[] arguments) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);

        [Fact]
        public void HistoryAndRestore_FilterTheSelectedVersions_InEachServersDialect()
        {
            using (var pg = new PgJobHost("syrero_job_jother_history", Schema))
            {
                pg.LoadTable("public.price");
                var se = ManagedSheetManager.GetSettings(null);

                // View History / Sync by Selection: the key filter of the selected rows
                se.Connection = Server(Auth.SqlServerAuthentication);
                // SQL Server quotes with brackets, wraps each timestamp key in CONVERT(datetime2,
                // ...) and numbers the parameters in key order.
                Assert.Equal(" WHERE ([valid_from] = CONVERT(datetime2, @param0) AND [id] = @param1 AND [day] = CONVERT(datetime2, @param2))",
                    se.GetCurrentTableWhereClause(new List<int> { 2 }, out var parameters));
                // Timestamps are passed as text with seven fractional digits and the int key as
                // the decimal 7.
                Assert.Equal(new object[] { "2024-05-01 10:20:30.1234560", 7m, "2024-01-31 00:00:00.0000000" }, parameters.Values);
                se.Connection = Server(Auth.SapServerAuthentication);
                // SAP quotes with double quotes and compares timestamps without a conversion.
                Assert.Equal(" WHERE (\"valid_from\" = @param0 AND \"id\" = @param1 AND \"day\" = @param2)",
                    se.GetCurrentTableWhereClause(new List<int> { 2 }, out parameters));
                Assert.Equal(new object[] { "2024-05-01 10:20:30.1234560", 7m, "2024-01-31 00:00:00.0000000" }, parameters.Values);

                // Restore to Selection: the first key of a history row is its start, the others filter the record
                var sapRestore = se.GetCurrentTableRestoreInfo(new List<int> { 2 }).Single();
                // 123 milliseconds are 1230000 ticks; adding 4560 gives 1234560 ticks, the
                // .1234560 seconds of the stored start.
                Assert.Equal(new DateTime(2024, 5, 1, 10, 20, 30, 123).AddTicks(4560), sapRestore.RestoreDateTime);
                // The remaining keys are written as literals rather than parameters, and the first
                // key is left out.
                Assert.Equal(" WHERE \"id\" = 7 AND \"day\" = '2024-01-31 00:00:00.0000000'", sapRestore.WhereClause);

                se.Connection = Server(Auth.SqlServerAuthentication);
                var restore = se.GetCurrentTableRestoreInfo(new List<int> { 2 }).Single();
                Assert.Equal(" WHERE [id] = 7 AND [day] = CONVERT(datetime2, '2024-01-31 00:00:00.0000000')", restore.WhereClause);
                // The two keys build the ON clause, amount is copied from the source, and
                // ModifiedBy, with PersistDefault, is set to its default expression instead.
                var columns = new List<TemporalTableColumnInfo>
                {
                    new TemporalTableColumnInfo { ColumnName = "id", IsPrimaryKey = true },
                    new TemporalTableColumnInfo { ColumnName = "day", IsPrimaryKey = true },
                    new TemporalTableColumnInfo { ColumnName = "amount" },
                    new TemporalTableColumnInfo { ColumnName = "ModifiedBy", PersistDefault = true, DefaultDefinition = "(suser_sname())" }
                };
                // GetUninitializedObject creates the instance without running its constructor, so
                // no connection is opened.
                var provider = (IRestoreTableDataProvider)FormatterServices.GetUninitializedObject(typeof(SqlServerRestoreTableDataProvider));
                // Split into lines so whole lines can be compared.
                var merge = provider.BuildMergeStatement("dbo.price", restore.WhereClause, restore.RestoreDateTime, columns, true)
                    .Split(new[] { Environment.NewLine }, StringSplitOptions.None);

                Assert.Equal("SET IDENTITY_INSERT dbo.price ON;", merge.First());
                // The restore filter appears on two lines of its own in the statement.
                Assert.Equal(2, merge.Count(x => x == restore.WhereClause));
                // The restore time is written with seven fractional digits.
                Assert.Contains("FOR SYSTEM_TIME AS OF '2024-05-01 10:20:30.1234560'", merge);
                Assert.Contains("ON T.[id]=S.[id] AND T.[day]=S.[day]", merge);
                Assert.Contains("T.[amount]=S.[amount],T.[ModifiedBy]=(suser_sname())", merge);
                Assert.Contains("WHEN NOT MATCHED BY SOURCE", merge);
                Assert.Equal("SET IDENTITY_INSERT dbo.price OFF;", merge.Last());
            }
        }

        [Fact]
        public void DataJobs_BuildTheStatementsOfSheetRows_AndSaveEndsAtTheMissingServer()
        {
            using (var pg = new PgJobHost("syrero_job_jother_data", Schema))
            {
                pg.LoadTable("public.item");
                // Finds the row of record 1 in rows 2 and 3, since the load order is not fixed.
                var row1 = Enumerable.Range(2, 2).First(r => Convert.ToString(Cell(r, 2).Value2) == "1");
                // The apostrophe checks quoting: every dialect doubles it inside the literal.
                Cell(row1, 3).Value2 = "O'Neil";
                Cell(4, 2).Value2 = 3;
                Cell(4, 3).Value2 = "three";
                Cell(4, 4).Value2 = 2.5;
                // Databricks doubles the backslash in the literal (c:\\x in the SQL); SQL Server
                // and SAP keep it single.
                Cell(4, 5).Value2 = @"c:\x";
                var se = ManagedSheetManager.GetSettings(null);

                // Per dialect: the update sets only the changed name, the insert lists every
                // column, and the delete filters by key alone.
                var expected = new Dictionary<Auth, string[]>
                {
                    [Auth.SqlServerAuthentication] = new[] { "UPDATE [public].[item] SET [name] = 'O''Neil' WHERE [id] = 1",
                        "INSERT INTO [public].[item] ([id], [name], [price], [note]) VALUES (3, 'three', 2.5, 'c:\\x')", "DELETE FROM [public].[item] WHERE [id] = 1" },
                    [Auth.SapServerAuthentication] = new[] { "UPDATE \"public\".\"item\" SET \"name\" = 'O''Neil' WHERE \"id\" = 1",
                        "INSERT INTO \"public\".\"item\" (\"id\", \"name\", \"price\", \"note\") VALUES (3, 'three', 2.5, 'c:\\x')", "DELETE FROM \"public\".\"item\" WHERE \"id\" = 1" },
                    [Auth.DatabricksPatAuthentication] = new[] { "UPDATE `public`.`item` SET `name` = 'O''Neil' WHERE `id` = 1",
                        "INSERT INTO `public`.`item` (`id`, `name`, `price`, `note`) VALUES (3, 'three', 2.5, 'c:\\\\x')", "DELETE FROM `public`.`item` WHERE `id` = 1" }
                };
                foreach (var server in expected)
                {
                    se.Connection = Server(server.Key);
                    var controller = ControllerInstanceCreator.CreateDataQueryController(se);
                    // The three statements are joined with \n so one compare covers them all.
                    Assert.Equal(string.Join("\n", server.Value), string.Join("\n", new[] { controller.GenerateUpdateStatement(row1, RowData(se, row1)), controller.GenerateInsertStatement(RowData(se, 4)), controller.GenerateDeleteStatement(row1) }));
                }

                // ODBC binds by position: every named parameter becomes "?", the longer names first
                Assert.Equal("SELECT * FROM t WHERE (a = ?) AND (b = ?)",
                    "SELECT * FROM t WHERE (a = @param1) AND (b = @param10)".GetQuery(Enumerable.Range(0, 11).ToDictionary(i => "@param" + i, i => (object)i)));
                // Export to File(s) from Databricks lists the tables of the chosen schema only
                Assert.EndsWith("<> 'system' AND table_schema = 'sales' ", string.Format(DatabricksSyncDataProvider.GetExportTableInformationQuery, "AND table_schema = 'sales' ", ""));

                // Save on SAP builds the statements and hands them to a provider whose server cannot be reached
                se.Connection = Server(Auth.SapServerAuthentication);
                // Collects the title and message of every dialog that Save raises.
                var seen = new List<string>();
                using (new Dialogs(f => { seen.Add(f.Text + ": " + Dialogs.MessageOf(f)); return DialogResult.OK; }))
                    pg.Ribbon.btnSave.PerformClick();

                // Save reports its error dialog, and the PostgreSQL table keeps both its rows and
                // the old name.
                Assert.Contains(seen, x => x.Contains(DialogMessages.SaveDialogError));
                Assert.Equal("one", pg.Scalar("SELECT name FROM item WHERE id = 1"));
                Assert.Equal(2L, pg.Scalar("SELECT count(*) FROM item"));

                // a key that is not the first column is written in its own type
                pg.LoadTable("public.lot");
                // Changes qty in column B; the key code sits in column C.
                Cell(2, 2).Value2 = 9;
                // Reloading gave the sheet a new entry, so its settings are read again.
                se = ManagedSheetManager.GetSettings(null);
                // The varchar key is written as a quoted literal, keeping the leading zero of 07.
                foreach (var server in new Dictionary<Auth, string> { [Auth.SqlServerAuthentication] = "[code] = '07'", [Auth.SapServerAuthentication] = "\"code\" = '07'", [Auth.DatabricksPatAuthentication] = "`code` = '07'" })
                {
                    se.Connection = Server(server.Key);
                    var controller = ControllerInstanceCreator.CreateDataQueryController(se);
                    Assert.EndsWith(" WHERE " + server.Value, controller.GenerateUpdateStatement(2, RowData(se, 2)));
                    Assert.EndsWith(" WHERE " + server.Value, controller.GenerateDeleteStatement(2));
                }
            }
        }

        /// <summary>
        /// Each string is "schema.table.index"; "MDM.LOG." gives an empty index name, a table
        /// without a key.
        /// </summary>
        private static List<SyncTableIndexInfo> Indexes(params string[] schemaTableIndex) =>
            schemaTableIndex.Select(x => x.Split('.')).Select(x => new SyncTableIndexInfo(x[0], x[1], x[2])).ToList();

        /// <summary>
        /// Reads the cells of the named range that holds a validation list.
        /// </summary>
        private static object[] ListValues(string name) =>
            new ExcelNameManager().GetNameIfExists(name).RefersToRange.ToObjectArray().Cast<object>().ToArray();

        [Fact]
        public void SyncSheet_ListsTheTablesOfBothSides_WithTheirComparisonKeyAndAction_AndReadsTheChoicesBack()
        {
            using (new AddInHost())
            {
                // ORDERS has two indexes and LOG none; ONLYSOURCE and ONLYTARGET exist on one side
                // only and are left off the sheet.
                var source = Indexes("MDM.ORDERS.UQ_ORDERS", "MDM.ORDERS.PK_ORDERS", "MDM.CUSTOMER.PK_CUSTOMER", "MDM.LOG.", "MDM.ONLYSOURCE.PK_X");
                var target = Indexes("MDM.ORDERS.UQ_ORDERS", "MDM.ORDERS.PK_ORDERS", "MDM.CUSTOMER.PK_CUSTOMER", "MDM.LOG.", "MDM.ONLYTARGET.PK_Y");
                ManagedSheetEntry se = null;
                SyncDataController sync = null;
                // Sync Restore (source = target), Sync Connect, and Sync by Selection of one table
                foreach (var c in new[] { (restore: true, single: false, action: "Sync"), (restore: false, single: false, action: "None"), (restore: false, single: true, action: "Upsert") })
                {
                    se = new ManagedSheetEntry(Server(Auth.SapServerAuthentication), Server(Auth.SapServerAuthentication));
                    sync = new SyncDataController(se, new ExcelNameManager());
                    // The validation lists are filled before the sheet, which refers to them by
                    // name.
                    sync.FillValidationListSheet(c.single, target, source);
                    Call(sync, "FillSheet", se.Sheet, c.single, c.restore, target, source);

                    // The first four rows, five columns each, joined with '|'.
                    var rows = Enumerable.Range(1, 4).Select(r => string.Join("|", Enumerable.Range(1, 5).Select(col => Convert.ToString(((Excel.Range)se.Sheet.Cells[r, col]).Value2)))).ToArray();
                    // CUSTOMER and ORDERS come first, with PK_ORDERS picked for ORDERS over
                    // UQ_ORDERS; LOG, which has no index, follows with action None. The other
                    // action is Sync for a restore, None for a connect and Upsert for a single
                    // table.
                    Assert.Equal(new[] { "Schema Name|Table Name|Comparison Key|Action|NrOfInserts", "MDM|CUSTOMER|PK_CUSTOMER|" + c.action + "|",
                        "MDM|ORDERS|PK_ORDERS|" + c.action + "|", "MDM|LOG||None|" }, rows);
                    Assert.Equal(new[] { "MDM.CUSTOMER", "MDM.ORDERS", "MDM.LOG" }, se.SyncSchemaTableNames);
                    // For a single table the Action list leaves out Sync.
                    Assert.Equal(c.single ? new object[] { "None", "Upsert" } : new object[] { "None", "Sync", "Upsert" }, ListValues(se.ValidationLists["Action"]));
                    Assert.Equal(new object[] { "PK_ORDERS", "UQ_ORDERS" }, ListValues(se.ValidationLists["MDM.ORDERS"]));
                }

                // The user's choices are what the statistics and the sync work on
                ((Excel.Range)se.Sheet.Cells[2, 4]).Value2 = "Sync";
                ((Excel.Range)se.Sheet.Cells[3, 3]).Value2 = "UQ_ORDERS";
                // The last sheet built is the single-table one, so CUSTOMER is now Sync while
                // ORDERS is still Upsert. The result therefore shows UpsertOnly only for ORDERS,
                // and IsActionNone only for LOG; RowId is the sheet row.
                var tables = (Dictionary<string, SyncTableInfo>)Call(sync, "GetSyncTableInfo", se.Sheet);
                Assert.Equal(new[] { "MDM.CUSTOMER|PK_CUSTOMER|2|False|False", "MDM.ORDERS|UQ_ORDERS|3|False|True", "MDM.LOG||4|True|False" },
                    tables.Values.Select(x => $"{x.SchemaTableName}|{x.ComparisonKey}|{x.RowId}|{x.IsActionNone}|{x.UpsertOnly}"));

                // Foreign keys (child, parent) order the tables: parents first for inserts, children first for deletes
                var references = new[] { ("s.Order", "s.Customer"), ("s.OrderLine", "s.Order"), ("s.OrderLine", "s.Product"), ("s.Customer", "s.Customer"), ("s.Other", "s.NotSynced") }
                    .Select(x => new KeyValuePair<string, string>(x.Item1, x.Item2)).ToList();
                // s.Free has no reference, s.Customer refers to itself, and s.Other and
                // s.NotSynced are not synced, so neither of those last two references changes the
                // order.
                var synced = new List<string> { "s.OrderLine", "s.Free", "s.Customer", "s.Order", "s.Product" };
                // false gives insert order: Customer before Order, and Order and Product before
                // OrderLine; s.Free comes last.
                Assert.Equal(new[] { "s.Customer", "s.Order", "s.Product", "s.OrderLine", "s.Free" }, (List<string>)Call(sync, "GetForeignKeyDependencyOrderedTableNames", synced, references, false));
                // true gives delete order: the related tables in reverse, with s.Free still last.
                Assert.Equal(new[] { "s.OrderLine", "s.Product", "s.Order", "s.Customer", "s.Free" }, (List<string>)Call(sync, "GetForeignKeyDependencyOrderedTableNames", synced, references, true));
            }
        }

        [Fact]
        public void ImportFromFileOnSap_ReadsTheFileRowsAsTheJsonThatTheSyncStatementsRead()
        {
            // The file lists NAME before ID, the reverse of the target table.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            File.WriteAllText(path, "NAME;ID\r\nSmith;7\r\n");
            // The target table sets the column order and types of the JSON, so ID comes first as a
            // number.
            var target = new DataTable("CUSTOMER");
            target.Columns.Add("ID", typeof(int));
            target.Columns.Add("NAME", typeof(string));
            string json;
            SapSyncDataProvider sapSync;
            // The provider is also created inside the scope, so any dialog it raises is answered
            // with OK.
            using (new Dialogs(f => DialogResult.OK))
            {
                json = new SyncDataController(null, null).ExportData(new ImportFileInfo(path, true, ";", target), Server(Auth.SapServerAuthentication), "MDM.CUSTOMER");
                sapSync = new SapSyncDataProvider(Server(Auth.SapServerAuthentication));
            }

            File.Delete(path);
            // ID comes first and as the number 7, following the target table rather than the file.
            Assert.Equal("[{\"ID\":7,\"NAME\":\"Smith\"}]", json);

            var columns = new List<SyncColumnInfo>
            {
                new SyncColumnInfo(ServerType.SAP, "ID", 1, "INTEGER", null, null, null, false, false),
                new SyncColumnInfo(ServerType.SAP, "NAME", 2, "NVARCHAR", 50, null, null, false, true)
            };
            var key = new List<string> { "ID" };
            // The provider is disposed after the statements are built.
            using (var sap = sapSync)
            {
                var import = sap.BuildImportStatement("MDM.CUSTOMER", columns, key, false).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                Assert.Contains("MERGE INTO \"MDM\".\"CUSTOMER\" AS T", import);
                Assert.Contains("FROM JSON_TABLE(@Json, '$'", import);
                Assert.Contains("\"ID\" INTEGER PATH '$.ID',", import);
                Assert.Contains("\"NAME\" NVARCHAR(50) PATH '$.NAME'", import);
                Assert.Contains("ON T.\"ID\" = S.\"ID\"", import);
                Assert.Contains("T.\"NAME\" = S.\"NAME\"", import);
                // New rows are the table count after the merge minus the count before it; changing
                // updates are the merge count minus those inserts.
                Assert.Contains("SELECT Count(1) - :CurrentTableCount INTO InsertCount FROM \"MDM\".\"CUSTOMER\";", import);
                Assert.Contains("SELECT :InsertCount AS NrOfNew, :MergeCount - :InsertCount AS NrOfChangingUpdates, 0 AS NrOfDeletions FROM DUMMY;", import);

                // Deletes the target rows whose key has no match in the JSON, found by their
                // $rowid$.
                var delete = sap.BuildDeleteStatement("MDM.CUSTOMER", columns, key);
                Assert.StartsWith("DELETE FROM \"MDM\".\"CUSTOMER\"" + Environment.NewLine + "WHERE \"$rowid$\" IN (", delete);
                Assert.Contains("SELECT" + Environment.NewLine + "\"ID\"" + Environment.NewLine + "FROM JSON_TABLE", delete);
                Assert.Contains("WHERE S.\"ID\" IS NULL", delete);

                // With true, no deletions are counted: the DELETE branch adds a fixed 0.
                var upsertCounts = sap.BuildRowCountStatement("MDM.CUSTOMER", columns, key, true);
                Assert.Contains("SELECT 'DELETE' AS mergeAction, 0 AS rowCounter FROM DUMMY", upsertCounts);
                Assert.Contains("SUM(CASE WHEN mergeAction = 'UPDATE' THEN rowCounter ELSE 0 END) AS NrOfChangingUpdates,", upsertCounts);

                // a nullable key column is compared through its stand-in for NULL, so a NULL in it does not mean "no match"
                var delta = sap.BuildDeltaStatement("MDM.CUSTOMER", columns, new List<string> { "NAME", "ID" }, false);
                // Only NAME, the column whose last flag is true, is compared through COALESCE; ID
                // is compared as it is.
                Assert.Contains("COALESCE(T.\"NAME\",'') = COALESCE(S.\"NAME\",'')", delta);
                // A target row counts as new only when every key column of the source side is
                // NULL.
                Assert.Contains("WHERE S.\"NAME\" IS NULL AND S.\"ID\" IS NULL" + Environment.NewLine, delta);
                Assert.EndsWith("WHERE T.\"NAME\" IS NULL AND T.\"ID\" IS NULL;", delta);
                Assert.Contains("SELECT 'DELETE' AS MergeAction,", delta);
                Assert.DoesNotContain("'BEFORE'", delta); // every column is part of the key
            }
        }
    }
}
