namespace CANDeviceSelector.CanBusSocket
{
    partial class UserControlCanGroupDeviceSelector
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
            this.lbComPort = new System.Windows.Forms.Label();
            this.cbComPort = new System.Windows.Forms.ComboBox();
            this.pSwitchStatus = new System.Windows.Forms.Panel();
            this.btnConnect = new System.Windows.Forms.Button();
            this.pSwitchStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbComPort
            // 
            this.lbComPort.AutoSize = true;
            this.lbComPort.Location = new System.Drawing.Point(3, 16);
            this.lbComPort.Name = "lbComPort";
            this.lbComPort.Size = new System.Drawing.Size(50, 12);
            this.lbComPort.TabIndex = 0;
            this.lbComPort.Text = "Com Prot";
            // 
            // cbComPort
            // 
            this.cbComPort.FormattingEnabled = true;
            this.cbComPort.Location = new System.Drawing.Point(70, 12);
            this.cbComPort.Name = "cbComPort";
            this.cbComPort.Size = new System.Drawing.Size(150, 23);
            this.cbComPort.TabIndex = 1;
            this.cbComPort.TextChanged += new System.EventHandler(this.cbComPort_TextChanged);
            // 
            // pSwitchStatus
            // 
            this.pSwitchStatus.BackColor = System.Drawing.Color.Red;
            this.pSwitchStatus.Controls.Add(this.btnConnect);
            this.pSwitchStatus.Location = new System.Drawing.Point(230, 9);
            this.pSwitchStatus.Name = "pSwitchStatus";
            this.pSwitchStatus.Size = new System.Drawing.Size(70, 28);
            this.pSwitchStatus.TabIndex = 2;
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(4, -1);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(61, 24);
            this.btnConnect.TabIndex = 3;
            this.btnConnect.Text = "Open";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // UserControlCanGroupDeviceSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pSwitchStatus);
            this.Controls.Add(this.cbComPort);
            this.Controls.Add(this.lbComPort);
            this.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.Name = "UserControlCanGroupDeviceSelector";
            this.Size = new System.Drawing.Size(323, 46);
            this.pSwitchStatus.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbComPort;
        private System.Windows.Forms.ComboBox cbComPort;
        private System.Windows.Forms.Panel pSwitchStatus;
        private System.Windows.Forms.Button btnConnect;
    }
}
