/*
 * Shows a small fixed dialog with two buttons. OK closes it. Buy License opens the page order.asp
 * under the configured server URL in the system browser, through xdg-open on Unix and shell
 * execution elsewhere.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

using ScreenCamera.Properties;

namespace ScreenCamera
{
    public class FormBuyLicense : Form
    {
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        public FormBuyLicense()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            string orderPage = Settings.Default.sServerUrl + "order.asp";
            // A URL is not an executable, so outside Unix it can only be launched through the
            // shell, which passes it to the registered handler.
            Process p = new Process
            {
                StartInfo = Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", orderPage) { UseShellExecute = false } :
                new ProcessStartInfo(orderPage)
                {
                    UseShellExecute = true
                }
            };
            p.Start();
            p.Dispose();
        }
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.LightSteelBlue;
            this.button1.ForeColor = System.Drawing.Color.White;
            this.button1.Location = new System.Drawing.Point(349, 82);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(96, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.BackColor = System.Drawing.Color.LightSteelBlue;
            this.button2.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button2.ForeColor = System.Drawing.Color.White;
            this.button2.Location = new System.Drawing.Point(12, 12);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(433, 39);
            this.button2.TabIndex = 0;
            this.button2.Text = "Buy License";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // FormBuyLicense
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ScreenCamera.Properties.Resources.gradientinverted;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(464, 117);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormBuyLicense";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Buy License";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
