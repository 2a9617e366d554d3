/*
 * Describes foreign keys in other tables that point at a source table. One class holds a single
 * referencing column, one holds a source/referencing column pair, and one holds a whole
 * referencing constraint and builds the labels shown for it. That label comes from schema, table,
 * an optional display name, the drill-down direction and, in some cases, the column list.
 */
using System.Collections.Generic;
using System.Linq;

namespace SyreRo.Model
{
    public class ReferencingForeignKeyInformation
    {
        public string SourceSchema { get; set; }
        public string SourceTable { get; set; }
        public string SourceColumn { get; set; }

        public string ReferencingSchema { get; set; }
        public string ReferencingTable { get; set; }
        public string ReferencingColumn { get; set; }
        public string ReferencingConstraintName { get; set; }
        public int KeyOrdinalPosition { get; set; }
        public bool IsDrillDown { get; set; }
    }

    public class ReferencingForeignKeyColumnInformation
    {
        public string SourceColumn { get; set; }
        public string ReferencingColumn { get; set; }
    }


    public class ReferencingForeignKeyConstraintInfo
    {
        public string ReferencingSchema { get; set; }
        public string ReferencingTable { get; set; }
        public string ReferencingConstraintName { get; set; }
        public string ReferencingTableDisplayName { get; set; }
        public bool IsSelfReference { get; set; }
        public bool IsMultiReferenced { get; set; }
        public bool IsDrillDown { get; set; }
        public List<ReferencingForeignKeyColumnInformation> ReferencingForeignKeyColumnInfo { get; set; }

        public string ReferencingDisplayName
        {
            get
            {
                // Falls back to "schema.table" when no display name is set. For example, schema
                // "dbo" and table "Orders" give "dbo.Orders".
                return string.IsNullOrEmpty(ReferencingTableDisplayName)
                    ? $"{ReferencingSchema}.{ReferencingTable}"
                    : ReferencingTableDisplayName;
            }
        }

        public string DisplayName
        {
            get
            {
                // A drill-down entry is prefixed with '↓', and every other entry with '↑'.
                var prefixAhead = IsDrillDown ? "↓" : "↑";

                // Columns are appended only for a self-reference or a table referenced more than
                // once, so entries for the same table differ by their columns. Drill-down lists
                // referencing columns, otherwise source columns. For example, a self-reference
                // with SourceColumn "Id" gives "↑ dbo.Orders (Id)".
                // ReferencingForeignKeyColumnInfo must be non-null on this path, or Select throws.
                if (IsSelfReference || IsMultiReferenced)
                    return prefixAhead + " " + ReferencingDisplayName + " (" + string.Join(",", ReferencingForeignKeyColumnInfo.Select(x => IsDrillDown ? x.ReferencingColumn : x.SourceColumn)) + ")";
                else
                    return prefixAhead + " " + ReferencingDisplayName;
            }
        }

        public string ReferencingTableName
        {
            get
            {
                // Always "schema.table" and ignores ReferencingTableDisplayName, unlike
                // ReferencingDisplayName.
                return $"{ReferencingSchema}.{ReferencingTable}";
            }
        }
    }
}
