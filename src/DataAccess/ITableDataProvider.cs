/*
 * Disposable contract with a shared DbConnection for table data and schema: it lists tables,
 * fetches rows, counts and distinct values, reads column and key metadata, permissions and hidden
 * columns, and runs a batch of query strings, returning an int.
 */
using SyreRo.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace SyreRo.DataAccess
{
    internal interface ITableDataProvider : IMdmDataProvider, IDisposable
    {
        int RunQueries(List<string> queries);
        /// <summary>
        /// Besides returning the table names, the same call fills objectTypes as a string-to-string
        /// map.
        /// </summary>
        List<string> GetTableList(out Dictionary<string, string> objectTypes);
        TableKeyAndColumnInfo GetTableKeyAndColumnInfo(string table);
        /// <summary>
        /// The filter check, row count, distinct values and data fetch all pair a where clause
        /// string with a separate parameter dictionary, and for the last three both are optional.
        /// </summary>
        bool IsPreloadFilterRequired(string table, string selectClause, string whereClause, IDictionary<string, object> whereClauseParameters, bool isTop1000, bool showHistory);
        int GetTableRowCount(string table, string? whereClause = null, IDictionary<string, object>? whereClauseParameters = null, bool showHistory = false);
        DataTable GetDistinctColumnValues(string table, string columnName, string? whereClause = null, IDictionary<string, object>? whereClauseParameters = null, string? displayColumnName = null, bool isTop10 = false);
        DataTable GetDataFromTable(string table, bool includePrimaryKeyInfo, string? selectClause, string? whereClause, IDictionary<string, object>? whereClauseParameters, bool isTop1000, bool showHistory, string? orderByClause = null);
        List<ColumnInfo> GetColumnInformation(string table);
        List<string> GetWritableColumnsFor(string table);
        List<string> GetColumnNames(string table);
        string GetObjectType(string table);
        /// <summary>
        /// The showHistory, isSync and isExport flags vary the select clause that is produced for
        /// the same table.
        /// </summary>
        string GetTableSelectClause(string table, bool showHistory, bool isSync = false, bool isExport = false);
        List<string> GetHistoryTablePrimaryKeys(string table, bool isAsOf);
        List<string> GetNotNullColumnNamesWithoutDefault(string table);
        List<string> LoadTablePermissions(string table);
        List<string> GetHiddenMdmColumnsFor(string table);
        List<string> GetHiddenSqlColumnsFor(string table);
        List<string> GetHiddenTemporalColumnsFor(string table);
        DataTable GetEmptyDataTable(string table);
    }
}
