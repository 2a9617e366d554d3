/*
 * Checks the SQL Server provider's static helpers and generated sync statements without reaching
 * any server. Connection strings built by SqlServerProviderBase.BuildConnectionString from an
 * MdmConnection are parsed back with SqlConnectionStringBuilder, so each authentication type is
 * checked property by property rather than as raw text. Name quoting and host classification are
 * pure string functions. The sync statement builders run on a SqlServerSyncDataProvider created
 * without running its constructor, so they must not depend on anything the constructor sets up.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Data.SqlClient;
using SyreRo.DataAccess;
using SyreRo.DataAccess.SqlServer;
using SyreRo.Model;
using SyreRo.Model.SyncData;
using Xunit;

namespace SyreRo.Tests
{
    /// <summary>
    /// What can be checked without a SQL Server: no test may open a connection (SqlClient's
    /// Open() ends the Mono process), so no provider is constructed the normal way.
    /// </summary>
    public class SqlServerProviderTests
    {
        /// <summary>
        /// Fixed server, credentials and database, with a command timeout of 45 and the chosen
        /// encryption flag. The returned builder exposes the parsed properties to the assertions.
        /// </summary>
        private static SqlConnectionStringBuilder ConnectionStringFor(AuthenticationType.AuthenticationTypeEnum authenticationType, bool encrypt = true)
        {
            var connection = new MdmConnection { DataSource = "sql01,1433", UserID = "mdm", Password = "secret", SelectedAuthenticationType = authenticationType, Database = "Master Data" };
            return new SqlConnectionStringBuilder(SqlServerProviderBase.BuildConnectionString(connection, "Master Data", 45, encrypt));
        }

        [Fact]
        public void ConnectionString_FollowsTheAuthenticationType()
        {
            // Windows authentication uses integrated security and sends no user name. An encrypt
            // value of true maps to Mandatory.
            var windows = ConnectionStringFor(AuthenticationType.AuthenticationTypeEnum.WindowsAuthentication);
            Assert.True(windows.IntegratedSecurity);
            Assert.Equal(string.Empty, windows.UserID);
            Assert.Equal("sql01,1433", windows.DataSource);
            Assert.Equal("Master Data", windows.InitialCatalog);
            Assert.Equal(45, windows.CommandTimeout);
            Assert.Equal(SqlConnectionEncryptOption.Mandatory, windows.Encrypt);

            // SQL Server authentication keeps the user and password and sets no Authentication
            // method. An encrypt value of false maps to Optional.
            var sql = ConnectionStringFor(AuthenticationType.AuthenticationTypeEnum.SqlServerAuthentication, false);
            Assert.False(sql.IntegratedSecurity);
            Assert.Equal(("mdm", "secret"), (sql.UserID, sql.Password));
            Assert.Equal(SqlAuthenticationMethod.NotSpecified, sql.Authentication);
            Assert.Equal(SqlConnectionEncryptOption.Optional, sql.Encrypt);

            // Integrated directory sign-in sends no password.
            var integrated = ConnectionStringFor(AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryIntegrated);
            Assert.Equal(SqlAuthenticationMethod.ActiveDirectoryIntegrated, integrated.Authentication);
            Assert.Equal(string.Empty, integrated.Password);

            var password = ConnectionStringFor(AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryPassword);
            Assert.Equal(SqlAuthenticationMethod.ActiveDirectoryPassword, password.Authentication);
            Assert.Equal(("mdm", "secret"), (password.UserID, password.Password));

            // The optional client id (password field) travels in the user id to ActiveDirectoryAuthProvider.
            var interactive = ConnectionStringFor(AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryInteractive);
            Assert.Equal(SqlAuthenticationMethod.ActiveDirectoryInteractive, interactive.Authentication);
            // With user mdm and password secret, the user id becomes "mdm", then
            // InteractiveSeparator, then "secret".
            Assert.Equal("mdm" + MdmProviderBase.InteractiveSeparator + "secret", interactive.UserID);
            Assert.Equal(string.Empty, interactive.Password);
        }

        [Fact]
        public void Names_AreQuotedWithBrackets_AndServerKindsAreRecognised()
        {
            // Closing brackets inside a name are doubled, so a]b becomes [a]]b].
            Assert.Equal("[Name]", SqlServerProviderBase.ParseColumn("Name"));
            Assert.Equal("[a]]b]", SqlServerProviderBase.ParseColumn("a]b"));
            // A null name comes back as null rather than as empty brackets.
            Assert.Null(SqlServerProviderBase.ParseColumn(null));
            Assert.Equal("[dbo].[Customer]", SqlServerProviderBase.ParseTable("dbo.Customer"));
            // A table name already in brackets is not quoted a second time. A name without a
            // schema gets a single bracketed part.
            Assert.Equal("[dbo].[Customer]", SqlServerProviderBase.ParseTable("[dbo].[Customer]"));
            Assert.Equal("[Customer]", SqlServerProviderBase.ParseTable("Customer"));
            // The shared helper chooses quoting by server type: brackets for SQL Server and double
            // quotes for PostgreSQL.
            Assert.Equal("[x]", MdmProviderBase.ParseColumn(ServerType.SQLServer, "x"));
            Assert.Equal("\"x\"", MdmProviderBase.ParseColumn(ServerType.PostgreSQL, "x"));

            // Only the host name is inspected. An ordinary SQL database host is not taken for
            // Synapse, and a plain server name is not taken for Fabric.
            Assert.True(SqlServerProviderBase.IsAzureSynapse("ws-ondemand.sql.azuresynapse.net"));
            Assert.False(SqlServerProviderBase.IsAzureSynapse("srv.database.windows.net"));
            Assert.True(SqlServerProviderBase.IsMicrosoftFabric("abc.datawarehouse.fabric.microsoft.com"));
            Assert.False(SqlServerProviderBase.IsMicrosoftFabric("sql01"));
        }

        /// <summary>
        /// Id is the identity column, because the eighth argument is true and the insert check
        /// below leaves it out. Code is nvarchar(10), and Name's length of -1 is written as
        /// nvarchar(max). Price is decimal(10,2). The last argument, true for Name and Price, marks
        /// nullable columns, as the COALESCE check on Name shows.
        /// </summary>
        private static readonly List<SyncColumnInfo> Columns = new List<SyncColumnInfo>
        {
            new SyncColumnInfo(ServerType.SQLServer, "Id", 1, "int", null, null, null, true, false),
            new SyncColumnInfo(ServerType.SQLServer, "Code", 2, "nvarchar", 10, null, null, false, false),
            new SyncColumnInfo(ServerType.SQLServer, "Name", 3, "nvarchar", -1, null, null, false, true),
            new SyncColumnInfo(ServerType.SQLServer, "Price", 4, "decimal", null, 10, 2, false, true)
        };

        /// <summary>
        /// Building statements needs no connection, so the provider is made without its constructor.
        /// </summary>
        private static ISyncDataProvider SyncProvider => (ISyncDataProvider)FormatterServices.GetUninitializedObject(typeof(SqlServerSyncDataProvider));

        [Fact]
        public void SyncStatements_ReadThePayloadWithOpenJson_AndJoinOnTheKey()
        {
            // Code alone is the key for import, delete and counts. The delta statement uses Code
            // and Name together.
            var key = new List<string> { "Code" };

            // The import is a MERGE that reads the JSON parameter through OPENJSON with a typed
            // column list. Key columns form the ON clause.
            var import = SyncProvider.BuildImportStatement("dbo.Product", Columns, key, false);
            Assert.Contains("MERGE INTO [dbo].[Product] AS T", import);
            Assert.Contains("FROM OPENJSON(@Json)", import);
            Assert.Contains("[Name] nvarchar(max) '$.\"Name\"'", import);
            Assert.Contains("[Price] decimal(10,2) '$.\"Price\"'", import);
            Assert.Contains("ON T.[Code] = S.[Code]", import);
            Assert.Contains("T.[Name] = S.[Name]", import);
            // The key column appears only in the join, never in the SET list.
            Assert.DoesNotContain("T.[Code] = S.[Code],", import);
            Assert.Contains("INSERT (" + Environment.NewLine + "[Code],", import); // identity left out
            Assert.Contains("OUTPUT $action INTO @MergeActions;", import);

            var delete = SyncProvider.BuildDeleteStatement("dbo.Product", Columns, key);
            // Rows of the target with no matching source row, found by a null source key, are
            // deleted.
            Assert.StartsWith("DELETE T", delete);
            Assert.Contains("WHERE S.[Code] IS NULL;", delete);

            // With the last argument true, the statement still returns the deletion column, but as
            // a literal 0.
            var counts = SyncProvider.BuildRowCountStatement("dbo.Product", Columns, key, true);
            Assert.Contains("AS NrOfNew", counts);
            Assert.Contains("AS NrOfChangingUpdates", counts);
            Assert.Contains("0 AS NrOfDeletions;", counts);

            // Name is a nullable key column, so it is compared through COALESCE with '' and two
            // nulls count as equal. The CROSS JOIN emits every changed row twice, as BEFORE and
            // AFTER.
            var delta = SyncProvider.BuildDeltaStatement("dbo.Product", Columns, new List<string> { "Code", "Name" }, false);
            Assert.Contains("SELECT 'DELETE' AS MergeAction", delta);
            Assert.Contains("COALESCE(T.[Name],'') = COALESCE(S.[Name],'')", delta); // nullable key column
            Assert.Contains("CROSS JOIN (SELECT 'BEFORE' AS MergeAction UNION ALL SELECT 'AFTER') AS MA", delta);
            Assert.EndsWith("WHERE T.[Code] IS NULL AND T.[Name] IS NULL;", delta); // no key column alone tells a match
        }
    }
}
