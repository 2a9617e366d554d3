/*
 * Turns a set of sheet rows or internal keys into DELETE statements for the current managed sheet
 * and runs them as one batch. Both DeleteData overloads ask the DataQueryController built by
 * ControllerInstanceCreator for one statement per entry. They skip entries that have no database
 * row, then hand the list to DoDelete. DoDelete opens a table data provider for the sheet's
 * connection and database and reports how many statements were sent.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SyreRo.DataAccess;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;

namespace SyreRo.Controller.DataController
{
    /// <summary>
    /// Delete backend logic is placed here
    /// </summary>
    internal class DeleteDataController
    {
        #region Construct and Properties
        /// <summary>
        /// Set once at construction; every generated statement and the connection used by DoDelete
        /// come from this entry.
        /// </summary>
        private ManagedSheetEntry CurrentManagedSheet { get; }

        public DeleteDataController(ManagedSheetEntry se)
        {
            // A null argument falls back to ManagedSheetManager.GetSettings(), so callers may pass
            // null to act on that sheet.
            CurrentManagedSheet = se ?? ManagedSheetManager.GetSettings();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Delete a list of sheet rows from the current table specified by the current managed sheet
        /// </summary>
        public int DeleteData(List<int> rowsToDelete)
        {
            // Buffer to hold all query statements in that will be sent to database
            List<string> queryBuffer = new List<string>();

            // Create a controller instance
            DataQueryController ControllerInstance = ControllerInstanceCreator.CreateDataQueryController(CurrentManagedSheet);

            // Iterate and create statements
            foreach (int row in rowsToDelete)
            {
                // Get query string from controller then add the statement to query buffer (But this is not the header
                if (row == 1) continue;

                // The sheet row number is passed on unchanged; the query controller looks up that
                // row's key itself.
                var query = ControllerInstance.GenerateDeleteStatement(row);
                queryBuffer.Add(query);
            }

            // If the list held only row 1, the buffer stays empty and the count returned is 0
            // whatever the batch result.
            return DoDelete(queryBuffer);
        }

        /// <summary>
        /// Delete a list of internal "primary" keys from the current table specified by the current managed sheet
        /// </summary>
        /// <param name="internalKeysToDelete">The list of internal keys</param>
        public int DeleteData(List<string> internalKeysToDelete)
        {
            // Buffer to hold all query statements in that will be sent to database
            List<string> queryBuffer = new List<string>();

            // Create a controller instance
            var ControllerInstance = ControllerInstanceCreator.CreateDataQueryController(CurrentManagedSheet);

            // Iterate and create statements
            foreach (string internalKey in internalKeysToDelete)
            {
                // Rows flagged as newly added have no stored key, so no statement is made for
                // them. The key is trimmed only for this comparison and passed untrimmed to the
                // generator.
                if (internalKey.Trim() == InternalFlags.NewRowAdded) continue;

                // Get query string from controller then add the statement to query buffer
                var query = ControllerInstance.GenerateDeleteStatement(internalKey);
                queryBuffer.Add(query);
            }

            // Same batch path as the row overload, so the result counts statements, not keys
            // supplied.
            return DoDelete(queryBuffer);
        }
        #endregion

        #region Backend Logic

        /// <summary>
        /// Returns the number of statements in the batch when RunQueries reports Success and 0
        /// otherwise. It is a statement count, not a row count from the database.
        /// </summary>
        private int DoDelete(List<string> queryBuffer)
        {
            int rowsAffected = 0;

            // Execute delete query
            try
            {
                using (ITableDataProvider db = ProviderInstanceCreator.CreateTableDataProvider(CurrentManagedSheet.Connection,
                    CurrentManagedSheet.DatabaseName, false))
                {
                    // For example, three keys produce three statements and a return of 3 when the
                    // batch reports Success.
                    if(db.RunQueries(queryBuffer) == InternalQueryExecutionState.Success) rowsAffected = queryBuffer.Count;
                }

                // Clear query buffer
                queryBuffer.Clear();
            }
            catch (System.Exception error)
            {
                // Errors are shown in a dialog and swallowed, so callers see 0 rather than an
                // exception.
                MessageBox.Show(error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return rowsAffected;
        }
        #endregion
    }
}
