/*
 * Names the database object kinds as lowercase strings.
 */
namespace SyreRo.Model
{
    internal class InternalObjectTypes
    {
        public static string Table = "table";

        public static string View = "view";

        public static string TemporalTable = "temporaltable";
    }
}
