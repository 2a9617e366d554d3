/*
 * Writes the edits tracked on a managed Excel sheet back to its database table. SaveData checks
 * key and unique constraints, then ParseAndFillQueryBuffer deletes removed rows, after a
 * permission check and confirmation, and fills the shared _queryBuffer with update and insert
 * statements. While it does this it prunes the change tracker. The buffered statements then run in
 * one provider call. If they fail, SaveData restores the tracker from a snapshot, colors rows with
 * errors and shows a message chosen by the execution state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using SyreRo.DataAccess;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using Excel = Microsoft.Office.Interop.Excel;

namespace SyreRo.Controller.DataController
{
    internal class SaveDataController
    {
        #region Properties
        private static Excel.Application XlApplication => Globals.ThisAddIn.Application;
        private ManagedSheetEntry CurrentManagedSheet { get; }
        private Excel.Worksheet Sheet => CurrentManagedSheet.Sheet;
        private SchemaInformation SchemaInfo => CurrentManagedSheet.SchemaInfo;
        /// <summary>
        /// Added to the header count so that each row read also covers the internal columns, whose
        /// first cell holds the row key.
        /// </summary>
        private readonly int _columnOffset = ApplicationState.ColumnOffsetForInternalColumns;
        /// <summary>
        /// Recreated at the start of each SaveData, filled by ProcessUpdates and ProcessInserts,
        /// and cleared after the queries run.
        /// </summary>
        private List<string> _queryBuffer;
        #endregion
        #region Constructors
        public SaveDataController(ManagedSheetEntry se)
        {
            CurrentManagedSheet = se ?? ManagedSheetManager.GetSettings();
        }
        #endregion
        #region Helper Methods
        public bool SaveData()
        {
            bool retVal = false;
            _queryBuffer = new List<string>();
            DataValidationController dataValidationController = new DataValidationController(CurrentManagedSheet);
            ManagedSheetEntry sheetEntry = null;
            var queryExecuteState = InternalQueryExecutionState.Undefined;
            try
            {
                // The returned entry is kept so that the finally block and the recoloring step
                // switch state back with the same entry; if this call throws, the entry stays
                // null.
                sheetEntry = XlApplication.SetApplicationState(false, CurrentManagedSheet);
                // If either check fails, nothing is buffered and retVal stays false while the
                // state stays Undefined, so the error path colors rows and shows the general save
                // error.
                if (dataValidationController.CheckPrimaryKey() && dataValidationController.CheckUniqueConstraints())
                {
                    // The tracker is pruned while the queries are buffered, so its edits are kept
                    // here to be restored when the queries then fail.
                    var rowsWithChanges = CurrentManagedSheet.ChangeTracker.RowsWithChanges.ToList();
                    var newRowsAdded = CurrentManagedSheet.ChangeTracker.NewRowsAdded.ToList();
                    // The queries run even when this returns false, so rows that did pass are
                    // still saved on partial success.
                    retVal = ParseAndFillQueryBuffer(Sheet, dataValidationController);
                    using (ITableDataProvider provider = ProviderInstanceCreator.CreateTableDataProvider(CurrentManagedSheet.Connection, CurrentManagedSheet.DatabaseName))
                        queryExecuteState = provider.RunQueries(_queryBuffer);

                    if (queryExecuteState != InternalQueryExecutionState.Success)
                        retVal = false;

                    // Queries that ran and failed saved nothing, so every edit stays for the next save.
                    if (queryExecuteState != InternalQueryExecutionState.Success && queryExecuteState != InternalQueryExecutionState.NoQueriesToExecute)
                    {
                        // Writes the snapshot back by key, undoing the pruning done in
                        // CheckAllRowsProcessed.
                        rowsWithChanges.ForEach(x => CurrentManagedSheet.ChangeTracker.RowsWithChanges[x.Key] = x.Value);
                        CurrentManagedSheet.ChangeTracker.NewRowsAdded.Clear();
                        CurrentManagedSheet.ChangeTracker.NewRowsAdded.AddRange(newRowsAdded);
                    }

                    _queryBuffer.Clear();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Concat("An error occurred:", Environment.NewLine, ex.Message, Environment.NewLine, Environment.NewLine, ex.StackTrace), @"Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                retVal = false;
            }
            finally
            {
                XlApplication.SetApplicationState(true, sheetEntry);
            }


            // Application state is switched off a second time because the finally above already
            // switched it back on; the sheet is unlocked only while error rows are colored.
            if (retVal == false)
            {
                try
                {
                    XlApplication.SetApplicationState(false, sheetEntry);
                    Sheet.Unlock();
                    dataValidationController.ColorRowsWithErrors(Sheet);
                    Sheet.Lock();
                }
                finally
                {
                    XlApplication.SetApplicationState(true, sheetEntry);
                    // Any state besides the three listed shows the general error, including
                    // Success when some rows failed validation. For example, one row is saved and
                    // one fails a column constraint. CheckConstraintFailed and BlockPredicate show
                    // no dialog here.
                    if (queryExecuteState != InternalQueryExecutionState.CheckConstraintFailed
                        && queryExecuteState != InternalQueryExecutionState.NoQueriesToExecute && queryExecuteState != InternalQueryExecutionState.BlockPredicate)
                    {
                        MessageBox.Show(DialogMessages.SaveDialogError, @"Error",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else if (queryExecuteState == InternalQueryExecutionState.NoQueriesToExecute)
                        MessageBox.Show(DialogMessages.PreSaveDialogError, @"Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }
            }

            return retVal;
        }

        private bool ParseAndFillQueryBuffer(Excel.Worksheet sheet, DataValidationController dvc)
        {
            var qb = ControllerInstanceCreator.CreateDataQueryController(CurrentManagedSheet);
            List<int> savedRows = new List<int>();

            #region Remove artificial keys



            // Called before RowsToDelete is read, so the delete count and keys below come after
            // this parse.
            CurrentManagedSheet.ParseInternalKeys();

            if (CurrentManagedSheet.RowsToDelete.Count > 0)
            {
                // A missing schema is treated the same as lacking delete permission; nothing is
                // deleted or buffered.
                if (CurrentManagedSheet.SchemaInfo == null || !CurrentManagedSheet.SchemaInfo.HasTablePermission(Permissions.Delete))
                {
                    MessageBox.Show(DialogMessages.NotAllowedToRemoveRows, @"Attempt remove row", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }

                string dialogStr = $"Are you sure you want to delete {CurrentManagedSheet.RowsToDelete.Count} manually removed row(s)?" + Environment.NewLine +
                                    $"This operation cannot be undone.";

                var result = MessageBox.Show(dialogStr, @"Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                // Answering No returns before any delete, update or insert work, leaving the
                // tracker untouched.
                if (result == DialogResult.No) return false;

            }

            DeleteDataController ddc = new DeleteDataController(CurrentManagedSheet);
            // Deletes are handed to DeleteDataController rather than added to _queryBuffer, and
            // this call is made even when no rows are marked.
            ddc.DeleteData(CurrentManagedSheet.RowsToDelete);

            #endregion



            var savedUpdateRows = ProcessUpdates(sheet, qb, dvc);
            savedRows.AddRange(savedUpdateRows);

            var savedInsertsRows = ProcessInserts(sheet, qb, dvc);
            savedRows.AddRange(savedInsertsRows);

            return CheckAllRowsProcessed(savedRows);
        }

        private IEnumerable<int> ProcessUpdates(Excel.Worksheet sheet, DataQueryController qb, DataValidationController dvc)
        {
            List<int> savedRows = new List<int>();

            foreach (var row in CurrentManagedSheet.ChangeTracker.RowsWithChanges.Keys)
            {
                // New rows are left to ProcessInserts, and rows with an empty change set are
                // neither saved nor counted by CheckAllRowsProcessed.
                if (CurrentManagedSheet.ChangeTracker.NewRowsAdded.Contains(row)) continue;
                if (!CurrentManagedSheet.ChangeTracker.RowsWithChanges[row].Any()) continue;

                                
                Excel.Range tmpRange = sheet.GetRange(row, 1, 1, SchemaInfo.Headers.Count + _columnOffset);
                object[,] values = tmpRange.ToObjectArray();

                // The first cell is matched as a trimmed string against the keys in RowsToDelete,
                // and a row marked for deletion is not updated.
                string pk = values[0, 0].ToString().Trim();
                if (CurrentManagedSheet.RowsToDelete.Contains(pk)) continue;

                // A row that fails a column constraint is left out of the returned rows, so the
                // count check in CheckAllRowsProcessed fails and the row stays tracked.
                if (!dvc.CheckColumnBasedConstraints(row, values)) continue;

                var statement = qb.GenerateUpdateStatement(row, values);
                // A null statement buffers nothing, but the row is still counted as saved.
                if (statement != null)
                    _queryBuffer.Add(statement);

                savedRows.Add(row);
            }
            return savedRows;
        }


        private IEnumerable<int> ProcessInserts(Excel.Worksheet sheet, DataQueryController qb, DataValidationController dvc)
        {
            List<int> savedRows = new List<int>();
            foreach (var row in CurrentManagedSheet.ChangeTracker.NewRowsAdded)
            {
                Excel.Range tmpRange = sheet.GetRange(row, 1, 1, SchemaInfo.Headers.Count + _columnOffset);
                object[,] values = tmpRange.ToObjectArray();

                if (!dvc.CheckColumnBasedConstraints(row, values)) continue;

                var statement = qb.GenerateInsertStatement(values);
                if (statement != null)
                    _queryBuffer.Add(statement);

                savedRows.Add(row);
            }
            return savedRows;
        }

        private bool CheckAllRowsProcessed(IReadOnlyCollection<int> savedRows)
        {
            // This compares the saved rows with the tracked rows that have at least one change.
            // For example, three changed rows with one failing a constraint give 2 against 3, so
            // the two saved rows are removed and the third stays.
            bool retVal = savedRows.Count == CurrentManagedSheet.ChangeTracker.RowsWithChanges.Where(x => x.Value.Any()).ToList().Count;

            // On partial success only the saved rows leave the tracker, so failing rows stay
            // pending for the next save; SaveData puts them all back when the queries fail.
            if (!retVal)
            {
                foreach (int row in savedRows)
                {
                    if (CurrentManagedSheet.ChangeTracker.RowsWithChanges.ContainsKey(row)) CurrentManagedSheet.ChangeTracker.RowsWithChanges.Remove(row);
                    if (CurrentManagedSheet.ChangeTracker.NewRowsAdded.Contains(row)) CurrentManagedSheet.ChangeTracker.NewRowsAdded.Remove(row);
                }
            }
            else
            {
                // All rows were accounted for, so the whole tracker is cleared; SaveData restores
                // it from its snapshot if the queries then fail.
                CurrentManagedSheet.ChangeTracker.Reset();
            }

            return retVal;
        }
        #endregion
    }
}
