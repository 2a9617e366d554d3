/*
 * Disposable contract with a shared DbConnection that returns a DefaultValueColumnInfo list for
 * one table name.
 */
using SyreRo.Model;
using System;
using System.Collections.Generic;

namespace SyreRo.DataAccess
{
    internal interface IDefaultValueProvider : IMdmDataProvider, IDisposable
    {
        List<DefaultValueColumnInfo> GetDefaultValues(string table);
    }
}
