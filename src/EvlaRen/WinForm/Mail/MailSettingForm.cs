/*
 * A WinForms user control for editing SMTP sender settings and a notification message (recipient,
 * subject, body), stored in two RegKey stores under the current user. On load, loadRegKey writes
 * defaults for any missing values and fills the controls from the stores. It then locks the SMTP
 * group, which leaves the compose panel editable. Test sends a sample mail from the sender address
 * to itself through ConfirmConnection and sendMail, and can then save and relock. Send checks the
 * inputs, opens its own SmtpClient, reuses sendMail and reports the result in the status strip.
 * The static HaveLicense and LearnMoreLink are shared by every instance and are read only in
 * OnLoad.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using EvlaRen.Net.Mail;
using EvlaRen.Net.Smtp;
using System.Text.RegularExpressions;
using Velnefen.IO;
using Velnefen.Logon;
using Velnefen.IO.Notification;
using EvlaRen.WinForm.Forms;
using System.Management;
using Velnefen.Diagnostics;
using Microsoft.Win32;

namespace EvlaRen.WinForm.Mail
{
    /// <summary>
    /// Settings page hosted through ISettingForm: Confirm and Cancel always return true, and
    /// SubjectEditable maps to the subject box's ReadOnly flag.
    /// </summary>
    public class MailSettingForm : BaseUserControl, ISettingForm
    {
        /// <summary>
        /// Message texts shown through ShowMessageBox or written to the status label;
        /// Your_mail_setting_is_failed serves both the Test and the Send failure paths.
        /// </summary>
        const string Mail_has_been_sent_completely = "Mail has been sent completely.";
        const string Are_you_sure_to_send_a_blank_mail = "Are you sure to send a blank e-mail?";
        const string This_function_is_only_available_to_licensed_users = "This function is only available to licensed users";
        const string Multi_address_is_not_supported_in_current_version = "Multi address is not supported in current version!";
        const string Your_mail_setting_is_failed = "E-mail transmission failure occurred!";
        const string Your_mail_setting_is_completed = "Your mail setting is completed, successfully!\nDo you want to save your setting?";
        
        const string Are_you_sure_you_have_got_a_corrected_mail_setting = "Are you sure you have got a corrected mail setting?";
        const string Is_Going_To_be_Released = "This function will be released in next update."; 

        /// <summary>
        /// Static, so one value applies to every instance; OnLoad only shows a message box when it
        /// is false and does not disable any control here.
        /// </summary>
        public static bool HaveLicense = false;
        /// <summary>
        /// Empty hides the "Learn more:" label; otherwise OnLoad puts this text in linkLabel1, and
        /// clicking the link passes the same text to a browser process.
        /// </summary>
        public static string LearnMoreLink = string.Empty;


        static string Subject_of_TestMail = String.Format("This is a test mail from {0}", Application.ProductName);
        static string Body_of_TestMail = String.Format("Hello!\nI am {0}.\nCongratulations, your mail setup is completed.\n", Application.ProductName);

        #region Forms designer

        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private SplitContainer splitBase;
        private SplitContainer splitMain;
        private Panel panel2;
        private LinkLabel linkLabel1;
        private Label label1;
        private CheckBox chkLock;
        private GroupBox grpStmpInfo;
        private ComboBox cmbEncryption;
        private Button btnTest;
        private NumericUpDown numPort;
        private TextBox txtPwd;
        private TextBox txtUser;
        private TextBox txtSmtpServer;
        private TextBox txtFrom;
        private Label lblPort;
        private Label lblPwd;
        private Label lblEncryption;
        private Label lblUser;
        private Label lblSmtpServer;
        private Label lblFrom;
        private SplitContainer splitContainer2;
        private GroupBox groupBox2;
        private TextBox txtTo;
        private Label lblTo;
        private Panel panel3;
        private Label lblSubject;
        private TextBox txtBody;
        private TextBox txtSubject;
        private StatusStrip statusStrip1;
        private ToolStripProgressBar toolStripProgressBar;
        private UIEncoding encoding;
        private Button cmdSend;
        private TextBox textBox1;
        private BackgroundWorker bgWorker;
        private ToolStripStatusLabel toolStripStatus;
        private Button btnClear;

        /// <summary>
        /// Disposes the designer component container before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. numPort allows 0–65535 and starts at 25. cmbEncryption index 0 is
        /// "None" and index 1 is "TSL/SSL"; the stored "encrypt" value is this index. All click,
        /// text-change and worker events are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.splitBase = new SplitContainer();
            this.splitMain = new SplitContainer();
            this.panel2 = new Panel();
            this.linkLabel1 = new LinkLabel();
            this.label1 = new Label();
            this.chkLock = new CheckBox();
            this.grpStmpInfo = new GroupBox();
            this.cmbEncryption = new ComboBox();
            this.btnTest = new Button();
            this.numPort = new NumericUpDown();
            this.txtPwd = new TextBox();
            this.txtUser = new TextBox();
            this.txtSmtpServer = new TextBox();
            this.txtFrom = new TextBox();
            this.lblPort = new Label();
            this.lblPwd = new Label();
            this.lblEncryption = new Label();
            this.lblUser = new Label();
            this.lblSmtpServer = new Label();
            this.lblFrom = new Label();
            this.splitContainer2 = new SplitContainer();
            this.groupBox2 = new GroupBox();
            this.txtTo = new TextBox();
            this.lblTo = new Label();
            this.panel3 = new Panel();
            this.textBox1 = new TextBox();
            this.cmdSend = new Button();
            this.encoding = new UIEncoding();
            this.lblSubject = new Label();
            this.txtBody = new TextBox();
            this.txtSubject = new TextBox();
            this.statusStrip1 = new StatusStrip();
            this.toolStripProgressBar = new ToolStripProgressBar();
            this.toolStripStatus = new ToolStripStatusLabel();
            this.bgWorker = new BackgroundWorker();
            this.btnClear = new Button();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.splitBase)).BeginInit();
            this.splitBase.Panel1.SuspendLayout();
            this.splitBase.Panel2.SuspendLayout();
            this.splitBase.SuspendLayout();
            ((ISupportInitialize)(this.splitMain)).BeginInit();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            this.panel2.SuspendLayout();
            this.grpStmpInfo.SuspendLayout();
            ((ISupportInitialize)(this.numPort)).BeginInit();
            ((ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.splitBase);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(561, 307);
            this.panel1.TabIndex = 0;
            // 
            // splitBase
            // 
            this.splitBase.Dock = DockStyle.Fill;
            this.splitBase.FixedPanel = FixedPanel.Panel2;
            this.splitBase.IsSplitterFixed = true;
            this.splitBase.Location = new Point(0, 0);
            this.splitBase.Name = "splitBase";
            this.splitBase.Orientation = Orientation.Horizontal;
            this.splitBase.Panel1.Controls.Add(this.splitMain);
            this.splitBase.Panel1MinSize = 278;
            this.splitBase.Panel2.Controls.Add(this.statusStrip1);
            this.splitBase.Size = new Size(561, 307);
            this.splitBase.SplitterDistance = 278;
            this.splitBase.TabIndex = 0;
            // 
            // splitMain
            // 
            this.splitMain.Dock = DockStyle.Fill;
            this.splitMain.FixedPanel = FixedPanel.Panel1;
            this.splitMain.IsSplitterFixed = true;
            this.splitMain.Location = new Point(0, 0);
            this.splitMain.Name = "splitMain";
            this.splitMain.Panel1.Controls.Add(this.panel2);
            this.splitMain.Panel1MinSize = 215;
            this.splitMain.Panel2.Controls.Add(this.splitContainer2);
            this.splitMain.Size = new Size(561, 278);
            this.splitMain.SplitterDistance = 215;
            this.splitMain.TabIndex = 2;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.linkLabel1);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.chkLock);
            this.panel2.Controls.Add(this.grpStmpInfo);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(215, 278);
            this.panel2.TabIndex = 0;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new Point(4, 260);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(0, 12);
            this.linkLabel1.TabIndex = 10;
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(4, 239);
            this.label1.Name = "label1";
            this.label1.Size = new Size(64, 12);
            this.label1.TabIndex = 9;
            this.label1.Text = "Learn more:";
            // 
            // chkLock
            // 
            this.chkLock.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.chkLock.Appearance = Appearance.Button;
            this.chkLock.AutoSize = true;
            this.chkLock.Font = new Font("MS UI Gothic", 16F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.chkLock.Location = new Point(172, 238);
            this.chkLock.Name = "chkLock";
            this.chkLock.Size = new Size(41, 32);
            this.chkLock.TabIndex = 8;
            this.chkLock.Text = "   ";
            this.chkLock.UseVisualStyleBackColor = true;
            this.chkLock.CheckedChanged += new EventHandler(this.chkLock_CheckedChanged);
            // 
            // grpStmpInfo
            // 
            this.grpStmpInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.grpStmpInfo.Controls.Add(this.btnClear);
            this.grpStmpInfo.Controls.Add(this.cmbEncryption);
            this.grpStmpInfo.Controls.Add(this.btnTest);
            this.grpStmpInfo.Controls.Add(this.numPort);
            this.grpStmpInfo.Controls.Add(this.txtPwd);
            this.grpStmpInfo.Controls.Add(this.txtUser);
            this.grpStmpInfo.Controls.Add(this.txtSmtpServer);
            this.grpStmpInfo.Controls.Add(this.txtFrom);
            this.grpStmpInfo.Controls.Add(this.lblPort);
            this.grpStmpInfo.Controls.Add(this.lblPwd);
            this.grpStmpInfo.Controls.Add(this.lblEncryption);
            this.grpStmpInfo.Controls.Add(this.lblUser);
            this.grpStmpInfo.Controls.Add(this.lblSmtpServer);
            this.grpStmpInfo.Controls.Add(this.lblFrom);
            this.grpStmpInfo.Location = new Point(3, 0);
            this.grpStmpInfo.Name = "grpStmpInfo";
            this.grpStmpInfo.Size = new Size(209, 232);
            this.grpStmpInfo.TabIndex = 1;
            this.grpStmpInfo.TabStop = false;
            // 
            // cmbEncryption
            // 
            this.cmbEncryption.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.cmbEncryption.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbEncryption.Font = new Font("MS UI Gothic", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(128)));
            this.cmbEncryption.FormattingEnabled = true;
            this.cmbEncryption.Items.AddRange(new object[] {
            "None",
            "TSL/SSL"});
            this.cmbEncryption.Location = new Point(80, 77);
            this.cmbEncryption.Name = "cmbEncryption";
            this.cmbEncryption.Size = new Size(126, 21);
            this.cmbEncryption.TabIndex = 3;
            // 
            // btnTest
            // 
            this.btnTest.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnTest.Location = new Point(128, 190);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new Size(75, 23);
            this.btnTest.TabIndex = 7;
            this.btnTest.Text = "Test";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new EventHandler(this.btnTest_Click);
            // 
            // numPort
            // 
            this.numPort.Location = new Point(80, 155);
            this.numPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numPort.Name = "numPort";
            this.numPort.Size = new Size(126, 19);
            this.numPort.TabIndex = 6;
            this.numPort.TextAlign = HorizontalAlignment.Center;
            this.numPort.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            // 
            // txtPwd
            // 
            this.txtPwd.Location = new Point(80, 129);
            this.txtPwd.Name = "txtPwd";
            this.txtPwd.PasswordChar = '*';
            this.txtPwd.Size = new Size(126, 19);
            this.txtPwd.TabIndex = 5;
            // 
            // txtUser
            // 
            this.txtUser.Location = new Point(80, 103);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new Size(126, 19);
            this.txtUser.TabIndex = 4;
            // 
            // txtSmtpServer
            // 
            this.txtSmtpServer.Location = new Point(80, 54);
            this.txtSmtpServer.Name = "txtSmtpServer";
            this.txtSmtpServer.Size = new Size(126, 19);
            this.txtSmtpServer.TabIndex = 2;
            // 
            // txtFrom
            // 
            this.txtFrom.Location = new Point(80, 12);
            this.txtFrom.Name = "txtFrom";
            this.txtFrom.Size = new Size(126, 19);
            this.txtFrom.TabIndex = 1;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new Point(6, 161);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new Size(26, 12);
            this.lblPort.TabIndex = 1;
            this.lblPort.Text = "Port";
            // 
            // lblPwd
            // 
            this.lblPwd.AutoSize = true;
            this.lblPwd.Location = new Point(6, 135);
            this.lblPwd.Name = "lblPwd";
            this.lblPwd.Size = new Size(54, 12);
            this.lblPwd.TabIndex = 1;
            this.lblPwd.Text = "Password";
            // 
            // lblEncryption
            // 
            this.lblEncryption.AutoSize = true;
            this.lblEncryption.Location = new Point(6, 83);
            this.lblEncryption.Name = "lblEncryption";
            this.lblEncryption.Size = new Size(59, 12);
            this.lblEncryption.TabIndex = 1;
            this.lblEncryption.Text = "Encryption";
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new Point(6, 109);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new Size(29, 12);
            this.lblUser.TabIndex = 1;
            this.lblUser.Text = "User";
            // 
            // lblSmtpServer
            // 
            this.lblSmtpServer.AutoSize = true;
            this.lblSmtpServer.Location = new Point(6, 57);
            this.lblSmtpServer.Name = "lblSmtpServer";
            this.lblSmtpServer.Size = new Size(72, 12);
            this.lblSmtpServer.TabIndex = 1;
            this.lblSmtpServer.Text = "SMTP Server";
            // 
            // lblFrom
            // 
            this.lblFrom.AutoSize = true;
            this.lblFrom.Location = new Point(6, 15);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.Size = new Size(39, 12);
            this.lblFrom.TabIndex = 1;
            this.lblFrom.Text = "E-Mail";
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.FixedPanel = FixedPanel.Panel1;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Location = new Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = Orientation.Horizontal;
            this.splitContainer2.Panel1.Controls.Add(this.groupBox2);
            this.splitContainer2.Panel2.Controls.Add(this.panel3);
            this.splitContainer2.Size = new Size(342, 278);
            this.splitContainer2.SplitterDistance = 40;
            this.splitContainer2.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.txtTo);
            this.groupBox2.Controls.Add(this.lblTo);
            this.groupBox2.Dock = DockStyle.Fill;
            this.groupBox2.Location = new Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(342, 40);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            // 
            // txtTo
            // 
            this.txtTo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtTo.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.txtTo.Location = new Point(37, 12);
            this.txtTo.Name = "txtTo";
            this.txtTo.Size = new Size(302, 23);
            this.txtTo.TabIndex = 8;
            this.txtTo.TextChanged += new EventHandler(this.txtTo_TextChanged);
            // 
            // lblTo
            // 
            this.lblTo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblTo.AutoSize = true;
            this.lblTo.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.lblTo.Location = new Point(6, 15);
            this.lblTo.Name = "lblTo";
            this.lblTo.Size = new Size(25, 16);
            this.lblTo.TabIndex = 3;
            this.lblTo.Text = "To";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.textBox1);
            this.panel3.Controls.Add(this.cmdSend);
            this.panel3.Controls.Add(this.encoding);
            this.panel3.Controls.Add(this.lblSubject);
            this.panel3.Controls.Add(this.txtBody);
            this.panel3.Controls.Add(this.txtSubject);
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Location = new Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(342, 234);
            this.panel3.TabIndex = 1;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox1.Location = new Point(191, 210);
            this.textBox1.MinimumSize = new Size(54, 19);
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new Size(54, 19);
            this.textBox1.TabIndex = 12;
            this.textBox1.Text = "collapsed";
            this.textBox1.Visible = false;
            // 
            // cmdSend
            // 
            this.cmdSend.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdSend.Font = new Font("MS UI Gothic", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(128)));
            this.cmdSend.Location = new Point(251, 208);
            this.cmdSend.Name = "cmdSend";
            this.cmdSend.Size = new Size(88, 23);
            this.cmdSend.TabIndex = 12;
            this.cmdSend.Text = "Send";
            this.cmdSend.UseVisualStyleBackColor = true;
            this.cmdSend.Click += new EventHandler(this.cmdSend_Click);
            // 
            // encoding
            // 
            this.encoding.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.encoding.Location = new Point(5, 209);
            this.encoding.MinimumSize = new Size(180, 22);
            this.encoding.Name = "encoding";
            this.encoding.Size = new Size(180, 22);
            this.encoding.TabIndex = 11;
            // 
            // lblSubject
            // 
            this.lblSubject.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblSubject.AutoSize = true;
            this.lblSubject.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.lblSubject.Location = new Point(2, 8);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Size = new Size(60, 16);
            this.lblSubject.TabIndex = 4;
            this.lblSubject.Text = "Subject";
            // 
            // txtBody
            // 
            this.txtBody.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtBody.Location = new Point(5, 34);
            this.txtBody.Multiline = true;
            this.txtBody.Name = "txtBody";
            this.txtBody.Size = new Size(334, 170);
            this.txtBody.TabIndex = 10;
            // 
            // txtSubject
            // 
            this.txtSubject.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtSubject.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.txtSubject.Location = new Point(68, 5);
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.Size = new Size(271, 23);
            this.txtSubject.TabIndex = 9;
            this.txtSubject.Text = "It's a message from SmtpMailer.";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.toolStripProgressBar,
            this.toolStripStatus});
            this.statusStrip1.Location = new Point(0, 3);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(561, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            this.toolStripProgressBar.Size = new Size(215, 16);
            // 
            // toolStripStatus
            // 
            this.toolStripStatus.Name = "toolStripStatus";
            this.toolStripStatus.Size = new Size(0, 17);
            // 
            // bgWorker
            // 
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.DoWork += new DoWorkEventHandler(this.bgWorker_DoWork);
            this.bgWorker.ProgressChanged += new ProgressChangedEventHandler(this.bgWorker_ProgressChanged);
            this.bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            // 
            // btnClear
            // 
            this.btnClear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnClear.Location = new Point(8, 190);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new Size(75, 23);
            this.btnClear.TabIndex = 8;
            this.btnClear.Text = "Clear all";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new EventHandler(this.btnClear_Click);
            // 
            // MailSettingForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "MailSettingForm";
            this.Size = new Size(561, 307);
            this.panel1.ResumeLayout(false);
            this.splitBase.Panel1.ResumeLayout(false);
            this.splitBase.Panel2.ResumeLayout(false);
            this.splitBase.Panel2.PerformLayout();
            ((ISupportInitialize)(this.splitBase)).EndInit();
            this.splitBase.ResumeLayout(false);
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitMain)).EndInit();
            this.splitMain.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.grpStmpInfo.ResumeLayout(false);
            this.grpStmpInfo.PerformLayout();
            ((ISupportInitialize)(this.numPort)).EndInit();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Send stays disabled until txtTo_TextChanged finds an address, and the subject starts
        /// read-only. MinimumSize is set after InitializeComponent, so the control cannot shrink
        /// below the designer size of 561x307.
        /// </summary>
        public MailSettingForm()
            : base()
        {
            InitializeComponent();
            cmdSend.Enabled = false;
            SubjectEditable = false;
            MinimumSize = this.Size;
        }

        /// <summary>
        /// Registry values load before chkLock is set. Checked starts false, so setting it to true
        /// raises CheckedChanged, which disables the SMTP group and enables the compose panel.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.loadRegKey();
            if (!HaveLicense)
                ShowMessageBox(This_function_is_only_available_to_licensed_users);

            label1.Visible = LearnMoreLink.Length > 0;
            linkLabel1.Text = LearnMoreLink;


            chkLock.Checked = true;
        }

        /// <summary>
        /// Each value follows the same pattern: if the store returns null, a default is written,
        /// then the value is read back into its control. After the first load, every key therefore
        /// exists in the registry.
        /// </summary>
        private void loadRegKey()
        {

            if (_myRegNotification["address", RegistryValueKind.String] == null )
            {
                _myRegNotification["address", RegistryValueKind.String] = string.Empty;

            }

            txtTo.Text = _myRegNotification["address", RegistryValueKind.String] as string;

            if (_myRegNotification["subject", RegistryValueKind.String] == null)
            {
                // The default subject uses the product name, for example "It's a message from
                // App." when ProductName is "App".
                _myRegNotification["subject", RegistryValueKind.String] = string.Format("It's a message from {0}.", Application.ProductName);
            }

            txtSubject.Text = _myRegNotification["subject", RegistryValueKind.String] as string;

            if (_myRegNotification["body", RegistryValueKind.String] == null)
            {
                _myRegNotification["body", RegistryValueKind.String] = string.Empty;
            }

            txtBody.Text = _myRegNotification["body", RegistryValueKind.String] as string;


            if (_myRegMail["address", RegistryValueKind.String] == null)
            {
                _myRegMail["address", RegistryValueKind.String] = string.Empty;
            }

            txtFrom.Text = _myRegMail["address", RegistryValueKind.String] as string;

            if (_myRegMail["server", RegistryValueKind.String] == null)
            {
                _myRegMail["server", RegistryValueKind.String] = string.Empty;
            }

            txtSmtpServer.Text = _myRegMail["server", RegistryValueKind.String] as string;


            if (_myRegMail["user", RegistryValueKind.String] == null)
            {
                _myRegMail["user", RegistryValueKind.String] = string.Empty;
            }

            txtUser.Text = _myRegMail["user", RegistryValueKind.String] as string;

            if (_myRegMail["pwd", Microsoft.Win32.RegistryValueKind.ExpandString] == null)
            {
                _myRegMail["pwd", Microsoft.Win32.RegistryValueKind.ExpandString] = string.Empty;
            }

            txtPwd.Text = _myRegMail["pwd", Microsoft.Win32.RegistryValueKind.ExpandString] as string;


            // Port and encrypt are QWord values, so they are read back as long. A missing port
            // becomes 25 and a missing encrypt becomes 0.
            if (_myRegMail["port", RegistryValueKind.QWord] == null)
            {
                _myRegMail["port", RegistryValueKind.QWord] = 25;
            }

            numPort.Text = ((long)_myRegMail["port", RegistryValueKind.QWord]).ToString();

            if (_myRegMail["encrypt", RegistryValueKind.QWord] == null)
            {
                _myRegMail["encrypt", RegistryValueKind.QWord] = 0;
            }

            long encrypt = (long)_myRegMail["encrypt", RegistryValueKind.QWord];
            // Only 0 or 1 selects a matching combo index; any other stored value, such as 3 or -1,
            // falls back to index 0 ("None").
            cmbEncryption.SelectedIndex = encrypt == 0 || encrypt == 1 ? (int)encrypt : 0;

        }

        #region ISetting Members
        /// <summary>
        /// Writes the trimmed control texts back to the same keys that loadRegKey reads.
        /// Notification fields go to one store and SMTP fields to the other; encrypt stores the
        /// combo index.
        /// </summary>
        public void SaveSetting()
        {

            _myRegNotification["address", RegistryValueKind.String] = txtTo.Text.Trim();
            _myRegNotification["subject", RegistryValueKind.String] = txtSubject.Text.Trim();
            _myRegNotification["body", RegistryValueKind.String] = txtBody.Text.Trim();

            _myRegMail["address", RegistryValueKind.String] = txtFrom.Text.Trim();
            _myRegMail["server", RegistryValueKind.String] = txtSmtpServer.Text.Trim();
            _myRegMail["user", RegistryValueKind.String] = txtUser.Text.Trim();
            _myRegMail["pwd", Microsoft.Win32.RegistryValueKind.ExpandString] = txtPwd.Text.Trim();
            _myRegMail["port", RegistryValueKind.QWord] = numPort.Text.Trim();
            _myRegMail["encrypt", RegistryValueKind.QWord] = cmbEncryption.SelectedIndex;

        }

        public void DoNotify()
        {

        }

        #endregion

        /// <summary>
        /// Tests the settings by sending a sample mail from the sender address to that same
        /// address. SSL is on for any combo index other than 0. Only after a successful send is the
        /// user asked to save; answering Yes saves and relocks the SMTP group.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            
            if (!ConfirmConnection(
                    txtSmtpServer.Text.Trim(),
                    int.Parse(numPort.Text.Trim()),
                    txtFrom.Text.Trim(),
                    txtFrom.Text.Trim(),
                    txtUser.Text.Trim(),
                    txtPwd.Text.Trim(),
                    !(cmbEncryption.SelectedIndex == 0)
            ))
            {
                ShowMessageBox(Your_mail_setting_is_failed);
                return;
            }


            if (DialogResult.Yes == ShowMessageBox(Your_mail_setting_is_completed, "", MessageBoxButtons.YesNo))
            {
                SaveSetting();
                chkLock.Checked = true;
            }

        }

        /// <summary>
        /// Returns false without connecting when the server, sender, user or password is empty; the
        /// recipient is not checked. Any exception is written to the debug log and leads to false.
        /// The client is disposed on every path, including the early return after a failed Open.
        /// </summary>
        bool ConfirmConnection(string server, int port,
                            string from, string to, string user, string pwd, bool ssl)
        {
            bool ret = false;
            if (server.Length == 0 ||
                 from.Length == 0 ||
                 user.Length == 0 ||
                 pwd.Length == 0)
            {
                return ret;
            }

            try
            {
                using (SmtpClient cl = new SmtpClient(server, port, String.Empty, String.Empty))
                {
                    cl.AuthenticateMode = SmtpAuthenticateMode.Auto;
                    cl.UserName = user;
                    cl.Password = pwd;
                    cl.HostName = server;
                    cl.Ssl = ssl;
                    cl.Tls = true;

                    if (cl.Open() != SmtpConnectionState.Connected)
                        return ret;

                    ret = sendMail(cl, from, to);

                }
            }
            catch (Exception ex)
            {
                Velnefen.Diagnostics.Debug.WriteLine(ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Builds a Base64 message whose header and body both use the encoding chosen in the
        /// UIEncoding control, dated in UTC. The default subject and body are used when the Test
        /// path omits them. The progress callback casts Progress to int for the status-bar progress
        /// bar.
        /// </summary>
        bool sendMail(SmtpClient cl, string from, string to,
                    string subject = "It is a sample mail", string body = "It is the body of the sample mail")
        {
            SmtpMessage msg = new SmtpMessage()
            {
                ContentEncoding = Encoding.GetEncoding(encoding.SelectedEncoding),
                ContentTransferEncoding = TransferEncoding.Base64,
                HeaderEncoding = Encoding.GetEncoding(encoding.SelectedEncoding),
                HeaderTransferEncoding = TransferEncoding.Base64,
                Date = DateTime.Now.ToUniversalTime()
            };

            msg["Mime-Version"] = "1.0";

            msg.From = from;
            msg.ReplyTo = from;

            msg.To.Add(new MailAddress(to));
            msg.Subject = subject;
            msg.BodyText = body;

            var result = cl.SendMail(msg, ((Progress, Status, Idx) =>
                {
                    toolStripProgressBar.Value = (int)Progress;
                    System.Threading.Thread.Sleep(10);
                }));

            // Only the SendSuccessful flag is passed back; callers treat false like a connection
            // failure.
            return result.SendSuccessful;

        }

        /// <summary>
        /// Checked means locked: the SMTP group is disabled and the compose panel enabled, and
        /// unchecking reverses both. The button image switches between two icon resources to show
        /// the state.
        /// </summary>
        private void chkLock_CheckedChanged(object sender, EventArgs e)
        {
            var c = sender as CheckBox;
            c.Image = c.Checked ? Velnefen.IO.Properties.Resources.encrypt.ToBitmap() :
                                Velnefen.IO.Properties.Resources.decrypt.ToBitmap();
            grpStmpInfo.Enabled = !c.Checked;
            splitMain.Panel2.Enabled = c.Checked;

        }

        #region ISettingForm Members

        /// <summary>
        /// Inverts ReadOnly, so true lets the user edit the subject.
        /// </summary>
        [Category("Data")]
        public bool SubjectEditable
        {
            get
            {
                return !txtSubject.ReadOnly;
            }
            set
            {
                txtSubject.ReadOnly = !value;
            }
        }


        public bool Confirm()
        {
            return true;
        }

        public bool Cancel()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Starts a browser process with the link label's text as its argument.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("IExplore.exe", (sender as LinkLabel).Text);
        }

        /// <summary>
        /// Sends the composed mail with the current field values. If the SMTP group is unlocked,
        /// the user's answer only sets the lock state, and the checks below run either way.
        /// </summary>
        private void cmdSend_Click(object sender, EventArgs e)
        {
            if (chkLock.Checked == false)
            {
                chkLock.Checked = ShowMessageBox(Are_you_sure_you_have_got_a_corrected_mail_setting,
                      String.Empty, MessageBoxButtons.YesNo) == DialogResult.Yes;
            }


            bool ret = false;
            string server, to, from, user, pwd;
            server = txtSmtpServer.Text.Trim();
            int port = int.Parse(numPort.Text.Trim());
            from = txtFrom.Text.Trim();

            to = txtTo.Text.Trim();

            user = txtUser.Text.Trim();
            pwd = txtPwd.Text.Trim();

            bool ssl = !(cmbEncryption.SelectedIndex == 0);

            string subject = txtSubject.Text.Trim();
            string body = txtBody.Text.Trim();

            // Same required fields as ConfirmConnection, but a missing value is reported here
            // before any connection is attempted.
            if (server.Length == 0 ||
                 from.Length == 0 ||
                 user.Length == 0 ||
                 pwd.Length == 0)
            {
                ShowMessageBox(Your_mail_setting_is_failed);
                return;
            }

            // The recipient must yield exactly one regex match. Two matching addresses give Count
            // 2, and no match gives 0; both show the multi-address message.
            Regex emailregex = new Regex(MailAddress.Emailregex);
            var toMatchs = emailregex.Matches(to);
            if (toMatchs.Count != 1)
            {
                ShowMessageBox(Multi_address_is_not_supported_in_current_version);
                return;
            }

            // A blank body needs a Yes from the user; any other answer cancels the send.
            if (body.Trim().Length == 0 &&
                    ShowMessageBox(Are_you_sure_to_send_a_blank_mail,
                        String.Empty, MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            // Keeps only the matched address, so any text around it in the To box is dropped.
            to = toMatchs[0].Value;

            try
            {
                using (SmtpClient cl = new SmtpClient(server, port, String.Empty, String.Empty))
                {
                    cl.AuthenticateMode = SmtpAuthenticateMode.Auto;
                    cl.UserName = user;
                    cl.Password = pwd;
                    cl.HostName = server;
                    cl.Ssl = ssl;
                    cl.Tls = true;

                    if (cl.Open() == SmtpConnectionState.Connected)
                        ret = sendMail(cl, from, to, subject, body);

                }
            }
            catch (Exception ex)
            {
                Velnefen.Diagnostics.Debug.WriteLine(ex.Message);
            }

            // One failure text covers a connection that did not open, an exception and an
            // unsuccessful send.
            toolStripStatus.Text = ret == true ? Mail_has_been_sent_completely : Your_mail_setting_is_failed;


        }

        /// <summary>
        /// Enables Send when the To text contains at least one regex match. Every item in a
        /// MatchCollection reports Success, so in practice the result depends only on whether the
        /// count is above zero.
        /// </summary>
        private void txtTo_TextChanged(object sender, EventArgs e)
        {
            bool valid = true;
            var txttocontrol = sender as TextBox;
            Regex emailregex = new Regex(MailAddress.Emailregex);

            MatchCollection matches = emailregex.Matches(txttocontrol.Text);


            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    if (!match.Success)
                        valid = false;
                }
            }
            else
                valid = false;


            cmdSend.Enabled = valid;
        }



        /// <summary>
        /// Resets only the SMTP fields (port 25, encryption "None") and writes them to the mail
        /// store at once, without SaveSetting. The notification recipient, subject and body are
        /// left unchanged in both the controls and the registry.
        /// </summary>
        public void ClearSetting()
        {
            txtFrom.Text = String.Empty;
            txtSmtpServer.Text = String.Empty;
            txtUser.Text = String.Empty;
            numPort.Text = "25";
            txtPwd.Text = String.Empty;
            cmbEncryption.SelectedIndex = 0;

            _myRegMail["address", RegistryValueKind.String] = txtFrom.Text.Trim();
            _myRegMail["server", RegistryValueKind.String] = txtSmtpServer.Text.Trim();
            _myRegMail["user", RegistryValueKind.String] = txtUser.Text.Trim();
            _myRegMail["pwd", Microsoft.Win32.RegistryValueKind.ExpandString] = txtPwd.Text.Trim();
            _myRegMail["port", RegistryValueKind.QWord] = numPort.Text.Trim();
            _myRegMail["encrypt", RegistryValueKind.QWord] = cmbEncryption.SelectedIndex;
        }

        /// <summary>
        /// Disables the main split area while the worker runs; RunWorkerCompleted enables it again.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            splitMain.Enabled = false;
        }
        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            splitMain.Enabled = true;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            ClearSetting();
        }

        /// <summary>
        /// Two stores under the current user: "setting\mail" holds the sender, server, credentials,
        /// port and encryption, and "setting\notification" holds the recipient, subject and body.
        /// Both are initialised before the constructor runs, so they exist by the time OnLoad reads
        /// them.
        /// </summary>
        private Velnefen.IO.RegKey _myRegMail = new RegKey(Velnefen.IO.RegType.CurrentUser, true, @"setting\mail", "MailSettingForm:/*20130330");
        private Velnefen.IO.RegKey _myRegNotification = new RegKey(Velnefen.IO.RegType.CurrentUser, true, @"setting\notification", "");

    }
}
