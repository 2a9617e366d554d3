namespace SyreRo.Model
{
    using System.IO;

    /// <summary>
    /// Just because the Sap.Data.Hana.v4.5.dll is present does not mean the SAP hana CLT are installed on the client PC. This class aims to check for the installation of said SAP client.
    /// Ref: https://help.sap.com/viewer/368c481cd6954bdfa5d0435479fd4eaf/2.0.x/en-US/097b3dacef9b4fc08388d7ab1db7418a.html
    /// </summary>
    internal class SapHanaClientInstallCheck
    {
        /// <summary>
        /// Per-user install location. It is resolved once, from the profile of the user running the
        /// add-in.
        /// </summary>
        private static string DefaultSapHanaClientUserProfilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "SAP\\hdbclient");

        /// <summary>
        /// Only the standard 64-bit Program Files path is checked, so a client installed in a
        /// custom folder is not detected.
        /// </summary>
        private const string DefaultSapHanaClientProgramFilesPath = "C:\\Program Files\\SAP\\hdbclient";

        internal static bool IsSapHanaClientInstalled()
        {
            return Directory.Exists(DefaultSapHanaClientProgramFilesPath) || Directory.Exists(DefaultSapHanaClientUserProfilePath);
        }
    }
}
