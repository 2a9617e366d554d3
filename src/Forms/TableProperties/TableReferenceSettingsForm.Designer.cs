namespace SyreRo.Forms.TableProperties
{
    partial class TableReferenceSettingsForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableReferenceSettingsForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.gbTableReferenceSettings = new System.Windows.Forms.GroupBox();
            this.gridViewReferenceDisplaySettings = new System.Windows.Forms.DataGridView();
            this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ReferenceTableName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ReferenceColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.AdditionalDisplayColumnName = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Example = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.gbTableReferenceSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReferenceDisplaySettings)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(605, 281);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(108, 32);
            this.btnCancel.TabIndex = 26;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(491, 281);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(108, 32);
            this.btnSave.TabIndex = 25;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // gbTableReferenceSettings
            // 
            this.gbTableReferenceSettings.Controls.Add(this.gridViewReferenceDisplaySettings);
            this.gbTableReferenceSettings.Location = new System.Drawing.Point(12, 12);
            this.gbTableReferenceSettings.Name = "gbTableReferenceSettings";
            this.gbTableReferenceSettings.Size = new System.Drawing.Size(1176, 263);
            this.gbTableReferenceSettings.TabIndex = 27;
            this.gbTableReferenceSettings.TabStop = false;
            this.gbTableReferenceSettings.Text = "Reference Display Settings";
            // 
            // gridViewReferenceDisplaySettings
            // 
            this.gridViewReferenceDisplaySettings.AllowUserToAddRows = false;
            this.gridViewReferenceDisplaySettings.AllowUserToDeleteRows = false;
            this.gridViewReferenceDisplaySettings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridViewReferenceDisplaySettings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnName,
            this.ReferenceTableName,
            this.ReferenceColumnName,
            this.AdditionalDisplayColumnName,
            this.Example});
            this.gridViewReferenceDisplaySettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridViewReferenceDisplaySettings.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.gridViewReferenceDisplaySettings.Location = new System.Drawing.Point(3, 18);
            this.gridViewReferenceDisplaySettings.Name = "gridViewReferenceDisplaySettings";
            this.gridViewReferenceDisplaySettings.RowHeadersWidth = 51;
            this.gridViewReferenceDisplaySettings.RowTemplate.Height = 24;
            this.gridViewReferenceDisplaySettings.Size = new System.Drawing.Size(1170, 242);
            this.gridViewReferenceDisplaySettings.TabIndex = 0;
            this.gridViewReferenceDisplaySettings.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridViewReferenceDisplaySettings_CellValueChanged);
            this.gridViewReferenceDisplaySettings.CurrentCellDirtyStateChanged += new System.EventHandler(this.gridViewReferenceDisplaySettings_CurrentCellDirtyStateChanged);
            // 
            // ColumnName
            // 
            this.ColumnName.HeaderText = "ColumnName";
            this.ColumnName.MinimumWidth = 6;
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.ReadOnly = true;
            this.ColumnName.Width = 200;
            // 
            // ReferenceTableName
            // 
            this.ReferenceTableName.HeaderText = "Reference Table Name";
            this.ReferenceTableName.MinimumWidth = 6;
            this.ReferenceTableName.Name = "ReferenceTableName";
            this.ReferenceTableName.ReadOnly = true;
            this.ReferenceTableName.Width = 200;
            // 
            // ReferenceColumnName
            // 
            this.ReferenceColumnName.HeaderText = "Reference Column Name";
            this.ReferenceColumnName.MinimumWidth = 6;
            this.ReferenceColumnName.Name = "ReferenceColumnName";
            this.ReferenceColumnName.ReadOnly = true;
            this.ReferenceColumnName.Width = 200;
            // 
            // AdditionalDisplayColumnName
            // 
            this.AdditionalDisplayColumnName.HeaderText = "Additional Display Column Name";
            this.AdditionalDisplayColumnName.MinimumWidth = 6;
            this.AdditionalDisplayColumnName.Name = "AdditionalDisplayColumnName";
            this.AdditionalDisplayColumnName.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.AdditionalDisplayColumnName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.AdditionalDisplayColumnName.Width = 250;
            // 
            // Example
            // 
            this.Example.HeaderText = "Example";
            this.Example.MinimumWidth = 6;
            this.Example.Name = "Example";
            this.Example.Width = 250;
            // 
            // TableReferenceSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 325);
            this.Controls.Add(this.gbTableReferenceSettings);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TableReferenceSettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Table Reference List Settings";
            this.gbTableReferenceSettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReferenceDisplaySettings)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.GroupBox gbTableReferenceSettings;
        private System.Windows.Forms.DataGridView gridViewReferenceDisplaySettings;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ReferenceTableName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ReferenceColumnName;
        private System.Windows.Forms.DataGridViewComboBoxColumn AdditionalDisplayColumnName;
        private System.Windows.Forms.DataGridViewComboBoxColumn Example;
    }
}
