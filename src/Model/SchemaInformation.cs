/*
 * Gathers the column metadata of one database table or view and answers per-column questions about
 * it. The per-column lists (names, .NET type names, max lengths) come from a DataTable, and
 * everything else is read through providers that ProviderInstanceCreator builds over the shared
 * connection: flags, defaults, foreign keys, referencing keys, unique constraints, object type,
 * permissions and extended properties. LoadSchemaFromDataTable resets the state and then runs the
 * loaders in a fixed order, because later loaders read Headers, PrimaryKeys, DataTypesName,
 * ForeignKeys and ForeignKeyMetaData filled by earlier ones. The validation-list builders return
 * dropdown data and also fill the foreign key DisplayMapping dictionaries, switching those columns
 * to the text type. CrudExtendedProperty and SetFreezeColumn write extended properties back and
 * keep the in-memory caches in step.
 */
using SyreRo.Model;
using System.Collections.Generic;
using SyreRo.DataAccess;
using System.Data;
using System;
using System.Linq;

namespace SyreRo.Model
{
    public class SchemaInformation
    {
        /// <summary>
        /// Shared by every provider created here; LoadSchemaFromDataTable and ReloadForeignKeyData
        /// close it in their finally blocks, and the null-conditional call there lets them run with
        /// no connection set.
        /// </summary>
        private readonly MdmConnection _connection;
        /// <summary>
        /// Database passed to the providers by CrudExtendedProperty and SetFreezeColumn; the load
        /// methods use their own database argument instead.
        /// </summary>
        private readonly string _database;

        /// <summary>
        /// Column names in DataTable column order. Every int-based member treats a column number as
        /// an index into this list, so DataTypesName, DataTypesFullName and _maxLength must stay
        /// the same length and in the same order.
        /// </summary>
        public readonly List<string> Headers;
        /// <summary>
        /// Type names taken from DataColumn.DataType (Name and FullName), parallel to Headers. The
        /// validation-list builders overwrite entries with the text type for foreign key columns
        /// that have a name column.
        /// </summary>
        public readonly List<string> DataTypesName, DataTypesFullName;
        /// <summary>
        /// Filled from the primaryKeys argument when one is given, otherwise from
        /// DataTable.PrimaryKey.
        /// </summary>
        public readonly List<string> PrimaryKeys;

        /// <summary>
        /// DataColumn.MaxLength for each column, parallel to Headers; CreateCommentForHeader treats
        /// values above zero as a length limit and int.MaxValue as "(max)".
        /// </summary>
        private readonly List<int> _maxLength;
        /// <summary>
        /// Each list holds column names that carry the flag. _columnUniqueConstraints holds
        /// single-column unique flags from DataColumn.Unique, excluding primary-key columns.
        /// </summary>
        private readonly List<string> _autoIncrement, _nullable, _columnUniqueConstraints, _readOnly, _computedColumns;
        /// <summary>
        /// Raw provider result whose rows carry FK_/PK_ schema, table and column values,
        /// Constraint_Name and KeyOrdinalPosition; it is read by both foreign key loaders.
        /// </summary>
        public DataTable ForeignKeys;
        /// <summary>
        /// Keyed by column name. Display is the text shown to the user and Raw is the unformatted
        /// default; GetDefaultValue chooses between them with returnRaw.
        /// </summary>
        public Dictionary<string, string> DefaultValuesDisplay, DefaultValuesRaw;
        /// <summary>
        /// Maps a provider key for each unique constraint to its column names. After
        /// LoadUniqueConstraintsFromTable only constraints on visible, supported columns that do
        /// not cover every primary-key column remain.
        /// </summary>
        public Dictionary<string, List<string>> ColumnUniqueConstraints;
        public string SchemaName, TableName, ObjectType;
        public bool IsCrudable;
        public string InfoUrl;
        /// <summary>
        /// Permission names for the table from LoadTablePermissions, read by HasTablePermission.
        /// </summary>
        public List<string> _tablePermissions;
        public List<string> PersistedDefaultColumns;
        /// <summary>
        /// One entry per source column, keyed by the column name. A column that belongs to more
        /// than one constraint keeps only the constraint seen first, as
        /// LoadForeignKeyInformationFromTable explains.
        /// </summary>
        public Dictionary<string, ForeignKeyInformation> ForeignKeyMetaData;
        /// <summary>
        /// Built by LoadReferencingForeignKeyInformationFromTable; each value describes one whole
        /// constraint in one direction, keyed by that value's DisplayName.
        /// </summary>
        public Dictionary<string, ReferencingForeignKeyConstraintInfo> ReferencingForeignKeyConstraintInfoByDisplayName;

        /// <summary>
        /// Lookup rows for foreign keys spanning more than one column, fetched once at load time
        /// and keyed by constraint name; single-column keys never appear here.
        /// </summary>
        public Dictionary<string, DataTable> MultiColumnForeignKeyDataByConstraintName;
        /// <summary>
        /// For each multi-column constraint, its columns as target column, display column and
        /// source header, in the order they were grouped.
        /// </summary>
        public Dictionary<string, List<ForeignKeyColumnInfo>> MultiColumnForeignKeyColumnInfoByConstraintName;
        /// <summary>
        /// Maps each source header of a multi-column constraint to its constraint name and target
        /// column, so a cell's column leads back to the cached lookup table.
        /// </summary>
        public Dictionary<string, ForeignKeyMultiColumnInformation> MultiColumnForeignKeyMetaDataByHeader;

        // external extended properties
        public string FreezePaneColumn { get; set; }
        /// <summary>
        /// Extended-property caches below are keyed by column name and replaced wholesale by
        /// LoadExtendedProperties.
        /// </summary>
        private Dictionary<string, string> _simpleValidationLists;
        private List<string> _mandatoryColumns;
        public Dictionary<string, string> ColumnDescriptions;
        private Dictionary<string, string> _columnExamples;
        private Dictionary<string, string> _columnSCDTypes;
        public Dictionary<string, string> FormatStrings;

        /// <summary>
        /// These have private setters because LoadExtendedProperties replaces the dictionaries;
        /// CrudExtendedProperty edits them in place.
        /// </summary>
        public Dictionary<string, string> ColumnDisplayNames { get; private set; }
        public Dictionary<string, string> ColumnFilters { get; private set; }
        public Dictionary<string, string> ColumnSorting { get; private set; }
        public Dictionary<string, string> HeaderColors { get; private set; }
        public List<string> IsHiddenColumns { get; private set; }

        /// <summary>
        /// Creates every collection empty, so the lookup members return false or null rather than
        /// throwing before the first load.
        /// </summary>
        public SchemaInformation(MdmConnection connection, string database)
        {
            _connection = connection;
            _database = database;

            Headers = new List<string>();
            DataTypesName = new List<string>();
            DataTypesFullName = new List<string>();
            _maxLength = new List<int>();

            PrimaryKeys = new List<string>();
            _autoIncrement = new List<string>();
            _nullable = new List<string>();
            _columnUniqueConstraints = new List<string>();
            _readOnly = new List<string>();
            _computedColumns = new List<string>();

            _mandatoryColumns = new List<string>();
            DefaultValuesDisplay = new Dictionary<string, string>();
            DefaultValuesRaw = new Dictionary<string, string>();
            ColumnUniqueConstraints = new Dictionary<string, List<string>>();

            PersistedDefaultColumns = new List<string>();
            ForeignKeyMetaData = new Dictionary<string, ForeignKeyInformation>();

            FormatStrings = new Dictionary<string, string>();
            _simpleValidationLists = new Dictionary<string, string>();
            ColumnDescriptions = new Dictionary<string, string>();
            _columnExamples = new Dictionary<string, string>();
            _columnSCDTypes = new Dictionary<string, string>();
            ColumnDisplayNames = new Dictionary<string, string>();
            ColumnFilters = new Dictionary<string, string>();
            ColumnSorting = new Dictionary<string, string>();
            HeaderColors = new Dictionary<string, string>();
            IsHiddenColumns = new List<string>();

            SchemaName = string.Empty;
            TableName = string.Empty;
            ObjectType = string.Empty;
            IsCrudable = false;
            InfoUrl = string.Empty;
            _tablePermissions = new List<string>();

            MultiColumnForeignKeyDataByConstraintName = new Dictionary<string, DataTable>();
            MultiColumnForeignKeyColumnInfoByConstraintName = new Dictionary<string, List<ForeignKeyColumnInfo>>();
            MultiColumnForeignKeyMetaDataByHeader = new Dictionary<string, ForeignKeyMultiColumnInformation>();

            ReferencingForeignKeyConstraintInfoByDisplayName = new Dictionary<string, ReferencingForeignKeyConstraintInfo>();

        }

