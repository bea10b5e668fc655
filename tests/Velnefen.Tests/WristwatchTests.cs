/*
 * Tests the wristwatch searcher against the shop site's catalog through the proxy. It covers
 * category loading, collecting a category's products across its pages, the asynchronous run with
 * its progress and status, product details and failed fetches. Categories form a two-level tree:
 * brands named L0, each with subcategories named L1. The last test points the default proxy at an
 * unused port to make the site unreachable and restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Velnefen.Search;
using Velnefen.Search.Wristwatch;
using Xunit;
using Record = Velnefen.Search.Record;

namespace Velnefen.Tests
{
    [Collection("Site")]
    public class WristwatchTests
    {
        const string Sport = "http://www.wristwatch.com/brand/tissot/sport";

        [Fact]
        public void LoadsTheBrandsWithTheirCategories()
        {
            SiteCategories brands = new Wristwatch(true).MainCategories;

            Assert.Equal(new[] { "Bulova", "Citizen", "Tissot" }, brands.Select(b => b["name"]));
            Assert.All(brands, b => Assert.Equal("L0", b.Name));
            SiteCategory tissot = brands[2];
            Assert.Equal(new[] { "Sport", "Classic" }, tissot.SubCategory.Select(c => c["name"]));
            Assert.Equal(Sport, tissot.SubCategory[0]["url"]);
            Assert.Equal("L1", tissot.SubCategory[0].Name);
            // a brand without menu gets the "all" fallback on its own page
            SiteCategory all = brands[0].SubCategory.Single();
            Assert.Equal("all", all["name"]);
            Assert.Equal("http://www.wristwatch.com/brand/bulova", all["url"]);
        }

        [Fact]
        public void LoadCategoryReportsProgressUpTo100AndWritesXmlWhenSet()
        {
            List<double> progress = new List<double>();
            Wristwatch ww = new Wristwatch();
            ww.OnProgressChanged += (s, e) => { lock (progress) progress.Add(((SearchEventArgs)e).Progress); };
            // The XML file is deleted first, so its contents afterwards prove that this load wrote
            // it.
            File.Delete(ww.Xml);

            // Xml=True in the wristwatch section of setting.ini turns on the XML output for this
            // one load.
            Helpers.WithSetting("[wristwatch]\nXml=True\n", () => ww.LoadCategory());

            // The highest progress must be 100, compared to three decimal places.
            Assert.Equal(100.0, progress.Max(), 3);
            string xml = File.ReadAllText(ww.Xml);
            Assert.Contains("name=\"Citizen\"", xml);
            Assert.Contains("name=\"Eco-Drive\"", xml);
        }

        [Fact]
        public void DoCollectsEveryProductOfTheCategoryAcrossItsPages()
        {
            Wristwatch ww = new Wristwatch();

            List<Record> list = ww.Do(new Condition { Category = Sport });

            // IDs are sorted before comparing, so only the set of products is checked, not their
            // order.
            Assert.Equal(new[] { "T-01", "T-02", "T-03" }, list.Select(r => r.ID[Code.ASIN]).OrderBy(id => id));
            Record prx = list.Single(r => r.ID[Code.ASIN] == "T-01");
            Assert.Equal("Tissot PRX Powermatic", prx.Name);
            Assert.Equal("http://www.wristwatch.com/product/T-01", prx.Uri);
            Assert.Equal("$650.00", prx.Price);
            // The category's result count, 3, matches the records collected.
            Assert.Equal(3, ww.GetResultNum(Sport));
        }

        [Fact]
        public void DoAsyncReportsEachRecordThen100AndGoesBusyThenIdle()
        {
            Wristwatch ww = new Wristwatch();
            List<SearchEventArgs> events = new List<SearchEventArgs>();
            List<SearchStats> states = new List<SearchStats>();
            ManualResetEvent done = new ManualResetEvent(false);
            ww.OnProgressChanged += (s, e) =>
            {
                SearchEventArgs se = (SearchEventArgs)e;
                lock (events) events.Add(se);
                // The 100% event marks the end of the run and releases the wait below.
                if (se.Progress == 100.0) done.Set();
            };
            ww.Status.PropertyChanged += (s, e) => { lock (states) states.Add(((SearchStatus)s).Value); };

            Assert.True(ww.DoAsync(new Condition { Category = Sport }));
            Assert.True(done.WaitOne(20000));
            // Status may turn Idle just after the final event, so the test waits for it before
            // checking the transitions.
            SpinWait.SpinUntil(() => ww.Status.Value == SearchStats.Idle, 5000);

            Assert.Equal(new[] { "T-01", "T-02", "T-03" },
                events.Where(e => e.Product != null).Select(e => e.Product.ID[Code.ASIN]).OrderBy(id => id));
            // The final event carries no product.
            Assert.Null(events.Last().Product);
            // Exactly two status changes: Busy when the run starts and Idle when it ends.
            Assert.Equal(new[] { SearchStats.Busy, SearchStats.Idle }, states.ToArray());
        }

        [Fact]
        public void ProductDetailsGiveItemNumberDescriptionImagesAndTheMissingPrice()
        {
            Wristwatch ww = new Wristwatch();
            Record rec = ww.Do(new Condition { Category = Sport }).Single(r => r.ID[Code.ASIN] == "T-03");
            // T-03 has no price in the listing; the details fill it in.
            Assert.Equal(string.Empty, rec.Price);

            Assert.True(ww.GetProductDetails(ref rec));

            // Slot 2 of Reserve holds the item number.
            Assert.Equal("TI-GEN", rec.Reserve[2]);
            Assert.Equal("Silicium spring.", rec.Description);
            Assert.Equal("$795.50", rec.Price);
            Assert.Equal(new[] { "http://www.wristwatch.com/images/T-03-1.png" }, rec.ImageLinks);
        }

        [Fact]
        public void AFailedFetchEndsInAnEmptyResult()
        {
            Wristwatch ww = new Wristwatch();
            const string missing = "http://www.wristwatch.com/brand/tissot/no-such-category";

            Assert.Empty(ww.Do(new Condition { Category = missing }));
            Assert.Equal(0, ww.GetResultNum(missing));

            // the site out of reach: the categories are not loaded
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            IWebProxy site = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            try
            {
                Assert.False(ww.LoadCategory());
                // A failed load leaves MainCategories empty.
                Assert.Empty(ww.MainCategories);
            }
            finally
            {
                WebRequest.DefaultWebProxy = site;
            }
        }
    }
}
