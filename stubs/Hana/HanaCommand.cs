// Stand-in for the SAP HANA client for .NET (Sap.Data.Hana, Sap.Data.Hana.v4.5.dll from the HANA
// client install; on no package registry). Written from SapProviderBase's calls; only the members it
// uses. Statements carry their values as parameters bound to the positional markers "?".

using System;
using System.Data;
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// A SQL statement to run on an open HanaConnection.
    /// </summary>
    public sealed class HanaCommand : DbCommand
    {
        private HanaConnection _connection;
        private HanaTransaction _transaction;
        private readonly HanaParameterCollection _parameters = new HanaParameterCollection();
        private int _commandTimeout = 30;

        public HanaCommand(string commandText, HanaConnection connection)
        {
            CommandText = commandText;
            _connection = connection;
        }

        public HanaCommand(string commandText, HanaConnection connection, HanaTransaction transaction)
            : this(commandText, connection)
        {
            _transaction = transaction;
        }

        public override string CommandText { get; set; }

        /// <summary>
        /// Seconds to wait for the statement; 0 waits without limit.
        /// </summary>
        public override int CommandTimeout
        {
            get { return _commandTimeout; }
            set
            {
                if (value < 0)
                    throw new ArgumentException("The command timeout must not be negative.", nameof(value));
                _commandTimeout = value;
            }
        }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        /// <summary>
        /// The values bound, in order, to the statement's "?" markers.
        /// </summary>
        public new HanaParameterCollection Parameters => _parameters;

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (HanaConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection => _parameters;

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (HanaTransaction)value; }
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
            CheckExecutable();
        }

        public override int ExecuteNonQuery()
        {
            CheckExecutable();
            throw ServerNotReachable();
        }

        public override object ExecuteScalar()
        {
            CheckExecutable();
            throw ServerNotReachable();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            CheckExecutable();
            throw ServerNotReachable();
        }

        protected override DbParameter CreateDbParameter()
        {
            return new HanaParameter();
        }

        /// <summary>
        /// A statement needs its text and an open connection; a transaction must belong to that
        /// connection.
        /// </summary>
        private void CheckExecutable()
        {
            if (_connection == null)
                throw new InvalidOperationException("The Connection property has not been initialized.");
            if (string.IsNullOrEmpty(CommandText))
                throw new InvalidOperationException("The CommandText property has not been initialized.");
            _connection.CheckOpen();
            if (_transaction != null && _transaction.Connection != _connection)
                throw new InvalidOperationException("The transaction belongs to another connection.");
        }

        private HanaException ServerNotReachable()
        {
            return new HanaException("The SAP HANA server " + _connection.DataSource + " cannot be reached.");
        }
    }
}
