/*
 * Scrapes a shopping site into a category tree and product records using HtmlAgilityPack.
 * LoadCategory reads brand options from the first iframe on the home page and fetches every brand
 * page in parallel. Each brand becomes an "L0" node whose "L1" children are its sub-menu links,
 * all built in the shared _CategoryNodeDoc under its lock. Do and DoAsync treat a condition's
 * Category as the URL of a listing page. Each page is parsed on two tasks: one turns result items
 * into WristwatchRecord objects and one follows the next-page link, so later pages are appended
 * after earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Velnefen.Diagnostics;
using HtmlAgilityPack;

namespace Velnefen.Search.Wristwatch
{
    public sealed class Wristwatch : Search
    {
        /// <summary>
        /// Xml names the file CategoryExportXml writes when the setting is on.
        /// MaxDegreeOfParallelism 128 also sizes the brand loop in LoadCategory at 3 × 128 = 384
        /// concurrent fetches.
        /// </summary>
        public Wristwatch()
        {
            Xml = "Wristwatch.xml";
            Site = "http://www.wristwatch.com";
            this.MaxDegreeOfParallelism = 128;
        }

        /// <summary>
        /// Reuses categories already loaded by another engine instead of scraping. The other
        /// engine's MainCategories are copied into one array and added as a single entry of
        /// _Category, the same shape LoadCategory adds.
        /// </summary>
        public Wristwatch(Search search) : this()
        {
            List<SiteCategory> list = new List<SiteCategory>();
            foreach (SiteCategory sc in search.MainCategories)
            {
                list.Add(sc);
            }
            this._Category.Add(list.ToArray());
        }

        /// <summary>
        /// Loading happens during construction only when requested; otherwise LoadCategory can be
        /// called later.
        /// </summary>
        public Wristwatch(bool loadCategory)
            : this()
        {
            if (loadCategory) this.LoadCategory();
        }

        /// <summary>
        /// Returns false for any exception inside the try, including a missing home page. A brand
        /// page that fails on its own only yields an empty node, which is counted rather than
        /// ending the load.
        /// </summary>
        public override bool LoadCategory()
        {
            List<SiteCategory> _1stCategory = new List<SiteCategory>();

            HtmlDocument doc = htmldoc.Get(Site, "UTF-8");

            try
            {
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();

                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                // May be null when no iframe or selectBrand list is found; Parallel.ForEach then
                // throws on the null source and the catch makes the method return false.
                HtmlNodeCollection _brand = _GetBrandList(body);

                // Counts brands whose page yielded no children; they are added to the completed
                // count so progress still advances although such brands are not kept.
                Int32 countOfZeroBrand = 0;

                Parallel.ForEach(_brand, new ParallelOptions { MaxDegreeOfParallelism = this.MaxDegreeOfParallelism * 3 }, (node, loopState) =>
                {
                    // Options marked selected are skipped here and also left out of the progress
                    // denominator below.
                    if (!node.Attributes.Contains("selected"))
                    {
                        String text = node.InnerText;

                        if (node.Attributes.Contains("value"))
                        {
                            String href = node.Attributes["value"].Value.Trim().StartsWith("http://")
                                        ? node.Attributes["value"].Value.Trim()
                                        : Site + node.Attributes["value"].Value.Trim();

                            SiteCategory sc = _GetBrandCategory(href);
                            // Setting attributes changes nodes of the shared _CategoryNodeDoc,
                            // which other iterations also write to, so this takes the same lock as
                            // _GetBrandCategory.
                            lock (this._CategoryNodeDoc)
                            {
                                /* name */
                                sc["name"] = text;
                                sc["url"] = href;
                            }

                            lock (_1stCategory)
                            {
                                // Only brands with at least one child category are kept.
                                if (sc.ChildNodes.Count > 0)
                                    _1stCategory.Add(sc);
                                else
                                {
                                    countOfZeroBrand++;
                                }
                            }
                        }
                        // Percent done = 100 × (kept + empty brands) / non-selected options; e.g.
                        // 3 kept and 1 empty out of 8 options reports 50.
                        base.ProgressChanged(100.0 * (_1stCategory.Count + countOfZeroBrand) / _brand.Count(n => !n.Attributes.Contains("selected")), null);
                    }
                });

                // Parallel completion order differs between runs, so the list is sorted before
                // being stored.
                _1stCategory.Sort(CompareByCategoryName);
                this._Category.Add(_1stCategory.ToArray());

                // Export happens only when the setting is exactly the string "True".
                if (Search._setting["wristwatch", "Xml"].Equals("True"))
                    CategoryExportXml(this.Xml);
            }
            catch { return false; }

            return true;
        }

        /// <summary>
        /// Finds the brand list in two steps. The src of the first iframe that has one is fetched
        /// as its own page, and the option elements under its first div whose class is exactly
        /// "selectBrand" are returned. Fetch or parse errors are logged and give null.
        /// </summary>
        private HtmlNodeCollection _GetBrandList(HtmlNode body)
        {
            String iframe_url = String.Empty;

            HtmlNodeCollection ret = null;

            HtmlNodeCollection iframes = body.SelectNodes(".//iframe");
            foreach (HtmlNode node in iframes)
            {
                if (node.Attributes.Contains("src"))
                {
                    iframe_url = node.Attributes["src"].Value;
                    break;
                }
            }

            if (iframe_url != String.Empty)
            {
                HtmlDocument doc = htmldoc.Get(iframe_url, "UTF-8");
                try
                {
                    if (doc == null || doc.DocumentNode == null)
                        throw new Exception();

                    HtmlNode sub_body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                    HtmlNodeCollection divs = sub_body.SelectNodes(".//div");

                    foreach (HtmlNode node in divs)
                    {
                        if (node.Attributes.Contains("class") && node.Attributes["class"].Value.Equals("selectBrand"))
                        {
                            ret = node.SelectNodes(".//option");
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds one "L0" node for a brand page; the caller sets its name and url afterwards.
        /// Children come from the first dynamicMenuWidgetItems div inside the center-2 div. With
        /// none, a single "all" child pointing at the brand page is added, unless the
        /// search-results-2 text starts with the no-items message, in which case the node stays
        /// empty. Any exception is logged and the node is returned with whatever children it has.
        /// </summary>
        private SiteCategory _GetBrandCategory(String url)
        {
            SiteCategory sc;
            // LoadCategory calls this in parallel: nodes of the shared document are made under its lock
            lock (this._CategoryNodeDoc)
                sc = new SiteCategory(this._CategoryNodeDoc, "L0");

            HtmlDocument doc = htmldoc.Get(url, "UTF-8", "");
            try
            {
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();

                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNode div = null;

                foreach (HtmlNode node in body.SelectNodes(".//div"))
                {
                    if ((node.Id != null) && node.Id.Equals("center-2"))
                    {
                        div = node;
                        break;
                    }
                }

                if (div != null)
                {
                    if (div.SelectNodes(".//div") != null)
                    {
                        foreach (HtmlNode node in div.SelectNodes(".//div"))
                        {
                            if (node.Attributes.Contains("class") && node.Attributes["class"].Value.Equals("dynamicMenuWidgetItems"))
                            {
                                HtmlNodeCollection nodes = node.SelectNodes(".//a");

                                lock (this._CategoryNodeDoc)
                                foreach (HtmlNode node_a in nodes)
                                {
                                    // Links inside an li whose style is exactly "display: none;"
                                    // are skipped, so only visible menu entries become "L1"
                                    // children.
                                    if (node_a.ParentNode.Name.Equals("li") && node_a.ParentNode.Attributes.Contains("style") && node_a.ParentNode.Attributes["style"].Value.Equals("display: none;"))
                                        continue;

                                    SiteCategory sub_sc = new SiteCategory(this._CategoryNodeDoc, "L1");

                                    // Only spaces and newlines are trimmed from both ends of the
                                    // link text; tabs and other whitespace are kept.
                                    sub_sc["name"] = node_a.InnerText.Trim(new char[] { ' ', '\n' });
                                    sub_sc["url"] = node_a.Attributes["href"].Value;

                                    sc.AppendChild(sub_sc);
                                }
                                // Only the first matching menu div is used.
                                break;
                            }
                        }
                    }
                }

                // Reached when no visible menu link was added, either because center-2 or its menu
                // is missing or because every entry was hidden.
                if (sc.ChildNodes.Count == 0)
                {
                    HtmlNode div2 = null;
                    foreach (HtmlNode node in body.SelectNodes(".//div"))
                    {
                        if ((node.Id != null) && node.Id.Equals("search-results-2"))
                        {
                            div2 = node;
                            break;
                        }
                    }

                    string text = div2.InnerText.Trim(new char[] { ' ', '\n' });
                    lock (this._CategoryNodeDoc)
                    if (!text.StartsWith("We're sorry, but there are no items available in the"))
                    {
                        Debug.WriteLine("[no category]" + url);
                        SiteCategory sub_sc = new SiteCategory(this._CategoryNodeDoc, "L1");

                        // The fallback child reuses the brand URL, so the brand's own listing is
                        // searched as a single category.
                        sub_sc["name"] = "all";
                        sub_sc["url"] = url;

                        sc.AppendChild(sub_sc);
                    }
                    else
                    {
                        Debug.WriteLine("[no items]" + url);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(url);
                Debug.WriteLine(e.ToString());
            }

            return sc;
        }

        /// <summary>
        /// Parses one listing page. The first div with id searchResultsContainer that contains li
        /// elements supplies one candidate per li, and GetBrief decides whether each becomes a
        /// record. Each kept record is reported through ProgressChanged with a percent of 0. An
        /// exception stops parsing, but the records gathered so far are still returned.
        /// </summary>
        private IEnumerable<Record> _ParseSearchResult(HtmlNodeCollection nodes)
        {
            int productCount = 0;

            List<Record> list = new List<Record>();

            try
            {
                foreach (HtmlNode node in nodes)
                {
                    if (node.Id != null && node.Id.Equals("searchResultsContainer") && node.SelectNodes(".//li") != null)
                    {
                        foreach (HtmlNode node1 in node.SelectNodes(".//li"))
                        {
                            {
                                WristwatchRecord record = new WristwatchRecord(this);

                                if (record.GetBrief(node1) == false)
                                    continue;

                                lock (_myLock)
                                    list.Add(record);

                                base.ProgressChanged(0, record);
                                productCount++;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("[debug:ParseSearchResult]");
                Debug.WriteLine(e.ToString());
            }

            return list.ToArray();
        }

        /// <summary>
        /// Follows pagination. In the first searchPagination element holding links, each link whose
        /// parent li has class nextPage is fetched through _GetProductListUrlSub into this method's
        /// own list. That call parses the next page the same way, so pages are followed one after
        /// another until a page has no nextPage link. The records of all later pages come back in
        /// page order.
        /// </summary>
        private IEnumerable<Record> _ParsePageResult(HtmlNodeCollection nodes)
        {
            List<Record> list = new List<Record>();

            try
            {
                foreach (HtmlNode node in nodes)
                {
                    if (node.Attributes.Contains("class") && node.Attributes["class"].Value.Equals("searchPagination") && node.SelectNodes(".//a") != null)
                    {
                        foreach (HtmlNode node1 in node.SelectNodes(".//a"))
                        {
                            if (node1.ParentNode.Name.Equals("li") && node1.ParentNode.Attributes.Contains("class") && node1.ParentNode.Attributes["class"].Value.Equals("nextPage"))
                            {
                                Debug.WriteLine("[NextPage:" + node1.Attributes["href"].Value + "]");
                                this._GetProductListUrlSub(node1.Attributes["href"].Value, ref list);
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // An error on a later page ends the chain there; records from pages already read
                // in this call are still returned.
                Debug.WriteLine("[debug:ParsePageResult]");
                Debug.WriteLine(e.ToString());
            }

            return list.ToArray();
        }

        /// <summary>
        /// Throws when the page can't be loaded, and callers catch it. Results and pagination are
        /// parsed on two tasks over the same div collection, and the current page's records are
        /// appended before those of the following pages. The return value is list.Count, so entries
        /// already in list are counted too.
        /// </summary>
        private int _GetProductListUrlSub(String cat, ref List<Record> list)
        {
            /* use async task to get details */
            HtmlDocument doc = htmldoc.Get(cat, "UTF-8");

            if (doc == null || doc.DocumentNode == null)
                throw new Exception();

            HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

            HtmlNodeCollection divs = body.SelectNodes(".//div");

            if (divs != null)
            {
                Task<IEnumerable<Record>> parseTask = System.Threading.Tasks.Task.Factory.StartNew(() => this._ParseSearchResult(divs));
                Task<IEnumerable<Record>> parseTask2 = System.Threading.Tasks.Task.Factory.StartNew(() => this._ParsePageResult(divs));

                // Result blocks until each task ends; parseTask2 may itself fetch many further
                // pages before this returns.
                list.AddRange(parseTask.Result);
                list.AddRange(parseTask2.Result);
            }

            return list.Count;
        }

        /// <summary>
        /// Catches any error from the first page and always reports 100 percent afterwards, so
        /// progress reaches its end even when loading fails.
        /// </summary>
        private int _GetProductListUrl(String cat, ref List<Record> list)
        {
            int productCount = 0;

            try
            {
                productCount = this._GetProductListUrlSub(cat, ref list);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            base.ProgressChanged(100.0, null);

            return productCount;
        }

        /// <summary>
        /// Accepts either a body node or a URL string to fetch. The count is read from the
        /// searchHeader div: quotes are removed and the text is split on "we found" and "items". So
        /// "we found 42 items" gives the pieces "", " 42 ", "" and int.Parse reads 42. Any failure,
        /// including a header with other wording, returns 0.
        /// </summary>
        public override int GetResultNum(object obj)
        {
            int ret = 0;
            try
            {
                HtmlNode body = (obj is HtmlNode) ? (HtmlNode)obj : htmldoc.Get((string)obj, "UTF-8", "").DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNodeCollection divs = body.SelectNodes(".//div");

                foreach (HtmlNode node in divs)
                {
                    if (node.Id != null && node.Id.Equals("searchHeader"))
                    {
                        string text = node.InnerText.Replace("\"", "");
                        string[] splitter = text.Split(new string[] { "we found", "items" }, System.StringSplitOptions.None);
                        ret = int.Parse(splitter[1]);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Runs on the caller's thread; cond.Category is the URL of the first listing page.
        /// </summary>
        public override List<Record> Do(Condition cond)
        {
            List<Record> list = new List<Record>();

            _GetProductListUrl(cond.Category, ref list);

            return list;
        }

        /// <summary>
        /// Collects DoAsync's records; it is cleared at the start of each run and filled by the
        /// background task.
        /// </summary>
        List<Record> temp = new List<Record>();

        /// <summary>
        /// Returns false without starting when a run is already Busy. Status goes back to Idle only
        /// after every page has been followed; records also arrive one by one through
        /// ProgressChanged.
        /// </summary>
        public override bool DoAsync(Condition cond)
        {
            if (this.Status.Value == SearchStats.Busy) return false;
            this.Status.Value = SearchStats.Busy;
            temp.Clear();
            Task.Factory.StartNew(() =>
                {
                    String category = cond.Category;
                    _GetProductListUrl(category, ref temp);
                    this.Status.Value = SearchStats.Idle;
                });

            return true;
        }
    }
}
