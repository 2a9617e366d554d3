using System.Collections.Generic;
using System.Linq;

namespace SyreRo.Model.SheetSettings
{
    /// <summary>
    /// The edits made in a managed sheet since it was loaded or saved: the changed sheet columns
    /// per sheet row, and the rows added by the user.
    /// </summary>
    public class ChangeTracker
    {
        /// <summary>
        /// Edits are only recorded while this is true; it is switched off while the add-in itself
        /// writes to the sheet.
        /// </summary>
        public bool TrackChanges { get; set; }

        /// <summary>
        /// Set when the Data Form is opened, since its edits reach the sheet outside the grid.
        /// </summary>
        public bool DataFormDialogUsed { get; set; }

        /// <summary>
        /// Changed 1-based sheet column numbers by 1-based sheet row number.
        /// </summary>
        public Dictionary<int, List<int>> RowsWithChanges { get; } = new Dictionary<int, List<int>>();

        /// <summary>
        /// Sheet row numbers of the rows added since the load.
        /// </summary>
        public List<int> NewRowsAdded { get; } = new List<int>();

        /// <summary>
        /// True when a row has a changed column or a new row was added.
        /// </summary>
        public bool DataChanged()
        {
            return NewRowsAdded.Count > 0 || RowsWithChanges.Values.Any(x => x.Any());
        }

        /// <summary>
        /// The changed sheet columns of a row, empty when the row has none.
        /// </summary>
        public List<int> GetChangedColumnsFor(int rowId)
        {
            return RowsWithChanges.ContainsKey(rowId) ? RowsWithChanges[rowId] : new List<int>();
        }

        /// <summary>
        /// Forgets all edits, e.g. after a load or a successful save. TrackChanges stays as it is.
        /// </summary>
        public void Reset()
        {
            RowsWithChanges.Clear();
            NewRowsAdded.Clear();
            DataFormDialogUsed = false;
        }
    }
}
