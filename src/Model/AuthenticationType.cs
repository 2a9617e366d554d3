using System.Collections.Generic;

namespace SyreRo.Model
{
    /// <summary>
    /// Ways to log in to a server, and which of them each server type offers.
    /// </summary>
    public static class AuthenticationType
    {
        /// <summary>
        /// Settings and connection-string names store these values as integers (e.g. "db01#1"), so
        /// the numbers are fixed: never reorder or renumber them, only append new ones. 0 is the
        /// value assumed when no setting exists yet.
        /// </summary>
        public enum AuthenticationTypeEnum
        {
            WindowsAuthentication = 0,
            SqlServerAuthentication = 1,
            ActiveDirectoryIntegrated = 2,
            ActiveDirectoryPassword = 3,
            ActiveDirectoryInteractive = 4,
            SapServerAuthentication = 5,
            PostgresServerAuthentication = 6,
            DatabricksPatAuthentication = 7
        }

        /// <summary>
        /// Returns the server type an authentication type belongs to; the SQL Server types and
        /// any unknown value give SQL Server.
        /// </summary>
        public static string GetServerType(AuthenticationTypeEnum authenticationType)
        {
            switch (authenticationType)
            {
                case AuthenticationTypeEnum.SapServerAuthentication:
                    return ServerType.SAP;
                case AuthenticationTypeEnum.PostgresServerAuthentication:
                    return ServerType.PostgreSQL;
                case AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return ServerType.Databricks;
                default:
                    return ServerType.SQLServer;
            }
        }

        /// <summary>
        /// The text shown in the login dialog. Texts are unique, because the dialog selects an
        /// entry by setting its text.
        /// </summary>
        public static string GetAuthenticationTypeText(AuthenticationTypeEnum authenticationType)
        {
            switch (authenticationType)
            {
                case AuthenticationTypeEnum.WindowsAuthentication:
                    return "Windows Authentication";
                case AuthenticationTypeEnum.SqlServerAuthentication:
                    return "SQL Server Authentication";
                case AuthenticationTypeEnum.ActiveDirectoryIntegrated:
                    return "Active Directory - Integrated";
                case AuthenticationTypeEnum.ActiveDirectoryPassword:
                    return "Active Directory - Password";
                case AuthenticationTypeEnum.ActiveDirectoryInteractive:
                    return "Active Directory - Interactive";
                case AuthenticationTypeEnum.SapServerAuthentication:
                    return "SAP HANA Authentication";
                case AuthenticationTypeEnum.PostgresServerAuthentication:
                    return "PostgreSQL Authentication";
                case AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return "Databricks Personal Access Token";
                default:
                    return authenticationType.ToString();
            }
        }

        /// <summary>
        /// The authentication types offered for a server type, in the order the login dialog lists
        /// them. An unknown or empty server type gets the SQL Server list.
        /// </summary>
        public static List<AuthenticationTypeEnum> GetAuthenticationTypesByServerType(string serverType)
        {
            switch (serverType)
            {
                case ServerType.SAP:
                    return new List<AuthenticationTypeEnum> { AuthenticationTypeEnum.SapServerAuthentication };
                case ServerType.PostgreSQL:
                    return new List<AuthenticationTypeEnum> { AuthenticationTypeEnum.PostgresServerAuthentication };
                case ServerType.Databricks:
                    return new List<AuthenticationTypeEnum> { AuthenticationTypeEnum.DatabricksPatAuthentication };
                default:
                    return new List<AuthenticationTypeEnum>
                    {
                        AuthenticationTypeEnum.WindowsAuthentication,
                        AuthenticationTypeEnum.SqlServerAuthentication,
                        AuthenticationTypeEnum.ActiveDirectoryIntegrated,
                        AuthenticationTypeEnum.ActiveDirectoryPassword,
                        AuthenticationTypeEnum.ActiveDirectoryInteractive
                    };
            }
        }

        /// <summary>
        /// Maps the index selected in the login dialog's list for a server type back to the
        /// authentication type. With no selection (-1) the first type of the list is returned.
        /// </summary>
        public static AuthenticationTypeEnum GetAuthenticationType(string serverType, int selectedIndex)
        {
            var authenticationTypes = GetAuthenticationTypesByServerType(serverType);
            return selectedIndex >= 0 && selectedIndex < authenticationTypes.Count ? authenticationTypes[selectedIndex] : authenticationTypes[0];
        }

        /// <summary>
        /// Windows and integrated Active Directory log in as the current Windows account, so they
        /// need no username or password.
        /// </summary>
        public static bool IsLoginDetailsRequired(AuthenticationTypeEnum authenticationType)
        {
            return authenticationType != AuthenticationTypeEnum.WindowsAuthentication
                && authenticationType != AuthenticationTypeEnum.ActiveDirectoryIntegrated;
        }
    }
}
