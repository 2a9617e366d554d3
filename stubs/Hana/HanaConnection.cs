// Stand-in for the SAP HANA client for .NET (Sap.Data.Hana, Sap.Data.Hana.v4.5.dll from the HANA
// client install; on no package registry). Written from SapProviderBase's calls; only the members it
// uses. The connection string is parsed for real, but no SAP HANA server can be reached from here:
// Open() fails with a HanaException saying so, as the real client does when no server answers.

using System;
using System.Data;
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// A connection to an SAP HANA database.
    /// </summary>
    public sealed class HanaConnection : DbConnection
    {
        private HanaConnectionStringBuilder _builder = new HanaConnectionStringBuilder();
        private ConnectionState _state = ConnectionState.Closed;

        /// <param name="connectionString">The connection string; a malformed one throws ArgumentException.</param>
        public HanaConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _builder.ConnectionString; }
            set
            {
                if (_state != ConnectionState.Closed)
                    throw new InvalidOperationException("The connection string cannot be changed while the connection is open.");
                _builder = new HanaConnectionStringBuilder(value ?? string.Empty);
            }
        }

        /// <summary>
        /// The tenant database named in the connection string; empty for the default database.
        /// </summary>
        public override string Database => _builder.DatabaseName;

        public override string DataSource => _builder.Server;

        public override string ServerVersion
        {
            get
            {
                CheckOpen();
                return string.Empty;
            }
        }

        public override ConnectionState State => _state;

        /// <summary>
        /// Opens the connection. No SAP HANA server can be reached from this machine, so this
        /// always ends in a HanaException and the connection stays closed.
        /// </summary>
        public override void Open()
        {
            if (_state != ConnectionState.Closed)
                throw new InvalidOperationException("The connection is already open.");

            var server = _builder.Server;
            if (string.IsNullOrEmpty(server))
                throw new HanaException("Connection failed: no server given in the connection string.");

            throw new HanaException("Connection failed: the SAP HANA server " + server + " cannot be reached.");
        }

        public override void Close()
        {
            _state = ConnectionState.Closed;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        public override void ChangeDatabase(string databaseName)
        {
            CheckOpen();
            _builder.DatabaseName = databaseName;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            CheckOpen();
            return new HanaTransaction(this, isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new HanaCommand(null, this);
        }

        internal void CheckOpen()
        {
            if (_state != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
        }
    }
}
