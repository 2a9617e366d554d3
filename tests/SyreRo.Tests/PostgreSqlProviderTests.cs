/*
 * Runs the PostgreSQL table data and extended property providers against a database that PgJobHost
 * builds from the Schema script, plus any extra statements, and disposes at the end of each test's
 * using block. Each provider is created from the shared Connection and the host's database name,
 * so every test starts from the same three countries and three customers. The tests cover
 * parameterised reads with relative date tokens, column-level update privileges with properties
 * written on a view, and the all-or-nothing transaction of RunQueries in both its reporting and
 * throwing modes.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Npgsql;
using SyreRo.DataAccess;
using SyreRo.Model;
using Xunit;

namespace SyreRo.Tests
{
    /// <summary>
    /// The PostgreSQL provider's rules that no job test reaches: relative date tokens of a where clause, the
    /// identity column, and the transaction of RunQueries. The providers work on the connection the add-in
    /// made when it connected.
    /// </summary>
    public class PostgreSqlProviderTests
    {
        /// <summary>
        /// The mixed-case "Country" table forces quoted names, and the amount CHECK is the
        /// constraint the failing batch breaks. created_on defaults to current_date, so all three
        /// customers are dated today.
        /// </summary>
        private const string Schema = @"
CREATE SCHEMA mdm;
CREATE TABLE mdm.""Country"" (code varchar(2) PRIMARY KEY, name varchar(50) NOT NULL);
CREATE TABLE mdm.customer (id int GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name varchar(50) NOT NULL,
  country_code varchar(2) REFERENCES mdm.""Country""(code), amount numeric(10,2) CHECK (amount >= 0), created_on date DEFAULT current_date);
INSERT INTO mdm.""Country"" VALUES ('DE', 'Germany'), ('CH', 'Switzerland'), ('AT', 'Austria');
INSERT INTO mdm.customer (name, country_code, amount) VALUES ('Anna', 'DE', 10), ('Beat', 'CH', 20), ('Carl', 'DE', 30);";

        /// <summary>
        /// Evaluated on every access, so each test reads whatever connection is registered under
        /// the server name plus "#6" at that moment.
        /// </summary>
        private static MdmConnection Connection => ApplicationState.AvailableConnections[PgJobHost.Server + "#6"];

        [Fact]
        public void GetDataFromTable_FiltersWithWhereClauseParameters()
        {
            using (var pg = new PgJobHost("syrero_pg_provider", Schema))
            {
                var provider = ProviderInstanceCreator.CreateTableDataProvider(Connection, pg.Database);
                var selectClause = provider.GetTableSelectClause("mdm.customer", false);
                // "@Today" is a relative token that the provider turns into today's date. Because
                // every row's created_on is today, "<= @param1" keeps all rows, and the country
                // filter alone decides the result.
                var parameters = new Dictionary<string, object> { { "@param0", "DE" }, { "@param1", "@Today" } };
                const string where = " WHERE \"country_code\" = @param0 AND \"created_on\" <= @param1";

                // The ORDER BY fixes the row order, so the assertion can compare Anna and Carl as
                // an ordered list (Beat is CH and is filtered out).
                var dt = provider.GetDataFromTable("mdm.customer", true, selectClause, where, parameters, false, false, "ORDER BY \"name\"");

                Assert.Equal(new[] { "Anna", "Carl" }, dt.Rows.Cast<DataRow>().Select(x => x["name"]));
                // The identity column must come back as the single primary key and be flagged
                // AutoIncrement.
                Assert.Equal("id", dt.PrimaryKey.Single().ColumnName);
                Assert.True(dt.Columns["id"].AutoIncrement);
                // The row count takes the same where clause and parameters and must agree with the
                // two rows read above.
                Assert.Equal(2, provider.GetTableRowCount("mdm.customer", where, parameters));
            }
        }

        [Fact]
        public void ColumnPrivilegesLimitTheWritableColumns_AndAViewKeepsItsTableProperties()
        {
            // The view keeps only Beat and Carl (amount > 15). Revoking UPDATE on the whole table
            // and then granting it on two columns leaves only name and amount writable for this
            // role.
            using (var pg = new PgJobHost("syrero_pg_provider", Schema + "CREATE VIEW mdm.big_customer AS SELECT * FROM mdm.customer WHERE amount > 15;" +
                "REVOKE UPDATE ON mdm.customer FROM syrero_pg_provider; GRANT UPDATE (name, amount) ON mdm.customer TO syrero_pg_provider;"))
            {
                var provider = ProviderInstanceCreator.CreateTableDataProvider(Connection, pg.Database);
                // The writable columns come back in table order. Reading is not restricted, so all
                // five columns are still listed.
                Assert.Equal(new[] { "name", "amount" }, provider.GetWritableColumnsFor("mdm.customer"));
                Assert.Equal(5, provider.GetColumnNames("mdm.customer").Count);

                var properties = ProviderInstanceCreator.CreateExtendedPropertyProvider(Connection, pg.Database);
                // Dialogs answers every form with OK and records what was shown. Seen must stay
                // empty, so writing a display name on a view raises no error dialog.
                using (var dialogs = new Dialogs(form => DialogResult.OK))
                {
                    properties.CrudExtendedProperty("mdm", "big_customer", "table", InternalExtendedProperties.DisplayName.Name, "Big customers", false);
                    Assert.Empty(dialogs.Seen);
                }
                Assert.Equal("Big customers", properties.GetTableDisplayName("mdm", "big_customer"));
            }
        }

        [Fact]
        public void RunQueries_CommitsAllOrRollsBackAll()
        {
            using (var pg = new PgJobHost("syrero_pg_provider", Schema))
            {
                var provider = ProviderInstanceCreator.CreateTableDataProvider(Connection, pg.Database);
                // An empty batch runs nothing and reports NoQueriesToExecute.
                Assert.Equal(InternalQueryExecutionState.NoQueriesToExecute, provider.RunQueries(new List<string>()));

                var good = new List<string>
                {
                    "INSERT INTO \"mdm\".\"Country\" (\"code\", \"name\") VALUES ('FR', 'France')",
                    "UPDATE \"mdm\".\"Country\" SET \"name\" = 'Deutschland' WHERE \"code\" = 'DE'"
                };
                Assert.Equal(InternalQueryExecutionState.Success, provider.RunQueries(good));

                // The first insert is valid on its own, and the second breaks
                // customer_amount_check (amount -1). The whole batch must roll back, so IT must
                // not remain.
                var bad = new List<string>
                {
                    "INSERT INTO \"mdm\".\"Country\" (\"code\", \"name\") VALUES ('IT', 'Italy')",
                    "INSERT INTO \"mdm\".\"customer\" (\"name\", \"amount\") VALUES ('Dora', -1)"
                };
                int state;
                using (var dialogs = new Dialogs(form => DialogResult.OK))
                {
                    state = provider.RunQueries(bad);
                    // The dialog text carries PostgreSQL's constraint name, and the returned state
                    // is mapped to CheckConstraintFailed.
                    Assert.Contains(dialogs.Seen, x => x.Contains("customer_amount_check"));
                }
                Assert.Equal(InternalQueryExecutionState.CheckConstraintFailed, state);

                // With the third argument true, the provider throws the PostgresException instead
                // of showing a dialog. Here the second statement repeats the key DE, so IT is
                // rolled back again.
                var throwing = ProviderInstanceCreator.CreateTableDataProvider(Connection, pg.Database, true);
                Assert.Throws<PostgresException>(() => throwing.RunQueries(new List<string> { bad[0], "INSERT INTO \"mdm\".\"Country\" VALUES ('DE', 'x')" }));

                // FR added, IT rolled back twice
                Assert.Equal("AT,CH,DE,FR", pg.Scalar("SELECT string_agg(code, ',' ORDER BY code) FROM mdm.\"Country\""));
                // The committed UPDATE from the good batch survives both failed batches.
                Assert.Equal("Deutschland", pg.Scalar("SELECT name FROM mdm.\"Country\" WHERE code = 'DE'"));
            }
        }
    }
}
