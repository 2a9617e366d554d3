namespace SyreRo.Forms
{
    partial class DropdownHelper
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblColumn = new System.Windows.Forms.Label();
            this.tbFilter = new System.Windows.Forms.TextBox();
            this.lbValues = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lblColumn
            // 
            this.lblColumn.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblColumn.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblColumn.Location = new System.Drawing.Point(0, 0);
            this.lblColumn.Name = "lblColumn";
            this.lblColumn.Size = new System.Drawing.Size(250, 24);
            this.lblColumn.TabIndex = 0;
            this.lblColumn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbFilter
            // 
            this.tbFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.tbFilter.Location = new System.Drawing.Point(0, 24);
            this.tbFilter.Name = "tbFilter";
            this.tbFilter.Size = new System.Drawing.Size(250, 22);
            this.tbFilter.TabIndex = 1;
            this.tbFilter.TextChanged += new System.EventHandler(this.tbFilter_TextChanged);
            // 
            // lbValues
            // 
            this.lbValues.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbValues.FormattingEnabled = true;
            this.lbValues.IntegralHeight = false;
            this.lbValues.ItemHeight = 16;
            this.lbValues.Location = new System.Drawing.Point(0, 46);
            this.lbValues.Name = "lbValues";
            this.lbValues.Size = new System.Drawing.Size(250, 354);
            this.lbValues.TabIndex = 2;
            this.lbValues.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lbValues_KeyDown);
            this.lbValues.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lbValues_MouseClick);
            // 
            // DropdownHelper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbValues);
            this.Controls.Add(this.tbFilter);
            this.Controls.Add(this.lblColumn);
            this.Name = "DropdownHelper";
            this.Size = new System.Drawing.Size(250, 400);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblColumn;
        private System.Windows.Forms.TextBox tbFilter;
        private System.Windows.Forms.ListBox lbValues;
    }
}
