/*
 * Describes one server connection: data source, credentials, authentication type, an encryption
 * flag and an optional comma-separated database list, and keeps the DbConnection it may open.
 * ConnectionDatabase returns the first listed database. When Database is null or empty, it returns
 * the default database for the server type that AuthenticationType derives from the selected
 * authentication type.
 */
using System.Data.Common;

namespace SyreRo.Model {
    public class MdmConnection {
        public string DataSource {
            get; set;
        }

        public string UserID {
            get; set;
        }

        public string Password {
            get; set;
        }

        public AuthenticationType.AuthenticationTypeEnum SelectedAuthenticationType {
            get; set;
        }

        public string Database {
            get; set;
        }

        public bool ConnectUsingDefaultDatabase =>
                                    string.IsNullOrEmpty(Database);

        /// <summary>
        /// Splits on commas without trimming, so "a, b" gives "a" and " b"; a null Database throws
        /// here.
        /// </summary>
        public string[] DatabaseNames =>
                        Database.Split(',');

        public string ConnectionDatabase {
            get {
                if (ConnectUsingDefaultDatabase)
                    return ServerType.GetDefaultDatabaseName(AuthenticationType.GetServerType(SelectedAuthenticationType));
                else
                    return DatabaseNames[0];
            }
        }

        public bool IsEncrypt {
            get; set;
        }

        /// <summary>
        /// Example: data source "srv" with an authentication enum value of 2 gives "srv#2", so one
        /// host under two authentication types yields two keys.
        /// </summary>
        public string GetServerKey() {
            return DataSource + "#" + ((int)SelectedAuthenticationType).ToString();
        }

        public string ServerConnectionType {
            get {
                return AuthenticationType.GetServerType(SelectedAuthenticationType);
            }
        }

        public DbConnection DbConnection {
            get; set;
        }

        /// <summary>
        /// Returns early when no connection exists or it is already closed; any exception from
        /// Close or Dispose is swallowed, and the property keeps its reference afterwards.
        /// </summary>
        public void CloseDbConnection() {
            if (DbConnection == null)
                return;

            if (DbConnection.State == System.Data.ConnectionState.Closed)
                return;

            try {
                DbConnection.Close();
                DbConnection.Dispose();
            }
            catch {
            }
        }

        public override string ToString() {
            return DataSource + "." + Database + " (" + UserID + ")";
        }
    }
}
