/*
 * Shows the open database connections as two trees, All Tables and My Favorites, each with server
 * nodes at level 0, database nodes at level 1 and table or view nodes at level 2, and loads a
 * chosen table into the managed Excel sheet. RefreshDatabaseTableSelector first rebuilds the
 * server's entry in ApplicationState.TableCache by querying every database in parallel, then
 * builds tree nodes from that cache. Typing in the filter box only rebuilds table nodes from the
 * cached lists and runs no new query. Double-clicks and context-menu items read the selected
 * node's key, parent texts and Tag, then hand them to the ribbon's ProcessTableDropdownChange.
 * Favorites are stored through ApplicationConfig and identified by data source, database, object
 * name and display name.
 */
using SyreRo.Controller;
using SyreRo.DataAccess;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    public partial class DatabaseTableSelector : UserControl
    {
        /// <summary>
        /// Evaluated again on every access, so each use reads the add-in's current Excel
        /// Application.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Application XlApplication => Globals.ThisAddIn.Application;
        private static CustomRibbon CurrentRibbon => Globals.Ribbons.CustomRibbon;
        /// <summary>
        /// Each access calls ManagedSheetManager.GetSettings(null) again, so a read taken after
        /// ActivateManagedWorkbook can return a different entry than a read taken before it.
        /// </summary>
        private static ManagedSheetEntry CurrentManagedSheet => ManagedSheetManager.GetSettings(null);

        /// <summary>
        /// Static, so all instances share it; the constructor replaces it and the static
        /// AddDatabaseNode applies it to every database node it creates.
        /// </summary>
        private static Font FontDatabaseNode { get; set; }
        /// <summary>
        /// Static; holds the last filter text that was applied. txtFilter_TextChanged compares
        /// against it to skip repeat work, and RefreshAllTablesTreeItems applies it again when a
        /// server is reloaded.
        /// </summary>
        private static string LastSelectedFilter { get; set; } = "";

        /// <summary>
        /// InitializeComponent must run first because the database-node font is derived from
        /// treeItems.Font, which does not exist before it. LastSelectedFilter is static and would
        /// otherwise keep the text from an earlier instance.
        /// </summary>
        public DatabaseTableSelector()
        {
            InitializeComponent();
            FontDatabaseNode = new Font(treeItems.Font, FontStyle.Regular);
            LastSelectedFilter = string.Empty;
        }

        /// <summary>
        /// Does nothing when the control is hidden or no connection is open; otherwise it only
        /// loads the first open connection, together with its favorites.
        /// </summary>
        private void DatabaseTableSelector_Load(object sender, EventArgs e)
        {
            if (!this.Visible) return;
            if (ApplicationState.OpenConnections.Count == 0) return;

            // ShowMyFavoritesByDefault decides which tab the user sees first.
            tabTables.SelectedTab = ApplicationConfig.ShowMyFavoritesByDefault ? tabPageMyFavorites : tabPageAllTables;

            RefreshDatabaseTableSelector(ApplicationState.OpenConnections.First(), true);
        }

        /// <summary>
        /// Rebuilds the tree only when the text differs from the last applied filter, then records
        /// the text. A repeated event with the same text therefore costs nothing.
        /// </summary>
        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            string filterText = txtFilter.Text;
            if (filterText != LastSelectedFilter)
                FilterDatabaseTableSelector(filterText);
            LastSelectedFilter = filterText;
        }

        /// <summary>
        /// Level above 1 means a table or view node, because servers sit at level 0 and databases
        /// at level 1, so double-clicks on server or database nodes are ignored.
        /// </summary>
        private void treeItems_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (treeItems.SelectedNode != null && treeItems.SelectedNode.Level > 1)
                LoadTableFromSelector();
        }

        /// <summary>
        /// Chooses the menu from the depth of the selected node: level 0 gets the server menu,
        /// level 2 the table menu, and level 1 database nodes get no menu.
        /// </summary>
        private void treeItems_MouseClick(object sender, MouseEventArgs e)
        {
            if (treeItems.SelectedNode == null)
                return;

            if (e.Button == MouseButtons.Right)
            {
                // Show appropriate context menu when right clicking on an item.
                if (treeItems.SelectedNode.Level == 0) // Server
                    contextMenuRightClick.Show(Cursor.Position);
                else if (treeItems.SelectedNode.Level == 2) // Table/View
                {
                    // The Tag of a level-2 node is always the DatabaseObject set by AddTableNode,
                    // so the cast holds for nodes built by this control.
                    DatabaseObject databaseObject = (DatabaseObject)treeItems.SelectedNode.Tag;
                    string objectType = databaseObject.ObjectType;
                    // Visibility is set again before every showing because the menu item keeps its
                    // last state; only temporal tables offer the change-history query.
                    viewChangesSinceToolStripMenuItem.Visible = objectType == InternalObjectTypes.TemporalTable;
                    tableContextMenuRightClick.Show(Cursor.Position);
                }
            }
        }

        /// <summary>
        /// A WinForms TreeView does not move its selection on a right-click by itself, so the
        /// MouseClick handlers and menu actions that read SelectedNode rely on this assignment.
        /// </summary>
        private void treeItems_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Sets the selected node because the context menu shows the wrong table info prior to this fix.
            treeItems.SelectedNode = e.Node;
        }

        /// <summary>
        /// Same depth rule as the All Tables tree, except that level-2 favorite nodes get the
        /// rename and delete menu. The two level checks exclude each other, so at most one menu
        /// opens.
        /// </summary>
        private void treeFavoriteItems_MouseClick(object sender, MouseEventArgs e)
        {
            if (treeFavoriteItems.SelectedNode == null)
                return;

            if (e.Button == MouseButtons.Right)
            {
                // Show appropriate context menu when right clicking on an item.
                if (treeFavoriteItems.SelectedNode.Level == 0) // Server
                    contextMenuRightClick.Show(Cursor.Position);
                if (treeFavoriteItems.SelectedNode.Level == 2) // My Favorites
                    myFavoritesContextMenuRightClick.Show(Cursor.Position);
            }
        }

        /// <summary>
        /// Only favorite table nodes at level 2 trigger a load; server and database nodes are
        /// ignored.
        /// </summary>
        private void treeFavoriteItems_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (treeFavoriteItems.SelectedNode != null && treeFavoriteItems.SelectedNode.Level > 1)
                LoadTableFromMyFavoritesSelector();
        }

        /// <summary>
        /// Keeps SelectedNode on the right-clicked favorite so rename and delete act on that node.
        /// </summary>
        private void treeFavoriteItems_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Sets the selected node because the context menu shows the wrong table info prior to this fix.
            treeFavoriteItems.SelectedNode = e.Node;
        }

        /// <summary>
        /// Connecting is refused while Excel is in cell edit mode, because the ribbon and workbook
        /// cannot be updated then.
        /// </summary>
        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The login dialog is modal; the code continues only after it closes, whether or not a
            // connection was made.
            LoginForm loginForm = new LoginForm(LoginForm.LoginType.Connect, false);
            loginForm.ShowDialog();

            // The refresh goes through the control hosted in the task pane rather than this
            // instance.
            DatabaseTableSelector databaseTableSelector = (DatabaseTableSelector)ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Control;
            // A cancelled login leaves ServerKey null or unknown, and RefreshDatabaseTableSelector
            // then returns without doing anything.
            databaseTableSelector.RefreshDatabaseTableSelector(loginForm.ServerKey);

            CurrentRibbon.tabAddIn.RibbonUI.ActivateTab("tabAddIn");
        }

        /// <summary>
        /// Works on the selected node of the visible tab's tree. That node's Name is the server
        /// key, because AddServerNode adds server nodes with that key, and the server menu only
        /// opens for level-0 nodes.
        /// </summary>
        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Disconnect
            TreeNode treeNode = tabTables.SelectedTab == tabPageAllTables ? treeItems.SelectedNode : treeFavoriteItems.SelectedNode;
            string serverKey = treeNode.Name;

            // Update ManagedSheetModel
            List<ManagedSheetEntry> managedSheetEntries = ManagedSheetManager.GetAllSettingsForConnection(serverKey);

            foreach (ManagedSheetEntry managedSheetEntry in managedSheetEntries)
            {
                ManagedSheetManager.RemoveSettings(managedSheetEntry);
                managedSheetEntry.Dispose();
            }

            // Update ApplicationState
            ApplicationState.OpenConnections.Remove(serverKey);
            // Dropping the cache entry means a later reconnect has to query the server again.
            ApplicationState.TableCache.Remove(serverKey);

            // The server is removed from both trees whichever tab was used, so the two views stay
            // consistent.
            if (treeItems.Nodes.ContainsKey(serverKey))
            {
                treeItems.BeginUpdate();
                treeItems.Nodes[serverKey].Remove();
                treeItems.EndUpdate();
            }

            if (treeFavoriteItems.Nodes.ContainsKey(serverKey))
            {
                treeFavoriteItems.BeginUpdate();
                treeFavoriteItems.Nodes[serverKey].Remove();
                treeFavoriteItems.EndUpdate();
            }

            // Only the All Tables tree is checked: once it has no servers left, the ribbon is
            // switched to its disconnected state.
            if (treeItems.Nodes.Count == 0)
            {
                Globals.Ribbons.CustomRibbon.Disconnect();
            }
        }

        /// <summary>
        /// Re-queries the server and rebuilds its nodes in both trees, because refreshMyFavorites
        /// defaults to true.
        /// </summary>
        private void refreshServerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = tabTables.SelectedTab == tabPageAllTables ? treeItems.SelectedNode : treeFavoriteItems.SelectedNode;
            string serverKey = treeNode.Name;
            RefreshDatabaseTableSelector(serverKey);
        }

        /// <summary>
        /// Same load as a double-click, except that the preload filter dialog opens first.
        /// </summary>
        private void preloadFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadTableFromSelector(forcePreloadFilter: true);
        }

        /// <summary>
        /// LabelEdit stays off at other times, so favorite labels can only be changed through this
        /// menu item.
        /// </summary>
        private void renameFavoriteTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            treeFavoriteItems.LabelEdit = true;
            if (!treeFavoriteItems.SelectedNode.IsEditing)
                treeFavoriteItems.SelectedNode.BeginEdit();
        }

        /// <summary>
        /// A null Label means the edit ended with no new text, so editing is simply switched off.
        /// An empty Label is rejected and the editor reopens. Any other text is checked against the
        /// stored display name, tested for a duplicate, then saved through ApplicationConfig and
        /// copied into the node's DatabaseObject. The Tag must follow the new name because
        /// LoadTableFromMyFavoritesSelector looks the favorite up by DisplayObjectName.
        /// </summary>
        private void treeFavoriteItems_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Label != null)
            {
                if (e.Label.Length > 0)
                {
                    // Closes the editor and keeps the typed text, and switches LabelEdit off
                    // before any dialog or config call runs.
                    e.Node.EndEdit(false);
                    treeFavoriteItems.LabelEdit = false;

                    // When the new text equals the stored display name, nothing is written.
                    if (((DatabaseObject)treeFavoriteItems.SelectedNode.Tag).DisplayObjectName != e.Label)
                    {
                        DatabaseObject databaseObject = (DatabaseObject)treeFavoriteItems.SelectedNode.Tag;
                        // SelectedNode.Parent.Parent is the server node, whose Name is the server
                        // key, and the database node's Text is the database name.
                        string serverKey = treeFavoriteItems.SelectedNode.Parent.Parent.Name;
                        string databaseName = treeFavoriteItems.SelectedNode.Parent.Text;
                        string objectName = databaseObject.ObjectName;
                        MdmConnection mdmConnection = ApplicationState.AvailableConnections[serverKey];
                        string dataSource = mdmConnection.DataSource;

                        // The old display name is read before the Tag is updated, because it
                        // identifies the stored record that has to be renamed.
                        string tableDisplayName = databaseObject.DisplayObjectName;
                        string newDisplayName = e.Label;

                        // A non-null result means the same table on the same data source and
                        // database already has a favorite with the requested name.
                        MyFavoriteTableInfo existing = ApplicationConfig.GetMyFavoriteTable(
                            dataSource, databaseName, objectName, newDisplayName);

                        if (existing != null)
                        {
                            // CancelEdit puts the old label back. Editing is then switched on
                            // again and restarted so the user can choose another name.
                            e.CancelEdit = true;
                            MessageBox.Show(DialogMessages.MyFavoriteTableDisplayNameAlreadyExists,
                                "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            treeFavoriteItems.LabelEdit = true;
                            e.Node.BeginEdit();
                        }
                        else
                        {
                            bool isUpdated = ApplicationConfig.UpdateFavoriteTableDisplayName(
                                dataSource, databaseName, objectName, tableDisplayName, newDisplayName);

                            // The in-memory DisplayObjectName changes only when the config update
                            // succeeded.
                            if (isUpdated)
                            {
                                databaseObject.DisplayObjectName = e.Label;
                            }
                            else
                            {
                                // If the config was not updated, the label reverts, so the tree
                                // and the stored favorites keep the same name.
                                e.CancelEdit = true;
                            }
                        }
                    }
                }
                else
                {
                    // Blank names are refused: the old label is restored, a warning is shown and
                    // the editor reopens on the same node.
                    e.CancelEdit = true;
                    MessageBox.Show("The label cannot be blank.",
                        "Rename Label", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Node.BeginEdit();
                }
            }
            else
                treeFavoriteItems.LabelEdit = false;
        }

        /// <summary>
        /// Finds the stored favorite from the node's parents, its Tag's object name and the node's
        /// visible text as the display name. A successful rename keeps that text equal to the
        /// stored name. The node is removed only when the config reports a deletion.
        /// </summary>
        private void deleteFavoriteTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DatabaseObject databaseObject = (DatabaseObject)treeFavoriteItems.SelectedNode.Tag;
            string serverKey = treeFavoriteItems.SelectedNode.Parent.Parent.Name;
            string databaseName = treeFavoriteItems.SelectedNode.Parent.Text;
            string objectName = databaseObject.ObjectName;
            MdmConnection mdmConnection = ApplicationState.AvailableConnections[serverKey];
            string dataSource = mdmConnection.DataSource;
            string tableDisplayName = treeFavoriteItems.SelectedNode.Text;

            bool isDeleted = ApplicationConfig.RemoveFavoriteTable(dataSource, databaseName, objectName,
                tableDisplayName);

            if (isDeleted)
                treeFavoriteItems.SelectedNode.Remove();
        }

        private void addToFavoritesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Nothing happens without a selected node; otherwise the code expects the level-2
            // table node on which the menu was opened.
            if (treeItems.SelectedNode == null) return;

            DatabaseObject databaseObject = (DatabaseObject)treeItems.SelectedNode.Tag;
            string serverKey = treeItems.SelectedNode.Parent.Parent.Name;
            string databaseName = treeItems.SelectedNode.Parent.Text;
            string objectName = databaseObject.ObjectName;
            MdmConnection mdmConnection = ApplicationState.AvailableConnections[serverKey];
            string dataSource = mdmConnection.DataSource;
            // The visible node text, which may be a display name from extended properties, is
            // offered as the starting favorite name.
            string tableDisplayName = treeItems.SelectedNode.Text;

            // The tab switches before the dialog opens, so the new favorite appears in the visible
            // tree.
            SwitchToMyFavoritesTabIfNeeded();
            AddToFavoritesForm addToFavoritesForm = new AddToFavoritesForm(dataSource, databaseName,
                objectName, tableDisplayName);

            // Nothing is stored unless the dialog returns OK. The saved name is the one confirmed
            // in the dialog, not the proposed one.
            var dr = addToFavoritesForm.ShowDialog();
            if (dr == DialogResult.OK)
            {
                string confirmedDisplayName = addToFavoritesForm.ConfirmedDisplayName;

                MyFavoriteTableInfo myFavoriteTableInfo = new MyFavoriteTableInfo(
                    dataSource, databaseName, objectName, confirmedDisplayName, null, null, null);

                ApplicationConfig.AddFavoriteTable(myFavoriteTableInfo);

                // Adds the single new node directly instead of rebuilding the whole favorites
                // tree.
                AddTableToMyFavoritesTreeItems(serverKey, myFavoriteTableInfo);
            }
        }

        /// <summary>
        /// Works only from the cache. Open servers without a cache entry or without a node in the
        /// All Tables tree are skipped, and the rest have their database and table nodes rebuilt
        /// under the new filter. The favorites tree is not filtered.
        /// </summary>
        private void FilterDatabaseTableSelector(string filter)
        {
            treeItems.BeginUpdate();

            foreach (string serverKey in ApplicationState.OpenConnections)
            {
                if (!ApplicationState.TableCache.ContainsKey(serverKey)) continue;

                TableCacheEntry cacheEntry = ApplicationState.TableCache[serverKey];

                if (!treeItems.Nodes.ContainsKey(serverKey)) continue;
                TreeNode serverNode = treeItems.Nodes[serverKey];

                AddDatabaseTableNodes(serverNode, serverKey, cacheEntry, filter);
            }

            treeItems.EndUpdate();

            // ExpandAll runs after EndUpdate so every database that still has matches is shown
            // open.
            treeItems.ExpandAll();
        }

        /// <summary>
        /// A null key or a key missing from AvailableConnections makes this a no-op. Otherwise the
        /// cache is reloaded from the server first, because both tree builders read only from
        /// ApplicationState.TableCache.
        /// </summary>
        public void RefreshDatabaseTableSelector(string serverKey, bool refreshMyFavorites = true)
        {
            if (serverKey == null || !ApplicationState.AvailableConnections.ContainsKey(serverKey)) return;

            RefreshDatabaseTableCacheForKey(serverKey);
            TableCacheEntry cacheEntry = ApplicationState.TableCache[serverKey];

            // A short-lived provider on the connection database supplies the cloud flag and
            // product version used for the server node's icon and label; it is disposed
            // immediately.
            IDatabaseProvider databaseProvider = ProviderInstanceCreator.CreateDatabaseProvider(
                cacheEntry.Connection, cacheEntry.Connection.ConnectionDatabase, false);
            bool isCloudServer = databaseProvider.IsCloudServer();
            string serverProductVersion = databaseProvider.GetServerProductVersion();
            databaseProvider.Dispose();

            // Version and cloud flag only matter when the server node is new, because
            // AddServerNode returns an existing node unchanged.
            RefreshAllTablesTreeItems(serverKey, serverProductVersion, isCloudServer);

            if (refreshMyFavorites)
                RefreshMyFavoritesTreeItems(serverKey, serverProductVersion, isCloudServer);
        }

        /// <summary>
        /// Reuses the server node, rebuilds its database nodes with the last filter, then collapses
        /// every server in the tree. A server with exactly one database node is expanded all the
        /// way so its tables show at once; otherwise only its database level is opened.
        /// </summary>
        private void RefreshAllTablesTreeItems(string serverKey, string serverProductVersion, bool isCloudServer)
        {
            treeItems.BeginUpdate();
            TableCacheEntry cacheEntry = ApplicationState.TableCache[serverKey];

            TreeNode serverNode = AddServerNode(treeItems, serverKey, cacheEntry, serverProductVersion, isCloudServer);
            AddDatabaseTableNodes(serverNode, serverKey, cacheEntry, LastSelectedFilter);

            treeItems.EndUpdate();
            treeItems.CollapseAll();
            if (treeItems.Nodes.ContainsKey(serverKey))
            {
                if (treeItems.Nodes[serverKey].Nodes.Count == 1)
                    treeItems.Nodes[serverKey].ExpandAll();
                else
                    treeItems.Nodes[serverKey].Expand();
            }
        }

        /// <summary>
        /// Builds the favorites side for one server; unlike All Tables, the server node is always
        /// fully expanded and no filter applies.
        /// </summary>
        private void RefreshMyFavoritesTreeItems(string serverKey, string serverProductVersion, bool isCloudServer)
        {
            treeFavoriteItems.BeginUpdate();
            TableCacheEntry cacheEntry = ApplicationState.TableCache[serverKey];

            TreeNode serverNode = AddServerNode(treeFavoriteItems, serverKey, cacheEntry, serverProductVersion,
                isCloudServer);

            AddMyFavoritesDatabaseTableNodes(serverNode, serverKey, cacheEntry);

            treeFavoriteItems.EndUpdate();
            treeFavoriteItems.CollapseAll();
            if (treeFavoriteItems.Nodes.ContainsKey(serverKey))
            {
                treeFavoriteItems.Nodes[serverKey].ExpandAll();
            }
        }

        /// <summary>
        /// Builds a fresh entry and replaces any existing one under the same key, so no lists from
        /// the previous load survive.
        /// </summary>
        private static void RefreshDatabaseTableCacheForKey(string serverKey)
        {
            MdmConnection mdmConnection = ApplicationState.AvailableConnections[serverKey];
            TableCacheEntry cacheEntry = new TableCacheEntry {Key = serverKey, Connection = mdmConnection};
            RefreshDatabaseTableCacheHelper(cacheEntry);

            if (ApplicationState.TableCache.ContainsKey(serverKey))
            {
                ApplicationState.TableCache[serverKey] = cacheEntry;
            }
            else
            {
                ApplicationState.TableCache.Add(serverKey, cacheEntry);
            }
        }

        /// <summary>
        /// Fills the entry in two stages. First it collects the database names and versions: with
        /// ConnectUsingDefaultDatabase, a single query lists every database on the server;
        /// otherwise each configured database is queried on its own. Then it loads table lists,
        /// object types, colors, display names and hidden tables for all those databases in
        /// parallel.
        /// </summary>
        private static void RefreshDatabaseTableCacheHelper(TableCacheEntry cacheEntry)
        {
            List<string> databaseList = new List<string>();

            // Clear
            cacheEntry.TableDictionary.Clear();
            cacheEntry.DatabaseConnectionColor.Clear();
            // The per-database dictionaries start empty; the others are replaced as a whole later
            // on.
            cacheEntry.DatabaseVersionDictionary.Clear();

            if (cacheEntry.Connection.ConnectUsingDefaultDatabase)
            {
                IDatabaseProvider databaseProvider = ProviderInstanceCreator.CreateDatabaseProvider(
                    cacheEntry.Connection, cacheEntry.Connection.ConnectionDatabase, false);
                List<DatabaseVersion> databaseVersions = databaseProvider.GetDatabases();
                databaseProvider.Dispose();

                foreach (DatabaseVersion databaseVersion in databaseVersions)
                {
                    databaseList.Add(databaseVersion.DatabaseName);
                    // Dictionary.Add throws on a duplicate key; the other branch avoids duplicates
                    // by checking databaseList first.
                    cacheEntry.DatabaseVersionDictionary.Add(databaseVersion.DatabaseName, databaseVersion);
                }
            }
            else
            {
                // One provider is opened per configured database, because that database may be the
                // only one the login can reach.
                foreach (string connectionDatabase in cacheEntry.Connection.DatabaseNames)
                {
                    IDatabaseProvider databaseProvider = ProviderInstanceCreator.CreateDatabaseProvider(
                        cacheEntry.Connection, connectionDatabase, false);
                    List<DatabaseVersion> databaseVersions = databaseProvider.GetDatabases();
                    databaseProvider.Dispose();

                    // A null result from one database is skipped and does not end the loop.
                    if (databaseVersions == null) continue;
                    foreach (DatabaseVersion databaseVersion in databaseVersions)
                    {
                        // Only the entry matching the configured name is kept. For example, with
                        // configured names Sales and HR, the provider opened on Sales contributes
                        // only its Sales row, even if it lists other databases.
                        if (databaseVersion.DatabaseName != connectionDatabase ||
                            databaseList.Contains(databaseVersion.DatabaseName))
                            continue;

                        databaseList.Add(databaseVersion.DatabaseName);
                        cacheEntry.DatabaseVersionDictionary.Add(databaseVersion.DatabaseName, databaseVersion);
                    }
                }
            }

            // Thread-safe temporary maps, keyed by database name, because several parallel
            // iterations write at once. Each name occurs once in databaseList, so each TryAdd runs
            // once per key.
            ConcurrentDictionary<string, List<string>> concurrentTableListTmp = new ConcurrentDictionary<string, List<string>>();
            ConcurrentDictionary<string, string> concurrentColorTmp = new ConcurrentDictionary<string, string>();
            ConcurrentDictionary<string, Dictionary<string, string>> concurrentDisplayNameTmp =
                new ConcurrentDictionary<string, Dictionary<string, string>>();
            ConcurrentDictionary<string, Dictionary<string, string>> concurrentObjectTypeTmp =
                new ConcurrentDictionary<string, Dictionary<string, string>>();
            ConcurrentDictionary<string, List<string>> concurrentIsHiddenTmp =
                new ConcurrentDictionary<string, List<string>>();
            // Failures are queued instead of thrown so that one unreachable database does not stop
            // the others from loading.
            ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
            // Up to 16 databases are queried at the same time, and each iteration opens and
            // releases its own providers.
            Parallel.ForEach(databaseList, new ParallelOptions { MaxDegreeOfParallelism = 16 }, database =>
            {
                ITableDataProvider tableDataProvider = null;
                IExtendedPropertyProvider extendedPropertyProvider = null;
                try
                {
                    tableDataProvider =
                        ProviderInstanceCreator.CreateTableDataProvider(cacheEntry.Connection, database, true);
                    List<string> tableList = tableDataProvider.GetTableList(out Dictionary<string, string> objectType);
                    // Disposed right after use; the finally block also disposes it, so the
                    // provider is released as well when GetTableList throws.
                    tableDataProvider.Dispose();
                    // Table list and object types are recorded before any extended-property call.
                    // If those calls later throw, the database still appears, with default names,
                    // no color and nothing hidden.
                    concurrentTableListTmp.TryAdd(database, tableList);
                    concurrentObjectTypeTmp.TryAdd(database, objectType);

                    extendedPropertyProvider =
                        ProviderInstanceCreator.CreateExtendedPropertyProvider(cacheEntry.Connection, database);
                    concurrentColorTmp.TryAdd(database, extendedPropertyProvider.GetConnectionColor());
                    concurrentDisplayNameTmp.TryAdd(database, extendedPropertyProvider.GetTableDisplayNames());
                    concurrentIsHiddenTmp.TryAdd(database, extendedPropertyProvider.GetHiddenTables());
                }
                catch (Exception ex)
                {
                    exceptions.Enqueue(ex);
                }
                finally
                {
                    tableDataProvider?.Dispose();
                    extendedPropertyProvider?.Dispose();
                }
            });

            // Only the number of successful table lists picks the message. If there are none,
            // every exception message is shown, separated by blank lines. If at least one database
            // loaded, a general notice is shown and loading continues with the partial results.
            if (exceptions.Count > 0)
            {
                // Error out if none of the databases was returned.
                if (concurrentTableListTmp.Count == 0)
                {
                    MessageBox.Show(string.Join(Environment.NewLine + Environment.NewLine, exceptions.Select(x => x.Message)),
                        "Unable to connect to the database(s).",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Unable to connect to all databases." + Environment.NewLine +
                                    "Please specify the database at login for faster connectivity.",
                        "Unable to connect to the database(s).",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            // Sort dictionaries
            var sortedDictionary = concurrentTableListTmp.ToDictionary(kv => kv.Key, kv => kv.Value)
                .OrderBy(kv => kv.Key);
            // Ordered by database name before being copied into the dictionary that
            // AddDatabaseTableNodes enumerates.
            cacheEntry.TableDictionary = sortedDictionary.ToDictionary(keyItem => keyItem.Key,
                valueItem => valueItem.Value);

            // Colors go into the dictionary cleared above; Add would throw if a key were already
            // present.
            foreach (KeyValuePair<string, string> kv in concurrentColorTmp)
            {
                string connectionDatabase = kv.Key;
                string color = kv.Value;
                cacheEntry.DatabaseConnectionColor.Add(connectionDatabase, color);
            }

            // Display names, object types and hidden lists replace the entry's dictionaries
            // wholesale, keyed by database name.
            cacheEntry.TableDisplayNameDictionary = concurrentDisplayNameTmp.ToDictionary(x => x.Key, x => x.Value);
            cacheEntry.ObjectTypeDictionary = concurrentObjectTypeTmp.ToDictionary(x => x.Key, x => x.Value);
            cacheEntry.IsHiddenTableDictionary = concurrentIsHiddenTmp.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Rebuilds the nodes under one server from the cache alone. Missing per-database maps
        /// default to empty, so a table falls back to its own name, to the Table object type and to
        /// not hidden. Tables are sorted by display name and kept only if they pass the
        /// hidden-table setting and the filter, which matches, ignoring case, either the table name
        /// or the display name.
        /// </summary>
        private static void AddDatabaseTableNodes(TreeNode serverNode, string serverKey, TableCacheEntry cacheEntry,
            string filter)
        {
            Dictionary<string, List<string>> tableDictionary = cacheEntry.TableDictionary;
            Dictionary<string, string> databaseConnectionColor = cacheEntry.DatabaseConnectionColor;
            Dictionary<string, Dictionary<string, string>> tableDisplayNameDictionary =
                cacheEntry.TableDisplayNameDictionary;

            Dictionary<string, Dictionary<string, string>> objectTypeDictionary =
                cacheEntry.ObjectTypeDictionary;

            Dictionary<string, List<string>> isHiddenTableDictionary =
                cacheEntry.IsHiddenTableDictionary;

            Dictionary<string, DatabaseVersion> databaseVersionDictionary = cacheEntry.DatabaseVersionDictionary;

            foreach (KeyValuePair<string, List<string>> keyValuePair in tableDictionary)
            {
                string databaseName = keyValuePair.Key;

                List<string> tables = keyValuePair.Value;

                Dictionary<string, string> tableDisplayNames = tableDisplayNameDictionary.ContainsKey(databaseName)
                    ? tableDisplayNameDictionary[databaseName]
                    : new Dictionary<string, string>();

                Dictionary<string, string> objectTypes = objectTypeDictionary.ContainsKey(databaseName)
                    ? objectTypeDictionary[databaseName]
                    : new Dictionary<string, string>();

                List<string> hiddenTables = isHiddenTableDictionary.ContainsKey(databaseName)
                    ? isHiddenTableDictionary[databaseName]
                    : new List<string>();
                
                // Databases without version information are skipped, because node icons and
                // Synapse handling need it.
                if (!databaseVersionDictionary.ContainsKey(databaseName)) continue;

                // Sorting is done on the display name, so renamed tables sit where their visible
                // label belongs rather than where their source name would.
                var orderByDisplayName = tables.Select(tableName => new
                    {
                        TableName = tableName,
                        TableDisplayName = tableDisplayNames.ContainsKey(tableName)
                            ? tableDisplayNames[tableName]
                            : tableName,
                        ObjectType = objectTypes.ContainsKey(tableName)
                            ? objectTypes[tableName]
                            : InternalObjectTypes.Table,
                        IsHidden = hiddenTables.Contains(tableName)
                    })
                    .OrderBy(x => x.TableDisplayName);

                // An existing database node is kept and emptied instead of replaced, and a node
                // removed by an earlier filter is created again here, because the cache still
                // lists that database.
                if (!serverNode.Nodes.ContainsKey(databaseName))
                {
                    string color =
                        databaseConnectionColor.ContainsKey(databaseName)
                            ? databaseConnectionColor[databaseName]
                            : null;
                    AddDatabaseNode(serverNode, serverKey, databaseVersionDictionary[databaseName], color);
                }
                else
                {
                    serverNode.Nodes[databaseName].Nodes.Clear();
                }

                foreach (var table in orderByDisplayName)
                {
                    // Hidden tables are listed only when ShowHiddenTables is on in the config.
                    if (!ApplicationConfig.ShowHiddenTables && table.IsHidden) continue;

                    // Apply filter
                    if (!string.IsNullOrEmpty(filter) &&
                        !table.TableName.ToLowerInvariant().Contains(filter.ToLowerInvariant()) &&
                        !table.TableDisplayName.ToLowerInvariant().Contains(filter.ToLowerInvariant())) continue;

                    // Reached only when there is no filter or the filter is a substring of either
                    // name. For example, the filter "cust" keeps a table named Customer and also a
                    // table whose display name is Customers.
                    AddTableNode(serverNode.Nodes[databaseName], databaseVersionDictionary[databaseName], 
                        table.TableName, table.TableDisplayName, table.ObjectType);
                }

                // GetNodeCount(true) counts every descendant, so zero means no table survived. An
                // empty database node is removed under any filter, but without a filter an empty
                // Azure Synapse database stays visible.
                if (serverNode.Nodes[databaseName].GetNodeCount(true) == 0)
                {
                    // Only remove database nodes if a filter is applied or if they are not Azure Synapse
                    if (!string.IsNullOrEmpty(filter))
                        serverNode.Nodes.RemoveByKey(databaseName);
                    else if (!databaseVersionDictionary[databaseName].IsAzureSynapse) // Keep synapse databases
                        serverNode.Nodes.RemoveByKey(databaseName);
                }
            }
        }

        /// <summary>
        /// Server nodes are keyed by serverKey, which the disconnect, refresh and load code later
        /// read back from Name. The label joins data source, product version and user ID, for
        /// example "srv1 (15.0 - alice)". An existing node is returned as it is, so its label and
        /// icon are not updated.
        /// </summary>
        private static TreeNode AddServerNode(TreeView tree, string serverKey, TableCacheEntry cacheEntry,
            string serverProductVersion, bool isCloudServer)
        {
            TreeNode serverNode;
            if (!tree.Nodes.ContainsKey(serverKey))
            {
                string iconKey = GetServerNodeImageKey(serverKey, isCloudServer);
                serverNode = tree.Nodes.Add(serverKey, 
                    cacheEntry.Connection.DataSource + " (" + serverProductVersion + " - " +
                    cacheEntry.Connection.UserID + ")");

                serverNode.ImageKey = iconKey;
                serverNode.SelectedImageKey = iconKey;
            }
            else
            {
                serverNode = tree.Nodes[serverKey];
            }

            return serverNode;
        }

        /// <summary>
        /// Key and text are both the database name: the builders find the node by key, and the load
        /// and favorite code read the name back from Parent.Text.
        /// </summary>
        private static TreeNode AddDatabaseNode(TreeNode serverNode, string serverKey, DatabaseVersion databaseVersion, string databaseConnectionColor)
        {
            TreeNode databaseNode = serverNode.Nodes.Add(databaseVersion.DatabaseName, 
                databaseVersion.DatabaseName);
            
            string iconKey = GetDatabaseNodeImageKey(serverKey, databaseVersion.IsAzureSynapse);

            databaseNode.NodeFont = FontDatabaseNode;
            databaseNode.ImageKey = iconKey;
            databaseNode.SelectedImageKey = iconKey;
            
            // The stored color is an HTML color string such as "#FF0000", turned into the node's
            // text color; without one the node keeps the default color.
            if (databaseConnectionColor != null)
                databaseNode.ForeColor = ColorTranslator.FromHtml(databaseConnectionColor);
            
            return databaseNode;
        }

        /// <summary>
        /// Table nodes are keyed "database.table", for example "Sales.Orders", and their text is
        /// the display name. The object type string itself serves as the image key, so a node shows
        /// an icon only when that string matches a key in the tree's image list.
        /// </summary>
        private static TreeNode AddTableNode(TreeNode databaseNode, DatabaseVersion databaseVersion,
            string tableName, string tableDisplayName, string objectType)
        {
            TreeNode tableNode = databaseNode.Nodes.Add(databaseNode.Name + "." + tableName, tableDisplayName);

            // Only change imageKey for Azure Synapse databases
            string imageKey = objectType;
            if (databaseVersion.IsAzureSynapse)
            {
                // On Azure Synapse the object type holds the distribution kind, which only picks
                // the icon. The DatabaseObject then gets the plain Table type, so loading handles
                // it like any other table.
                switch (objectType)
                {
                    case "ROUND_ROBIN": imageKey = "synapsetableroundrobin"; break;
                    case "REPLICATE": imageKey = "synapsetablereplicate"; break;
                    case "HASH": imageKey = "synapsetablehash"; break;
                }

                // Set object type to table when loading the table
                objectType = InternalObjectTypes.Table;
            }

            // The Tag carries the source name, effective object type and display name; the load,
            // favorite, rename and change-history code all read them from here.
            tableNode.Tag = new DatabaseObject(tableName, objectType, tableDisplayName);
            
            tableNode.ImageKey = imageKey;
            tableNode.SelectedImageKey = imageKey;

            // The tooltip reveals the source name only when a display name hides it.
            if (tableDisplayName != tableName)
                tableNode.ToolTipText = "Source: " + tableName;

            return tableNode;
        }

        /// <summary>
        /// Checks that Excel is not in edit mode, activates the managed workbook, and asks before
        /// replacing a sheet with unsaved changes; "No" aborts the load. It then reads the table's
        /// identity from the selected node and either runs the preload filter dialog or loads the
        /// table directly through the ribbon.
        /// </summary>
        private void LoadTableFromSelector(bool forcePreloadFilter = false, bool isTop1000 = false)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            XlApplication.ActivateManagedWorkbook();

            // A dummy sheet holds no loaded table, so it cannot hold changes that would be lost.
            if (!CurrentManagedSheet.IsDummy)
            {
                if (CurrentManagedSheet.ChangeTracker.DataChanged())
                {
                    DialogResult dr = MessageBox.Show(DialogMessages.SaveDialogDisconnectWarning, "Warning",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (dr == DialogResult.No)
                        return;
                }
            }

            // Assumes a level-2 node is selected: both callers reach this only from a table node.
            string serverKey = treeItems.SelectedNode.Parent.Parent.Name;
            string databaseName = treeItems.SelectedNode.Parent.Text;
            DatabaseObject databaseObject = (DatabaseObject)treeItems.SelectedNode.Tag;
            string tableName = databaseObject.ObjectName;
            string objectType = databaseObject.ObjectType;
            string displayName = databaseObject.DisplayObjectName;

            MdmConnection mdmConnection = ApplicationState.AvailableConnections[serverKey];

            // With the preload filter, the dialog's WHERE clause, its parameters and its SELECT
            // clause are passed on. Cancelling returns before the change tracker is reset or the
            // ribbon tab is activated.
            if (forcePreloadFilter)
            {
                PreloadFilterForm preloadFilterForm = new PreloadFilterForm(mdmConnection, databaseName, tableName, objectType, -1, null);
                preloadFilterForm.ShowDialog();

                if (preloadFilterForm.IsOk)
                {
                    string preloadWhereClause = preloadFilterForm.WhereClause;
                    IDictionary<string, object> preloadWhereClauseParameters = preloadFilterForm.WhereClauseParameters;
                    string selectClause = preloadFilterForm.SelectClause;

                    // The form is disposed only after its WhereClause, WhereClauseParameters and
                    // SelectClause have been read into locals.
                    preloadFilterForm.Dispose();

                    CurrentRibbon.ProcessTableDropdownChange(mdmConnection, databaseName, tableName,
                        displayName, objectType, preloadWhereClause, preloadWhereClauseParameters,
                        false, false, false, false, selectClause, false);
                }
                else
                {
                    preloadFilterForm.Dispose();
                    return;
                }
            }
            else
            {
                CurrentRibbon.ProcessTableDropdownChange(mdmConnection, databaseName, tableName,
                    displayName, objectType, null, null, false, forcePreloadFilter, isTop1000, false, null, true);
            }

            // The change tracker is cleared after the load, so the freshly loaded table does not
            // count as an unsaved edit.
            CurrentManagedSheet?.ChangeTracker.Reset();

            CurrentRibbon.tabAddIn.RibbonUI.ActivateTab("tabAddIn");
            // Control returns to the ribbon tab, and the application state is set once the load
            // has finished.
            XlApplication.SetApplicationState(true, null);
        }

        /// <summary>
        /// Uses the same edit-mode and unsaved-change checks as LoadTableFromSelector. It then
        /// looks up the stored favorite by data source, database, object name and display name, and
        /// loads the table with that favorite's WHERE clause, parameters and SELECT clause.
        /// </summary>
        private void LoadTableFromMyFavoritesSelector()
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            XlApplication.ActivateManagedWorkbook();

            if (!CurrentManagedSheet.IsDummy)
            {
                if (CurrentManagedSheet.ChangeTracker.DataChanged())
                {
                    DialogResult dr = MessageBox.Show(DialogMessages.SaveDialogDisconnectWarning, "Warning",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (dr == DialogResult.No)
                        return;
                }
            }

            string serverKey = treeFavoriteItems.SelectedNode.Parent.Parent.Name;
            string databaseName = treeFavoriteItems.SelectedNode.Parent.Text;
            DatabaseObject databaseObject = (DatabaseObject)treeFavoriteItems.SelectedNode.Tag;
            string tableName = databaseObject.ObjectName;
            string objectType = databaseObject.ObjectType;
            string displayName = databaseObject.DisplayObjectName;

            MdmConnection mdmConnection = ApplicationState.AvailableConnections[serverKey];
            string dataSource = mdmConnection.DataSource;

            // Matching uses the Tag's DisplayObjectName, which is why the rename handler updates
            // the Tag together with the config.
            MyFavoriteTableInfo myFavoriteTableInfo = ApplicationConfig.GetMyFavoriteTable(dataSource, databaseName,
                tableName, displayName);

            // When no stored favorite matches, a message is shown and nothing is loaded; the sheet
            // is left as it was.
            if (myFavoriteTableInfo == null)
            {
                MessageBox.Show("Something went wrong when getting info to load your favorite table.",
                    "Something went wrong", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            CurrentRibbon.ProcessTableDropdownChange(mdmConnection, databaseName, tableName, displayName, objectType,
                myFavoriteTableInfo.WhereClause, myFavoriteTableInfo.WhereClauseParameters,
                false, false, false, false, myFavoriteTableInfo.SelectClause, true);

            CurrentManagedSheet?.ChangeTracker.Reset();

            CurrentRibbon.tabAddIn.RibbonUI.ActivateTab("tabAddIn");
            XlApplication.SetApplicationState(true, null);
        }

        /// <summary>
        /// The check avoids setting SelectedTab again when the favorites tab is already shown.
        /// </summary>
        public void SwitchToMyFavoritesTabIfNeeded()
        {
            if (tabTables.SelectedTab != tabPageMyFavorites)
                tabTables.SelectedTab = tabPageMyFavorites;
        }

        /// <summary>
        /// Builds the favorites nodes for one server. It reads the favorites for the connection's
        /// data source, limited to the configured database names, or passing null when the
        /// connection uses the default database, and groups them by database. Databases without
        /// cached version data are skipped. Object types come from the cache or default to Table,
        /// and no hidden or text filter applies.
        /// </summary>
        private void AddMyFavoritesDatabaseTableNodes(TreeNode serverNode, string serverKey, TableCacheEntry cacheEntry)
        {
            string[] databaseNames = !cacheEntry.Connection.ConnectUsingDefaultDatabase
                ? cacheEntry.Connection.DatabaseNames
                : null;
            
            IEnumerable<MyFavoriteTableInfo> myFavorites = ApplicationConfig.GetMyFavoriteTables(cacheEntry.Connection.DataSource, databaseNames);

            // Group favorites by database name
            var myFavoritesByDatabase = myFavorites
                .GroupBy(x => x.DatabaseName)
                .ToDictionary(x => x.Key, y => y.Select(x => x));

            Dictionary<string, string> databaseConnectionColor = cacheEntry.DatabaseConnectionColor;
            Dictionary<string, Dictionary<string, string>> objectTypeDictionary = cacheEntry.ObjectTypeDictionary;
            Dictionary<string, DatabaseVersion> databaseVersionDictionary = cacheEntry.DatabaseVersionDictionary;

            foreach (KeyValuePair<string, IEnumerable<MyFavoriteTableInfo>> keyValuePair in myFavoritesByDatabase)
            {
                string databaseName = keyValuePair.Key;

                IEnumerable<MyFavoriteTableInfo> tables = keyValuePair.Value;

                Dictionary<string, string> objectTypes = objectTypeDictionary.ContainsKey(databaseName)
                    ? objectTypeDictionary[databaseName]
                    : new Dictionary<string, string>();

                if (!databaseVersionDictionary.ContainsKey(databaseName)) continue;

                var orderByDisplayName = tables.Select(x => new
                    {
                        TableName = x.TableName,
                        TableDisplayName = x.DisplayName,
                        ObjectType = objectTypes.ContainsKey(x.TableName)
                            ? objectTypes[x.TableName]
                            : InternalObjectTypes.Table,
                    })
                    .OrderBy(x => x.TableDisplayName);

                if (!serverNode.Nodes.ContainsKey(databaseName))
                {
                    string color =
                        databaseConnectionColor.ContainsKey(databaseName)
                            ? databaseConnectionColor[databaseName]
                            : null;
                    AddDatabaseNode(serverNode, serverKey, databaseVersionDictionary[databaseName], color);
                }
                else
                {
                    serverNode.Nodes[databaseName].Nodes.Clear();
                }

                foreach (var table in orderByDisplayName)
                {
                    AddTableNode(serverNode.Nodes[databaseName], databaseVersionDictionary[databaseName],
                        table.TableName, table.TableDisplayName, table.ObjectType);
                }

                // A database whose favorites produced no nodes is removed, with no Synapse
                // exception as in the All Tables tree.
                if (serverNode.Nodes[databaseName].GetNodeCount(true) == 0)
                {
                    serverNode.Nodes.RemoveByKey(databaseName);
                }
            }
        }
        
        /// <summary>
        /// Adds one favorite without rebuilding the tree. A server product version is always
        /// fetched, but it is only used when the server node has to be created. If the favorite's
        /// database is missing from the cache, the update is ended and nothing is added.
        /// </summary>
        public void AddTableToMyFavoritesTreeItems(string serverKey, MyFavoriteTableInfo myFavoriteTableInfo)
        {
            treeFavoriteItems.BeginUpdate();
            TableCacheEntry cacheEntry = ApplicationState.TableCache[serverKey];

            Dictionary<string, string> databaseConnectionColor = cacheEntry.DatabaseConnectionColor;
            Dictionary<string, Dictionary<string, string>> objectTypeDictionary = cacheEntry.ObjectTypeDictionary;

            IDatabaseProvider databaseProvider = ProviderInstanceCreator.CreateDatabaseProvider(cacheEntry.Connection, 
                cacheEntry.Connection.ConnectionDatabase, false);
            string serverProductVersion = databaseProvider.GetServerProductVersion();
            databaseProvider.Dispose();

            if (!cacheEntry.DatabaseVersionDictionary.ContainsKey(myFavoriteTableInfo.DatabaseName))
            {
                // EndUpdate must match the BeginUpdate above before this early return, or the tree
                // would stop repainting.
                treeFavoriteItems.EndUpdate();
                return;
            }
            
            DatabaseVersion databaseVersion = cacheEntry.DatabaseVersionDictionary[myFavoriteTableInfo.DatabaseName];

            TreeNode serverNode = treeFavoriteItems.Nodes.ContainsKey(serverKey)
                ? treeFavoriteItems.Nodes[serverKey]
                : null;

            if (serverNode == null)
            {
                // A new server node here takes its cloud flag from the database version, not from
                // the provider as the refresh path does.
                serverNode = AddServerNode(treeFavoriteItems, serverKey, cacheEntry, serverProductVersion, 
                    databaseVersion.IsCloudServer);
            }

            // Add database node
            if (!serverNode.Nodes.ContainsKey(myFavoriteTableInfo.DatabaseName))
            {
                string color =
                    databaseConnectionColor.ContainsKey(myFavoriteTableInfo.DatabaseName)
                        ? databaseConnectionColor[myFavoriteTableInfo.DatabaseName]
                        : null;
                AddDatabaseNode(serverNode, serverKey, databaseVersion, color);
            }
            
            // Add table node

            Dictionary<string, string> objectTypes = objectTypeDictionary.ContainsKey(myFavoriteTableInfo.DatabaseName)
                ? objectTypeDictionary[myFavoriteTableInfo.DatabaseName]
                : new Dictionary<string, string>();

            string objectType = objectTypes.ContainsKey(myFavoriteTableInfo.TableName)
                ? objectTypes[myFavoriteTableInfo.TableName]
                : InternalObjectTypes.Table;

            // The node is appended at the end of its database, so it is not sorted by display name
            // until the next refresh.
            TreeNode tableNode = AddTableNode(serverNode.Nodes[myFavoriteTableInfo.DatabaseName], 
                databaseVersion, myFavoriteTableInfo.TableName, myFavoriteTableInfo.DisplayName, objectType);

            treeFavoriteItems.EndUpdate();
            // The parent database node is expanded after EndUpdate so the new favorite is visible
            // right away.
            tableNode.Parent.Expand();

            SwitchToMyFavoritesTabIfNeeded();
        }

        /// <summary>
        /// Asks for a point in time, then loads the temporal table filtered to rows that changed
        /// after it. The provider must report exactly two hidden period columns, the first used as
        /// the start column and the second as the end; any other count shows a message and stops.
        /// </summary>
        private void viewChangesSinceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DateTimePickerDialog dateTimePickerDialog = new DateTimePickerDialog();
            dateTimePickerDialog.ShowDialog();

            if (dateTimePickerDialog.IsOk)
            {
                string serverKey = treeItems.SelectedNode.Parent.Parent.Name;
                string databaseName = treeItems.SelectedNode.Parent.Text;
                DatabaseObject databaseObject = (DatabaseObject)treeItems.SelectedNode.Tag;
                string tableName = databaseObject.ObjectName;
                string objectType = databaseObject.ObjectType;
                string displayName = databaseObject.DisplayObjectName;

                MdmConnection mdmConnection = ApplicationState.AvailableConnections[serverKey];

                Dictionary<string, object> parameters = new Dictionary<string, object>();

                // Get the hidden period columns of the temporal table
                ITableDataProvider tableDataProvider =
                    ProviderInstanceCreator.CreateTableDataProvider(mdmConnection, databaseName, false);

                // The period column names come from the provider, not from the user, so they can
                // be placed directly in the clause text.
                List<string> hiddenTemporalColumns = tableDataProvider.GetHiddenTemporalColumnsFor(tableName);
                tableDataProvider.Dispose();
                if (hiddenTemporalColumns.Count != 2)
                {
                    MessageBox.Show("Issue occurred trying to view table changes.",
                        "Show changes issue", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                string startDateUtcColumn = hiddenTemporalColumns[0];
                string endDateUtcColumn = hiddenTemporalColumns[1];
                // A row matches if it began after the chosen time, or if it ended after it and its
                // end is not the open-ended maximum value. For example, a row valid from T1 to T2
                // with T1 earlier and T2 later than the chosen time matches because it was closed
                // afterwards.
                string preloadWhereClause =
                    $" WHERE ({startDateUtcColumn} > @paramChangeDate " +
                    $"OR ({endDateUtcColumn} > @paramChangeDate " +
                    $"AND {endDateUtcColumn} <> '9999-12-31 23:59:59.9999999'))"; // Only if the table is System-Versioned on MS SQL

                // The chosen time is bound as the @paramChangeDate parameter instead of being
                // written into the clause text.
                parameters.Add("@paramChangeDate", dateTimePickerDialog.SelectedDateTime);

                XlApplication.ActivateManagedWorkbook();

                CurrentRibbon.ProcessTableDropdownChange(mdmConnection,
                    databaseName,
                    tableName,
                    displayName,
                    objectType,
                    preloadWhereClause,
                    parameters,
                    true,
                    false,
                    false,
                    true,
                    null,
                    false);

                CurrentManagedSheet?.ChangeTracker.Reset();

                CurrentRibbon.tabAddIn.RibbonUI.ActivateTab("tabAddIn");
                XlApplication.SetApplicationState(true, null);
            }
        }
        
        /// <summary>
        /// SQL Server picks between the cloud and local icon from the flag. Databricks, PostgreSQL
        /// and SAP get their own icons, and any other type or unknown key falls back to
        /// "server_cloud".
        /// </summary>
        private static string GetServerNodeImageKey(string serverKey, bool isCloudServer)
        {
            if (ApplicationState.AvailableConnections.ContainsKey(serverKey))
            {
                switch (ApplicationState.AvailableConnections[serverKey].ServerConnectionType)
                {
                    case ServerType.Databricks:
                        return "server_databricks";
                    case ServerType.PostgreSQL:
                        return "server_postgres";
                    case ServerType.SAP:
                        return "server_sap";
                    case ServerType.SQLServer:
                        return isCloudServer ? "server_cloud" : "server_local";
                    default:
                        return "server_cloud";
                }
            }
            return "server_cloud";
        }

        /// <summary>
        /// Azure Synapse takes priority over the connection type; otherwise only Databricks
        /// connections get a special database icon.
        /// </summary>
        private static string GetDatabaseNodeImageKey(string serverKey, bool isAzureSynapse)
        {
            if (isAzureSynapse) return "database_azuresynapse";
            
            if (ApplicationState.AvailableConnections.ContainsKey(serverKey) && 
                ApplicationState.AvailableConnections[serverKey].ServerConnectionType == ServerType.Databricks) return "database_databricks";
            
            return "database";
        }
    }
}