        /// <summary>
        /// Clears the per-table state at the start of LoadSchemaFromDataTable, so a second load
        /// starts from empty lists; otherwise Headers would keep growing and column indexes would
        /// drift.
        /// </summary>
        public void Reset()
        {
            Headers.Clear();
            DataTypesName.Clear();
            DataTypesFullName.Clear();
            _maxLength.Clear();
            PrimaryKeys.Clear();
            _autoIncrement.Clear();
            _nullable.Clear();
            _columnUniqueConstraints.Clear();
            _readOnly.Clear();
            _computedColumns.Clear();
            DefaultValuesDisplay.Clear();
            DefaultValuesRaw.Clear();
            ColumnUniqueConstraints.Clear();
            FreezePaneColumn = null;
            PersistedDefaultColumns.Clear();
            ForeignKeyMetaData.Clear();
            FormatStrings.Clear();
            ColumnDescriptions.Clear();
            _columnExamples.Clear();
            _columnSCDTypes.Clear();
            ColumnDisplayNames.Clear();
            ColumnFilters.Clear();
            ColumnSorting.Clear();
            HeaderColors.Clear();
            IsHiddenColumns.Clear();
            SchemaName = string.Empty;
            TableName = string.Empty;
            ObjectType = string.Empty;
            IsCrudable = false;
            InfoUrl = string.Empty;
            _tablePermissions.Clear();
            MultiColumnForeignKeyDataByConstraintName.Clear();
            MultiColumnForeignKeyColumnInfoByConstraintName.Clear();
            MultiColumnForeignKeyMetaDataByHeader.Clear();
            ReferencingForeignKeyConstraintInfoByDisplayName.Clear();
        }

        /// <summary>
        /// Clears only the collections derived from the direct foreign keys, so
        /// ReloadForeignKeyData can rebuild them without touching column, constraint or
        /// extended-property data.
        /// </summary>
        public void ResetForeignKeyInfo()
        {
            ForeignKeyMetaData.Clear();
            MultiColumnForeignKeyDataByConstraintName.Clear();
            MultiColumnForeignKeyColumnInfoByConstraintName.Clear();
            MultiColumnForeignKeyMetaDataByHeader.Clear();
        }

        /// <summary>
        /// Entry point for a full load. The order matters: columns and primary keys come first
        /// because the foreign key and unique-constraint filters look up Headers and DataTypesName,
        /// referencing keys need the ForeignKeys table, and the multi-column cache groups
        /// ForeignKeyMetaData.
        /// </summary>
        public void LoadSchemaFromDataTable(string database, string table, DataTable dt, List<string> primaryKeys = null)
        {
            // Because Reset runs before the try block, an exception in any loader leaves the state
            // only partly filled; the finally block closes the connection and the exception still
            // reaches the caller.
            Reset();

            try
            {
                LoadColumnInformation(database, table, dt, primaryKeys);
                LoadDefaultValuesFromTable(database, table);
                LoadForeignKeyInformationFromTable(database, table);
                LoadReferencingForeignKeyInformationFromTable(database, table);
                LoadUniqueConstraintsFromTable(database, table);
                LoadObjectType(database, table);
                LoadExtendedProperties(database, table);
                SetSchemaNameTableName(table);
                LoadPermissions(database, table);
                // Runs last among the loaders because it groups the finished ForeignKeyMetaData
                // and queries lookup data for each multi-column constraint.
                LoadMultiColumnForeignKeyData(database);
            }
            finally
            {
                _connection?.CloseDbConnection();
            }
        }

        /// <summary>
        /// Rebuilds foreign key metadata and the multi-column lookup cache, for example after
        /// referenced data has changed. DisplayMapping dictionaries are created anew, so earlier
        /// display mappings are dropped, but data types already switched to text stay switched.
        /// </summary>
        public void ReloadForeignKeyData(string database, string table)
        {
            ResetForeignKeyInfo();
            try
            {
                LoadForeignKeyInformationFromTable(database, table);
                LoadMultiColumnForeignKeyData(database);
            }
            finally
            {
                _connection?.CloseDbConnection();
            }
        }

        /// <summary>
        /// Fills both default-value dictionaries from one provider call; Dictionary.Add throws if
        /// the provider returns the same column name twice.
        /// </summary>
        private void LoadDefaultValuesFromTable(string database, string table)
        {
            IDefaultValueProvider defaultValueProvider = ProviderInstanceCreator.CreateDefaultValueProvider(_connection, database);
            List<DefaultValueColumnInfo> defaultValues = defaultValueProvider.GetDefaultValues(table);
            foreach (DefaultValueColumnInfo defaultValue in defaultValues)
            {
                DefaultValuesDisplay.Add(defaultValue.ColumnName, defaultValue.DefaultValueDisplay);
                DefaultValuesRaw.Add(defaultValue.ColumnName, defaultValue.DefaultValueRaw);
            }
        }

        /// <summary>
        /// Reads the table's outgoing foreign keys into ForeignKeys and builds one
        /// ForeignKeyInformation per visible source column. DisplayMapping is created only when the
        /// referenced column has a configured name column, so DisplayMapping is null exactly when
        /// TargetDisplayColumn is null.
        /// </summary>
        private void LoadForeignKeyInformationFromTable(string database, string table)
        {
            IForeignKeyProvider foreignKeyProvider = ProviderInstanceCreator.CreateForeignKeyProvider(_connection, database);
            ForeignKeys = foreignKeyProvider.GetForeignKeys(table);
            if (ForeignKeys != null && ForeignKeys.Rows.Count != 0)
            {
                List<string> excludedFKConstraints = new List<string>();
                IExtendedPropertyProvider extendedPropertiesProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(_connection, database);

                foreach (DataRow tableRow in ForeignKeys.Rows)
                {
                    // One row per column of a constraint, so a two-column constraint contributes
                    // two rows with the same Constraint_Name.
                    string fkColumn = tableRow["FK_Column"].ToString();
                    string foreignSchema = tableRow["PK_Schema"].ToString();
                    string foreignTable = tableRow["PK_Table"].ToString();
                    string foreignColumn = tableRow["PK_Column"].ToString();
                    string constraintName = tableRow["Constraint_Name"].ToString();

                    // don't include foreign keys for hidden fields in the model, already happens for drilldown FKs = referencing FKs, and this is a drillup FK
                    if (!Headers.Contains(fkColumn))
                        continue;

                    // Looks up the referenced table's name column for this target column; null
                    // means the lookup shows bare key values.
                    string nameColumn = extendedPropertiesProvider.GetForeignKeyNameColumnsFor(foreignSchema, foreignTable, foreignColumn);
                    Dictionary<string, string> displayToValueMapping = nameColumn == null
                        ? null
                        : new Dictionary<string, string>();
                    ForeignKeyInformation fkInfo = new ForeignKeyInformation
                    {
                        SourceHeader = fkColumn,
                        TargetSchema = foreignSchema,
                        TargetTable = foreignTable,
                        TargetColumn = foreignColumn,
                        TargetDisplayColumn = nameColumn,
                        DisplayMapping = displayToValueMapping,
                        ConstraintName = constraintName
                    };

                    // A column already mapped by an earlier constraint keeps that mapping, and the
                    // later constraint is marked for exclusion. Example: constraint A on (X) and
                    // constraint B on (X, Y), rows in that order: X maps to A, B is excluded, Y is
                    // added under B, and the removal step below deletes Y again, leaving only X→A.
                    if (!ForeignKeyMetaData.ContainsKey(fkColumn))
                        ForeignKeyMetaData.Add(fkColumn, fkInfo);
                    else if (!excludedFKConstraints.Contains(constraintName))
                        excludedFKConstraints.Add(constraintName);
                }

                // Removes every column entry belonging to an excluded constraint, so no constraint
                // is kept with only some of its columns.
                if (excludedFKConstraints.Count > 0)
                {
                    List<string> colsToRemove = ForeignKeyMetaData.Values
                        .Where(x => excludedFKConstraints.Any(y => x.ConstraintName == y))
                        .Select(x => x.SourceHeader)
                        .ToList();
                    foreach (string col in colsToRemove)
                        ForeignKeyMetaData.Remove(col);
                }
            }
        }

