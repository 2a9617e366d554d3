/*
 * Disposable contract without the shared DbConnection property, for validating connections.
 */
using System;

namespace SyreRo.DataAccess
{
    internal interface ITestConnectionProvider : IDisposable
    {
        bool IsEncrypt { get; }
        bool ValidateConnection();
        DateTime GetUtcDateFromDb();
    }
}
