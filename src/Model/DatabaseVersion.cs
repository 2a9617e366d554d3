/*
 * Holds a database name plus two flags, cloud server and Azure Synapse; both default to false and,
 * like the name, stay settable after construction.
 */
namespace SyreRo.Model {
    public class DatabaseVersion {
        public DatabaseVersion(string databaseName, bool isCloudServer = false, bool isAzureSynapse = false) {
            DatabaseName = databaseName;
            IsCloudServer = isCloudServer;
            IsAzureSynapse = isAzureSynapse;
        }

        public string DatabaseName {
            get; set;
        }

        public bool IsCloudServer {
            get; set;
        }

        public bool IsAzureSynapse {
            get; set;
        }
    }
}
