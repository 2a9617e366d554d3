// Stand-in for Excel's main window, which is part of Excel (Windows only, not on this machine). A plain
// WinForms window showing, at the top, the ribbons of the add-in (loaded through the ribbon managers of
// the factory's RibbonFactory, as Office does when it opens a window), in the centre the grid of the
// active sheet (SheetGridControl, from the Excel stand-in), and at the right the visible custom task
// panes. The ribbon and the panes follow the add-in's changes live; clicking a ribbon control raises its
// Click. Closing the window closes the open workbooks, which raises WorkbookBeforeClose; when a handler
// cancels, the window stays open.
//
// The host creates it after the add-in's Initialize (so the task pane collections exist) and after
// CreateRibbonExtensibilityObject (so the ribbon managers exist).

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The Excel window: ribbon, sheet grid and task panes.
    /// </summary>
    public class ExcelWindow : Form
    {
        private const string WorkbookRibbonId = "Microsoft.Excel.Workbook";

        private readonly Application application;
        private readonly ApplicationFactory factory;
        private readonly TabControl ribbonTabs = new TabControl { Dock = DockStyle.Top, Height = 160 };
        private readonly Panel sidePanel = new Panel { Dock = DockStyle.Right, Visible = false };
        private readonly Dictionary<RibbonComponent, object> ribbonViews = new Dictionary<RibbonComponent, object>();
        private readonly HashSet<RibbonComponent> followed = new HashSet<RibbonComponent>();
        private readonly Dictionary<CustomTaskPane, Panel> paneViews = new Dictionary<CustomTaskPane, Panel>();
        private readonly Image checkedBox = DrawCheckBox(ButtonState.Checked);
        private readonly Image uncheckedBox = DrawCheckBox(ButtonState.Normal);

        public ExcelWindow(Application app, ApplicationFactory factory)
        {
            this.application = app;
            this.factory = factory;
            this.Text = "Excel";
            this.Size = new Size(1280, 900);

            // Docking goes from the last control added to the first: ribbon on top, panes right, grid fills.
            this.Controls.Add(new SheetGridControl(app) { Dock = DockStyle.Fill });
            this.Controls.Add(this.sidePanel);
            this.Controls.Add(this.ribbonTabs);

            foreach (var collection in factory.CustomTaskPaneCollections)
                collection.Changed += (s, e) => this.SyncTaskPanes();
            this.SyncTaskPanes();

            var ribbonFactory = factory.GetRibbonFactory();
            foreach (var ribbonManager in ribbonFactory.RibbonManagers)
                ribbonManager.GetCustomUI(WorkbookRibbonId);

            foreach (var ribbon in ribbonFactory.Ribbons.Where(x => x.RibbonUI != null))
            {
                ribbon.TabActivated += this.Ribbon_TabActivated;
                foreach (var tab in ribbon.Tabs)
                    this.AddTab(tab);
            }
        }

        /// <summary>Closes every open workbook; if one of them stays open (close cancelled), so does the window.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            foreach (Workbook workbook in this.application.Workbooks)
            {
                if (!workbook.TryClose())
                {
                    e.Cancel = true;
                    break;
                }
            }

            base.OnFormClosing(e);
        }

        #region Ribbon

        private void AddTab(RibbonTab tab)
        {
            var page = new TabPage { Name = tab.Name };
            var groups = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            foreach (var group in tab.Groups)
            {
                var strip = new ToolStrip { Dock = DockStyle.None, GripStyle = ToolStripGripStyle.Hidden, CanOverflow = false };
                group.Items.CollectionChanged += (s, e) => this.FillGroup(group, strip);
                this.FillGroup(group, strip);
                groups.Controls.Add(strip);
            }

            page.Controls.Add(groups);
            this.ribbonTabs.TabPages.Add(page);
            this.Follow(tab, page);
        }

        /// <summary>A group is a tool strip: its label in bold, then its controls.</summary>
        private void FillGroup(RibbonGroup group, ToolStrip strip)
        {
            strip.Items.Clear();
            strip.Items.Add(new ToolStripLabel { Font = new System.Drawing.Font(this.Font, FontStyle.Bold) });
            foreach (var control in group.Items)
                strip.Items.Add(this.CreateItem(control, false));

            this.Follow(group, strip);
        }

        private ToolStripItem CreateItem(RibbonControl control, bool inMenu)
        {
            ToolStripItem item;
            switch (control)
            {
                case RibbonButton button:
                    item = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
                    item.Click += (s, e) => button.PerformClick();
                    break;
                case RibbonToggleButton toggleButton:
                    item = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
                    item.Click += (s, e) => toggleButton.PerformClick();
                    break;
                case RibbonCheckBox checkBox:
                    item = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
                    item.Click += (s, e) => checkBox.PerformClick();
                    break;
                case RibbonSplitButton splitButton:
                    var split = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripSplitButton();
                    if (split is ToolStripSplitButton splitPart)
                        splitPart.ButtonClick += (s, e) => splitButton.PerformClick();
                    else
                        split.Click += (s, e) => splitButton.PerformClick();
                    this.FillDropDown(split, splitButton.Items);
                    splitButton.Items.CollectionChanged += (s, e) => this.FillDropDown(split, splitButton.Items);
                    item = split;
                    break;
                case RibbonMenu menu:
                    var dropDown = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
                    this.FillDropDown(dropDown, menu.Items);
                    menu.Items.CollectionChanged += (s, e) => this.FillDropDown(dropDown, menu.Items);
                    item = dropDown;
                    break;
                case RibbonLabel _:
                    item = new ToolStripLabel();
                    break;
                default:
                    item = new ToolStripSeparator();
                    break;
            }

            this.Follow(control, item);
            return item;
        }

        private void FillDropDown(ToolStripDropDownItem item, IList<RibbonControl> controls)
        {
            item.DropDownItems.Clear();
            foreach (var control in controls)
                item.DropDownItems.Add(this.CreateItem(control, true));
        }

        /// <summary>Shows <paramref name="component"/> as <paramref name="view"/> and keeps the view up to date.</summary>
        private void Follow(RibbonComponent component, object view)
        {
            this.ribbonViews[component] = view;
            if (this.followed.Add(component))
                component.PropertyChanged += (s, e) => this.Apply((RibbonComponent)s);

            this.Apply(component);
        }

        private void Apply(RibbonComponent component)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => this.Apply(component)));
                return;
            }

            if (!this.ribbonViews.TryGetValue(component, out var view))
                return;

            switch (view)
            {
                case TabPage page:
                    page.Text = component.Label;
                    break;
                case ToolStrip strip:
                    strip.Visible = component.Visible;
                    strip.Items[0].Text = component.Label;
                    break;
                case ToolStripItem item:
                    var control = (RibbonControl)component;
                    var isChecked = (control as RibbonToggleButton)?.Checked ?? (control as RibbonCheckBox)?.Checked ?? false;
                    item.Available = control.Visible;
                    item.Enabled = control.Enabled;
                    item.ToolTipText = string.Join(Environment.NewLine, new[] { control.ScreenTip, control.SuperTip }.Where(x => !string.IsNullOrEmpty(x)));
                    item.Text = control.Label;
                    if (item is ToolStripMenuItem menuItem)
                        menuItem.Checked = isChecked;
                    else if (control is RibbonCheckBox)
                        item.Image = isChecked ? this.checkedBox : this.uncheckedBox;
                    else if (item is ToolStripButton button)
                        button.Checked = isChecked;

                    break;
            }
        }

        /// <summary>The image of a check box on the ribbon (a check box is a tool strip button showing it).</summary>
        private static Image DrawCheckBox(ButtonState state)
        {
            var image = new Bitmap(13, 13);
            using (var graphics = Graphics.FromImage(image))
                ControlPaint.DrawCheckBox(graphics, 0, 0, 13, 13, state | ButtonState.Flat);

            return image;
        }

        private void Ribbon_TabActivated(object sender, EventArgs e)
        {
            var page = this.ribbonTabs.TabPages[((RibbonBase)sender).ActiveTabId];
            if (page != null)
                this.ribbonTabs.SelectedTab = page;
        }

        #endregion

        #region Task panes

        /// <summary>Adds a view for each new pane and drops the views of removed (disposed) panes.</summary>
        private void SyncTaskPanes()
        {
            var panes = this.factory.CustomTaskPaneCollections.SelectMany(x => x).ToList();

            foreach (var removed in this.paneViews.Keys.Except(panes).ToList())
            {
                var view = this.paneViews[removed];
                view.Controls.Remove(removed.Control);
                this.sidePanel.Controls.Remove(view);
                view.Dispose();
                this.paneViews.Remove(removed);
            }

            foreach (var added in panes.Where(x => !this.paneViews.ContainsKey(x)))
            {
                var view = new Panel { Dock = DockStyle.Right, Visible = false };
                added.Control.Dock = DockStyle.Fill;
                view.Controls.Add(added.Control);
                view.Controls.Add(new Label { Text = added.Title, Dock = DockStyle.Top, Font = new System.Drawing.Font(this.Font, FontStyle.Bold) });
                this.sidePanel.Controls.Add(view);
                this.paneViews.Add(added, view);
                added.VisibleChanged += (s, e) => this.LayoutTaskPanes();
            }

            this.LayoutTaskPanes();
        }

        /// <summary>
        /// Shows the visible panes side by side at their widths; hides the side panel when none is visible.
        /// The side panel is shown first, so that a pane's control is visible when it is created and its Load runs.
        /// </summary>
        private void LayoutTaskPanes()
        {
            var width = this.paneViews.Keys.Where(x => x.Visible).Sum(x => x.Width);
            this.sidePanel.Width = width;
            this.sidePanel.Visible = width > 0;

            foreach (var pair in this.paneViews)
            {
                pair.Value.Width = pair.Key.Width;
                pair.Value.Visible = pair.Key.Visible;
            }
        }

        #endregion
    }
}
