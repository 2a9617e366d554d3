/*
 * Describes one saved favorite table: where it lives (server, database and table), the name shown
 * for it, an optional where clause with its parameters, and an optional select clause.
 */
namespace SyreRo.Model
{
    using System.Collections.Generic;

    public class MyFavoriteTableInfo
    {
        /// <summary>
        /// Optional parts stay null when not given. The parameter dictionary is kept by reference,
        /// so later changes the caller makes to it show here.
        /// </summary>
        public MyFavoriteTableInfo(string serverName, string databaseName, string tableName, string displayName, string whereClause = null, IDictionary<string, object> whereClauseParameters = null, string selectClause = null)
        {
            ServerName = serverName;
            DatabaseName = databaseName;
            TableName = tableName;
            DisplayName = displayName;
            WhereClause = whereClause;
            WhereClauseParameters = whereClauseParameters;
            SelectClause = selectClause;
        }

        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string TableName { get; set; }

        public string DisplayName { get; set; }

        public string WhereClause { get; set; }

        public IDictionary<string, object> WhereClauseParameters { get; set; }

        public string SelectClause { get; set; }
    }
}
