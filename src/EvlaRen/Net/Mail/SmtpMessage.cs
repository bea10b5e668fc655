/*
 * Builds a plain-text mail as one MIME string. The caller sets the properties, the To list and any
 * extra headers through the indexer, then calls ToMime. ToMime writes the fixed headers, then the
 * extra ones, then Content-Type, the transfer-encoding header, a blank line and the body. Only
 * Subject passes through EncodeHeader.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EvlaRen.Net.Mail
{
    /// <summary>
    /// How a part of a message is written on the wire.
    /// </summary>
    public enum TransferEncoding
    {
        SevenBit,
        Base64
    }

    /// <summary>
    /// A plain text mail, written out as MIME.
    /// </summary>
    public class SmtpMessage
    {
        #region members
        /// <summary>
        /// Uses the default case-sensitive comparer, so "X-Tag" and "x-tag" become two header
        /// lines, and a key such as "Subject" adds a second Subject line.
        /// </summary>
        private readonly IDictionary<string, string> _headers = new Dictionary<string, string>();
        private readonly List<MailAddress> _to = new List<MailAddress>();
        #endregion

        #region properties
        public Encoding ContentEncoding { get; set; } = Encoding.UTF8;
        public TransferEncoding ContentTransferEncoding { get; set; } = TransferEncoding.SevenBit;
        public Encoding HeaderEncoding { get; set; } = Encoding.UTF8;
        public TransferEncoding HeaderTransferEncoding { get; set; } = TransferEncoding.SevenBit;
        /// <summary>
        /// The default is UTC, which matches the fixed +0000 zone that ToMime writes. ToMime does
        /// not convert the value.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Now.ToUniversalTime();
        public string From { get; set; } = string.Empty;
        public string ReplyTo { get; set; } = string.Empty;
        public List<MailAddress> To { get { return this._to; } }
        public string Subject { get; set; } = string.Empty;
        public string BodyText { get; set; } = string.Empty;

        /// <summary>
        /// Any other header.
        /// </summary>
        public string this[string header]
        {
            // Returns null for a header that was never set. Setting a name again overwrites its
            // value.
            get { return this._headers.ContainsKey(header) ? this._headers[header] : null; }
            set { this._headers[header] = value; }
        }
        #endregion

        #region methods
        /// <summary>
        /// The message as it is sent after DATA, lines ended by CRLF.
        /// </summary>
        public string ToMime()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Date: ").Append(this.Date.ToString("ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture)).Append("\r\n");
            sb.Append("From: <").Append(this.From).Append(">\r\n");
            // From is always written, as "From: <>" when empty, while Reply-To is left out when
            // empty.
            if (this.ReplyTo.Length > 0)
                sb.Append("Reply-To: <").Append(this.ReplyTo).Append(">\r\n");
            // Each address is written in angle brackets through MailAddress.ToString. An empty
            // list gives a bare "To: " line.
            sb.Append("To: ").Append(string.Join(", ", this._to.Select(a => a.ToString()))).Append("\r\n");
            sb.Append("Subject: ").Append(this.EncodeHeader(this.Subject)).Append("\r\n");
            foreach (KeyValuePair<string, string> pair in this._headers)
                sb.Append(pair.Key).Append(": ").Append(pair.Value).Append("\r\n");
            // mail names the charsets by BodyName and HeaderName, and the text is encoded in those
            Encoding content = Encoding.GetEncoding(this.ContentEncoding.BodyName);
            sb.Append("Content-Type: text/plain; charset=").Append(content.BodyName).Append("\r\n");

            // CRLF is folded to LF first so the second Replace does not double it. For example,
            // "a\r\nb\nc" becomes "a\r\nb\r\nc". A lone CR is kept.
            string body = this.BodyText.Replace("\r\n", "\n").Replace("\n", "\r\n");
            if (this.ContentTransferEncoding == TransferEncoding.Base64)
            {
                sb.Append("Content-Transfer-Encoding: base64\r\n\r\n");
                string b64 = Convert.ToBase64String(content.GetBytes(body));
                // Splits the base64 text into lines of at most 76 characters. A 200-character
                // string gives lines of 76, 76 and 48. An empty body writes no body lines.
                for (int i = 0; i < b64.Length; i += 76)
                    sb.Append(b64.Substring(i, Math.Min(76, b64.Length - i))).Append("\r\n");
            }
            else
            {
                sb.Append("Content-Transfer-Encoding: 7bit\r\n\r\n");
                sb.Append(body).Append("\r\n");
            }
            return sb.ToString();
        }

        private string EncodeHeader(string text)
        {
            // Any setting other than Base64 returns the subject unchanged.
            if (this.HeaderTransferEncoding != TransferEncoding.Base64)
                return text;
            Encoding header = Encoding.GetEncoding(this.HeaderEncoding.HeaderName);
            // Writes the whole text as one encoded word, =?charset?B?data?=. For example, "Hi" in
            // UTF-8 becomes "=?utf-8?B?SGk=?=".
            return string.Format("=?{0}?B?{1}?=", header.HeaderName, Convert.ToBase64String(header.GetBytes(text)));
        }
        #endregion
    }
}
