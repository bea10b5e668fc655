/*
 * Runs a client SMTP conversation over one TCP connection. Open connects, optionally starts SSL at
 * once, and checks the greeting. It then sends EHLO, falling back to HELO, upgrades through
 * STARTTLS and repeats EHLO, and finally logs in. SendMail then sends one mail's envelope and
 * body. Every exchange goes through Command, which writes a line; Reply then reads the whole
 * multi-line response into LastResponse. Dispose sends QUIT only after Open succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using EvlaRen.Net.Mail;

namespace EvlaRen.Net.Smtp
{
    /// <summary>
    /// When the client logs in.
    /// </summary>
    public enum SmtpAuthenticateMode
    {
        None,
        Auto
    }

    /// <summary>
    /// Whether the client holds a session with the server.
    /// </summary>
    public enum SmtpConnectionState
    {
        Closed,
        Connected
    }

    /// <summary>
    /// Reports the share of a message sent so far, 0-100.
    /// </summary>
    public delegate void SendProgressHandler(double progress, string status, int index);

    /// <summary>
    /// What became of a mail.
    /// </summary>
    public class SmtpSendResult
    {
        /// <summary>
        /// This stays false unless the final "." is answered with 250; every early return from
        /// SendMail leaves it false.
        /// </summary>
        public bool SendSuccessful { get; internal set; }
    }

    /// <summary>
    /// An SMTP session over a socket: greeting, EHLO, STARTTLS or SSL, AUTH, then mails.
    /// </summary>
    public class SmtpClient : IDisposable
    {
        #region members
        private readonly string _server;
        private readonly int _port;
        private TcpClient _tcp;
        /// <summary>
        /// This starts as the socket's stream and is replaced by an SslStream in StartSsl. All
        /// reads and writes go through this field, so they are encrypted after the handshake.
        /// </summary>
        private Stream _stream;
        /// <summary>
        /// Holds the upper-cased extension keywords from the last EHLO reply. Hello clears it each
        /// time, so after STARTTLS it holds only what the server offers over TLS.
        /// </summary>
        private readonly List<string> _extensions = new List<string>();
        #endregion

        public SmtpClient(string server, int port, string userName, string password)
        {
            this._server = server;
            this._port = port;
            this.UserName = userName;
            this.Password = password;
            this.HostName = Environment.MachineName;
        }

        #region properties
        public SmtpAuthenticateMode AuthenticateMode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// The name given in EHLO.
        /// </summary>
        public string HostName { get; set; }
        /// <summary>
        /// Speak SSL from the first byte.
        /// </summary>
        public bool Ssl { get; set; }
        /// <summary>
        /// Switch to TLS by STARTTLS where the server offers it.
        /// </summary>
        public bool Tls { get; set; }
        /// <summary>
        /// This becomes Connected only at the end of a fully successful Open. Every failure path
        /// returns it unchanged.
        /// </summary>
        private SmtpConnectionState State { get; set; }
        #endregion

        #region methods
        /// <summary>
        /// Connects, reads the greeting, says EHLO and logs in where the server asks.
        /// </summary>
        public SmtpConnectionState Open()
        {
            // The TcpClient constructor connects at once, so an unreachable host throws here
            // instead of returning Closed.
            this._tcp = new TcpClient(this._server, this._port);
            this._stream = this._tcp.GetStream();
            if (this.Ssl)
                this.StartSsl();
            // Dividing by 100 keeps the first digit of the code: a 220 greeting gives 2, while 421
            // gives 4 and stops Open.
            if (this.Reply() / 100 != 2 || !this.Hello())
                return this.State;

            // The session is upgraded only when Tls is on, Ssl is off and the EHLO reply listed
            // STARTTLS. Otherwise it continues in plain text.
            if (this.Tls && !this.Ssl && this._extensions.Contains("STARTTLS"))
            {
                if (this.Command("STARTTLS") != 220)
                    return this.State;
                this.StartSsl();
                // EHLO is sent again because Hello refills _extensions from the server's answer
                // over the encrypted channel.
                if (!this.Hello())
                    return this.State;
            }

            if (this.AuthenticateMode == SmtpAuthenticateMode.Auto && !this.Login())
                return this.State;

            this.State = SmtpConnectionState.Connected;
            return this.State;
        }

        /// <summary>
        /// Sends a mail, reporting progress 0-100 to the callback.
        /// </summary>
        public SmtpSendResult SendMail(SmtpMessage msg, SendProgressHandler progress)
        {
            SmtpSendResult result = new SmtpSendResult();
            progress(0, "MAIL", 0);
            bool accepted = this.Command("MAIL FROM:<" + msg.From + ">") == 250;
            foreach (MailAddress to in msg.To)
                accepted = accepted && this.Command("RCPT TO:<" + to.Address + ">") / 10 == 25;
            if (!accepted || this.Command("DATA") != 354)
                return result;

            // the text is sent in the charset that the message names, 7-bit parts included
            Encoding charset = Encoding.GetEncoding(msg.ContentEncoding.BodyName);
            // The loop stops one element short of Length. That last element is the empty string
            // that Split leaves after a trailing CRLF.
            string[] lines = msg.ToMime().Split(new[] { "\r\n" }, StringSplitOptions.None);
            for (int i = 0; i < lines.Length - 1; i++)
            {
                // A line starting with "." gets a second "." in front, so a body line "." is not
                // read as the end of the data.
                this.Write((lines[i].StartsWith(".") ? "." : string.Empty) + lines[i] + "\r\n", charset);
                // Progress is the share of elements written: with 5 elements, i = 1 reports 100 *
                // 2 / 5 = 40.
                progress(100.0 * (i + 1) / lines.Length, "DATA", i);
            }
            result.SendSuccessful = this.Command(".") == 250;
            progress(100, "END", lines.Length);
            return result;
        }

        public void Dispose()
        {
            try
            {
                // An IOException from a connection that has already dropped is swallowed, so the
                // TcpClient is still closed below.
                if (this._stream != null && this.State == SmtpConnectionState.Connected)
                    this.Command("QUIT");
            }
            catch (IOException) { }
            if (this._tcp != null)
                this._tcp.Close();
            this.State = SmtpConnectionState.Closed;
        }
        #endregion

        #region protocol
        private string LastResponse { get; set; }

        private bool Hello()
        {
            this._extensions.Clear();
            if (this.Command("EHLO " + this.HostName) == 250)
            {
                string[] lines = this.LastResponse.Split('\n');
                for (int i = 1; i < lines.Length; i++)
                    this._extensions.Add(lines[i].Substring(4).Trim().ToUpperInvariant());
                return true;
            }
            // After a HELO the extension list stays empty, so neither STARTTLS nor AUTH is
            // attempted.
            return this.Command("HELO " + this.HostName) == 250;
        }

        private bool Login()
        {
            // The AUTH line lists the server's mechanisms, for example "AUTH LOGIN PLAIN". A
            // server that lists none is treated as needing no login.
            string auth = this._extensions.Find(e => e.StartsWith("AUTH"));
            if (auth == null)
                return true;
            if (auth.Contains("PLAIN"))
                return this.Command("AUTH PLAIN " + Base64("\0" + this.UserName + "\0" + this.Password)) == 235;
            // LOGIN answers each 334 prompt with the next base64 value, and && stops at the first
            // other code.
            return this.Command("AUTH LOGIN") == 334
                && this.Command(Base64(this.UserName)) == 334
                && this.Command(Base64(this.Password)) == 235;
        }

        private void StartSsl()
        {
            SslStream ssl = new SslStream(this._stream, false);
            // The server's certificate is checked against _server, so the name the client was
            // given must match the certificate.
            ssl.AuthenticateAsClient(this._server);
            this._stream = ssl;
        }

        private int Command(string line)
        {
            this.Write(line + "\r\n");
            return this.Reply();
        }

        private void Write(string text, Encoding encoding = null)
        {
            byte[] bytes = (encoding ?? Encoding.ASCII).GetBytes(text);
            this._stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads a reply, all its lines, and gives its code.
        /// </summary>
        private int Reply()
        {
            StringBuilder all = new StringBuilder();
            string line;
            do
            {
                line = this.ReadLine();
                if (all.Length > 0)
                    all.Append('\n');
                all.Append(line);
            } while (line.Length > 3 && line[3] == '-');
            this.LastResponse = all.ToString();
            int code;
            // A line that is too short or not numeric gives 0, which matches no expected code, so
            // callers treat it as a failure.
            return int.TryParse(line.Length >= 3 ? line.Substring(0, 3) : line, out code) ? code : 0;
        }

        private string ReadLine()
        {
            List<byte> bytes = new List<byte>();
            int b;
            // Reads one byte at a time up to LF and drops CR, so nothing past the reply is taken
            // from the stream.
            while ((b = this._stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                    bytes.Add((byte)b);
            }
            // At end of stream a partial line is still returned; only an empty read throws.
            if (b < 0 && bytes.Count == 0)
                throw new IOException("The SMTP server closed the connection.");
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        private static string Base64(string text)
        {
            // Text is encoded as UTF-8 first, so non-ASCII user names and passwords are sent as
            // their UTF-8 bytes.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
        #endregion
    }
}
