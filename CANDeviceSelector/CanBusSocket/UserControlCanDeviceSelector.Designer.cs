namespace CANDeviceSelector.CanBusSocket
{
    partial class UserControlCanDeviceSelector
    {
        /// <summary> 
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        //------------------------------------------------
        
        //------------------------------------------------
        /// <summary> 
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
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
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmr_UpdateRadar = new System.Windows.Forms.Timer(this.components);
            this.t_showFn = new System.Windows.Forms.Timer(this.components);
            this.tbcUsbConturl = new System.Windows.Forms.TabControl();
            this.tpUsbDongle = new System.Windows.Forms.TabPage();
            this.pnlDongle = new System.Windows.Forms.Panel();
            this.tpPEAK = new System.Windows.Forms.TabPage();
            this.pnlPeak = new System.Windows.Forms.Panel();
            this.tpCubFD = new System.Windows.Forms.TabPage();
            this.pnlCub = new System.Windows.Forms.Panel();
            this.tbcUsbConturl.SuspendLayout();
            this.tpUsbDongle.SuspendLayout();
            this.tpPEAK.SuspendLayout();
            this.tpCubFD.SuspendLayout();
            this.SuspendLayout();
            // 
            // tmr_UpdateRadar
            // 
            this.tmr_UpdateRadar.Interval = 2000;
            // 
            // t_showFn
            // 
            this.t_showFn.Interval = 1000;
            // 
            // tbcUsbConturl
            // 
            this.tbcUsbConturl.Controls.Add(this.tpUsbDongle);
            this.tbcUsbConturl.Controls.Add(this.tpPEAK);
            this.tbcUsbConturl.Controls.Add(this.tpCubFD);
            this.tbcUsbConturl.Location = new System.Drawing.Point(4, 3);
            this.tbcUsbConturl.Name = "tbcUsbConturl";
            this.tbcUsbConturl.SelectedIndex = 0;
            this.tbcUsbConturl.Size = new System.Drawing.Size(341, 156);
            this.tbcUsbConturl.TabIndex = 52;
            this.tbcUsbConturl.TabStop = false;
            // 
            // tpUsbDongle
            // 
            this.tpUsbDongle.Controls.Add(this.pnlDongle);
            this.tpUsbDongle.Location = new System.Drawing.Point(4, 24);
            this.tpUsbDongle.Name = "tpUsbDongle";
            this.tpUsbDongle.Padding = new System.Windows.Forms.Padding(3);
            this.tpUsbDongle.Size = new System.Drawing.Size(333, 128);
            this.tpUsbDongle.TabIndex = 0;
            this.tpUsbDongle.Text = "Usb Dongle";
            this.tpUsbDongle.UseVisualStyleBackColor = true;
            // 
            // pnlDongle
            // 
            this.pnlDongle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDongle.Location = new System.Drawing.Point(3, 3);
            this.pnlDongle.Name = "pnlDongle";
            this.pnlDongle.Size = new System.Drawing.Size(327, 122);
            this.pnlDongle.TabIndex = 1;
            // 
            // tpPEAK
            // 
            this.tpPEAK.Controls.Add(this.pnlPeak);
            this.tpPEAK.Location = new System.Drawing.Point(4, 24);
            this.tpPEAK.Name = "tpPEAK";
            this.tpPEAK.Padding = new System.Windows.Forms.Padding(3);
            this.tpPEAK.Size = new System.Drawing.Size(333, 127);
            this.tpPEAK.TabIndex = 1;
            this.tpPEAK.Text = "PEAK";
            this.tpPEAK.UseVisualStyleBackColor = true;
            // 
            // pnlPeak
            // 
            this.pnlPeak.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPeak.Location = new System.Drawing.Point(3, 3);
            this.pnlPeak.Name = "pnlPeak";
            this.pnlPeak.Size = new System.Drawing.Size(327, 121);
            this.pnlPeak.TabIndex = 0;
            // 
            // tpCubFD
            // 
            this.tpCubFD.Controls.Add(this.pnlCub);
            this.tpCubFD.Location = new System.Drawing.Point(4, 24);
            this.tpCubFD.Name = "tpCubFD";
            this.tpCubFD.Padding = new System.Windows.Forms.Padding(3);
            this.tpCubFD.Size = new System.Drawing.Size(333, 127);
            this.tpCubFD.TabIndex = 2;
            this.tpCubFD.Text = "Cub-FD";
            this.tpCubFD.UseVisualStyleBackColor = true;
            // 
            // pnlCub
            // 
            this.pnlCub.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlCub.Location = new System.Drawing.Point(3, 3);
            this.pnlCub.Name = "pnlCub";
            this.pnlCub.Size = new System.Drawing.Size(327, 121);
            this.pnlCub.TabIndex = 1;
            // 
            // UserControlCanDeviceSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbcUsbConturl);
            this.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "UserControlCanDeviceSelector";
            this.Size = new System.Drawing.Size(347, 163);
            this.tbcUsbConturl.ResumeLayout(false);
            this.tpUsbDongle.ResumeLayout(false);
            this.tpPEAK.ResumeLayout(false);
            this.tpCubFD.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Timer tmr_UpdateRadar;
        private System.Windows.Forms.Timer t_showFn;
        private System.Windows.Forms.TabControl tbcUsbConturl;
        private System.Windows.Forms.TabPage tpUsbDongle;
        private System.Windows.Forms.TabPage tpPEAK;
        private System.Windows.Forms.Panel pnlPeak;
        private System.Windows.Forms.Panel pnlDongle;
        private System.Windows.Forms.TabPage tpCubFD;
        private System.Windows.Forms.Panel pnlCub;
    }
}
