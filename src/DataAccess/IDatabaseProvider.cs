/*
 * Disposable contract with a shared DbConnection that lists DatabaseVersion entries and reports
 * the server's product version and cloud status.
 */
using SyreRo.Model;
using System;
using System.Collections.Generic;

namespace SyreRo.DataAccess
{
    internal interface IDatabaseProvider : IMdmDataProvider, IDisposable
    {
        List<DatabaseVersion> GetDatabases();
        bool IsCloudServer();
        string GetServerProductVersion();
    }
}
