namespace SyreRo.Model
{
    /// <summary>
    /// Flags used internally to indicate certain state or actions to take.
    /// </summary>
    internal class InternalFlags
    {
        /// <summary>
        /// Value used when a record field value has null value.
        /// </summary>
        public static string Null { get { return "null"; } }

        /// <summary>
        /// Value used when a record field value has unsupported sql type.
        /// </summary>
        public static string UnsupportedType { get { return "< UnsupportedSqlType >"; } }

        /// <summary>
        /// Value used when a new row has been added to the table but the new row has not been saved yet.
        /// </summary>
        public static string NewRowAdded { get { return "<NEW>"; } }
    }
}
