namespace SyreRo.Model
{
    /// <summary>
    /// The last used connection as loaded from and saved to the settings, and the state of the
    /// current login.
    /// </summary>
    public static class ConnectionSettings
    {
        public static string ServerHost { get; set; }

        public static string ServerUser { get; set; }

        public static string ServerPassword { get; set; }

        public static string Database { get; set; }

        public static bool IsEncrypt { get; set; }

        public static AuthenticationType.AuthenticationTypeEnum SelectedAuthenticationType { get; set; }

        /// <summary>
        /// Seconds; loaded from the settings with 30 as fallback.
        /// </summary>
        public static int SqlCommandTimeOut { get; set; }

        /// <summary>
        /// Set by the login dialog: true only after the connection test succeeded.
        /// </summary>
        public static bool ValidServerCredentials { get; set; }

        public static bool Connected { get; set; }
    }
}
