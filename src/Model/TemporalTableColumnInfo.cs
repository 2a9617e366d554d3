/*
 * Describes one temporal table column: name, primary key membership, default definition and a flag
 * for keeping it.
 */
namespace SyreRo.Model {
    internal class TemporalTableColumnInfo {
        public string ColumnName {
            get; set;
        }

        public bool IsPrimaryKey {
            get; set;
        }

        public bool PersistDefault {
            get; set;
        }

        public string DefaultDefinition {
            get; set;
        }
    }
}
