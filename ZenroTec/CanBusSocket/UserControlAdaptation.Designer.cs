namespace ZenroTec.CanBusSocket
{
    partial class UserControlAdaptation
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pnlDevice = new System.Windows.Forms.Panel();
            this.dgvDefine = new System.Windows.Forms.DataGridView();
            this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colCaption = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDefine)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlDevice
            // 
            this.pnlDevice.Location = new System.Drawing.Point(3, 3);
            this.pnlDevice.Name = "pnlDevice";
            this.pnlDevice.Size = new System.Drawing.Size(350, 170);
            this.pnlDevice.TabIndex = 0;
            // 
            // dgvDefine
            // 
            this.dgvDefine.AllowUserToAddRows = false;
            this.dgvDefine.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvDefine.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colName,
            this.colCaption});
            this.dgvDefine.Location = new System.Drawing.Point(3, 179);
            this.dgvDefine.Name = "dgvDefine";
            this.dgvDefine.ReadOnly = true;
            this.dgvDefine.Size = new System.Drawing.Size(840, 490);
            this.dgvDefine.TabIndex = 1;
            // 
            // colName
            // 
            this.colName.HeaderText = "Name";
            this.colName.Name = "colName";
            this.colName.ReadOnly = true;
            this.colName.Width = 200;
            // 
            // colCaption
            // 
            this.colCaption.HeaderText = "Caption";
            this.colCaption.Name = "colCaption";
            this.colCaption.ReadOnly = true;
            this.colCaption.Width = 400;
            // 
            // UserControlAdaptation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgvDefine);
            this.Controls.Add(this.pnlDevice);
            this.Name = "UserControlAdaptation";
            this.Size = new System.Drawing.Size(846, 672);
            ((System.ComponentModel.ISupportInitialize)(this.dgvDefine)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlDevice;
        private System.Windows.Forms.DataGridView dgvDefine;
        private System.Windows.Forms.DataGridViewTextBoxColumn colName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colCaption;
    }
}
