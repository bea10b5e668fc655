/*
 * Checks whether a keyword leads to a catalog product page under the URL built from
 * Ikea.Site("jp"), by fetching that page and looking for an error-page div. Contain and Path run
 * the same fetch and node walk; Path returns the page URL wherever Contain would return true, and
 * an empty string otherwise.
 */
using Velnefen.Net;
using HtmlAgilityPack;

namespace Velnefen.Search.Ikea
{
    public class IkeaCategory : Search {
        private static readonly string baseUrl = Ikea.Site("jp") + @"//catalog//products//";

        /// <summary>
        /// Returns true only when the page was fetched and the walk through allContent, mainPadding
        /// and main ends without a div whose id is erroPage; a null document counts as not found.
        /// </summary>
        public static bool Contain(string keyword) {
            Velnefen.Net.HtmlDoc doc = new HtmlDoc(-1);
            var htmlDoc = doc.Get(baseUrl + keyword, @"UTF-8", @"");
            if (htmlDoc == null) {
                return false;
            }
            HtmlNode body = htmlDoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
            HtmlNode parentDiv = HtmlDoc.GetInner(body, "div", "id", "allContent");
            parentDiv = HtmlDoc.GetInner(parentDiv, "div", "id", "mainPadding");
            parentDiv = HtmlDoc.GetInner(parentDiv, "div", "id", "main");
            parentDiv = HtmlDoc.GetInner(parentDiv, "div", "id", "erroPage");
            if (parentDiv == null) {
                return true;
            }
            return false;
        }

        public static string Path(string keyword)
        {
            Velnefen.Net.HtmlDoc doc = new HtmlDoc(-1);
            var htmlDoc = doc.Get(baseUrl + keyword, @"UTF-8", @"");
            if (htmlDoc == null)
            {
                return string.Empty;
            }
            HtmlNode body = htmlDoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
            HtmlNode parentDiv = HtmlDoc.GetInner(body, "div", "id", "allContent");
            parentDiv = HtmlDoc.GetInner(parentDiv, "div", "id", "mainPadding");
            parentDiv = HtmlDoc.GetInner(parentDiv, "div", "id", "main");
            parentDiv = HtmlDoc.GetInner(parentDiv, "div", "id", "erroPage");
            if (parentDiv == null)
            {
                return baseUrl + keyword;
            }
            return string.Empty;
        }
    }
}
