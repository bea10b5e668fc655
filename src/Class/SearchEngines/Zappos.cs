/*
 * Scrapes a shopping site's HTML pages into a category tree and into product records. LoadCategory
 * reads the site's letter index and fetches each letter's page in parallel through
 * _GetBrandCategory, which builds one L0 node per letter with an L1 child for each brand. The
 * indexer finds a brand among those nodes and adds L2 category children fetched by _GetCategory.
 * Do and DoAsync read a category page's result count and parse its listing anchors with
 * ZapposRecord.GetBrief, while the two-argument Do gathers the pagination URLs. Every SiteCategory
 * is created in the shared _CategoryNodeDoc, which is locked during the parallel load.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Linq;
using Velnefen.Net;
using HtmlAgilityPack;

namespace Velnefen.Search.Zappos
{
    /// <summary>
    /// Builds its category data in memory and optionally exports it to the Xml file that the
    /// constructor names.
    /// </summary>
    [XmlRoot(Namespace = "http://www.zappos.com")]
    public class Zappos : Search
    {
        /// <summary>
        /// Public so that ZapposRecord can make hrefs absolute; relative hrefs are appended to it
        /// directly, so they are expected to begin with a slash.
        /// </summary>
        public static string _Site = @"http://www.zappos.com";
        static string _TopSearch = _Site + @"/c/top-searches";
        /// <summary>
        /// Filled by the background task that DoAsync starts and cleared at each start, so its
        /// contents are complete only once Status is back to Idle.
        /// </summary>
        public List<Record> temp = new List<Record>();
        public Zappos()
            : base()
        {
            // Caps how many letter pages LoadCategory fetches at the same time.
            this.MaxDegreeOfParallelism = 16;
            this.Xml = @"Zappos.xml";
        }

        /// <summary>
        /// Appends two arrays to _Category, main categories first and then sub categories; the
        /// indexer reads entry 0.
        /// </summary>
        public Zappos(ISearch search)
            : this()
        {
            List<SiteCategory> cat = new List<SiteCategory>();
            foreach (SiteCategory item in search.MainCategories)
            {
                cat.Add(item);
            }
            _Category.Add(cat.ToArray());
            {
                List<SiteCategory> cat2 = new List<SiteCategory>();
                foreach (SiteCategory item in search.SubCategories)
                {
                    cat2.Add(item);
                }
                _Category.Add(cat2.ToArray());
            }
        }

        /// <summary>
        /// Each read fetches the brand's page again and appends its categories again, so reading
        /// the same brand twice gives it duplicate children; an unknown brand returns null without
        /// any fetch.
        /// </summary>
        public SiteCategory this[string brand]
        {
            get
            {
                SiteCategory item = SiteCategory.Get(_Category[0], brand);
                if (item != null)
                {
                    List<SiteCategory> cat = _GetCategory(item["url"]);
                    foreach (SiteCategory catItem in cat)
                    {
                        // ImportNode with deep set to true copies catItem into item's owning
                        // document, because an XML node can only be appended inside the document
                        // that owns it.
                        item.AppendChild(new SiteCategory(item.OwnerDocument.ImportNode(catItem, true)));
                    }
                    return item;
                }
                return null;
            }
        }

        /// <summary>
        /// Follows the header and then the azBrandIndex div; SelectNodes returns null when no
        /// anchors are found, and LoadCategory's catch turns that into false.
        /// </summary>
        private HtmlNodeCollection _GetBrandList(HtmlNode body)
        {
            HtmlNode result = HtmlDoc.GetInner(body, "div", "id", "header");
            result = HtmlDoc.GetInner(result, "div", "id", "azBrandIndex");
            return result.SelectNodes(@".//a");
        }

        public override bool LoadCategory()
        {
            // The fetch happens before the try, and a null document is turned into an exception so
            // the catch reports false.
            HtmlDocument doc = htmldoc.Get(_TopSearch, "UTF-8", "");
            List<SiteCategory> _1stCategory = new List<SiteCategory>();
            try
            {
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");
                HtmlNodeCollection _brand = _GetBrandList(body);
                Parallel.ForEach(_brand, new ParallelOptions() { MaxDegreeOfParallelism = this.MaxDegreeOfParallelism }, delegate(HtmlNode node, ParallelLoopState loopState)
                {
                    // Only anchors whose text is a single character, the index letters, are
                    // loaded; every other anchor is skipped without a fetch.
                    if (node.InnerText.Length == 1)
                    {
                        string cat = node.InnerText;
                        if (node.Attributes.Contains("href"))
                        {
                            string catHref = node.Attributes["href"].Value.Trim().StartsWith("http://") ? node.Attributes["href"].Value.Trim() : _Site + node.Attributes["href"].Value.Trim();
                            SiteCategory root = _GetBrandCategory(catHref);
                            // Setting attributes changes the shared document, so other letters'
                            // workers are held off while it happens.
                            lock (_CategoryNodeDoc)
                            {
                                root["name"] = cat;
                                root["url"] = catHref;
                            }
                            lock (_1stCategory)
                            {
                                _1stCategory.Add(root);
                            }
                        }
                        // The divisor counts every anchor, including the skipped ones, so 26
                        // letters among 40 anchors end at 65 rather than 100.
                        ProgressChanged((100 * _1stCategory.Count) / _brand.Count, null);
                    }
                });
            }
            catch
            {
                return false;
            }
            // Parallel workers add roots in whatever order they finish, so sorting gives a stable
            // order before the array is stored.
            _1stCategory.Sort(CompareByCategoryName);
            _Category.Add(_1stCategory.ToArray());
            // The export runs only when the setting is exactly "True", compared case-sensitively.
            if (Search._setting["zappos.com", "Xml"].Equals("True"))
            {
                CategoryExportXml(Xml);
            }
            return true;
        }

        /// <summary>
        /// Descends through wrap, content, brandCategories and the inner-shadow stripe, and returns
        /// the ul lists that _GetCategory filters by class.
        /// </summary>
        HtmlNodeCollection _GetBrandCategoryNodes(HtmlNode body)
        {

            HtmlNode result = HtmlDoc.GetInner(body, "div", "id", "wrap");
            result = HtmlDoc.GetInner(result, "div", "id", "content");
            result = HtmlDoc.GetInner(result, "div", "id", "brandCategories");
            result = HtmlDoc.GetInner(result, "div", "class", "stripeInner innerShadow");
            return result.SelectNodes(@".//ul");
        }

        private HtmlNodeCollection _GetBrandLetter(HtmlNode body)
        {
            HtmlNode result = HtmlDoc.GetInner(body, "div", "id", "wrap");
            result = HtmlDoc.GetInner(result, "div", "id", "content");
            result = HtmlDoc.GetInner(result, "div", "id", "brandLetter");
            return result.SelectNodes(@".//li");
        }

        /// <summary>
        /// Always returns the new L0 root: if the fetch or the parse fails, the error is logged and
        /// the root comes back with no children for the caller to name.
        /// </summary>
        SiteCategory _GetBrandCategory(string uri)
        {
            SiteCategory root;
            // LoadCategory calls this in parallel: nodes of the shared document are made under its lock
            lock (_CategoryNodeDoc)
                root = new SiteCategory(_CategoryNodeDoc, "L0");
            HtmlDocument doc = htmldoc.Get(uri, "UTF-8", "");
            try
            {
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");
                HtmlNodeCollection letterList = _GetBrandLetter(body);
                // One lock covers the whole loop, so parallel letter pages add their brands one
                // page at a time.
                lock (_CategoryNodeDoc)
                foreach (HtmlNode item in letterList)
                {
                    HtmlNode brand = item.SelectSingleNode(@".//a");
                    // List items with no anchor, no href or empty text are skipped rather than
                    // added as blank brands.
                    if (brand != null && brand.Attributes.Contains("href") && brand.InnerText.Length > 0)
                    {
                        SiteCategory alp = new SiteCategory(_CategoryNodeDoc, "L1");
                        alp["name"] = brand.InnerText;
                        alp["url"] = brand.Attributes["href"].Value.Trim().StartsWith("http://") ? brand.Attributes["href"].Value.Trim() : _Site + brand.Attributes["href"].Value.Trim();
                        root.AppendChild(alp);
                    }
                }
            }
            catch (Exception e)
            {
                Velnefen.Diagnostics.Debug.WriteLine(e.ToString());
            }
            return root;
        }

        /// <summary>
        /// The L2 nodes belong to _CategoryNodeDoc but are not attached to anything; the indexer
        /// imports them into the brand's document.
        /// </summary>
        List<SiteCategory> _GetCategory(string uri)
        {
            List<SiteCategory> categoryList = new List<SiteCategory>();
            HtmlDocument doc = htmldoc.Get(uri, "UTF-8", "");
            try
            {
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");
                HtmlNodeCollection divList = _GetBrandCategoryNodes(body);
                foreach (HtmlNode div in divList)
                {
                    // Only lists whose class is exactly "levelOne" are read; other classes, or
                    // extra class names, are ignored.
                    if (div.Attributes.Contains("class") && div.Attributes["class"].Value.Equals("levelOne"))
                    {
                        HtmlNodeCollection ul = div.SelectNodes(@".//ul");
                        if (ul != null)
                        {
                            foreach (HtmlNode item in ul)
                            {
                                // Removing the nested lists first means the anchor search below
                                // finds only this level's links and not deeper ones.
                                item.Remove();
                            }
                        }
                        {
                            HtmlNodeCollection c_list = div.SelectNodes(@".//a");
                            if (c_list != null)
                            {
                                foreach (HtmlNode item in c_list)
                                {
                                    if (item.Attributes.Contains("href") && item.InnerText.Length > 0)
                                    {
                                        SiteCategory cat = new SiteCategory(_CategoryNodeDoc, "L2");
                                        cat["name"] = item.InnerText;
                                        // Unlike the brand links, this href is always prefixed
                                        // with _Site, even when it is already absolute.
                                        cat["url"] = _Site + item.Attributes["href"].Value.Trim();
                                        // The type comes from the anchor's position in c_list: if
                                        // the first anchor is skipped for having no href, no entry
                                        // in that list is marked Main.
                                        cat["type"] = c_list.IndexOf(item) == 0 ? "Main" : "Sub";
                                        categoryList.Add(cat);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Velnefen.Diagnostics.Debug.WriteLine(uri);
                Velnefen.Diagnostics.Debug.WriteLine(e.ToString());
            }
            return categoryList;
        }

        /// <summary>
        /// Takes either a body node or a URL to fetch, and returns 0 when the searchHeader div is
        /// missing or its text does not parse.
        /// </summary>
        public override int GetResultNum(object obj)
        {
            int result = 0;
            try
            {
                HtmlNode node = (obj is HtmlNode) ? (HtmlNode)obj : htmldoc.Get((string)obj, "UTF-8", "").DocumentNode
                    .SelectSingleNode(@"//html[1]//body[1]");
                HtmlNodeCollection divList = node.SelectNodes(@".//div");
                foreach (HtmlNode item in divList)
                {
                    if (item.Id != null && item.Id.Equals("searchHeader"))
                    {
                        string str = item.InnerText.Replace("\"", "");
                        // For the text "boots" we found 123 items, removing the quotes and
                        // splitting gives "boots ", " 123 " and "", and int.Parse accepts the
                        // surrounding spaces, giving 123; a count written with a comma, such as
                        // "1,234", fails and yields 0.
                        string[] split = str.Split(new string[] { "we found", "items" }, StringSplitOptions.None);
                        result = int.Parse(split[1]);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Velnefen.Diagnostics.Debug.WriteLine(e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Reads only the page it is given and returns the reported total, which can exceed the
        /// number of records added to list.
        /// </summary>
        int _GetProductListFromCategory(string cat, ref List<Record> list)
        {
            HtmlDocument doc = htmldoc.Get(cat, "UTF-8", "");
            int resultNum = 0;
            try
            {
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");
                resultNum = GetResultNum(body);
                // Zero means either no results or an unreadable header, and in both cases progress
                // is reported as complete.
                if (resultNum == 0)
                {
                    ProgressChanged(100.0, null);
                    return resultNum;
                }
                int index = 0;
                HtmlNodeCollection divList = body.SelectNodes(@".//div");
                foreach (HtmlNode item in divList)
                {
                    if (item.Id != null && item.Id.Equals("searchResults"))
                    {
                        // If the results div has no anchors, SelectNodes returns null; the empty
                        // catch then swallows the error, and any records added so far stay in the
                        // list.
                        foreach (HtmlNode node in item.SelectNodes(@".//a"))
                        {
                            ZapposRecord r = new ZapposRecord();
                            if (r.GetBrief(node))
                            {
                                list.Add(r);
                                index++;
                            }
                        }
                        break;
                    }
                }
                if (index != 0)
                    ProgressChanged((100.0 * index) / resultNum, null);
            }
            catch
            {
            }
            return resultNum;
        }

        /// <summary>
        /// Adds one URL per numbered pagination entry to pages and returns the result count of the
        /// first page.
        /// </summary>
        int _GetPageList(string uri, ref List<string> pages)
        {
            HtmlDocument doc = htmldoc.Get(uri, "UTF-8", "");
            int resultNum = 0;
            try
            {
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");
                resultNum = GetResultNum(body);
                if (resultNum == 0)
                {
                    ProgressChanged(100.0, null);
                    return resultNum;
                }
                HtmlNodeCollection divList = body.SelectNodes(@".//div");
                foreach (HtmlNode div in divList)
                {
                    if (div.Attributes.Contains("class") && div.Attributes["class"].Value.Equals("pagination"))
                    {
                        int pagenum = 0;
                        // Only children whose trimmed text is an integer count: a plain text
                        // number is the current page, so uri itself is added, and a numbered link
                        // adds its href after _Site. For "1 2 3 Next", this gives uri plus two
                        // links.
                        foreach (HtmlNode temp in div.ChildNodes)
                        {
                            if (int.TryParse(temp.InnerText.Trim(), out pagenum))
                            {
                                Velnefen.Diagnostics.Debug.WriteLine(temp.InnerText.Trim());
                                switch (temp.NodeType)
                                {
                                    case HtmlNodeType.Text:
                                        pages.Add(uri);
                                        break;
                                    case HtmlNodeType.Element:
                                        if (temp.Attributes.Contains("href"))
                                        {
                                            pages.Add(_Site + temp.Attributes["href"].Value);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Velnefen.Diagnostics.Debug.WriteLine("[Zappos.Do]" + uri + Environment.NewLine + e.ToString());
            }
            // Guarantees at least one page, the given uri, even when there is no pagination or the
            // fetch fails.
            if (pages.Count == 0)
                pages.Add(uri);
            return resultNum;
        }

        /// <summary>
        /// Returns only the first page's records; the result count is discarded.
        /// </summary>
        public override List<Record> Do(Condition cond)
        {
            List<Record> list = new List<Record>();
            _GetProductListFromCategory(cond.Category, ref list);
            return list;
        }

        public override int Do(Condition cond, ref List<string> pages)
        {
            return _GetPageList(cond.Category, ref pages);
        }

        /// <summary>
        /// Returns false without doing anything while a previous run is Busy; otherwise it returns
        /// at once, and the task fills temp and then sets Idle.
        /// </summary>
        public override bool DoAsync(Condition cond)
        {
            if (this.Status.Value == SearchStats.Busy) return false;
            this.Status.Value = SearchStats.Busy;
            temp.Clear();
            Task.Factory.StartNew(delegate()
            {
                _GetProductListFromCategory(cond.Category, ref temp);
                this.Status.Value = SearchStats.Idle;
            });
            return true;
        }
    }

    class ZapposRecord : Record
    {
        /// <summary>
        /// Expects a listing anchor whose direct span children, told apart by class, hold the
        /// brand, name and price.
        /// </summary>
        public override bool GetBrief(HtmlNode node)
        {
            bool result = false;
            try
            {
                if (!node.Attributes.Contains("href"))
                    return false;
                this._link = Zappos._Site + node.Attributes["href"].Value.Trim();
                HtmlNodeCollection spanList = node.SelectNodes(@"./span");
                if (spanList == null)
                    return false;
                foreach (HtmlNode item in spanList)
                {
                    if (!item.Attributes.Contains("class"))
                        continue;
                    if (item.Attributes["class"].Value.Equals("brandName"))
                    {
                        this._brand = item.InnerText.Trim();
                    }
                    else if (item.Attributes["class"].Value.Equals("productName"))
                    {
                        this._name = item.InnerText.Trim();
                    }
                    else if (item.Attributes["class"].Value.Equals("productPrice"))
                    {
                        this._price = item.InnerText.Trim();
                    }
                    else if (item.InnerText.Trim().Equals("SALE!") && _price != null)
                    {
                        string[] split = this._price.Split(new string[] { " " }, StringSplitOptions.None);
                        this._price = split[0];
                    }
                }
                // All three values must be non-empty; any exception in the try, including one from
                // a missing value, is logged and leaves the result false.
                if (this.Name.Length != 0 && this.Price.Length != 0 && this.Brand.Length != 0)
                    result = true;
            }
            catch (Exception e)
            {
                Velnefen.Diagnostics.Debug.WriteLine(String.Format("debug[{0},{1}]", node.Name, node.Id != null ? node.Id : "") + e.ToString());
            }
            return result;
        }
    }
}