        /// <summary>
        /// Collects both directions of navigation. Drill-down entries come from other tables' keys
        /// that point at this table; drill-up entries come from this table's own ForeignKeys rows
        /// with the roles swapped, so the referenced table is stored as the referencing side. The
        /// rows are then grouped into one entry per constraint and direction.
        /// </summary>
        private void LoadReferencingForeignKeyInformationFromTable(string database, string table)
        {
            IForeignKeyProvider foreignKeyProvider = ProviderInstanceCreator.CreateForeignKeyProvider(_connection, database);
            DataTable referencingKeys = foreignKeyProvider.GetReferencingForeignKeys(table);
            // Leaves the dictionary emptied by Reset when there are neither incoming nor outgoing
            // keys.
            if ((referencingKeys == null || referencingKeys.Rows.Count == 0) && (ForeignKeys == null || ForeignKeys.Rows.Count == 0)) 
                return;

            // Holds one item per key column of every constraint, for both directions.
            List<ReferencingForeignKeyInformation> referencingForeignKeyInfo = new List<ReferencingForeignKeyInformation>();
            IExtendedPropertyProvider extendedPropertiesProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(_connection, database);
            if (referencingKeys != null)
            {
                foreach (DataRow tableRow in referencingKeys.Rows)
                {
                    string sourceSchema = tableRow["PK_Schema"].ToString();
                    string sourceTable = tableRow["PK_Table"].ToString();
                    string sourceColumn = tableRow["PK_Column"].ToString();
                    string referencingSchema = tableRow["FK_Schema"].ToString();
                    string referencingTable = tableRow["FK_Table"].ToString();
                    string referencingColumn = tableRow["FK_Column"].ToString();
                    string constraintName = tableRow["Constraint_Name"].ToString();
                    int ordinalPosition = Convert.ToInt32(tableRow["KeyOrdinalPosition"]);

                    referencingForeignKeyInfo.Add(new ReferencingForeignKeyInformation
                    {
                        SourceSchema = sourceSchema,
                        SourceTable = sourceTable,
                        SourceColumn = sourceColumn,
                        ReferencingSchema = referencingSchema,
                        ReferencingTable = referencingTable,
                        ReferencingColumn = referencingColumn,
                        ReferencingConstraintName = constraintName,
                        KeyOrdinalPosition = ordinalPosition,
                        IsDrillDown = true
                    });
                }
            }
            /* get foreign keys from fk of other tables */
            if (ForeignKeys != null)
            {
                // Drill-up entries record this table's column as the source and the referenced
                // table as the referencing side, which is the reverse of the drill-down rows
                // above.
                List<ReferencingForeignKeyInformation> drillUpKeys = new List<ReferencingForeignKeyInformation>();

                foreach (DataRow tableRow in ForeignKeys.Rows)
                {
                    string sourceSchema = tableRow["FK_Schema"].ToString();
                    string sourceTable = tableRow["FK_Table"].ToString();
                    string sourceColumn = tableRow["FK_Column"].ToString();
                    string referencingSchema = tableRow["PK_Schema"].ToString();
                    string referencingTable = tableRow["PK_Table"].ToString();
                    string referencingColumn = tableRow["PK_Column"].ToString();
                    string constraintName = tableRow["Constraint_Name"].ToString();
                    int ordinalPosition = Convert.ToInt32(tableRow["KeyOrdinalPosition"]);

                    drillUpKeys.Add(new ReferencingForeignKeyInformation
                    {
                        SourceSchema = sourceSchema,
                        SourceTable = sourceTable,
                        SourceColumn = sourceColumn,
                        ReferencingSchema = referencingSchema,
                        ReferencingTable = referencingTable,
                        ReferencingColumn = referencingColumn,
                        ReferencingConstraintName = constraintName,
                        KeyOrdinalPosition = ordinalPosition,
                        IsDrillDown = false
                    });
                }

                /*
                    * If there is a drillup foreign key where one of the columns is not visible we need to exclude the whole
                    * constraint from the list of drillups. Because if one of the columns is not longer part of the foreign key
                    * we cannot only show all referencing entries that use the constraint.
                */
                var drillUpFkConstraintWithHiddenColumns = drillUpKeys.Where(x => !Headers.Contains(x.SourceColumn)).Select(x => x.ReferencingConstraintName);
                // drillUpFkConstraintWithHiddenColumns is a deferred query, so it is re-evaluated
                // against Headers for each entry tested here; the result is every drill-up row
                // whose constraint has all its columns visible.
                var drillUpFkConstraints = drillUpKeys.Where(x => !drillUpFkConstraintWithHiddenColumns.Contains(x.ReferencingConstraintName));

                referencingForeignKeyInfo.AddRange(drillUpFkConstraints);

            }

            // Groups the rows per constraint and direction. IsMultiReferenced compares how many
            // rows in all groups name the same referencing table with this group's own row count.
            // Example: constraints C1 (one column) and C2 (two columns) to one table give three
            // rows; for C1, 3 > 1, so it is marked. Self-references are dropped, and ToDictionary
            // throws if two groups share a DisplayName.
            ReferencingForeignKeyConstraintInfoByDisplayName = referencingForeignKeyInfo
                .GroupBy(x => new { x.ReferencingSchema, x.ReferencingTable, x.ReferencingConstraintName, x.SourceSchema, x.SourceTable, x.IsDrillDown })
                .Select(x => new ReferencingForeignKeyConstraintInfo
                {
                    ReferencingSchema = x.Key.ReferencingSchema,
                    ReferencingTable = x.Key.ReferencingTable,
                    ReferencingConstraintName = x.Key.ReferencingConstraintName,
                    ReferencingTableDisplayName = extendedPropertiesProvider.GetTableDisplayName(x.Key.ReferencingSchema, x.Key.ReferencingTable),
                    IsSelfReference = x.Key.SourceSchema == x.Key.ReferencingSchema && x.Key.SourceTable == x.Key.ReferencingTable,
                    IsMultiReferenced = referencingForeignKeyInfo.Count(y => x.Key.ReferencingSchema == y.ReferencingSchema && x.Key.ReferencingTable == y.ReferencingTable) > x.Count(),
                    IsDrillDown = x.Key.IsDrillDown,
                    ReferencingForeignKeyColumnInfo = x.Select(y => new ReferencingForeignKeyColumnInformation
                    {
                        SourceColumn = y.SourceColumn,
                        ReferencingColumn = y.ReferencingColumn
                    }).ToList()
                })
                .Where(x => !x.IsSelfReference)
                .ToDictionary(x => x.DisplayName, x => x);
        }

