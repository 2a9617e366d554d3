namespace SyreRo.Forms
{
    partial class SyncDataForm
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
            this.gbSourceDatabase = new System.Windows.Forms.GroupBox();
            this.btnSelectSourceConnection = new System.Windows.Forms.Button();
            this.tbSourceDatabase = new System.Windows.Forms.TextBox();
            this.gbTargetDatabase = new System.Windows.Forms.GroupBox();
            this.btnSelectTargetConnection = new System.Windows.Forms.Button();
            this.tbTargetDatabase = new System.Windows.Forms.TextBox();
            this.lblOptionalSchemaFilter = new System.Windows.Forms.Label();
            this.dlSchemaNames = new System.Windows.Forms.ComboBox();
            this.cbSystemVersionedTablesOnly = new System.Windows.Forms.CheckBox();
            this.btnSync = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gbSourceDatabase.SuspendLayout();
            this.gbTargetDatabase.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbSourceDatabase
            // 
            this.gbSourceDatabase.Controls.Add(this.btnSelectSourceConnection);
            this.gbSourceDatabase.Controls.Add(this.tbSourceDatabase);
            this.gbSourceDatabase.Location = new System.Drawing.Point(12, 12);
            this.gbSourceDatabase.Name = "gbSourceDatabase";
            this.gbSourceDatabase.Size = new System.Drawing.Size(531, 93);
            this.gbSourceDatabase.TabIndex = 0;
            this.gbSourceDatabase.TabStop = false;
            this.gbSourceDatabase.Text = "Source Database:";
            // 
            // btnSelectSourceConnection
            // 
            this.btnSelectSourceConnection.Location = new System.Drawing.Point(6, 49);
            this.btnSelectSourceConnection.Name = "btnSelectSourceConnection";
            this.btnSelectSourceConnection.Size = new System.Drawing.Size(188, 32);
            this.btnSelectSourceConnection.TabIndex = 1;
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
            this.tbSourceDatabase.TabIndex = 0;
            // 
            // gbTargetDatabase
            // 
            this.gbTargetDatabase.Controls.Add(this.btnSelectTargetConnection);
            this.gbTargetDatabase.Controls.Add(this.tbTargetDatabase);
            this.gbTargetDatabase.Location = new System.Drawing.Point(564, 12);
            this.gbTargetDatabase.Name = "gbTargetDatabase";
            this.gbTargetDatabase.Size = new System.Drawing.Size(531, 93);
            this.gbTargetDatabase.TabIndex = 1;
            this.gbTargetDatabase.TabStop = false;
            this.gbTargetDatabase.Text = "Target Database:";
            // 
            // btnSelectTargetConnection
            // 
            this.btnSelectTargetConnection.Location = new System.Drawing.Point(6, 49);
            this.btnSelectTargetConnection.Name = "btnSelectTargetConnection";
            this.btnSelectTargetConnection.Size = new System.Drawing.Size(188, 32);
            this.btnSelectTargetConnection.TabIndex = 1;
            this.btnSelectTargetConnection.Text = "Select Connection...";
            this.btnSelectTargetConnection.UseVisualStyleBackColor = true;
            this.btnSelectTargetConnection.Click += new System.EventHandler(this.btnSelectTargetConnection_Click);
            // 
            // tbTargetDatabase
            // 
            this.tbTargetDatabase.Enabled = false;
            this.tbTargetDatabase.Location = new System.Drawing.Point(6, 21);
            this.tbTargetDatabase.Name = "tbTargetDatabase";
            this.tbTargetDatabase.Size = new System.Drawing.Size(519, 22);
            this.tbTargetDatabase.TabIndex = 0;
            // 
            // lblOptionalSchemaFilter
            // 
            this.lblOptionalSchemaFilter.AutoSize = true;
            this.lblOptionalSchemaFilter.Location = new System.Drawing.Point(248, 125);
            this.lblOptionalSchemaFilter.Name = "lblOptionalSchemaFilter";
            this.lblOptionalSchemaFilter.Size = new System.Drawing.Size(145, 16);
            this.lblOptionalSchemaFilter.TabIndex = 2;
            this.lblOptionalSchemaFilter.Text = "Optional Schema Filter:";
            // 
            // dlSchemaNames
            // 
            this.dlSchemaNames.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dlSchemaNames.FormattingEnabled = true;
            this.dlSchemaNames.Location = new System.Drawing.Point(413, 122);
            this.dlSchemaNames.Name = "dlSchemaNames";
            this.dlSchemaNames.Size = new System.Drawing.Size(130, 24);
            this.dlSchemaNames.TabIndex = 3;
            // 
            // cbSystemVersionedTablesOnly
            // 
            this.cbSystemVersionedTablesOnly.AutoSize = true;
            this.cbSystemVersionedTablesOnly.Checked = true;
            this.cbSystemVersionedTablesOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSystemVersionedTablesOnly.Location = new System.Drawing.Point(251, 152);
            this.cbSystemVersionedTablesOnly.Name = "cbSystemVersionedTablesOnly";
            this.cbSystemVersionedTablesOnly.Size = new System.Drawing.Size(215, 20);
            this.cbSystemVersionedTablesOnly.TabIndex = 4;
            this.cbSystemVersionedTablesOnly.Text = "System Versioned Tables Only";
            this.cbSystemVersionedTablesOnly.UseVisualStyleBackColor = true;
            // 
            // btnSync
            // 
            this.btnSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSync.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSync.Location = new System.Drawing.Point(873, 197);
            this.btnSync.Name = "btnSync";
            this.btnSync.Size = new System.Drawing.Size(108, 32);
            this.btnSync.TabIndex = 5;
            this.btnSync.Text = "Confirm";
            this.btnSync.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(987, 197);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(108, 32);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // SyncDataForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(1107, 241);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSync);
            this.Controls.Add(this.cbSystemVersionedTablesOnly);
            this.Controls.Add(this.dlSchemaNames);
            this.Controls.Add(this.lblOptionalSchemaFilter);
            this.Controls.Add(this.gbTargetDatabase);
            this.Controls.Add(this.gbSourceDatabase);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SyncDataForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sync Data";
            this.Load += new System.EventHandler(this.SyncDataForm_Load);
            this.gbSourceDatabase.ResumeLayout(false);
            this.gbSourceDatabase.PerformLayout();
            this.gbTargetDatabase.ResumeLayout(false);
            this.gbTargetDatabase.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox gbSourceDatabase;
        private System.Windows.Forms.Button btnSelectSourceConnection;
        private System.Windows.Forms.TextBox tbSourceDatabase;
        private System.Windows.Forms.GroupBox gbTargetDatabase;
        private System.Windows.Forms.Button btnSelectTargetConnection;
        private System.Windows.Forms.TextBox tbTargetDatabase;
        private System.Windows.Forms.Label lblOptionalSchemaFilter;
        private System.Windows.Forms.ComboBox dlSchemaNames;
        private System.Windows.Forms.CheckBox cbSystemVersionedTablesOnly;
        private System.Windows.Forms.Button btnSync;
        private System.Windows.Forms.Button btnCancel;
    }
}
