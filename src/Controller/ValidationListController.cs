/*
 * Lays out every validation list that the managed sheet needs on its validation-list sheet, one
 * list per sheet column. Each list gets a label cell, a block of values below it, and an Excel
 * named range over those values. The lists come from single-column foreign keys, multi-column
 * foreign keys, simple validation-list headers and boolean headers, handled in that order. A
 * running column counter and the header-to-list-name dictionary are shared by all four passes, so
 * a list already written by an earlier pass is reused rather than written again. The finished
 * dictionary is then stored on the managed sheet.
 */
using Microsoft.Office.Interop.Excel;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace SyreRo.Controller
{
    /// <summary>
    /// Builds validation lists for one managed sheet and records which source header uses which
    /// named range.
    /// </summary>
    internal class ValidationListController
    {
        /// <summary>
        /// Resolved on each access from the add-in's host application rather than stored, so it
        /// always reflects the current application object.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Application XlApplication => Globals.ThisAddIn.Application;
        private ManagedSheetEntry CurrentManagedSheet { get; }
        /// <summary>
        /// Registers each list's named range; it is supplied by the caller and used here only
        /// through AddOrReplaceNamedRange.
        /// </summary>
        private readonly ExcelNameManager _nameManager;
        /// <summary>
        /// Maps each source header to the name of the named range holding its list. Several headers
        /// may map to the same name, which is why duplicates are detected with ContainsValue. It
        /// lives as long as the controller and is assigned as-is to the managed sheet at the end of
        /// FillValidationListSheet.
        /// </summary>
        private readonly Dictionary<string, string> _validationLists;
        

        public ValidationListController(ManagedSheetEntry se, ExcelNameManager nameManager)
        {
            // A null entry falls back to ManagedSheetManager.GetSettings(null), so
            // CurrentManagedSheet is never taken from a null argument.
            CurrentManagedSheet = se ?? ManagedSheetManager.GetSettings(null);
            this._nameManager = nameManager;
            _validationLists = new Dictionary<string, string>();
        }

        public void FillValidationListSheet()
        {
            // 1-based sheet column for the next list. It advances only when a new list is actually
            // written, so lists sit in adjacent columns: lists written first and second land in
            // columns 1 and 2, and a skipped or reused list leaves no gap.
            var validationListIndex = 1;

            var foreignKeyMetaData = CurrentManagedSheet.SchemaInfo.ForeignKeyMetaData;

            var validationListSheetName = CurrentManagedSheet.NameValidationListSheet;
            var validationListSheet = XlApplication.GetSheet(validationListSheetName);

            // Groups foreign-key columns by constraint name plus target schema and table. Two
            // metadata entries sharing all three form one group with two column infos and go to
            // the multi-column branch. A lone entry forms a one-item group.
            var foreignKeysByConstraintName =
                foreignKeyMetaData.Values.GroupBy(x => new { x.ConstraintName, x.TargetSchema, x.TargetTable })
                    .ToDictionary(x => new ForeignKeyConstraintInfo(x.Key.ConstraintName, x.Key.TargetSchema, x.Key.TargetTable),
                        x => x.Select(y => new ForeignKeyColumnInfo(y.TargetColumn, y.TargetDisplayColumn, y.SourceHeader)).ToList());

            foreach (var targetTable in foreignKeysByConstraintName.Keys)
            {
                if (foreignKeysByConstraintName[targetTable].Count == 1)
                {
                    // Case single foreign key
                    var foreignKey = foreignKeysByConstraintName[targetTable][0];

                    var header = foreignKey.SourceHeader;
                    var schema = targetTable.TargetSchema;
                    var table = targetTable.TargetTable;
                    var column = foreignKey.TargetColumn;
                    var displayColumn = foreignKey.TargetDisplayColumn;

                    // Values for a single-column key come from SchemaInfo by target table, column
                    // and optional display column. In the multi-column branch, values are instead
                    // read from a preloaded DataTable.
                    var validationList =
                        CurrentManagedSheet.SchemaInfo.GetDataValidationList(CurrentManagedSheet.DatabaseName, table, header, schema, column, displayColumn);

                    // An empty or missing list shows an error and skips this key entirely: no
                    // column is used, no named range is created and the header gets no mapping.
                    if (validationList == null || validationList.GetLength(0) == 0)
                    {
                        MessageBox.Show("Linked table for foreign key set on column '" + header + "' returned no values. Foreign key information will not be checked and ability to save data will be limited.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        continue;
                    }

                    // The list name is built from the list sheet, target schema, table and column,
                    // so two headers pointing at the same target column produce the same name. For
                    // example, sheet Lists with dbo.Customer.Id gives Lists_dbo_Customer_Id when
                    // RemoveSpecialCharacters leaves those parts unchanged.
                    var listName = validationListSheetName.RemoveSpecialCharacters() + "_" + schema.RemoveSpecialCharacters() + "_" + table.RemoveSpecialCharacters() + "_" + column.RemoveSpecialCharacters();

                    // If another header already maps to this list name, the list is reused and
                    // nothing is written or registered again.
                    if (!_validationLists.ContainsValue(listName))
                    {
                        var range = validationListSheet.GetRange(1, validationListIndex, 1, 1);
                        // Row 1 holds a readable label for the list. The values start at row 2, so
                        // the named range below covers only the values.
                        range.Value2 = schema + "." + table + "." + column;

                        // The range height comes from the value array's first dimension, so it
                        // exactly fits the values being assigned.
                        range = validationListSheet.GetRange(2, validationListIndex, validationList.GetLength(0), 1);
                        range.Value2 = validationList;

                        // Sorts the values ascending with no header row, only when there are at
                        // least two values.
                        if (validationList.GetLength(0) > 1)
                            range.Sort(range, XlSortOrder.xlAscending, Type.Missing, Type.Missing,
                                XlSortOrder.xlAscending, Type.Missing, XlSortOrder.xlAscending,
                                XlYesNoGuess.xlNo, Type.Missing, Type.Missing, XlSortOrientation.xlSortRows,
                                XlSortMethod.xlPinYin, XlSortDataOption.xlSortNormal,
                                XlSortDataOption.xlSortNormal, XlSortDataOption.xlSortNormal);

                        // Builds a formula-style reference such as =SheetName!$A$2:$A$10 from the
                        // range's A1 address, which is what the named range points to.
                        var address = "=" + validationListSheetName + "!" + range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1);

                        _nameManager.AddOrReplaceNamedRange(listName, address, validationListSheetName);
                        // Incremented only after a list is written and named, keeping the next
                        // list in the following column.
                        validationListIndex++;
                    }

                    // Every header, including one whose list was reused, gets a mapping. If a
                    // header appears twice, the first mapping is kept.
                    if (!_validationLists.ContainsKey(header))
                        _validationLists.Add(header, listName);
                }

                else
                {
                    // Case multicolumn foreign key
                    var dt = CurrentManagedSheet.SchemaInfo.MultiColumnForeignKeyDataByConstraintName.ContainsKey(targetTable.ConstraintName) ? CurrentManagedSheet.SchemaInfo.MultiColumnForeignKeyDataByConstraintName[targetTable.ConstraintName] : null;

                    // Multi-column keys need preloaded rows keyed by constraint name. If those
                    // rows are missing or empty, the whole constraint is skipped after an error
                    // message.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        MessageBox.Show("Linked table for foreign key '" + targetTable.ConstraintName + "' returned no values. Foreign key information will not be checked and ability to save data will be limited.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        continue;
                    }
                    var schema = targetTable.TargetSchema;
                    var table = targetTable.TargetTable;
                    var constraintName = targetTable.ConstraintName;

                    var numberOfForeignKeyColumns = foreignKeysByConstraintName[targetTable].Count;
                    for (var k = 0; k < foreignKeysByConstraintName[targetTable].Count; k++)
                    {
                        var foreignKey = foreignKeysByConstraintName[targetTable][k];
                        var header = foreignKey.SourceHeader;
                        var column = foreignKey.TargetColumn;
                        // Nullability of the source header is passed to ToObjectArray when the
                        // value array is built.
                        var nullable = CurrentManagedSheet.SchemaInfo.IsNullable(header);
                        var displayColumn = foreignKey.TargetDisplayColumn;
                        // Named the same way as single-column lists, so a composite-key column
                        // shares a list with any single-column key on the same target column.
                        var listName = validationListSheetName.RemoveSpecialCharacters() + "_" + schema.RemoveSpecialCharacters() + "_" + table.RemoveSpecialCharacters() + "_" + column.RemoveSpecialCharacters();

                        if (!_validationLists.ContainsValue(listName))
                        {
                            var range = validationListSheet.GetRange(1, validationListIndex, 1, 1);
                            range.Value2 = schema + "." + table + "." + column;

                            // Each key column gets its own list of distinct values from all rows
                            // of the table. With a display column, each entry joins the key value,
                            // wrapped in the DisplayNameForeignKey prefix and postfix, to a space
                            // and the display value. The values are ordered in memory here and
                            // then sorted again by Excel if there are at least two.
                            var data = (displayColumn == null)
                                ? dt.AsEnumerable().Select(row => row.Field<object>(column)).Distinct().OrderBy(x => x).ToObjectArray(nullable)
                                : dt.AsEnumerable().Select(row => (InternalExtendedProperties.DisplayNameForeignKey.Prefix + row.Field<object>(column) + InternalExtendedProperties.DisplayNameForeignKey.Postfix + " " + row.Field<object>(displayColumn))).Distinct().OrderBy(x => x).ToObjectArray(nullable);

                            range = validationListSheet.GetRange(2, validationListIndex, data.GetLength(0), 1);
                            range.Value2 = data;

                            if (data.GetLength(0) > 1)
                                range.Sort(range, XlSortOrder.xlAscending, Type.Missing, Type.Missing,
                                    XlSortOrder.xlAscending, Type.Missing, XlSortOrder.xlAscending,
                                    XlYesNoGuess.xlNo, Type.Missing, Type.Missing, XlSortOrientation.xlSortRows,
                                    XlSortMethod.xlPinYin, XlSortDataOption.xlSortNormal,
                                    XlSortDataOption.xlSortNormal, XlSortDataOption.xlSortNormal);

                            var address = "=" + validationListSheetName + "!" + range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1);

                            _nameManager.AddOrReplaceNamedRange(listName, address, validationListSheetName);
                            validationListIndex++;
                        }

                        if (!_validationLists.ContainsKey(header))
                            _validationLists.Add(header, listName);
                    }
                }
            }
            
            // Simple validation lists follow the same write, sort, name and map steps. Their
            // values come from GetSimpleValidationListData for the header.
            foreach (var listHeader in CurrentManagedSheet.SchemaInfo.GetSimpleValidationListHeaders())
            {
                var schema = CurrentManagedSheet.SchemaInfo.SchemaName;
                var table = CurrentManagedSheet.SchemaInfo.TableName;
                var header = listHeader;
                var data = CurrentManagedSheet.SchemaInfo.GetSimpleValidationListData(listHeader);
                // Here the name uses the sheet's own schema and table plus the header, instead of
                // a foreign-key target column.
                var listName = validationListSheetName.RemoveSpecialCharacters() + "_" + schema.RemoveSpecialCharacters() + "_" + table.RemoveSpecialCharacters() + "_" + header.RemoveSpecialCharacters();

                if (!_validationLists.ContainsValue(listName))
                {
                    var range = validationListSheet.GetRange(1, validationListIndex, 1, 1);
                    range.Value2 = schema + "." + table + "." + header;

                    range = validationListSheet.GetRange(2, validationListIndex, data.GetLength(0), 1);
                    range.Value2 = data;

                    if (data.GetLength(0) > 1)
                        range.Sort(range, XlSortOrder.xlAscending, Type.Missing, Type.Missing,
                            XlSortOrder.xlAscending, Type.Missing, XlSortOrder.xlAscending,
                            XlYesNoGuess.xlNo, Type.Missing, Type.Missing, XlSortOrientation.xlSortRows,
                            XlSortMethod.xlPinYin, XlSortDataOption.xlSortNormal,
                            XlSortDataOption.xlSortNormal, XlSortDataOption.xlSortNormal);

                    var address = "=" + validationListSheetName + "!" + range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1);

                    _nameManager.AddOrReplaceNamedRange(listName, address, validationListSheetName);
                    validationListIndex++;
                }

                if (!_validationLists.ContainsKey(listHeader))
                    _validationLists.Add(listHeader, listName);
            }

            // Boolean columns get their lists the same way, with values from GetBooleanListData.
            // Because this pass runs last, a header already mapped by an earlier pass keeps that
            // earlier list.
            foreach (var listHeader in CurrentManagedSheet.SchemaInfo.GetBooleanDataTypeHeaders())
            {
                var schema = CurrentManagedSheet.SchemaInfo.SchemaName;
                var table = CurrentManagedSheet.SchemaInfo.TableName;
                var header = listHeader;
                var data = CurrentManagedSheet.SchemaInfo.GetBooleanListData(listHeader);
                var listName = validationListSheetName.RemoveSpecialCharacters() + "_" + schema.RemoveSpecialCharacters() + "_" + table.RemoveSpecialCharacters() + "_" + header.RemoveSpecialCharacters();

                if (!_validationLists.ContainsValue(listName))
                {
                    var range = validationListSheet.GetRange(1, validationListIndex, 1, 1);
                    range.Value2 = schema + "." + table + "." + header;

                    range = validationListSheet.GetRange(2, validationListIndex, data.GetLength(0), 1);
                    range.Value2 = data;

                    if (data.GetLength(0) > 1)
                        range.Sort(range, XlSortOrder.xlAscending, Type.Missing, Type.Missing,
                            XlSortOrder.xlAscending, Type.Missing, XlSortOrder.xlAscending,
                            XlYesNoGuess.xlNo, Type.Missing, Type.Missing, XlSortOrientation.xlSortRows,
                            XlSortMethod.xlPinYin, XlSortDataOption.xlSortNormal,
                            XlSortDataOption.xlSortNormal, XlSortDataOption.xlSortNormal);

                    var address = "=" + validationListSheetName + "!" + range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1);

                    _nameManager.AddOrReplaceNamedRange(listName, address, validationListSheetName);
                    validationListIndex++;
                }

                if (!_validationLists.ContainsKey(listHeader))
                    _validationLists.Add(listHeader, listName);
            }

            // Publishes the header-to-list-name map on the managed sheet. This is the same
            // dictionary instance the controller holds, not a copy.
            CurrentManagedSheet.ValidationLists = _validationLists;
        }
    }
}
