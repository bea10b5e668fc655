using System;

namespace EvlaRen.Net.Mail
{
    /// <summary>
    /// An e-mail address.
    /// </summary>
    public class MailAddress
    {
        /// <summary>
        /// Matches one e-mail address in a text.
        /// </summary>
        public static readonly string Emailregex = @"[\w.+-]+@[\w-]+(\.[\w-]+)+";

        public MailAddress(string address)
        {
            this.Address = address.Trim();
        }

        public string Address { get; private set; }

        public override string ToString()
        {
            return "<" + this.Address + ">";
        }
    }
}
