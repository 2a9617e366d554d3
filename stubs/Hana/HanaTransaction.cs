// Stand-in for the SAP HANA client for .NET (Sap.Data.Hana, Sap.Data.Hana.v4.5.dll from the HANA
// client install; on no package registry). Written from SapProviderBase's calls; only the members it
// uses.

using System;
using System.Data;
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// A transaction on an open HanaConnection; it ends with Commit or Rollback.
    /// </summary>
    public sealed class HanaTransaction : DbTransaction
    {
        private HanaConnection _connection;
        private readonly IsolationLevel _isolationLevel;

        internal HanaTransaction(HanaConnection connection, IsolationLevel isolationLevel)
        {
            _connection = connection;
            _isolationLevel = isolationLevel;
        }

        public override IsolationLevel IsolationLevel => _isolationLevel;

        protected override DbConnection DbConnection => _connection;

        public override void Commit()
        {
            End();
        }

        public override void Rollback()
        {
            End();
        }

        private void End()
        {
            if (_connection == null)
                throw new InvalidOperationException("The transaction has already been committed or rolled back.");
            _connection.CheckOpen();
            _connection = null;
        }
    }
}
