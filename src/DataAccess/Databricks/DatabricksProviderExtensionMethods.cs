using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
using System.Text.RegularExpressions;

namespace SyreRo.DataAccess.Databricks
{
    public static class DatabricksProviderExtensionMethods
    {
        /// <summary>
        /// ODBC binds parameters by position, not by name, so a value is added for each name in
        /// the order the names appear in the query (a name used twice is added twice); GetQuery
        /// turns the same names of the same query into "?".
        /// </summary>
        public static void AddWhereClauseParameters(this OdbcCommand cmd, string query, IDictionary<string, object> whereClauseParameters)
        {
            if (whereClauseParameters != null && whereClauseParameters.Count > 0)
            {
                // now with the 'list' of parameters check if any value is one of these @Today, @Yesterday, @Now, @UtcNow
                foreach (var key in GetParameterNameRegex(whereClauseParameters).Matches(query).Cast<Match>().Select(x => x.Value))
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
            if (whereClauseParameters != null && whereClauseParameters.Count > 0)
            {
                modifiedQuery = GetParameterNameRegex(whereClauseParameters).Replace(modifiedQuery, "?"); // replace @param_name with ?
            }

            return modifiedQuery;
        }

        /// <summary>
        /// Matches the parameter names; longer names first, so "@param1" does not match the start of "@param10".
        /// </summary>
        private static Regex GetParameterNameRegex(IDictionary<string, object> whereClauseParameters)
        {
            return new Regex(string.Join("|", whereClauseParameters.Keys.OrderByDescending(x => x.Length).Select(Regex.Escape)));
        }
    }
}
