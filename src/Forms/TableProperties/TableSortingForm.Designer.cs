namespace SyreRo.Forms.TableProperties
{
    partial class TableSortingForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableSortingForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.grpSorting = new System.Windows.Forms.GroupBox();
            this.gridViewSorting = new System.Windows.Forms.DataGridView();
            this.ColumnName = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.SortDirection = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.cmRemoveRow = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miRemoveRow = new System.Windows.Forms.ToolStripMenuItem();
            this.grpSorting.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSorting)).BeginInit();
            this.cmRemoveRow.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(149, 300);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(108, 32);
            this.btnCancel.TabIndex = 17;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnExport
            // 
            this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExport.Location = new System.Drawing.Point(-30, 300);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(108, 32);
            this.btnExport.TabIndex = 16;
            this.btnExport.Text = "Confirm";
            this.btnExport.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(257, 244);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(108, 32);
            this.button1.TabIndex = 19;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(143, 244);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(108, 32);
            this.btnSave.TabIndex = 18;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // grpSorting
            // 
            this.grpSorting.Controls.Add(this.gridViewSorting);
            this.grpSorting.Location = new System.Drawing.Point(12, 12);
            this.grpSorting.Name = "grpSorting";
            this.grpSorting.Size = new System.Drawing.Size(482, 226);
            this.grpSorting.TabIndex = 20;
            this.grpSorting.TabStop = false;
            this.grpSorting.Text = "Sorting";
            // 
            // gridViewSorting
            // 
            this.gridViewSorting.AllowDrop = true;
            this.gridViewSorting.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridViewSorting.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnName,
            this.SortDirection});
            this.gridViewSorting.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridViewSorting.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.gridViewSorting.Location = new System.Drawing.Point(3, 18);
            this.gridViewSorting.Name = "gridViewSorting";
            this.gridViewSorting.RowHeadersWidth = 51;
            this.gridViewSorting.RowTemplate.Height = 24;
            this.gridViewSorting.Size = new System.Drawing.Size(476, 205);
            this.gridViewSorting.TabIndex = 1;
            this.gridViewSorting.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridViewSorting_CellMouseUp);
            this.gridViewSorting.DragDrop += new System.Windows.Forms.DragEventHandler(this.gridViewSorting_DragDrop);
            this.gridViewSorting.DragOver += new System.Windows.Forms.DragEventHandler(this.gridViewSorting_DragOver);
            this.gridViewSorting.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridViewSorting_MouseDown);
            this.gridViewSorting.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridViewSorting_MouseMove);
            // 
            // ColumnName
            // 
            this.ColumnName.HeaderText = "Column Name";
            this.ColumnName.MinimumWidth = 6;
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.Width = 200;
            // 
            // SortDirection
            // 
            this.SortDirection.HeaderText = "Sort Direction";
            this.SortDirection.MinimumWidth = 6;
            this.SortDirection.Name = "SortDirection";
            this.SortDirection.Width = 125;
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
            // TableSortingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(504, 285);
            this.Controls.Add(this.grpSorting);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnExport);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(522, 332);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(522, 332);
            this.Name = "TableSortingForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Table Sorting";
            this.grpSorting.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSorting)).EndInit();
            this.cmRemoveRow.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.GroupBox grpSorting;
        private System.Windows.Forms.DataGridView gridViewSorting;
        private System.Windows.Forms.ContextMenuStrip cmRemoveRow;
        private System.Windows.Forms.ToolStripMenuItem miRemoveRow;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnName;
        private System.Windows.Forms.DataGridViewComboBoxColumn SortDirection;
    }
}
