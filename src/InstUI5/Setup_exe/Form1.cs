/*
 * Runs a one-window setup wizard that asks whether to install, uninstall or run the Windows System
 * Assessment Tool, then does that work on a background thread. The constructor picks the opening
 * question. The Yes and No handlers move the flow through the shared Module1.g_nInstallState
 * value: 0 is the default, 1 asks to restart, 2 is failure, 3 means a previous version was found
 * and 4 means the install succeeded. After Yes starts the work, backgroundWorker1 calls
 * Module1.DoWork and sets the state and result text. Meanwhile timer1 advances the progress bar,
 * and the completion handler shows the outcome and the next question.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Setup_exe
{
    public class Form1 : Form
    {
        /// <summary>
        /// Full language ID compared against the system default language, to tell Simplified from
        /// Traditional Chinese once the low byte has matched 4.
        /// </summary>
        const ushort LANG_CHINESE_SIMPLIFIED = 0x0804;

        /// <summary>
        /// Selects the job: 0 install, 1 uninstall, 2 assessment tool. btnYes_Click switches it to
        /// 1 when the user agrees to remove a detected previous version, so the background job runs
        /// an uninstall instead.
        /// </summary>
        int m_nFunc;
        /// <summary>
        /// Whether the driver is included along with the utilities. It picks the prompt text and is
        /// passed unchanged to Module1.DoWork.
        /// </summary>
        bool m_bDriver;
        bool m_bPreVersion;
        /// <summary>
        /// Result message built on the worker thread in backgroundWorker1_DoWork and read on the UI
        /// thread in the completion handler, which runs only after DoWork has returned.
        /// </summary>
        string m_strRet;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.Button btnNo;
        /// <summary>
        /// Drives the fake progress bar while the work runs; its 2000 ms interval is set in
        /// InitializeComponent.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel.IContainer components;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        /// <summary>
        /// Each GetLangStr lookup falls back to a built-in English string when it returns null, so
        /// every label always gets some text.
        /// </summary>
        public Form1(int nFunc, bool bDriver)
        {
            m_nFunc = nFunc;
            m_bDriver = bDriver;
            m_bPreVersion = false;
            
            InitializeComponent();
            string strText = Module1.GetLangStr("01001");
            if (strText == null)
                strText = "VelteVik VGA Installer";
            Text = strText;

            // Only the driver install path checks for an older driver. When one is found, state 3
            // makes the first Yes run an uninstall and the first No fall back to the normal
            // install question.
            if (m_nFunc == 0)		//install
            {
                if (m_bDriver)
                {
                    m_bPreVersion = Module1.DetectPreVersion();
                    if (m_bPreVersion)
                    {
                        strText = Module1.GetLangStr("01020");
                        if (strText == null)  
                            strText = "A previous version of VGA driver was detected. Would you like to remove the existing driver now?";
                        Module1.g_nInstallState = 3;
                    }
                    else
                    {
                        strText = Module1.GetLangStr("01002");
                        if (strText == null)
                            strText = "Do you want to install VelteVik VGA driver and utilities?";
                    }
                }
                else
                {
                    strText = Module1.GetLangStr("01021");
                    if (strText == null) 
                        strText = "Do you want to install VelteVik VGA utilities?";
                }

            }
            else if (m_nFunc == 1)	//uninstall
            {
                if (bDriver)
                {
                    strText = Module1.GetLangStr("01003");
                    if (strText == null)
                        strText = "Do you want to uninstall VelteVik VGA driver and utilities?";
                    timer1.Interval = 2000;
                }
                else
                {
                    strText = "Do you want to uninstall VelteVik VGA utilities?";
                }
            }
            else if (m_nFunc == 2)	//run Windows System Assessment Tool
            {
                strText = Module1.GetLangStr("01004");
                if (strText == null) 
                    strText = "Do you want to run Windows System Assessment Tool?";
                // For the assessment tool the bar runs in marquee mode, which animates
                // continuously and does not draw Value, so timer1's increments have no visible
                // effect there.
                progressBar1.Style = ProgressBarStyle.Marquee;
                progressBar1.MarqueeAnimationSpeed = 20;
            }

            label1.Text = strText;
            strText = Module1.GetLangStr("00005");
            if (strText == null)  strText = "Yes";
            btnYes.Text = strText;
            strText = Module1.GetLangStr("00007");
            if (strText == null)  strText = "No";
            btnNo.Text = strText;
        }

        /// <summary>
        /// Disposes the designer container, which owns timer1 because it was created with
        /// this.components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. progressBar1 sits at the buttons' position and starts hidden, and
        /// btnYes_Click swaps it in when the work begins.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.label1 = new System.Windows.Forms.Label();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(158, 172);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(320, 73);
            this.label1.TabIndex = 0;
            this.label1.Text = "Do you want to install VelteVik VGA driver and utilities?";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnYes
            // 
            this.btnYes.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnYes.Location = new System.Drawing.Point(158, 257);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(114, 28);
            this.btnYes.TabIndex = 1;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = true;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // btnNo
            // 
            this.btnNo.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNo.Location = new System.Drawing.Point(364, 257);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(114, 28);
            this.btnNo.TabIndex = 1;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = true;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 2000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(158, 257);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(320, 20);
            this.progressBar1.TabIndex = 2;
            this.progressBar1.Visible = false;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(634, 456);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "VelteVik VGA Installer";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// No depends on the current state. In state 3 it drops the uninstall offer and shows the
        /// plain install question. In state 4 it skips the ReadMe and asks about restarting. In
        /// every other state it closes the form, including state 2, where the button reads OK.
        /// </summary>
        private void btnNo_Click(object sender, EventArgs e)
        {
            string strText;

            switch (Module1.g_nInstallState)
            {
                case 3 :	//previous version detected
                    if (m_bDriver)
                    {
                        strText = Module1.GetLangStr("01002");
                        if (strText == null)
                            strText = "Do you want to install VelteVik VGA driver and utilities?";
                    }
                    else
                    {
                        strText = Module1.GetLangStr("01021");
                        if (strText == null) 
                        strText = "Do you want to install VelteVik VGA utilities?";
                    }

                    label1.Text = strText;
                    Module1.g_nInstallState = 0;
                    break;
				   
                case 4 :	//install success
                    strText = Module1.GetLangStr("01005");
                    if (strText == null)    strText = "Do you want to restart your computer to take effect?";
                    label1.Text = strText;
                    Module1.g_nInstallState = 1;
                    break;

                default :
                    Close();
                    break;
            }
        }

        /// <summary>
        /// The first switch either handles a follow-up answer and returns, or, for states 0 and 3,
        /// falls through to start the background job below.
        /// </summary>
        private void btnYes_Click(object sender, EventArgs e)
        {
            string strText = null;
		
			switch (Module1.g_nInstallState)
			{
				 case 0 :	//default

					break;

				 // Returning here keeps the code below from starting another job after the reboot
				 // request.
				 case 1 :	//restart computer
                     Module1.RebootSystem();
                     Close();
                     return;
                     
                 // Yes does nothing after a failure; btnYes is already hidden in that state and
                 // only the OK (No) button closes the form.
                 case 2 :	//failure	
                 	return;

                case 3: //remove previous driver
                    m_nFunc = 1;
                    break;

                // Agreeing to view the ReadMe also moves on to the restart question, so the next
                // Yes reboots.
                case 4	 :	//install success
                    strText = Module1.GetLangStr("01005");
                    if (strText == null)    strText = "Do you want to restart your computer to take effect?";
                    label1.Text = strText;
                    Module1.g_nInstallState = 1;
                     ushort langID = Module1.GetSystemDefaultLangID();

                     // The primary language is taken as the low byte of the ID. Example: 0x0804 &
                     // 0xFF is 4, so it reaches the Chinese branch, and the full ID then equals
                     // LANG_CHINESE_SIMPLIFIED.
                     ushort primaryLangID = (ushort)(langID & 0xFF);

                    // Spanish ReadMe
                     if(primaryLangID == 10)
                     {
                        // Each language branch opens its localized ReadMe in WordPad if that file
                        // exists in the current directory and otherwise opens ReadME.rtf. A
                        // language not listed here opens no ReadMe at all.
                        if (System.IO.File.Exists("Vista_ReadME_SPN.rtf") == true)
                             System.Diagnostics.Process.Start("wordpad.exe", "Vista_ReadME_SPN.rtf");
                        else
                            System.Diagnostics.Process.Start("wordpad.exe", "ReadME.rtf");
                     }

                     // Swedish Readme
                     else if( primaryLangID == 29)
                     {
                         if(System.IO.File.Exists("Vista_ReadME_SWV.rtf") == true)
                             System.Diagnostics.Process.Start("wordpad.exe", "Vista_ReadME_SWV.rtf");
                         else
                             System.Diagnostics.Process.Start("wordpad.exe", "ReadME.rtf");

                     }  

                     //Italian ReadMe
                    else if (primaryLangID == 16)
                    {
                        if (System.IO.File.Exists("Vista_ReadME_ITY.rtf") == true)
                             System.Diagnostics.Process.Start("wordpad.exe", "Vista_ReadME_ITY.rtf");
                        else
                             System.Diagnostics.Process.Start("wordpad.exe", "ReadME.rtf");
                    }

                     //Japanese Readme
                     else if(primaryLangID == 17)
                     {
                         if (System.IO.File.Exists("Vista_ReadME_JP.rtf") == true)
                             System.Diagnostics.Process.Start("wordpad.exe", "Vista_ReadME_JP.rtf");
                         else
                             System.Diagnostics.Process.Start("wordpad.exe", "ReadME.rtf");
                     }

                     // Korean Readme
                     else if(primaryLangID == 18)
                     {
                         if (System.IO.File.Exists("Vista_ReadME_KO.rtf") == true)
                            System.Diagnostics.Process.Start("wordpad.exe", "Vista_ReadME_KO.rtf");
                         else
                            System.Diagnostics.Process.Start("wordpad.exe", "ReadME.rtf");
                     }

                     // English Readme
                     else if(primaryLangID == 9){
                        // English opens ReadME.rtf directly without checking that it exists.
                        System.Diagnostics.Process.Start("wordpad.exe", "ReadME.rtf");
                     }

                     // Dutch Readme
                     else if(primaryLangID == 19){
                        if (System.IO.File.Exists("Vista_ReadME_DUT.rtf") == true) 
                            System.Diagnostics.Process.Start("wordpad.exe", "Vista_ReadME_DUT.rtf");
                        else
                            System.Diagnostics.Process.Start("wordpad.exe", "ReadME.rtf");
                     }

                     // French Readme
                     else if(primaryLangID == 12)
                     {
                        if (System.IO.File.Exists("Vista_ReadME_FR.rtf") == true) 
                            System.Diagnostics.Process.Start("wordpad.exe", "Vista_ReadME_FR.rtf");
                        else
                            System.Diagnostics.Process.Start("wordpad.exe", "ReadME.rtf");
                     }

                     // German Readme
                     else if(primaryLangID == 7){
                        if (System.IO.File.Exists("Vista_ReadMe_Ger.rtf") == true) 
                            System.Diagnostics.Process.Start("wordpad.exe", "Vista_ReadMe_Ger.rtf");
                        else
                            System.Diagnostics.Process.Start("wordpad.exe", "ReadME.rtf");
                     }

                     // Chinese (Simplified and Tradition) Readme
                     else if(primaryLangID == 4)
                     {
                        if(langID == LANG_CHINESE_SIMPLIFIED)
                        {
                             if (System.IO.File.Exists("Vista_ReadME_CS.rtf") == true)
                                 System.Diagnostics.Process.Start("wordpad.exe", "Vista_ReadME_CS.rtf");
                             else
                                System.Diagnostics.Process.Start("wordpad.exe", "ReadME.rtf");
                         } 

                        else
                        {
                            if (System.IO.File.Exists("Vista_ReadME_CT.rtf") == true)
                                System.Diagnostics.Process.Start("wordpad.exe", "Vista_ReadME_CT.rtf");
                            else
                                System.Diagnostics.Process.Start("wordpad.exe", "ReadME.rtf");
                        }
                     }
              
                    return;

                default :
                    return;
            }
            
            // The buttons are hidden during the work so no second click can start another run
            // while the worker is busy.
            btnYes.Visible = false;
            btnNo.Visible = false;
            progressBar1.Visible = true;

            // An m_nFunc outside 0 to 2 leaves strText null, so the label shows only the dots.
            switch (m_nFunc)
            {
                case 0 :	//working...
                    strText = Module1.GetLangStr("01006");
                    if (strText == null)    strText = "Installing";
                    break;
                    
                case 1 :	//working...
                    strText = Module1.GetLangStr("01007");
                    if (strText == null)    strText = "Uninstalling";
                    break;
                    
                case 2 :	//working...
                    strText = Module1.GetLangStr("01008");
                    if (strText == null)    strText = "Runing";
                    break;                
            }
            label1.Text = strText + " . . .";
            // The timer is started before the worker so progress begins moving at once. The
            // completion handler turns it off again.
            timer1.Enabled = true;
            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// Each tick adds 4 to the shared Module1.g_nProgress. Starting from 0 at 2000 ms per tick,
        /// it reaches 100 after 25 ticks, about 50 seconds. A tick adds nothing while
        /// Module1.FindUnsignWindow returns true, so the bar pauses while that check holds. Once
        /// progress is 100 or more, the timer stops itself.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (Module1.g_nProgress < 100)
            {
                if (Module1.FindUnsignWindow() == false)
                {
                    Module1.g_nProgress += 4;
                    progressBar1.Value = Module1.g_nProgress;
                }
            }
            else
            {
                timer1.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on a background thread, so it only sets the shared state and m_strRet and touches
        /// no controls. The completion handler reads both afterwards.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            m_strRet = "";

            int nRet = Module1.DoWork(m_nFunc, m_bDriver);
            // A return of 0 is treated as success; any other value is reported as an error code.
            // After success, install leads to state 4 (the ReadMe question), while uninstall and
            // the assessment tool lead to state 1 (the restart question).
            if (nRet == 0)		//success
            {
                switch (m_nFunc)
                {
                    case 0 :	//install
                        Module1.g_nInstallState = 4;
                        string strText = Module1.GetLangStr("01009");
                        m_strRet = strText;
                        if (strText == null)
                            m_strRet = "Installation success!";
                        break;
                        
                    // This case also covers the uninstall triggered from state 3. Setting state 1
                    // means the user is asked to restart rather than continuing to the install.
                    case 1 :	//uninstall
                        Module1.g_nInstallState = 1;
                        strText = Module1.GetLangStr("01011");
                        m_strRet = strText;
                        if (strText == null)
                            m_strRet = "Uninstallation success!";
                        break;
                        
                    case 2:		//Windows System Assessment Tool
                        Module1.g_nInstallState = 1;
                        strText = Module1.GetLangStr("01013");
                        m_strRet = strText;
                        if (strText == null)
                            m_strRet = "It's finished!";
                        break;
                }
            }
            else
            {
                Module1.g_nInstallState = 2;
                bool bInstall = false;
                bool bUninstall = false;
                string strIntl;
                switch (m_nFunc)
                {
                    case 0 :	//install
                        strIntl = Module1.GetLangStr("01010");
                        m_strRet = strIntl;
                        if (strIntl == null)
                            m_strRet = "Installation failure!";
                        bInstall = true;
                        break;
                    case 1 :	//uninstall
                        strIntl = Module1.GetLangStr("01012");
                        m_strRet = strIntl;
                        if (strIntl == null)
                            m_strRet = "Uninstallation failure!";
                        bUninstall = true;
                        break;
                    case 2 :	//Windows System Assessment Tool
                        strIntl = Module1.GetLangStr("01014");
                        m_strRet = strIntl;
                        if (strIntl == null)
                            m_strRet = "It's failed!";
                        break;
                }
                
                string strErr = Module1.GetLangStr("01015");
                if (strErr == null)     strErr = "Error code";
                // The code is appended to the failure text. Example: an install returning 5 with
                // no translations gives "Installation failure!\nError code : 5\n".
                m_strRet += String.Format("\n{0} : {1}\n", strErr, nRet);
                
                // The administrator hint is added only for install and uninstall failures, not for
                // the assessment tool.
                if (bInstall || bUninstall)
                {
                    m_strRet += "\nPlease Run Setup.exe as an Administrator!";
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork finishes and turns the state set there into the next
        /// screen. Success states show both buttons with a follow-up question. Failure shows only
        /// the No button, relabelled OK, so the next click closes the form.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            timer1.Enabled = false;
            string strText;
            switch (Module1.g_nInstallState)
            {
                case 1 :	//restart computer
                    // The bar is forced to 100 because the timer may not have reached it before
                    // the work ended.
                    progressBar1.Value = 100;
                    progressBar1.Visible = false;
                    btnYes.Visible = true;
                    btnNo.Visible = true;
                    strText = Module1.GetLangStr("01005");
                    if (strText == null)    strText = "Do you want to restart your computer to take effect?";
                    label1.Text = m_strRet + "\n" + strText;
                    break;
                    
                case 2 :	//failure
                    progressBar1.Visible = false;
                    btnNo.Visible = true;
                    label1.Text = m_strRet;
                    strText = Module1.GetLangStr("00001");
                    if (strText == null)    strText = "OK";
                    btnNo.Text = strText;
                    break;
                    
                case 4 :	//install success
                    progressBar1.Value = 100;                   
                    progressBar1.Visible = false;
                    btnYes.Visible = true;
                    btnNo.Visible = true;
                    
                    strText = Module1.GetLangStr("01022");
                    if (strText == null)    strText = "Would you like to view the ReadMe file now?";
                    label1.Text = m_strRet + "\n" + strText;                                       
                    break;
            }
        }
    }
}
