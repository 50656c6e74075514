namespace CANDeviceSelector.CanBusSocket
{
    partial class UserControlCanDongle
    {
        /// <summary> 
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 资源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 元件設計工具產生的程式碼

        /// <summary> 
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器
        /// 修改這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.gbComPortSetting = new System.Windows.Forms.GroupBox();
            this.cbFrameType = new System.Windows.Forms.ComboBox();
            this.lbFrameType = new System.Windows.Forms.Label();
            this.cbCanBaudRate = new System.Windows.Forms.ComboBox();
            this.lbCanBR = new System.Windows.Forms.Label();
            this.pSwitchStatus = new System.Windows.Forms.Panel();
            this.btnConnectDongle = new System.Windows.Forms.Button();
            this.cbComPort = new System.Windows.Forms.ComboBox();
            this.lbComPort = new System.Windows.Forms.Label();
            this.gbComPortSetting.SuspendLayout();
            this.pSwitchStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbComPortSetting
            // 
            this.gbComPortSetting.Controls.Add(this.cbFrameType);
            this.gbComPortSetting.Controls.Add(this.lbFrameType);
            this.gbComPortSetting.Controls.Add(this.cbCanBaudRate);
            this.gbComPortSetting.Controls.Add(this.lbCanBR);
            this.gbComPortSetting.Controls.Add(this.pSwitchStatus);
            this.gbComPortSetting.Controls.Add(this.cbComPort);
            this.gbComPortSetting.Controls.Add(this.lbComPort);
            this.gbComPortSetting.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.gbComPortSetting.Location = new System.Drawing.Point(3, 3);
            this.gbComPortSetting.Name = "gbComPortSetting";
            this.gbComPortSetting.Size = new System.Drawing.Size(312, 118);
            this.gbComPortSetting.TabIndex = 12;
            this.gbComPortSetting.TabStop = false;
            this.gbComPortSetting.Text = "Com Port Settings";
            // 
            // cbFrameType
            // 
            this.cbFrameType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFrameType.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.cbFrameType.FormattingEnabled = true;
            this.cbFrameType.Items.AddRange(new object[] {
            "Standard",
            "Extended"});
            this.cbFrameType.Location = new System.Drawing.Point(84, 55);
            this.cbFrameType.Name = "cbFrameType";
            this.cbFrameType.Size = new System.Drawing.Size(144, 23);
            this.cbFrameType.TabIndex = 25;
            this.cbFrameType.SelectedIndexChanged += new System.EventHandler(this.cbFrameType_SelectedIndexChanged);
            // 
            // lbFrameType
            // 
            this.lbFrameType.AutoSize = true;
            this.lbFrameType.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.lbFrameType.Location = new System.Drawing.Point(9, 58);
            this.lbFrameType.Name = "lbFrameType";
            this.lbFrameType.Size = new System.Drawing.Size(73, 15);
            this.lbFrameType.TabIndex = 24;
            this.lbFrameType.Text = "Frame Type";
            // 
            // cbCanBaudRate
            // 
            this.cbCanBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCanBaudRate.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.cbCanBaudRate.FormattingEnabled = true;
            this.cbCanBaudRate.Items.AddRange(new object[] {
            "1Mbps",
            "800kbps",
            "500kbps",
            "400kbps",
            "250kbps",
            "200kbps",
            "125kbps",
            "100kbps",
            "50kbps",
            "20kbps",
            "10kbps",
            "5kbps"});
            this.cbCanBaudRate.Location = new System.Drawing.Point(72, 87);
            this.cbCanBaudRate.Name = "cbCanBaudRate";
            this.cbCanBaudRate.Size = new System.Drawing.Size(156, 23);
            this.cbCanBaudRate.TabIndex = 23;
            this.cbCanBaudRate.SelectedIndexChanged += new System.EventHandler(this.cbCanBaudRate_SelectedIndexChanged);
            // 
            // lbCanBR
            // 
            this.lbCanBR.AutoSize = true;
            this.lbCanBR.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.lbCanBR.Location = new System.Drawing.Point(9, 90);
            this.lbCanBR.Name = "lbCanBR";
            this.lbCanBR.Size = new System.Drawing.Size(51, 15);
            this.lbCanBR.TabIndex = 22;
            this.lbCanBR.Text = "CAN BR";
            // 
            // pSwitchStatus
            // 
            this.pSwitchStatus.BackColor = System.Drawing.Color.Silver;
            this.pSwitchStatus.Controls.Add(this.btnConnectDongle);
            this.pSwitchStatus.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.pSwitchStatus.Location = new System.Drawing.Point(236, 20);
            this.pSwitchStatus.Name = "pSwitchStatus";
            this.pSwitchStatus.Size = new System.Drawing.Size(70, 28);
            this.pSwitchStatus.TabIndex = 13;
            // 
            // btnConnectDongle
            // 
            this.btnConnectDongle.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.btnConnectDongle.Location = new System.Drawing.Point(4, 0);
            this.btnConnectDongle.Name = "btnConnectDongle";
            this.btnConnectDongle.Size = new System.Drawing.Size(61, 24);
            this.btnConnectDongle.TabIndex = 9;
            this.btnConnectDongle.Text = "Open";
            this.btnConnectDongle.UseVisualStyleBackColor = true;
            this.btnConnectDongle.Click += new System.EventHandler(this.btnComportSwitch_Click);
            // 
            // cbComPort
            // 
            this.cbComPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbComPort.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.cbComPort.FormattingEnabled = true;
            this.cbComPort.Location = new System.Drawing.Point(72, 22);
            this.cbComPort.Name = "cbComPort";
            this.cbComPort.Size = new System.Drawing.Size(155, 23);
            this.cbComPort.TabIndex = 3;
            this.cbComPort.TextChanged += new System.EventHandler(this.cbComPort_TextChanged);
            this.cbComPort.MouseClick += new System.Windows.Forms.MouseEventHandler(this.cbComPort_MouseClick);
            // 
            // lbComPort
            // 
            this.lbComPort.AutoSize = true;
            this.lbComPort.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.lbComPort.Location = new System.Drawing.Point(9, 25);
            this.lbComPort.Name = "lbComPort";
            this.lbComPort.Size = new System.Drawing.Size(60, 15);
            this.lbComPort.TabIndex = 2;
            this.lbComPort.Text = "Com Port";
            // 
            // UserControlCanDongle
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbComPortSetting);
            this.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "UserControlCanDongle";
            this.Size = new System.Drawing.Size(319, 124);
            this.gbComPortSetting.ResumeLayout(false);
            this.gbComPortSetting.PerformLayout();
            this.pSwitchStatus.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbComPortSetting;
        private System.Windows.Forms.ComboBox cbFrameType;
        private System.Windows.Forms.Label lbFrameType;
        private System.Windows.Forms.ComboBox cbCanBaudRate;
        private System.Windows.Forms.Label lbCanBR;
        private System.Windows.Forms.Panel pSwitchStatus;
        private System.Windows.Forms.Label lbComPort;
        public System.Windows.Forms.Button btnConnectDongle;
        public System.Windows.Forms.ComboBox cbComPort;
    }
}
