using SyreRo.DataAccess;

namespace SyreRo.Model.SyncData
{
    /// <summary>
    /// A column that takes part in a sync, as read from the target database. Its string form is the
    /// column's entry in the JSON column list of the sync statements (JSON_TABLE on SAP, OPENJSON
    /// WITH on SQL Server), so the JSON property of the same name is read with the column's own type.
    /// </summary>
    public class SyncColumnInfo
    {
        public SyncColumnInfo(string serverType, string columnName, int ordinalPosition, string dataType, int? characterMaximumLength, int? numericPrecision, int? numericScale, bool isIdentity, bool isNullable)
        {
            ServerType = serverType;
            ColumnName = columnName;
            OrdinalPosition = ordinalPosition;
            DataType = dataType;
            CharacterMaximumLength = characterMaximumLength;
            NumericPrecision = numericPrecision;
            NumericScale = numericScale;
            IsIdentity = isIdentity;
            IsNullable = isNullable;
        }

        private string ServerType { get; }

        public string ColumnName { get; }

        public int OrdinalPosition { get; }

        private string DataType { get; }

        private int? CharacterMaximumLength { get; }

        private int? NumericPrecision { get; }

        private int? NumericScale { get; }

        public bool IsIdentity { get; }

        public bool IsNullable { get; }

        /// <summary>
        /// A literal of the column's type that stands in for NULL when nullable key columns are
        /// compared (COALESCE on both sides), e.g. '' for text, 0 for numbers, '1900-01-01' for dates.
        /// </summary>
        public string SmartDefault
        {
            get
            {
                var dataType = DataType.ToLowerInvariant();

                if (dataType.Contains("char") || dataType.Contains("text") || dataType == "alphanum" || dataType == "xml")
                    return "''";
                if (dataType == "uniqueidentifier" || dataType == "uuid")
                    return "'00000000-0000-0000-0000-000000000000'";
                if (dataType.StartsWith("timestamp") || dataType.Contains("date"))
                    return "'1900-01-01'";
                if (dataType.StartsWith("time"))
                    return "'00:00:00'";
                if (dataType.Contains("binary") || dataType == "image" || dataType.Contains("blob"))
                {
                    return ServerType == Model.ServerType.SAP ? "X''" : "0x";
                }
                if (dataType == "boolean" || dataType == "bool")
                    return "FALSE";

                return "0";
            }
        }

        /// <summary>
        /// The data type with its length ("max" for -1) or precision and scale where the type takes
        /// them.
        /// </summary>
        private string DataTypeDefinition
        {
            get
            {
                var dataType = DataType.ToLowerInvariant();
                // SAP only reports a length or precision for types that take one.
                var isSap = ServerType == Model.ServerType.SAP;

                if (CharacterMaximumLength.HasValue && (isSap || dataType.Contains("char") || dataType.Contains("binary")))
                    return DataType + "(" + (CharacterMaximumLength.Value == -1 ? "max" : CharacterMaximumLength.Value.ToString()) + ")";
                if (NumericPrecision.HasValue && (isSap || dataType == "decimal" || dataType == "numeric"))
                    return DataType + "(" + NumericPrecision.Value + (NumericScale.HasValue ? "," + NumericScale.Value : string.Empty) + ")";

                return DataType;
            }
        }

        /// <summary>
        /// Column definition for the JSON column list, e.g. "NAME" NVARCHAR(50) PATH '$.NAME' (SAP),
        /// or [Name] nvarchar(50) '$."Name"' (SQL Server).
        /// </summary>
        public override string ToString()
        {
            var column = MdmProviderBase.ParseColumn(ServerType, ColumnName);
            var jsonName = ColumnName.Replace("'", "''");

            switch (ServerType)
            {
                case Model.ServerType.SAP:
                    return column + " " + DataTypeDefinition + " PATH '$." + jsonName + "'";
                default:
                    return column + " " + DataTypeDefinition + " '$.\"" + jsonName + "\"'";
            }
        }
    }
}
