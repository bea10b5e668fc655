/*
 * Checks the search library's helpers one by one. They cover expression evaluation through
 * JScript, the category tree built from XML elements, and exporting categories and reading them
 * back with XmlSerializer. Further tests cover price parsing, formatting and ordering, nation
 * cultures, and the status' change notification. The tree tests share one XmlDocument, in which
 * Node builds each element with a name and a url made of a fixed prefix and that name. Tree uses
 * Node to build two brands, the first of them three levels deep.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Velnefen.Search;
using Velnefen.Search.Wristwatch;
using Velnefen.Search.Zappos;
using Xunit;

namespace Velnefen.Tests
{
    public class JScriptTests
    {
        [Fact]
        public void EvalGivesTheExpressionsValue()
        {
            // The text is evaluated as script, so 1+2*3 gives 7 by operator precedence, and the
            // result comes back as text.
            Assert.Equal("7", JScript.Eval("1+2*3"));
            Assert.Equal("ab", JScript.Eval("'a' + 'b'"));
        }

        [Fact]
        public void GetParametersGivesTheCallsArgument()
        {
            // The eval call's argument is taken with or without the closing semicolon; text with
            // no eval call gives null rather than an empty string.
            Assert.Equal("x+1", JScript.GetParameters("eval(x+1);"));
            Assert.Equal("x+1", JScript.GetParameters("eval(x+1)"));
            Assert.Null(JScript.GetParameters("x+1;"));
        }
    }

    public class CategoryTreeTests
    {
        /// <summary>
        /// All tree nodes are created in this one document, since XML elements can be appended only
        /// to elements of their own document.
        /// </summary>
        static readonly XmlDocument Doc = new XmlDocument();

        static SiteCategory Node(string level, string name, params SiteCategory[] children)
        {
            SiteCategory c = new SiteCategory(Doc, level);
            c["name"] = name;
            c["url"] = "http://shop/" + name;
            foreach (SiteCategory child in children)
                c.AppendChild(child);
            return c;
        }

        static SiteCategories Tree()
        {
            return new SiteCategories
            {
                Node("L0", "Casio", Node("L1", "Digital", Node("L2", "Alarm")), Node("L1", "Analog")),
                Node("L0", "Seiko", Node("L1", "Diver"))
            };
        }

        [Fact]
        public void GetFollowsThePathAndSetsTheLevel()
        {
            // Path steps are separated by a double slash and followed from the top level down.
            SiteCategory alarm = Tree().Get("Casio//Digital//Alarm");

            Assert.Equal("http://shop/Alarm", alarm["url"]);
            // The found node's Level is 2, the number in its L2 name, and it carries its parent's
            // name as a parent attribute.
            Assert.Equal(2, alarm.Level);
            Assert.Equal("Digital", alarm["parent"]);
            // Diver exists, but under the second brand, so a path through the first brand gives
            // null.
            Assert.Null(Tree().Get("Casio//Diver"));
        }

        [Fact]
        public void CategoryAndSubCategoryFindByNameAtTheirLevel()
        {
            SiteCategories tree = Tree();

            // Category matches only top-level names and SubCategory only lower levels, so each
            // gives null, not an empty result, for a name from the other level.
            Assert.Equal("Seiko", tree.Category("Seiko").Single()["name"]);
            Assert.Equal("Diver", tree.SubCategory("Diver").Single()["name"]);
            Assert.Null(tree.Category("Diver"));
            Assert.Null(tree.SubCategory("Seiko"));
        }

        [Fact]
        public void MergeRangeAddsOnlyNewNames()
        {
            SiteCategories tree = Tree();

            // The second brand is already present and is skipped; the new name goes to the end,
            // and the existing order is kept.
            tree.MergeRange(new SiteCategories { Node("L0", "Seiko"), Node("L0", "Orient") });

            Assert.Equal(new[] { "Casio", "Seiko", "Orient" }, tree.Select(c => c["name"]));
        }

        [Fact]
        public void GetAndGetByUrlSearchTheWholeTree()
        {
            SiteCategories tree = Tree();

            // Get searches every level, and Name is the element's own name, here L2. The optional
            // third argument limits the level, so Alarm is not found as L1.
            Assert.Equal("L2", SiteCategory.Get(tree, "Alarm").Name);
            Assert.Equal("Diver", SiteCategory.GetByUrl(tree, "http://shop/Diver")["name"]);
            Assert.Null(SiteCategory.Get(tree, "Nothing"));
            Assert.Null(SiteCategory.Get(tree, "Alarm", "L1"));
        }

        [Fact]
        public void SubCategoriesAreTheChildElementsOnly()
        {
            XmlDocument doc = new XmlDocument();
            // The comment and the text node inside the brand are not categories; only the L1
            // element counts.
            doc.LoadXml("<L0 name='Casio'><!-- kept by hand --><L1 name='Digital' />text</L0>");

            SiteCategory casio = new SiteCategory(doc.DocumentElement);

            Assert.Equal(new[] { "Digital" }, casio.SubCategory.Select(c => c["name"]));
        }

        [Fact]
        public void TheCategorysCountsDepthAndSeeMore()
        {
            SiteCategory casio = Tree()[0];
            casio["count"] = "120";

            // Depth counts the levels from the brand down to its deepest child: the brand, Digital
            // and Alarm give 3.
            Assert.Equal(3, casio.Depth);
            // Cnt reads the count attribute as a number, and CntPerPage is -1 for this node.
            Assert.Equal(120, casio.Cnt);
            Assert.Equal(-1, casio.CntPerPage);
            Assert.False(casio.isSeemore);
            casio.isSeemore = true;
            Assert.Equal("See more", casio["name"]);
        }
    }

    [Collection("Site")]
    public class CategoryCacheTests
    {
        [Fact]
        public void ExportedCategoriesReadBackAndCopyIntoEngines()
        {
            Wristwatch loaded = new Wristwatch(true);
            // GetTempFileName creates an empty file, which the export then fills.
            string file = Path.GetTempFileName();

            loaded.CategoryExportXml(file);
            Search.Search read;
            // The export is read back as a whole Search object, so the file's root must be a
            // serialized Search.
            using (FileStream fs = File.OpenRead(file))
                read = (Search.Search)new XmlSerializer(typeof(Search.Search)).Deserialize(fs);

            Assert.Equal(new[] { "Bulova", "Citizen", "Tissot" }, read.MainCategories.Select(c => c["name"]));
            SiteCategory tissot = read.MainCategories[2];
            Assert.Equal(new[] { "Sport", "Classic" }, tissot.SubCategory.Select(c => c["name"]));
            Assert.Equal("http://www.wristwatch.com/brand/tissot/sport", tissot.SubCategory[0]["url"]);
            // Engines built from the read object take its categories: the wristwatch engine gets
            // all three brands, and the other engine finds exactly one category under the second
            // brand.
            Assert.Equal(3, new Wristwatch(read).MainCategories.Count);
            Assert.Equal("Eco-Drive", new Zappos(read).MainCategories[1].SubCategory.Single()["name"]);
            Search.Search imported = new Search.Search();
            // CategoryImport copies the categories into an empty search and keeps their order.
            imported.CategoryImport(read);
            Assert.Equal("Bulova", imported.MainCategories[0]["name"]);

            // a search without categories exports and reads back too
            new Search.Search().CategoryExportXml(file);
            using (FileStream fs = File.OpenRead(file))
                read = (Search.Search)new XmlSerializer(typeof(Search.Search)).Deserialize(fs);
            // After the round trip, an empty search gives an empty MainCategories list, not null.
            Assert.Empty(read.MainCategories);
        }
    }

    public class PriceTests
    {
        [Fact]
        public void GetValueReadsTheNumberOfEachCurrency()
        {
            // With no nation given, the comma groups thousands and the dot is the decimal point.
            // For Germany the dot groups thousands and the decimal comma stays, so 1.234,50
            // becomes 1234,50.
            Assert.Equal("1234.50", Currency.GetValue("$1,234.50"));
            Assert.Equal("12800", Currency.GetValue("￥ 12,800", Nation.Japan));
            Assert.Equal("45.99", Currency.GetValue("£45.99", Nation.UnitedKingdom));
            Assert.Equal("1234,50", Currency.GetValue("1.234,50 €", Nation.Germany));
            Assert.Equal("99,90", Currency.GetValue("EUR 99,90", Nation.France));
        }

        [Fact]
        public void FormatPriceFollowsTheArea()
        {
            // The currency follows the host's country domain, digits are grouped and trailing
            // zeros are dropped, so 1234.50 becomes 1,234.5.
            Assert.Equal("￥ 12,800", Currency.FormatPrice("12800", "www.amazon.co.jp"));
            Assert.Equal("＄ 1,234.5", Currency.FormatPrice("1234.50", "www.amazon.com"));
            Assert.Equal("￡ 45.99", Currency.FormatPrice("45.99", "www.amazon.co.uk"));
            Assert.Equal("CDN＄ 10", Currency.FormatPrice("10", "www.amazon.ca"));
            Assert.Equal("€ 3", Currency.FormatPrice("3", "www.amazon.de"));
        }

        class Offer : Provider
        {
            /// <summary>
            /// Gives a Provider that holds nothing but the price text.
            /// </summary>
            public Offer(string price) { this._price = price; }
        }

        [Fact]
        public void CompareByPriceOrdersOffersByTheirPriceText()
        {
            List<Provider> offers = new List<Provider> { new Offer("$1,050.00"), new Offer("$99.99"), new Offer("$250") };

            // Offers sort by the number in the price, not by the text: 99.99, 250 and 1050 come in
            // that order, and $250 compares equal to $250.00.
            offers.Sort(Provider.CompareByPrice);

            Assert.Equal(new[] { "$99.99", "$250", "$1,050.00" }, offers.Select(o => o.Price));
            Assert.Equal(0, Provider.CompareByPrice(offers[1], new Offer("$250.00")));
        }

        [Fact]
        public void PricesWithADotReadTheSameUnderACommaCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // The German culture swaps the separators; the old culture is restored in finally, so
            // later tests on this thread keep their own.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Formatting follows the current culture's separators, while a price with a dot is
                // still read as a decimal, so 99.99 stays below 250.
                Assert.Equal("＄ 1.234,5", Currency.FormatPrice("1234.50", "www.amazon.com"));
                Assert.Equal(-1, Provider.CompareByPrice(new Offer("$99.99"), new Offer("$250")));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }

    public class NationAndStatusTests
    {
        [Fact]
        public void NationCultureNamesTheNationsCulture()
        {
            // Each nation maps to its culture name in the language-region form.
            Assert.Equal("ja-JP", new NationCulture(Nation.Japan).NationName);
            Assert.Equal("de-DE", new NationCulture(Nation.Germany).NationName);
            Assert.Equal("zh-TW", new NationCulture(Nation.Taiwan).NationName);
        }

        [Fact]
        public void SearchStatusRaisesOnlyWhenItsValueChanges()
        {
            SearchStatus status = new SearchStatus();
            List<string> raised = new List<string>();
            status.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // Only two of the four assignments change the value, Idle to Busy and Busy to Idle, so
            // two notifications follow. The first Idle matches the starting value and raises
            // nothing.
            status.Value = SearchStats.Idle;
            status.Value = SearchStats.Busy;
            status.Value = SearchStats.Busy;
            status.Value = SearchStats.Idle;

            Assert.Equal(2, raised.Count);
        }
    }
}
