/*
 * Checks the SAP HANA and Databricks providers without a reachable server. Connection strings are
 * parsed back with each client's own builder, and the tests cover identifier quoting, rewriting
 * named parameters into positional "?" markers, generated SQL text, and the error path of
 * connecting. Sap and Databricks build MdmConnection objects with fixed values; for Databricks the
 * HTTP path goes in UserID and the access token in Password. SapItemCatalog overrides RunSqlQuery
 * to serve fake catalog rows, and Dialogs answers and records message boxes, so the tests can
 * assert which errors were shown.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Windows.Forms;
using Sap.Data.Hana;
using SyreRo.DataAccess;
using SyreRo.DataAccess.Databricks;
using SyreRo.DataAccess.Sap;
using SyreRo.Model;
using Xunit;

namespace SyreRo.Tests
{
    /// <summary>
    /// What can be checked without an SAP HANA or Databricks server: connection strings, quoting,
    /// parameter binding, generated statements, and that connecting takes the callers' error path.
    /// </summary>
    public class SapDatabricksProviderTests
    {
        /// <summary>
        /// The password contains ';', so the builder must escape it; the HANA builder must read
        /// back exactly "p;w".
        /// </summary>
        private static MdmConnection Sap(string database = "") =>
            new MdmConnection { DataSource = "hana01:30015", UserID = "MDM", Password = "p;w", Database = database, SelectedAuthenticationType = AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication };

        /// <summary>
        /// The catalog defaults to "main", which the connection-string test expects back as
        /// Catalog.
        /// </summary>
        private static MdmConnection Databricks(string database = "main") =>
            new MdmConnection { DataSource = "adb-1.azuredatabricks.net", UserID = "/sql/1.0/warehouses/abc", Password = "dapi123", Database = database, SelectedAuthenticationType = AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication };

        [Fact]
        public void ConnectionStrings_AreBuiltFromTheMdmConnection()
        {
            // The second argument becomes the database name and the third sets Encrypt.
            var hana = new HanaConnectionStringBuilder(SapProviderBase.BuildConnectionString(Sap(), "HXE", true));
            Assert.Equal(("hana01:30015", "MDM", "p;w", "HXE", true), (hana.Server, hana.UserName, hana.Password, hana.DatabaseName, hana.Encrypt));
            var defaultDatabase = new HanaConnectionStringBuilder(SapProviderBase.BuildConnectionString(Sap(), "", false));
            // An empty database name leaves the DatabaseName key out entirely rather than setting
            // it empty.
            Assert.False(defaultDatabase.ContainsKey("DatabaseName"));
            Assert.False(defaultDatabase.Encrypt);

            var odbc = new OdbcConnectionStringBuilder(DatabricksProviderBase.BuildConnectionString(Databricks(), "main"));
            // The driver name is stored in braces, so the braces are trimmed before comparing.
            Assert.Equal(DatabricksProviderBase.OdbcDriverName, odbc.Driver.Trim('{', '}'));
            Assert.Equal("adb-1.azuredatabricks.net", odbc["Host"]);
            Assert.Equal("/sql/1.0/warehouses/abc", odbc["HTTPPath"]);
            // For a personal access token, UID is the literal "token" and the token itself goes in
            // PWD, with AuthMech and SSL set to the fixed values shown.
            Assert.Equal(("token", "dapi123", "3", "1"), (odbc["UID"], odbc["PWD"], odbc["AuthMech"], odbc["SSL"]));
            Assert.Equal("main", odbc["Catalog"]);
        }

        [Fact]
        public void Names_AreQuotedPerServer()
        {
            // Each name is wrapped in double quotes, and an embedded quote is doubled ("a\"b"
            // becomes "a""b"). A dotted table name is quoted part by part, an already quoted name
            // is left as it is, and null stays null.
            Assert.Equal("\"Name\"", SapProviderBase.ParseColumn("Name"));
            Assert.Equal("\"a\"\"b\"", SapProviderBase.ParseColumn("a\"b"));
            Assert.Equal("\"MDM\".\"Customer\"", SapProviderBase.ParseTable("MDM.Customer"));
            Assert.Equal("\"MDM\".\"Customer\"", SapProviderBase.ParseTable("\"MDM\".\"Customer\""));
            Assert.Null(SapProviderBase.ParseColumn(null));

            // Databricks follows the same rules with backticks, doubling any embedded backtick.
            Assert.Equal("`Name`", DatabricksProviderBase.ParseColumn("Name"));
            Assert.Equal("`a``b`", DatabricksProviderBase.ParseColumn("a`b"));
            Assert.Equal("`sales`.`customer`", DatabricksProviderBase.ParseTable("sales.customer"));
            Assert.Equal("`sales`.`customer`", DatabricksProviderBase.ParseTable("`sales`.`customer`"));

            // The base class picks the quoting style either from a ServerType or from the
            // connection's server type.
            Assert.Equal("\"x\"", MdmProviderBase.ParseColumn(ServerType.SAP, "x"));
            Assert.Equal("`x`", MdmProviderBase.ParseColumn(ServerType.Databricks, "x"));
            Assert.Equal("`x`", MdmProviderBase.ParseColumn(Databricks(), "x"));
        }

        [Fact]
        public void HanaCommand_BindsParametersToPositionalMarkersInOrderOfUse()
        {
            // @param1 is a prefix of @param10, so replacing names one by one in the wrong order
            // would leave "?0". '@other' sits inside a string literal and has no entry, so it must
            // stay as it is.
            var parameters = new Dictionary<string, object> { { "@param10", 5 }, { "@param1", "x" }, { "@paramAsOf", "@Today" } };
            const string hanaQuery = "SELECT * FROM T FOR SYSTEM_TIME AS OF @paramAsOf WHERE (A = @param1) AND (B = @param10 OR C = @param1) AND D = '@other'";
            var command = SapProviderBase.CreateCommand(null, hanaQuery, parameters, 30);

            Assert.Equal("SELECT * FROM T FOR SYSTEM_TIME AS OF ? WHERE (A = ?) AND (B = ? OR C = ?) AND D = '@other'", command.CommandText);
            // Values are bound in the order the markers appear: @paramAsOf, @param1, @param10,
            // @param1. @param1 is bound twice because each "?" needs its own value, and "@Today"
            // becomes DateTime.Today typed as DateTime.
            Assert.Equal(new object[] { DateTime.Today, "x", 5, "x" }, command.Parameters.Cast<HanaParameter>().Select(x => x.Value));
            Assert.Equal(System.Data.DbType.DateTime, command.Parameters[0].DbType);
            Assert.Equal(30, command.CommandTimeout);
            // With no parameters, the text is passed through unchanged.
            Assert.Equal("SELECT 1 FROM DUMMY", SapProviderBase.CreateCommand(null, "SELECT 1 FROM DUMMY", null, 0).CommandText);

            // Databricks (ODBC) binds as HANA does: in the order the names appear in the query.
            var odbc = new OdbcCommand(hanaQuery.GetQuery(parameters));
            // GetQuery rewrites the text, and AddWhereClauseParameters binds in the same order, so
            // both clients end up with identical SQL.
            odbc.AddWhereClauseParameters(hanaQuery, parameters);
            Assert.Equal(command.CommandText, odbc.CommandText);
            Assert.Equal(new object[] { DateTime.Today, "x", 5, "x" }, odbc.Parameters.Cast<OdbcParameter>().Select(x => x.Value));
            var tableParameters = new Dictionary<string, object> { { "@schemaName", "sales" }, { "@tableName", "customer" } };
            Assert.EndsWith("WHERE fk.table_schema = ? AND fk.table_name = ? ORDER BY rc.constraint_name, fk.ordinal_position",
                (DatabricksForeignKeyProvider.GetForeignKeysQuery + DatabricksForeignKeyProvider.ForeignKeyTableCondition).GetQuery(tableParameters));
            Assert.Contains("WHERE pk.table_schema = ? AND pk.table_name = ?", DatabricksForeignKeyProvider.ReferencedTableCondition.GetQuery(tableParameters));
            // Positional binding fills the markers in text order, so every query that takes both
            // names must use @schemaName before @tableName to receive the schema first.
            foreach (var query in new[] { SapForeignKeyProvider.ForeignKeyTableCondition, SapForeignKeyProvider.ReferencedTableCondition, SapIndexProvider.GetUniqueIndexColumnsQuery,
                         SapRestoreTableDataProvider.GetColumnInfoForHistoryRestoreQuery, DatabricksTableDataProvider.GetTablePermissionsQuery, DatabricksDefaultValueProvider.GetAllDefaultValuesQuery })
                Assert.True(query.IndexOf("@schemaName") >= 0 && query.IndexOf("@schemaName") < query.IndexOf("@tableName"), query);
        }

        [Fact]
        public void ValidationListQueries_SelectTheKeyAndDisplayColumnsWithoutNulls()
        {
            // The key/display overload selects DISTINCT, drops rows with a null key, and orders by
            // both columns.
            Assert.Equal("SELECT DISTINCT \"Code\", \"Name\" FROM \"MDM\".\"Currency\" WHERE \"Code\" IS NOT NULL ORDER BY \"Code\", \"Name\"",
                SapForeignKeyProvider.BuildListForDataValidationQuery("MDM", "Currency", "Code", "Name"));
            // A display column that is already a key ("A") is not selected twice. With the last
            // argument true the query is DISTINCT; with false (as below) it is a plain SELECT, and
            // neither form has an ORDER BY.
            Assert.Equal("SELECT DISTINCT \"A\", \"B\", \"Name\" FROM \"MDM\".\"Pair\" WHERE \"A\" IS NOT NULL AND \"B\" IS NOT NULL",
                SapForeignKeyProvider.BuildListForDataValidationQuery("MDM", "Pair", new[] { "A", "B" }, new[] { "Name", "A" }, true));
            Assert.Equal("SELECT `code` FROM `sales`.`currency` WHERE `code` IS NOT NULL",
                DatabricksForeignKeyProvider.BuildListForDataValidationQuery("sales", "currency", new[] { "code" }, new string[0], false));
            Assert.Equal("SELECT DISTINCT `code` FROM `sales`.`currency` WHERE `code` IS NOT NULL ORDER BY `code`",
                DatabricksForeignKeyProvider.BuildListForDataValidationQuery("sales", "currency", "code", null));
        }

        [Fact]
        public void SapRestore_MergesTheRowsOfThatTimeAndDeletesRowsCreatedSince()
        {
            // MODIFIEDBY persists its default, so the restore writes CURRENT_USER instead of
            // copying the old value.
            var columns = new List<TemporalTableColumnInfo>
            {
                new TemporalTableColumnInfo { ColumnName = "ID", IsPrimaryKey = true },
                new TemporalTableColumnInfo { ColumnName = "NAME" },
                new TemporalTableColumnInfo { ColumnName = "MODIFIEDBY", PersistDefault = true, DefaultDefinition = "CURRENT_USER" }
            };
            SapRestoreTableDataProvider sapRestore;
            // The constructor tries to connect, and the error dialog it raises without a server is
            // answered here.
            using (new Dialogs(f => DialogResult.OK))
                sapRestore = new SapRestoreTableDataProvider(Sap(), "");
            using (var provider = sapRestore)
            {
                // The added ticks give seven fractional digits, which must appear in full in the
                // AS OF literal.
                var restoreTime = new DateTime(2024, 5, 1, 10, 20, 30).AddTicks(1234567);
                var statement = provider.BuildMergeStatement("MDM.CUSTOMER", " WHERE \"ID\" = 7", restoreTime, columns, false);
                var lines = statement.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

                Assert.Equal(new[] { "DO", "BEGIN", "MERGE INTO \"MDM\".\"CUSTOMER\" AS T" }, lines.Take(3));
                Assert.Contains("FOR SYSTEM_TIME AS OF '2024-05-01 10:20:30.1234567'", lines);
                Assert.Contains("ON T.\"ID\"=S.\"ID\"", lines);
                // This is a null-safe inequality: a row is updated only if NAME changed, counting
                // a switch between null and a value as a change.
                Assert.Contains("(S.\"NAME\" IS NULL AND T.\"NAME\" IS NOT NULL OR S.\"NAME\" IS NOT NULL AND T.\"NAME\" IS NULL OR S.\"NAME\" <> T.\"NAME\")", lines);
                Assert.Contains("T.\"NAME\"=S.\"NAME\",T.\"MODIFIEDBY\"=CURRENT_USER", lines);
                Assert.Contains("S.\"ID\",S.\"NAME\",CURRENT_USER", lines);
                // Rows whose key did not exist at the restore time are deleted through $rowid$.
                Assert.Contains("WHERE \"$rowid$\" IN (SELECT \"$rowid$\" FROM \"MDM\".\"CUSTOMER\"", lines);
                Assert.Contains("AND NOT EXISTS (SELECT 1 FROM \"MDM\".\"CUSTOMER\"", lines);
                // The caller's filter is repeated in each of the three places that read the table,
                // so the restore touches only the filtered rows.
                Assert.Equal(3, lines.Count(x => x == " WHERE \"ID\" = 7"));
                Assert.Equal("END", lines.Last());

                // An identity generated always cannot be written: deleted rows are not inserted again.
                var withIdentity = provider.BuildMergeStatement("MDM.CUSTOMER", " WHERE \"ID\" = 7", restoreTime, columns, true);
                Assert.DoesNotContain("WHEN NOT MATCHED", withIdentity);
                Assert.Contains("DELETE FROM \"MDM\".\"CUSTOMER\"", withIdentity);
            }
        }

        /// <summary>SAP's table data provider answered from a catalog of MDM.ITEM whose NOTE column is hidden by the add-in.</summary>
        private class SapItemCatalog : SapTableDataProvider
        {
            public SapItemCatalog() : base(Sap(), "") { }

            /// <summary>
            /// Answers the column-list query (ending in ORDER BY POSITION) with four columns and
            /// the hidden-flag query with NOTE flagged hidden. Any other query gets an empty table.
            /// </summary>
            protected override System.Data.DataTable RunSqlQuery(string query, bool includePrimaryKeyInfo = false, IDictionary<string, object> whereClauseParameters = null)
            {
                var table = new System.Data.DataTable();
                table.Columns.Add("COLUMN_NAME");
                table.Columns.Add("COMMENTS");
                if (query.EndsWith("ORDER BY POSITION"))
                    foreach (var column in new[] { "ID", "NAME", "NOTE", "MODIFIEDBY" })
                        table.Rows.Add(column, null);
                else if (query.Contains(InternalExtendedProperties.IsHiddenFlag.Name))
                    table.Rows.Add("NOTE", "[{\"Key\":\"MDM_IsHidden\",\"Value\":\"1\"}]");
                return table;
            }
        }

        [Fact]
        public void SapSelectClause_LoadKeepsTheColumnsHiddenByTheAddIn_ExportLeavesThemOut()
        {
            SapItemCatalog catalog;
            using (new Dialogs(f => DialogResult.OK))
                catalog = new SapItemCatalog();
            using (var sap = catalog)
            {
                // Loading and sync keep NOTE; only export drops the columns the add-in hides.
                Assert.Equal("\"ID\", \"NAME\", \"NOTE\", \"MODIFIEDBY\"", sap.GetTableSelectClause("MDM.ITEM", false));
                Assert.Equal("\"ID\", \"NAME\", \"NOTE\", \"MODIFIEDBY\"", sap.GetTableSelectClause("MDM.ITEM", false, isSync: true));
                Assert.Equal("\"ID\", \"NAME\"", sap.GetTableSelectClause("MDM.ITEM", false, isExport: true));
            }
        }

        [Fact]
        public void Connect_WithoutServer_LeavesNoConnectionOrThrowsWhenAsked()
        {
            var sap = Sap("HXE");
            // Dialogs is not in a using block because it must stay open across both providers; it
            // is disposed before Seen is counted.
            var dialogs = new Dialogs(f => DialogResult.OK);
            using (var test = new SapTestConnectionProvider(sap, sap.ConnectionDatabase, 10))
            {
                // A failed validation returns false and leaves no connection, either on the
                // provider or stored on the MdmConnection.
                Assert.False(test.ValidateConnection());
                Assert.Null(test.Connection);
                Assert.Null(sap.DbConnection);
            }

            // With the last argument true, the HANA error is thrown instead of shown, carrying the
            // client's own message.
            var hanaError = Assert.Throws<HanaException>(() => new SapDatabaseProvider(sap, "HXE", true));
            Assert.Contains("hana01:30015 cannot be reached", hanaError.Message);

            var databricks = Databricks();
            using (var test = new DatabricksTestConnectionProvider(databricks, databricks.ConnectionDatabase, 10))
            {
                Assert.False(test.ValidateConnection());
                Assert.Null(databricks.DbConnection);
            }

            // each failure is shown with the client's own message
            dialogs.Dispose();
            // Only the two validations showed a dialog; the throwing constructor showed none.
            Assert.Equal(2, dialogs.Seen.Count);
            Assert.Contains("hana01:30015 cannot be reached", dialogs.Seen[0]);
            // The ODBC failure is shown with the "Error: " prefix followed by the driver manager's
            // own message.
            Assert.StartsWith("Error: ERROR [", dialogs.Seen[1]);

            // No Simba Spark driver here: unixODBC reports it, as on a machine without the driver.
            Assert.Throws<OdbcException>(() => new DatabricksDatabaseProvider(databricks, "main", true));
        }
    }
}
