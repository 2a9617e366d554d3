namespace SyreRo.Forms
{
    partial class ImportFileForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportFileForm));
            this.gbTargetDatabase = new System.Windows.Forms.GroupBox();
            this.btnSelectTargetConnection = new System.Windows.Forms.Button();
            this.tbTargetDatabase = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSync = new System.Windows.Forms.Button();
            this.lblTargetTable = new System.Windows.Forms.Label();
            this.dlTargetTable = new System.Windows.Forms.ComboBox();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.gbSourceFile = new System.Windows.Forms.GroupBox();
            this.btnSelectSourceFile = new System.Windows.Forms.Button();
            this.tbSourceFilePath = new System.Windows.Forms.TextBox();
            this.cbColumnNamesOnFirstRow = new System.Windows.Forms.CheckBox();
            this.lblCsvColumnDelimiter = new System.Windows.Forms.Label();
            this.dlCsvColumnDelimiter = new System.Windows.Forms.ComboBox();
            this.gbTargetDatabase.SuspendLayout();
            this.gbSourceFile.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbTargetDatabase
            // 
            this.gbTargetDatabase.Controls.Add(this.btnSelectTargetConnection);
            this.gbTargetDatabase.Controls.Add(this.tbTargetDatabase);
            this.gbTargetDatabase.Location = new System.Drawing.Point(603, 12);
            this.gbTargetDatabase.Name = "gbTargetDatabase";
            this.gbTargetDatabase.Size = new System.Drawing.Size(554, 93);
            this.gbTargetDatabase.TabIndex = 11;
            this.gbTargetDatabase.TabStop = false;
            this.gbTargetDatabase.Text = "Target Database:";
            // 
            // btnSelectTargetConnection
            // 
            this.btnSelectTargetConnection.Location = new System.Drawing.Point(6, 49);
            this.btnSelectTargetConnection.Name = "btnSelectTargetConnection";
            this.btnSelectTargetConnection.Size = new System.Drawing.Size(188, 32);
            this.btnSelectTargetConnection.TabIndex = 11;
            this.btnSelectTargetConnection.Text = "Select Connection...";
            this.btnSelectTargetConnection.UseVisualStyleBackColor = true;
            this.btnSelectTargetConnection.Click += new System.EventHandler(this.btnSelectTargetConnection_Click);
            // 
            // tbTargetDatabase
            // 
            this.tbTargetDatabase.Enabled = false;
            this.tbTargetDatabase.Location = new System.Drawing.Point(6, 21);
            this.tbTargetDatabase.Name = "tbTargetDatabase";
            this.tbTargetDatabase.Size = new System.Drawing.Size(542, 22);
            this.tbTargetDatabase.TabIndex = 11;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(590, 162);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(108, 32);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSync
            // 
            this.btnSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSync.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSync.Location = new System.Drawing.Point(476, 162);
            this.btnSync.Name = "btnSync";
            this.btnSync.Size = new System.Drawing.Size(108, 32);
            this.btnSync.TabIndex = 12;
            this.btnSync.Text = "Confirm";
            this.btnSync.UseVisualStyleBackColor = true;
            // 
            // lblTargetTable
            // 
            this.lblTargetTable.AutoSize = true;
            this.lblTargetTable.Location = new System.Drawing.Point(600, 119);
            this.lblTargetTable.Name = "lblTargetTable";
            this.lblTargetTable.Size = new System.Drawing.Size(89, 16);
            this.lblTargetTable.TabIndex = 14;
            this.lblTargetTable.Text = "Target Table:";
            // 
            // dlTargetTable
            // 
            this.dlTargetTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dlTargetTable.FormattingEnabled = true;
            this.dlTargetTable.Location = new System.Drawing.Point(695, 116);
            this.dlTargetTable.Name = "dlTargetTable";
            this.dlTargetTable.Size = new System.Drawing.Size(310, 24);
            this.dlTargetTable.TabIndex = 15;
            this.dlTargetTable.SelectedIndexChanged += new System.EventHandler(this.dlTargetTable_SelectedIndexChanged);
            // 
            // gbSourceFile
            // 
            this.gbSourceFile.Controls.Add(this.btnSelectSourceFile);
            this.gbSourceFile.Controls.Add(this.tbSourceFilePath);
            this.gbSourceFile.Location = new System.Drawing.Point(12, 12);
            this.gbSourceFile.Name = "gbSourceFile";
            this.gbSourceFile.Size = new System.Drawing.Size(548, 93);
            this.gbSourceFile.TabIndex = 16;
            this.gbSourceFile.TabStop = false;
            this.gbSourceFile.Text = "Source File";
            // 
            // btnSelectSourceFile
            // 
            this.btnSelectSourceFile.Location = new System.Drawing.Point(0, 49);
            this.btnSelectSourceFile.Name = "btnSelectSourceFile";
            this.btnSelectSourceFile.Size = new System.Drawing.Size(188, 32);
            this.btnSelectSourceFile.TabIndex = 13;
            this.btnSelectSourceFile.Text = "Select Source File...";
            this.btnSelectSourceFile.UseVisualStyleBackColor = true;
            this.btnSelectSourceFile.Click += new System.EventHandler(this.btnSelectSourceFile_Click);
            // 
            // tbSourceFilePath
            // 
            this.tbSourceFilePath.Enabled = false;
            this.tbSourceFilePath.Location = new System.Drawing.Point(0, 21);
            this.tbSourceFilePath.Name = "tbSourceFilePath";
            this.tbSourceFilePath.Size = new System.Drawing.Size(542, 22);
            this.tbSourceFilePath.TabIndex = 12;
            // 
            // cbColumnNamesOnFirstRow
            // 
            this.cbColumnNamesOnFirstRow.AutoSize = true;
            this.cbColumnNamesOnFirstRow.Checked = true;
            this.cbColumnNamesOnFirstRow.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbColumnNamesOnFirstRow.Location = new System.Drawing.Point(12, 116);
            this.cbColumnNamesOnFirstRow.Name = "cbColumnNamesOnFirstRow";
            this.cbColumnNamesOnFirstRow.Size = new System.Drawing.Size(197, 20);
            this.cbColumnNamesOnFirstRow.TabIndex = 17;
            this.cbColumnNamesOnFirstRow.Text = "Column Names on First Row";
            this.cbColumnNamesOnFirstRow.UseVisualStyleBackColor = true;
            this.cbColumnNamesOnFirstRow.Visible = false;
            // 
            // lblCsvColumnDelimiter
            // 
            this.lblCsvColumnDelimiter.AutoSize = true;
            this.lblCsvColumnDelimiter.Location = new System.Drawing.Point(12, 150);
            this.lblCsvColumnDelimiter.Name = "lblCsvColumnDelimiter";
            this.lblCsvColumnDelimiter.Size = new System.Drawing.Size(137, 16);
            this.lblCsvColumnDelimiter.TabIndex = 18;
            this.lblCsvColumnDelimiter.Text = "Csv Column Delimiter:";
            this.lblCsvColumnDelimiter.Visible = false;
            // 
            // dlCsvColumnDelimiter
            // 
            this.dlCsvColumnDelimiter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dlCsvColumnDelimiter.Enabled = false;
            this.dlCsvColumnDelimiter.FormattingEnabled = true;
            this.dlCsvColumnDelimiter.Location = new System.Drawing.Point(155, 147);
            this.dlCsvColumnDelimiter.Name = "dlCsvColumnDelimiter";
            this.dlCsvColumnDelimiter.Size = new System.Drawing.Size(107, 24);
            this.dlCsvColumnDelimiter.TabIndex = 19;
            this.dlCsvColumnDelimiter.Visible = false;
            // 
            // ImportFileForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1169, 207);
            this.Controls.Add(this.dlCsvColumnDelimiter);
            this.Controls.Add(this.lblCsvColumnDelimiter);
            this.Controls.Add(this.cbColumnNamesOnFirstRow);
            this.Controls.Add(this.gbSourceFile);
            this.Controls.Add(this.dlTargetTable);
            this.Controls.Add(this.lblTargetTable);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSync);
            this.Controls.Add(this.gbTargetDatabase);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(1187, 254);
            this.MinimumSize = new System.Drawing.Size(1187, 254);
            this.Name = "ImportFileForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import File";
            this.Load += new System.EventHandler(this.ImportFileForm_Load);
            this.gbTargetDatabase.ResumeLayout(false);
            this.gbTargetDatabase.PerformLayout();
            this.gbSourceFile.ResumeLayout(false);
            this.gbSourceFile.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.GroupBox gbTargetDatabase;
        private System.Windows.Forms.Button btnSelectTargetConnection;
        private System.Windows.Forms.TextBox tbTargetDatabase;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSync;
        private System.Windows.Forms.Label lblTargetTable;
        private System.Windows.Forms.ComboBox dlTargetTable;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.GroupBox gbSourceFile;
        private System.Windows.Forms.Button btnSelectSourceFile;
        private System.Windows.Forms.TextBox tbSourceFilePath;
        private System.Windows.Forms.CheckBox cbColumnNamesOnFirstRow;
        private System.Windows.Forms.Label lblCsvColumnDelimiter;
        private System.Windows.Forms.ComboBox dlCsvColumnDelimiter;
    }
}
