using System;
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
    /// A database of its own, owned by a role of its own (the database list leaves out databases
    /// owned like "postgres"), on the PostgreSQL at 127.0.0.1:SYRERO_PG_PORT (default 55432).
    /// </summary>
    public sealed class PostgreSqlDatabaseFixture : IDisposable
    {
        public const string Name = "syrero_pg_provider_tests";

        public static string Port => Environment.GetEnvironmentVariable("SYRERO_PG_PORT") ?? "55432";

        public PostgreSqlDatabaseFixture()
        {
            Drop();
            Execute("postgres", "postgres", $"CREATE ROLE {Name} LOGIN", $"CREATE DATABASE {Name} OWNER {Name}");
            Execute(Name, Name, @"
CREATE SCHEMA mdm;
CREATE TABLE mdm.""Country"" (code varchar(2) PRIMARY KEY, name varchar(50) NOT NULL);
CREATE TABLE mdm.region (country_code varchar(2) REFERENCES mdm.""Country""(code), region_code varchar(5), name varchar(50),
  PRIMARY KEY (country_code, region_code));
CREATE TABLE mdm.customer (id int GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name varchar(50) NOT NULL UNIQUE,
  country_code varchar(2) CONSTRAINT fk_country REFERENCES mdm.""Country""(code), region_code varchar(5),
  status varchar(10) DEFAULT 'new', amount numeric(10,2) CHECK (amount >= 0), created_on date DEFAULT current_date,
  CONSTRAINT fk_region FOREIGN KEY (country_code, region_code) REFERENCES mdm.region (country_code, region_code));
INSERT INTO mdm.""Country"" VALUES ('DE', 'Germany'), ('CH', 'Switzerland'), ('AT', 'Austria');
INSERT INTO mdm.region VALUES ('DE', 'BY', 'Bavaria'), ('DE', 'BE', 'Berlin'), ('CH', 'ZH', 'Zurich');
INSERT INTO mdm.customer (name, country_code, region_code, amount) VALUES ('Anna', 'DE', 'BY', 10), ('Beat', 'CH', 'ZH', 20), ('Carl', 'DE', NULL, 30);
COMMENT ON TABLE mdm.""Country"" IS 'Countries of the world';");
        }

        /// <summary>
        /// A new connection object each time, as the add-in creates one per saved connection.
        /// </summary>
        internal MdmConnection Connection => new MdmConnection
        {
            DataSource = "127.0.0.1:" + Port,
            UserID = Name,
            Password = string.Empty,
            SelectedAuthenticationType = AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication,
            Database = Name,
            IsEncrypt = true
        };

        /// <summary>
        /// Runs each text as its own command (CREATE/DROP DATABASE must stand alone).
        /// </summary>
        internal static void Execute(string database, string user, params string[] sqls)
        {
            using (var connection = new NpgsqlConnection($"Host=127.0.0.1;Port={Port};Username={user};Database={database};Pooling=false"))
            {
                connection.Open();
                foreach (var sql in sqls)
                    using (var command = new NpgsqlCommand(sql, connection))
                        command.ExecuteNonQuery();
            }
        }

        private static void Drop()
        {
            NpgsqlConnection.ClearAllPools();
            Execute("postgres", "postgres", $"DROP DATABASE IF EXISTS {Name} WITH (FORCE)", $"DROP ROLE IF EXISTS {Name}");
        }

        public void Dispose()
        {
            Drop();
        }
    }

    public class PostgreSqlProviderTests : IClassFixture<PostgreSqlDatabaseFixture>
    {
        private const string Db = PostgreSqlDatabaseFixture.Name;

        private readonly PostgreSqlDatabaseFixture _database;

        public PostgreSqlProviderTests(PostgreSqlDatabaseFixture database)
        {
            _database = database;
        }

        [Fact]
        public void TestConnection_FallsBackToUnencrypted_AndListsDatabasesAndTables()
        {
            var connection = _database.Connection;
            var testConnectionProvider = ProviderInstanceCreator.CreateTestConnectionProvider(connection, connection.ConnectionDatabase, 10);

            Assert.True(testConnectionProvider.ValidateConnection());
            Assert.False(testConnectionProvider.IsEncrypt); // the test server has no SSL
            Assert.InRange(testConnectionProvider.GetUtcDateFromDb(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            testConnectionProvider.Dispose();

            var wrongUser = _database.Connection;
            wrongUser.UserID = "no_such_role";
            Assert.False(ProviderInstanceCreator.CreateTestConnectionProvider(wrongUser, Db, 10).ValidateConnection());

            var databases = ProviderInstanceCreator.CreateDatabaseProvider(connection, Db).GetDatabases();
            Assert.Contains(databases, x => x.DatabaseName == Db);
            Assert.DoesNotContain(databases, x => x.DatabaseName == "postgres");

            var tables = ProviderInstanceCreator.CreateTableDataProvider(connection, Db).GetTableList(out var objectTypes);
            Assert.Equal(new[] { "mdm.Country", "mdm.customer", "mdm.region" }, tables);
            Assert.Equal("table", objectTypes["mdm.Country"]);
        }

        [Fact]
        public void ProvidersOfOneConnection_ShareItsOpenConnection_UntilDisposed()
        {
            var connection = _database.Connection;
            var first = ProviderInstanceCreator.CreateTableDataProvider(connection, Db);
            var second = ProviderInstanceCreator.CreateIndexProvider(connection, Db);

            Assert.Same(connection.DbConnection, first.Connection);
            Assert.Same(first.Connection, second.Connection);

            first.Dispose();
            var third = ProviderInstanceCreator.CreateForeignKeyProvider(connection, Db);
            Assert.Equal(ConnectionState.Open, third.Connection.State);
            Assert.NotSame(first.Connection, third.Connection);
        }

        [Fact]
        public void ForeignKeys_ReferencingKeys_AndValidationLists()
        {
            var provider = ProviderInstanceCreator.CreateForeignKeyProvider(_database.Connection, Db);

            var foreignKeys = provider.GetForeignKeys("mdm.customer").Rows.Cast<DataRow>()
                .Select(x => $"{x["Constraint_Name"]}:{x["FK_Column"]}->{x["PK_Schema"]}.{x["PK_Table"]}.{x["PK_Column"]}#{x["KeyOrdinalPosition"]}");
            Assert.Equal(new[] { "fk_country:country_code->mdm.Country.code#1", "fk_region:country_code->mdm.region.country_code#1", "fk_region:region_code->mdm.region.region_code#2" }, foreignKeys);

            var referencing = provider.GetReferencingForeignKeys("mdm.Country").Rows.Cast<DataRow>()
                .Select(x => $"{x["FK_Schema"]}.{x["FK_Table"]}.{x["FK_Column"]}").OrderBy(x => x);
            Assert.Equal(new[] { "mdm.customer.country_code", "mdm.region.country_code" }, referencing);

            var regionNames = provider.GetListForDataValidation("mdm", "region", "region_code", "name");
            Assert.Equal(new object[,] { { "BE", "Berlin" }, { "BY", "Bavaria" }, { "ZH", "Zurich" } }, regionNames);
            Assert.Equal(new object[,] { { "CH" }, { "DE" } }, provider.GetListForDataValidation("mdm", "region", "country_code"));

            var regions = provider.GetListForDataValidation("mdm", "region", new[] { "country_code", "region_code" }, new[] { "name" }, returnDistinctResults: true);
            Assert.Equal(new[] { "country_code", "region_code", "name" }, regions.Columns.Cast<DataColumn>().Select(x => x.ColumnName));
            Assert.Equal(3, regions.Rows.Count);
        }

        [Fact]
        public void UniqueIndexes_LeaveOutThePrimaryKey_AndDefaultValuesAreRead()
        {
            var indexProvider = ProviderInstanceCreator.CreateIndexProvider(_database.Connection, Db);
            var uniqueConstraints = indexProvider.GetUniqueConstraints("mdm.customer");

            Assert.Equal(new[] { "name" }, uniqueConstraints.Single().Value);
            Assert.Equal(new[] { "name" }, indexProvider.GetUniqueIndexColumnNames("mdm.customer"));
            Assert.Empty(indexProvider.GetUniqueIndexColumnNames("mdm.region"));

            var defaults = ProviderInstanceCreator.CreateDefaultValueProvider(_database.Connection, Db).GetDefaultValues("mdm.customer")
                .ToDictionary(x => x.ColumnName);
            Assert.Equal("new", defaults["status"].DefaultValueDisplay);
            Assert.Equal("CURRENT_DATE", defaults["created_on"].DefaultValueDisplay);
        }

        [Fact]
        public void ExtendedProperties_AreStoredAsComments()
        {
            var provider = ProviderInstanceCreator.CreateExtendedPropertyProvider(_database.Connection, Db);
            var displayName = InternalExtendedProperties.DisplayName.Name;

            provider.CrudExtendedProperty("mdm", "region", "table", "name", displayName, "Region's name", false);
            provider.CrudExtendedProperty("mdm", "region", "table", displayName, "Regions", false);

            Assert.Equal("Region's name", provider.GetColumnDisplayNames("mdm.region")["name"]);
            Assert.Equal("Regions", provider.GetTableDisplayName("mdm", "region"));
            Assert.Equal("Regions", provider.GetTableDisplayNames()["mdm.region"]);
            // A plain comment written by another tool reads as a description.
            Assert.Contains(provider.GetExtendedPropertiesFor("mdm.Country"), x => x.PropertyName == "MS_Description" && x.PropertyValue == "Countries of the world");

            provider.CrudExtendedProperty("mdm", "region", "table", displayName, string.Empty, true);
            Assert.Null(provider.GetTableDisplayName("mdm", "region"));
        }

        [Fact]
        public void GetDataFromTable_FiltersWithWhereClauseParameters()
        {
            var provider = ProviderInstanceCreator.CreateTableDataProvider(_database.Connection, Db);
            var selectClause = provider.GetTableSelectClause("mdm.customer", false);
            var parameters = new Dictionary<string, object> { { "@param0", "DE" }, { "@param1", "@Today" } };
            const string where = " WHERE \"country_code\" = @param0 AND \"created_on\" <= @param1";

            var dt = provider.GetDataFromTable("mdm.customer", true, selectClause, where, parameters, false, false, "ORDER BY \"name\"");

            Assert.Equal(new[] { "Anna", "Carl" }, dt.Rows.Cast<DataRow>().Select(x => x["name"]));
            Assert.Equal("id", dt.PrimaryKey.Single().ColumnName);
            Assert.True(dt.Columns["id"].AutoIncrement);
            Assert.False(dt.Columns["name"].AllowDBNull);
            Assert.Equal(50, dt.Columns["name"].MaxLength);
            Assert.Equal(2, provider.GetTableRowCount("mdm.customer", where, parameters));
            Assert.Equal(7, provider.GetEmptyDataTable("mdm.customer").Columns.Count);
        }

        [Fact]
        public void RunQueries_CommitsAllOrRollsBackAll()
        {
            var provider = ProviderInstanceCreator.CreateTableDataProvider(_database.Connection, Db);
            Assert.Equal(InternalQueryExecutionState.NoQueriesToExecute, provider.RunQueries(new List<string>()));

            var good = new List<string>
            {
                "INSERT INTO \"mdm\".\"Country\" (\"code\", \"name\") VALUES ('FR', 'France')",
                "UPDATE \"mdm\".\"Country\" SET \"name\" = 'Deutschland' WHERE \"code\" = 'DE'"
            };
            Assert.Equal(InternalQueryExecutionState.Success, provider.RunQueries(good));

            var bad = new List<string>
            {
                "INSERT INTO \"mdm\".\"Country\" (\"code\", \"name\") VALUES ('IT', 'Italy')",
                "INSERT INTO \"mdm\".\"customer\" (\"name\", \"amount\") VALUES ('Dora', -1)"
            };
            int state;
            using (var dialogs = new Dialogs(form => DialogResult.OK))
            {
                state = provider.RunQueries(bad);
                Assert.Contains(dialogs.Seen, x => x.Contains("customer_amount_check"));
            }
            Assert.Equal(InternalQueryExecutionState.CheckConstraintFailed, state);

            var throwing = ProviderInstanceCreator.CreateTableDataProvider(_database.Connection, Db, true);
            Assert.Throws<PostgresException>(() => throwing.RunQueries(new List<string> { bad[0], "INSERT INTO \"mdm\".\"Country\" VALUES ('DE', 'x')" }));

            var countries = ProviderInstanceCreator.CreateForeignKeyProvider(_database.Connection, Db).GetListForDataValidation("mdm", "Country", "code", "name");
            Assert.Equal(4, countries.GetLength(0)); // FR added, IT rolled back twice
            Assert.Equal("Deutschland", countries[2, 1]);
        }
    }
}
