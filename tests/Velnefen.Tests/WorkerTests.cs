/*
 * Tests the Worker, which runs a search engine repeatedly into a result pool, and the Records pool
 * itself. The worker test runs against the shop site's catalog and counts passes by their 100%
 * progress events. The Records tests use a small Record subclass that sets the ASIN and name
 * fields directly and exposes the inch conversion.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Velnefen.Search;
using Velnefen.Search.Wristwatch;
using Xunit;
using Record = Velnefen.Search.Record;

namespace Velnefen.Tests
{
    [Collection("Site")]
    public class WorkerTests
    {
        [Fact]
        public void TheWorkerFillsItsResultPoolWithTheCommandsRecords()
        {
            List<string> got = new List<string>();
            int passes = 0;
            Wristwatch engine = new Wristwatch();
            // Each pass is counted by its 100% progress event; Interlocked is used because the
            // handler may run off the test thread.
            engine.OnProgressChanged += (s, e) => { if (((SearchEventArgs)e).Progress == 100.0) Interlocked.Increment(ref passes); };
            using (Worker worker = new Worker(engine))
            {
                worker.ResultPool.OnNewRecordIsGotEvent += (s, e) =>
                {
                    // The lock guards the list between the pool's event thread and the wait below.
                    lock (got) got.Add(((SearchEventArgs)e).Product.ID[Code.ASIN]);
                };
                Assert.True(worker.SetCommand("http://www.wristwatch.com/brand/tissot/sport"));
                worker.AddScheduledItems(new object[] { "T-01", "T-02" });

                Assert.True(worker.Start());
                // Waits for 9 records, for example three passes of three products each.
                Assert.True(SpinWait.SpinUntil(() => { lock (got) return got.Count >= 9; }, 20000));
                worker.Stop();

                // one pass a tick of the timer, not one pass after another
                Assert.InRange(passes, 3, 5);
                // Records repeated across passes collapse into the three IDs of the category.
                Assert.Equal(new[] { "T-01", "T-02", "T-03" }, got.Distinct().OrderBy(id => id));
                // The pool holds one entry per ASIN, so repeated passes still leave three.
                Assert.True(SpinWait.SpinUntil(() => worker.ResultPool.Count == 3, 2000));
                Assert.True(worker.ResultPool.Contains("T-02"));

                // a stopped worker starts again, on an empty pool
                Assert.True(worker.Start());
                Assert.True(SpinWait.SpinUntil(() => worker.ResultPool.Count == 3, 10000));
                worker.Stop();
            }
        }
    }

    public class RecordsTests
    {
        class Item : Record
        {
            public Item(string asin, string name)
            {
                // _id and _name are fields of Record set directly, without any search.
                this._id[Code.ASIN] = asin;
                this._name = name;
            }

            public string Millimetres(string hundredthsOfAnInch)
            {
                return this.Inch2Mm(hundredthsOfAnInch);
            }
        }

        [Fact]
        public void HundredthsOfAnInchConvertToMillimetres()
        {
            // 100 hundredths is one inch, or 25.4 mm, formatted with two decimals in the current
            // culture.
            Assert.Equal(25.4.ToString("f2"), new Item("A1", "ruler").Millimetres("100"));
        }

        [Fact]
        public void AddingRaisesTheEventAndIdsFindTheRecords()
        {
            Records records = new Records(false);
            List<string> events = new List<string>();
            records.OnNewRecordIsGotEvent += (s, e) => events.Add(((SearchEventArgs)e).Product.Name);

            records.AddRange(new Record[] { new Item("A1", "first"), new Item("B2", "second") });
            records.Add(new Item("C3", "third"));

            Assert.Equal(new[] { "first", "second", "third" }, events);
            Assert.True(records.Contains("B2"));
            Assert.False(records.Contains("D4"));
            Assert.Equal("third", records["C3"].Name);
            Assert.Null(records["D4"]);
        }

        [Fact]
        public void AddReplacesTheRecordOfTheSameAsinAndKeepsEachRecordWithoutOne()
        {
            Records records = new Records(false);

            // The second A1 record replaces the first, while both records with an empty ASIN are
            // kept, giving three entries.
            records.AddRange(new Record[] { new Item("A1", "old"), new Item("", "first"), new Item("A1", "new"), new Item("", "second") });

            Assert.Equal(new[] { "first", "new", "second" }, records.Keys.Select(r => r.Name).OrderBy(n => n));
            Assert.Equal("new", records["A1"].Name);
        }
    }
}