        /// <summary>
        /// Replaces ColumnUniqueConstraints with the provider result, drops constraints that cannot
        /// be enforced on the visible columns, and clears single-column unique flags for columns
        /// that sit in a remaining multi-column constraint.
        /// </summary>
        private void LoadUniqueConstraintsFromTable(string database, string table)
        {
            // get unique constraint information
            IIndexProvider indexProvider = ProviderInstanceCreator.CreateIndexProvider(_connection, database);
            ColumnUniqueConstraints = indexProvider.GetUniqueConstraints(table);

            // Keys are collected first and removed after the loop, because changing a Dictionary
            // while enumerating it throws.
            List<string> uniqueIndicesToRemove = new List<string>();
            foreach (var kv in ColumnUniqueConstraints)
            {
                List<string> columnsInIndex = kv.Value;
                bool hasUnsupportedType = false;
                bool missingHeaderColumn = false;

                foreach (string columnInIndexName in columnsInIndex)
                {
                    // "ColumnUniqueConstraints" can be longer than headers, e.g. due to index is empty except nullable value
                    if (Headers.IndexOf(columnInIndexName) == -1)
                    {
                        missingHeaderColumn = true;
                        break;
                    }

                    // The index lookup is safe here because the check above has already confirmed
                    // the column is in Headers.
                    string columnInIndexType = DataTypesName[Headers.IndexOf(columnInIndexName)];
                    if (TypeInformation.IsUnsupportedType(columnInIndexType))
                    {
                        hasUnsupportedType = true;
                        break;
                    }
                }

                // ignore all PKs.  Also skip unique constraints that have any columns that are not "headers", only reason this count would be off is if the columns were excluded from "headers" due to being unsupported types.
                List<string> missingPrimaryKeys = PrimaryKeys.Where(x => !kv.Value.Contains(x)).ToList();

                // A constraint is dropped if any column is missing or unsupported, or if it
                // contains every primary-key column. Example: PK (Id), unique (Id, Code) is
                // dropped, but unique (Code) stays. With no primary key the missing list is always
                // empty, so every constraint is dropped.
                if (hasUnsupportedType || missingHeaderColumn || missingPrimaryKeys.Count == 0)
                {
                    uniqueIndicesToRemove.Add(kv.Key);
                }
            }

            // must Remove items after looping to avoid collection changed exception.
            foreach (var key in uniqueIndicesToRemove)
            {
                ColumnUniqueConstraints.Remove(key);
            }

            // After filtering, a column in a remaining multi-column constraint loses its
            // single-column flag, so HasColumnUniqueConstraint(int) reports only columns unique on
            // their own.
            foreach (var item in ColumnUniqueConstraints)
            {
                if (item.Value.Count > 1)
                {
                    foreach (var v in item.Value)
                    {
                        if (_columnUniqueConstraints.Contains(v))
                            _columnUniqueConstraints.Remove(v);
                    }
                }
            }
        }

        private void LoadExtendedProperties(string database, string table)
        {
            IExtendedPropertyProvider extendedPropertiesProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(_connection, database);
            List<ExtendedProperty> extendedProperties = extendedPropertiesProvider.GetExtendedPropertiesFor(table);

            // Each of these calls replaces the dictionary or list wholesale with the values the
            // helper extracts from the one property list.
            PersistedDefaultColumns = ExtendedPropertyExtensions.GetExtendedPropertyColumnNames(extendedProperties, InternalExtendedProperties.PersistDefault.Name, InternalExtendedProperties.PersistDefault.Value);
            FreezePaneColumn = ExtendedPropertyExtensions.GetExtendedPropertyColumnName(extendedProperties, InternalExtendedProperties.FreezePanes.Name, InternalExtendedProperties.FreezePanes.Value);
            FormatStrings = ExtendedPropertyExtensions.GetExtendedPropertyValueByColumnName(extendedProperties, InternalExtendedProperties.FormatString.Name);
            // Mandatory columns and the simple validation lists are kept only here, so they change
            // only when this method runs again.
            _mandatoryColumns = ExtendedPropertyExtensions.GetExtendedPropertyColumnNames(extendedProperties, InternalExtendedProperties.MandatoryField.Name, InternalExtendedProperties.MandatoryField.Value);
            _simpleValidationLists = ExtendedPropertyExtensions.GetExtendedPropertyValueByColumnName(extendedProperties, InternalExtendedProperties.SimpleValidationList.Name);
            ColumnDescriptions = ExtendedPropertyExtensions.GetExtendedPropertyValueByColumnName(extendedProperties, InternalExtendedProperties.Description.Name);
            _columnExamples = ExtendedPropertyExtensions.GetExtendedPropertyValueByColumnName(extendedProperties, InternalExtendedProperties.Example.Name);
            _columnSCDTypes = ExtendedPropertyExtensions.GetExtendedPropertyValueByColumnName(extendedProperties, InternalExtendedProperties.SCDType.Name);
            ColumnDisplayNames = ExtendedPropertyExtensions.GetExtendedPropertyValueByColumnName(extendedProperties, InternalExtendedProperties.DisplayName.Name);
            ColumnFilters = ExtendedPropertyExtensions.GetExtendedPropertyValueByColumnName(extendedProperties, InternalExtendedProperties.Filter.Name);
            ColumnSorting = ExtendedPropertyExtensions.GetExtendedPropertyValueByColumnName(extendedProperties, InternalExtendedProperties.Sorting.Name);
            HeaderColors = ExtendedPropertyExtensions.GetExtendedPropertyValueByColumnName(extendedProperties, InternalExtendedProperties.HeaderColor.Name);
            IsHiddenColumns = ExtendedPropertyExtensions.GetExtendedPropertyColumnNames(extendedProperties, InternalExtendedProperties.IsHiddenFlag.Name, InternalExtendedProperties.IsHiddenFlag.Value);
            // The table is editable unless it carries the read-only property with its expected
            // value.
            IsCrudable = !ExtendedPropertyExtensions.HasExtendedProperty(extendedProperties, false, InternalExtendedProperties.IsReadOnly.Name, InternalExtendedProperties.IsReadOnly.Value);
            // A missing info URL property becomes an empty string, so callers never see null.
            InfoUrl = ExtendedPropertyExtensions.GetExtendedPropertyValue(extendedProperties, false, InternalExtendedProperties.InfoUrl.Name) ?? string.Empty;
        }

        /// <summary>
        /// Fills the parallel per-column lists from the DataTable, then marks read-only and
        /// computed columns using provider column information.
        /// </summary>
        private void LoadColumnInformation(string database, string table, DataTable dt, List<string> primaryKeys = null)
        {
            // if primary keys are not specified, get them from the datatable
            if (primaryKeys == null)
            {
                // An explicit primaryKeys list takes precedence; DataTable.PrimaryKey is used only
                // when none is given.
                foreach (DataColumn pk in dt.PrimaryKey)
                    PrimaryKeys.Add(pk.ColumnName);
            }
            else
                PrimaryKeys.AddRange(primaryKeys);

            // Primary keys must already be set here, because AddColumnInformationFromDataColumn
            // leaves primary-key columns out of _columnUniqueConstraints.
            foreach (DataColumn dc in dt.Columns)
                AddColumnInformationFromDataColumn(dc);
            ITableDataProvider tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(_connection, database, false);
            List<ColumnInfo> columnInfos = tableDataProvider.GetColumnInformation(table);

            List<string> writableColumns = tableDataProvider.GetWritableColumnsFor(table);
            // With no column information, no column is marked read-only or computed. Otherwise a
            // column is read-only if it belongs to a temporal table or is missing from the
            // provider's writable list.
            if (columnInfos != null)
                foreach (var columnInfo in columnInfos)
                {
                    // Temporal Tables
                    if (columnInfo.IsTemporalTableColumn
                        || !writableColumns.Contains(columnInfo.ColumnName))
                        _readOnly.Add(columnInfo.ColumnName);
                    if (columnInfo.IsComputedColumn)
                        _computedColumns.Add(columnInfo.ColumnName);
                }
        }

        private void SetSchemaNameTableName(string table)
        {
            // SchemaName and TableName keep the empty values set by Reset when the table name
            // cannot be split.
            if (MdmProviderBase.SplitTable(table, out string schemaName, out string tableName))
            {
                SchemaName = schemaName;
                TableName = tableName;
            }
        }

        private void LoadObjectType(string database, string table)
        {
            ITableDataProvider tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(_connection, database, false);
            ObjectType = tableDataProvider.GetObjectType(table);
        }

        private void LoadPermissions(string database, string table)
        {
            ITableDataProvider tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(_connection, database, false);
            _tablePermissions = tableDataProvider.LoadTablePermissions(table);
        }

