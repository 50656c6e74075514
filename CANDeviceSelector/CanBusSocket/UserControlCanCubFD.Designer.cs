namespace CANDeviceSelector.CanBusSocket
{
    partial class UserControlCanCubFD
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
            this.cbDataBitRate = new System.Windows.Forms.ComboBox();
            this.cbNominalBitRate = new System.Windows.Forms.ComboBox();
            this.chbDataBitRate = new System.Windows.Forms.CheckBox();
            this.labNominalBitRate = new System.Windows.Forms.Label();
            this.pSwitchStatus = new System.Windows.Forms.Panel();
            this.btnConnectCub = new System.Windows.Forms.Button();
            this.labFrameType = new System.Windows.Forms.Label();
            this.cbbxFrameType = new System.Windows.Forms.ComboBox();
            this.btnTest = new System.Windows.Forms.Button();
            this.tbxTest = new System.Windows.Forms.TextBox();
            this.btnReset = new System.Windows.Forms.Button();
            this.pSwitchStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbComPort
            // 
            this.cbComPort.FormattingEnabled = true;
            this.cbComPort.Location = new System.Drawing.Point(214, 34);
            this.cbComPort.Name = "cbComPort";
            this.cbComPort.Size = new System.Drawing.Size(84, 23);
            this.cbComPort.TabIndex = 18;
            this.cbComPort.TextChanged += new System.EventHandler(this.cbComPort_TextChanged);
            this.cbComPort.MouseClick += new System.Windows.Forms.MouseEventHandler(this.cbComPort_MouseClick);
            // 
            // lbComPort
            // 
            this.lbComPort.AutoSize = true;
            this.lbComPort.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.lbComPort.Location = new System.Drawing.Point(158, 39);
            this.lbComPort.Name = "lbComPort";
            this.lbComPort.Size = new System.Drawing.Size(50, 12);
            this.lbComPort.TabIndex = 17;
            this.lbComPort.Text = "Com Prot";
            // 
            // cbDataBitRate
            // 
            this.cbDataBitRate.FormattingEnabled = true;
            this.cbDataBitRate.Location = new System.Drawing.Point(107, 34);
            this.cbDataBitRate.Name = "cbDataBitRate";
            this.cbDataBitRate.Size = new System.Drawing.Size(45, 23);
            this.cbDataBitRate.TabIndex = 16;
            // 
            // cbNominalBitRate
            // 
            this.cbNominalBitRate.FormattingEnabled = true;
            this.cbNominalBitRate.Location = new System.Drawing.Point(95, 5);
            this.cbNominalBitRate.Name = "cbNominalBitRate";
            this.cbNominalBitRate.Size = new System.Drawing.Size(57, 23);
            this.cbNominalBitRate.TabIndex = 15;
            // 
            // chbDataBitRate
            // 
            this.chbDataBitRate.AutoSize = true;
            this.chbDataBitRate.Checked = true;
            this.chbDataBitRate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbDataBitRate.Location = new System.Drawing.Point(11, 36);
            this.chbDataBitRate.Name = "chbDataBitRate";
            this.chbDataBitRate.Size = new System.Drawing.Size(99, 19);
            this.chbDataBitRate.TabIndex = 14;
            this.chbDataBitRate.Text = "Data Bit Rate";
            this.chbDataBitRate.UseVisualStyleBackColor = true;
            // 
            // labNominalBitRate
            // 
            this.labNominalBitRate.AutoSize = true;
            this.labNominalBitRate.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.labNominalBitRate.Location = new System.Drawing.Point(9, 10);
            this.labNominalBitRate.Name = "labNominalBitRate";
            this.labNominalBitRate.Size = new System.Drawing.Size(86, 12);
            this.labNominalBitRate.TabIndex = 10;
            this.labNominalBitRate.Text = "Nominal Bit Rate";
            // 
            // pSwitchStatus
            // 
            this.pSwitchStatus.BackColor = System.Drawing.Color.Silver;
            this.pSwitchStatus.Controls.Add(this.btnConnectCub);
            this.pSwitchStatus.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.pSwitchStatus.Location = new System.Drawing.Point(228, 67);
            this.pSwitchStatus.Name = "pSwitchStatus";
            this.pSwitchStatus.Size = new System.Drawing.Size(70, 28);
            this.pSwitchStatus.TabIndex = 13;
            // 
            // btnConnectCub
            // 
            this.btnConnectCub.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.btnConnectCub.Location = new System.Drawing.Point(4, -1);
            this.btnConnectCub.Name = "btnConnectCub";
            this.btnConnectCub.Size = new System.Drawing.Size(61, 24);
            this.btnConnectCub.TabIndex = 9;
            this.btnConnectCub.Text = "Open";
            this.btnConnectCub.UseVisualStyleBackColor = true;
            this.btnConnectCub.Click += new System.EventHandler(this.btnComportSwitch_Click);
            // 
            // labFrameType
            // 
            this.labFrameType.AutoSize = true;
            this.labFrameType.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.labFrameType.Location = new System.Drawing.Point(155, 10);
            this.labFrameType.Name = "labFrameType";
            this.labFrameType.Size = new System.Drawing.Size(61, 12);
            this.labFrameType.TabIndex = 19;
            this.labFrameType.Text = "Frame Type";
            // 
            // cbbxFrameType
            // 
            this.cbbxFrameType.FormattingEnabled = true;
            this.cbbxFrameType.Location = new System.Drawing.Point(222, 5);
            this.cbbxFrameType.Name = "cbbxFrameType";
            this.cbbxFrameType.Size = new System.Drawing.Size(76, 23);
            this.cbbxFrameType.TabIndex = 20;
            this.cbbxFrameType.SelectedIndexChanged += new System.EventHandler(this.cbbxFrameType_SelectedIndexChanged);
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(119, 96);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(65, 23);
            this.btnTest.TabIndex = 21;
            this.btnTest.Text = "Filter";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // tbxTest
            // 
            this.tbxTest.Location = new System.Drawing.Point(11, 67);
            this.tbxTest.Name = "tbxTest";
            this.tbxTest.Size = new System.Drawing.Size(173, 23);
            this.tbxTest.TabIndex = 22;
            this.tbxTest.Text = "0x";
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(11, 96);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(65, 23);
            this.btnReset.TabIndex = 23;
            this.btnReset.Text = "Reset";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // UserControlCanCubFD
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.tbxTest);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.cbbxFrameType);
            this.Controls.Add(this.labFrameType);
            this.Controls.Add(this.pSwitchStatus);
            this.Controls.Add(this.cbDataBitRate);
            this.Controls.Add(this.cbComPort);
            this.Controls.Add(this.cbNominalBitRate);
            this.Controls.Add(this.lbComPort);
            this.Controls.Add(this.labNominalBitRate);
            this.Controls.Add(this.chbDataBitRate);
            this.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "UserControlCanCubFD";
            this.Size = new System.Drawing.Size(316, 126);
            this.pSwitchStatus.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel pSwitchStatus;
        public System.Windows.Forms.Button btnConnectCub;
        private System.Windows.Forms.Label labNominalBitRate;
        private System.Windows.Forms.CheckBox chbDataBitRate;
        private System.Windows.Forms.ComboBox cbNominalBitRate;
        private System.Windows.Forms.ComboBox cbDataBitRate;
        private System.Windows.Forms.Label lbComPort;
        private System.Windows.Forms.Label labFrameType;
        private System.Windows.Forms.ComboBox cbbxFrameType;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.TextBox tbxTest;
        private System.Windows.Forms.Button btnReset;
        public System.Windows.Forms.ComboBox cbComPort;
    }
}
