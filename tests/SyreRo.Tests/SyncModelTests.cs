/*
 * Tests model pieces that need no database: the license key check and reading exported JSON and
 * CSV files into a target table shape. It also covers combining sync result counts, typed default
 * values of columns, and web service calls that get no answer. GetTargetTable gives the shape each
 * import maps to. Each file test writes a temp file, reads it through ImportFileInfo and deletes
 * it before asserting.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SyreRo.Crypto;
using SyreRo.Model;
using SyreRo.Model.SyncData;
using Xunit;

namespace SyreRo.Tests
{
    public class SyncModelTests
    {
        [Fact]
        public void LicenseKeyMadeByTheAddInItself_DoesNotPassTheCheck()
        {
            // An expiry one year ahead ensures that a past date cannot be why the check fails.
            var key = LicenseKeyCryptoHelper.EncryptLicenseKey("user@example.com", DateTime.Today.AddYears(1));

            Assert.False(LicenseKeyCryptoHelper.IsValidLicenseKey(key, out var errorMessage));
            Assert.False(string.IsNullOrEmpty(errorMessage));
        }

        /// <summary>
        /// The target shape: each import must return exactly these five columns in this order,
        /// whatever the file holds.
        /// </summary>
        private static DataTable GetTargetTable()
        {
            var target = new DataTable("Customer");
            target.Columns.Add("Id", typeof(int));
            target.Columns.Add("Name", typeof(string));
            target.Columns.Add("Amount", typeof(decimal));
            target.Columns.Add("Created", typeof(DateTime));
            target.Columns.Add("RowGuid", typeof(Guid));
            return target;
        }

        [Fact]
        public void ImportFileInfo_ReadsExportedJsonIntoTargetShape()
        {
            // The export writes JsonConvert.SerializeObject(DataTable, Formatting.Indented).
            var exported = new DataTable();
            // ID differs from the target's Id in case and type (long instead of int), and Extra
            // has no target column. Mapping must therefore go by name regardless of case, convert
            // types and drop unknown columns.
            exported.Columns.Add("ID", typeof(long));
            exported.Columns.Add("Name", typeof(string));
            exported.Columns.Add("Amount", typeof(decimal));
            exported.Columns.Add("Created", typeof(DateTime));
            exported.Columns.Add("Extra", typeof(string));
            // Name holds date-like text that must stay a string. Amount has 17 significant digits,
            // so decimal precision must survive the JSON round trip.
            exported.Rows.Add(1L, "2020-01-02T00:00:00", 12.345678901234567m, new DateTime(2021, 3, 4, 5, 6, 7), "x");
            // An all-null row checks that nulls become DBNull.
            exported.Rows.Add(2L, null, null, null, null);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(exported, Formatting.Indented));

            var dataTable = new ImportFileInfo(path, true, null, GetTargetTable()).GetDataTable();
            File.Delete(path);

            // RowGuid is absent from the file but still present in the result, holding DBNull.
            Assert.Equal(new[] { "Id", "Name", "Amount", "Created", "RowGuid" }, dataTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName));
            Assert.Equal(2, dataTable.Rows.Count);
            // The exported long 1 arrives as the int 1.
            Assert.Equal(1, dataTable.Rows[0]["Id"]);
            Assert.Equal("2020-01-02T00:00:00", dataTable.Rows[0]["Name"]);
            Assert.Equal(12.345678901234567m, dataTable.Rows[0]["Amount"]);
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), dataTable.Rows[0]["Created"]);
            Assert.Equal(DBNull.Value, dataTable.Rows[0]["RowGuid"]);
            Assert.Equal(DBNull.Value, dataTable.Rows[1]["Name"]);
        }

        [Fact]
        public void ImportFileInfo_ReadsCsvByHeaderOrByPosition()
        {
            var guid = Guid.NewGuid();
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            // The header differs in case and order from the target. The quoted name contains the
            // separator and doubled quotes, and the second row has empty Name and RowGuid fields.
            File.WriteAllText(path, "name;ID;rowguid\r\n\"Smith; John \"\"Jr\"\"\";7;" + guid + "\r\n;8;\r\n");
            var byHeader = new ImportFileInfo(path, true, ";", GetTargetTable()).GetDataTable();

            File.WriteAllText(path, "9\tTab\n");
            // The second argument is false for this headerless file, so fields map by position: 9
            // goes to Id and Tab to Name. The separator is passed as the escaped text \t.
            var byPosition = new ImportFileInfo(path, false, "\\t", GetTargetTable()).GetDataTable();
            File.Delete(path);

            Assert.Equal(2, byHeader.Rows.Count);
            Assert.Equal(7, byHeader.Rows[0]["Id"]);
            Assert.Equal("Smith; John \"Jr\"", byHeader.Rows[0]["Name"]);
            Assert.Equal(guid, byHeader.Rows[0]["RowGuid"]);
            // Empty fields and columns missing from the file both become DBNull.
            Assert.Equal(DBNull.Value, byHeader.Rows[1]["Name"]);
            Assert.Equal(DBNull.Value, byHeader.Rows[1]["Amount"]);
            Assert.Equal(9, byPosition.Rows[0]["Id"]);
            Assert.Equal("Tab", byPosition.Rows[0]["Name"]);
        }

        [Fact]
        public void MergeResult_CombinesCountsAndErrorsIntoSheetCells()
        {
            var deletes = new MergeResult { NrOfDeletions = 2 };
            // Combining adds the counts: 2 deletions plus 3 new and 1 changing update give the row
            // 3, 1, 2, OK.
            deletes.CombineMergeResult(new MergeResult { NrOfNew = 3, NrOfChangingUpdates = 1 });

            Assert.Equal(new object[,] { { 3, 1, 2, "OK" } }, deletes.ToSyncObjectArray());
            Assert.Equal(ExcelColors.ColorSyncSuccessOle, deletes.GetStatusColor());
            // A result with no counts gets the no-changes colour rather than the success colour.
            Assert.Equal(ExcelColors.ColorSyncNoChangesOle, new MergeResult().GetStatusColor());

            // Adding a result that carries an error makes the combined result unsuccessful and
            // error-coloured. Its export row then holds the count 3 and the message.
            deletes.CombineMergeResult(new MergeResult { ErrorMessage = "Key violation" });
            Assert.False(deletes.IsSuccessful);
            Assert.Equal(ExcelColors.ColorErrorOle, deletes.GetStatusColor());
            Assert.Equal(new object[,] { { 3, "Key violation" } }, deletes.ToExportObjectArray());
        }

        [Fact]
        public void SyncColumnInfo_GivesANullStandInOfTheColumnsType()
        {
            var amount = new SyncColumnInfo(ServerType.SQLServer, "Amount", 3, "decimal", null, 18, 2, false, true);
            var created = new SyncColumnInfo(ServerType.SQLServer, "Created", 5, "datetime2", null, null, null, false, true);

            // SmartDefault is SQL literal text, so the number is plain and the date is quoted.
            Assert.Equal("0", amount.SmartDefault);
            Assert.Equal("'1900-01-01'", created.SmartDefault);
        }

        [Fact]
        public void WebService_RefusedRequests_GiveNoKeyNoUpgradeAndNoError()
        {
            // Each service call here must end quietly when refused: an empty key, null, no
            // upgrade, and no exception from the two notification calls.
            Assert.Equal(string.Empty, AzureFunctionWebRequest.RequestNewLicenseKey("some key", false));
            Assert.Null(AzureFunctionWebRequest.RequestInitialLicenseKey("m", "d", "u", "user@example.com", "1.0.0.0", null, false));
            Assert.False(AzureFunctionWebRequest.CheckForMachineUpgrade("m", "d", "u", "1.0.0.0").IsUpgradeAvailable);
            AzureFunctionWebRequest.NotifyCriticalError(null, "1.0.0.0", "error");
            AzureFunctionWebRequest.UpdateUserConfig("key", "m", "d", "u", new MdmUserSettings());
        }
    }
}
