namespace SyreRo.Forms
{
    partial class PreloadFilterThresholdForm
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
            this.lblPreloadFilterRowCountThreshold = new System.Windows.Forms.Label();
            this.nudPreloadFilterRowCountThreshold = new System.Windows.Forms.NumericUpDown();
            this.btnConfirm = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudPreloadFilterRowCountThreshold)).BeginInit();
            this.SuspendLayout();
            // 
            // lblPreloadFilterRowCountThreshold
            // 
            this.lblPreloadFilterRowCountThreshold.AutoSize = true;
            this.lblPreloadFilterRowCountThreshold.Location = new System.Drawing.Point(12, 15);
            this.lblPreloadFilterRowCountThreshold.Name = "lblPreloadFilterRowCountThreshold";
            this.lblPreloadFilterRowCountThreshold.Size = new System.Drawing.Size(370, 16);
            this.lblPreloadFilterRowCountThreshold.TabIndex = 0;
            this.lblPreloadFilterRowCountThreshold.Text = "Tables with more rows open the Preload Filter before loading:";
            // 
            // nudPreloadFilterRowCountThreshold
            // 
            this.nudPreloadFilterRowCountThreshold.Increment = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudPreloadFilterRowCountThreshold.Location = new System.Drawing.Point(15, 38);
            this.nudPreloadFilterRowCountThreshold.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.nudPreloadFilterRowCountThreshold.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudPreloadFilterRowCountThreshold.Name = "nudPreloadFilterRowCountThreshold";
            this.nudPreloadFilterRowCountThreshold.Size = new System.Drawing.Size(180, 22);
            this.nudPreloadFilterRowCountThreshold.TabIndex = 1;
            this.nudPreloadFilterRowCountThreshold.ThousandsSeparator = true;
            this.nudPreloadFilterRowCountThreshold.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // btnConfirm
            // 
            this.btnConfirm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnConfirm.Location = new System.Drawing.Point(177, 78);
            this.btnConfirm.Name = "btnConfirm";
            this.btnConfirm.Size = new System.Drawing.Size(108, 32);
            this.btnConfirm.TabIndex = 2;
            this.btnConfirm.Text = "Confirm";
            this.btnConfirm.UseVisualStyleBackColor = true;
            this.btnConfirm.Click += new System.EventHandler(this.btnConfirm_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(291, 78);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(108, 32);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // PreloadFilterThresholdForm
            // 
            this.AcceptButton = this.btnConfirm;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(411, 122);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnConfirm);
            this.Controls.Add(this.nudPreloadFilterRowCountThreshold);
            this.Controls.Add(this.lblPreloadFilterRowCountThreshold);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PreloadFilterThresholdForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Preload Filter RowCount Threshold";
            ((System.ComponentModel.ISupportInitialize)(this.nudPreloadFilterRowCountThreshold)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblPreloadFilterRowCountThreshold;
        private System.Windows.Forms.NumericUpDown nudPreloadFilterRowCountThreshold;
        private System.Windows.Forms.Button btnConfirm;
        private System.Windows.Forms.Button btnCancel;
    }
}
