using System.Data;

namespace SyreRo.Model
{
    /// <summary>
    /// Outcome of loading a table: the data, or the reason why nothing was loaded.
    /// </summary>
    public class DataLoadResult
    {
        public DataLoadResult(DataLoadResultType resultType)
        {
            ResultType = resultType;
        }

        public DataLoadResult(DataTable dataResult)
        {
            ResultType = DataLoadResultType.DataTableResult;
            DataResult = dataResult;
        }

        public DataLoadResultType ResultType { get; }

        public DataTable DataResult { get; }
    }
}