        private void LoadMultiColumnForeignKeyData(string database)
        {
            // Groups the foreign key columns by constraint and target table, so each group lists
            // all columns of one constraint with its target and display columns. Only groups with
            // more than one column are cached below.
            var foreignKeyConstraintsWithMetadata = ForeignKeyMetaData.Values
                .GroupBy(x => new { x.ConstraintName, x.TargetSchema, x.TargetTable })
                .ToDictionary(
                    x => new ForeignKeyConstraintInfo(x.Key.ConstraintName, x.Key.TargetSchema, x.Key.TargetTable),
                    x => x.Select(y => new ForeignKeyColumnInfo(y.TargetColumn, y.TargetDisplayColumn, y.SourceHeader)).ToList());
            foreach (var fkConstraint in foreignKeyConstraintsWithMetadata.Keys)
            {
                // don't cache single column fk, general fk data retrieval works better there.
                if (foreignKeyConstraintsWithMetadata[fkConstraint].Count > 1)
                {
                    // One distinct-row query per multi-column constraint; this call also fills
                    // DisplayMapping and switches name-column headers to text.
                    DataTable dataValidationList = GetDataValidationList(database, fkConstraint, foreignKeyConstraintsWithMetadata[fkConstraint]);
                    if (!MultiColumnForeignKeyDataByConstraintName.ContainsKey(fkConstraint.ConstraintName))
                        MultiColumnForeignKeyDataByConstraintName.Add(fkConstraint.ConstraintName, dataValidationList);

                    if (!MultiColumnForeignKeyColumnInfoByConstraintName.ContainsKey(fkConstraint.ConstraintName))
                        MultiColumnForeignKeyColumnInfoByConstraintName.Add(fkConstraint.ConstraintName, new List<ForeignKeyColumnInfo>());

                    // Store lists of columns in foreign keys in a format that can be used for ordering.
                    for (int i = 0; i < foreignKeyConstraintsWithMetadata[fkConstraint].Count; i++)
                    {
                        ForeignKeyColumnInfo currentForeignKeyColumnInfo = foreignKeyConstraintsWithMetadata[fkConstraint][i];
                        string sourceHeader = currentForeignKeyColumnInfo.SourceHeader;
                        string targetColumn = currentForeignKeyColumnInfo.TargetColumn;
                        string targetDisplayColumn = currentForeignKeyColumnInfo.TargetDisplayColumn;

                        // A header already mapped keeps its first constraint, but its column info
                        // is still appended to this constraint's list below.
                        if (!MultiColumnForeignKeyMetaDataByHeader.ContainsKey(sourceHeader))
                            MultiColumnForeignKeyMetaDataByHeader.Add(sourceHeader, new ForeignKeyMultiColumnInformation(fkConstraint.ConstraintName, targetColumn));

                        // The list mirrors the group's column order, so callers can line up source
                        // headers with the lookup table's target columns.
                        MultiColumnForeignKeyColumnInfoByConstraintName[fkConstraint.ConstraintName].Add(new ForeignKeyColumnInfo(targetColumn, targetDisplayColumn, sourceHeader));
                    }
                }
            }
        }

        #region PropertyCheckers

        /// <summary>
        /// The int overloads index Headers directly and throw for an out-of-range column; the
        /// string overloads return false for an unknown header.
        /// </summary>
        public bool IsNullable(int column)
        {
            return _nullable.Contains(Headers[column]);
        }

        public bool IsNullable(string columnHeader)
        {
            return Headers.Contains(columnHeader) && IsNullable(Headers.IndexOf(columnHeader));
        }

        public bool IsReadOnly(int column)
        {
            return _readOnly.Contains(Headers[column]);
        }

        public bool IsReadOnly(string columnHeader)
        {
            return Headers.Contains(columnHeader) && IsReadOnly(Headers.IndexOf(columnHeader));
        }

        public bool IsComputed(int column)
        {
            return _computedColumns.Contains(Headers[column]);
        }

        public bool IsComputed(string columnHeader)
        {
            return Headers.Contains(columnHeader) && IsComputed(Headers.IndexOf(columnHeader));
        }

        /// <summary>
        /// Reads the ForeignKeyMetaData indexer, which throws KeyNotFoundException for a column
        /// with no foreign key, so check IsForeignKeyColumn first.
        /// </summary>
        public bool IsForeignKeyWithNameColumn(string column)
        {
            ForeignKeyInformation fkInfo = ForeignKeyMetaData[column];
            return fkInfo.TargetDisplayColumn != null;
        }

        /// <summary>
        /// Reverse lookup: finds the display text whose stored key equals value. It works only
        /// after a validation-list builder has filled DisplayMapping; an empty mapping gives null.
        /// </summary>
        public string GetForeignKeyDisplayKey(string column, string value)
        {
            if (!IsForeignKeyWithNameColumn(column))
                return null;

            KeyValuePair<string, string> foundPair = ForeignKeyMetaData[column].DisplayMapping.SingleOrDefault(x => x.Value == value);
            // SingleOrDefault returns the default pair (null key and value) when nothing matches,
            // and comparing against it turns that case into null.
            return !foundPair.Equals(default(KeyValuePair<string, string>)) ? foundPair.Key : null;
        }

        public bool IsPrimaryKeyColumn(int column)
        {
            return PrimaryKeys.Contains(Headers[column]);
        }

        public bool IsPrimaryKeyColumn(string columnHeader)
        {
            int index = Headers.IndexOf(columnHeader);
            return PrimaryKeys.Contains(Headers[index]);
        }

        public bool HasPrimaryKey() => PrimaryKeys.Count > 0;

        public bool IsForeignKeyColumn(string columnHeader)
        {
            return ForeignKeyMetaData.ContainsKey(columnHeader);
        }

        public bool HasColumnUniqueConstraint() => ColumnUniqueConstraints.Count > 0;

        public bool HasColumnUniqueConstraintForColumn(int column) => ColumnUniqueConstraints.SelectMany(x => x.Value).Contains(Headers[column]);

        public bool IsAutoIncrement(int column) => _autoIncrement.Contains(Headers[column]);

        public bool IsAutoIncrement(string column) => _autoIncrement.Contains(column);

        public bool IsHiddenColumn(int column) => IsHiddenColumns.Contains(Headers[column]);

        /// <summary>
        /// Counts auto-increment columns that come before the given column in Headers. Example:
        /// Headers [Id (auto), Name, Code] gives 1 for Name and 0 for Id. A name not in Headers has
        /// index -1, so the result is 0.
        /// </summary>
        public int PrecedingAutoIncrementColumnCount(string column)
        {
            if (_autoIncrement.Count == 0)
                return 0;

            var autoIncrementColumnsPrecedingGivenColumn = _autoIncrement.Where(x => Headers.IndexOf(x) < Headers.IndexOf(column));
            return autoIncrementColumnsPrecedingGivenColumn.Count();
        }

        /// <summary>
        /// Compares the .NET type name stored for the column, which reflects any switch to text
        /// made for name-column foreign keys.
        /// </summary>
        public bool IsBoolean(string columnHeader)
        {
            int index = Headers.IndexOf(columnHeader);
            return DataTypesName[index] == TypeInformation.DataTypeBoolean;
        }

        public bool IsDataTypeString(string columnHeader)
        {
            int index = Headers.IndexOf(columnHeader);
            return DataTypesName[index] == TypeInformation.TextType;
        }

        public bool IsIntegerType(string columnHeader)
        {
            int index = Headers.IndexOf(columnHeader);
            return TypeInformation.IntegerTypes.Contains(DataTypesName[index]);
        }

        public bool HasColumnUniqueConstraint(int column) => _columnUniqueConstraints.Contains(Headers[column]);

        public bool HasColumnUniqueConstraint(string columnHeader) => Headers.Contains(columnHeader) && HasColumnUniqueConstraint(Headers.IndexOf(columnHeader));

        public bool IsPersistedDefault(int column) => HasDefaultValue(column) && PersistedDefaultColumns.Contains(Headers[column]);

        public bool IsPersistedDefault(string column) => HasDefaultValue(column) && PersistedDefaultColumns.Contains(column);

        public bool HasDefaultValue(int column) => DefaultValuesDisplay.ContainsKey(Headers[column]);

