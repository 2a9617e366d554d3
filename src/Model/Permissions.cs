namespace SyreRo.Model
{
    using System.Collections.Generic;

    internal class Permissions
    {
        public static string Select { get { return "SELECT"; } }

        public static string Update { get { return "UPDATE"; } }

        public static string Insert { get { return "INSERT"; } }

        public static string Delete { get { return "DELETE"; } }

        public static string Control { get { return "CONTROL"; } }

        public static string Alter { get { return "ALTER"; } }

        public static string References { get { return "REFERENCES"; } }

        public static string CreateAny { get { return "CREATE ANY"; } }

        /// <summary>
        /// Table-level permissions only. CREATE ANY is deliberately left out of this list.
        /// </summary>
        public static List<string> GetTablePermissionNames()
        {
            return new List<string>() { Select, Update, Insert, Delete, Control, Alter, References };
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public static class Internal
        {
            /// <summary>
            /// Gets a value indicating whether user can create, read, update, and delete the extended properties.
            /// </summary>
            public static string CanCrudExtendedProperties { get { return "CanCrudExtendedProperties"; } }
        }
    }
}
