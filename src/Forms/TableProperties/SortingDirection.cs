/*
 * Holds the SQL sort keywords ASC and DESC and offers them as a list of choices.
 */
using System.Collections.Generic;

namespace SyreRo.Forms.TableProperties
{
    internal class SortingDirection
    {
        #region Constants

        internal const string Ascending = "ASC";
        internal const string Descending = "DESC";

        #endregion Constants

        #region Properties

        internal static List<string> Names
        {
            get
            {
                // Each get builds a new list, so callers may change it freely, and the empty first
                // entry gives a blank choice beside the two directions.
                return new List<string>
                {
                    string.Empty,
                    Ascending,
                    Descending
                };
            }
        }

        #endregion Properties
    }
}
