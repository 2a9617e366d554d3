/*
 * Restores rows of the managed sheet's table to the state they had at given points in time. One
 * provider is created for the sheet's connection and database, the table's column info and
 * identity flag are read once, and then one merge statement is built and run for each restore
 * entry in list order.
 */
using System;
using System.Collections.Generic;
using SyreRo.DataAccess;
using SyreRo.Model.SheetSettings;
using SyreRo.Model;

namespace SyreRo.Controller.DataController
{
    internal class RestoreTableController
    {
        #region Properties
        /// <summary>
        /// Supplies the connection, database name and table name for every restore; it is set once
        /// by the constructor and never replaced.
        /// </summary>
        private ManagedSheetEntry CurrentManagedSheet { get; }
        #endregion

        #region Constructor
        public RestoreTableController(ManagedSheetEntry se)
        {
            CurrentManagedSheet = se;
        }
        #endregion
        #region Helper Methods
        public void RestoreTable(List<TemporalTableRestoreInfo> temporalTableRestoreInfo)
        {
            IRestoreTableDataProvider provider = ProviderInstanceCreator.CreateRestoreTableDataProvider(CurrentManagedSheet.Connection, CurrentManagedSheet.DatabaseName);
            // Column info and the identity flag are read once before the loop and reused for every
            // entry, so an empty list still costs these two lookups but runs no merge.
            List<TemporalTableColumnInfo> columnInfoList = provider.GetColumnInfoForHistoryRestore(CurrentManagedSheet.TableName);
            bool hasIdentity = provider.GetTableHasIdentity(CurrentManagedSheet.TableName);
            foreach (var restoreInfo in temporalTableRestoreInfo)
            {
                string whereClause = restoreInfo.WhereClause;
                DateTime restoreDateTime = restoreInfo.RestoreDateTime;
                string restoreQuery = provider.BuildMergeStatement(CurrentManagedSheet.TableName,whereClause, restoreDateTime, columnInfoList, hasIdentity);
                // Each merge runs as soon as it is built, so an exception here stops the loop;
                // entries already run stay applied and later entries are not run.
                provider.ExecuteRestoreTableQuery(restoreQuery);
            }
        }
        #endregion
    }
}
