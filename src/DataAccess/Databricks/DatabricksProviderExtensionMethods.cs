using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;

namespace SyreRo.DataAccess.Databricks
{
    public static class DatabricksProviderExtensionMethods
    {
        /// <summary>
        /// ODBC binds parameters by position, not by name, so parameters are added in the
        /// dictionary's enumeration order; GetQuery must be applied to the same dictionary so each
        /// "?" lines up with its value.
        /// </summary>
        public static void AddWhereClauseParameters(this OdbcCommand cmd, IDictionary<string, object> whereClauseParameters)
        {
            if (whereClauseParameters != null)
            {
                // now with the 'list' of parameters check if any value is one of these @Today, @Yesterday, @Now, @UtcNow
                foreach (var key in whereClauseParameters.Keys)
                {
                    // Only string values equal to one of the four tokens are swapped for a local
                    // date or time taken when the command is built; any other value, including
                    // null, is passed through unchanged.
                    switch (whereClauseParameters[key])
                    {
                        // dynamic params are evaluated at run time on the provider
                        case "@Today":
                            cmd.Parameters.AddWithValue(key, DateTime.Today);
                            break;
                        case "@Now":
                            cmd.Parameters.AddWithValue(key, DateTime.Now);
                            break;
                        case "@UtcNow":
                            cmd.Parameters.AddWithValue(key, DateTime.UtcNow);
                            break;
                        case "@Yesterday":
                            cmd.Parameters.AddWithValue(key, DateTime.Today.AddDays(-1));
                            break;
                        default:
                            cmd.Parameters.AddWithValue(key, whereClauseParameters[key]);
                            break;
                    }
                }
            }
        }

        public static string GetQuery(this string query, IDictionary<string, object> whereClauseParameters)
        {
            var modifiedQuery = query;
            if (whereClauseParameters != null)
            {
                // Longer names first, so "@param1" does not replace the start of "@param10".
                foreach (var key in whereClauseParameters.Keys.OrderByDescending(x => x.Length))
                {
                    modifiedQuery = modifiedQuery.Replace(key, "?"); // replace @param_name with ?
                }
            }

            return modifiedQuery;
        }
    }
}
