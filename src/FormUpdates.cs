/*
 * Shows a small dialog that checks a license with a remote server and then checks for, and opens,
 * a newer installer. On load, SetLang fills the caption, the button text and the message strings
 * from the current language's section of lang.ini through READ_VALUE, and every later message box
 * depends on those strings. button3_Click sends the encrypted creation date of the executable and
 * a stored token, then acts on a two-character code in the reply; codes "1;" and "3;" lead to
 * CheckForUpdate, which sends the encrypted app version. If the user accepts the offered update,
 * timerDownloadNewVersion is enabled, and its tick opens the installer URL and closes the form.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Drawing;
using System.IO;

using ScreenCamera.Properties;
using System.Diagnostics;

namespace ScreenCamera
{
    public class FormUpdates : Form
    {
        // lang
        private string supdateconnfailed;
        private string supdatereadytitle;
        private string supdateready;
        private string supdatenotready;
        private string sauxconnfailed;
        private string sauxservercommfailed;
        private string serror;
        private string s1yearover;

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Timer timerDownloadNewVersion;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// One encryptor instance is shared by the license request and the update request.
        /// </summary>
        private ClassEncryptHttpParams classhttpparams = new ClassEncryptHttpParams();
        public FormUpdates()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Scans the file line by line with no trimming: a header must be the whole line in
        /// brackets, and the first line whose text before '=' equals KEY wins. Lines before any
        /// header are skipped, since "" never equals "[" + SECTION + "]". File.ReadAllLines throws
        /// if the file is missing.
        /// </summary>
        public string READ_VALUE(string SECTION, string KEY, string PATH, string DEFAULT_VALUE = "")
        {
            string[] arrItems = File.ReadAllLines(PATH);  // read all ini contents

            string currentSection = "";
            foreach (string item in arrItems)  // cycle through each line item in ini file
            {
                if (item.StartsWith("[") && item.EndsWith("]"))  // check if section or not
                    currentSection = item;  // set current section
                else if (currentSection.Equals("[" + SECTION + "]"))
                {
                    // Splitting into at most two parts keeps later '=' signs in the value, so
                    // "Title=A=B" yields "A=B"; a line with no '=' gives one part and returns
                    // DEFAULT_VALUE.
                    string[] sItems = item.Split(new char[] { '=' }, 2);
                    if (sItems.Length >= 1 && sItems[0] == KEY)
                    {
                        if (sItems.Length < 2)  // to account for possibility of empty string
                            return DEFAULT_VALUE;  // return empty string
                        else
                            return sItems[1];    // return 2nd item
                    }
                }
            }
            return DEFAULT_VALUE;
        }
        private void SetLang()
        {
            string currlanguage;
            string currlanguageini;

            currlanguage = Settings.Default.sLanguage;
            // The path is built from the working directory, so lang.ini is looked up wherever the
            // process was started from.
            currlanguageini = Directory.GetCurrentDirectory();
            currlanguageini = currlanguageini + "\\" + "lang.ini";

            // A missing key puts the literal "-1" on screen rather than throwing.
            this.Text = READ_VALUE(currlanguage, "IDD_TMP3058", currlanguageini, "-1");
            button3.Text = READ_VALUE(currlanguage, "YOUTUBEREADYTOGOCAM00077", currlanguageini, "-1");

            supdateconnfailed = READ_VALUE(currlanguage, "YOUTUBEREADYTOGOCAM00013", currlanguageini, "-1");
            supdatereadytitle = READ_VALUE(currlanguage, "YOUTUBEREADYTOGOCAM00015", currlanguageini, "-1");
            supdateready = READ_VALUE(currlanguage, "YOUTUBEREADYTOGOCAM00078", currlanguageini, "-1");
            supdatenotready = READ_VALUE(currlanguage, "YOUTUBEREADYTOGOCAM00079", currlanguageini, "-1");
            sauxconnfailed = READ_VALUE(currlanguage, "YOUTUBEREADYTOGOCAM00013", currlanguageini, "-1");
            sauxservercommfailed = READ_VALUE(currlanguage, "YOUTUBEREADYTOGOCAM00024", currlanguageini, "-1");
            serror= READ_VALUE(currlanguage, "IDD_CONTROL_ERROR", currlanguageini, "-1");
            s1yearover = READ_VALUE(currlanguage, "IDD_CANUPDATE_DIALOG_TITLE", currlanguageini, "-1");
        }
        private void FormUpdates_Load(object sender, EventArgs e)
        {
            SetLang();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            DateTime dtime;
            string sitem;

            string creationDate;
            string syear;
            string smonth;
            string sday;
            string ssmonth;
            string scday;

            string rqstStr;

            string sProdID;
            string sreqToken;

            // The executable is looked up in the working directory, like lang.ini.
            dtime= System.IO.File.GetCreationTime(Environment.CurrentDirectory + "\\ScreenCameraStudio.exe");
            syear = dtime.Year.ToString();
            smonth = dtime.Month.ToString();
            sday = dtime.Day.ToString();
            // Zero-padding gives a fixed yyyy-MM-dd shape; month 3 and day 7 become "03" and "07".
            if (smonth.Length == 1)
            {
                ssmonth = "0" + smonth;
            }
            else
            {
                ssmonth = smonth;
            }

            if (sday.Length == 1)
            {
                scday = "0" + sday;
            }
            else
            {
                scday = sday;
            }
            creationDate = syear + "-" + ssmonth + "-" + scday;
            sProdID = classhttpparams.EnCrypt("YOUR_PRODUCT_ID");
            sreqToken = classhttpparams.EnCrypt(Settings.Default.sHF);
            string sdownloadDate = classhttpparams.EnCrypt(creationDate);
            // sServerUrl is concatenated directly with the page name, so it must already end with
            // a path separator.
            rqstStr = string.Format(
                        Settings.Default.sServerUrl + "license-update.asp?" +
                        "1F821EED-18A7-476E-978B-661CFD0D6D5F={0}" +
                        "&7E598CC5-898E-48F0-8B36-F057BCC973D4={1}" +
                        "&C5AD03DB-B739-43AA-943F-C0F9B2AB9732={2}",
                        sProdID, sreqToken, sdownloadDate);

            HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(rqstStr);
            myRequest.AutomaticDecompression = System.Net.DecompressionMethods.GZip;
            HttpWebResponse myResponse;
            // Any failure while getting the response, whether network, DNS or an HTTP error
            // status, shows the connection message and ends the click.
            try
            {
                myResponse = (HttpWebResponse)myRequest.GetResponse();
            }
            catch
            {
                MessageBox.Show(sauxconnfailed);
                return;
            }
            string str = "";

            using (Stream stream = myResponse.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    str = reader.ReadToEnd();
                }
            }
            // The status code is the third and fourth characters of the reply, so "xx1;..." gives
            // "1;"; a reply shorter than four characters yields "", which matches no branch and
            // shows nothing.
            sitem = str.Length >= 4 ? str.Substring(2, 2) : "";
            if (sitem == "1;" || sitem == "3;")
            {
                CheckForUpdate();
                return;
            }
            else if (sitem == "2;")
            {
                MessageBox.Show(s1yearover);
                // The purchase dialog is modal, so this handler waits until it closes.
                FormBuyLicense fbl = new FormBuyLicense();
                fbl.ShowDialog();
                return;
            }
            else if (sitem == "0;")
            {
                MessageBox.Show(serror);
            }
        }

        /// <summary>
        /// Public, but its messages come from fields that SetLang fills on load, so calling it
        /// before the form loads shows null texts.
        /// </summary>
        public void CheckForUpdate()
        {
            string sitem;
            string rqstStr;
            string sProdID;
            string sAppVersion;
            HttpWebRequest myRequest;
            HttpWebResponse myResponse;
            string str;

            // check for update availability
            sProdID = classhttpparams.EnCrypt("YOUR_PRODUCT_ID");
            sAppVersion = classhttpparams.EnCrypt(Settings.Default.AppVersion);
            rqstStr = string.Format(
                    Settings.Default.sServerUrl + "pcw-verify-update.asp?" +
                    "6FD04FE0-E784-45F4-8CC9-64907E0F72A6={0}" +
                    "&69DE6F84-BE64-4189-A2C2-004A9D477178={1}",
                    sProdID, sAppVersion);

            myRequest = (HttpWebRequest)WebRequest.Create(rqstStr);
            myRequest.AutomaticDecompression = System.Net.DecompressionMethods.GZip;
            try
            {
                myResponse = (HttpWebResponse)myRequest.GetResponse();
            }
            catch
            {
                MessageBox.Show(supdateconnfailed);
                return;
            }
            str = "";
            using (Stream stream = myResponse.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    str = reader.ReadToEnd();
                }
            }
            // Here the code sits at the eighth and ninth characters; with "abcdefg0;" sitem is
            // "0;". Replies under nine characters, or with any other code, do nothing.
            sitem = str.Length >= 9 ? str.Substring(7, 2) : "";
            if (sitem == "0;")
            {
                // update is ready. Download it
                if (MessageBox.Show(supdateready, supdatereadytitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Launching is deferred to the timer, so this handler and the click handler
                    // return before the form closes. No Interval is set, so the WinForms default
                    // of 100 ms applies.
                    timerDownloadNewVersion.Enabled = true;
                }
                return;
            }
            else if (sitem == "1;")
            {
                // update or auxserver not ready
                MessageBox.Show(supdatenotready);
            }
        }

        private void timerDownloadNewVersion_Tick(object sender, EventArgs e)
        {

            // Disabling first makes the tick run once, even if launching throws.
            timerDownloadNewVersion.Enabled = false;

            string downloadFile = Settings.Default.sServerUrl + "download/YouTubeReadyToGoCamInst.exe";
            // On Unix the URL is passed to xdg-open without the shell. Elsewhere UseShellExecute
            // must be true so the URL opens in its registered handler rather than being started as
            // a program.
            Process p = new Process
            {
                StartInfo = Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", downloadFile) { UseShellExecute = false } :
                new ProcessStartInfo(downloadFile)
                {
                    UseShellExecute = true
                }
            };
            p.Start();
            // Disposing frees only this Process object; the opened program keeps running.
            p.Dispose();


            Close();
        }
        #region Windows Form Designer generated code
        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns timerDownloadNewVersion, so disposing it also stops and frees the
            // timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// button1 is set as AcceptButton, so Enter closes the dialog. The timer is created in
        /// components, which ties its lifetime to the form's Dispose.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUpdates));
            this.button1 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.timerDownloadNewVersion = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.LightSteelBlue;
            this.button1.ForeColor = System.Drawing.Color.White;
            this.button1.Location = new System.Drawing.Point(349, 82);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(96, 23);
            this.button1.TabIndex = 4;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button3
            // 
            this.button3.BackColor = System.Drawing.Color.LightSteelBlue;
            this.button3.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button3.ForeColor = System.Drawing.Color.White;
            this.button3.Location = new System.Drawing.Point(12, 12);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(433, 39);
            this.button3.TabIndex = 6;
            this.button3.Text = "Check for update";
            this.button3.UseVisualStyleBackColor = false;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // timerDownloadNewVersion
            // 
            this.timerDownloadNewVersion.Tick += new System.EventHandler(this.timerDownloadNewVersion_Tick);
            // 
            // FormUpdates
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ScreenCamera.Properties.Resources.gradientinverted;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(464, 117);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button1);
            this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpdates";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Updates";
            this.Load += new System.EventHandler(this.FormUpdates_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
