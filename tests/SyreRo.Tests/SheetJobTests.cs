/*
 * Integration tests that run the add-in against a throwaway PostgreSQL database. Each test opens a
 * PgJobHost that drops and recreates the database "syrero_job_jsheet" from a schema script, starts
 * the add-in and connects. The test then loads a table into a sheet, drives selections, cell edits
 * and ribbon controls as a user would, and checks validation lists, hidden rows, navigation
 * results and which ribbon controls are enabled. The tests reuse one database name, so they depend
 * on the assembly's serial test execution. Dialogs raised during an action are answered through
 * Answer, which records them so that the test can assert that none appeared.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SyreRo.Tests
{
    /// <summary>
    /// Jobs on a loaded sheet: dropdowns and the Dropdown Helper, Refresh Dropdowns, Filter by Selection,
    /// Clear all Filters, navigation to a referencing table, and the ribbon/workbook events.
    /// customer has a two-column foreign key (country, city) to city, city a one-column key to country,
    /// customer.status a simple list (column comment).
    /// </summary>
    public class SheetJobTests
    {
        /// <summary>
        /// Seed data gives three customer rows in sheet rows 2 to 4: Ann (DK, Aarhus, new), Bob
        /// (NO, Oslo, active) and Cid (DK, Odense, new). The (country, city) key lets a row's
        /// country narrow its city list.
        /// </summary>
        private const string Schema =
            "CREATE TABLE country (code varchar(2) PRIMARY KEY, name varchar(30));" +
            "CREATE TABLE city (country varchar(2) REFERENCES country(code), name varchar(20), PRIMARY KEY (country, name));" +
            "CREATE TABLE customer (id int PRIMARY KEY, name varchar(30) NOT NULL, country varchar(2), city varchar(20), status varchar(10), " +
            "FOREIGN KEY (country, city) REFERENCES city(country, name));" +
            "COMMENT ON COLUMN customer.status IS '[{\"Key\":\"MDM_SimpleValidationList\",\"Value\":\"new;active;closed\"}]';" +
            "INSERT INTO country VALUES ('DK','Denmark'),('NO','Norway');" +
            "INSERT INTO city VALUES ('DK','Aarhus'),('DK','Odense'),('NO','Bergen'),('NO','Oslo');" +
            "INSERT INTO customer VALUES (1,'Ann','DK','Aarhus','new'),(2,'Bob','NO','Oslo','active'),(3,'Cid','DK','Odense','new');";

        // Sheet columns: A internal key, B id, C name, D country, E city, F status
        private readonly List<string> _dialogs = new List<string>();

        /// <summary>
        /// xUnit creates a new class instance for every test, so _dialogs starts empty in each one.
        /// </summary>
        private DialogResult Answer(Form form)
        {
            // For a dialog that is not a message box, MessageOf returns null, so the entry is just
            // the caption followed by ": ".
            _dialogs.Add(form.Text + ": " + Dialogs.MessageOf(form));
            return DialogResult.OK;
        }

        /// <summary>
        /// The "public." prefix makes the node key Database.public.table, which LoadTable looks up
        /// in the selector tree. The tests use the entry GetSettings returns after the load as the
        /// loaded sheet's entry.
        /// </summary>
        private ManagedSheetEntry Load(PgJobHost pg, string table)
        {
            pg.LoadTable("public." + table, Answer);
            return ManagedSheetManager.GetSettings();
        }

        /// <summary>
        /// Formula1 is either "=" followed by a workbook name holding the list, or an inline
        /// comma-separated list such as "NULL,Bergen,Oslo".
        /// </summary>
        private static string ListOf(Excel.Range cell) => cell.Validation.Formula1;

        /// <summary>
        /// Enumerable.Range(2, 3) yields rows 2, 3 and 4, the three customer rows. The result is
        /// the names (column C) of the rows that are hidden.
        /// </summary>
        private static List<string> HiddenRows(Excel.Worksheet sheet) => Enumerable.Range(2, 3).Where(r => (bool)sheet.Rows[r].Hidden).Select(r => (string)sheet.Cells[r, 3].Value2).ToList();

        [Fact]
        public void DropdownsNarrowByRowAndTheDropdownHelperWritesThePickedValueAndRefreshDropdownsReloadsTheLists()
        {
            using (var pg = new PgJobHost("syrero_job_jsheet", Schema))
            {
                var customer = Load(pg, "customer");
                var sheet = customer.Sheet;
                // Status is a simple list from the column comment, so its validation points at a
                // named range rather than an inline list.
                Assert.Equal("=" + customer.ValidationLists["status"], ListOf(sheet.Cells[2, 6]));
                var pane = ApplicationState.TaskPanes.TaskPaneDropdownHelper;
                var values = PgJobHost.Control<ListBox>(pane.Control, "lbValues");

                // the toggle starts on ("Disable Dropdowns"); selecting a row narrows the city list to its country
                Assert.True(pg.Ribbon.tglDropdownHelper.Checked);
                // Row 3 is Bob in NO, so the city list of that row holds only Norway's cities,
                // with NULL first.
                sheet.Range["C3:E3"].Select();
                Assert.Equal("NULL,Bergen,Oslo", ListOf(sheet.Cells[3, 5]));
                // Changing row 2's country from DK to NO must re-narrow that row's city list once
                // the city cell is selected.
                sheet.Cells[2, 4].Value2 = "NO";
                sheet.Cells[2, 5].Select();
                Assert.Equal("NULL,Bergen,Oslo", ListOf(sheet.Cells[2, 5]));
                Assert.True(pane.Visible);
                // The lowercase filter "ber" still keeps "Bergen", so the pane's filter ignores
                // case.
                PgJobHost.Control<TextBox>(pane.Control, "tbFilter").Text = "ber";
                Assert.Equal(new object[] { "Bergen" }, values.Items.Cast<object>());

                // picking in the pane writes the cell as an edit does
                values.SelectedIndex = 0;
                // OnKeyDown is protected, so reflection invokes it to simulate pressing Enter on
                // the selected item.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(values, new object[] { new KeyEventArgs(Keys.Enter) });
                Assert.Equal("Bergen", sheet.Cells[2, 5].Value2);
                // Row 2 has two tracked changes: column 4 from the edit above and column 5 from
                // the pane's write. OrderBy removes any dependence on tracking order.
                Assert.Equal(new[] { 4, 5 }, ManagedSheetManager.GetSettings().ChangeTracker.GetChangedColumnsFor(2).OrderBy(x => x));

                // simple list in the pane; a cell without a list hides it; the toggle switches it off
                sheet.Cells[3, 6].Select();
                // Unlike the inline city list, the pane shows the simple list sorted with NULL
                // last.
                Assert.Equal(new object[] { "active", "closed", "new", "NULL" }, values.Items.Cast<object>());
                sheet.Cells[3, 3].Select();
                Assert.False(pane.Visible);
                sheet.Cells[3, 6].Select();
                // With the toggle off, the pane stays hidden on a cell that has a list. Switching
                // it back on shows the pane again without a new selection.
                pg.Ribbon.tglDropdownHelper.PerformClick();
                Assert.False(pane.Visible);
                pg.Ribbon.tglDropdownHelper.PerformClick();
                Assert.True(pane.Visible);

                // Refresh Dropdowns reads the lists from the server again
                PgJobHost.Execute(pg.Database, pg.Database, "INSERT INTO city VALUES ('NO','Tromso')");
                // The row inserted directly on the server is not shown until Refresh Dropdowns
                // runs.
                sheet.Cells[3, 5].Select();
                using (new Dialogs(Answer))
                    pg.Ribbon.btnRefreshValidationLists.PerformClick();
                Assert.Equal("NULL,Bergen,Oslo,Tromso", ListOf(sheet.Cells[3, 5]));
                Assert.Equal(new object[] { "NULL", "Bergen", "Oslo", "Tromso" }, values.Items.Cast<object>());
                // None of the actions above may raise a dialog of any kind.
                Assert.Empty(_dialogs);
            }
        }

        [Fact]
        public void FilterBySelectionHidesOtherValuesAndClearAllFiltersShowsThemAgain()
        {
            using (var pg = new PgJobHost("syrero_job_jsheet", Schema))
            {
                var sheet = Load(pg, "customer").Sheet;

                // a row selection filters each of its columns (country DK, city Aarhus, status new)
                sheet.Range["D2:F2"].Select();
                // A selection within one data row enables filtering; each selected column is
                // filtered by that row's value.
                Assert.True(pg.Ribbon.btnFilterBySelection.Enabled);
                pg.Ribbon.btnFilterBySelection.PerformClick();
                // Bob differs in country and Cid in city, so only Ann stays visible.
                Assert.Equal(new[] { "Bob", "Cid" }, HiddenRows(sheet));
                Assert.True(pg.Ribbon.btnClearAllFilters.Enabled);

                // a column selection filters to its values
                pg.Ribbon.btnClearAllFilters.PerformClick();
                Assert.Empty(HiddenRows(sheet));
                // Once no filter remains, Clear all Filters is disabled again.
                Assert.False(pg.Ribbon.btnClearAllFilters.Enabled);
                // Ids 1 and 2 are kept, so only Cid (id 3) is hidden.
                sheet.Range["B2:B3"].Select();
                pg.Ribbon.btnFilterBySelection.PerformClick();
                Assert.Equal(new[] { "Cid" }, HiddenRows(sheet));

                // the header row or a two-dimensional block cannot be filtered by
                sheet.Range["C1:D1"].Select();
                // Both the header row and a block spanning several rows and columns disable the
                // button.
                Assert.False(pg.Ribbon.btnFilterBySelection.Enabled);
                sheet.Range["C2:D3"].Select();
                Assert.False(pg.Ribbon.btnFilterBySelection.Enabled);
                Assert.Empty(_dialogs);
            }
        }

        [Fact]
        public void NavigatingToAReferencingTableOpensItFilteredToTheSelectedRows()
        {
            using (var pg = new PgJobHost("syrero_job_jsheet", Schema))
            {
                var country = Load(pg, "country");
                var menu = pg.Ribbon.menuReferencingForeignKeys;
                // The header cell gives no row key, so the navigation menu is disabled.
                country.Sheet.Cells[1, 3].Select();
                Assert.False(menu.Enabled);
                country.Sheet.Cells[2, 3].Select();
                Assert.True(menu.Enabled);
                // Country is referenced only by city, so the menu holds one entry. Its prefix
                // marks a table that references the current one.
                Assert.Equal("\u2193 public.city", menu.Items.Single().Label);
                using (new Dialogs(Answer))
                    ((RibbonButton)menu.Items.Single()).PerformClick();

                // the menu follows the active sheet: city is referenced by customer
                var city = ManagedSheetManager.GetSettings();
                Assert.Equal("city", city.Name);
                // On the city sheet the menu lists its referencing table (customer) first, then
                // its referenced table (country) with the other prefix.
                Assert.Equal(new[] { "\u2193 public.customer", "\u2191 public.country" }, menu.Items.Select(x => x.Label));
                // Navigating opens a new sheet but leaves the country sheet managed.
                Assert.False(ManagedSheetManager.GetSettings(country.Sheet).IsDummy);
                // Row 2 of the country sheet is DK, so the city sheet holds only Aarhus and
                // Odense, and row 4 is empty.
                Assert.Equal(new object[] { "Aarhus", "Odense", null }, Enumerable.Range(2, 3).Select(r => city.Sheet.Cells[r, 3].Value2));

                // the one-column foreign key gets an in-cell list of the referenced keys
                var list = city.Sheet.Application.ActiveWorkbook.Names.Item(city.ValidationLists["country"]).RefersToRange;
                Assert.Equal("=" + city.ValidationLists["country"], ListOf(city.Sheet.Cells[2, 2]));
                // The named range behind the list holds every country key from the server.
                Assert.Equal(new object[] { "DK", "NO" }, ((Excel.Range)list).Cells.Cast<Excel.Range>().Select(c => c.Value2));

                // and back up to the referenced row
                city.Sheet.Cells[3, 3].Select();
                // Items[1] is the entry pointing up to country. From Odense's row (DK) it opens
                // country filtered to Denmark alone.
                using (new Dialogs(Answer))
                    ((RibbonButton)menu.Items[1]).PerformClick();
                Assert.Equal(new object[] { "Denmark", null }, Enumerable.Range(2, 2).Select(r => ManagedSheetManager.GetSettings().Sheet.Cells[r, 3].Value2));

                // two selected rows give both keys
                country.Sheet.Activate();
                country.Sheet.Range["C2:C3"].Select();
                using (new Dialogs(Answer))
                    ((RibbonButton)menu.Items.Single()).PerformClick();
                // Each selected row adds one parenthesised condition with its own parameter,
                // joined by OR.
                Assert.Equal(" WHERE (\"country\" = @param0) OR (\"country\" = @param1)", ManagedSheetManager.GetSettings().WhereClause);
                Assert.Equal(new object[] { "DK", "NO" }, ManagedSheetManager.GetSettings().WhereClauseParameters.Values);
                Assert.Empty(_dialogs);

                // a new, unsaved row has no key to navigate by
                country.Sheet.Activate();
                // A typed row has no key from the server, so navigation has nothing to filter by.
                country.Sheet.Cells[4, 3].Value2 = "Sweden";
                country.Sheet.Cells[4, 3].Select();
                using (new Dialogs(Answer))
                    ((RibbonButton)menu.Items.Single()).PerformClick();
                // The only recorded dialog is this navigation message box, in Answer's "caption:
                // message" form.
                Assert.Equal("Navigation issue: Not able to define the current selection to navigate to a reference.", _dialogs.Single());
                // After the failed navigation the country entry is still the current one.
                Assert.Same(country, ManagedSheetManager.GetSettings());
            }
        }

        [Fact]
        public void NavigatingByAColumnThatIsNoKeyFiltersByItsValueAsTyped()
        {
            // team.name and team.club are unique, no key; club.code is shown with its city
            const string teams =
                "CREATE TABLE club (code varchar(10) PRIMARY KEY, city varchar(20));" +
                "COMMENT ON COLUMN club.code IS '[{\"Key\":\"MDM_FK_DISPLAY\",\"Value\":\"city\"}]';" +
                "CREATE TABLE team (id int PRIMARY KEY, name varchar(20) UNIQUE, club varchar(10) UNIQUE REFERENCES club(code));" +
                "CREATE TABLE player (id int PRIMARY KEY, team varchar(20) REFERENCES team(name));" +
                "CREATE TABLE fan (id int PRIMARY KEY, club varchar(10) REFERENCES team(club));" +
                "INSERT INTO club VALUES ('C1','Chicago'); INSERT INTO team VALUES (1,'O''Hare Owls','C1');" +
                "INSERT INTO player VALUES (7,'O''Hare Owls'); INSERT INTO fan VALUES (9,'C1');";
            using (var pg = new PgJobHost("syrero_job_jsheet", teams))
            {
                var team = Load(pg, "team");
                // Navigate reactivates the team sheet first, because each navigation leaves the
                // new sheet active.
                void Navigate(int column, string table)
                {
                    team.Sheet.Activate();
                    team.Sheet.Cells[2, column].Select();
                    using (new Dialogs(Answer))
                        ((RibbonButton)pg.Ribbon.menuReferencingForeignKeys.Items.Single(x => x.Label == "\u2193 public." + table)).PerformClick();
                    Assert.Equal(table, ManagedSheetManager.GetSettings().Name);
                }

                // a name with a quote
                Navigate(3, "player");
                // The interpolation turns an empty cell's null into "". The player's team name
                // contains a doubled quote in the SQL and must still match as typed.
                Assert.Equal(new[] { "7", "" }, Enumerable.Range(2, 2).Select(r => $"{ManagedSheetManager.GetSettings().Sheet.Cells[r, 2].Value2}"));

                // a club typed as its code, not as "{C1} Chicago" from the list
                team.Sheet.Cells[2, 4].Value2 = "C1";
                Navigate(4, "fan");
                // The code typed as "C1", not the display form from the list, is enough to find
                // fan 9.
                Assert.Equal(new[] { "9", "" }, Enumerable.Range(2, 2).Select(r => $"{ManagedSheetManager.GetSettings().Sheet.Cells[r, 2].Value2}"));
                Assert.Empty(_dialogs);
            }
        }

        [Fact]
        public void RibbonFollowsTheActiveSheetCloseAsksAboutUnsavedChangesAndDeletingTheSheetDropsItsEntry()
        {
            using (var pg = new PgJobHost("syrero_job_jsheet", Schema))
            {
                var sheet = Load(pg, "customer").Sheet;
                var workbook = sheet.Application.ActiveWorkbook;
                // On a managed sheet Refresh and Delete are enabled. On the plain Sheet1 they and
                // the dropdown toggle are disabled, while Select Table stays enabled.
                Assert.True(pg.Ribbon.btnRefresh.Enabled && pg.Ribbon.btnDelete.Enabled);

                ((Excel.Worksheet)workbook.Worksheets["Sheet1"]).Activate();
                Assert.False(pg.Ribbon.btnRefresh.Enabled || pg.Ribbon.btnDelete.Enabled || pg.Ribbon.tglDropdownHelper.Enabled);
                Assert.True(pg.Ribbon.btnSelectTable.Enabled);
                sheet.Activate();
                Assert.True(pg.Ribbon.btnRefresh.Enabled && pg.Ribbon.btnDelete.Enabled);

                // an edit enables Save; closing answered No keeps the workbook open, Yes closes it
                Assert.False(pg.Ribbon.btnSave.Enabled);
                // The first edit on the sheet enables Save.
                sheet.Cells[2, 3].Value2 = "Anna";
                Assert.True(pg.Ribbon.btnSave.Enabled);
                using (var dialogs = new Dialogs(form => DialogResult.No))
                {
                    // Unsaved changes make TryClose ask exactly one question. Answering No cancels
                    // the close.
                    Assert.False(workbook.TryClose());
                    Assert.Single(dialogs.Seen);
                }

                // the deleted sheet's entry goes, though another sheet is active
                ((Excel.Worksheet)workbook.Worksheets["Sheet1"]).Activate();
                // Sheet1 is active at this point, so dropping the entry must not depend on the
                // deleted sheet being active.
                sheet.Delete();
                // Once deleted, the sheet resolves to a dummy entry and its unsaved edit no longer
                // counts.
                Assert.True(ManagedSheetManager.GetSettings(sheet).IsDummy);
                Assert.False(ManagedSheetManager.UnsavedChangesPresent());
                Assert.False(pg.Ribbon.btnRefresh.Enabled);
                using (var dialogs = new Dialogs(form => DialogResult.No))
                {
                    // With no unsaved changes left, the workbook closes without asking anything.
                    Assert.True(workbook.TryClose());
                    Assert.Empty(dialogs.Seen);
                }
                Assert.Empty(_dialogs);
            }
        }
    }
}
