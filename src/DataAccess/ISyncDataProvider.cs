/*
 * Disposable contract with a shared DbConnection for table syncing: its metadata readers return
 * the SyncColumnInfo lists and unique key column names that the Build methods take, and its
 * Execute methods each take a query string together with a JSON string.
 */
using SyreRo.Model.SyncData;
using System;
using System.Collections.Generic;
using System.Data;

namespace SyreRo.DataAccess
{
    internal interface ISyncDataProvider : IMdmDataProvider, IDisposable
    {
        /// <summary>
        /// Import and delete report a MergeResult, while the delta query returns its rows as a
        /// DataTable.
        /// </summary>
        MergeResult ExecuteImportTableQuery(string query, string json);
        MergeResult ExecuteDeleteTableQuery(string query, string json);
        DataTable ExecuteDeltaTableQuery(string query, string json);
        List<string> GetUniqueKeyColumnNames(string indexName);
        List<SyncColumnInfo> GetSyncColumnInfo(string table);
        List<SyncTableIndexInfo> GetSyncTableIndexInfo(bool temporalTablesOnly, string optionalTableName, string? optionalSchemaName = null);
        List<ExportTableInfo> GetExportTableInfo(bool temporalTablesOnly, string? optionalSchemaName = null);
        List<KeyValuePair<string, string>> GetForeignKeyTableReferenceMapping();
        /// <summary>
        /// Every builder takes the same column info and key column names, and all but
        /// BuildDeleteStatement also take upsertOnly.
        /// </summary>
        string BuildRowCountStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly);
        string BuildDeleteStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames);
        string BuildImportStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly);
        string BuildDeltaStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly);
    }
}
