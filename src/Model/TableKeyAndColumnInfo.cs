/*
 * Pairs a table's primary key column names with a map from each column name to its data type name.
 */
using System.Collections.Generic;

namespace SyreRo.Model {
    public class TableKeyAndColumnInfo {

        public TableKeyAndColumnInfo(List<string> primaryKeys, Dictionary<string, string> dataTypeNamesByColumnName) {
            PrimaryKeys = primaryKeys;
            DataTypeNamesByColumnName = dataTypeNamesByColumnName;
        }

        public List<string> PrimaryKeys {
            get; set;
        }

        public Dictionary<string, string> DataTypeNamesByColumnName {
            get; set;
        }

        /// <summary>
        /// Counts every entry in the type map, key columns included; it throws if that dictionary
        /// is null.
        /// </summary>
        public int TotalNumberOfColumns {
            get {
                return DataTypeNamesByColumnName.Count;
            }
        }
    }
}
