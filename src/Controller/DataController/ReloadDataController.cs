/*
 * Loads the rows of one database table or view into a managed Excel worksheet and lays them out
 * for editing. RefreshDataTable queries the data through a table data provider, rebuilds the
 * sheet's SchemaInformation from the returned DataTable and fills the validation-list sheet.
 * FillSheet then reads that schema to write the headers, a computed internal key column and the
 * cell values, create the list object with filters and sorting, format and hide columns, freeze
 * panes, lock the sheet and reset change tracking. ReloadValidationLists refreshes only the
 * foreign-key data and dropdowns. Both public sheet operations switch Excel's application state
 * off, restore it in a finally block, and show any exception in a message box instead of
 * rethrowing it.
 */
using SyreRo.Model;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Excel.Application;
using SyreRo.Model.SheetSettings;
using SyreRo.DataAccess;

namespace SyreRo.Controller.DataController
{
    class ReloadDataController
    {
        private readonly ExcelNameManager _nameManager;
        /// <summary>
        /// When not null, these filters are used instead of the column filters stored in the
        /// schema, and each one is applied inside its own try block.
        /// </summary>
        private readonly List<InternalFilterInfo> SelectedFilters;
        /// <summary>
        /// When not null, used instead of the schema's column sorting, except when the sheet shows
        /// history, which always uses the history sorting.
        /// </summary>
        private readonly List<InternalSortInfo> SelectedSorting;
        private static Application XlApplication => Globals.ThisAddIn.Application;
        private ManagedSheetEntry CurrentManagedSheet { get; }
        private Worksheet Sheet => CurrentManagedSheet.Sheet;
        private SchemaInformation SchemaInfo => CurrentManagedSheet.SchemaInfo;

        private ValidationListController ValidationListController { get; set; }

        /// <summary>
        /// Number of internal columns placed before the table's columns. The internal key goes in
        /// sheet column 1, and header i (0-based) goes in sheet column i + 1 + ColumnOffset. For
        /// example, with an offset of 1, header 0 lands in column 2.
        /// </summary>
        private static int ColumnOffset => ApplicationState.ColumnOffsetForInternalColumns;
        /// <summary>
        /// Starts at ColumnOffset. FormatViewForColumns moves it to the first data column that is
        /// not hidden, and FillSheet uses it as the lowest column the cursor may be placed on, so
        /// it is only accurate after the sheet has been filled.
        /// </summary>
        private int FirstVisibleColumn { get; set; } = ColumnOffset;

        /// <summary>
        /// Only stores references. No query or sheet access happens until one of the public methods
        /// is called.
        /// </summary>
        public ReloadDataController(ManagedSheetEntry se, ExcelNameManager nameManager,List<InternalFilterInfo> selectedFilters , List<InternalSortInfo> selectedSorting)
        {
            CurrentManagedSheet = se;
            _nameManager = nameManager;
            SelectedFilters = selectedFilters;
            SelectedSorting = selectedSorting;
        }

