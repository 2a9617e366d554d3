namespace SyreRo.Forms.TableProperties
{
    using System.ComponentModel;
    using System.Windows.Forms;

    partial class TableSimpleListSettingsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false, managed objects are left alone.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableSimpleListSettingsForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.gridViewSimpleListSettings = new System.Windows.Forms.DataGridView();
            this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ListValues = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Example = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.gbSimpleListSettings = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSimpleListSettings)).BeginInit();
            this.gbSimpleListSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(423, 363);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(108, 32);
            this.btnCancel.TabIndex = 24;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(309, 363);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(108, 32);
            this.btnSave.TabIndex = 23;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // gridViewSimpleListSettings
            // 
            this.gridViewSimpleListSettings.AllowUserToAddRows = false;
            this.gridViewSimpleListSettings.AllowUserToDeleteRows = false;
            this.gridViewSimpleListSettings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridViewSimpleListSettings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnName,
            this.ListValues,
            this.Example});
            this.gridViewSimpleListSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridViewSimpleListSettings.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.gridViewSimpleListSettings.Location = new System.Drawing.Point(3, 18);
            this.gridViewSimpleListSettings.Name = "gridViewSimpleListSettings";
            this.gridViewSimpleListSettings.RowHeadersWidth = 51;
            this.gridViewSimpleListSettings.RowTemplate.Height = 24;
            this.gridViewSimpleListSettings.Size = new System.Drawing.Size(801, 312);
            this.gridViewSimpleListSettings.TabIndex = 0;
            this.gridViewSimpleListSettings.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridViewSimpleListSettings_CellValueChanged);
            // 
            // ColumnName
            // 
            this.ColumnName.HeaderText = "Column Name";
            this.ColumnName.MinimumWidth = 6;
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.ReadOnly = true;
            this.ColumnName.Width = 200;
            // 
            // ListValues
            // 
            this.ListValues.HeaderText = "List Values ( ; semicolon separated )";
            this.ListValues.MinimumWidth = 6;
            this.ListValues.Name = "ListValues";
            this.ListValues.Width = 300;
            // 
            // Example
            // 
            this.Example.HeaderText = "Example";
            this.Example.MinimumWidth = 6;
            this.Example.Name = "Example";
            this.Example.Width = 200;
            // 
            // gbSimpleListSettings
            // 
            this.gbSimpleListSettings.Controls.Add(this.gridViewSimpleListSettings);
            this.gbSimpleListSettings.Location = new System.Drawing.Point(17, 21);
            this.gbSimpleListSettings.Name = "gbSimpleListSettings";
            this.gbSimpleListSettings.Size = new System.Drawing.Size(807, 333);
            this.gbSimpleListSettings.TabIndex = 25;
            this.gbSimpleListSettings.TabStop = false;
            this.gbSimpleListSettings.Text = "Simple List Settings";
            // 
            // TableSimpleListSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(836, 407);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.gbSimpleListSettings);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(854, 454);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(854, 454);
            this.Name = "TableSimpleListSettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Simple List Settings";
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSimpleListSettings)).EndInit();
            this.gbSimpleListSettings.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private Button btnCancel;
        private Button btnSave;
        private DataGridView gridViewSimpleListSettings;
        private GroupBox gbSimpleListSettings;
        /// <summary>
        /// Cells are looked up by the names "ColumnName", "ListValues" and "Example". ListValues
        /// must stay second, because the value-changed handler checks for column index 1.
        /// </summary>
        private DataGridViewTextBoxColumn ColumnName;
        private DataGridViewTextBoxColumn ListValues;
        private DataGridViewComboBoxColumn Example;


    }
}
