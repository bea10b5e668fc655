/*
 * Test helpers for the mail settings tests. MailServer picks a free loopback port and starts a
 * Python SMTP server on it as a child process: either aiosmtpd with its Mailbox handler or the
 * smtp_auth.py script. It then waits until the port accepts connections. It reads delivered
 * messages back from the maildir, where Header and Body undo base64 encoded words and bodies.
 * MessageBoxes polls the open forms on a WinForms timer, records each message box's text once and
 * clicks the button named by the next queued answer, or OK.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Velnefen.Tests
{
    /// <summary>
    /// Debian's aiosmtpd on a free loopback port, keeping what it receives in a maildir.
    /// </summary>
    public sealed class MailServer : IDisposable
    {
        /// <summary>
        /// The Python child process; only Dispose stops it, by killing it.
        /// </summary>
        private readonly Process _server;
        /// <summary>
        /// Unique per instance, so two servers in one test never share a mailbox; the path is only
        /// passed to the server here, and Received treats a missing new subfolder as no mail.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "velnefen-mail-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;

        public MailServer(bool auth = false)
        {
            // Binding to port 0 lets the OS choose a free port; the listener stops right away so
            // the Python server can bind that port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this._server = auth
                ? Helpers.StartPython(Path.Combine(Helpers.Data, "smtp_auth.py"), this.Port.ToString(), this._dir)
                : Helpers.StartPython("-m", "aiosmtpd", "-n", "-l", "127.0.0.1:" + this.Port,
                    "-c", "aiosmtpd.handlers.Mailbox", this._dir);
            // Polls for up to 10 seconds until a TCP connect succeeds, so a test does not send
            // before Python has started listening; a refused connect throws SocketException and
            // counts as not ready.
            SpinWait.SpinUntil(() =>
            {
                try { using (new TcpClient("127.0.0.1", this.Port)) return true; }
                catch (SocketException) { return false; }
            }, 10000);
        }

        /// <summary>
        /// The messages received so far, raw.
        /// </summary>
        public List<string> Received
        {
            get
            {
                // The Mailbox handler stores each message as one file in the new subfolder;
                // sorting by last write time puts them in arrival order.
                string dir = Path.Combine(this._dir, "new");
                return Directory.Exists(dir)
                    ? Directory.GetFiles(dir).OrderBy(File.GetLastWriteTimeUtc).Select(File.ReadAllText).ToList()
                    : new List<string>();
            }
        }

        public void Dispose()
        {
            this._server.Kill();
        }

        /// <summary>
        /// Multiline lets ^ and $ match at each line, so this finds the first header line starting
        /// with name and a colon; name goes into the pattern as is, and null means no such line.
        /// </summary>
        public static string Header(string mail, string name)
        {
            Match m = Regex.Match(mail, "^" + name + ": (.*)$", RegexOptions.Multiline);
            return m.Success ? DecodeWord(m.Groups[1].Value.Trim()) : null;
        }

        /// <summary>
        /// Takes the first charset parameter anywhere in the message, joins all lines after the
        /// first blank line and base64-decodes them in that charset, so the body must be base64
        /// encoded.
        /// </summary>
        public static string Body(string mail)
        {
            string charset = Regex.Match(mail, "charset=([^\\s;]+)").Groups[1].Value;
            string body = mail.Substring(mail.IndexOf("\n\n", StringComparison.Ordinal) + 2);
            return Encoding.GetEncoding(charset).GetString(Convert.FromBase64String(body.Replace("\n", "")));
        }

        private static string DecodeWord(string text)
        {
            // Only a value that is one whole B-encoded word, charset and base64 text between the
            // =? and ?= marks, is decoded; any other text is returned unchanged.
            Match m = Regex.Match(text, @"^=\?([^?]+)\?B\?([^?]*)\?=$");
            return m.Success ? Encoding.GetEncoding(m.Groups[1].Value).GetString(Convert.FromBase64String(m.Groups[2].Value)) : text;
        }
    }

    /// <summary>
    /// Answers the message boxes that a control shows, as a user would, and keeps their texts.
    /// </summary>
    public sealed class MessageBoxes : IDisposable
    {
        /// <summary>
        /// A WinForms timer ticks on the UI thread, and only while that thread pumps messages,
        /// including inside a modal box's own loop, so Answer can click buttons directly.
        /// </summary>
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 50 };
        /// <summary>
        /// Remembers the boxes already handled, so a box still open on the next tick is neither
        /// recorded nor clicked a second time.
        /// </summary>
        private readonly HashSet<Form> _answered = new HashSet<Form>();
        public readonly List<string> Shown = new List<string>();
        /// <summary>
        /// One answer is used per box, in the order the boxes appear; an empty queue means OK.
        /// </summary>
        public readonly Queue<string> Answers = new Queue<string>();

        public MessageBoxes()
        {
            this._timer.Tick += this.Answer;
            this._timer.Start();
        }

        private void Answer(object sender, EventArgs e)
        {
            // Message boxes are found by the type name of their form; the list is copied first
            // because clicking a button closes a form and changes OpenForms.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                if (!box.Visible || !this._answered.Add(box))
                    continue;
                // The box's text sits in a non-public field of that form, so it is read by
                // reflection.
                FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                this.Shown.Add((string)text.GetValue(box));
                string answer = this.Answers.Count > 0 ? this.Answers.Dequeue() : "OK";
                // Ampersands are removed so mnemonic labels such as &Yes match Yes; First throws
                // if no button carries the answer's text.
                box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == answer).PerformClick();
            }
        }

        public void Dispose()
        {
            this._timer.Dispose();
        }
    }
}
