/*
 * Plain data holders describing foreign keys. ForeignKeyInformation pairs a source column header
 * with the constraint, target table, target column and display column, plus a display mapping. The
 * other three classes split that data into a constraint part, a column part and a
 * constraint-to-column pair. Each is filled through its constructor but stays mutable.
 */
using System.Collections.Generic;

namespace SyreRo.Model
{
    public class ForeignKeyInformation
    {    
        public string SourceHeader { get; set; }
        public string TargetSchema { get; set; }
        public string TargetTable { get; set; }
        public string TargetColumn { get; set; }
        public string TargetDisplayColumn { get; set; }
        public string ConstraintName { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until something assigns it.
        /// </summary>
        public Dictionary<string, string> DisplayMapping { get; set; }
    }

    public class ForeignKeyConstraintInfo
    {
        public ForeignKeyConstraintInfo(string constraintName, string targetSchema, string targetTable)
        {
            ConstraintName = constraintName;
            TargetSchema = targetSchema;
            TargetTable = targetTable;
        }

        public string ConstraintName { get; set; }

        public string TargetSchema { get; set; }

        public string TargetTable { get; set; }
    }

    public class ForeignKeyColumnInfo
    {
        public ForeignKeyColumnInfo(string targetColumn, string targetDisplayColumn, string sourceHeader)
        {
            TargetColumn = targetColumn;
            TargetDisplayColumn = targetDisplayColumn;
            SourceHeader = sourceHeader;
        }

        public string TargetColumn { get; set; }

        public string TargetDisplayColumn { get; set; }

        public string SourceHeader { get; set; }
    }

    /// <summary>
    /// Pairs one constraint name with one target column. A constraint over several columns would
    /// need one instance per column.
    /// </summary>
    public class ForeignKeyMultiColumnInformation
    {
        public ForeignKeyMultiColumnInformation(string constraintName, string targetColumn)
        {
            ConstraintName = constraintName;
            TargetColumn = targetColumn;
        }

        public string ConstraintName { get; set; }

        public string TargetColumn { get; set; }
    }
}
