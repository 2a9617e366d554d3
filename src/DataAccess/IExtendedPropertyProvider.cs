/*
 * Disposable contract with a shared DbConnection for extended properties: it reads them by table
 * or by column, returns display names as string maps, checks read-only status and lists hidden
 * tables, and writes through CrudExtendedProperty.
 */
using SyreRo.Model;
using System;
using System.Collections.Generic;

namespace SyreRo.DataAccess
{
    internal interface IExtendedPropertyProvider : IMdmDataProvider, IDisposable
    {
        List<ExtendedProperty> GetExtendedPropertiesFor(string table);
        List<ExtendedProperty> GetExtendedColumnPropertiesFor(string table, string extendedPropertyName);
        string GetForeignKeyNameColumnsFor(string schema, string table, string column);
        string GetConnectionColor();
        /// <summary>
        /// The two CrudExtendedProperty overloads differ only in the columnHeader argument, and
        /// callers say through the exists flag whether the property is already there.
        /// </summary>
        void CrudExtendedProperty(string schemaName, string tableName, string objectType, string columnHeader, string extendedPropertyName, string value, bool exists);
        void CrudExtendedProperty(string schemaName, string tableName, string objectType, string extendedPropertyName, string value, bool exists);
        Dictionary<string, string> GetTableDisplayNames();
        string GetTableDisplayName(string schema, string table);
        Dictionary<string, string> GetColumnDisplayNames(string table);
        bool IsReadOnly(string table);
        List<string> GetHiddenTables();
    }
}
