/*
 * xUnit tests that drive the mail setting form through its named controls. Each test gets a fresh
 * SMTP server and message box answerer. The constructor deletes the settings registry subtree, so
 * every test starts with a first load, and values the form saves are read back from the mail
 * subkey. Buttons are clicked in code, the boxes they raise are answered from the queue, and the
 * server's maildir shows what arrived. One test sends through the SMTP client directly, and one
 * puts a script first on PATH to catch the address the form opens for its link.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvlaRen.Net.Mail;
using EvlaRen.Net.Smtp;
using EvlaRen.WinForm.Forms;
using EvlaRen.WinForm.Mail;
using Microsoft.Win32;
using Xunit;

namespace Velnefen.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so each test has its
    /// own server port and maildir.
    /// </summary>
    public class MailSettingTests : IDisposable
    {
        readonly MailServer _smtp = new MailServer();
        readonly MessageBoxes _boxes = new MessageBoxes();

        public MailSettingTests()
        {
            // The false argument makes a missing key no error, which is the normal state before
            // the first run.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Velnefen\setting", false);
        }

        public void Dispose()
        {
            this._boxes.Dispose();
            this._smtp.Dispose();
        }

        static RegistryKey Mail
        {
            // Opened fresh and read-only on each use, so values the form has just written are
            // seen; OpenSubKey gives null until the form has created the key.
            get { return Registry.CurrentUser.OpenSubKey(@"Software\Velnefen\setting\mail"); }
        }

        static T Find<T>(Host host, string name) where T : Control
        {
            // Searches nested containers as well; Single throws if the name matches no control or
            // more than one.
            return (T)host.Form.Controls.Find(name, true).Single();
        }

        Host Open()
        {
            // Each call builds a new form, so a second Open in one test loads whatever the first
            // one saved.
            return new Host(new MailSettingForm());
        }

        void FillAccount(Host host, string address, string user = "user", string password = "secret")
        {
            // Unchecking the lock enables the account group; on a first load it is locked and the
            // group is disabled.
            Find<CheckBox>(host, "chkLock").Checked = false;
            Find<TextBox>(host, "txtFrom").Text = address;
            Find<TextBox>(host, "txtSmtpServer").Text = "127.0.0.1";
            // The port of this test's own server, so no test delivers into another's maildir.
            Find<NumericUpDown>(host, "numPort").Value = this._smtp.Port;
            Find<TextBox>(host, "txtUser").Text = user;
            Find<TextBox>(host, "txtPwd").Text = password;
        }

        [Fact]
        public void TheFirstLoadWritesTheDefaultsBehindTheLicenceNotice()
        {
            using (Host host = this.Open())
            {
                // Exactly one box appears on the first load; with an empty answer queue it is
                // closed with OK.
                Assert.Equal(new[] { "This function is only available to licensed users" }, this._boxes.Shown);
                Assert.Equal(string.Empty, Find<TextBox>(host, "txtTo").Text);
                string subject = Find<TextBox>(host, "txtSubject").Text;
                // The default subject is also saved under the notification key, which the next
                // assert reads back.
                Assert.Matches(@"^It's a message from \w.*\.$", subject);
                Assert.Equal(subject, Registry.CurrentUser.OpenSubKey(@"Software\Velnefen\setting\notification").GetValue("subject"));
                Assert.Equal("25", Find<NumericUpDown>(host, "numPort").Text);
                Assert.Equal(0, Find<ComboBox>(host, "cmbEncryption").SelectedIndex);
                // Compared as a long, so the port must be stored as a 64-bit registry value, which
                // GetValue returns as long.
                Assert.Equal(25L, Mail.GetValue("port"));
                Assert.Equal(string.Empty, Mail.GetValue("server"));
            }
        }

        [Fact]
        public void TestSendsAMailToTheAddressItselfAndSavesOnYes()
        {
            using (Host host = this.Open())
            {
                this.FillAccount(host, "me@example.com");
                // The success box asks a question; Yes saves the account and sets the lock again,
                // as the asserts below check.
                this._boxes.Answers.Enqueue("Yes");

                Find<Button>(host, "btnTest").PerformClick();

                Assert.StartsWith("Your mail setting is completed", this._boxes.Shown.Last());
                // The test mail goes from the From address to that same address; Single also
                // proves that only one message was sent.
                string mail = this._smtp.Received.Single();
                Assert.Equal("<me@example.com>", MailServer.Header(mail, "From"));
                Assert.Equal("<me@example.com>", MailServer.Header(mail, "To"));
                Assert.Equal("It is a sample mail", MailServer.Header(mail, "Subject"));
                Assert.Equal("It is the body of the sample mail", MailServer.Body(mail));
                Assert.Equal("127.0.0.1", Mail.GetValue("server"));
                Assert.Equal((long)this._smtp.Port, Mail.GetValue("port"));
                Assert.True(Find<CheckBox>(host, "chkLock").Checked);
            }
            // A second form loads the saved account, password included.
            using (Host host = this.Open())
            {
                Assert.Equal("me@example.com", Find<TextBox>(host, "txtFrom").Text);
                Assert.Equal("secret", Find<TextBox>(host, "txtPwd").Text);
                Assert.Equal(this._smtp.Port.ToString(), Find<NumericUpDown>(host, "numPort").Text);
            }
        }

        [Fact]
        public void TestWithAnEmptyFieldReportsAFailureAndSendsNothing()
        {
            using (Host host = this.Open())
            {
                // An empty password makes the test fail with the failure box, and no message
                // reaches the server.
                this.FillAccount(host, "me@example.com", password: string.Empty);

                Find<Button>(host, "btnTest").PerformClick();

                Assert.Equal("E-mail transmission failure occurred!", this._boxes.Shown.Last());
                Assert.Empty(this._smtp.Received);
            }
        }

        [Fact]
        public void TestLogsInWhereTheServerOffersAuth()
        {
            // A second server that requires login on its own port; the shared server stays unused
            // in this test.
            using (MailServer secured = new MailServer(auth: true))
            using (Host host = this.Open())
            {
                this.FillAccount(host, "me@example.com", password: "wrong");
                // Replaces the shared server's port that FillAccount entered.
                Find<NumericUpDown>(host, "numPort").Value = secured.Port;
                Find<Button>(host, "btnTest").PerformClick();
                // The wrong password fails the login and shows the failure box.
                Assert.Equal("E-mail transmission failure occurred!", this._boxes.Shown.Last());

                Find<TextBox>(host, "txtPwd").Text = "secret";
                // No declines saving, so the server value stays at its empty default even though
                // the mail was delivered.
                this._boxes.Answers.Enqueue("No");
                Find<Button>(host, "btnTest").PerformClick();
                Assert.StartsWith("Your mail setting is completed", this._boxes.Shown.Last());
                Assert.Single(secured.Received);
                Assert.Equal(string.Empty, Mail.GetValue("server"));
            }
        }

        [Fact]
        public void SendDeliversTheSubjectAndBodyInTheChosenEncoding()
        {
            using (Host host = this.Open())
            {
                this.FillAccount(host, "me@example.com");
                // With the lock set again, Send is enabled only while To holds a valid address, as
                // the next four lines check.
                Find<CheckBox>(host, "chkLock").Checked = true;
                Button send = Find<Button>(host, "cmdSend");
                TextBox to = Find<TextBox>(host, "txtTo");
                to.Text = "not an address";
                Assert.False(send.Enabled);
                to.Text = "you@example.org";
                Assert.True(send.Enabled);
                Find<TextBox>(host, "txtSubject").Text = "在庫のお知らせ";
                Find<TextBox>(host, "txtBody").Text = "KALLAX は港北に 7 個あります。";
                // The subject must come back through Header as a decoded word and the body through
                // Body, both in iso-2022-jp, the charset that the raw mail must name.
                Find<ComboBox>(host, "cmbEncoding").SelectedItem = "iso-2022-jp";

                send.PerformClick();

                // The second item of the status strip carries the result text.
                Assert.Equal("Mail has been sent completely.", ((StatusStrip)Find<StatusStrip>(host, "statusStrip1")).Items[1].Text);
                string mail = this._smtp.Received.Single();
                Assert.Equal("<me@example.com>", MailServer.Header(mail, "From"));
                Assert.Equal("<you@example.org>", MailServer.Header(mail, "To"));
                Assert.Contains("charset=iso-2022-jp", mail);
                Assert.Equal("在庫のお知らせ", MailServer.Header(mail, "Subject"));
                // TrimEnd allows line breaks after the body text.
                Assert.Equal("KALLAX は港北に 7 個あります。", MailServer.Body(mail).TrimEnd());
            }
        }

        [Fact]
        public void ASevenBitMailKeepsItsTextInItsCharset()
        {
            // Uses the mail library without the form; empty user and password are passed to the
            // client.
            using (SmtpClient client = new SmtpClient("127.0.0.1", this._smtp.Port, string.Empty, string.Empty))
            {
                Assert.Equal(SmtpConnectionState.Connected, client.Open());
                SmtpMessage msg = new SmtpMessage { From = "me@example.com", Subject = "在庫のお知らせ", BodyText = "KALLAX は港北に 7 個あります。" };
                msg.To.Add(new MailAddress("you@example.org"));
                // The progress callback is ignored; only SendSuccessful is checked.
                Assert.True(client.SendMail(msg, (progress, status, index) => { }).SendSuccessful);
            }

            string mail = this._smtp.Received.Single();
            Assert.Equal("在庫のお知らせ", MailServer.Header(mail, "Subject"));
            // The body must appear verbatim after a line break when the stored file is read as
            // text, so here it is not base64 encoded.
            Assert.Contains("\nKALLAX は港北に 7 個あります。", mail);
        }

        [Fact]
        public void TheLearnMoreLinkOpensInTheBrowser()
        {
            // a browser of the name the control starts, that writes down what it is given
            string dir = Path.Combine(Path.GetTempPath(), "velnefen-browser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string opened = Path.Combine(dir, "opened");
            // A shell script named as the browser the form starts; it writes the arguments it gets
            // to the opened file, and PATH is changed below so it is found first.
            File.WriteAllText(Path.Combine(dir, "IExplore.exe"), "#!/bin/sh\necho \"$@\" > \"" + opened + "\"\n");
            // chmod makes the script executable; this needs a Unix-like system with sh.
            Process.Start("chmod", "+x \"" + Path.Combine(dir, "IExplore.exe") + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + path);
            // Static, so finally resets it for other tests, together with PATH.
            MailSettingForm.LearnMoreLink = "http://www.example.com/learn-more";
            try
            {
                using (Host host = this.Open())
                {
                    LinkLabel link = Find<LinkLabel>(host, "linkLabel1");
                    // OnLinkClicked is protected, so reflection invokes it with the first link to
                    // raise LinkClicked as a real click would.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });

                    // The script runs as a separate process; the file may exist before anything is
                    // written to it, so the wait is for non-empty content, for up to 10 seconds.
                    Assert.True(SpinWait.SpinUntil(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0, 10000));
                    Assert.Equal("http://www.example.com/learn-more", File.ReadAllText(opened).Trim());
                }
            }
            finally
            {
                MailSettingForm.LearnMoreLink = string.Empty;
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SendRefusesTwoAddressesAndAsksBeforeABlankBody()
        {
            using (Host host = this.Open())
            {
                this.FillAccount(host, "me@example.com");
                Find<CheckBox>(host, "chkLock").Checked = true;
                Button send = Find<Button>(host, "cmdSend");
                TextBox to = Find<TextBox>(host, "txtTo");

                // Two comma-separated addresses are refused with a box, and nothing is sent.
                to.Text = "a@example.org, b@example.org";
                send.PerformClick();
                Assert.Equal("Multi address is not supported in current version!", this._boxes.Shown.Last());

                to.Text = "a@example.org";
                // The blank body question is answered No and nothing is sent; the following Yes
                // sends exactly one mail.
                this._boxes.Answers.Enqueue("No");
                send.PerformClick();
                Assert.Equal("Are you sure to send a blank e-mail?", this._boxes.Shown.Last());
                Assert.Empty(this._smtp.Received);

                this._boxes.Answers.Enqueue("Yes");
                send.PerformClick();
                Assert.Single(this._smtp.Received);
            }
        }

        [Fact]
        public void ClearAllEmptiesTheAccountAndTheLockSwapsTheBoxes()
        {
            using (Host host = this.Open())
            {
                CheckBox locker = Find<CheckBox>(host, "chkLock");
                GroupBox account = Find<GroupBox>(host, "grpStmpInfo");
                // A first load starts locked, so the account group is disabled.
                Assert.False(account.Enabled);
                System.Drawing.Image locked = locker.Image;

                this.FillAccount(host, "me@example.com");
                Assert.True(account.Enabled);
                // Unlocking replaces the lock's image with another image object.
                Assert.NotSame(locked, locker.Image);
                Find<Button>(host, "btnClear").PerformClick();

                Assert.Equal(string.Empty, Find<TextBox>(host, "txtFrom").Text);
                Assert.Equal(string.Empty, Find<TextBox>(host, "txtUser").Text);
                // Clear resets the port to 25 and writes the emptied values to the registry at
                // once.
                Assert.Equal("25", Find<NumericUpDown>(host, "numPort").Text);
                Assert.Equal(string.Empty, Mail.GetValue("address"));
                Assert.Equal(25L, Mail.GetValue("port"));
            }
        }
    }
}
