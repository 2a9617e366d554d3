using SyreRo.Model;

namespace SyreRo.Forms
{
    partial class DatabaseTableSelector
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseTableSelector));
            this.imageListDBIcons = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshServerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tableContextMenuRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.preloadFilterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewChangesSinceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addToFavoritesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabTables = new System.Windows.Forms.TabControl();
            this.tabPageAllTables = new System.Windows.Forms.TabPage();
            this.lblInfo = new System.Windows.Forms.Label();
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.lblFilter = new System.Windows.Forms.Label();
            this.treeItems = new System.Windows.Forms.TreeView();
            this.tabPageMyFavorites = new System.Windows.Forms.TabPage();
            this.treeFavoriteItems = new System.Windows.Forms.TreeView();
            this.imageListTab = new System.Windows.Forms.ImageList(this.components);
            this.myFavoritesContextMenuRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.renameFavoriteTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteFavoriteTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuRightClick.SuspendLayout();
            this.tableContextMenuRightClick.SuspendLayout();
            this.tabTables.SuspendLayout();
            this.tabPageAllTables.SuspendLayout();
            this.tabPageMyFavorites.SuspendLayout();
            this.myFavoritesContextMenuRightClick.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageListDBIcons
            // 
            this.imageListDBIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListDBIcons.ImageStream")));
            this.imageListDBIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListDBIcons.Images.SetKeyName(0, "database");
            this.imageListDBIcons.Images.SetKeyName(1, "table");
            this.imageListDBIcons.Images.SetKeyName(2, "server_local");
            this.imageListDBIcons.Images.SetKeyName(3, "server_cloud");
            this.imageListDBIcons.Images.SetKeyName(4, "view");
            this.imageListDBIcons.Images.SetKeyName(5, "temporaltable");
            this.imageListDBIcons.Images.SetKeyName(6, "database_azuresynapse");
            this.imageListDBIcons.Images.SetKeyName(7, "synapsetablehash");
            this.imageListDBIcons.Images.SetKeyName(8, "synapsetablereplicate");
            this.imageListDBIcons.Images.SetKeyName(9, "synapsetableroundrobin");
            this.imageListDBIcons.Images.SetKeyName(10, "server_sap");
            this.imageListDBIcons.Images.SetKeyName(11, "server_postgres");
            this.imageListDBIcons.Images.SetKeyName(12, "server_databricks");
            this.imageListDBIcons.Images.SetKeyName(13, "database_databricks");
            // 
            // contextMenuRightClick
            // 
            this.contextMenuRightClick.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuRightClick.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectToolStripMenuItem,
            this.disconnectToolStripMenuItem,
            this.refreshServerToolStripMenuItem});
            this.contextMenuRightClick.Name = "contextMenuRightClick";
            this.contextMenuRightClick.Size = new System.Drawing.Size(152, 76);
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Size = new System.Drawing.Size(151, 24);
            this.connectToolStripMenuItem.Text = "Connect...";
            this.connectToolStripMenuItem.Click += new System.EventHandler(this.connectToolStripMenuItem_Click);
            // 
            // disconnectToolStripMenuItem
            // 
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            this.disconnectToolStripMenuItem.Size = new System.Drawing.Size(151, 24);
            this.disconnectToolStripMenuItem.Text = "Disconnect";
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.disconnectToolStripMenuItem_Click);
            // 
            // refreshServerToolStripMenuItem
            // 
            this.refreshServerToolStripMenuItem.Name = "refreshServerToolStripMenuItem";
            this.refreshServerToolStripMenuItem.Size = new System.Drawing.Size(151, 24);
            this.refreshServerToolStripMenuItem.Text = "Refresh";
            this.refreshServerToolStripMenuItem.Click += new System.EventHandler(this.refreshServerToolStripMenuItem_Click);
            // 
            // tableContextMenuRightClick
            // 
            this.tableContextMenuRightClick.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.tableContextMenuRightClick.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.preloadFilterToolStripMenuItem,
            this.viewChangesSinceToolStripMenuItem,
            this.addToFavoritesToolStripMenuItem});
            this.tableContextMenuRightClick.Name = "contextMenuRightClick";
            this.tableContextMenuRightClick.Size = new System.Drawing.Size(217, 76);
            // 
            // preloadFilterToolStripMenuItem
            // 
            this.preloadFilterToolStripMenuItem.Name = "preloadFilterToolStripMenuItem";
            this.preloadFilterToolStripMenuItem.Size = new System.Drawing.Size(216, 24);
            this.preloadFilterToolStripMenuItem.Text = "Preload Filter...";
            this.preloadFilterToolStripMenuItem.Click += new System.EventHandler(this.preloadFilterToolStripMenuItem_Click);
            // 
            // viewChangesSinceToolStripMenuItem
            // 
            this.viewChangesSinceToolStripMenuItem.Name = "viewChangesSinceToolStripMenuItem";
            this.viewChangesSinceToolStripMenuItem.Size = new System.Drawing.Size(216, 24);
            this.viewChangesSinceToolStripMenuItem.Text = "View Changes since...";
            this.viewChangesSinceToolStripMenuItem.Click += new System.EventHandler(this.viewChangesSinceToolStripMenuItem_Click);
            // 
            // addToFavoritesToolStripMenuItem
            // 
            this.addToFavoritesToolStripMenuItem.Name = "addToFavoritesToolStripMenuItem";
            this.addToFavoritesToolStripMenuItem.Size = new System.Drawing.Size(216, 24);
            this.addToFavoritesToolStripMenuItem.Text = "Add to Favorites";
            this.addToFavoritesToolStripMenuItem.Click += new System.EventHandler(this.addToFavoritesToolStripMenuItem_Click);
            // 
            // tabTables
            // 
            this.tabTables.Controls.Add(this.tabPageAllTables);
            this.tabTables.Controls.Add(this.tabPageMyFavorites);
            this.tabTables.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabTables.ImageList = this.imageListTab;
            this.tabTables.Location = new System.Drawing.Point(0, 0);
            this.tabTables.Margin = new System.Windows.Forms.Padding(4);
            this.tabTables.Name = "tabTables";
            this.tabTables.SelectedIndex = 0;
            this.tabTables.Size = new System.Drawing.Size(320, 541);
            this.tabTables.TabIndex = 11;
            // 
            // tabPageAllTables
            // 
            this.tabPageAllTables.Controls.Add(this.lblInfo);
            this.tabPageAllTables.Controls.Add(this.txtFilter);
            this.tabPageAllTables.Controls.Add(this.lblFilter);
            this.tabPageAllTables.Controls.Add(this.treeItems);
            this.tabPageAllTables.Location = new System.Drawing.Point(4, 25);
            this.tabPageAllTables.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageAllTables.Name = "tabPageAllTables";
            this.tabPageAllTables.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageAllTables.Size = new System.Drawing.Size(312, 512);
            this.tabPageAllTables.TabIndex = 0;
            this.tabPageAllTables.Text = "All Tables";
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(4, 38);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(170, 16);
            this.lblInfo.TabIndex = 14;
            this.lblInfo.Text = "Double click to select table:";
            // 
            // txtFilter
            // 
            this.txtFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFilter.Location = new System.Drawing.Point(49, 6);
            this.txtFilter.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(260, 22);
            this.txtFilter.TabIndex = 13;
            this.txtFilter.TextChanged += new System.EventHandler(this.txtFilter_TextChanged);
            // 
            // lblFilter
            // 
            this.lblFilter.AutoSize = true;
            this.lblFilter.Location = new System.Drawing.Point(4, 10);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(36, 16);
            this.lblFilter.TabIndex = 12;
            this.lblFilter.Text = "Filter";
            // 
            // treeItems
            // 
            this.treeItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeItems.ImageIndex = 1;
            this.treeItems.ImageList = this.imageListDBIcons;
            this.treeItems.ItemHeight = 22;
            this.treeItems.Location = new System.Drawing.Point(4, 62);
            this.treeItems.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.treeItems.Name = "treeItems";
            this.treeItems.SelectedImageIndex = 0;
            this.treeItems.ShowNodeToolTips = true;
            this.treeItems.Size = new System.Drawing.Size(305, 444);
            this.treeItems.TabIndex = 11;
            this.treeItems.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeItems_NodeMouseClick);
            this.treeItems.MouseClick += new System.Windows.Forms.MouseEventHandler(this.treeItems_MouseClick);
            this.treeItems.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeItems_MouseDoubleClick);
            // 
            // tabPageMyFavorites
            // 
            this.tabPageMyFavorites.Controls.Add(this.treeFavoriteItems);
            this.tabPageMyFavorites.ImageKey = "my_favorites";
            this.tabPageMyFavorites.Location = new System.Drawing.Point(4, 25);
            this.tabPageMyFavorites.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageMyFavorites.Name = "tabPageMyFavorites";
            this.tabPageMyFavorites.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageMyFavorites.Size = new System.Drawing.Size(312, 512);
            this.tabPageMyFavorites.TabIndex = 1;
            this.tabPageMyFavorites.Text = "My Favorites";
            // 
            // treeFavoriteItems
            // 
            this.treeFavoriteItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeFavoriteItems.ImageIndex = 1;
            this.treeFavoriteItems.ImageList = this.imageListDBIcons;
            this.treeFavoriteItems.ItemHeight = 22;
            this.treeFavoriteItems.Location = new System.Drawing.Point(4, 4);
            this.treeFavoriteItems.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.treeFavoriteItems.Name = "treeFavoriteItems";
            this.treeFavoriteItems.SelectedImageIndex = 0;
            this.treeFavoriteItems.ShowNodeToolTips = true;
            this.treeFavoriteItems.Size = new System.Drawing.Size(304, 504);
            this.treeFavoriteItems.TabIndex = 12;
            this.treeFavoriteItems.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeFavoriteItems_AfterLabelEdit);
            this.treeFavoriteItems.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeFavoriteItems_NodeMouseClick);
            this.treeFavoriteItems.MouseClick += new System.Windows.Forms.MouseEventHandler(this.treeFavoriteItems_MouseClick);
            this.treeFavoriteItems.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeFavoriteItems_MouseDoubleClick);
            // 
            // imageListTab
            // 
            this.imageListTab.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTab.ImageStream")));
            this.imageListTab.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListTab.Images.SetKeyName(0, "my_favorites");
            // 
            // myFavoritesContextMenuRightClick
            // 
            this.myFavoritesContextMenuRightClick.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.myFavoritesContextMenuRightClick.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameFavoriteTableToolStripMenuItem,
            this.deleteFavoriteTableToolStripMenuItem});
            this.myFavoritesContextMenuRightClick.Name = "contextMenuRightClick";
            this.myFavoritesContextMenuRightClick.Size = new System.Drawing.Size(137, 56);
            // 
            // renameFavoriteTableToolStripMenuItem
            // 
            this.renameFavoriteTableToolStripMenuItem.Image = global::SyreRo.Properties.Resources.rename;
            this.renameFavoriteTableToolStripMenuItem.Name = "renameFavoriteTableToolStripMenuItem";
            this.renameFavoriteTableToolStripMenuItem.Size = new System.Drawing.Size(136, 26);
            this.renameFavoriteTableToolStripMenuItem.Text = "Rename";
            this.renameFavoriteTableToolStripMenuItem.Click += new System.EventHandler(this.renameFavoriteTableToolStripMenuItem_Click);
            // 
            // deleteFavoriteTableToolStripMenuItem
            // 
            this.deleteFavoriteTableToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("deleteFavoriteTableToolStripMenuItem.Image")));
            this.deleteFavoriteTableToolStripMenuItem.Name = "deleteFavoriteTableToolStripMenuItem";
            this.deleteFavoriteTableToolStripMenuItem.Size = new System.Drawing.Size(136, 26);
            this.deleteFavoriteTableToolStripMenuItem.Text = "Delete";
            this.deleteFavoriteTableToolStripMenuItem.Click += new System.EventHandler(this.deleteFavoriteTableToolStripMenuItem_Click);
            // 
            // DatabaseTableSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabTables);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "DatabaseTableSelector";
            this.Size = new System.Drawing.Size(320, 541);
            this.Load += new System.EventHandler(this.DatabaseTableSelector_Load);
            this.contextMenuRightClick.ResumeLayout(false);
            this.tableContextMenuRightClick.ResumeLayout(false);
            this.tabTables.ResumeLayout(false);
            this.tabPageAllTables.ResumeLayout(false);
            this.tabPageAllTables.PerformLayout();
            this.tabPageMyFavorites.ResumeLayout(false);
            this.myFavoritesContextMenuRightClick.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.ImageList imageListDBIcons;
        private System.Windows.Forms.ContextMenuStrip contextMenuRightClick;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem refreshServerToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip tableContextMenuRightClick;
        private System.Windows.Forms.ToolStripMenuItem preloadFilterToolStripMenuItem;
        private System.Windows.Forms.TabControl tabTables;
        private System.Windows.Forms.TabPage tabPageAllTables;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.TextBox txtFilter;
        private System.Windows.Forms.Label lblFilter;
        private System.Windows.Forms.TreeView treeItems;
        private System.Windows.Forms.TabPage tabPageMyFavorites;
        private System.Windows.Forms.ImageList imageListTab;
        private System.Windows.Forms.TreeView treeFavoriteItems;
        private System.Windows.Forms.ContextMenuStrip myFavoritesContextMenuRightClick;
        private System.Windows.Forms.ToolStripMenuItem renameFavoriteTableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteFavoriteTableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addToFavoritesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewChangesSinceToolStripMenuItem;
    }
}
