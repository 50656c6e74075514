namespace CANDeviceSelector.CanBusSocket
{
    partial class UserControlCanPeakFD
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
            this.cbComPort = new System.Windows.Forms.ComboBox();
            this.lbComPort = new System.Windows.Forms.Label();
            this.cbBitRate = new System.Windows.Forms.ComboBox();
            this.labBitRate = new System.Windows.Forms.Label();
            this.pSwitchStatus = new System.Windows.Forms.Panel();
            this.btnConnectPeak = new System.Windows.Forms.Button();
            this.pSwitchStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbComPort
            // 
            this.cbComPort.FormattingEnabled = true;
            this.cbComPort.Location = new System.Drawing.Point(95, 34);
            this.cbComPort.Name = "cbComPort";
            this.cbComPort.Size = new System.Drawing.Size(120, 23);
            this.cbComPort.TabIndex = 18;
            this.cbComPort.TextChanged += new System.EventHandler(this.cbComPort_TextChanged);
            // 
            // lbComPort
            // 
            this.lbComPort.AutoSize = true;
            this.lbComPort.Location = new System.Drawing.Point(9, 39);
            this.lbComPort.Name = "lbComPort";
            this.lbComPort.Size = new System.Drawing.Size(50, 12);
            this.lbComPort.TabIndex = 17;
            this.lbComPort.Text = "Channel";
            // 
            // cbBitRate
            // 
            this.cbBitRate.FormattingEnabled = true;
            this.cbBitRate.Location = new System.Drawing.Point(95, 5);
            this.cbBitRate.Name = "cbBitRate";
            this.cbBitRate.Size = new System.Drawing.Size(57, 23);
            this.cbBitRate.TabIndex = 15;
            // 
            // labBitRate
            // 
            this.labBitRate.AutoSize = true;
            this.labBitRate.Location = new System.Drawing.Point(9, 10);
            this.labBitRate.Name = "labBitRate";
            this.labBitRate.Size = new System.Drawing.Size(86, 12);
            this.labBitRate.TabIndex = 10;
            this.labBitRate.Text = "Bit Rate";
            // 
            // pSwitchStatus
            // 
            this.pSwitchStatus.BackColor = System.Drawing.Color.Silver;
            this.pSwitchStatus.Controls.Add(this.btnConnectPeak);
            this.pSwitchStatus.Location = new System.Drawing.Point(218, 67);
            this.pSwitchStatus.Name = "pSwitchStatus";
            this.pSwitchStatus.Size = new System.Drawing.Size(80, 28);
            this.pSwitchStatus.TabIndex = 13;
            // 
            // btnConnectPeak
            // 
            this.btnConnectPeak.Location = new System.Drawing.Point(4, -1);
            this.btnConnectPeak.Name = "btnConnectPeak";
            this.btnConnectPeak.Size = new System.Drawing.Size(71, 24);
            this.btnConnectPeak.TabIndex = 9;
            this.btnConnectPeak.Text = "Connect";
            this.btnConnectPeak.UseVisualStyleBackColor = true;
            this.btnConnectPeak.Click += new System.EventHandler(this.btnComportSwitch_Click);
            // 
            // UserControlCanPeakFD
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pSwitchStatus);
            this.Controls.Add(this.cbComPort);
            this.Controls.Add(this.cbBitRate);
            this.Controls.Add(this.lbComPort);
            this.Controls.Add(this.labBitRate);
            this.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "UserControlCanPeakFD";
            this.Size = new System.Drawing.Size(316, 126);
            this.pSwitchStatus.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel pSwitchStatus;
        public System.Windows.Forms.Button btnConnectPeak;
        private System.Windows.Forms.ComboBox cbBitRate;
        private System.Windows.Forms.Label lbComPort;
        private System.Windows.Forms.Label labBitRate;
        public System.Windows.Forms.ComboBox cbComPort;
    }
}