        public bool HasDefaultValue(string columnHeader) => DefaultValuesDisplay.ContainsKey(columnHeader);

        public string GetDefaultValue(int column, bool returnRaw = false) => HasDefaultValue(column) ? (returnRaw ? DefaultValuesRaw[Headers[column]] : DefaultValuesDisplay[Headers[column]]) : null;

        public string GetDefaultValue(string columnHeader, bool returnRaw = false) => HasDefaultValue(columnHeader) ? (returnRaw ? DefaultValuesRaw[columnHeader] : DefaultValuesDisplay[columnHeader]) : null;

        public string GetFormatString(string columnHeader) => FormatStrings.ContainsKey(columnHeader) ? FormatStrings[columnHeader] : null;

        public string GetFormatString(int column)
        {
            string columnHeader = Headers[column];
            return FormatStrings.ContainsKey(columnHeader) ? FormatStrings[columnHeader] : null;
        }

        public int GetMaxLength(int column) => _maxLength[column];

        public bool IsMandatory(int column) => _mandatoryColumns.Contains(Headers[column]);

        public bool IsMandatory(string column) => _mandatoryColumns.Contains(column);

        public bool HasSimpleValidationList(int column) => _simpleValidationLists.ContainsKey(Headers[column]);

        public bool HasSimpleValidationList(string columnHeader) => _simpleValidationLists.ContainsKey(columnHeader);

        public string GetSimpleValidationListString(string columnHeader) => _simpleValidationLists.ContainsKey(columnHeader) ? _simpleValidationLists[columnHeader] : null;

        public string GetSimpleValidationListString(int column)
        {
            string columnHeader = Headers[column];
            return _simpleValidationLists.ContainsKey(columnHeader) ? _simpleValidationLists[columnHeader] : null;
        }

        public bool HasColumnDescription(int column) => ColumnDescriptions.ContainsKey(Headers[column]);

        public bool HasColumnDescription(string columnHeader) => ColumnDescriptions.ContainsKey(columnHeader);

        public string GetColumnDescriptionString(string columnHeader) => ColumnDescriptions.ContainsKey(columnHeader) ? ColumnDescriptions[columnHeader] : null;

        public string GetColumnDescriptionString(int column)
        {
            string columnHeader = Headers[column];
            return ColumnDescriptions.ContainsKey(columnHeader) ? ColumnDescriptions[columnHeader] : null;
        }

        public bool HasColumnExample(int column) => _columnExamples.ContainsKey(Headers[column]);

        public bool HasColumnExample(string columnHeader) => _columnExamples.ContainsKey(columnHeader);

        public string GetColumnExampleString(string columnHeader) => _columnExamples.ContainsKey(columnHeader) ? _columnExamples[columnHeader] : null;

        public string GetColumnExampleString(int column)
        {
            string columnHeader = Headers[column];
            return _columnExamples.ContainsKey(columnHeader) ? _columnExamples[columnHeader] : null;
        }

        public bool HasColumnSCDType(int column) => _columnSCDTypes.ContainsKey(Headers[column]);

        public bool HasColumnSCDType(string columnHeader) => _columnSCDTypes.ContainsKey(columnHeader);

        public string GetColumnSCDTypeString(string columnHeader) => _columnSCDTypes.ContainsKey(columnHeader) ? _columnSCDTypes[columnHeader] : null;

        public string GetColumnSCDTypeString(int column)
        {
            string columnHeader = Headers[column];
            return _columnSCDTypes.ContainsKey(columnHeader) ? _columnSCDTypes[columnHeader] : null;
        }

        public bool HasColumnDisplayName(int column) => ColumnDisplayNames.ContainsKey(Headers[column]);

        public bool HasColumnDisplayName(string columnHeader) => ColumnDisplayNames.ContainsKey(columnHeader);

        public string GetColumnDisplayNameString(string columnHeader) => ColumnDisplayNames.ContainsKey(columnHeader) ? ColumnDisplayNames[columnHeader] : null;

        public string GetColumnDisplayNameString(int column)
        {
            string columnHeader = Headers[column];
            return ColumnDisplayNames.ContainsKey(columnHeader) ? ColumnDisplayNames[columnHeader] : null;
        }

        public bool HasColumnFilter(int column) => ColumnFilters.ContainsKey(Headers[column]);

        public bool HasColumnFilter(string columnHeader) => ColumnFilters.ContainsKey(columnHeader);

        public string GetColumnFilterString(string columnHeader) => ColumnFilters.ContainsKey(columnHeader) ? ColumnFilters[columnHeader] : null;

        public string GetColumnFilterString(int column)
        {
            string columnHeader = Headers[column];
            return ColumnFilters.ContainsKey(columnHeader) ? ColumnFilters[columnHeader] : null;
        }

        public bool HasColumnSorting(int column) => ColumnSorting.ContainsKey(Headers[column]);

        public bool HasColumnSorting(string columnHeader) => ColumnSorting.ContainsKey(columnHeader);

        public string GetColumnSortingString(string columnHeader) => ColumnSorting.ContainsKey(columnHeader) ? ColumnSorting[columnHeader] : null;

        public string GetColumnSortingString(int column)
        {
            string columnHeader = Headers[column];
            return ColumnSorting.ContainsKey(columnHeader) ? ColumnSorting[columnHeader] : null;
        }

        public bool HasHeaderColor(int column) => HeaderColors.ContainsKey(Headers[column]);

        public bool HasHeaderColor(string columnHeader) => HeaderColors.ContainsKey(columnHeader);

        public string GetHeaderColorString(string columnHeader) => HeaderColors.ContainsKey(columnHeader) ? HeaderColors[columnHeader] : null;

        public string GetHeaderColorString(int column)
        {
            string columnHeader = Headers[column];
            return HeaderColors.ContainsKey(columnHeader) ? HeaderColors[columnHeader] : null;
        }

        public bool HasColumnSorting() => ColumnSorting.Count > 0;

        /// <summary>
        /// Turns each stored sorting value into an InternalSortInfo and orders the result by its
        /// SortIndex, so the sort levels follow the configured positions rather than dictionary
        /// order.
        /// </summary>
        public List<InternalSortInfo> GetColumnSorting()
        {
            return ColumnSorting.Select(x => new InternalSortInfo(x.Key, x.Value))
                                .OrderBy(x => x.SortIndex)
                                .ToList();
        }

        /// <summary>
        /// Builds a sort that uses every primary-key column ascending, with the first key moved to
        /// the end. Example: PrimaryKeys [A, B, C] gives B at index 1, C at 2 and A at 3.
        /// </summary>
        public List<InternalSortInfo> GetHistoryColumnSorting()
        {
            if (PrimaryKeys.Count == 0)
                return new List<InternalSortInfo>();

            List<InternalSortInfo> historySortInfo = PrimaryKeys.Skip(1)
                .Select(x => new InternalSortInfo(x, Microsoft.Office.Interop.Excel.XlSortOrder.xlAscending, PrimaryKeys.IndexOf(x)))
                .ToList();

            historySortInfo.Add(new InternalSortInfo(PrimaryKeys.First(), Microsoft.Office.Interop.Excel.XlSortOrder.xlAscending, PrimaryKeys.Count));

            return historySortInfo;
        }

        /// <summary>
        /// The extended-property permission is granted by any one of Alter, Control or CreateAny;
        /// any other permission is granted by its own name or by CreateAny.
        /// </summary>
        public bool HasTablePermission(string permissionName)
        {
            // special case
            if (permissionName == Permissions.Internal.CanCrudExtendedProperties)
                return _tablePermissions.Intersect(new List<string> { Permissions.Alter, Permissions.Control, Permissions.CreateAny }).Any();

            return _tablePermissions.Contains(permissionName) || _tablePermissions.Contains(Permissions.CreateAny);
        }

