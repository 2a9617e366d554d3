namespace SyreRo.Forms
{
    partial class PreloadFilterForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreloadFilterForm));
            this.gbRows = new System.Windows.Forms.GroupBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.dtpAsOfTime = new System.Windows.Forms.DateTimePicker();
            this.cbAsOf = new System.Windows.Forms.CheckBox();
            this.dtpAsOfDate = new System.Windows.Forms.DateTimePicker();
            this.gridRowFilter = new System.Windows.Forms.DataGridView();
            this.ColumnName = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.FilterAction = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.FilterCriteria = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnLoadData = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cmRemoveRow = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miRemoveRow = new System.Windows.Forms.ToolStripMenuItem();
            this.gbColumns = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tvColumns = new NoDoubleClickTreeView();
            this.imageListColumns = new System.Windows.Forms.ImageList(this.components);
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.cbSelectAllColumns = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.gbRows.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridRowFilter)).BeginInit();
            this.cmRemoveRow.SuspendLayout();
            this.gbColumns.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbRows
            // 
            this.gbRows.Controls.Add(this.splitContainer1);
            this.gbRows.Location = new System.Drawing.Point(455, 12);
            this.gbRows.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gbRows.Name = "gbRows";
            this.gbRows.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gbRows.Size = new System.Drawing.Size(817, 433);
            this.gbRows.TabIndex = 0;
            this.gbRows.TabStop = false;
            this.gbRows.Text = "Rows";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(3, 17);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.dtpAsOfTime);
            this.splitContainer1.Panel1.Controls.Add(this.cbAsOf);
            this.splitContainer1.Panel1.Controls.Add(this.dtpAsOfDate);
            this.splitContainer1.Panel2.Controls.Add(this.gridRowFilter);
            this.splitContainer1.Size = new System.Drawing.Size(811, 414);
            this.splitContainer1.SplitterDistance = 36;
            this.splitContainer1.TabIndex = 1;
            // 
            // dtpAsOfTime
            // 
            this.dtpAsOfTime.CustomFormat = "";
            this.dtpAsOfTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtpAsOfTime.Location = new System.Drawing.Point(338, 7);
            this.dtpAsOfTime.Name = "dtpAsOfTime";
            this.dtpAsOfTime.ShowUpDown = true;
            this.dtpAsOfTime.Size = new System.Drawing.Size(119, 22);
            this.dtpAsOfTime.TabIndex = 3;
            this.dtpAsOfTime.Value = new System.DateTime(2022, 4, 28, 0, 0, 0, 0);
            // 
            // cbAsOf
            // 
            this.cbAsOf.AutoSize = true;
            this.cbAsOf.Location = new System.Drawing.Point(3, 9);
            this.cbAsOf.Name = "cbAsOf";
            this.cbAsOf.Size = new System.Drawing.Size(64, 20);
            this.cbAsOf.TabIndex = 2;
            this.cbAsOf.Text = "As Of:";
            this.cbAsOf.UseVisualStyleBackColor = true;
            this.cbAsOf.CheckedChanged += new System.EventHandler(this.cbAsOf_CheckedChanged);
            // 
            // dtpAsOfDate
            // 
            this.dtpAsOfDate.CustomFormat = "";
            this.dtpAsOfDate.Location = new System.Drawing.Point(73, 7);
            this.dtpAsOfDate.Name = "dtpAsOfDate";
            this.dtpAsOfDate.Size = new System.Drawing.Size(259, 22);
            this.dtpAsOfDate.TabIndex = 1;
            this.dtpAsOfDate.Value = new System.DateTime(2022, 4, 28, 0, 0, 0, 0);
            // 
            // gridRowFilter
            // 
            this.gridRowFilter.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridRowFilter.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnName,
            this.FilterAction,
            this.FilterCriteria});
            this.gridRowFilter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridRowFilter.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.gridRowFilter.Location = new System.Drawing.Point(0, 0);
            this.gridRowFilter.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gridRowFilter.Name = "gridRowFilter";
            this.gridRowFilter.RowHeadersWidth = 51;
            this.gridRowFilter.RowTemplate.Height = 24;
            this.gridRowFilter.Size = new System.Drawing.Size(811, 374);
            this.gridRowFilter.TabIndex = 0;
            this.gridRowFilter.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridRowFilter_CellMouseUp);
            this.gridRowFilter.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridRowFilter_CellValueChanged);
            this.gridRowFilter.CurrentCellDirtyStateChanged += new System.EventHandler(this.gridRowFilter_CurrentCellDirtyStateChanged);
            // 
            // ColumnName
            // 
            this.ColumnName.HeaderText = "Column Name";
            this.ColumnName.MinimumWidth = 6;
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.Width = 200;
            // 
            // FilterAction
            // 
            this.FilterAction.HeaderText = "Filter Action";
            this.FilterAction.MinimumWidth = 6;
            this.FilterAction.Name = "FilterAction";
            this.FilterAction.Width = 150;
            // 
            // FilterCriteria
            // 
            this.FilterCriteria.HeaderText = "Filter Criteria";
            this.FilterCriteria.MinimumWidth = 6;
            this.FilterCriteria.Name = "FilterCriteria";
            this.FilterCriteria.Width = 200;
            // 
            // btnLoadData
            // 
            this.btnLoadData.Location = new System.Drawing.Point(503, 477);
            this.btnLoadData.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnLoadData.Name = "btnLoadData";
            this.btnLoadData.Size = new System.Drawing.Size(137, 28);
            this.btnLoadData.TabIndex = 1;
            this.btnLoadData.Text = "Load Data";
            this.btnLoadData.UseVisualStyleBackColor = true;
            this.btnLoadData.Click += new System.EventHandler(this.btnLoadData_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(646, 477);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(137, 28);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // cmRemoveRow
            // 
            this.cmRemoveRow.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cmRemoveRow.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miRemoveRow});
            this.cmRemoveRow.Name = "cmRemoveRow";
            this.cmRemoveRow.Size = new System.Drawing.Size(166, 28);
            this.cmRemoveRow.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmRemoveRow_ItemClicked);
            // 
            // miRemoveRow
            // 
            this.miRemoveRow.Name = "miRemoveRow";
            this.miRemoveRow.Size = new System.Drawing.Size(165, 24);
            this.miRemoveRow.Text = "Remove Row";
            // 
            // gbColumns
            // 
            this.gbColumns.Controls.Add(this.tableLayoutPanel1);
            this.gbColumns.Location = new System.Drawing.Point(12, 12);
            this.gbColumns.Name = "gbColumns";
            this.gbColumns.Size = new System.Drawing.Size(437, 430);
            this.gbColumns.TabIndex = 3;
            this.gbColumns.TabStop = false;
            this.gbColumns.Text = "Columns";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tvColumns, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 18);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(431, 409);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // tvColumns
            // 
            this.tvColumns.AllowDrop = true;
            this.tvColumns.CheckBoxes = true;
            this.tvColumns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvColumns.ImageIndex = 1;
            this.tvColumns.ImageList = this.imageListColumns;
            this.tvColumns.Location = new System.Drawing.Point(3, 33);
            this.tvColumns.Name = "tvColumns";
            this.tvColumns.SelectedImageIndex = 1;
            this.tvColumns.ShowLines = false;
            this.tvColumns.ShowNodeToolTips = true;
            this.tvColumns.ShowPlusMinus = false;
            this.tvColumns.ShowRootLines = false;
            this.tvColumns.Size = new System.Drawing.Size(425, 373);
            this.tvColumns.TabIndex = 0;
            this.tvColumns.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvColumns_BeforeCheck);
            this.tvColumns.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvColumns_AfterCheck);
            this.tvColumns.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvColumns_ItemDrag);
            this.tvColumns.DragDrop += new System.Windows.Forms.DragEventHandler(this.tvColumns_DragDrop);
            this.tvColumns.DragEnter += new System.Windows.Forms.DragEventHandler(this.tvColumns_DragEnter);
            this.tvColumns.DragOver += new System.Windows.Forms.DragEventHandler(this.tvColumns_DragOver);
            // 
            // imageListColumns
            // 
            this.imageListColumns.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListColumns.ImageStream")));
            this.imageListColumns.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListColumns.Images.SetKeyName(0, "NoPK");
            this.imageListColumns.Images.SetKeyName(1, "PK");
            this.imageListColumns.Images.SetKeyName(2, "UQ");
            this.imageListColumns.Images.SetKeyName(3, "DisabledCheckbox");
            this.imageListColumns.Images.SetKeyName(4, "Warning");
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 70F));
            this.tableLayoutPanel2.Controls.Add(this.cbSelectAllColumns, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.label1, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(425, 24);
            this.tableLayoutPanel2.TabIndex = 5;
            // 
            // cbSelectAllColumns
            // 
            this.cbSelectAllColumns.AutoSize = true;
            this.cbSelectAllColumns.Checked = true;
            this.cbSelectAllColumns.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSelectAllColumns.Location = new System.Drawing.Point(5, 3);
            this.cbSelectAllColumns.Margin = new System.Windows.Forms.Padding(5, 3, 3, 3);
            this.cbSelectAllColumns.Name = "cbSelectAllColumns";
            this.cbSelectAllColumns.Size = new System.Drawing.Size(85, 18);
            this.cbSelectAllColumns.TabIndex = 0;
            this.cbSelectAllColumns.Text = "Select All";
            this.cbSelectAllColumns.UseVisualStyleBackColor = true;
            this.cbSelectAllColumns.CheckedChanged += new System.EventHandler(this.cbSelectAllColumns_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Right;
            this.label1.Location = new System.Drawing.Point(227, 3);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(198, 21);
            this.label1.TabIndex = 5;
            this.label1.Text = "Drag && drop to re-order columns";
            // 
            // PreloadFilterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1282, 516);
            this.Controls.Add(this.gbColumns);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnLoadData);
            this.Controls.Add(this.gbRows);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(1300, 563);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(1300, 563);
            this.Name = "PreloadFilterForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Preload Filter";
            this.gbRows.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridRowFilter)).EndInit();
            this.cmRemoveRow.ResumeLayout(false);
            this.gbColumns.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox gbRows;
        private System.Windows.Forms.Button btnLoadData;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.DataGridView gridRowFilter;
        private System.Windows.Forms.ContextMenuStrip cmRemoveRow;
        private System.Windows.Forms.ToolStripMenuItem miRemoveRow;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnName;
        private System.Windows.Forms.DataGridViewComboBoxColumn FilterAction;
        private System.Windows.Forms.DataGridViewTextBoxColumn FilterCriteria;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.CheckBox cbAsOf;
        private System.Windows.Forms.DateTimePicker dtpAsOfDate;
        private System.Windows.Forms.DateTimePicker dtpAsOfTime;
        private System.Windows.Forms.GroupBox gbColumns;
        private System.Windows.Forms.CheckBox cbSelectAllColumns;
        private NoDoubleClickTreeView tvColumns;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ImageList imageListColumns;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label label1;
    }
}
