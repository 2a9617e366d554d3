/*
 * Disposable contract with a shared DbConnection that returns foreign-key DataTables and value
 * lists for data validation.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SyreRo.DataAccess
{
    internal interface IForeignKeyProvider : IMdmDataProvider, IDisposable
    {
        DataTable GetForeignKeys(string table);
        DataTable GetReferencingForeignKeys(string table);
        /// <summary>
        /// The single-column overload yields an object[,] array, while the multi-column overload
        /// yields a DataTable that is distinct by default.
        /// </summary>
        object[,] GetListForDataValidation(string schema, string table, string column, string? displayColumn = null);
        DataTable GetListForDataValidation(string schema, string table, IEnumerable<string> columns, IEnumerable<string> displayColumns, bool returnDistinctResults = true);
    }
}
