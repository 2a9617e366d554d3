namespace SyreRo.Model
{
    /// <summary>
    /// State of query execution.
    /// </summary>
    public class InternalQueryExecutionState
    {
        /// <summary>
        /// The state before any query ran.
        /// </summary>
        public static int Undefined { get { return 0; } }

        /// <summary>
        /// Numeric result codes for query execution. The values are fixed integers, so callers may
        /// store or compare them directly.
        /// </summary>
        public static int Success { get { return 1; } }

        public static int CheckConstraintFailed { get { return 2; } }

        public static int ClosedDatabaseConnection { get { return 3; } }

        public static int NoQueriesToExecute { get { return 4; } }

        public static int Unhandled { get { return 5; } }

        public static int BlockPredicate { get { return 6; } }
    }
}
