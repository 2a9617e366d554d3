/*
 * Drives the add-in's connection, table-pane and favorites features end to end against a
 * PostgreSQL database that PgJobHost creates for each test. Each test fills dialogs and clicks
 * ribbon buttons and pane menu items the way a user would, then checks ConnectionSettings,
 * ApplicationState, the exe configuration and the pane's tree views. Any form that opens during a
 * click is answered by a callback handed to Dialogs for the length of a using block. Login,
 * Confirm and RemoveSavedConnection are such callbacks or build them. Most tests end by clicking
 * the ribbon's Connect button while connected, which disconnects, so the shared static state is
 * left disconnected for the next test.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SyreRo.Crypto;
using SyreRo.Forms;
using SyreRo.Model;
using Xunit;

namespace SyreRo.Tests
{
    /// <summary>
    /// All four tests use the same database name, so a saved connection or favorite left by one
    /// test is seen by the others; each test removes what it adds.
    /// </summary>
    public class ConnectJobTests
    {
        /// <summary>
        /// Two tables that the tests expect under the database node as public.item and
        /// public.stock. Some tests append more SQL to this text.
        /// </summary>
        private const string Schema = "CREATE TABLE item (id int PRIMARY KEY, name varchar(20)); CREATE TABLE stock (id int PRIMARY KEY);";
        /// <summary>
        /// A second server text that reaches the same port through localhost, so the same database
        /// appears under a separate server node and connection key. Tests that add it remove its
        /// saved connection before they finish.
        /// </summary>
        private static readonly string OtherServer = "localhost:" + PgJobHost.Port;

        /// <summary>
        /// Read again on every use instead of being cached: disconnecting disposes this control, as
        /// the second test asserts, and connecting again gives a new one.
        /// </summary>
        private static DatabaseTableSelector Selector => (DatabaseTableSelector)ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Control;
        private static TreeView Tree => PgJobHost.Control<TreeView>(Selector, "treeItems");

        /// <summary>
        /// One flow: a failed login, then a good one in the same dialog, the saved and protected
        /// connection string, reloading it from the config, adding a second server, and cleanup.
        /// </summary>
        [Fact]
        public void ConnectPicksTheDatabaseFromTheServerListSavesTheConnectionEncryptedAndFillsTheTableTree()
        {
            // connect: false leaves the connecting to the ribbon's Connect button in this test.
            using (var pg = new PgJobHost("syrero_job_jconnect", Schema, connect: false))
            {
                // These are captured inside the dialog callback and asserted only after the ribbon
                // click has returned.
                List<string> listed = null;
                string error = null;
                bool openAfterFailedTest = false;
                using (new Dialogs(form =>
                {
                    // Only the LoginForm is filled; any other form opened in this scope is
                    // answered OK.
                    if (!(form is LoginForm login)) return DialogResult.OK;
                    // a failed connection test shows the server's message (from the test's thread) and
                    // leaves the dialog open for another try
                    PgJobHost.Control<ComboBox>(login, "cmbServerType").Text = "PostgreSQL";
                    PgJobHost.Control<ComboBox>(login, "cmbServer").Text = PgJobHost.Server;
                    PgJobHost.Control<TextBox>(login, "txtUsername").Text = "no_such_role";
                    PgJobHost.Control<TextBox>(login, "txtPassword").Text = "wrong";
                    PgJobHost.Control<Button>(login, "btnConnect").PerformClick();
                    // Pumps messages for at most 10 seconds while the progress bar shows, so the
                    // connection test's result can reach the form; an error box that appears
                    // meanwhile is read and dismissed.
                    var watch = Stopwatch.StartNew();
                    while (PgJobHost.Control<ProgressBar>(login, "LoginProgressBar").Visible && watch.ElapsedMilliseconds < 10000)
                    {
                        var box = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Text == "Error");
                        // Keeps the first message seen. The box is closed with its first button so
                        // that the loop can go on.
                        error = error ?? (box == null ? null : Dialogs.MessageOf(box));
                        box?.Controls.OfType<Button>().First().PerformClick();
                        Application.DoEvents();
                    }

                    // True only if the dialog stayed open and the credentials were not marked
                    // valid after the failed test.
                    openAfterFailedTest = login.Visible && !ConnectionSettings.ValidServerCredentials;
                    // The same dialog instance then gets good credentials; Login uses the database
                    // name as both user name and password.
                    return Login(login, PgJobHost.Server, pg.Database, l => listed = l);
                }))
                    pg.Ribbon.btnConnect.PerformClick();

                Assert.Contains("\"no_such_role\"", error);
                Assert.True(openAfterFailedTest);

                // The drop-down list must include the host's database and leave out postgres.
                Assert.Contains(pg.Database, listed);
                Assert.DoesNotContain("postgres", listed);
                Assert.True(ConnectionSettings.Connected);
                Assert.Equal("Disconnect", pg.Ribbon.btnConnect.Label);
                // Saved connections and server nodes are keyed by the server text followed by
                // "#6".
                var key = PgJobHost.Server + "#6";
                // The path is server node by key, then database node by name, then
                // schema-qualified table nodes in this order.
                Assert.Equal(new[] { "public.item", "public.stock" }, Tree.Nodes[key].Nodes[pg.Database].Nodes.Cast<TreeNode>().Select(x => x.Text));
                // The server label is the server text, then an opening parenthesis with the
                // version reported by SHOW server_version, followed by " - ".
                Assert.StartsWith($"{PgJobHost.Server} ({pg.Scalar("SHOW server_version")} - ", Tree.Nodes[key].Text);

                // saved in the config's connectionStrings, protected, and read back at the next start
                var saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings[key].ConnectionString;
                // The database name is also the user name and password here, so its absence shows
                // that the stored string is not plain text.
                Assert.DoesNotContain(pg.Database, saved);
                Assert.Contains($"Password='{pg.Database}';Database='{pg.Database}';Encrypt=False", InternalDataProtection.Unprotect(saved));
                // Dropping the key from both in-memory collections before LoadConfiguration proves
                // that the values asserted next come from the config file.
                ApplicationState.AvailableConnections.Remove(key);
                ApplicationState.AvailableConnectionsIndex.Remove(key);
                ApplicationConfig.LoadConfiguration();
                Assert.Equal(pg.Database, ApplicationState.AvailableConnections[key].Database);
                Assert.Equal(pg.Database, ApplicationState.AvailableConnections[key].Password);

                // Add connection: a second server node
                using (new Dialogs(form => form is LoginForm login ? Login(login, OtherServer, pg.Database) : DialogResult.OK))
                    pg.Ribbon.btnAddConnection.PerformClick();
                // Server nodes keep the order they were connected in; Split(' ')[0] drops the
                // version text from each label.
                Assert.Equal(new[] { PgJobHost.Server, OtherServer }, Tree.Nodes.Cast<TreeNode>().Select(x => x.Text.Split(' ')[0]));
                Assert.Equal(2, Tree.Nodes[OtherServer + "#6"].Nodes[pg.Database].Nodes.Count);

                // Removing the second server leaves only the first saved connection, which the
                // second test relies on; the Connect click that follows disconnects.
                RemoveSavedConnection(pg, OtherServer);
                pg.Ribbon.btnConnect.PerformClick();
            }
        }

        /// <summary>
        /// Covers both ways to disconnect (pane menu and ribbon), connecting a second server from
        /// the pane, cancelling, closing the dialog by its close box, and removing a saved
        /// connection.
        /// </summary>
        [Fact]
        public void DisconnectFromThePaneAndTheRibbonAndRemoveASavedConnection()
        {
            using (var pg = new PgJobHost("syrero_job_jconnect", Schema, connect: false))
            using (var window = new Microsoft.Office.Interop.Excel.ExcelWindow(pg.Host.Application, pg.Host.Factory))
            {
                // in the Excel window, as the start shows it
                window.Show();
                pg.Connect();
                // Right after Connect, the tree holds only the host's server.
                Assert.Single(Tree.Nodes);

                // pane: the last server disconnected disconnects the ribbon and closes the panes
                var selector = Selector;
                // Disconnect acts on the selected server node. With a single node, it ends the
                // whole session.
                Tree.SelectedNode = Tree.Nodes[0];
                PgJobHost.Control<ToolStripMenuItem>(selector, "disconnectToolStripMenuItem").PerformClick();
                Assert.False(ConnectionSettings.Connected);
                Assert.Equal("Connect", pg.Ribbon.btnConnect.Label);
                Assert.False(pg.Ribbon.btnSelectTable.Enabled);
                // The selector was captured before the click because a later read of Selector
                // would not return this disposed instance.
                Assert.True(selector.IsDisposed);
                Assert.Empty(ApplicationState.OpenConnections);

                // pane "Connect...": a second server joins the tree
                pg.Connect();
                using (new Dialogs(form => form is LoginForm login ? Login(login, OtherServer, pg.Database) : DialogResult.OK))
                    PgJobHost.Control<ToolStripMenuItem>(Selector, "connectToolStripMenuItem").PerformClick();
                Assert.Equal(2, Tree.Nodes.Count);
                // OpenConnections keeps the order in which servers joined.
                Assert.Equal(new[] { PgJobHost.Server + "#6", OtherServer + "#6" }, ApplicationState.OpenConnections);
                // cancelled: nothing changes
                using (new Dialogs(form => DialogResult.Cancel))
                    PgJobHost.Control<ToolStripMenuItem>(Selector, "connectToolStripMenuItem").PerformClick();
                Assert.Equal(2, Tree.Nodes.Count);

                // ribbon
                selector = Selector;
                pg.Ribbon.btnConnect.PerformClick();
                Assert.False(ConnectionSettings.Connected);
                Assert.True(selector.IsDisposed);
                Assert.Empty(ApplicationState.OpenConnections);

                // the dialog closed by its close box after an earlier good login: not connected
                using (new Dialogs(form => { form.Close(); return DialogResult.None; }))
                    pg.Ribbon.btnConnect.PerformClick();
                Assert.False(ConnectionSettings.Connected);
                Assert.Equal("Connect", pg.Ribbon.btnConnect.Label);

                RemoveSavedConnection(pg, OtherServer);
                // Removal affects both the config file and AvailableConnections, and only for the
                // chosen server.
                Assert.Null(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings[OtherServer + "#6"]);
                Assert.False(ApplicationState.AvailableConnections.ContainsKey(OtherServer + "#6"));
                Assert.True(ApplicationState.AvailableConnections.ContainsKey(PgJobHost.Server + "#6"));
            }
        }

        /// <summary>
        /// No connect: false here, so PgJobHost connects and the pane is already showing.
        /// </summary>
        [Fact]
        public void SelectTableTogglesThePaneWhoseTreeShowsDisplayNamesFiltersRefreshesAndShowsHiddenTablesWhenAsked()
        {
            // The JSON comment on item gives it the display name Articles. The one on secret marks
            // it hidden, so it is missing from the tree below.
            using (var pg = new PgJobHost("syrero_job_jconnect", Schema +
                "COMMENT ON TABLE item IS '[{\"Key\":\"MDM_DisplayName\",\"Value\":\"Articles\"}]';" +
                "CREATE TABLE secret (id int PRIMARY KEY); COMMENT ON TABLE secret IS '[{\"Key\":\"MDM_IsHidden\",\"Value\":\"1\"}]';"))
            {
                var pane = ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector;
                // The pane is already visible, so the first click hides it and the second shows it
                // again.
                pg.Ribbon.btnSelectTable.PerformClick();
                Assert.False(pane.Visible);
                pg.Ribbon.btnSelectTable.PerformClick();
                Assert.True(pane.Visible);
                Assert.Equal(new[] { "Articles", "public.stock" }, TableNodes(pg));
                // Node keys are database.schema.table and the search covers all levels; the
                // tooltip carries the source name behind a display name.
                Assert.Equal("Source: public.item", Tree.Nodes.Find(pg.Database + ".public.item", true)[0].ToolTipText);

                // the filter matches display or source names
                var filter = PgJobHost.Control<TextBox>(Selector, "txtFilter");
                // A lowercase part of the display name matches.
                filter.Text = "artic";
                Assert.Equal(new[] { "Articles" }, TableNodes(pg));
                // A source name in a different case matches too.
                filter.Text = "ITEM";
                Assert.Equal(new[] { "Articles" }, TableNodes(pg));

                // refresh keeps the filter and shows the table created since, and hidden tables when asked
                filter.Text = "public.s";
                // The table is created directly on the server, so only the refresh below can make
                // it appear.
                PgJobHost.Execute(pg.Database, pg.Database, "CREATE TABLE stock_move (id int PRIMARY KEY)");
                // Made checked whatever state an earlier run left.
                if (!pg.Ribbon.cbShowHiddenTables.Checked)
                    pg.Ribbon.cbShowHiddenTables.PerformClick();
                Tree.SelectedNode = Tree.Nodes[0];
                PgJobHost.Control<ToolStripMenuItem>(Selector, "refreshServerToolStripMenuItem").PerformClick();
                pg.Ribbon.cbShowHiddenTables.PerformClick();
                // With the filter public.s still set after the refresh, the new table and the
                // hidden secret table both appear in name order, and Articles stays filtered out.
                Assert.Equal(new[] { "public.secret", "public.stock", "public.stock_move" }, TableNodes(pg));
                pg.Ribbon.btnConnect.PerformClick();
            }
        }

        /// <summary>
        /// Favorites are added from the ribbon with a custom name and from the pane with the
        /// default one, then opened, renamed and deleted, both in the tree and in the saved config.
        /// </summary>
        [Fact]
        public void FavoritesAreAddedFromRibbonAndPaneOpenedRenamedAndDeleted()
        {
            using (var pg = new PgJobHost("syrero_job_jconnect", Schema + "INSERT INTO item VALUES (1, 'one');", connect: false))
            {
                // (what a failed run may have left)
                foreach (var left in ApplicationConfig.GetMyFavoriteTables(PgJobHost.Server, new[] { pg.Database }).ToList())
                    ApplicationConfig.RemoveFavoriteTable(left.ServerName, left.DatabaseName, left.TableName, left.DisplayName);
                // "Show My Favorites by default": the pane opens on that tab
                pg.Ribbon.cbShowMyFavoritesByDefault.PerformClick();
                Assert.True(pg.Ribbon.cbShowMyFavoritesByDefault.Checked);
                // The option is set before Connect, which opens the pane; it is switched back off
                // right after the check.
                pg.Connect();
                Assert.Same(PgJobHost.Control<TabPage>(Selector, "tabPageMyFavorites"), PgJobHost.Control<TabControl>(Selector, "tabTables").SelectedTab);
                pg.Ribbon.cbShowMyFavoritesByDefault.PerformClick();
                var favorites = PgJobHost.Control<TreeView>(Selector, "treeFavoriteItems");

                // ribbon, with the loaded table
                pg.LoadTable("public.item");
                using (new Dialogs(form => form is AddToFavoritesForm add ? Confirm(add, "My items") : DialogResult.OK))
                    pg.Ribbon.btnAddToFavorites.PerformClick();

                // pane, from the table's node
                Tree.SelectedNode = Tree.Nodes.Find(pg.Database + ".public.stock", true)[0];
                // Passing null keeps the form's default display name, which the next assertions
                // show to be the source name public.stock.
                using (new Dialogs(form => form is AddToFavoritesForm add ? Confirm(add, null) : DialogResult.OK))
                    PgJobHost.Control<ToolStripMenuItem>(Selector, "addToFavoritesToolStripMenuItem").PerformClick();

                // Favorites are grouped by server key and database and listed in the order they
                // were added.
                var nodes = favorites.Nodes[PgJobHost.Server + "#6"].Nodes[pg.Database].Nodes;
                Assert.Equal(new[] { "My items", "public.stock" }, nodes.Cast<TreeNode>().Select(x => x.Text));
                // Reads the config file, so this checks what was saved and not only the tree.
                Assert.Equal(new[] { "My items", "public.stock" }, Favorites(pg));

                // open
                favorites.SelectedNode = nodes[0];
                // The double-click is raised by calling the protected OnMouseDoubleClick through
                // reflection, with the left button and two clicks; any dialog it opens is answered
                // OK.
                using (new Dialogs(form => DialogResult.OK))
                    typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(favorites, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
                var sheet = (Microsoft.Office.Interop.Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
                // Opening "My items" loads its source table into the active sheet.
                Assert.Equal("public.item", SyreRo.Model.SheetSettings.ManagedSheetManager.GetSettings(sheet).TableName);

                // rename: the label edit the menu item starts ends with the new name
                favorites.SelectedNode = nodes[1];
                // The menu item starts a label edit. The tree's edit box is its only TextBox
                // child, and EndEdit(false) commits the typed text instead of cancelling it.
                PgJobHost.Control<ToolStripMenuItem>(Selector, "renameFavoriteTableToolStripMenuItem").PerformClick();
                favorites.Controls.OfType<TextBox>().Single().Text = "Stock";
                nodes[1].EndEdit(false);
                Assert.Equal(new[] { "My items", "Stock" }, Favorites(pg));

                // delete both
                favorites.SelectedNode = nodes[1];
                // The second node is deleted first so that index 0 still names the remaining node.
                PgJobHost.Control<ToolStripMenuItem>(Selector, "deleteFavoriteTableToolStripMenuItem").PerformClick();
                favorites.SelectedNode = nodes[0];
                PgJobHost.Control<ToolStripMenuItem>(Selector, "deleteFavoriteTableToolStripMenuItem").PerformClick();
                Assert.Empty(nodes);
                Assert.Empty(Favorites(pg));
                pg.Ribbon.btnConnect.PerformClick();
            }
        }

        /// <summary>Display names of this database's favorites as the config holds them.</summary>
        private static string[] Favorites(PgJobHost pg)
        {
            // The configuration is opened fresh on each call so that it shows what was last saved.
            // Only entries of this test's database are kept, so other favorites do not count.
            var setting = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["MyFavorites"].Value;
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<MyFavoriteTableInfo>>(setting)
                .Where(x => x.DatabaseName == pg.Database).Select(x => x.DisplayName).ToArray();
        }

        private static DialogResult Confirm(AddToFavoritesForm form, string displayName)
        {
            if (displayName != null)
                PgJobHost.Control<TextBox>(form, "tbDisplayName").Text = displayName;
            PgJobHost.Control<Button>(form, "btnConfirm").PerformClick();
            // Returns None, so the form's own Confirm button decides how the dialog ends.
            return DialogResult.None;
        }

        private static string[] TableNodes(PgJobHost pg)
        {
            // Labels under the first server's database node, which reflect the current filter.
            return Tree.Nodes[0].Nodes[pg.Database].Nodes.Cast<TreeNode>().Select(x => x.Text).ToArray();
        }

        /// <summary>
        /// Fills the LoginForm as a user does: the database is chosen from the list its drop-down fetches
        /// from the server (handed to <paramref name="listed"/>); then Connect.
        /// </summary>
        private static DialogResult Login(LoginForm login, string server, string database, Action<List<string>> listed = null)
        {
            PgJobHost.Control<ComboBox>(login, "cmbServerType").Text = "PostgreSQL";
            PgJobHost.Control<ComboBox>(login, "cmbServer").Text = server;
            PgJobHost.Control<TextBox>(login, "txtUsername").Text = database;
            PgJobHost.Control<TextBox>(login, "txtPassword").Text = database;
            var databases = PgJobHost.Control<ComboBox>(login, "cmbDatabase");
            // The old DataSource is kept so that the wait can tell when the fetch has replaced it.
            var before = databases.DataSource;
            // OnDropDown is protected, so it is called through reflection, as opening the
            // drop-down would; this starts the fetch of the server's databases.
            typeof(ComboBox).GetMethod("OnDropDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(databases, new object[] { EventArgs.Empty });
            var watch = Stopwatch.StartNew();
            // Pumps messages for at most 10 seconds until the fetched list is bound.
            while (databases.DataSource == before && watch.ElapsedMilliseconds < 10000)
                Application.DoEvents();
            listed?.Invoke(((List<string>)databases.DataSource).ToList());
            // The database is picked from the fetched list, as a user would pick it.
            databases.SelectedItem = database;
            PgJobHost.Control<Button>(login, "btnConnect").PerformClick();
            return DialogResult.None;
        }

        /// <summary>Ribbon Remove Connection(s): picks the server, Remove, Yes, then Close.</summary>
        private static void RemoveSavedConnection(PgJobHost pg, string server)
        {
            using (new Dialogs(form =>
            {
                // Any other form is the confirmation that the removal asks for, and it is answered
                // Yes.
                if (!(form is LoginForm login)) return DialogResult.Yes;
                PgJobHost.Control<ComboBox>(login, "cmbServerType").Text = "PostgreSQL";
                // Setting SelectedItem picks only a server that the form already lists.
                PgJobHost.Control<ComboBox>(login, "cmbServer").SelectedItem = server;
                // posted, so that the confirmation it asks for is answered outside this answer
                login.BeginInvoke((Action)(() =>
                {
                    // btnConnect carries out what the summary calls Remove, and btnCancel then
                    // closes the form.
                    PgJobHost.Control<Button>(login, "btnConnect").PerformClick();
                    PgJobHost.Control<Button>(login, "btnCancel").PerformClick();
                }));
                return DialogResult.None;
            }))
                pg.Ribbon.btnRemoveConnections.PerformClick();
        }
    }
}