        /// <summary>
        /// Lays the already loaded DataTable out on the sheet and then places the cursor. The
        /// DataTable columns must be in the same order as SchemaInfo.Headers, because the fill
        /// steps pair them by index.
        /// </summary>
        public void FillSheet(DataTable dt, int selectedRangeByUserRow, int selectedRangeByUserColumn, bool showHistory, bool addFilters, bool addSorting = true)
        {
            ManagedSheetEntry currentSheetSettings = null;
            try
            {
                // Keeps the returned settings so the finally block can restore them. If this call
                // throws, the variable stays null and that null is what gets passed back.
                currentSheetSettings = XlApplication.SetApplicationState(false, CurrentManagedSheet);
                SetConnectionColorOnTab();
                FillSheet(Sheet, dt, addFilters, addSorting);                              
                FreezePanes();
                this.Sheet.Lock();
                // Reset after every cell write of the load, so tracking starts from the loaded
                // contents.
                CurrentManagedSheet.ChangeTracker.Reset();
                // Row 1 holds the headers, so any requested row below 2 becomes 2. Likewise, a
                // requested column left of the first visible data column, such as the hidden key
                // column 1, is moved to FirstVisibleColumn.
                int activeRow = selectedRangeByUserRow < 2 ? 2 : selectedRangeByUserRow;
                int activeColumn = selectedRangeByUserColumn < FirstVisibleColumn ? FirstVisibleColumn : selectedRangeByUserColumn;
                Range rng = Sheet.GetRange(activeRow, activeColumn, 1, 1);

                //Force selection (for activating correct validation autofilter)                
                rng.Select();
                CurrentManagedSheet.UpdateFilteredValidationListFromMultiColumnFKIfNeeded(rng);              

                // History coloring compares adjacent rows, so it is skipped on an empty result.
                if (showHistory && dt.Rows.Count > 0)
                    ColorDifferences(Sheet, dt.Rows.Count);
            }
            catch (Exception ex)
            {
                // The exception is shown and swallowed, so the caller gets no signal that the fill
                // failed.
                System.Windows.Forms.MessageBox.Show("An error occurred:" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                XlApplication.SetApplicationState(true, currentSheetSettings);
            }
        }

        /// <summary>
        /// Re-reads the foreign-key data for the current table, rebuilds the validation-list sheet
        /// and dropdowns, and then refreshes the filtered list for whatever cell is currently
        /// selected.
        /// </summary>
        public void ReloadValidationLists()
        {
            ManagedSheetEntry currentSheetSettings = null;
            try
            {             
                currentSheetSettings = XlApplication.SetApplicationState(false, CurrentManagedSheet);
                string databaseName = CurrentManagedSheet.DatabaseName;
                CurrentManagedSheet.SchemaInfo.ReloadForeignKeyData(databaseName, CurrentManagedSheet.TableName);

                ValidationListController = new ValidationListController(CurrentManagedSheet, _nameManager);
                ValidationListController.FillValidationListSheet();
                CurrentManagedSheet.FillValidationDropdowns();
               
                Range rng = XlApplication.Selection;
                CurrentManagedSheet.UpdateFilteredValidationListFromMultiColumnFKIfNeeded(rng);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("An error occurred:" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                XlApplication.SetApplicationState(true, currentSheetSettings);
            }
        }

        /// <summary>
        /// Colors the sheet tab with the connection's hex color. A null color leaves the tab's
        /// current color untouched.
        /// </summary>
        private void SetConnectionColorOnTab()
        {
            string hexColor = CurrentManagedSheet.GetDatabaseConnectionColor();

            if (hexColor != null)
            {
                int newColorOleValue = ExcelColors.ConvertHexToExcelColorCode(hexColor);
                CurrentManagedSheet.Sheet.Tab.Color = newColorOleValue;
            }
        }

        /// <summary>
        /// Order matters here. Headers are written first. Then the data columns get their number
        /// formats before the values are written, because Excel keeps text-formatted cells as text
        /// when values arrive later. The list object, filters and sorting are built over the
        /// written block, and view formatting runs last so AutoFit measures real contents.
        /// </summary>
        private void FillSheet(Worksheet sheet, DataTable dt, bool addFilters, bool addSorting)
        {
            FillHeaders(sheet);
            // The block covers the internal columns plus every data column, starting under the
            // header row.
            Range rng = sheet.GetRange(2, 1, dt.Rows.Count, dt.Columns.Count + ColumnOffset);
            FormatDataTypesColumns(dt.Rows.Count);

            if (dt.Rows.Count > 0)
            {
                if (ApplicationConfig.DisplayNullAsBlank)
                    AddConditionalFormattingNullAsBlank(rng);
                var data = AddKeysAndReturnContent(dt);
                // Writes the whole array in a single COM call rather than cell by cell.
                rng.Formula = data;
                // Column 0 of the array holds the internal keys. They are passed on one per row,
                // in sheet order.
                CurrentManagedSheet.SetInitialInternalKeys(Enumerable.Range(0, data.GetLength(0)).Select(x => data[x, 0]?.ToString())
                                                                                                         .ToList()); 

            }

            // Widened to include the header row, which the list object needs as its header.
            rng = sheet.GetRange(1, 1, dt.Rows.Count + 1, dt.Columns.Count + ColumnOffset);

            // A new list object, with its filters and sorting, is created only when the sheet has
            // none. On a sheet that already has one, the range only has its comments and formats
            // cleared.
            if (sheet.ListObjects.Count == 0)
            {
                ListObject tbl =
                   sheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, rng, Type.Missing, XlYesNoGuess.xlYes, Type.Missing);
                var rngHeader = sheet.GetRange(1, 1, 1, dt.Columns.Count + ColumnOffset);
                rngHeader.NumberFormat = ExcelNumberFormats.Text;
                if (dt.Rows.Count > 0 & addFilters)
                    FillFilters(sheet, rng, dt);

                if (addSorting)
                    FillSorting(sheet, rng);
            }
            else
            {
                rng.ClearComments();
                rng.ClearFormats();
            }     
                 
            // Every column of the table is marked unlocked before the sheet is locked by the
            // caller.
            rng.EntireColumn.Locked = false;


            // Column 1 holds the internal key and is hidden from the user.
            rng = sheet.GetRange(1, 1, 1, 1);
            rng.EntireColumn.Hidden = true;
            
            FormatViewForColumns(dt.Rows.Count);
            Sheet.Rows.EntireRow.AutoFit();

            CurrentManagedSheet.FillValidationDropdowns();
        }
        /// <summary>
        /// Formats the column at index ColumnOffset, the last internal column, as text for the data
        /// rows. Each data column then gets the number format from the schema; that format is set
        /// on the entire column, not just the data rows.
        /// </summary>
        private void FormatDataTypesColumns(int totalNrOfRows)
        {
            Range rng;            
            rng = Sheet.GetRange(2, ColumnOffset, totalNrOfRows, 1);
            rng.NumberFormat = ExcelNumberFormats.Text;

            for (int i = 0; i < SchemaInfo.DataTypesName.Count; i++)
            {
                rng = Sheet.GetRange(2, i + 1 + ColumnOffset, totalNrOfRows, 1);
                rng.EntireColumn.NumberFormat = SchemaInfo.GetColumnNumberFormatting(i) ;
            }
        }
        /// <summary>
        /// Adds a condition on the data block: any cell whose value equals the text NULL gets the
        /// schema's Null number format, which changes how it is displayed without changing its
        /// value.
        /// </summary>
        private void AddConditionalFormattingNullAsBlank(Range range)
        {
            FormatCondition formatCondition = range.FormatConditions.Add(XlFormatConditionType.xlCellValue, XlFormatConditionOperator.xlEqual, "NULL");
            formatCondition.NumberFormat = ExcelNumberFormats.Null;
        }

        /// <summary>
        /// Writes the internal key column name in cell A1, then each schema header. A header shows
        /// its display name if one exists, otherwise its column name. Each header also gets a
        /// comment built from its description and an optional background color.
        /// </summary>
        private void FillHeaders(Worksheet sheet)
        {
            Range rng = sheet.GetRange(1, 1, 1, 1);
            rng.Value = ApplicationState.InternalKeyColumn;
            rng.NumberFormat = ExcelNumberFormats.Text;
            for (int i = 0; i < SchemaInfo.Headers.Count; i++)
            {
                rng = sheet.GetRange(1, i + 1 + ColumnOffset, 1, 1);
                var columnName = SchemaInfo.Headers[i];
                rng.Value = SchemaInfo.HasColumnDisplayName(columnName) ? SchemaInfo.GetColumnDisplayNameString(columnName) : columnName;
                // Excel's AddComment fails on a cell that already has a comment, so any existing
                // comment is removed first.
                rng.Comment?.Delete();
                var descriptionValue = SchemaInfo.HasColumnDescription(columnName) ? SchemaInfo.GetColumnDescriptionString(columnName) : string.Empty;
                rng.AddComment(SchemaInfo.CreateCommentForHeader(i, descriptionValue));

                if (SchemaInfo.HasHeaderColor(columnName))
                    rng.Interior.Color = ExcelColors.ConvertHexToExcelColorCode(SchemaInfo.GetHeaderColorString(columnName));

                // The comment box auto-sizes only for descriptions under 50 characters; longer
                // ones keep the default box size.
                rng.Comment.Shape.TextFrame.AutoSize = descriptionValue.Length < 50;
            }
        }

        /// <summary>
        /// Builds the rows × (columns + ColumnOffset) array that is written to the sheet. Column 0
        /// holds the internal key, and data column j goes to index j + ColumnOffset. Internal
        /// columns between them are left null.
        /// </summary>
        private object[,] AddKeysAndReturnContent(DataTable dt)
        {
            object[,] result = new object[dt.Rows.Count, dt.Columns.Count + ColumnOffset];
            var dataFromDatabaseOnly = dt.ToObjectArray();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                result[i, 0] = GetInternalKey(dataFromDatabaseOnly, i);

                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    string columnHeader = SchemaInfo.Headers[j];
                    // DisplayMapping is searched by value and returns its keys. This means the
                    // keys are the display text and the values are the stored database values.
                    var displayMapping = SchemaInfo.ForeignKeyMetaData.ContainsKey(columnHeader) ? SchemaInfo.ForeignKeyMetaData[columnHeader].DisplayMapping : null;

                    if (displayMapping == null)
                    {
                        result[i, j + ColumnOffset] = dataFromDatabaseOnly[i, j];
                    }
                    else
                    {
                        var displayMappingKeys = displayMapping.Where(x => x.Value == dataFromDatabaseOnly[i, j].ToString()).Select(x => x.Key);
                        // Exactly one display entry for the stored value means a direct
                        // substitution. For example, an entry with key A and value 1 turns a
                        // stored 1 into A. No match, or several matches, falls through to the
                        // multi-column foreign-key path.
                        if (displayMappingKeys.Count() == 1)
                        {
                            result[i, j + ColumnOffset] = displayMappingKeys.Single();
                        }
                        else
                        {
                            string targetColumn;
                            // A column with a display mapping but no multi-column constraint keeps
                            // its raw value.
                            if (!SchemaInfo.MultiColumnForeignKeyMetaDataByHeader.ContainsKey(columnHeader))
                            {
                                result[i, j + ColumnOffset] = dataFromDatabaseOnly[i, j];
                                continue;
                            }
                            else
                            {
                                var constraintName = SchemaInfo.MultiColumnForeignKeyMetaDataByHeader[columnHeader].ConstraintName;
                                var columnsFkInfo = SchemaInfo.MultiColumnForeignKeyColumnInfoByConstraintName[constraintName];
                                // Gathers this row's value for every source column of the
                                // constraint, so the lookup below can match on all of them
                                // together.
                                var rowFkValues = columnsFkInfo.Select(x => new { FkColumnInfo = x, ColumnValue = dt.Rows[i][x.SourceHeader] }).ToList();
                                var multiColumnFkData = SchemaInfo.MultiColumnForeignKeyDataByConstraintName.ContainsKey(constraintName)
                                                                ? SchemaInfo.MultiColumnForeignKeyDataByConstraintName[constraintName] : null;
                                if (multiColumnFkData == null)
                                {
                                    result[i, j + ColumnOffset] = dataFromDatabaseOnly[i, j];
                                    continue;
                                }
                                else
                                {
                                    // Each pass narrows the rows to those whose target column
                                    // equals the row's source value, compared as strings. A null
                                    // value only matches a null field.
                                    var rowsFiltered = multiColumnFkData.AsEnumerable();
                                    foreach (var rowFkValue in rowFkValues)
                                    {
                                        var fkFilterColumn = rowFkValue.FkColumnInfo.TargetColumn;
                                        rowsFiltered = rowsFiltered.Where(row => row.Field<object>(fkFilterColumn)?.ToString() == rowFkValue.ColumnValue?.ToString());
                                    }

                                    // Exactly one constraint column is expected to have this
                                    // header as its source. From it, the display column to read is
                                    // taken.
                                    targetColumn = columnsFkInfo.Single(x => x.SourceHeader == columnHeader).TargetDisplayColumn;
                                    var rowForeignKeyResult = rowsFiltered.Select(row => row.Field<object>(targetColumn))
                                                                            .FirstOrDefault();

                                    // The cell shows Prefix + raw value + Postfix, a space, and
                                    // then the display value. If no foreign-key row matched, the
                                    // display part is empty.
                                    var concatenatedValue = $"{InternalExtendedProperties.DisplayNameForeignKey.Prefix}{dataFromDatabaseOnly[i, j]?.ToString()}{InternalExtendedProperties.DisplayNameForeignKey.Postfix} {rowForeignKeyResult}";
                                    result[i, j + ColumnOffset] = concatenatedValue;
                                }

                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Joins the converted values of the primary-key columns, or of every column when the table
        /// has no primary key, with InternalKeySeparator between them. For example, key values 5
        /// and A become 5, then the separator, then A. The trailing separator is cut off at the
        /// end.
        /// </summary>
        private string GetInternalKey(object[,] dataFromDatabaseOnly, int row)
        {
            System.Text.StringBuilder keyBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < SchemaInfo.Headers.Count; i++)
            {
                if (SchemaInfo.IsPrimaryKeyColumn(i) || (!SchemaInfo.HasPrimaryKey()))
                {
                    var dataType = SchemaInfo.DataTypesName[i];
                    var value = dataFromDatabaseOnly[row, i].ConvertIfNeeded(dataType, false, false, true);
                    keyBuilder.Append(value).Append(ApplicationState.InternalKeySeparator);
                }
            }

            var key = keyBuilder.ToString();
            key = key.Substring(0, key.Length - ApplicationState.InternalKeySeparator.Length);
            return key;
        }     

        /// <summary>
        /// Applies per-column view settings to the data rows. A zero-row result is treated as one
        /// row so that each column range still covers a cell.
        /// </summary>
        private void FormatViewForColumns(int totalNrOfRows)
        {
            bool firstVisibleColumnActive = true;
            totalNrOfRows = totalNrOfRows== 0 ? 1 : totalNrOfRows;
            for (int i = 0; i < SchemaInfo.DataTypesName.Count; i++)
            {
                Range rng = Sheet.GetRange(2, i + 1 + ColumnOffset, totalNrOfRows, 1);
                AutoFitColumn(rng);

                HideColumnIfApplicable(rng, i);

                if (SchemaInfo.IsReadOnly(i))
                {
                    // Read-only columns are shown in dim gray text.
                    rng.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.DimGray);
                }

                if (SchemaInfo.IsMandatory(i))
                {
                    // Mandatory columns get a light red fill.
                    rng.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(255, 229, 229));
                }

                // Only the first data column found visible updates FirstVisibleColumn. If every
                // column ends up hidden, the value from before this call is kept.
                if (firstVisibleColumnActive && !rng.EntireColumn.Hidden)
                {
                    FirstVisibleColumn = ColumnOffset + i + 1;
                    firstVisibleColumnActive = false;
                }
            }
        }

        /// <summary>
        /// The checks run in sequence, and each later match overwrites the Hidden value set by an
        /// earlier one. For example, an unsupported column that is also auto-increment ends up
        /// visible when HideAutoIncrementColumns is false.
        /// </summary>
        private void HideColumnIfApplicable(Range rng, int fieldNumber)
        {
            if (TypeInformation.IsUnsupportedType(SchemaInfo.DataTypesName[fieldNumber]))
            {
                rng.EntireColumn.Hidden = true;
            }

            if (SchemaInfo.IsAutoIncrement(fieldNumber))
            {
                rng.EntireColumn.Hidden = ApplicationConfig.HideAutoIncrementColumns;
            }

            // A hidden column follows ShowHiddenColumns, except a column named modifiedby (in any
            // case) while history is shown, which is left as the earlier checks set it.
            if (SchemaInfo.IsHiddenColumn(fieldNumber) && (! CurrentManagedSheet.ShowHistory || ! (SchemaInfo.Headers[fieldNumber].ToLower() == "modifiedby")))
            {
                rng.EntireColumn.Hidden = !ApplicationConfig.ShowHiddenColumns;
            }
        }      

        /// <summary>
        /// AutoFit measures the entire column, header included. The resulting width is then capped
        /// at maximumWidth.
        /// </summary>
        private static void AutoFitColumn(Range rng, int maximumWidth = 50)
        {
            rng.EntireColumn.AutoFit();
            if (rng.EntireColumn.ColumnWidth > maximumWidth)
            {
                rng.EntireColumn.ColumnWidth = maximumWidth;
            }
        }

        /// <summary>
        /// Works on the active window. Panes are always unfrozen first, so a schema without a
        /// freeze column leaves the sheet unfrozen.
        /// </summary>
        private void FreezePanes()
        {
            var window = XlApplication.ActiveWindow;
            window.FreezePanes = false;
            var freezePaneColumn = SchemaInfo.FreezePaneColumn;
            if (freezePaneColumn == null) return;

            var precedingAutoIncrementColumns = SchemaInfo.PrecedingAutoIncrementColumnCount(freezePaneColumn);

            // The split is the freeze column's 0-based header index plus the internal column
            // offset, minus the auto-increment columns before it. For example, index 3, offset 1
            // and one such column give a split of 3.
            int splitColumn = SchemaInfo.Headers.IndexOf(freezePaneColumn) + ApplicationState.ColumnOffsetForInternalColumns - precedingAutoIncrementColumns;
            window.SplitColumn = splitColumn;

            window.FreezePanes = true;
        }  

        /// <summary>
        /// Queries the table and prepares the schema and validation lists for a later FillSheet.
        /// Failures come back as the result type rather than as exceptions. The provider is
        /// disposed at the end of the using block, after its connection has been copied to the
        /// sheet.
        /// </summary>
        public DataLoadResult RefreshDataTable(bool forcePreloadFilter, bool isTop1000, bool showHistory)
        {
            DataTable dt;

            var databaseName = CurrentManagedSheet.DatabaseName;
            var tableName = CurrentManagedSheet.TableName;
            using (ITableDataProvider tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(CurrentManagedSheet.Connection, databaseName, false))
            {
                var columns = tableDataProvider.GetTableSelectClause(tableName, showHistory, false, false);
                // An empty select list from the provider is reported as insufficient read rights.
                if (string.IsNullOrEmpty(columns)) return new DataLoadResult(DataLoadResultType.InsufficientReadRights);

                if (!string.IsNullOrEmpty(CurrentManagedSheet.SelectClause))
                {
                    // Both lists are split on exactly a comma followed by a space. The user's list
                    // is used only if every name in it appears in the table's list. For example,
                    // A, B against A, B, C is used, while A, D falls back to the full list.
                    var selectUserColumns = CurrentManagedSheet.SelectClause.Split(new string[] { ", " }, StringSplitOptions.None);
                    var selectColumnNames = columns.Split(new string[] { ", " }, StringSplitOptions.None);

                    var columnsSelectedByUserAreSelectableInTable = selectUserColumns.All(x => selectColumnNames.Contains(x));
                    if (columnsSelectedByUserAreSelectableInTable)
                        columns = CurrentManagedSheet.SelectClause;
                }

                var preloadFilterRequired = tableDataProvider.IsPreloadFilterRequired(tableName, columns, CurrentManagedSheet.WhereClause, CurrentManagedSheet.WhereClauseParameters, isTop1000, showHistory);
                if (preloadFilterRequired)
                {
                    // When a preload filter is required, the sheets are deleted and no data is
                    // loaded.
                    CurrentManagedSheet.DeleteAllSheetsIfExist();
                    return new DataLoadResult(DataLoadResultType.PreloadFilterRequired);
                }

                var includeIdentityColumns = IncludePrimaryKeyInfo();
                dt = tableDataProvider.GetDataFromTable(tableName, includeIdentityColumns, columns, CurrentManagedSheet.WhereClause, CurrentManagedSheet.WhereClauseParameters, isTop1000, showHistory, null);
                // A null table means an unhandled error. A table with no columns and no rows is
                // how the provider signals too much data.
                if (dt == null)
                    return new DataLoadResult(DataLoadResultType.UnhandledError);
                else if (dt.Columns.Count == 0 && dt.Rows.Count == 0)
                {
                    return new DataLoadResult(DataLoadResultType.TooMuchData);
                }
                else
                {
                    if (showHistory || CurrentManagedSheet.IsAsOf)
                    {
                        // For history or as-of views, the DataTable's primary key is set from the
                        // key column names the provider returns.
                        var keys = tableDataProvider.GetHistoryTablePrimaryKeys(tableName, CurrentManagedSheet.IsAsOf);
                        DataColumn[] keyCols = keys.Select(x => dt.Columns[x]).ToArray();
                        dt.PrimaryKey = keyCols;
                    }

                    CurrentManagedSheet.Connection.DbConnection = tableDataProvider.Connection;
                    // The schema is replaced by one built from the returned table, so the schema's
                    // headers follow the DataTable's column order, which is what the fill steps
                    // rely on.
                    CurrentManagedSheet.SchemaInfo = new SchemaInformation(CurrentManagedSheet.Connection, CurrentManagedSheet.DatabaseName);
                    CurrentManagedSheet.SchemaInfo.LoadSchemaFromDataTable(databaseName, tableName, dt, null);

                    ValidationListController = new ValidationListController(CurrentManagedSheet, _nameManager);
                    ValidationListController.FillValidationListSheet();
                    return new DataLoadResult(dt);
                }
            }
        }

        /// <summary>
        /// Tables always include primary-key information. A view includes it only when its extended
        /// properties do not mark it read-only.
        /// </summary>
        private bool IncludePrimaryKeyInfo()
        {
            if (CurrentManagedSheet.ObjectType != InternalObjectTypes.View) return true;
            var extendedPropertyProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(CurrentManagedSheet.Connection, CurrentManagedSheet.DatabaseName);
            return !extendedPropertyProvider.IsReadOnly(CurrentManagedSheet.TableName);
        }

        /// <summary>
        /// Turns a stored filter string into AutoFilter criteria. The checks run in this order: a
        /// dynamic filter name, a Boolean value, a wildcard pattern, a foreign-key display mapping,
        /// a &lt;&gt; exclusion list, and finally a plain list split on ListSeparator.
        /// </summary>
        private object GetFilterCriteria(string columnHeader, string columnDataType, string columnFilter, DataTable dt)
        {
            if (Enum.TryParse<XlDynamicFilterCriteria>(DynamicFilters.GetDynamicFilterName(columnFilter), true, out XlDynamicFilterCriteria result))
                return result;

            // Boolean filters become Excel's localized true or false. A filter ending in NULL
            // skips this branch, and any other value throws.
            if (columnDataType == "Boolean" && !columnFilter.EndsWith("NULL"))
            {
                if (columnFilter == "1" || columnFilter.ToLower() == "true")
                    return new object[] { true.ConvertToExcelObject(ApplicationState.ApplicationTwoLetterISOLanguageName) };
                else if (columnFilter == "0" || columnFilter.ToLower() == "false")
                    return new object[] { false.ConvertToExcelObject(ApplicationState.ApplicationTwoLetterISOLanguageName) };
                else throw new Exception("Incorrect Filter Value " + columnFilter + " for column with data type BIT");
            }


            // Wildcard character '*': You can use the asterisk wildcard character, representing any number of 
            // unknown characters, to replace characters in a value. For instance, "sm*th" finds "smith" and "smyth" (https://support.microsoft.com/en-us/office/apply-or-clear-a-filter-c7b6879c-500e-4418-bb60-3a139a073cbc)

            if (columnFilter.Contains("%") || columnFilter.Contains("*"))
                return new object[] { columnFilter.Replace("%", "*") };

            var splitFilterValue = columnFilter.Split(InternalExtendedProperties.Filter.ListSeparator);


            if (SchemaInfo.ForeignKeyMetaData.ContainsKey(columnHeader) && SchemaInfo.ForeignKeyMetaData[columnHeader].DisplayMapping != null)
            {
                // Each listed value that matches a mapping value is replaced by all matching
                // display keys. Values that match nothing are kept as written.
                return splitFilterValue.SelectMany(x => SchemaInfo.ForeignKeyMetaData[columnHeader].DisplayMapping.Any(y => y.Value == x)
                                            ? SchemaInfo.ForeignKeyMetaData[columnHeader].DisplayMapping.Where(y => y.Value == x).Select(z => z.Key)
                                            : new List<string>() { x }).ToArray();
            }
            else if (columnFilter.StartsWith("<>"))
            {
                //https://stackoverflow.com/questions/19696823/setting-a-filter-to-not-display-certain-items-vba-excel
                var availableSelectableValues = dt.AsEnumerable().Select(x => x.Field<object>(columnHeader)?.ToString()).Distinct();
                // Excel cannot exclude values directly, so the filter becomes every distinct value
                // in the column minus the listed ones. For example, column values A, B, C with <>A
                // give B and C.
                var inverseFilter = availableSelectableValues.Except(splitFilterValue.Select(x => x.Replace("<>", ""))).ToArray();
                return inverseFilter;
            }
            else
                return splitFilterValue;
        }

        /// <summary>
        /// Mirrors the branches of GetFilterCriteria. An exclusion list becomes a value list.
        /// Otherwise, any &lt; or &gt; in the filter selects xlOr, and everything else is a plain
        /// value list.
        /// </summary>
        private XlAutoFilterOperator GetFilterOperator(string columnFilter)
        {
            if (Enum.TryParse<XlDynamicFilterCriteria>(DynamicFilters.GetDynamicFilterName(columnFilter), true, out XlDynamicFilterCriteria result))
                return XlAutoFilterOperator.xlFilterDynamic;
            else if (columnFilter.StartsWith("<>"))
                return XlAutoFilterOperator.xlFilterValues;
            else
                return columnFilter.Contains(">") || columnFilter.Contains("<") ? XlAutoFilterOperator.xlOr : XlAutoFilterOperator.xlFilterValues;
        }

        /// <summary>
        /// With user-selected filters, each one runs in its own try block, so a failing filter
        /// shows a message and the rest still apply. Schema filters have no such guard: an
        /// exception there ends the whole fill and reaches the public FillSheet's handler.
        /// </summary>
        private void FillFilters(Worksheet sheet, Range range, DataTable dt)
        {
            if (SelectedFilters != null)
            {
                foreach (var filter in SelectedFilters)
                {
                    try
                    {
                        var columnHeader = filter.ColumnName;
                        // A column name that is not in the headers is reported for that filter only.
                        int index = SchemaInfo.Headers.IndexOf(columnHeader);
                        if (index < 0) throw new ArgumentException(columnHeader);
                        int col = index + 1 + ColumnOffset;

                        var filterCriteria = filter.GetFilterCriteria1();
                        var filterOperator = filter.GetFilterOperator();
                        // The second criterion is passed only when the filter has one.
                        if (filter.Criteria2 == null)
                            range.AutoFilter(col, filterCriteria, filterOperator);
                        else
                            range.AutoFilter(col, filterCriteria, filterOperator, filter.Criteria2, true);
                    }
                    catch
                    {
                        System.Windows.Forms.MessageBox.Show("Unable to set filter for column " + filter.ColumnName, "Filters", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            else
            {
                for (int i = 0; i < SchemaInfo.Headers.Count; i++)
                {
                    var columnHeader = SchemaInfo.Headers[i];
                    if (SchemaInfo.HasColumnFilter(columnHeader))
                    {
                        int col = i + 1 + ColumnOffset;

                        var filterValue = SchemaInfo.GetColumnFilterString(columnHeader);

                        var filterCriteria = GetFilterCriteria(columnHeader, SchemaInfo.DataTypesName[i], filterValue, dt);
                        var filterOperator = GetFilterOperator(filterValue);
                        range.AutoFilter(col, filterCriteria, filterOperator);
                    }
                }
            }



        }

        /// <summary>
        /// Returns early when there is nothing to sort. Otherwise, sort fields are added in
        /// SortIndex order, so a lower index is a higher sort priority.
        /// </summary>
        private void FillSorting(Worksheet sheet, Range range)
        {
            if (SelectedSorting == null && !SchemaInfo.HasColumnSorting() && ! CurrentManagedSheet.ShowHistory)
                return;

            // History always uses the history sorting. Otherwise, user-selected sorting wins over
            // the schema's sorting.
            var sorting = CurrentManagedSheet.ShowHistory ? 
                          SchemaInfo.GetHistoryColumnSorting()
                         : SelectedSorting ?? SchemaInfo.GetColumnSorting();     

            foreach (var sortingColumn in sorting.OrderBy(x => x.SortIndex))
            {
                // A column that is not in the headers is not sorted on, rather than the key column.
                if (!SchemaInfo.Headers.Contains(sortingColumn.ColumnName)) continue;
                int col = SchemaInfo.Headers.IndexOf(sortingColumn.ColumnName) + 1 + ColumnOffset;

                //https://social.msdn.microsoft.com/Forums/office/en-US/f542746c-adef-414f-84a6-aa7008c32511/excel-2007-sorting-via-vba?forum=exceldev
                sheet.AutoFilter.Sort.SortFields.Add(range.Columns[col], XlSortOn.xlSortOnValues, sortingColumn.SortOrder);
            }

            // Sorting is applied only when at least one sort field exists.
            if (sheet.AutoFilter.Sort.SortFields.Count > 0)
            {
                sheet.AutoFilter.Sort.Header = XlYesNoGuess.xlYes;
                sheet.AutoFilter.Sort.MatchCase = false;
                sheet.AutoFilter.Sort.Orientation = XlSortOrientation.xlSortColumns;
                sheet.AutoFilter.Sort.SortMethod = XlSortMethod.xlPinYin;
                sheet.AutoFilter.ApplyFilter();
            }
        }

        /// <summary>
        /// Colors history changes by comparing each data row with the row above it. If their key
        /// fields match, every differing non-key, non-hidden cell in the lower row gets the change
        /// color. For example, when row is 1, sheet row 3 is compared with row 2.
        /// </summary>
        private void ColorDifferences(Worksheet sheet, int totalNrOfRows)
        {
            var databaseName = CurrentManagedSheet.DatabaseName;
            ITableDataProvider tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(CurrentManagedSheet.Connection, databaseName, false);
            var hiddenTemporalFields = tableDataProvider.GetHiddenTemporalColumnsFor(CurrentManagedSheet.TableName);
            var hiddenMdmFields = tableDataProvider.GetHiddenMdmColumnsFor(CurrentManagedSheet.TableName);
            var hiddenComplexTypeColumns = tableDataProvider.GetHiddenSqlColumnsFor(CurrentManagedSheet.TableName);
            // Disposed explicitly once the three column lists have been read.
            tableDataProvider.Dispose();

            // Key fields exclude hidden temporal columns, so rows that differ only in their period
            // columns still count as the same key.
            var fieldsToCompare = SchemaInfo.PrimaryKeys.Except(hiddenTemporalFields).ToList();

            for (int row = 1; row < totalNrOfRows; row++)
            {
                bool keyChanged = false;
                foreach (var field in fieldsToCompare)
                {
                    int col = SchemaInfo.Headers.IndexOf(field);

                    // Cell values are compared as strings. A key difference in any field means the
                    // two rows are different records, so nothing in that row is colored.
                    if (sheet.GetCellValue(2 + row, 1 + ColumnOffset + col)?.ToString() != sheet.GetCellValue(1 + row, 1 + ColumnOffset + col)?.ToString())
                    {
                        keyChanged = true;
                        break;
                    }
                }

                if (!keyChanged)
                {
                    for (int i = 0; i < SchemaInfo.Headers.Count; i++)
                    {
                        //Skip individual keys
                        if (SchemaInfo.IsPrimaryKeyColumn(i) || hiddenTemporalFields.Contains(SchemaInfo.Headers[i]) || hiddenMdmFields.Contains(SchemaInfo.Headers[i]) || hiddenComplexTypeColumns.Contains(SchemaInfo.Headers[i]))
                            continue;

                        if (sheet.GetCellValue(2 + row, 1 + ColumnOffset + i)?.ToString() != sheet.GetCellValue(1 + row, 1 + ColumnOffset + i)?.ToString())
                        {
                            var rng = sheet.GetRange(2 + row, 1 + ColumnOffset + i, 1, 1);
                            rng.Interior.Color = ExcelColors.ColorChangeOle;
                        }
                    }
                }
            }
        }
    }
}