        /// <summary>
        /// A format string from the extended properties wins; otherwise the pattern is chosen from
        /// the stored type name, and unknown types get "General".
        /// </summary>
        public string GetColumnNumberFormatting(int column)
        {
            string colPattern = GetFormatString(column);
            if (colPattern == null)
            {
                // Not formatted => set general format
                switch (DataTypesName[column])
                {
                    // These case labels compare against DataColumn type names such as "TimeSpan"
                    // and "String", not SQL type names.
                    case "TimeSpan":
                        colPattern = ExcelNumberFormats.TimeSpan.ToLowerInvariant();
                        break;
                    case "DateTime":
                    case "DateTime2":
                    case "DateTimeOffset":
                        colPattern = ExcelNumberFormats.DateTime.ToLowerInvariant();
                        break;
                    case "String":
                        colPattern = ExcelNumberFormats.Text;
                        break;
                    default:
                        colPattern = "General";
                        break;
                }
            }

            return colPattern;
        }

        #endregion

        #region DataLoaders

        /// <summary>
        /// Builds header note text: the optional description, the type name, and a parenthesised
        /// list of flags. Example: an Int32 primary key that is not nullable, with description
        /// "Id", gives "Id / Int32 (PK, not nullable)".
        /// </summary>
        public string CreateCommentForHeader(int column, string description)
        {
            bool pk = IsPrimaryKeyColumn(column);
            bool ai = IsAutoIncrement(column);
            bool nn = !IsNullable(column);
            // A column counts as unique if it has its own unique flag or appears in any remaining
            // unique constraint.
            bool uq = HasColumnUniqueConstraint(column) || HasColumnUniqueConstraintForColumn(column);
            // DataColumn.MaxLength is -1 for columns without a length limit, so only real limits
            // appear in the note.
            bool len = _maxLength[column] > 0;
            bool pd = HasDefaultValue(column);
            bool ro = IsReadOnly(column);
            bool man = IsMandatory(column);
            // Read-only and mandatory are left out of showFlagInfo, so a column with only those two
            // sets flagInfo but shows no parentheses.
            bool showFlagInfo = pk | nn | ai | uq | len | pd;

            // Every part ends with ", ", so the last two characters are trimmed when the
            // parentheses are built.
            string flagInfo = (pk ? "PK, " : "") +
                              (ai ? "AI, " : "") +
                              (nn ? "not nullable, " : "") +
                              (man ? "mandatory, " : "") +
                              (uq ? "unique, " : "") +
                              (ro ? "read only, " : "") +
                              (len ? "max length: " + (_maxLength[column] == int.MaxValue ? "(max)" : _maxLength[column].ToString()) + ", " : "") +
                              (pd ? "default value: " + GetDefaultValue(column) + ", " : "");

            return (!string.IsNullOrEmpty(description) ? description + " / " : string.Empty) + DataTypesName[column] +
                   (showFlagInfo ? " (" + flagInfo.Substring(0, flagInfo.Length - 2) + ")" : "");
        }

        /// <summary>
        /// Queries the lookup values for one foreign key column and returns them as a single-column
        /// array for a dropdown. When a display column is given, each item becomes combined key and
        /// name text, recorded in the header's DisplayMapping, and the header switches to the text
        /// type.
        /// </summary>
        public object[,] GetDataValidationList(string database, string table, string header, string schema, string column, string displayColumn = null)
        {
            bool nullable = IsNullable(header);

            // This must be the header's own DisplayMapping, which is non-null only when a name
            // column exists; entries added below are read back by GetForeignKeyDisplayKey.
            Dictionary<string, string> reversedDict = ForeignKeyMetaData[header].DisplayMapping;
            IForeignKeyProvider foreignKeyProvider = ProviderInstanceCreator.CreateForeignKeyProvider(_connection, database);
            object[,] result = foreignKeyProvider.GetListForDataValidation(schema, table, column, displayColumn);
            foreignKeyProvider.Dispose();

            if (result == null)
                return null;

            // one dim array [,] for data validation, two dim array [x,2] does not work apparently :) great!
            object[,] fkList = new object[result.GetLength(0) + (nullable ? 1 : 0), 1];
            // Example: three result rows on a nullable column give a 4×1 array, with "NULL" at row
            // 0 and the values at rows 1 to 3.
            if (nullable)
                fkList[0, 0] = "NULL";

            // "NULL" maps to itself so that choosing it in the dropdown reverses to the literal
            // text.
            if (displayColumn != null && nullable)
                reversedDict.Add("NULL", "NULL");

            // populate fkList with result elements
            for (int i = 0; i < result.GetLength(0); i++)
            {
                // Without a display column only column 0 of the result is used; with one, column 0
                // is the key and column 1 is the name.
                if (displayColumn == null)
                {
                    fkList[i + (nullable ? 1 : 0), 0] = result[i, 0];
                }
                else
                {
                    // foreign key element with name column
                    string combinedResult = (InternalExtendedProperties.DisplayNameForeignKey.Prefix + result[i, 0]?.ToString() + InternalExtendedProperties.DisplayNameForeignKey.Postfix + " " + result[i, 1]?.ToString()).Trim();
                    // The text is prefix, key, postfix, a space and the name, then trimmed;
                    // DisplayMapping maps this same text back to the key.
                    fkList[i + (nullable ? 1 : 0), 0] = combinedResult;

                    // save this relation for later reverse mapping
                    reversedDict.Add(combinedResult, result[i, 0].ToString());
                }
            }

            // Once values are shown as combined text, the column must accept text, so its stored
            // type is switched to the text type.
            if (displayColumn != null)
            {
                // overwrite datatype in internal model so it can be pasted
                int headerIndex = Headers.IndexOf(header);
                DataTypesName[headerIndex] = TypeInformation.TextType;
                DataTypesFullName[headerIndex] = TypeInformation.TextFullType;
            }

            return fkList;
        }

        /// <summary>
        /// Fetches distinct rows of every target and name column of one multi-column constraint in
        /// a single query. For each column that has a name column, it records combined-text-to-key
        /// pairs in DisplayMapping and switches the header to text, then returns the raw rows.
        /// </summary>
        public DataTable GetDataValidationList(string database, ForeignKeyConstraintInfo fkConstraintInfo, List<ForeignKeyColumnInfo> fkColumnInfo)
        {
            IEnumerable<string> referenceColumns = fkColumnInfo.Select(x => x.TargetColumn);
            // Only columns that have a name column add display columns to the query.
            IEnumerable<string> nameColumns = fkColumnInfo.Where(x => x.TargetDisplayColumn != null).Select(x => x.TargetDisplayColumn);
            IForeignKeyProvider foreignKeyProvider = ProviderInstanceCreator.CreateForeignKeyProvider(_connection, database);
            DataTable result = foreignKeyProvider.GetListForDataValidation(fkConstraintInfo.TargetSchema, fkConstraintInfo.TargetTable, referenceColumns, nameColumns, returnDistinctResults: true);
            foreignKeyProvider.Dispose();

            if (result == null)
                return null;

            foreach (ForeignKeyColumnInfo info in fkColumnInfo.Where(x => x.TargetDisplayColumn != null))
            {
                // Only headers with a display column reach this loop, so their DisplayMapping is
                // non-null.
                string fkSourceHeader = info.SourceHeader;
                string fkTargetColumn = info.TargetColumn;
                string fkTargetDisplayColumn = info.TargetDisplayColumn;

                // foreign key validation list
                Dictionary<string, string> reversedDict = ForeignKeyMetaData[fkSourceHeader].DisplayMapping;

                // Add "NULL" to data if nullable as it gets removed in query when a static table is used instead of data in the referenced table.
                if (IsNullable(fkSourceHeader))
                    reversedDict.Add("NULL", "NULL");

                // populate fkList with result elements
                foreach (DataRow row in result.Rows)
                {
                    // Distinct rows can repeat a key for one column while differing in others, so
                    // the check below skips combined texts already recorded.
                    string reference = row[fkTargetColumn].ToString();

                    // foreign key element with name column
                    string combinedResult = InternalExtendedProperties.DisplayNameForeignKey.Prefix + reference + InternalExtendedProperties.DisplayNameForeignKey.Postfix + " " + row[fkTargetDisplayColumn]?.ToString();

                    // save this relation for later reverse mapping
                    if (!reversedDict.ContainsKey(combinedResult))
                        reversedDict.Add(combinedResult, reference);
                }

                // overwrite datatype in internal model so it can be pasted
                int headerIndex = Headers.IndexOf(fkSourceHeader);
                // Switched for the same reason as in the array overload, so the combined text can
                // be entered.
                DataTypesName[headerIndex] = TypeInformation.TextType;
                DataTypesFullName[headerIndex] = TypeInformation.TextFullType;
            }

            return result;
        }

