/*
 * Disposable contract with a shared DbConnection: its column info and identity flag feed
 * BuildMergeStatement, whose query string ExecuteRestoreTableQuery can then take.
 */
using SyreRo.Model;
using System;
using System.Collections.Generic;

namespace SyreRo.DataAccess
{
    internal interface IRestoreTableDataProvider : IMdmDataProvider, IDisposable
    {
        List<TemporalTableColumnInfo> GetColumnInfoForHistoryRestore(string table);
        bool GetTableHasIdentity(string table);
        string BuildMergeStatement(string tableName, string whereClause, DateTime restoreDateTime, List<TemporalTableColumnInfo> columnInfo, bool tableHasIdentity);
        void ExecuteRestoreTableQuery(string query);
    }
}
