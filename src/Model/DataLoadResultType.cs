namespace SyreRo.Model
{
    /// <summary>
    /// <see cref="DataLoadResultType.DataTableResult"/> - which is the "normal load"
    /// <see cref="DataLoadResultType.InsufficientReadRights"/> - missing permissions to query
    /// <see cref="DataLoadResultType.TooMuchData"/> - > 1.000.000 records -> warning
    /// <see cref="DataLoadResultType.PreloadFilterRequired"/> - handle tables, which need a filter before executing
    /// <see cref="DataLoadResultType.UnhandledError"/> - Null-DataSet or something that terminates the operation
    /// </summary>
    public enum DataLoadResultType
    {
        /// <summary>
        /// The ordinary case, in which data was loaded into a DataTable.
        /// </summary>
        DataTableResult,
        InsufficientReadRights,
        /// <summary>
        /// Above a million records the load asks for confirmation instead of going straight ahead.
        /// </summary>
        TooMuchData,
        /// <summary>
        /// The table can only be loaded after a filter has been set.
        /// </summary>
        PreloadFilterRequired,
        UnhandledError
    }
}
