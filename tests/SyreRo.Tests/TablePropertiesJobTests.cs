using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using SyreRo.Forms.TableProperties;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SyreRo.Tests
{
    public class TablePropertiesJobTests
    {
        // The add-in lets the owner of the table's schema edit table properties (PostgreSqlTableDataProvider.LoadTablePermissions),
        // so the tables live in a schema of the role's own.
        private const string Schema =
            "CREATE SCHEMA mdm; SET search_path TO mdm;" +
            "CREATE TABLE category (code varchar(10) PRIMARY KEY, label text);" +
            "INSERT INTO category VALUES ('A', 'Alpha'), ('B', 'Beta');" +
            "CREATE TABLE unit (code varchar(10) PRIMARY KEY);" +
            "CREATE TABLE item (id int PRIMARY KEY, name varchar(20) NOT NULL DEFAULT 'new', " +
            "category varchar(10) REFERENCES category(code), status varchar(10), price numeric(8,2), note text, unit varchar(10) REFERENCES unit(code));" +
            "COMMENT ON COLUMN item.price IS 'Unit price';" +
            "INSERT INTO item VALUES (1, 'one', 'A', 'open', 3), (2, 'two', 'B', 'closed', 1), (3, 'three', 'A', 'open', 2);";

        private static Excel.Worksheet Sheet => (Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;

        private static Excel.Range Cell(int row, int column) => (Excel.Range)Sheet.Cells[row, column];

        /// <summary>The sheet row (2..4) holding the item with this id (column B).</summary>
        private static int RowOf(int id) => Enumerable.Range(2, 3).First(r => Convert.ToInt32(Cell(r, 2).Value2) == id);

        /// <summary>The comment of a column of mdm.item, or of the table when column is 0.</summary>
        private static string Comment(PgJobHost pg, int column, string table = "mdm.item") =>
            (string)pg.Scalar(column == 0 ? $"SELECT obj_description('{table}'::regclass)" : $"SELECT col_description('{table}'::regclass, {column})");

        /// <summary>The items of a cell's in-cell dropdown (a list validation on a workbook name).</summary>
        private static string[] Dropdown(Excel.Range cell)
        {
            var list = Globals.ThisAddIn.Application.ActiveWorkbook.Names.Item(cell.Validation.Formula1.TrimStart('=')).RefersToRange;
            return ((object[,])list.Value2).Cast<object>().Select(Convert.ToString).Where(x => x != "").ToArray();
        }

        /// <summary>Types the values into the first empty row of a grid the user can add rows to.</summary>
        private static void Type(DataGridView grid, params object[] values)
        {
            // Mono's grid commits the empty row it starts editing when shown (EditOnEnter); Windows keeps it the new row
            var row = grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => !r.IsNewRow && r.Cells[0].Value == null) ?? grid.Rows[grid.Rows.Add()];
            for (int i = 0; i < values.Length; i++)
                row.Cells[i].Value = values[i];
        }

        private static DataGridViewRow RowOf(DataGridView grid, string column, string value) =>
            grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[column].Value == value);

        /// <summary>
        /// Clicks a ribbon button; the form of type T is filled by <paramref name="fill"/> (which presses its Save),
        /// message boxes get OK. Returns the message boxes seen.
        /// </summary>
        private static string[] Open<T>(RibbonControl button, Action<T> fill) where T : Form
        {
            var seen = new List<string>();
            using (var dialogs = new Dialogs(form =>
            {
                if (!(form is T dialog)) return DialogResult.OK;
                // what the form opens from here needs answers of its own: the answering timer does not re-enter
                using (var inner = new Dialogs(f => f == dialog ? DialogResult.None : DialogResult.OK))
                {
                    fill(dialog);
                    seen.AddRange(inner.Seen);
                }
                // a form its own button did not close is cancelled, so the test never hangs
                return dialog.DialogResult == DialogResult.None ? DialogResult.Cancel : DialogResult.None;
            }))
            {
                ((dynamic)button).PerformClick();
                return seen.Concat(dialogs.Seen).Where(x => x.Contains(": ")).ToArray();
            }
        }

        private static void Save(Form form) => PgJobHost.Control<Button>(form, "btnSave").PerformClick();

        [Fact]
        public void TablePropertiesAreStoredAsCommentsAndAppliedOnReload()
        {
            using (var pg = new PgJobHost("syrero_job_jprops_props", Schema))
            {
                pg.LoadTable("mdm.item");

                // Filters: status = open hides the closed item
                Open<TableFilterForm>(pg.Ribbon.btnTablePropertiesFilters, form =>
                {
                    Type(PgJobHost.Control<DataGridView>(form, "gridViewFilters"), "status", "is equal to", "open");
                    Save(form);
                });
                Assert.Equal("[{\"Key\":\"MDM_Filter\",\"Value\":\"open\"}]", Comment(pg, 4));
                Assert.True((bool)Cell(RowOf(2), 1).EntireRow.Hidden);
                Assert.False((bool)Cell(RowOf(1), 1).EntireRow.Hidden);

                // Sorting: price descending; the plain comment already on price is kept as a description
                Open<TableSortingForm>(pg.Ribbon.btnTablePropertiesSorting, form =>
                {
                    Type(PgJobHost.Control<DataGridView>(form, "gridViewSorting"), "price", "DESC");
                    Save(form);
                });
                Assert.Equal("[{\"Key\":\"MS_Description\",\"Value\":\"Unit price\"},{\"Key\":\"MDM_Sort\",\"Value\":\"DESC;1\"}]", Comment(pg, 5));
                Assert.Equal(new object[] { 1, 3, 2 }, Enumerable.Range(2, 3).Select(r => (object)Convert.ToInt32(Cell(r, 2).Value2)));

                // Display Settings: column and table display names, a hidden column
                Open<TableDisplaySettingsForm>(pg.Ribbon.btnTablePropertiesDisplaySettings, form =>
                {
                    var grid = PgJobHost.Control<DataGridView>(form, "gridViewColumnDisplaySettings");
                    RowOf(grid, "ColumnName", "name").Cells["ColumnDisplayName"].Value = "Item Name";
                    RowOf(grid, "ColumnName", "note").Cells["IsHidden"].Value = true;
                    PgJobHost.Control<TextBox>(form, "tbTableDisplayName").Text = "Items";
                    Save(form);
                });
                Assert.Equal("[{\"Key\":\"MDM_DisplayName\",\"Value\":\"Item Name\"}]", Comment(pg, 2));
                Assert.Equal("[{\"Key\":\"MDM_IsHidden\",\"Value\":\"1\"}]", Comment(pg, 6));
                Assert.Equal("[{\"Key\":\"MDM_DisplayName\",\"Value\":\"Items\"}]", Comment(pg, 0));
                Assert.Equal("Item Name", Cell(1, 3).Value2);
                Assert.True((bool)Cell(1, 7).EntireColumn.Hidden);

                // Table Reference Lists: category shows the label of the referenced row
                Open<TableReferenceSettingsForm>(pg.Ribbon.btnTablePropertiesTableReferenceSettings, form =>
                {
                    PgJobHost.Control<DataGridView>(form, "gridViewReferenceDisplaySettings")["AdditionalDisplayColumnName", 0].Value = "label";
                    Save(form);
                });
                Assert.Equal("[{\"Key\":\"MDM_FK_DISPLAY\",\"Value\":\"label\"}]", Comment(pg, 1, "mdm.category"));
                Assert.Equal("{A} Alpha", Cell(RowOf(1), 4).Value2);
                Assert.Equal(new[] { "{A} Alpha", "{B} Beta", "NULL" }, Dropdown(Cell(2, 4)));

                // Simple Lists: status gets a dropdown of its list, sorted, with NULL for the nullable column
                Open<TableSimpleListSettingsForm>(pg.Ribbon.btnTablePropertiesSimpleListSettings, form =>
                {
                    RowOf(PgJobHost.Control<DataGridView>(form, "gridViewSimpleListSettings"), "ColumnName", "status").Cells["ListValues"].Value = "open;closed;hold";
                    Save(form);
                });
                Assert.Equal("[{\"Key\":\"MDM_Filter\",\"Value\":\"open\"},{\"Key\":\"MDM_SimpleValidationList\",\"Value\":\"open;closed;hold\"}]", Comment(pg, 4));
                Assert.Equal(new[] { "closed", "hold", "NULL", "open" }, Dropdown(Cell(2, 5)));

                // Freeze Column: the menu lists the first five columns; freezing at name splits after sheet column B (A is the hidden internal key)
                var freeze = pg.Ribbon.menuTablePropertiesFreezePane.Items.Cast<RibbonCheckBox>().First(x => x.Label == "name");
                using (new Dialogs(form => DialogResult.OK))
                    freeze.PerformClick();
                Assert.Equal("[{\"Key\":\"MDM_DisplayName\",\"Value\":\"Item Name\"},{\"Key\":\"MDM_FreezePanes\",\"Value\":\"1\"}]", Comment(pg, 2));
                Assert.True(Globals.ThisAddIn.Application.ActiveWindow.FreezePanes);
                Assert.Equal(2, Globals.ThisAddIn.Application.ActiveWindow.SplitColumn);
                Assert.Equal("Item Name", pg.Ribbon.menuTablePropertiesFreezePane.Items.Cast<RibbonCheckBox>().Single(x => x.Checked).Label);
            }
        }

        [Fact]
        public void ASaveTheServerFailsKeepsEachDialogOpenWithItsEdits()
        {
            using (var pg = new PgJobHost("syrero_job_jprops_failed", Schema))
            {
                pg.LoadTable("mdm.item");
                var results = new List<DialogResult>();
                // the server drops the add-in's sessions and takes no new ones while Save runs
                void SaveOffline(Form form)
                {
                    PgJobHost.Execute("postgres", "postgres", $"ALTER DATABASE {pg.Database} ALLOW_CONNECTIONS false",
                        $"SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = '{pg.Database}'");
                    Save(form);
                    results.Add(form.DialogResult);
                    PgJobHost.Execute("postgres", "postgres", $"ALTER DATABASE {pg.Database} ALLOW_CONNECTIONS true");
                    Npgsql.NpgsqlConnection.ClearAllPools();
                }

                Open<TableFilterForm>(pg.Ribbon.btnTablePropertiesFilters, form => { Type(PgJobHost.Control<DataGridView>(form, "gridViewFilters"), "status", "is equal to", "open"); SaveOffline(form); });
                Open<TableSortingForm>(pg.Ribbon.btnTablePropertiesSorting, form => { Type(PgJobHost.Control<DataGridView>(form, "gridViewSorting"), "price", "DESC"); SaveOffline(form); });
                Open<TableDisplaySettingsForm>(pg.Ribbon.btnTablePropertiesDisplaySettings, form => { PgJobHost.Control<TextBox>(form, "tbTableDisplayName").Text = "Items"; SaveOffline(form); });
                Open<TableReferenceSettingsForm>(pg.Ribbon.btnTablePropertiesTableReferenceSettings, form => { PgJobHost.Control<DataGridView>(form, "gridViewReferenceDisplaySettings")["AdditionalDisplayColumnName", 0].Value = "label"; SaveOffline(form); });
                Open<TableSimpleListSettingsForm>(pg.Ribbon.btnTablePropertiesSimpleListSettings, form => { RowOf(PgJobHost.Control<DataGridView>(form, "gridViewSimpleListSettings"), "ColumnName", "status").Cells["ListValues"].Value = "open;closed"; SaveOffline(form); });
                Assert.Equal(Enumerable.Repeat(DialogResult.None, 5), results);
            }
        }

        [Fact]
        public void FilterFormReadsBackStoredFiltersChecksCriteriaAndRemovesOnlyItsOwnProperty()
        {
            using (var pg = new PgJobHost("syrero_job_jprops_filter", Schema +
                "COMMENT ON COLUMN item.status IS '[{\"Key\":\"MDM_Filter\",\"Value\":\"%pe%\"},{\"Key\":\"MDM_SimpleValidationList\",\"Value\":\"open;closed\"}]';"))
            {
                pg.LoadTable("mdm.item");
                Assert.True((bool)Cell(RowOf(2), 1).EntireRow.Hidden);

                // the stored "%pe%" reads back as "contains pe"; a number column refuses text and nothing is stored
                object[] shown = null;
                var messages = Open<TableFilterForm>(pg.Ribbon.btnTablePropertiesFilters, form =>
                {
                    var grid = PgJobHost.Control<DataGridView>(form, "gridViewFilters");
                    shown = grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray();
                    Type(grid, "price", "is greater than", "abc");
                    Save(form);
                });
                Assert.Equal(new object[] { "status", "contains", "pe" }, shown);
                Assert.Equal(new[] { "Invalid Filter: Invalid filter (abc) for column price." }, messages);
                Assert.Equal("Unit price", Comment(pg, 5));

                // removing the status row and filtering price > 1 instead: only MDM_Filter leaves status's comment
                Open<TableFilterForm>(pg.Ribbon.btnTablePropertiesFilters, form =>
                {
                    var grid = PgJobHost.Control<DataGridView>(form, "gridViewFilters");
                    grid.Rows.RemoveAt(0);
                    Type(grid, "price", "is greater than", "1");
                    Save(form);
                });
                Assert.Equal("[{\"Key\":\"MDM_SimpleValidationList\",\"Value\":\"open;closed\"}]", Comment(pg, 4));
                Assert.Equal("[{\"Key\":\"MS_Description\",\"Value\":\"Unit price\"},{\"Key\":\"MDM_Filter\",\"Value\":\">1\"}]", Comment(pg, 5));
                Assert.Equal(new[] { false, true, false }, new[] { 1, 2, 3 }.Select(id => (bool)Cell(RowOf(id), 1).EntireRow.Hidden));
            }
        }
    }
}
