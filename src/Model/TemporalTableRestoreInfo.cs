/*
 * Pairs a WHERE clause with a restore point in time.
 */
using System;

namespace SyreRo.Model {
    internal class TemporalTableRestoreInfo {
        public string WhereClause {
            get; set;
        }

        public DateTime RestoreDateTime {
            get; set;
        }
    }
}
