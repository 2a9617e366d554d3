namespace SyreRo.Forms
{
    partial class ExportDataForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportDataForm));
            this.lblOptionalSchemaFilter = new System.Windows.Forms.Label();
            this.dlSchemaNames = new System.Windows.Forms.ComboBox();
            this.cbSystemVersionedTablesOnly = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnSelectSourceConnection = new System.Windows.Forms.Button();
            this.tbSourceDatabase = new System.Windows.Forms.TextBox();
            this.gbSourceDatabase = new System.Windows.Forms.GroupBox();
            this.gbExportFolder = new System.Windows.Forms.GroupBox();
            this.btnPickExportFolder = new System.Windows.Forms.Button();
            this.tbExportFolder = new System.Windows.Forms.TextBox();
            this.ExportFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.gbSourceDatabase.SuspendLayout();
            this.gbExportFolder.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblOptionalSchemaFilter
            // 
            this.lblOptionalSchemaFilter.AutoSize = true;
            this.lblOptionalSchemaFilter.Location = new System.Drawing.Point(248, 125);
            this.lblOptionalSchemaFilter.Name = "lblOptionalSchemaFilter";
            this.lblOptionalSchemaFilter.Size = new System.Drawing.Size(145, 16);
            this.lblOptionalSchemaFilter.TabIndex = 18;
            this.lblOptionalSchemaFilter.Text = "Optional Schema Filter:";
            // 
            // dlSchemaNames
            // 
            this.dlSchemaNames.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dlSchemaNames.FormattingEnabled = true;
            this.dlSchemaNames.Location = new System.Drawing.Point(413, 122);
            this.dlSchemaNames.Name = "dlSchemaNames";
            this.dlSchemaNames.Size = new System.Drawing.Size(130, 24);
            this.dlSchemaNames.TabIndex = 17;
            // 
            // cbSystemVersionedTablesOnly
            // 
            this.cbSystemVersionedTablesOnly.AutoSize = true;
            this.cbSystemVersionedTablesOnly.Checked = true;
            this.cbSystemVersionedTablesOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSystemVersionedTablesOnly.Location = new System.Drawing.Point(251, 152);
            this.cbSystemVersionedTablesOnly.Name = "cbSystemVersionedTablesOnly";
            this.cbSystemVersionedTablesOnly.Size = new System.Drawing.Size(215, 20);
            this.cbSystemVersionedTablesOnly.TabIndex = 16;
            this.cbSystemVersionedTablesOnly.Text = "System Versioned Tables Only";
            this.cbSystemVersionedTablesOnly.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(587, 197);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(108, 32);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnExport
            // 
            this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExport.Location = new System.Drawing.Point(473, 197);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(108, 32);
            this.btnExport.TabIndex = 13;
            this.btnExport.Text = "Confirm";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnSelectSourceConnection
            // 
            this.btnSelectSourceConnection.Location = new System.Drawing.Point(6, 49);
            this.btnSelectSourceConnection.Name = "btnSelectSourceConnection";
            this.btnSelectSourceConnection.Size = new System.Drawing.Size(188, 32);
            this.btnSelectSourceConnection.TabIndex = 10;
            this.btnSelectSourceConnection.Text = "Select Connection...";
            this.btnSelectSourceConnection.UseVisualStyleBackColor = true;
            this.btnSelectSourceConnection.Click += new System.EventHandler(this.btnSelectSourceConnection_Click);
            // 
            // tbSourceDatabase
            // 
            this.tbSourceDatabase.Enabled = false;
            this.tbSourceDatabase.Location = new System.Drawing.Point(6, 21);
            this.tbSourceDatabase.Name = "tbSourceDatabase";
            this.tbSourceDatabase.Size = new System.Drawing.Size(519, 22);
            this.tbSourceDatabase.TabIndex = 10;
            // 
            // gbSourceDatabase
            // 
            this.gbSourceDatabase.Controls.Add(this.btnSelectSourceConnection);
            this.gbSourceDatabase.Controls.Add(this.tbSourceDatabase);
            this.gbSourceDatabase.Location = new System.Drawing.Point(12, 12);
            this.gbSourceDatabase.Name = "gbSourceDatabase";
            this.gbSourceDatabase.Size = new System.Drawing.Size(531, 93);
            this.gbSourceDatabase.TabIndex = 15;
            this.gbSourceDatabase.TabStop = false;
            this.gbSourceDatabase.Text = "Source Database:";
            // 
            // gbExportFolder
            // 
            this.gbExportFolder.Controls.Add(this.tbExportFolder);
            this.gbExportFolder.Controls.Add(this.btnPickExportFolder);
            this.gbExportFolder.Location = new System.Drawing.Point(605, 12);
            this.gbExportFolder.Name = "gbExportFolder";
            this.gbExportFolder.Size = new System.Drawing.Size(552, 93);
            this.gbExportFolder.TabIndex = 22;
            this.gbExportFolder.TabStop = false;
            this.gbExportFolder.Text = "Export Folder:";
            // 
            // btnPickExportFolder
            // 
            this.btnPickExportFolder.Location = new System.Drawing.Point(503, 18);
            this.btnPickExportFolder.Name = "btnPickExportFolder";
            this.btnPickExportFolder.Size = new System.Drawing.Size(43, 29);
            this.btnPickExportFolder.TabIndex = 20;
            this.btnPickExportFolder.Text = "...";
            this.btnPickExportFolder.UseVisualStyleBackColor = true;
            this.btnPickExportFolder.Click += new System.EventHandler(this.btnPickExportFolder_Click);
            // 
            // tbExportFolder
            // 
            this.tbExportFolder.Location = new System.Drawing.Point(6, 21);
            this.tbExportFolder.Name = "tbExportFolder";
            this.tbExportFolder.Size = new System.Drawing.Size(491, 22);
            this.tbExportFolder.TabIndex = 21;
            // 
            // ExportDataForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1169, 241);
            this.Controls.Add(this.gbExportFolder);
            this.Controls.Add(this.lblOptionalSchemaFilter);
            this.Controls.Add(this.dlSchemaNames);
            this.Controls.Add(this.cbSystemVersionedTablesOnly);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.gbSourceDatabase);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(1187, 288);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(1187, 288);
            this.Name = "ExportDataForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Export Data to File(s)";
            this.Load += new System.EventHandler(this.ExportDataForm_Load);
            this.gbSourceDatabase.ResumeLayout(false);
            this.gbSourceDatabase.PerformLayout();
            this.gbExportFolder.ResumeLayout(false);
            this.gbExportFolder.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label lblOptionalSchemaFilter;
        private System.Windows.Forms.ComboBox dlSchemaNames;
        private System.Windows.Forms.CheckBox cbSystemVersionedTablesOnly;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Button btnSelectSourceConnection;
        private System.Windows.Forms.TextBox tbSourceDatabase;
        private System.Windows.Forms.GroupBox gbSourceDatabase;
        private System.Windows.Forms.GroupBox gbExportFolder;
        private System.Windows.Forms.Button btnPickExportFolder;
        private System.Windows.Forms.TextBox tbExportFolder;
        private System.Windows.Forms.FolderBrowserDialog ExportFolderDialog;
    }
}