        public bool HasForeignKeys =>  ForeignKeyMetaData.Count > 0;

        public bool HasReferencingForeignKeys => ReferencingForeignKeyConstraintInfoByDisplayName.Count > 0;

        /// <summary>
        /// Splits the stored list into a one-column dropdown array. "NULL" is offered first only
        /// for nullable columns that are not mandatory. Example: three values on such a column give
        /// four rows. The stored string is read without a null check, so call this only when
        /// HasSimpleValidationList is true.
        /// </summary>
        public object[,] GetSimpleValidationListData(string header)
        {
            bool nullable = IsNullable(header);
            bool mandatory = IsMandatory(header);
            string dropDownList = GetSimpleValidationListString(header);

            // Drops one trailing separator, so the split does not yield an empty last value.
            if (dropDownList.EndsWith(InternalExtendedProperties.SimpleValidationList.ListSeparator))
                dropDownList = dropDownList.Substring(0, dropDownList.Length - 1);

            //CurrencyCode;EUR  (Value in Extended Property)
            string[] allowedValues = dropDownList.Split(InternalExtendedProperties.SimpleValidationList.ListSeparator.ToCharArray());

            /* CurrencyCode</br>
               EUR */
            object[,] data = new object[allowedValues.Length + (!nullable || mandatory ? 0 : 1), 1];
            // The same nullable-and-not-mandatory test decides both the extra row and the index
            // offset below, which keeps the two in step.
            if (nullable && !mandatory)
                data[0, 0] = "NULL"; // unquoted 'NULL' if can be null

            for (int i = 0; i < allowedValues.Length; i++)
                data[i + (!nullable || mandatory ? 0 : 1), 0] = allowedValues[i];

            return data;
        }

        /// <summary>
        /// The string "NULL" heads the list for nullable columns, ahead of false and true.
        /// </summary>
        public object[,] GetBooleanListData(string header)
        {
            return IsNullable(header)
                ? new object[,] { { "NULL" }, { false }, { true } }
                : new object[,] { { false }, { true } };
        }

        #endregion

        #region ExtendedProperties

        /// <summary>
        /// Writes the property to the database first, then mirrors the change into the matching
        /// cache. An empty value on an existing property deletes it; anything else sets it.
        /// Property names not listed below change only the database.
        /// </summary>
        public void CrudExtendedProperty(string columnHeader, string extendedPropertyName, string value, bool exists)
        {
            // Uses the database passed to the constructor and the SchemaName, TableName and
            // ObjectType set during load, so a table must be loaded first.
            IExtendedPropertyProvider extendedPropertiesProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(_connection, _database);
            extendedPropertiesProvider.CrudExtendedProperty(SchemaName, TableName, ObjectType, columnHeader, extendedPropertyName, value, exists);

            // An empty value for a property that does not exist leaves nothing to mirror, so the
            // caches stay unchanged.
            if (!exists && value == string.Empty)
                return;

            if (exists && value == string.Empty)
            {
                if (extendedPropertyName == InternalExtendedProperties.Description.Name)
                    ColumnDescriptions.Remove(columnHeader);
                else if (extendedPropertyName == InternalExtendedProperties.Example.Name)
                    _columnExamples.Remove(columnHeader);
                else if (extendedPropertyName == InternalExtendedProperties.DisplayName.Name)
                    ColumnDisplayNames.Remove(columnHeader);
                else if (extendedPropertyName == InternalExtendedProperties.Filter.Name)
                    ColumnFilters.Remove(columnHeader);
                else if (extendedPropertyName == InternalExtendedProperties.Sorting.Name)
                    ColumnSorting.Remove(columnHeader);
                else if (extendedPropertyName == InternalExtendedProperties.HeaderColor.Name)
                    HeaderColors.Remove(columnHeader);
                else if (extendedPropertyName == InternalExtendedProperties.IsHiddenFlag.Name)
                    IsHiddenColumns.Remove(columnHeader);
            }
            else
            {
                // Dictionary caches are set through the indexer, which adds or overwrites; the
                // hidden flag is appended to a list instead.
                if (extendedPropertyName == InternalExtendedProperties.Description.Name)
                    ColumnDescriptions[columnHeader] = value;
                else if (extendedPropertyName == InternalExtendedProperties.Example.Name)
                    _columnExamples[columnHeader] = value;
                else if (extendedPropertyName == InternalExtendedProperties.DisplayName.Name)
                    ColumnDisplayNames[columnHeader] = value;
                else if (extendedPropertyName == InternalExtendedProperties.Filter.Name)
                    ColumnFilters[columnHeader] = value;
                else if (extendedPropertyName == InternalExtendedProperties.Sorting.Name)
                    ColumnSorting[columnHeader] = value;
                else if (extendedPropertyName == InternalExtendedProperties.HeaderColor.Name)
                    HeaderColors[columnHeader] = value;
                else if (extendedPropertyName == InternalExtendedProperties.IsHiddenFlag.Name)
                    IsHiddenColumns.Add(columnHeader);
            }
        }

        /// <summary>
        /// Moves the freeze-pane property to freezeColumnName. The old one is deleted first, and
        /// the new one is written only when it differs. Example: with "B" stored, passing "C"
        /// deletes B's and writes C's, while passing "B" deletes it and writes nothing, which turns
        /// the freeze off.
        /// </summary>
        public void SetFreezeColumn(string freezeColumnName)
        {
            IExtendedPropertyProvider extendedPropertiesProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(_connection, _database);

            // delete old extended property if no longer needed
            if (!string.IsNullOrEmpty(FreezePaneColumn))
            {
                extendedPropertiesProvider.CrudExtendedProperty(SchemaName, TableName, ObjectType, FreezePaneColumn, InternalExtendedProperties.FreezePanes.Name, string.Empty, true);
            }

            // set new / update extended property
            if (string.IsNullOrEmpty(FreezePaneColumn) || FreezePaneColumn != freezeColumnName)
            {
                extendedPropertiesProvider.CrudExtendedProperty(SchemaName, TableName, ObjectType, freezeColumnName, InternalExtendedProperties.FreezePanes.Name, InternalExtendedProperties.FreezePanes.Value, false);
            }

            extendedPropertiesProvider.Dispose();
        }

        #endregion

        #region Additional Helper Methods

        /// <summary>
        /// Returns the live key collection, so later changes to the lists show through to the
        /// caller.
        /// </summary>
        public IEnumerable<string> GetSimpleValidationListHeaders()
        {
            return _simpleValidationLists.Keys.AsEnumerable();
        }

        /// <summary>
        /// Deferred query: each enumeration re-reads DataTypesName, so columns switched to text
        /// afterwards stop being reported.
        /// </summary>
        public IEnumerable<string> GetBooleanDataTypeHeaders()
        {
            return Headers.Where(header => IsBoolean(header));
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Appends one column's name, types and max length in the same call, which keeps the
        /// parallel lists aligned by index.
        /// </summary>
        private void AddColumnInformationFromDataColumn(DataColumn dc)
        {
            Headers.Add(dc.ColumnName);
            DataTypesName.Add(dc.DataType.Name);
            DataTypesFullName.Add(dc.DataType.FullName);
            _maxLength.Add(dc.MaxLength);

            if (dc.AllowDBNull)
                _nullable.Add(dc.ColumnName);
            if (dc.AutoIncrement)
                _autoIncrement.Add(dc.ColumnName);
            // The primary-key check relies on PrimaryKeys being filled before the columns are
            // added.
            if (dc.Unique && !PrimaryKeys.Contains(dc.ColumnName))
                _columnUniqueConstraints.Add(dc.ColumnName);
        }

        #endregion
    }
}
