/*
 * Tests the shoe store searcher against the shop site's catalog. It covers loading the letter
 * index with its brands, a brand's own categories, exporting and re-importing categories, listing
 * a category's products with or without its page list, the asynchronous run and an empty category.
 * Letters are named L0 and a brand's categories L2, each marked Main or Sub in its type value.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Velnefen.Search;
using Velnefen.Search.Zappos;
using Xunit;
using Record = Velnefen.Search.Record;

namespace Velnefen.Tests
{
    [Collection("Site")]
    public class ZapposTests
    {
        const string Road = "http://www.zappos.com/brooks/road";

        [Fact]
        public void LoadCategoryGivesTheLettersWithTheirBrandsAndWritesXmlWhenSet()
        {
            Zappos zappos = new Zappos();
            // The XML file is deleted first, so the check on its contents proves that this load
            // wrote it.
            File.Delete(zappos.Xml);

            Helpers.WithSetting("[zappos.com]\nXml=True\n", () => zappos.LoadCategory());

            SiteCategories letters = zappos.MainCategories;
            Assert.Equal(new[] { "B", "H" }, letters.Select(l => l["name"]));
            Assert.Equal("L0", letters[0].Name);
            Assert.Equal(new[] { "Birkenstock", "Brooks" }, letters[0].SubCategory.Select(b => b["name"]));
            Assert.Equal("http://www.zappos.com/b/brooks", letters[0].SubCategory[1]["url"]);
            // The file holds brands under every letter, not only the first.
            Assert.Contains("name=\"Hoka\"", File.ReadAllText(zappos.Xml));
        }

        [Fact]
        public void ABrandGetsItsCategoriesWithoutTheNestedOnes()
        {
            Zappos zappos = new Zappos();
            zappos.LoadCategory();

            // The indexer finds a brand by name and gives null for an unknown one.
            SiteCategory brooks = zappos["Brooks"];

            // Only entries named L2 are taken from the subcategories.
            List<SiteCategory> categories = brooks.SubCategory.Where(c => c.Name == "L2").ToList();
            Assert.Equal(new[] { "Shoes", "Road", "Trail", "Apparel", "Tops" }, categories.Select(c => c["name"]));
            // Each Main category is followed by its Sub entries, and nothing below Sub appears.
            Assert.Equal(new[] { "Main", "Sub", "Sub", "Main", "Sub" }, categories.Select(c => c["type"]));
            Assert.Equal(Road, categories[1]["url"]);
            Assert.Null(zappos["Nobody"]);
        }

        [Fact]
        public void AnImportedZapposGivesABrandsCategoriesAsTheOneThatLoadedThem()
        {
            Zappos loaded = new Zappos();
            loaded.LoadCategory();
            string file = Path.GetTempFileName();
            // Exported to a temporary file and read back as the base Search type.
            loaded.CategoryExportXml(file);
            Search.Search read;
            using (FileStream fs = File.OpenRead(file))
                read = (Search.Search)new XmlSerializer(typeof(Search.Search)).Deserialize(fs);

            // Each category is reduced to its name, URL and parent, so both imports can be
            // compared with one string per category.
            string[] expected = loaded["Brooks"].SubCategory.Select(c => c["name"] + "|" + c["url"] + "|" + c["parent"]).ToArray();

            Assert.Equal(5, expected.Length);
            // Both constructors must rebuild the same brand categories: the one given a
            // deserialised Search and the one given another loaded instance.
            foreach (Zappos imported in new[] { new Zappos(read), new Zappos(loaded) })
                Assert.Equal(expected, imported["Brooks"].SubCategory.Select(c => c["name"] + "|" + c["url"] + "|" + c["parent"]));
        }

        [Fact]
        public void DoGivesTheProductsOfTheCategoryWithTheSalePriceOnly()
        {
            Zappos zappos = new Zappos();

            List<Record> list = zappos.Do(new Condition { Category = Road });

            Assert.Equal(new[] { "Ghost 16", "Glycerin 21" }, list.Select(r => r.Name));
            Assert.All(list, r => Assert.Equal("Brooks", r.Brand));
            // One price per record: the sale price.
            Assert.Equal(new[] { "$140.00", "$119.99" }, list.Select(r => r.Price));
            // The category's result count is 3, although Do returns two records.
            Assert.Equal(3, zappos.GetResultNum(Road));
        }

        [Fact]
        public void DoWithPagesListsEveryPageTheCurrentOneIncluded()
        {
            List<string> pages = new List<string>();

            int count = new Zappos().Do(new Condition { Category = Road }, ref pages);

            Assert.Equal(3, count);
            // The page list starts with the category URL itself, then the second page with p=2.
            Assert.Equal(new[] { Road, Road + "?p=2" }, pages);
        }

        [Fact]
        public void DoAsyncFillsTemp()
        {
            Zappos zappos = new Zappos();

            Assert.True(zappos.DoAsync(new Condition { Category = Road }));

            // temp is filled by the background run; the test waits up to 10 seconds for the two
            // records Do returns.
            Assert.True(SpinWait.SpinUntil(() => zappos.temp.Count == 2, 10000));
        }

        [Fact]
        public void AnEmptyCategoryReports100Percent()
        {
            Zappos zappos = new Zappos();
            List<double> progress = new List<double>();
            zappos.OnProgressChanged += (s, e) => progress.Add(((SearchEventArgs)e).Progress);
            const string boots = "http://www.zappos.com/hoka/boots";

            Assert.Empty(zappos.Do(new Condition { Category = boots }));
            List<string> pages = new List<string>();
            Assert.Equal(0, zappos.Do(new Condition { Category = boots }, ref pages));

            // Each of the two Do calls reports exactly one progress event of 100 for the empty
            // category.
            Assert.Equal(new[] { 100.0, 100.0 }, progress);
        }
    }
}
