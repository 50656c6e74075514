namespace CANDeviceSelector
{
    partial class Fm_CanBus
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Fm_CanBus));
            this.pnlProgramming = new System.Windows.Forms.Panel();
            this.btnZip = new System.Windows.Forms.Button();
            this.pnlGroupDevice = new System.Windows.Forms.Panel();
            this.pnlProgramming.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlProgramming
            // 
            this.pnlProgramming.BackColor = System.Drawing.SystemColors.Window;
            this.pnlProgramming.Controls.Add(this.pnlGroupDevice);
            this.pnlProgramming.Controls.Add(this.btnZip);
            this.pnlProgramming.Location = new System.Drawing.Point(12, 12);
            this.pnlProgramming.Name = "pnlProgramming";
            this.pnlProgramming.Size = new System.Drawing.Size(776, 566);
            this.pnlProgramming.TabIndex = 2;
            // 
            // btnZip
            // 
            this.btnZip.Location = new System.Drawing.Point(441, 426);
            this.btnZip.Name = "btnZip";
            this.btnZip.Size = new System.Drawing.Size(75, 23);
            this.btnZip.TabIndex = 2;
            this.btnZip.Text = "Zip";
            this.btnZip.UseVisualStyleBackColor = true;
            this.btnZip.Click += new System.EventHandler(this.btnZip_Click);
            // 
            // pnlGroupDevice
            // 
            this.pnlGroupDevice.Location = new System.Drawing.Point(90, 261);
            this.pnlGroupDevice.Name = "pnlGroupDevice";
            this.pnlGroupDevice.Size = new System.Drawing.Size(323, 46);
            this.pnlGroupDevice.TabIndex = 3;
            // 
            // Fm_CanBus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 590);
            this.Controls.Add(this.pnlProgramming);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Fm_CanBus";
            this.pnlProgramming.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel pnlProgramming;
        private System.Windows.Forms.Button btnZip;
        private System.Windows.Forms.Panel pnlGroupDevice;
    }
}
