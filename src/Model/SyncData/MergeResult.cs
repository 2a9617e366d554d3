namespace SyreRo.Model.SyncData
{
    /// <summary>
    /// Row counts of one sync, export or statistics action on a table, or the error that stopped
    /// it. The counts fill the NrOfInserts, NrOfUpdates and NrOfDeletes columns of the sync sheet
    /// and the NrOfRows column of the export sheet.
    /// </summary>
    public class MergeResult
    {
        public int NrOfNew { get; set; }

        public int NrOfChangingUpdates { get; set; }

        public int NrOfDeletions { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// A result without an error message counts as successful.
        /// </summary>
        public bool IsSuccessful => string.IsNullOrEmpty(ErrorMessage);

        private bool HasChanges => NrOfNew != 0 || NrOfChangingUpdates != 0 || NrOfDeletions != 0;

        /// <summary>
        /// Text for the Status column: the error message, or "OK".
        /// </summary>
        private string Status => IsSuccessful ? "OK" : ErrorMessage;

        /// <summary>
        /// Adds the counts of another result to this one; an error of the other result is kept,
        /// after any error this one already has.
        /// </summary>
        public void CombineMergeResult(MergeResult other)
        {
            if (other == null)
                return;

            NrOfNew += other.NrOfNew;
            NrOfChangingUpdates += other.NrOfChangingUpdates;
            NrOfDeletions += other.NrOfDeletions;

            if (!other.IsSuccessful)
                ErrorMessage = IsSuccessful ? other.ErrorMessage : ErrorMessage + " " + other.ErrorMessage;
        }

        /// <summary>
        /// OLE colour for the result cells: error, success with changes, or success without changes.
        /// </summary>
        public int GetStatusColor()
        {
            if (!IsSuccessful)
                return ExcelColors.ColorErrorOle;

            return HasChanges ? ExcelColors.ColorSyncSuccessOle : ExcelColors.ColorSyncNoChangesOle;
        }

        /// <summary>
        /// One row for the sync sheet columns NrOfInserts, NrOfUpdates, NrOfDeletes and Status.
        /// </summary>
        public object[,] ToSyncObjectArray()
        {
            return new object[,] { { NrOfNew, NrOfChangingUpdates, NrOfDeletions, Status } };
        }

        /// <summary>
        /// One row for the export sheet columns NrOfRows and Status; exported rows are counted in
        /// NrOfNew.
        /// </summary>
        public object[,] ToExportObjectArray()
        {
            return new object[,] { { NrOfNew, Status } };
        }
    }
}
