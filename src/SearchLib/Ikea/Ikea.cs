/*
 * Turns the site's product search page into IkeaRecord objects and reads one shop's stock out of
 * an XML node. Search fetches the results through HtmlDoc and walks a fixed chain of nested divs
 * to the products table. It builds a record from each product link, adds it to the returned list
 * and passes it at once to the IkeaEventHander subscribers. A body that is missing or has id
 * productDisplay makes the search URL itself a record. A failed fetch falls back to
 * IkeaCategory.Path. IkeaStock holds current stock and dated forecasts, merged by StockInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Velnefen.Net;
using System.Xml;
using HtmlAgilityPack;

namespace Velnefen.Search.Ikea {
    public class Ikea {
        /// <summary>
        /// Any non-empty country gives the "jp" path; only whether the argument is empty matters,
        /// not its value.
        /// </summary>
        public static string Site(string country){
            if (country==string.Empty)
                return site;
            else
                return site + area["jp"];
        }
        private static string site = "http://www.ikea.com";
        private static Dictionary<string, string> area = new Dictionary<string,string>{ { "jp", "/jp/ja" } };
        /// <summary>
        /// Static fields initialize in text order, so site and area exist before urlQuery is built.
        /// Placing this line above area would throw on area["jp"].
        /// </summary>
        private static string urlQuery = string.Concat(site,area["jp"],"/search/?query=");
        /// <summary>
        /// Counts product containers across all Search calls, because the field is static and never
        /// reset.
        /// </summary>
        private static int count = 0;        
        public delegate void _IkeaEvent(IkeaRecord newrecord);
        private static _IkeaEvent _IkeaEventHander;
        /// <summary>
        /// Handlers are added and removed with a compare-exchange loop. If another thread changed
        /// the field between the read and the exchange, the returned value differs from previous
        /// and the loop retries with it, so no concurrent subscription is lost.
        /// </summary>
        public static event _IkeaEvent IkeaEventHander
        {
            add
            {
                _IkeaEvent current = _IkeaEventHander;
                _IkeaEvent previous;
                _IkeaEvent updated;
                do
                {
                    previous = current;
                    updated = (_IkeaEvent)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _IkeaEventHander, updated, previous);
                } while (current != previous);
            }
            remove
            {
                _IkeaEvent current = _IkeaEventHander;
                _IkeaEvent previous;
                _IkeaEvent updated;
                do
                {
                    previous = current;
                    updated = (_IkeaEvent)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _IkeaEventHander, updated, previous);
                } while (current != previous);
            }
        }
        public static List<IkeaRecord> Search(string keywords) {
            // Only spaces are encoded: "billy shelf" becomes "billy+shelf", and other characters
            // are sent as they are.
            string keyword = keywords.Replace(" ", "+");
            // The value -1 asks HtmlDoc for a random user agent.
            HtmlDoc hdoc = new HtmlDoc(-1);
            HtmlDocument doc = hdoc.Get(urlQuery+keyword, "UTF-8");
            List<IkeaRecord> records = new List<IkeaRecord>();
            try
            {
                // Get returns null when the request fails, which sends control to the category
                // lookup below.
                if (doc != null && doc.DocumentNode !=null)
                {
                    HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    if (body!=null && body.Id !="productDisplay")
                    {
                        // GetInner returns null when nothing matches, and a null input gives null
                        // again, so any missing level leaves table null.
                        HtmlNode div = HtmlDoc.GetInner(body, "div", "id", "allContent");
                        div = HtmlDoc.GetInner(div, "div", "id", "mainPadding");
                        div = HtmlDoc.GetInner(div, "div", "id", "main");
                        div = HtmlDoc.GetInner(div, "div", "class", "rightContent");
                        div = HtmlDoc.GetInner(div, "div", "id", "productsContainer");
                        var table = HtmlDoc.GetInner(div,"table","id","productsTable");
                        // When table is null, reading Id throws and the empty catch returns the
                        // records gathered so far.
                        if (table.Id == "productsTable")
                        {
                            foreach (var tr in table.SelectNodes("tr"))
                            {
                                foreach (var td in tr.SelectNodes("td"))
                                {
                                    var product = td.SelectSingleNode(".//div[1]");
                                    // Only a cell whose first div has class productContainer
                                    // counts as a product.
                                    if (product!=null && product.GetAttributeValue("class", "").Trim()=="productContainer")
                                    {
                                        count++;
                                        var productText = product.SelectSingleNode(".//div[1]//div[1]//a");
                                        if (productText == null)
                                            continue;
                                        // The href is appended to site, so it has to be a path on
                                        // the site.
                                        IkeaRecord record = new IkeaRecord(site+productText.Attributes["href"].Value.Trim());
                                        // Records that are not valid are dropped without reaching
                                        // the handlers.
                                        if (record.isValid)
                                        {
                                            records.Add(record);
                                            // Handlers run synchronously during the search, and an
                                            // exception from one ends the search through the empty
                                            // catch.
                                            if (_IkeaEventHander != null)
                                                _IkeaEventHander(record);
                                        }
                                    }
                                }
                            }                                
                        }
                    }
                    else{
                        // The search URL itself is treated as the product page.
                        IkeaRecord record = new IkeaRecord(urlQuery + keyword);
                        if (record.isValid)
                        {
                            records.Add(record);
                            if (_IkeaEventHander != null)
                                _IkeaEventHander(record);                            
                        }
                    }
                }
                else
                {
                    string productURL = IkeaCategory.Path(keywords);
                    // An empty path means no match, and no record is made.
                    if (productURL.Length >0)
                    {
                        IkeaRecord record = new IkeaRecord(productURL);
                        if (record.isValid) 
                        {
                            records.Add(record);
                            if (_IkeaEventHander != null)
                                _IkeaEventHander(record);
                        }
                    }
                }
            }
            catch { }
            return records;
        }       
    }

    public class IkeaStock
    {
        /// <summary>
        /// Maps shop codes to display names; a code not listed here leaves ShopName empty.
        /// </summary>
        private static Dictionary<int, string> _dic = new Dictionary<int, string>();

        static IkeaStock()
        {
            _dic.Add(448, "港北");
            _dic.Add(887, "新三郷");
            _dic.Add(486, "神戸");
            _dic.Add(447, "船橋");
            _dic.Add(496, "鶴浜");
            _dic.Add(189, "福岡新宮");
        }
        
        int _shopCode;
        int _availableStock;
        string _ShopName = string.Empty;
        string _ValidDate = string.Empty;
        Dictionary<string, int> _forcast = new Dictionary<string, int>();
        public IkeaStock(XmlNode shop)
        {
            // buCode is read outside the try, so a missing attribute or a non-numeric value throws
            // out of the constructor.
            _shopCode = Convert.ToInt32(shop.Attributes["buCode"].Value);
            if (_dic.ContainsKey(_shopCode))
                _ShopName = _dic[_shopCode];
            try
            {
                XmlNode stockNode = null;
                // Takes the first child named stock. If no child has that name, the loop leaves
                // the last child in stockNode.
                for (int i = 0; i < shop.ChildNodes.Count; i++)
                {
                    stockNode = shop.ChildNodes[i];
                    if (stockNode.Name.Trim() == "stock")
                        break;
                }
                // A missing element or bad number throws into the empty catch, which keeps the
                // values read so far and the defaults of 0 and empty.
                _availableStock = Convert.ToInt32(stockNode.SelectSingleNode("availableStock").InnerText);
                _ValidDate = stockNode.SelectSingleNode("validDate").InnerText;
                XmlNode forecasts = stockNode.SelectSingleNode("forecasts");
                foreach (XmlNode n in forecasts)
                {
                    SetForcast(n);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// A forecast without a readable date is skipped. One with a date but a bad count is stored
        /// as 0, and a repeated date keeps the last count.
        /// </summary>
        void SetForcast(XmlNode node)
        {
            string date = string.Empty;
            int count = 0;
            try
            {
                date = node.SelectSingleNode("validDate").InnerText.Trim();
                count = Convert.ToInt32(node.SelectSingleNode("availableStock").InnerText.Trim());
            }
            catch{}
            if (date != string.Empty)
            {
                _forcast[date] = count;
            }
        }

        /// <summary>
        /// Builds a new dictionary on each read: the current stock under _ValidDate, then the
        /// forecasts. With two forecasts it returns three entries. ToDictionary throws if a
        /// forecast date equals _ValidDate.
        /// </summary>
        public Dictionary<string, int> StockInfo
        {
            get
            {
                var _KV = new Dictionary<string, int>();
                _KV.Add(_ValidDate, _availableStock);
                return _KV.Concat(_forcast).ToDictionary(e => e.Key, e => e.Value);
            }
        }

        public string ShopName
        {
            get
            {
                return _ShopName;
            }
        }
    }

}
