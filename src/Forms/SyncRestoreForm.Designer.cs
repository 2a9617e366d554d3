namespace SyreRo.Forms
{
    partial class SyncRestoreForm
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
            this.gbTargetDatabase = new System.Windows.Forms.GroupBox();
            this.btnSelectTargetConnection = new System.Windows.Forms.Button();
            this.tbTargetDatabase = new System.Windows.Forms.TextBox();
            this.lblRestorePoint = new System.Windows.Forms.Label();
            this.dtpRestoreDate = new System.Windows.Forms.DateTimePicker();
            this.dtpRestoreTime = new System.Windows.Forms.DateTimePicker();
            this.btnRestore = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gbTargetDatabase.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbTargetDatabase
            // 
            this.gbTargetDatabase.Controls.Add(this.btnSelectTargetConnection);
            this.gbTargetDatabase.Controls.Add(this.tbTargetDatabase);
            this.gbTargetDatabase.Location = new System.Drawing.Point(12, 12);
            this.gbTargetDatabase.Name = "gbTargetDatabase";
            this.gbTargetDatabase.Size = new System.Drawing.Size(531, 93);
            this.gbTargetDatabase.TabIndex = 0;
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
            // lblRestorePoint
            // 
            this.lblRestorePoint.AutoSize = true;
            this.lblRestorePoint.Location = new System.Drawing.Point(15, 122);
            this.lblRestorePoint.Name = "lblRestorePoint";
            this.lblRestorePoint.Size = new System.Drawing.Size(92, 16);
            this.lblRestorePoint.TabIndex = 1;
            this.lblRestorePoint.Text = "Restore to:";
            // 
            // dtpRestoreDate
            // 
            this.dtpRestoreDate.Location = new System.Drawing.Point(118, 119);
            this.dtpRestoreDate.Name = "dtpRestoreDate";
            this.dtpRestoreDate.Size = new System.Drawing.Size(259, 22);
            this.dtpRestoreDate.TabIndex = 2;
            // 
            // dtpRestoreTime
            // 
            this.dtpRestoreTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtpRestoreTime.Location = new System.Drawing.Point(383, 119);
            this.dtpRestoreTime.Name = "dtpRestoreTime";
            this.dtpRestoreTime.ShowUpDown = true;
            this.dtpRestoreTime.Size = new System.Drawing.Size(119, 22);
            this.dtpRestoreTime.TabIndex = 3;
            // 
            // btnRestore
            // 
            this.btnRestore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRestore.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnRestore.Location = new System.Drawing.Point(321, 161);
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.Size = new System.Drawing.Size(108, 32);
            this.btnRestore.TabIndex = 4;
            this.btnRestore.Text = "Confirm";
            this.btnRestore.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(435, 161);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(108, 32);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // SyncRestoreForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(555, 205);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnRestore);
            this.Controls.Add(this.dtpRestoreTime);
            this.Controls.Add(this.dtpRestoreDate);
            this.Controls.Add(this.lblRestorePoint);
            this.Controls.Add(this.gbTargetDatabase);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SyncRestoreForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sync Restore";
            this.Load += new System.EventHandler(this.SyncRestoreForm_Load);
            this.gbTargetDatabase.ResumeLayout(false);
            this.gbTargetDatabase.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox gbTargetDatabase;
        private System.Windows.Forms.Button btnSelectTargetConnection;
        private System.Windows.Forms.TextBox tbTargetDatabase;
        private System.Windows.Forms.Label lblRestorePoint;
        private System.Windows.Forms.DateTimePicker dtpRestoreDate;
        private System.Windows.Forms.DateTimePicker dtpRestoreTime;
        private System.Windows.Forms.Button btnRestore;
        private System.Windows.Forms.Button btnCancel;
    }
}
