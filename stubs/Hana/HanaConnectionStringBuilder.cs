// Stand-in for the SAP HANA client for .NET (Sap.Data.Hana, Sap.Data.Hana.v4.5.dll from the HANA
// client install; on no package registry). Written from SapProviderBase's calls; only the members it
// uses.

using System;
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Builds and parses SAP HANA connection strings ("Server=host:port;UserName=...;...").
    /// </summary>
    public sealed class HanaConnectionStringBuilder : DbConnectionStringBuilder
    {
        public HanaConnectionStringBuilder()
        {
        }

        /// <param name="connectionString">A connection string to parse; a malformed one throws ArgumentException.</param>
        public HanaConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// The server as "host:port"; several servers are separated by commas.
        /// </summary>
        public string Server
        {
            get { return GetString("Server"); }
            set { this["Server"] = value; }
        }

        public string UserName
        {
            get { return GetString("UserName"); }
            set { this["UserName"] = value; }
        }

        public string Password
        {
            get { return GetString("Password"); }
            set { this["Password"] = value; }
        }

        /// <summary>
        /// The tenant database of a multiple-container system; empty for the default database.
        /// </summary>
        public string DatabaseName
        {
            get { return GetString("DatabaseName"); }
            set { this["DatabaseName"] = value; }
        }

        /// <summary>
        /// true to talk to the server over TLS.
        /// </summary>
        public bool Encrypt
        {
            get { return TryGetValue("Encrypt", out var value) && Convert.ToBoolean(value); }
            set { this["Encrypt"] = value; }
        }

        private string GetString(string keyword)
        {
            return TryGetValue(keyword, out var value) ? Convert.ToString(value) : string.Empty;
        }
    }
}
