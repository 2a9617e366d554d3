/*
 * Drives the add-in's data jobs end to end against a throwaway PostgreSQL database. Each test
 * opens a PgJobHost with the shared Schema and loads a table into the active sheet, through the
 * ribbon or the table selector. It then types into cells, presses ribbon buttons, and checks both
 * the sheet and the database through Scalar queries. Dialogs raised by a job are answered inside a
 * Dialogs scope whose callback returns the result to press. Answer logs each dialog and presses OK
 * unless told otherwise, while FillPreload, DropAtEnd and EditInDataForm work particular forms the
 * way a user would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SyreRo.Forms;
using SyreRo.Model;
using Xunit;
using Xunit.Abstractions;
using Excel = Microsoft.Office.Interop.Excel;

namespace SyreRo.Tests
{
    /// <summary>Jobs 5-8: load a table, refresh, edit and save (Data Form too), delete rows.</summary>
    public class DataJobTests
    {
        /// <summary>
        /// Each test uses its own database name, so every test starts from these rows. item carries
        /// a unique sku, a NOT NULL name with a default, a foreign key to category, a numeric(8,2)
        /// price and column comments that set a description, a hidden column and a dropdown list;
        /// lot puts its key in its second column.
        /// </summary>
        private const string Schema =
            "CREATE TABLE category (code varchar(10) PRIMARY KEY, label text NOT NULL);" +
            "INSERT INTO category VALUES ('A', 'Alpha'), ('B', 'Beta');" +
            "CREATE TABLE item (id int PRIMARY KEY, sku varchar(8) NOT NULL, name varchar(20) NOT NULL DEFAULT 'new', " +
            "category varchar(10) REFERENCES category(code), price numeric(8,2), note text, size varchar(2));" +
            "CREATE UNIQUE INDEX item_sku ON item(sku);" +
            "COMMENT ON COLUMN item.name IS '[{\"Key\":\"MDM_Description\",\"Value\":\"Item name\"}]';" +
            "COMMENT ON COLUMN item.note IS '[{\"Key\":\"MDM_IsHidden\",\"Value\":\"1\"}]';" +
            "COMMENT ON COLUMN item.size IS '[{\"Key\":\"MDM_SimpleValidationList\",\"Value\":\"S;M;L\"}]';" +
            "INSERT INTO item VALUES (1, 'S1', 'one', 'A', 1.5, 'x', 'M'), (2, 'S2', 'two', 'B', 2, NULL, NULL), (3, 'S3', 'three', NULL, NULL, NULL, NULL);" +
            "CREATE TABLE lot (qty int, code varchar(10) PRIMARY KEY, ready timetz); INSERT INTO lot VALUES (5, '07', '10:00+00'), (6, '08', '10:00+00');";

        /// <summary>
        /// Receives one line per dialog answered, so a failing run shows which windows the job
        /// raised.
        /// </summary>
        private readonly ITestOutputHelper _out;
        public DataJobTests(ITestOutputHelper output) { _out = output; }

        /// <summary>
        /// Every helper below reads whichever sheet is active, so after a second LoadTable they
        /// read the newly loaded table.
        /// </summary>
        private static Excel.Worksheet Sheet => (Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
        /// <summary>
        /// Row and column are 1-based as in Excel; column 1 is the internal key column that the
        /// add-in puts before the table's columns.
        /// </summary>
        private static Excel.Range Cell(int row, int column) => (Excel.Range)Sheet.Cells[row, column];
        /// <summary>
        /// Value2 returns numbers as double, so a key typed as 4 reads back as "4" and a price of
        /// 1.5 as "1.5".
        /// </summary>
        private static string Text(int row, int column) => Convert.ToString(Cell(row, column).Value2);
        /// <summary>
        /// Eight columns cover item's internal key column plus its seven table columns; narrower
        /// tables are cut with Take.
        /// </summary>
        private static string[] Row(int row) => Enumerable.Range(1, 8).Select(c => Text(row, c)).ToArray();
        /// <summary>
        /// Searches sheet rows 2 to 21 for the id in column B, because a refresh or save may
        /// reorder the rows; First throws when no row matches, which fails the test.
        /// </summary>
        private static string[] RowWithId(string id) => Row(Enumerable.Range(2, 20).First(r => Text(r, 2) == id));

        /// <summary>
        /// Writes the dialog's title and message to the test output and presses the given button,
        /// OK by default and Yes where a delete asks for confirmation.
        /// </summary>
        private DialogResult Answer(Form form, DialogResult result = DialogResult.OK)
        {
            _out.WriteLine("dialog: " + form.Text + " " + Dialogs.MessageOf(form));
            return result;
        }

        /// <summary>
        /// After the load, column A holds the internal key, which mirrors id, and database NULLs
        /// appear as the text "NULL". The note column is hidden by its MDM_IsHidden comment, and
        /// the MDM_Description value becomes the header cell's comment.
        /// </summary>
        [Fact]
        public void DoubleClickLoadsTheTableIntoTheSheet()
        {
            using (var pg = new PgJobHost("syrero_job_jdata_load", Schema))
            {
                pg.LoadTable("public.item", f => Answer(f));

                Assert.Equal(new[] { "MDM_InternalKey", "id", "sku", "name", "category", "price", "note", "size" }, Row(1));
                Assert.Equal(new[] { "1", "1", "S1", "one", "A", "1.5", "x", "M" }, Row(2));
                Assert.Equal(new[] { "3", "3", "S3", "three", "NULL", "NULL", "NULL", "NULL" }, Row(4));
                // Only the three stored rows are loaded, so the first row below them stays empty.
                Assert.Null(Cell(5, 2).Value2);
                Assert.True((bool)Cell(1, 1).EntireColumn.Hidden);
                Assert.True((bool)Cell(1, 7).EntireColumn.Hidden);
                Assert.False((bool)Cell(1, 4).EntireColumn.Hidden);
                Assert.Contains("Item name", Cell(1, 4).Comment.Text());
            }
        }

        /// <summary>
        /// The filter keeps only record 2. Record 1 fails price &gt; 1.8 with 1.5, and record 3
        /// fails both the price test and "category is not blank". Unchecking name and dropping sku
        /// at the end gives the column order checked below.
        /// </summary>
        [Fact]
        public void PreloadFilterLoadsTheChosenRowsAndColumns()
        {
            using (var pg = new PgJobHost("syrero_job_jdata_preload", Schema))
            {
                // Tree nodes are keyed "database.schema.table"; Find with searchAllChildren true
                // searches below the server and database levels.
                var selector = (DatabaseTableSelector)ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Control;
                var tree = PgJobHost.Control<TreeView>(selector, "treeItems");
                tree.SelectedNode = tree.Nodes.Find(pg.Database + ".public.item", true)[0];
                PreloadFilterForm form = null;
                // The form is captured into the outer variable so its WhereClause can be read
                // after it has closed. The row strings come in groups of three: column, action and
                // criteria; "is not blank" takes no criteria, so its third entry is null.
                using (new Dialogs(f => f is PreloadFilterForm p ? FillPreload(form = DropAtEnd(p, "sku"), new[] { "name" }, "price", "is greater than", "1.8", "sku", "starts with", "S", "category", "is not blank", null) : Answer(f)))
                    PgJobHost.Control<ToolStripMenuItem>(selector, "preloadFilterToolStripMenuItem").PerformClick();

                // Conditions are joined with AND in grid order. Only conditions with a value take
                // a parameter, numbered from @param0, so "is not blank" becomes IS NOT NULL with
                // no parameter.
                Assert.Equal(" WHERE (\"price\" > @param0) AND (\"sku\" LIKE @param1) AND (\"category\" IS NOT NULL)", form.WhereClause);
                // The price criterion is parsed into a decimal to match the numeric column;
                // "starts with" appends % to the text, turning S into S%.
                Assert.Equal(new object[] { 1.8m, "S%" }, new[] { form.WhereClauseParameters["@param0"], form.WhereClauseParameters["@param1"] });
                // sku, dropped on the empty space below the last column, comes last
                Assert.Equal(new[] { "MDM_InternalKey", "id", "category", "price", "note", "size", "sku", null }, Row(1));
                Assert.Equal(new[] { "2", "2", "B", "2", "NULL", "NULL", "S2", null }, Row(2));
                Assert.Null(Cell(3, 2).Value2);

                // above the row threshold the load asks for a preload filter itself
                var threshold = ApplicationConfig.PreloadFilterRowCountThreshold;
                // category holds two rows, so lowering the threshold to 2 makes its load open the
                // preload filter without the menu; finally puts the setting back even when the
                // load throws.
                ApplicationConfig.PreloadFilterRowCountThreshold = 2;
                try
                {
                    // The empty uncheck array keeps every column; the single condition keeps only
                    // code B.
                    pg.LoadTable("public.category", f => f is PreloadFilterForm p ? FillPreload(p, new string[0], "code", "is equal to", "B") : Answer(f));
                }
                finally
                {
                    ApplicationConfig.PreloadFilterRowCountThreshold = threshold;
                }

                // Row reads eight cells, but category fills only the key column and its two
                // columns, so the rest are cut off.
                Assert.Equal(new[] { "MDM_InternalKey", "code", "label" }, Row(1).Take(3));
                Assert.Equal(new[] { "B", "B", "Beta" }, Row(2).Take(3));
                Assert.Null(Cell(3, 2).Value2);
            }
        }

        /// <summary>Drags a column of the form's column tree onto the empty space below its last node and drops it there.</summary>
        private static PreloadFilterForm DropAtEnd(PreloadFilterForm form, string name)
        {
            // The drop point lies 10 pixels from the left and 5 above the bottom of the client
            // area, converted to screen coordinates as real drag events carry them.
            var tree = PgJobHost.Control<TreeView>(form, "tvColumns");
            var point = tree.PointToScreen(new System.Drawing.Point(10, tree.ClientSize.Height - 5));
            // The DataObject wraps the node found by its key, which is the column name; allowed
            // effect Move, current effect None.
            var drag = new DragEventArgs(new DataObject(tree.Nodes[name]), 0, point.X, point.Y, DragDropEffects.Move, DragDropEffects.None);
            // OnDragEnter and OnDragDrop are protected members of Control, so reflection calls
            // them in the order a real drag raises them. Both get the same args object, so an
            // effect set on enter is seen by drop.
            foreach (var step in new[] { "OnDragEnter", "OnDragDrop" })
                typeof(Control).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { drag });
            return form;
        }

        /// <summary>Picks column, action and criteria of WHERE rows as a user does, unchecks columns, presses Load Data.</summary>
        private static DialogResult FillPreload(PreloadFilterForm form, string[] uncheck, params string[] rows)
        {
            // Rows in the grid are filled in order, so the grid must start empty for row index and
            // new row to match.
            var grid = PgJobHost.Control<DataGridView>(form, "gridRowFilter");
            // rows.Length must be a multiple of three; nine strings fill grid rows 0 to 2.
            for (int row = 0; row * 3 < rows.Length; row++)
            {
                grid.Rows.Add();
                for (int column = 0; column < 3; column++)
                {
                    // Making the cell current lets it open its editor. A combo cell gets the pick
                    // through SelectedItem, a text cell through Text, and a cell that opens no
                    // editor is left as it is.
                    grid.CurrentCell = grid[column, row];
                    if (grid.EditingControl is ComboBox box)
                        box.SelectedItem = rows[row * 3 + column];
                    else if (grid.EditingControl != null)
                        grid.EditingControl.Text = rows[row * 3 + column];
                    // what the form's CurrentCellDirtyStateChanged does once a pick makes the cell dirty (Mono raises no such event)
                    grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            }

            // Ends the edit still open in the last cell, so its value is in the grid before Load
            // Data reads it.
            grid.EndEdit();

            // Each unchecked column node leaves that column out of the load.
            foreach (var name in uncheck)
                PgJobHost.Control<TreeView>(form, "tvColumns").Nodes[name].Checked = false;
            PgJobHost.Control<Button>(form, "btnLoadData").PerformClick();
            return DialogResult.None;
        }

        /// <summary>
        /// The database changes behind the loaded sheet; Refresh must show the update of record 2
        /// and the new record 4, whose name comes from the column default 'new'.
        /// </summary>
        [Fact]
        public void RefreshShowsTheDatabaseState()
        {
            using (var pg = new PgJobHost("syrero_job_jdata_refresh", Schema))
            {
                pg.LoadTable("public.item");
                PgJobHost.Execute(pg.Database, pg.Database, "UPDATE item SET name = 'changed' WHERE id = 2", "INSERT INTO item (id, sku) VALUES (4, 'S4')");

                using (new Dialogs(f => Answer(f)))
                    pg.Ribbon.btnRefresh.PerformClick();

                // RowWithId is used because the refreshed rows need not keep their former order.
                Assert.Equal("changed", RowWithId("2")[3]);
                Assert.Equal(new[] { "4", "4", "S4", "new" }, RowWithId("4").Take(4));
            }
        }

        /// <summary>
        /// A row typed below the table is a new record: the sheet fills the name default and marks
        /// its internal key &lt;NEW&gt;. The category cell gets a list validation built from the
        /// foreign key, and after a successful save the key cell shows the stored key.
        /// </summary>
        [Fact]
        public void EditedAndNewRowsAreSaved()
        {
            using (var pg = new PgJobHost("syrero_job_jdata_save", Schema))
            {
                pg.LoadTable("public.item");
                // Row 5 is the first empty row under the three loaded records.
                Cell(5, 2).Value2 = 4;
                Cell(5, 3).Value2 = "S4";
                Assert.Equal("new", Text(5, 4));
                Assert.Equal("<NEW>", Text(5, 1));
                // A formula starting with "=" means the dropdown reads its entries from a range
                // rather than from a fixed list.
                Assert.StartsWith("=", Cell(5, 5).Validation.Formula1);
                Cell(5, 5).Value2 = "B";
                Cell(2, 4).Value2 = "uno";

                // the empty price is refused by the database; the edits are kept for the next Save
                var seen = new List<string>();
                using (new Dialogs(f => { seen.Add(Dialogs.MessageOf(f)); return Answer(f); }))
                    pg.Ribbon.btnSave.PerformClick();
                Assert.Contains(seen, x => x != null && x.Contains("numeric"));
                // The failed save inserted nothing: the table still holds its three rows.
                Assert.Equal(3L, pg.Scalar("SELECT count(*) FROM item"));

                Cell(5, 6).Value2 = 4.25;
                using (new Dialogs(f => Answer(f)))
                    pg.Ribbon.btnSave.PerformClick();

                Assert.Equal("uno", pg.Scalar("SELECT name FROM item WHERE id = 1"));
                Assert.Equal("S4|new|B|4.25", pg.Scalar("SELECT concat_ws('|', sku, name, category, price) FROM item WHERE id = 4"));
                // After the save the internal key cell changes from <NEW> to the stored key 4.
                Assert.Equal("4", Text(5, 1));

                // a part of the dropdown list is no entry of it
                Cell(Enumerable.Range(2, 4).First(r => Text(r, 2) == "2"), 8).Value2 = "S;";
                // "S;" is in neither of the entries S, M or L of the size list.
                using (new Dialogs(f => Answer(f)))
                    pg.Ribbon.btnSave.PerformClick();
                // coalesce turns NULL into '-', so this shows that the size of record 2 is still
                // NULL after the save.
                Assert.Equal("-", pg.Scalar("SELECT coalesce(size, '-') FROM item WHERE id = 2"));
            }
        }

        /// <summary>
        /// Selecting the name cell of record 2 makes the Data Form open on that record.
        /// EditInDataForm changes it and adds record 4, and Save then writes both edits.
        /// </summary>
        [Fact]
        public void DataFormEditsAreSaved()
        {
            using (var pg = new PgJobHost("syrero_job_jdata_dataform", Schema))
            {
                pg.LoadTable("public.item");
                Cell(3, 4).Select();
                using (new Dialogs(f => f is Excel.DataForm d ? EditInDataForm(d) : Answer(f)))
                    pg.Ribbon.btnDataForm.PerformClick();
                using (new Dialogs(f => Answer(f)))
                    pg.Ribbon.btnSave.PerformClick();

                Assert.Equal("deux", pg.Scalar("SELECT name FROM item WHERE id = 2"));
                // The stored price 3 comes back as 3.00 from numeric(8,2), and name takes its
                // default 'new' because the form left it empty.
                Assert.Equal("S4|new|A|3.00", pg.Scalar("SELECT concat_ws('|', sku, name, category, price) FROM item WHERE id = 4"));
            }
        }

        /// <summary>Changes the shown row, then fills a new record, and closes the form.</summary>
        private static DialogResult EditInDataForm(Excel.DataForm form)
        {
            // SetField acts on the record the form shows, here the one behind the selected cell.
            form.SetField("name", "deux");
            form.NewRecord();
            // Each entry is "field=value" split on '=', so a value must not contain '='.
            foreach (var field in new[] { "id=4", "sku=S4", "category=A", "price=3" })
                form.SetField(field.Split('=')[0], field.Split('=')[1]);
            return DialogResult.Cancel;
        }

        /// <summary>
        /// B3 is the key cell of record 2, the second loaded row; Yes confirms the delete.
        /// </summary>
        [Fact]
        public void DeleteRemovesTheSelectedRows()
        {
            using (var pg = new PgJobHost("syrero_job_jdata_delete", Schema))
            {
                pg.LoadTable("public.item");
                Sheet.Range["B3"].Select();
                using (new Dialogs(f => Answer(f, DialogResult.Yes)))
                    pg.Ribbon.btnDelete.PerformClick();
                Assert.Equal(2L, pg.Scalar("SELECT count(*) FROM item"));

                // an edit is saved first; the reload moves the updated record 1 below record 3
                Cell(2, 4).Value2 = "uno";
                Sheet.Range["B3"].Select();
                using (new Dialogs(f => Answer(f, DialogResult.Yes)))
                    pg.Ribbon.btnDelete.PerformClick();

                // Record 3 was deleted in the second round, and record 1 kept the name edit saved
                // before it.
                Assert.Equal("1|uno", pg.Scalar("SELECT string_agg(id || '|' || name, ',') FROM item"));
                // Only record 1 is left on the reloaded sheet, in the first data row.
                Assert.Equal(new[] { "1", "1", "S1" }, Row(2).Take(3));
                Assert.Null(Cell(3, 2).Value2);
            }
        }

        /// <summary>
        /// In lot the key code is sheet column C, after qty in column B, so rows must be found by
        /// that column and not by the first table column.
        /// </summary>
        [Fact]
        public void SaveAndDeleteFindTheRowByAKeyThatIsNotTheFirstColumn()
        {
            using (var pg = new PgJobHost("syrero_job_jdata_keylast", Schema))
            {
                pg.LoadTable("public.lot");
                Cell(2, 2).Value2 = 9;
                // Excel stores a time as a fraction of a day, so 0.5 is 12:00, which the timetz
                // column stores as 12:00:00+00.
                Cell(2, 4).Value2 = 0.5;
                using (new Dialogs(f => Answer(f)))
                    pg.Ribbon.btnSave.PerformClick();
                Assert.Equal("9|12:00:00+00", pg.Scalar("SELECT concat_ws('|', qty, ready) FROM lot WHERE code = '07'"));

                // Finds the row whose code in column C is 08 among rows 2 and 3 and selects its B
                // cell.
                Sheet.Range["B" + Enumerable.Range(2, 2).First(r => Text(r, 3) == "08")].Select();
                using (new Dialogs(f => Answer(f, DialogResult.Yes)))
                    pg.Ribbon.btnDelete.PerformClick();
                Assert.Equal("07", pg.Scalar("SELECT string_agg(code, ',') FROM lot"));
            }
        }

        /// <summary>
        /// Row 5 reuses key 1 and types the text NULL into price; row 6 has only an id, so sku and
        /// name are empty. Neither row is stored by the first save.
        /// </summary>
        [Fact]
        public void SaveRejectsADuplicateKeyAndAnEmptyNotNullCell()
        {
            using (var pg = new PgJobHost("syrero_job_jdata_reject", Schema))
            {
                pg.LoadTable("public.item");
                Cell(5, 2).Value2 = 1;
                Cell(5, 3).Value2 = "S5";
                Cell(5, 5).Value2 = "A";
                Cell(5, 6).Value2 = "NULL";
                Cell(6, 2).Value2 = 6;
                using (new Dialogs(f => Answer(f)))
                    pg.Ribbon.btnSave.PerformClick();

                Assert.Equal(3L, pg.Scalar("SELECT count(*) FROM item"));
                // The duplicate key is marked on its key cell, with the error fill and an
                // explanatory comment.
                Assert.Equal(ExcelColors.ColorErrorOle, (int)Cell(5, 2).Interior.Color);
                Assert.Equal("Primary key constraint violated.", Cell(5, 2).Comment.Text());

                // with the key mended the valid row is stored; with empty cells saved as NULL the empty NOT NULL cell is marked
                Cell(5, 2).Value2 = 5;
                // The setting is reset in finally so later tests run with the default, where empty
                // cells are not saved as NULL.
                ApplicationConfig.SaveEmptyValueAsNullWhenPossible = true;
                try
                {
                    using (new Dialogs(f => Answer(f)))
                        pg.Ribbon.btnSave.PerformClick();
                }
                finally
                {
                    ApplicationConfig.SaveEmptyValueAsNullWhenPossible = false;
                }

                Assert.Equal("S5", pg.Scalar("SELECT sku FROM item WHERE id = 5"));
                // Record 6 is still refused, now because its empty sku would be NULL.
                Assert.Equal(0L, pg.Scalar("SELECT count(*) FROM item WHERE id = 6"));
                // Column 3 is sku, which is NOT NULL, so it is the cell marked.
                Assert.Equal(ExcelColors.ColorErrorOle, (int)Cell(6, 3).Interior.Color);
                Assert.Equal("Value cannot be empty.", Cell(6, 3).Comment.Text());
            }
        }

        /// <summary>
        /// row1 to row3 are the sheet rows of records 1 to 3. The first save trips the unique index
        /// item_sku; after that is mended, four more cells each break their own column rule and
        /// each gets its own comment.
        /// </summary>
        [Fact]
        public void SaveMarksEachCellThatBreaksAColumnRule()
        {
            using (var pg = new PgJobHost("syrero_job_jdata_rules", Schema))
            {
                pg.LoadTable("public.item");
                const int row1 = 2, row2 = 3, row3 = 4;
                Cell(row2, 3).Value2 = "S1";
                using (new Dialogs(f => Answer(f)))
                    pg.Ribbon.btnSave.PerformClick();
                // S1 already belongs to record 1, so the unique index on sku is violated.
                Assert.Equal("Unique index constraint violated.", Cell(row2, 3).Comment.Text());

                Cell(row2, 3).Value2 = "S2";
                Cell(row1, 6).Value2 = "abc";
                Cell(row3, 3).Value2 = "TOOLONGSKU";
                Cell(row1, 5).Value2 = "Z";
                Cell(row2, 8).Value2 = "XL";
                using (new Dialogs(f => Answer(f)))
                    pg.Ribbon.btnSave.PerformClick();

                // "abc" cannot be read as a decimal for the numeric price.
                Assert.Equal("Cell should contain a value with data type: Decimal", Cell(row1, 6).Comment.Text());
                // TOOLONGSKU has 10 characters against varchar(8).
                Assert.Equal("Maximum length is 8.", Cell(row3, 3).Comment.Text());
                // Z is no category code, so it is not in the list built from the foreign key.
                Assert.Equal("Entered value is not found in dropdown.", Cell(row1, 5).Comment.Text());
                Assert.Equal("Entered value is not found in dropdown.", Cell(row2, 8).Comment.Text());
                Assert.Equal(ExcelColors.ColorErrorOle, (int)Cell(row2, 8).Interior.Color);
                // No edit reached the database: every row is as loaded, with price 1.5 read back
                // as 1.50. concat_ws drops NULLs, so record 3 shows only id and sku.
                Assert.Equal("1|S1|A|1.50;2|S2|B|2.00;3|S3", pg.Scalar("SELECT string_agg(concat_ws('|', id, sku, category, price), ';' ORDER BY id) FROM item"));
            }
        }
    }
}
