/*
 * Disposable contract with a shared DbConnection that returns unique constraints as string-keyed
 * lists, plus the names of unique index columns.
 */
using System;
using System.Collections.Generic;

namespace SyreRo.DataAccess
{
    internal interface IIndexProvider : IMdmDataProvider, IDisposable
    {
        Dictionary<string, List<string>> GetUniqueConstraints(string table);
        List<string> GetUniqueIndexColumnNames(string table);
    }
}
