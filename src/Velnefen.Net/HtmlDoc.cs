#region NameSpaces
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Velnefen.Diagnostics;
#endregion

namespace Velnefen.Net
{
    /// <summary>
    /// Fetches pages as HTML documents and reads values out of them.
    /// </summary>
    public class HtmlDoc
    {
        #region members
        private readonly int _agentIndex;
        #endregion

        /// <summary>
        /// </summary>
        /// <param name="agentIndex">index handed to UserAgent.Random, -1 for a random agent</param>
        public HtmlDoc(int agentIndex)
        {
            this._agentIndex = agentIndex;
        }

        #region methods
        /// <summary>
        /// Fetches a page and parses it.
        /// </summary>
        /// <returns>the document, or null when the request fails</returns>
        public HtmlDocument Get(string url, string encoding, string referer = "")
        {
            try
            {
                using (HttpWebResponse res = this.Request(url, referer))
                using (StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.GetEncoding(encoding)))
                {
                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(reader.ReadToEnd());
                    return doc;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(url + " " + e.Message, "[HtmlDoc.Get]");
                return null;
            }
        }

        /// <summary>
        /// Saves the image at url to path.
        /// </summary>
        public bool GetImage(string url, string path)
        {
            try
            {
                using (HttpWebResponse res = this.Request(url, string.Empty))
                {
                    if (!res.ContentType.StartsWith("image", StringComparison.OrdinalIgnoreCase))
                        return false;
                    using (Stream input = res.GetResponseStream())
                    using (FileStream output = File.Create(path))
                    {
                        input.CopyTo(output);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(url + " " + e.Message, "[HtmlDoc.GetImage]");
                return false;
            }
        }

        private HttpWebResponse Request(string url, string referer)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.UserAgent = UserAgent.Random(this._agentIndex);
            if (!string.IsNullOrEmpty(referer))
                req.Referer = referer;
            return (HttpWebResponse)req.GetResponse();
        }

        /// <summary>
        /// The first descendant element of the tag whose attribute has the value;
        /// any element of the tag when the attribute is empty.
        /// </summary>
        public static HtmlNode GetInner(HtmlNode node, string tag, string attribute, string value)
        {
            if (node == null)
                return null;
            foreach (HtmlNode inner in node.Descendants(tag))
            {
                if (attribute.Length == 0 || inner.GetAttributeValue(attribute, null) == value)
                    return inner;
            }
            return null;
        }

        /// <summary>
        /// Decodes HTML entities.
        /// </summary>
        public static string Decode(string text)
        {
            return WebUtility.HtmlDecode(text);
        }

        /// <summary>
        /// The number in a price text, as Double.Parse reads it: "$1,234.50" gives "1234.50".
        /// </summary>
        public static string ScrapeValue(string price)
        {
            Match match = Regex.Match(price, @"[0-9][0-9,]*(\.[0-9]+)?");
            return match.Success ? match.Value.Replace(",", "") : string.Empty;
        }
        #endregion
    }
}
