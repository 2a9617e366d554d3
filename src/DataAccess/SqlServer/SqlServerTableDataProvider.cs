/*
 * Reads SQL Server catalog metadata and table contents for a spreadsheet-facing data layer. It
 * lists user tables and flagged views, works out which columns the current user may read or
 * update, and builds the SELECT, COUNT and GROUP BY text used to fetch rows. Most public methods
 * go through GetAllowedColumnsFor, which combines a per-column permission query with three
 * lookups: hidden period columns, hidden SQL columns and hidden MDM-flag columns. Query text lives
 * in static properties and is finished either through string.Format placeholders or by appending a
 * quoted, escaped [schema].[table] literal after a trailing "= ". Checks on ServerVersion and the
 * Azure, Synapse and Fabric helpers decide which catalog query runs and whether column-level
 * features are attempted at all.
 */
using SyreRo.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SyreRo.DataAccess.SqlServer
{
    /// <summary>
    /// Data Access Layer for SQL Server table data for MDM applications.
    /// Implements ITableDataProvider and IMdmDataProvider interfaces.
    /// </summary>
    internal class SqlServerTableDataProvider : SqlServerProviderBase, ITableDataProvider, IMdmDataProvider
    {
        /// <summary>
        /// Returns the SQL query to retrieve list of all tables/views.
        /// Excludes shipped objects including system tables, and history tables used for versioned tables.
        /// Includes system/versioned tables as well as any views marked with the MDM view flag.
        /// </summary>
        public static string GetTableListQuery =>
            "SELECT s.name + '.' + o.name AS schemaTable, " +
            " CASE WHEN RTRIM(o.type)='V' THEN 'view' ELSE CASE WHEN t.temporal_type=2 THEN 'temporaltable' ELSE 'table' END END AS ObjectType " +
            "FROM sys.objects o INNER JOIN sys.schemas s ON o.schema_id = s.schema_id " +
            "LEFT JOIN sys.tables t ON o.object_id = t.object_id " +
            "LEFT JOIN sys.extended_properties p on o.object_id = p.major_id" +
            " AND p.minor_id = 0 " +
            $" AND p.name = '{InternalExtendedProperties.View.Name}' "+
            "WHERE o.is_ms_shipped = 0 AND (o.type = 'U' OR (o.type = 'V' AND p.name IS NOT NULL)) " +
            "AND NOT EXISTS (SELECT 1 FROM sys.tables ht WHERE o.object_id = ht.history_table_id) " +
            "ORDER BY schemaTable";

        /// <summary>
        /// Same filter as GetTableListQuery, but it reads no temporal_type and has no history-table
        /// exclusion, so every user table is labelled 'table' and history tables are listed too.
        /// Because sys.tables is left-joined only for that purpose, the join has no effect here.
        /// GetTableList uses this form for Fabric and for non-Azure servers from 2008 up to, but
        /// not including, 2016.
        /// </summary>
        public static string GetTableListQueryLegacy2016 =>
          "SELECT s.name + '.' + o.name AS schemaTable, " +
          " CASE WHEN RTRIM(o.type)='V' THEN 'view' ELSE 'table' END AS ObjectType " +
          "FROM sys.objects o INNER JOIN sys.schemas s ON o.schema_id = s.schema_id " +
          "LEFT JOIN sys.tables t ON o.object_id = t.object_id " +
          "LEFT JOIN sys.extended_properties p on o.object_id = p.major_id" +
          " AND p.minor_id = 0 " +
          $" AND p.name = '{InternalExtendedProperties.View.Name}' " +
          "WHERE o.is_ms_shipped = 0 AND (o.type = 'U' OR (o.type = 'V' AND p.name IS NOT NULL)) " +
          "ORDER BY schemaTable";


        /// <summary>
        /// The inner join to the distribution properties view limits results to distributed tables,
        /// and there is no is_ms_shipped filter. The second column is the distribution policy
        /// description rather than an object type, and GetTableList stores that text in objectTypes
        /// unchanged.
        /// </summary>
        public static string GetTableListQuerySynapse =>
           "SELECT s.name + '.' + o.name AS schemaTable, d.distribution_policy_desc AS DistributionType " +
           "FROM sys.objects o INNER JOIN sys.schemas s ON o.schema_id = s.schema_id " +
           "INNER JOIN sys.pdw_table_distribution_properties d ON o.object_id = d.object_id " +
           "ORDER BY schemaTable";

        /// <summary>
        /// Alternative way to get all standard tables (not system versioned tables or views) 
        /// on SQL Server versions older than 2008, which don't support the regular query.
        /// </summary>
        public static string GetTableListQueryLegacy =>
        "SELECT TABLE_SCHEMA + '.' + TABLE_NAME AS T, 'table' AS ObjectType FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE' ORDER BY T";

        /// <summary>
        /// Deliberately unfinished: the caller appends a single-quoted bracketed name, for example
        /// '[dbo].[Customer]', after the trailing "= ". generated_always_type 1 and 2 are the
        /// row-start and row-end period columns of a system-versioned table, so only those columns
        /// come back.
        /// </summary>
        public static string GetTemporalColumnsForTableQuery =>
                                    "SELECT c.name AS ColumnName " +
                                    "FROM sys.tables AS t INNER JOIN sys.schemas AS s " +
                                    "ON t.schema_id = s.schema_id " +
                                    "INNER JOIN sys.columns c ON t.object_id = c.object_id " +
                                    "WHERE c.generated_always_type IN (1,2) " +
                                    "AND '[' + s.name + '].[' + t.name + ']' = ";

        /// <summary>
        /// Completed the same way as the temporal query. It returns columns whose is_hidden flag is
        /// set, which SQL Server allows only on period columns.
        /// </summary>
        public static string GetHiddenPropertyColumnsForTableQuery =>
                                    "SELECT c.name AS ColumnName " +
                                    "FROM sys.tables t INNER JOIN sys.schemas s " +
                                    "ON t.schema_id = s.schema_id " +
                                    "INNER JOIN sys.columns c ON t.object_id = c.object_id " +
                                    "WHERE is_hidden = 1 " +
                                    "AND '[' + s.name + '].[' + t.name + ']' = ";

        /// <summary>
        /// Matches a column-level extended property (class 1, minor_id equal to the column_id) that
        /// has the hidden-flag name and value. p.value is sql_variant, so it is converted to
        /// nvarchar before being compared as text. Like the queries above, it ends in "= " and
        /// needs the quoted table literal appended.
        /// </summary>
        public static string GetHiddenMDMFlagColumnsForTableQuery =>
            "SELECT c.name AS ColumnName " +
            "FROM sys.objects AS o " +
                $"INNER JOIN sys.schemas AS s	ON	o.schema_id = s.schema_id " +
                $"INNER JOIN sys.all_columns AS c ON o.object_id = c.object_id " +
                $"INNER JOIN sys.extended_properties AS p ON o.object_id = p.major_id AND c.column_id = p.minor_id AND p.class = 1 " +
            $"WHERE p.name = '{InternalExtendedProperties.IsHiddenFlag.Name}' AND CONVERT(nvarchar(max), p.value) = '{InternalExtendedProperties.IsHiddenFlag.Value}' " +
            "AND '[' + s.name + '].[' + o.name + ']' = ";

        /// <summary>
        /// IsTemporalTableColumn is produced as the text 'true' or 'false' so that
        /// GetColumnInformation can pass it straight to bool.Parse. is_computed is a bit, and its
        /// ToString form "True"/"False" parses the same way.
        /// </summary>
        public static string GetAllColumns =>
             "SELECT c.name AS ColumnName, " +
                "CASE WHEN c.generated_always_type = 0 THEN 'false' ELSE 'true' END AS IsTemporalTableColumn, " +
                "c.is_computed AS IsComputed " +
             "FROM sys.tables t INNER JOIN sys.schemas s " +
             "ON t.schema_id = s.schema_id " +
             "INNER JOIN sys.columns c ON t.object_id = c.object_id " +
             "WHERE '[' + s.name + '].[' + t.name + ']' = ";

        /// <summary>
        /// type is a fixed-width char column, so RTRIM turns padded values such as 'U ' into 'U'.
        /// That lets GetObjectType match its "U" and "V" cases exactly. {0} receives the escaped
        /// table name through string.Format.
        /// </summary>
        public static string GetObjectTypeQuery => "SELECT RTRIM(type) AS ObjectType FROM sys.objects WHERE object_id = OBJECT_ID('{0}')";

        /// <summary>
        /// Returns the SQL query that returns all columns that can be accessed by the current db_user (for a specific permission).
        /// This includes columns with perms granted at table level as well.
        /// Parameter {0} - pass in the fully-qualified table name.
        /// Parameter {1} - pass in the permission name (e.g. SELECT, UPDATE).
        /// </summary>
        public static string GetAllowedColumnsForQuery =>
            "SELECT name FROM sys.columns " +
            "WHERE object_id = OBJECT_ID('{0}') AND HAS_PERMS_BY_NAME('{0}', 'OBJECT', '{1}', QUOTENAME(name), 'COLUMN') <> 0 " +
            "ORDER BY column_id";

        /// <summary>
        /// Returns the SQL query that checks all permissions of current DB user for the specified table.
        /// Parameter {0} - pass in the fully-qualified table name.
        /// Parameter {1} - pass in the fully-qualified cross join background onto the internal "Permission" table. 
        /// </summary>
        public static string GetTablePermissionsQuery =>
            "SELECT Permission.Name " +
            "FROM sys.objects O {1} " +
            "WHERE O.object_id = OBJECT_ID('{0}') AND " +
            "HAS_PERMS_BY_NAME(QUOTENAME(SCHEMA_NAME(O.schema_id)) + '.' + QUOTENAME(O.name), 'OBJECT', Permission.Name) = 1";

        /// <summary>
        /// Lists the columns of the table's primary-key index; {0} is filled by string.Format with
        /// the escaped [schema].[table] name.
        /// </summary>
        public static string GetPrimaryKeysQuery =>
            "SELECT C.name AS ColumnName " +
            "FROM sys.indexes PK INNER JOIN sys.index_columns IC ON PK.object_id = IC.object_id " +
            "AND PK.index_id = IC.index_id " +
            "INNER JOIN sys.columns C ON IC.object_id = C.object_id " +
            "AND IC.column_id = C.column_id " +
            "WHERE PK.is_primary_key= 1 AND PK.object_id = OBJECT_ID('{0}')";

        /// <summary>
        /// The first half returns the row-start period column (generated_always_type 1), and UNION
        /// ALL adds the primary-key columns. Under FOR SYSTEM_TIME ALL, several versions of one row
        /// share the same key values and differ in period start, so the combined list identifies
        /// each version.
        /// </summary>
        public static string GetHistoryTableSystemTimeAllPrimaryKeysQuery =>
            "SELECT C.name AS ColumnName " +
            "FROM sys.columns C " +
            "WHERE generated_always_type = 1 AND C.object_id = OBJECT_ID('{0}') " +
            "UNION ALL " +
            "SELECT C.name AS ColumnName " +
            "FROM sys.indexes PK INNER JOIN sys.index_columns IC ON PK.object_id = IC.object_id " +
            "AND PK.index_id = IC.index_id " +
            "INNER JOIN sys.columns C ON IC.object_id = C.object_id " +
            "AND IC.column_id = C.column_id " +
            "WHERE PK.is_primary_key= 1 AND PK.object_id = OBJECT_ID('{0}')";

        /// <summary>
        /// Returns columns that reject NULL and have no default constraint (default_object_id 0).
        /// An insert must supply a value for every one of these.
        /// </summary>
        public static string GetNotNullColumnNamesWithoutDefaultQuery =>
             "SELECT C.name AS ColumnName " +
             "FROM sys.columns C " +
             "WHERE C.is_nullable= 0 AND C.default_object_id=0 " +
             "AND C.object_id = OBJECT_ID('{0}')";           

        /// <summary>
        /// Initializes an instance for table data access.
        /// </summary>
        /// <param name="conn">Db Connection profile</param>
        /// <param name="database">Database connected to. Applicable for Azure only. Leave blank to use db assigned in DB profile.</param>
        /// <param name="throwExceptionOnError">true to throw exceptions instead of returning null on error.</param>
        internal SqlServerTableDataProvider(MdmConnection conn, string database, bool throwExceptionOnError = false) : 
            base(conn, database, throwExceptionOnError)
        {
        }
        
        /// <summary>
        /// Returns list of tablenames from current SQL Server database
        /// </summary>
        /// <param name="objectTypes">Reference to dictionary that will be filled with tablename as key and object type as value</param>
        /// <returns>List of tablenames</returns>
        public List<string> GetTableList(out Dictionary<string, string> objectTypes)
        {
            // dt is assigned in every branch below, so exactly one catalog query runs per call.
            DataTable dt;
            // The version string returned here is what IsAzureServer inspects. The numeric range
            // checks use the ServerVersion member instead.
            string serverVersion = GetServerVersion();

            // Fabric is tested first, so it takes the 2016-style query regardless of any version
            // number reported. Azure servers skip both version-range branches because of the
            // !IsAzureServer guards.
            if (IsMicrosoftFabric(Server))
            {
                dt = RunSqlQuery(GetTableListQueryLegacy2016);
            }
            else if (!IsAzureServer(serverVersion) && ServerVersion < SqlServerVersion.SQL2008)
            {
                // Non-Azure servers below 2008 read INFORMATION_SCHEMA instead. They see base
                // tables only, with no views, each labelled 'table'.
                dt = RunSqlQuery(GetTableListQueryLegacy);
            }
            else if (!IsAzureServer(serverVersion) && ServerVersion < SqlServerVersion.SQL2016) //No distinction between versioned and normal tables effective SQL2008.
            {
                dt = RunSqlQuery(GetTableListQueryLegacy2016);
            }
            else if (IsAzureSynapse(Server))
            {
                // Reached only on Azure or on 2016 and later. Synapse must be detected before the
                // default query, because the default query reads temporal_type and
                // history_table_id.
                dt = RunSqlQuery(GetTableListQuerySynapse);                
            }
            else
            {
                dt = RunSqlQuery(GetTableListQuery);
            }

                List<string> tables = new List<string>();
            objectTypes = new Dictionary<string, string>();

            // Columns are read by position, not by name, because the queries use different aliases
            // (schemaTable, T, DistributionType). Dictionary.Add throws ArgumentException if the
            // same name appears twice in one result.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string tableName = dt.Rows[i][0].ToString();
                string objectType = dt.Rows[i][1].ToString();
                tables.Add(tableName);
                objectTypes.Add(tableName, objectType);
            }

            return tables;
        }

        /// <summary>
        /// Returns list of key columns and column names in the specified table.
        /// The tablename is expected to be in the format [schema].[table]
        /// </summary>
        /// <param name="table">[schema].[table]</param>
        /// <returns>TableKeyAndColumnInfo object</returns>
        public TableKeyAndColumnInfo GetTableKeyAndColumnInfo(string table)
        {
            // The select clause covers only columns the user can SELECT, in brackets, with hidden
            // SQL and period columns removed. An empty clause means the user can read no column,
            // so null is returned instead of issuing an invalid SELECT.
            string selectClause = GetTableSelectClause(table, false, false, false);
            if (string.IsNullOrEmpty(selectClause))
                return null;
            // TOP 1 keeps the round trip small, since only the result's shape is needed. The true
            // argument is in the same position that GetDataFromTable uses for
            // includePrimaryKeyInfo, and the dt.PrimaryKey loop below depends on key information
            // being loaded.
            string sqlQuery = "SELECT TOP 1 " + selectClause + " FROM " + ParseTable(table);
            DataTable dt = RunSqlQuery(sqlQuery, true);
            List<string> primaryKeyColumns = new List<string>();
            Dictionary<string, string> columnDict;
            foreach (DataColumn dc in dt.PrimaryKey)
                primaryKeyColumns.Add(dc.ColumnName);
            columnDict = new Dictionary<string, string>();
            foreach (DataColumn dc in dt.Columns)
                columnDict.Add(dc.ColumnName, dc.DataType.Name);
            return new TableKeyAndColumnInfo(primaryKeyColumns, columnDict);
        }

        /// <summary>
        /// Checks if the table/view needs a filter to preload rows into Excel
        /// </summary>
        /// <param name="table">Table/view name</param>
        /// <param name="selectClause">SQL select clause to filter columns (don't include the select keyword)</param>
        /// <param name="whereClause">SQL where clause to filter table/view rows (don't include the where keyword)</param>
        /// <param name="whereClauseParameters">Dictionary of where clause parameters.</param>
        /// <param name="isTop1000">Indicates query is to be restricted to 1000 rows</param>
        /// <param name="showHistory">True to show all history</param> 
        /// <returns>true if the query needs a filter to preload in Excel</returns>
        public bool IsPreloadFilterRequired(string table, string selectClause, string whereClause, IDictionary<string, object> whereClauseParameters, bool isTop1000, bool showHistory)
        {
            // The count runs first because both the early return for filtered queries and the
            // final threshold test depend on it.
            int rowCount = GetTableRowCount(table, whereClause, whereClauseParameters, showHistory);
            // A caller that already filters rows needs no preload filter as long as the filtered
            // count fits within Excel's row limit. Without a where clause the method goes on to
            // the column check even for a small table.
            if (!string.IsNullOrEmpty(whereClause) && rowCount < ExcelLimitations.MaximumNumberOfRows)
                return false;
            // Fetches one row only to learn how many columns the given select clause produces.
            DataTable dt = RunSqlQuery("SELECT TOP 1 " + selectClause + " FROM " + ParseTable(table), true);
            int columnCount = dt.Columns.Count;
            //Need a blank column for Status field below the table name field, so use +1 for column count
            if ((columnCount + 1) > ExcelLimitations.MaximumNumberOfColumns)
                return true;
            // A TOP 1000 load is capped anyway, so once the column test has passed, the row
            // threshold no longer matters.
            if (isTop1000)
                return false;
            // Adds one to the count before comparing. With a threshold of 5000, a count of 4999
            // gives 5000, which is not greater, so the result is false; a count of 5000 gives
            // 5001, so the result is true.
            return ((rowCount + 1) > ApplicationConfig.PreloadFilterRowCountThreshold);
        }

        /// <summary>
        /// Gets number of rows in the specified table
        /// </summary>
        /// <param name="table">Table/view name</param>
        /// <param name="whereClause">SQL where clause to filter table/view rows (don't include the where keyword)</param>
        /// <param name="whereClauseParameters">Dictionary of where clause parameters.</param>
        /// <param name="showHistory">True to show all history</param>  
        /// <returns>Number of rows</returns>
        public int GetTableRowCount(string table, string whereClause = null, IDictionary<string, object> whereClauseParameters = null, bool showHistory = false)
        {
            //Note: RunScalarSqlQuery called as though it was invoked from the base class. Otherwise the C# compiler won't know
            //which method to call.
            string query = !showHistory ? "SELECT COUNT(1) FROM " + ParseTable(table) + " " + whereClause : "SELECT COUNT(1) FROM " + ParseTable(table) + " FOR SYSTEM_TIME ALL" + whereClause;
            // In the history form, whereClause follows FOR SYSTEM_TIME ALL with no separating
            // space, and in both forms it is spliced in verbatim. The caller's text must therefore
            // be valid SQL at that position. The parameter dictionary is handed along with the
            // query text.
            return base.RunScalarSqlQuery<int>(query, whereClauseParameters);
        }

        /// <summary>
        /// Gets distinct values in specified table/view column
        /// </summary>
        /// <param name="table">Table/view name</param>
        /// <param name="columnName">Column name</param>
        /// <param name="whereClause">SQL where clause to filter table/view rows (don't include the where keyword)</param>
        /// <param name="whereClauseParameters">Dictionary of where clause parameters.</param>
        /// <param name="displayColumnName">(Optional) Column name holding the value to be if different to the key column</param>
        /// <param name="isTop10">True to get top 10 rows</param>
        /// <returns>Columns and values</returns>
        public DataTable GetDistinctColumnValues(string table, string columnName, string whereClause = null, IDictionary<string, object> whereClauseParameters = null, string displayColumnName = null, bool isTop10 = false)
        {
           // Without TOP 10 the clause is empty, which leaves a double space in the SQL; SQL
           // Server ignores it.
           string topClause = isTop10 ? "TOP 10" : string.Empty;            
            // GROUP BY produces the distinct values. For example, columnName Region with
            // displayColumnName RegionName gives SELECT [Region],[RegionName] ... GROUP BY
            // [Region],[RegionName]. Grouping on both columns means a key with two different
            // display values returns two rows. Names are bracketed by hand here, not through
            // ParseColumn.
            string sqlQuery = displayColumnName == null ? "SELECT " + topClause +" [" + columnName + "] FROM " + ParseTable(table) + " " + whereClause + " GROUP BY [" + columnName + "]" :
                "SELECT " + topClause + " [" + columnName + "],[" + displayColumnName + "] FROM " + ParseTable(table) + " " + whereClause + " GROUP BY [" + columnName + "],[" + displayColumnName + "]";
            return RunSqlQuery(sqlQuery, false, whereClauseParameters);
        }

        /// <summary>
        /// Gets a data table for the specified table/view, including values restricted by the parameters
        /// </summary>
        /// <param name="table">Table/view name</param>
        /// <param name="includePrimaryKeyInfo">Indicates if Primarykey column information needs to be included in the returned table (used for updates)</param>
        /// <param name="selectClause">SQL select clause to filter columns (don't include the select keyword)</param>
        /// <param name="whereClause">SQL where clause to filter table/view rows (don't include the where keyword)</param>
        /// <param name="whereClauseParameters">Dictionary of where clause parameters.</param>
        /// <param name="isTop1000">Indicates query is to be restricted to 1000 rows</param>
        /// <param name="showHistory">True to show all history</param>  
        /// <param name="orderByClause">(Optional) Defaults to primary key column(s). Otherwise specify the order clause.</param>  
        /// <returns>Datatable</returns>
        public DataTable GetDataFromTable(string table, bool includePrimaryKeyInfo, string selectClause, string whereClause, IDictionary<string, object> whereClauseParameters, bool isTop1000, bool showHistory, string orderByClause = null)
        {
            // isTop1000 takes priority: when it is set, showHistory is ignored and no FOR
            // SYSTEM_TIME ALL is added. In every branch whereClause is appended directly after the
            // table name, so its text must bring its own leading space and keyword.
            string sqlString = isTop1000 ? "SELECT TOP 1000 " + selectClause + " FROM " + ParseTable(table) + whereClause : (!showHistory ? "SELECT " + selectClause + " FROM " + ParseTable(table) + whereClause : "SELECT " + selectClause + " FROM " + ParseTable(table) + " FOR SYSTEM_TIME ALL" + whereClause);
            // The order clause is appended as given after the where clause. When it is omitted,
            // nothing is appended.
            if (!string.IsNullOrEmpty(orderByClause))
                sqlString += (" " + orderByClause);
            return RunSqlQuery(sqlString, includePrimaryKeyInfo, whereClauseParameters);
        }

        /// <summary>
        /// Returns name of columns and indicates if that is a temporal table column. 
        /// Applies to SQL 2016 or latest (SQL 2016 supports temporal tables, and any version from 2016 supports the Generated Always column type check).
        /// Not applicable to older versions of SQL Server.
        /// </summary>
        /// <returns>List of columns</returns>
        public List<ColumnInfo> GetColumnInformation(string table)
        {
            // Returns null, not an empty list, on non-Azure servers below 2016, so callers must
            // tell "not supported" apart from "no columns".
            if (ServerVersion < SqlServerVersion.SQL2016 && !IsAzureServer())
                return null; //Feature not supported, so we just return null.
            // ParseTable brackets the name, EscapeLiteral doubles any quotes, and the result is
            // wrapped in single quotes to complete the trailing "= " of GetAllColumns.
            DataTable dt = RunSqlQuery(GetAllColumns + "'" + EscapeLiteral(ParseTable(table)) + "'");
            List<ColumnInfo> columnInfo = new List<ColumnInfo>();
            foreach (DataRow row in dt.Rows)
            {
                string columnName = row["ColumnName"].ToString();
                // bool.Parse ignores case, so both the query's 'true'/'false' text and the
                // "True"/"False" of the bit column parse.
                bool isTemporalTableColumn = bool.Parse(row["IsTemporalTableColumn"].ToString());
                bool isComputed = bool.Parse(row["IsComputed"].ToString());
                columnInfo.Add(new ColumnInfo(columnName, isTemporalTableColumn, isComputed));
            }
            return columnInfo;
        }

        /// <summary>
        /// Returns the load-time updateable columns for current user in the specified table
        /// </summary>
        /// <param name="table">Table name (in [schema].[table] notation)</param>
        /// <returns>Column list</returns>
        public List<string> GetWritableColumnsFor(string table)
        {
            // Passes parseColumn false, so names come back raw without brackets. History, sync and
            // export options are all off, so only hidden SQL and period columns are dropped.
            return GetAllowedColumnsFor(Permissions.Update, table, false, false, false, false);
        }


        /// <summary>
        /// Returns the readable columns for current user in the specified table
        /// </summary>
        /// <param name="table">Table name (in [schema].[table] notation)</param>
        /// <returns>Column list that are selectable</returns>
        public List<string> GetColumnNames(string table)
        {
            // Same as GetWritableColumnsFor but for SELECT permission: raw, unbracketed names with
            // hidden SQL and period columns removed.
            return GetAllowedColumnsFor(Permissions.Select, table, false, false, false, false);
        }


        /// <summary>
        /// Returns string key referring to type of table object in database
        /// </summary>
        /// <param name="table">[schema].[table]</param>
        /// <returns>Type of table object</returns>
        public string GetObjectType(string table)
        {
            // The table name is escaped before string.Format puts it inside the OBJECT_ID('...')
            // literal.
            string objectType = RunScalarSqlQuery<string>(string.Format(GetObjectTypeQuery, EscapeLiteral(ParseTable(table))));
            switch (objectType)
            {
                case "U":
                    return InternalObjectTypes.Table;
                case "V":
                    return InternalObjectTypes.View;                
                // Any other type code, such as a stored procedure's, and any result that is not
                // "U" or "V", maps to an empty string rather than an exception.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the select clause for current user in the specified table. The list of returned
        /// columns will depend on what the user has access to.
        /// </summary>
        /// <param name="table">Table name</param>
        /// <param name="showHistory">True to show all history</param>  
        /// <param name="isSync">Indicates DB sync is in progress. Show entire history including hidden columns in such cases</param>
        /// <param name="isExport">Indicates export is in progress. Include only "visible" user-configured columns and not hidden mdm or sql columns</param>
        /// <returns>Select clause</returns>
        public string GetTableSelectClause(string table, bool showHistory, bool isSync = false, bool isExport = false)
        {
            // parseColumn keeps its default of true here, so names come back in brackets. On
            // servers below 2008 the list is just "*".
            List<string> columns = GetAllowedColumnsFor(Permissions.Select, table, showHistory, isSync, isExport);
            // Joins with a comma and space, for example "[Id], [Name]". An empty list yields an
            // empty string, which GetTableKeyAndColumnInfo and GetEmptyDataTable treat as no
            // readable columns.
            return string.Join(", ", columns);
        }

        /// <summary>
        /// Returns primary keys for the given table (implementation specific)
        /// </summary>
        /// <param name="table">Table name with schema</param>
        /// <returns>List of primary key column names</returns>
        public List<string> GetHistoryTablePrimaryKeys(string table, bool isAsOf)
        {            
            // isAsOf true returns only the primary key. false returns the row-start column plus
            // the key, which is what separates row versions under FOR SYSTEM_TIME ALL.
            string query =  string.Format(isAsOf? GetPrimaryKeysQuery : GetHistoryTableSystemTimeAllPrimaryKeysQuery, EscapeLiteral(ParseTable(table)));
            DataTable result = RunSqlQuery(query, false);
            List<string> primaryKeys = new List<string>();

            for (int i = 0; i < result.Rows.Count; i++)
            {
                primaryKeys.Add(result.Rows[i][0].ToString());
            }

            return primaryKeys;
        }
        /// <summary>
        /// Returns the columns an insert must fill explicitly. The escaped table name fills {0} of
        /// the query, and column 0 of each result row is collected.
        /// </summary>
        public List<string> GetNotNullColumnNamesWithoutDefault(string table)
        {
            string query = string.Format(GetNotNullColumnNamesWithoutDefaultQuery, EscapeLiteral(ParseTable(table)));
            DataTable result = RunSqlQuery(query, false);
            List<string> columnNames = new List<string>();

            for (int i = 0; i < result.Rows.Count; i++)
            {
                columnNames.Add(result.Rows[i][0].ToString());
            }

            return columnNames;
        }

        /// <summary>
        /// Returns the  list of visible columns the user is allowed to execute in the specified table.
        /// </summary>
        /// <param name="permission">Permission (value of one of the Permission members).</param>
        /// <param name="table">Table name with schema</param>
        /// <param name="showHistory">True to show all history</param>  
        /// <param name="isSync">Indicates DB sync is in progress. Show entire history including hidden columns in such cases</param>
        /// <param name="isExport">Indicates export is in progress. Include only "visible" user-configured columns and not hidden mdm or sql columns</param>
        /// <param name="parseColumn">Specify true to hardcode surrounding square brackets around column names.</param>
        /// <returns>List of column names</returns>
        private List<string> GetAllowedColumnsFor(string permission, string table, bool showHistory = false, bool isSync = false, bool isExport = false, bool parseColumn = true)
        {
            //If server is lower than SQL 2008, column-level permissions cannot be evaluated. Just get all the columns.
            if (ServerVersion < SqlServerVersion.SQL2008)
                return new List<string>() { "*" };
            //Get columns at table level or at column level
            string sqlQuery = string.Format(GetAllowedColumnsForQuery, EscapeLiteral(ParseTable(table)), EscapeLiteral(permission.ToUpperInvariant()));
            // Both the table name and the upper-cased permission are escaped before they are
            // placed in quoted literals. HAS_PERMS_BY_NAME counts a column as allowed whether the
            // grant is on the column or on the whole table.
            DataTable dt = RunSqlQuery(sqlQuery);
            List<string> hiddenMdmColumns = GetHiddenMdmColumnsFor(table);
            List<string> hiddenSqlColumns = GetHiddenSqlColumnsFor(table);
            // Each of these lookups is a separate query, so one call makes four round trips. The
            // three lists hold raw, unbracketed names, which is why they are compared with the raw
            // column text before any brackets are added.
            List<string> hiddenTemporalColumns = GetHiddenTemporalColumnsFor(table);
            //During export, also leave out the hidden MDM columns and the ModifiedBy and ModifiedOn columns.
            IEnumerable<string> columnsToRemove = isExport? hiddenSqlColumns.Concat(hiddenTemporalColumns).Concat(hiddenMdmColumns).Concat(new List<string>() { "ModifiedBy", 
                "ModifiedOn" }) :
                hiddenSqlColumns.Concat(hiddenTemporalColumns);
            List<string> columns = new List<string>();

            //Move any hidden temporal columns to the front to make matching new rows easier.
            if (showHistory)
                columns = hiddenTemporalColumns.Select(x => ParseColumn(x) ?? "").ToList();

            // With showHistory on, the period columns are already at the front of the list. They
            // are also in columnsToRemove, so the loop does not add them a second time.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Names are compared after Trim using exact, case-sensitive matching, so the
                // export-only removal of ModifiedBy and ModifiedOn needs that exact casing.
                string column = dt.Rows[i][0].ToString().Trim();

                if (!columnsToRemove.Contains(column))
                {
                    // An empty name becomes "*". With showHistory on and more than two entries
                    // already present, ModifiedBy is inserted at index 2. For example,
                    // [ValidFrom],[ValidTo],[Id] becomes [ValidFrom],[ValidTo],[ModifiedBy],[Id].
                    // With exactly two entries it is appended, which also lands it at index 2.
                    // This check ignores case.
                    string columnToAdd = column == "" ? "*" : (parseColumn? ParseColumn(column) : column);
                    //Move ModifiedBy below hidden columns for ease in matching with new rows
                    if (showHistory && column.ToLower() == "modifiedby" && columns.Count > 2)
                        columns.Insert(2, columnToAdd);
                    else
                        columns.Add(columnToAdd);
                }
            }

            return columns;
        }
        /// <summary>
        /// Returns the table-level permission names the current user holds, as an empty list below
        /// SQL 2008.
        /// </summary>
        public List<string> LoadTablePermissions(string table)
        {
            //If server is lower than SQL 2008, column-level permissions cannot be evaluated. Return empty list.
            if (ServerVersion < SqlServerVersion.SQL2008)
                return new List<string>();
            //Get columns at table level or at column level
            string crossJoin = "CROSS JOIN (" + string.Join(" UNION ALL ", Permissions.GetTablePermissionNames().Select(x => "SELECT '" + x + "' AS Name")) + ") AS Permission";
            // {1} receives the cross join as SQL text. Only the table name passes through
            // EscapeLiteral.
            string sqlQuery = string.Format(GetTablePermissionsQuery, EscapeLiteral(ParseTable(table)), crossJoin);
            DataTable dt = RunSqlQuery(sqlQuery);
            List<string> permissions = new List<string>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                permissions.Add(dt.Rows[i][0].ToString());
            }

            return permissions;
        }

        /// <summary>
        /// Collects columns carrying the hidden MDM extended property. The check runs on any server
        /// from 2008 on, and callers remove these columns only during export.
        /// </summary>
        public List<string> GetHiddenMdmColumnsFor(string table)
        {
            List<string> hiddenMdmColumns = new List<string>();

            if (ServerVersion >= SqlServerVersion.SQL2008)
            {
                DataTable dt = RunSqlQuery(GetHiddenMDMFlagColumnsForTableQuery + "'" + EscapeLiteral(ParseTable(table)) + "'");

                for (int i = 0; i < dt.Rows.Count; i++)
                    hiddenMdmColumns.Add(dt.Rows[i][0].ToString());
            }

            return hiddenMdmColumns;
        }

        public List<string> GetHiddenSqlColumnsFor(string table)
        {
            List<string> hiddenSqlColumns = new List<string>();

            // Hidden columns exist only from SQL 2016, so older non-Azure servers get an empty
            // list and nothing is removed.
            if (ServerVersion >= SqlServerVersion.SQL2016 || IsAzureServer())
            {
                DataTable dt = RunSqlQuery(GetHiddenPropertyColumnsForTableQuery + "'" + EscapeLiteral(ParseTable(table)) + "'");
                
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string col = dt.Rows[i][0].ToString();
                    // Skips names already collected, so the list holds each column once.
                    if (!hiddenSqlColumns.Contains(col))
                        hiddenSqlColumns.Add(col);
                }
            }

            return hiddenSqlColumns;
        }

        public List<string> GetHiddenTemporalColumnsFor(string table)
        {
            List<string> temporalColumns = new List<string>();

            // Same version gate as the hidden-column lookup. Below 2016 no period columns are
            // reported, so showHistory adds nothing to the front of the select list.
            if (ServerVersion >= SqlServerVersion.SQL2016 || IsAzureServer())
            {
                DataTable dt = RunSqlQuery(GetTemporalColumnsForTableQuery + "'" + EscapeLiteral(ParseTable(table)) + "'");
                
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string col = dt.Rows[i][0].ToString();
                    if (!temporalColumns.Contains(col))
                        temporalColumns.Add(col);
                }
            }

            return temporalColumns;
        }

        /// <summary>
        /// Returns an empty datatable (with only column information) based on the specified query
        /// </summary>
        /// <param name="table">Table/view name</param>
        /// <returns>DataTable with only column information</returns>
        public DataTable GetEmptyDataTable(string table)
        {
            // Uses the bracketed SELECT-permitted columns without history, so the schema matches
            // what GetDataFromTable returns for a normal load. A table with no readable columns
            // yields null.
            string selectClause = GetTableSelectClause(table, false);
            if (string.IsNullOrEmpty(selectClause))
                return null;
            // Returns column definitions with no rows, built from the same SELECT that a data load
            // would issue.
            return GetDataTableSchemaOnly("SELECT " + selectClause + " FROM " + ParseTable(table));
        }

        /// <summary>
        /// Doubles single quotes so the value can be placed inside a T-SQL string literal.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            // Doubles every single quote, so O'Brien becomes O''Brien. A null value passes through
            // as null. It is applied after ParseTable, so quotes inside a bracketed name are
            // doubled as well.
            return value?.Replace("'", "''");
        }
    }
}
