/*
 * Drives the category controls through a real, shown form and checks three things: what they list,
 * the events they raise, and what their fetches produce. Host puts a control on a form, finds its
 * combo boxes by name and pumps messages while a test waits. XmlCategories builds brands by hand.
 * The fetch tests run a wristwatch engine and wait through Host.Until for the completion events.
 * They then compare the sorted product names, the progress values and the CSV files written into
 * the working directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Velnefen.Search;
using Velnefen.Search.Base;
using Velnefen.Search.Wristwatch;
using Xunit;
using Record = Velnefen.Search.Record;

namespace Velnefen.Tests
{
    /// <summary>
    /// Hosts a control in a shown form, as a host program does.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// The form owns the hosted control, so disposing the form in Dispose also disposes the
        /// control.
        /// </summary>
        public readonly Form Form = new Form();

        public Host(Control control)
        {
            // Showing the form and pumping once creates the window handles and runs pending layout
            // messages before the test touches the control.
            this.Form.Controls.Add(control);
            this.Form.Show();
            Application.DoEvents();
        }

        public ComboBox Combo(string name)
        {
            // The search takes in nested children, since the combo boxes sit inside the control
            // rather than on the form. Single throws when the name matches none or several, so a
            // renamed box fails the test at once.
            return (ComboBox)this.Form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Pumps messages until the condition holds.
        /// </summary>
        public static bool Until(Func<bool> condition, int milliseconds = 20000)
        {
            // The deadline is fixed once from the wall clock; with the default 20000 ms a fetch
            // has twenty seconds to finish.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                // This returns false rather than throwing, so the caller's Assert.True is what
                // reports a wait that never ends.
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                // Sleeping 10 ms between pumps keeps the loop from spinning at full speed while it
                // waits.
                Thread.Sleep(10);
            }
            return true;
        }

        public void Dispose()
        {
            this.Form.Dispose();
        }
    }

    public class CategoryControlTests
    {
        [Fact]
        public void DataListsTheNamesAndAChoiceRaisesABrandChange()
        {
            // Starts a fresh shared document, so the brands built below belong to it alone.
            XmlCategories.Reset();
            Category control = new Category();
            using (Host host = new Host(control))
            {
                List<BrandCategoryChangedEventArg> changes = new List<BrandCategoryChangedEventArg>();
                // Collects every change the control reports, so the last one can be checked after
                // the choice.
                control.OnSelectedChanged += (s, e) => changes.Add(e);
                ComboBox body = host.Combo("Body");

                // Setting Data fills the Body box with the names in list order, picks the first
                // one and marks the control fixed.
                control.Data = XmlCategories.Brands("Casio", "A much longer brand name for the list");

                Assert.Equal(new object[] { "Casio", "A much longer brand name for the list" }, body.Items.Cast<object>());
                Assert.Equal("Casio", control.SelectedBrand);
                Assert.True(control.isFixed);
                body.SelectedIndex = 1;
                Assert.Equal("A much longer brand name for the list", control.SelectedBrand);
                // The hand-built brands carry no url attribute, so the change reports an empty Url
                // rather than null.
                Assert.True(changes.Last().BrandChanged);
                Assert.Equal(string.Empty, changes.Last().Url);

                // The width is read before the list opens and must have grown once it has; the
                // second name is much longer than the first.
                int before = body.DropDownWidth;
                body.DroppedDown = true;
                Application.DoEvents();
                body.DroppedDown = false;
                Assert.True(body.DropDownWidth > before);
            }
        }
    }

    public class ListRecordDbTests
    {
        [Fact]
        public void FillLsvDataShowsTheRowsOfThePage()
        {
            // Five rows, the fourth with a null price, so that one page shows how DBNull is drawn.
            DataTable table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Price");
            for (int i = 1; i <= 5; i++)
                table.Rows.Add("item" + i, i == 4 ? (object)DBNull.Value : "$" + i);
            ListView view = new ListView { View = View.Details, Width = 400 };
            using (new Host(view))
            {
                // Two rows per page on page 2 gives rows 3 and 4 of 5: TotalPages is 3 (5/2
                // rounded up), RecStart is 3 and RecEnd is 4, both counted from 1.
                ListRecordDbGlobVar.NRPP = 2;
                ListRecordDbGlobVar.Page = 2;

                ListRecordDb.FillLsvData(table, view, 0);

                Assert.Equal(new[] { "Name", "Price" }, view.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                // The null price shows as an empty sub item next to its name.
                Assert.Equal(new[] { "item3|$3", "item4|" },
                    view.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "|" + i.SubItems[1].Text));
                Assert.Equal(5, ListRecordDbGlobVar.TotalRec);
                Assert.Equal(3, ListRecordDbGlobVar.TotalPages);
                Assert.Equal(3, ListRecordDbGlobVar.RecStart);
                Assert.Equal(4, ListRecordDbGlobVar.RecEnd);

                // Only one row is left on the last page, so RecEnd stops at TotalRec (5) rather
                // than at 3*2=6.
                ListRecordDbGlobVar.Page = 3;
                ListRecordDb.FillLsvData(table, view, 0);
                Assert.Equal(new[] { "item5" }, view.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(5, ListRecordDbGlobVar.RecEnd);
            }
        }
    }

    /// <summary>
    /// Categories built by hand with SiteCategory.
    /// </summary>
    static class XmlCategories
    {
        /// <summary>
        /// Every SiteCategory the tests build by hand is made in this document; Reset swaps it for
        /// a new one.
        /// </summary>
        static System.Xml.XmlDocument _doc = new System.Xml.XmlDocument();

        public static void Reset()
        {
            _doc = new System.Xml.XmlDocument();
        }

        public static SiteCategories Brands(params string[] names)
        {
            SiteCategories list = new SiteCategories();
            foreach (string name in names)
            {
                // Each brand is a top-level L0 element with only a name: it has no url and no
                // children.
                SiteCategory c = new SiteCategory(_doc, "L0");
                c["name"] = name;
                list.Add(c);
            }
            return list;
        }
    }

    /// <summary>
    /// Tests in the same xUnit collection run one after another, never side by side.
    /// </summary>
    [Collection("Site")]
    public class BrandCategoryControlTests
    {
        static List<string> Names(EventArgs e)
        {
            // Sorting the names makes the comparison independent of the order in which the records
            // arrive.
            return ((SearchEventArgs)e).DataSet.Select(r => r.Name).OrderBy(n => n).ToList();
        }

        [Fact]
        public void BrandCategory2ShowsTheBrandsAndFetchesTheChosenCategory()
        {
            Wristwatch engine = new Wristwatch(true);
            BrandCategory2 control = new BrandCategory2 { MySearch = engine };
            using (Host host = new Host(control))
            {
                List<string> urls = new List<string>();
                List<int> progress = new List<int>();
                List<string> fetched = null;
                control.OnSelectedChanged += (s, e) => urls.Add(e.Url);
                control.OnProgressChanged += (s, p) => { lock (progress) progress.Add(p); };
                control.OnFetchCompleted += (s, e) => fetched = Names(e);

                control.Data = engine.MainCategories;
                ComboBox brand = host.Combo("Brand"), category = host.Combo("Category");
                Assert.Equal(new object[] { "Bulova", "Citizen", "Tissot" }, brand.Items.Cast<object>());
                brand.SelectedIndex = 2;
                Assert.Equal(new object[] { "Sport", "Classic" }, category.Items.Cast<object>());
                // The drop-down must be at least as wide as the widest name drawn in the box's
                // font.
                Assert.True(category.DropDownWidth >= TextRenderer.MeasureText("Classic", category.Font).Width);
                category.SelectedIndex = 0;
                // There is exactly one url, so assigning Data and choosing a brand raised no
                // change of their own; only choosing the category did.
                Assert.Equal(new[] { "http://www.wristwatch.com/brand/tissot/sport" }, urls);
                Assert.True(control.isFixed);

                // the second call finds the engine busy and leaves the first one's handlers alone
                control.FetchSelectedBrandCategory();
                control.FetchSelectedBrandCategory();

                // Waits through the message loop for the single completion; the names are those of
                // the third brand's first category.
                Assert.True(Host.Until(() => fetched != null));
                Assert.Equal(new[] { "Tissot Gentleman", "Tissot PRX Powermatic", "Tissot Seastar 1000" }, fetched);
                Assert.Equal(100, progress.Last());
            }
        }

        [Fact]
        public void BrandCategory2FetchAllWritesACsvForEachBrand()
        {
            Wristwatch engine = new Wristwatch(true);
            // SetHeader gives the columns that each file starts with, written here as the line
            // Name,Price.
            engine.SetHeader(new List<string> { "Name", "Price" });
            BrandCategory2 control = new BrandCategory2 { MySearch = engine };
            using (Host host = new Host(control))
            {
                SearchEventArgs completed = null;
                List<int> progress = new List<int>();
                control.OnProgressChanged += (s, p) => progress.Add(p);
                control.OnFetchAllCompleted += (s, e) => completed = (SearchEventArgs)e;
                // a brand without categories first
                SiteCategories data = XmlCategories.Brands("Fossil");
                // Appending the engine's brands after the hand-built one keeps that brand at index
                // 0, so index 1 further down is the first engine brand.
                data.AddRange(engine.MainCategories);
                control.Data = data;
                // Files left by an earlier run are removed, so every file checked below is written
                // by this fetch.
                foreach (string brand in new[] { "Fossil", "Bulova", "Citizen", "Tissot" })
                    File.Delete(brand + ".csv");

                control.FetchAll();

                Assert.True(Host.Until(() => completed != null));
                Assert.False(completed.Error);
                // A brand with no categories still gets a file holding just the header. The others
                // get one line per product, so four products plus the header give the third
                // brand's five lines.
                Assert.Equal(new[] { "Name,Price" }, File.ReadAllLines("Fossil.csv"));
                Assert.Equal(new[] { "Name,Price", "Bulova Lunar Pilot,$595.00" }, File.ReadAllLines("Bulova.csv"));
                Assert.Equal(2, File.ReadAllLines("Citizen.csv").Length);
                Assert.Equal(5, File.ReadAllLines("Tissot.csv").Length);
                Assert.Equal(100, progress.Max());

                completed = null;
                progress.Clear();
                File.Delete("Bulova.csv");
                // FetchBranch fetches only the chosen brand, and its progress arrives as exactly 0
                // and then 100.
                host.Combo("Brand").SelectedIndex = 1;
                control.FetchBranch();
                Assert.True(Host.Until(() => completed != null));
                Assert.True(File.Exists("Bulova.csv"));
                Assert.Equal(new[] { 0, 100 }, progress);

                // a fetch that fails says so
                completed = null;
                File.Delete("Bulova.csv");
                // A directory with the file's name makes writing the file fail; the completion
                // still arrives, with Error set.
                Directory.CreateDirectory("Bulova.csv");
                try
                {
                    control.FetchBranch();
                    Assert.True(Host.Until(() => completed != null));
                    Assert.True(completed.Error);
                }
                finally
                {
                    // The directory is removed in finally so that a later run can delete the name
                    // as a file again.
                    Directory.Delete("Bulova.csv");
                }
            }
        }

        [Fact]
        public void BrandCategory3FetchesEachChosenCategory()
        {
            Wristwatch engine = new Wristwatch(true);
            BrandCategory3 control = new BrandCategory3 { MySearch = engine };
            using (Host host = new Host(control))
            {
                List<string> urls = new List<string>();
                List<string> fetched = null;
                bool completed = false;
                List<int> progress = new List<int>();
                control.OnSelectedChanged += (s, e) => urls.Add(e.Url);
                control.OnFetchCompleted += (s, e) => fetched = Names(e);
                control.OnFetchAllCompleted += (s, e) => completed = true;

                // Assigning Data starts a fetch by itself: the first brand's first category comes
                // back without any fetch call.
                control.Data = engine.MainCategories.ToArray();
                Assert.True(Host.Until(() => fetched != null));
                Assert.Equal(new[] { "Bulova Lunar Pilot" }, fetched);

                ComboBox brand = host.Combo("Brand"), category = host.Combo("Category2");
                brand.SelectedIndex = 2;
                // Choosing the third brand starts another fetch; the wait ends once the three
                // names of its first category are in.
                Assert.True(Host.Until(() => fetched.Count == 3));
                Assert.Equal(new[] { "Tissot Gentleman", "Tissot PRX Powermatic", "Tissot Seastar 1000" }, fetched);
                Assert.Equal(new object[] { "Sport", "Classic" }, category.Items.Cast<object>());
                Assert.True(category.DropDownWidth >= TextRenderer.MeasureText("Classic", category.Font).Width);
                Assert.True(control.isFixed);
                // The first category is chosen on its own after the brand changes, and its url is
                // the last one reported.
                Assert.Equal("Sport", control.SelectedCategory);
                Assert.Equal("http://www.wristwatch.com/brand/tissot/sport", urls.Last());

                // FetchBranch reports its end through OnFetchAllCompleted, the same event that
                // FetchAll uses.
                control.FetchBranch();
                Assert.True(Host.Until(() => completed));

                completed = false;
                control.OnProgressChanged += (s, p) => progress.Add(p);
                // FetchAll is called twice in a row; the test waits for a completion and a top
                // progress of 100.
                control.FetchAll();
                control.FetchAll();
                Assert.True(Host.Until(() => completed));
                Assert.Equal(100, progress.Max());

                // the brand's own categories, whose 4th attribute narrows the chosen category, then set again
                SiteCategories own = XmlCategories.Brands("Tissot");
                SiteCategory automatic = XmlCategories.Brands("Automatic")[0];
                automatic["url"] = "http://www.wristwatch.com/brand/tissot/automatic";
                own[0].AppendChild(automatic);
                automatic["path"] = "?movement=automatic";
                control.Categories = own.ToArray();
                Assert.Equal("Automatic", host.Combo("Category1").SelectedItem);
                // The reported url is the chosen category's url with the new entry's path
                // appended, not the new entry's own url.
                Assert.Equal("http://www.wristwatch.com/brand/tissot/sport?movement=automatic", urls.Last());

                // a brand entry without categories of its own leaves the chosen category as it is
                Assert.True(Host.Until(() => engine.Status.Value == SearchStats.Idle));
                control.Categories = XmlCategories.Brands("Tissot").ToArray();
                category.SelectedIndex = 1;
                // The url carries no path, so the earlier entry's path does not stay attached to
                // later choices.
                Assert.Equal("http://www.wristwatch.com/brand/tissot/classic", urls.Last());
            }
        }
    }
}
