/*
 * Runs the catalogue engine against its site. The static search returns records and raises an
 * event for each one. A record reads a product page, with its picture and the stock per store. The
 * category helper tells which product numbers it knows and builds their paths.
 */
using System.Collections.Generic;
using System.Linq;
using Velnefen.Search.Ikea;
using Xunit;

namespace Velnefen.Tests
{
    [Collection("Site")]
    public class IkeaTests
    {
        const string Products = "http://www.ikea.com/jp/ja/catalog/products/";

        [Fact]
        public void SearchGivesARecordForEachMatchingProductAndRaisesEach()
        {
            List<string> raised = new List<string>();
            // The handler is removed in finally because the event is static and would otherwise
            // stay subscribed during other tests.
            Ikea._IkeaEvent handler = r => raised.Add(r.Name);
            Ikea.IkeaEventHander += handler;
            List<IkeaRecord> records;
            try
            {
                records = Ikea.Search("kallax");
            }
            finally
            {
                Ikea.IkeaEventHander -= handler;
            }

            Assert.Equal(new[] { "KALLAX\n(302.758.61)\n", "KALLAX/DRONA\n(102.758.63)\n" }, records.Select(r => r.Name));
            // Each record is raised once, in the same order as the returned list.
            Assert.Equal(records.Select(r => r.Name), raised);
        }

        [Fact]
        public void ASearchAnsweredByTheProductPageGivesThatRecord()
        {
            Assert.Equal("POANG\n(703.015.42)\n", Ikea.Search("poang").Single().Name);
        }

        [Fact]
        public void WhenTheSearchPageCantBeHadThePathLeadsToTheProduct()
        {
            // A bare product number reaches the product through its path; a number the category
            // does not know gives an empty list.
            Assert.Equal("Armchair, birch veneer", Ikea.Search("70301542").Single().Information);
            Assert.Empty(Ikea.Search("99999999"));
        }

        [Fact]
        public void ARecordReadsTheProductPageItsPictureAndTheStoresStock()
        {
            // The record is disposable, so it is read inside using.
            using (IkeaRecord rec = new IkeaRecord(Products + "30275861/"))
            {
                Assert.True(rec.isValid);
                Assert.Equal("KALLAX\n(302.758.61)\n", rec.Name);
                Assert.Equal("Shelving unit, white", rec.Information);
                Assert.Equal("¥ 6,990", rec.Price);
                Assert.Equal(8, rec.Picture.Width);

                // Stock holds one entry per store, each mapping a day to the count on hand; a
                // store may list a single day with zero.
                Assert.Equal(new[] { "港北", "福岡新宮" }, rec.Stock.Select(s => s.ShopName));
                Assert.Equal(new Dictionary<string, int> { { "2026-12-10", 7 }, { "2026-12-11", 6 }, { "2026-12-12", 4 } },
                    rec.Stock[0].StockInfo);
                Assert.Equal(new Dictionary<string, int> { { "2026-12-10", 0 } }, rec.Stock[1].StockInfo);
            }
        }

        [Fact]
        public void APageThatIsNotAProductGivesAnInvalidRecord()
        {
            Assert.False(new IkeaRecord("http://www.ikea.com/jp/ja/search/?query=kallax").isValid);
        }

        [Fact]
        public void CategoryKnowsTheProductPaths()
        {
            Assert.True(IkeaCategory.Contain("30275861"));
            Assert.False(IkeaCategory.Contain("99999999"));
            // The path joins its parts with doubled slashes; an unknown number gives an empty
            // string rather than null.
            Assert.Equal("http://www.ikea.com/jp/ja//catalog//products//30275861", IkeaCategory.Path("30275861"));
            Assert.Equal(string.Empty, IkeaCategory.Path("99999999"));
        }
    }
}
