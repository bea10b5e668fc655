/*
 * Fills a product record from the site's HTML in two stages. GetBrief reads the ASIN, link, name
 * and, if shown, the price from one search-result li node. RefreshDetails later fetches the page
 * at that link for the item number, description and images, and for a price when the brief had
 * none. _GetImages pulls image URLs out of an inline script on that page.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;

using Velnefen.Diagnostics;
using HtmlAgilityPack;
using System.Text.RegularExpressions;

namespace Velnefen.Search.Wristwatch
{
    internal class WristwatchRecord : Record
    {
        /// <summary>
        /// Item number read from the right-2 block; stays empty until RefreshDetails finds it.
        /// </summary>
        private String _ItemNo = String.Empty;

        /// <summary>
        /// _reserveInfo gets three slots; RefreshDetails stores the item number in index 2.
        /// </summary>
        public WristwatchRecord(ISearch engine) : base(engine){ this._reserveInfo = new String[3]; }
        public WristwatchRecord() { this._reserveInfo = new String[3]; }

        /// <summary>
        /// Only the first input, the first link and the first dd of the priceBlock are read.
        /// Returns true only when both a link and a name were found. On an exception base.GetBrief
        /// runs first, and the same check decides the result.
        /// </summary>
        public override bool GetBrief(HtmlNode node)
        {
            try
            {
                HtmlNodeCollection nodes = node.SelectNodes(".//input");
                // The ASIN is taken only when the very first input is named miniDetailAsin.
                if ((nodes != null) && nodes[0].Attributes.Contains("name") && nodes[0].Attributes["name"].Value.Equals("miniDetailAsin"))
                {
                    this._id[Code.ASIN] = nodes[0].Attributes["value"].Value;
                }

                HtmlNodeCollection nodes1 = node.SelectNodes(".//a");
                if (nodes1 != null)
                {
                    /* href */
                    this._link = nodes1[0].Attributes["href"].Value;
                    /* name */
                    this._name = (nodes1[0].InnerText.Trim(new char[] { '\n', ',', ' ' }));
                    // Text after the last '#' is dropped, e.g. "Steel Watch #2" becomes "Steel
                    // Watch".
                    if (this._name.Contains("#"))
                        this._name = this._name.Substring(0, this._name.LastIndexOf('#')).Trim();
                }

                HtmlNodeCollection nodes2 = node.SelectNodes(".//div");
                if (nodes2 != null)
                {
                    foreach (HtmlNode node3 in nodes2)
                    {
                        if (node3.Attributes.Contains("class") && node3.Attributes["class"].Value.Equals("priceBlock"))
                        {
                            HtmlNodeCollection nodes4 = node3.SelectNodes(".//dd");
                            if (nodes4 == null)
                                break;
                            // The price is taken only when the first dd has class exactly "price";
                            // otherwise RefreshDetails may fill it later from the detail page.
                            if (!nodes4[0].Attributes["class"].Value.Equals("price"))
                                break;

                            this._price = nodes4[0].InnerText.Trim(new char[] { '\n', ',', ' ' });
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                base.GetBrief(node);
                Debug.WriteLine(e.ToString());
            }

            if (this._link.Length == 0 || this._name.Length == 0) return false;
            return true;
        }
        
        /// <summary>
        /// Returns true only when the right-15 description was found. Item number, images and price
        /// are filled independently and may be set even when the result is false. Any exception
        /// runs base.RefreshDetails, is logged and skips the remaining steps.
        /// </summary>
        public override bool RefreshDetails()
        {
            bool detailOk = false;

            Debug.WriteLine("[Details:" + this._link + "+]");

            try
            {
                HtmlDocument doc = htmldoc.Get(this._link, "UTF-8");

                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();

                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                HtmlNodeCollection divs = body.SelectNodes(".//div");

                foreach (HtmlNode div in divs)
                {
                    if ((div.Id != null) && div.Id.Equals("right-2"))
                    {
                        // The first dl's text with "Item No." removed and trimmed, e.g. "Item No.
                        // AB12" becomes "AB12".
                        _ItemNo = div.SelectSingleNode(".//dl").InnerText.Trim().Replace("Item No.", "").Trim();
                        break;
                    }
                }

                // put ItemNo into reserve field
                this._reserveInfo[2] = _ItemNo;

                foreach (HtmlNode div in divs)
                {
                    if ((div.Id != null) && div.Id.Equals("right-15"))
                    {
                        this._description = div.SelectSingleNode(".//span").InnerText.Trim();
                        detailOk = true;
                        break;
                    }
                }

                foreach (HtmlNode div in divs)
                {
                    if ((div.Id != null) && div.Id.Equals("center-2") && (div.SelectNodes(".//div") != null) && _GetImages(div))
                    {
                        break;
                    }
                }

                // Fallback price from the right-6 block, used only when GetBrief found none.
                if (_price.Length == 0)
                {
                    foreach (HtmlNode div in divs)
                    {
                        if (div.Id != null && div.Id.Equals("right-6") && div.SelectNodes(".//dd") != null)
                        {
                            foreach (HtmlNode node in div.SelectNodes(".//dd"))
                            {
                                if (node.Attributes.Contains("class") && node.Attributes["class"].Value.Equals("price"))
                                {
                                    IEnumerable<HtmlNode> ntxt = from chd in node.ChildNodes
                                                                 where chd.NodeType == HtmlNodeType.Text
                                                                 select chd;
                                    if (ntxt != null)
                                    {
                                        foreach (HtmlNode txt in ntxt)
                                        {
                                            // Only text nodes directly under the price dd are
                                            // checked, and the first one containing "$" wins; text
                                            // inside child elements is not read.
                                            if (txt.InnerText.Contains("$"))
                                            {
                                                _price = txt.InnerText.Trim();
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                            // Stops scanning divs once a price was found; otherwise a later
                            // right-6 div is tried.
                            if (_price.Length > 0)
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                base.RefreshDetails();
                Debug.WriteLine(this.Name);
                Debug.WriteLine(e.ToString());
            }

            return detailOk;
        }

        /// <summary>
        /// Reads the first script of the first imageBody div that has one, and only if its type is
        /// text/javascript. Every lazy match runs from "http" to the next double quote. Backslashes
        /// are removed and the closing quote is trimmed, so escaped slashes written as \/ end up as
        /// /.
        /// </summary>
        private bool _GetImages(HtmlNode node)
        {
            foreach (HtmlNode node1 in node.SelectNodes(".//div"))
            {
                if (node1.Id != null && node1.Id.Equals("imageBody") && (node1.SelectSingleNode(".//script") != null))
                {
                    HtmlNode node2 = node1.SelectSingleNode(".//script");
                    if (node2.Attributes.Contains("type") && node2.Attributes["type"].Value.Equals("text/javascript"))
                    {
                        Regex reg = new Regex("http.*?\"", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                        MatchCollection mc = reg.Matches(node2.InnerHtml.Trim());

                        foreach (System.Text.RegularExpressions.Match m in mc)
                        {
                            _imageUri.Add(m.Value.Replace("\\", "").Trim(new char[] { '"' }));
                        }
                        break;
                    }
                }
            }

            // Counts every entry in _imageUri, including ones added before this call.
            if (_imageUri.Count > 0) return true;
            return false;
        }

        private static Object _Lock = new Object();
    }
}
