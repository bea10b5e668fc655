/*
 * A three-level picker. Brand lists the entries of Data. Category2 lists the chosen brand's
 * subcategories. Category1 lists the subcategories of the Categories entry with the same name.
 * Choosing a brand refills both lower lists and selects their first items, which starts a fetch
 * through the ISearch given by MySearch. The fetch URL is the Category2 entry's url plus a path
 * from the Category1 entry. Single fetches report through OnProgressChanged and OnFetchCompleted,
 * while FetchAll and FetchBranch crawl whole brands on a BackgroundWorker and end with
 * OnFetchAllCompleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Net.NetworkInformation;

namespace Velnefen.Search
{
    public class BrandCategory3 : UserControl
    {
        /// <summary>
        /// The public add/remove forwards to the private FetchCompletedEvent declared further down,
        /// so outside code can subscribe but only this class can raise it.
        /// </summary>
        public event EventHandler OnFetchCompleted
        {
            add { this.FetchCompletedEvent += value; }
            remove { this.FetchCompletedEvent -= value; }
        }

        public event EventHandler OnFetchAllCompleted
        {
            add { this.FetchAllCompletedEvent += value; }
            remove { this.FetchAllCompletedEvent -= value; }
        }

        public delegate void SelectedChangedEventHandler(object sender, BrandCategoryChangedEventArg e);

        private delegate void SetDelegate();

        public event SelectedChangedEventHandler OnSelectedChanged;

        protected void SelectedChanged(BrandCategoryChangedEventArg e)
        {
            if (this.OnSelectedChanged != null)
            {
                this.OnSelectedChanged(this, e);
            }
        }

        public delegate void ProgressChangedEventHandler(object sender, int percentage);

        public event ProgressChangedEventHandler OnProgressChanged;

        protected void ProgressChanged(int percentage)
        {
            if (this.OnProgressChanged != null)
            {
                this.OnProgressChanged(this, percentage);
            }
        }

        /// <summary>
        /// The list passed in from search_OnProgressChanged is _list itself, so listeners see it
        /// emptied when the next fetch starts successfully.
        /// </summary>
        protected void FetchCompleted(List<Record> data)
        {
            if (FetchCompletedEvent != null) { FetchCompletedEvent(this, new SearchEventArgs() { DataSet = data }); }
        }

        /// <summary>
        /// error carries the background worker's exception message, or stays empty when the run
        /// ended without one.
        /// </summary>
        protected void FetchAllCompleted(List<Record> data, string error = "")
        {
            if (FetchAllCompletedEvent != null) { FetchAllCompletedEvent(this, new SearchEventArgs() { DataSet = data, ErrMsg = error }); }
        }

        /// <summary>
        /// data feeds Brand and Category2 by position, so their SelectedIndex values index straight
        /// into it. data1 is looked up by brand name instead and feeds Category1.
        /// </summary>
        List<SiteCategory> data = new List<SiteCategory>();
        List<SiteCategory> data1 = new List<SiteCategory>();

        private ISearch _search;

        public BrandCategory3()
        {
            InitializeComponent();
        }
        public ISearch MySearch { set { this._search = value; } }
        /// <summary>
        /// True when both a brand and a Category2 entry are selected and the entries at those
        /// positions in data are non-null.
        /// </summary>
        public bool isFixed
        {
            get
            {
                if ( this.Brand.SelectedIndex != -1 &&
                      this.Category2.SelectedIndex != -1 &&
                      this.data[Brand.SelectedIndex] != null &&
                      this.data[Brand.SelectedIndex].SubCategory[Category2.SelectedIndex] != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
                
            }
        }

        public string SelectedBrand
        {
            get
            {
                return Brand.SelectedItem as string;
            }
        }
        public string SelectedCategory
        {
            get
            {
                return Category2.SelectedItem as string;
            }
        }

        //data only have subcategory
        public SiteCategory[] Data { set { data = value.ToList(); Reload(); } }
        //data only have sitecategory
        public SiteCategory[] Categories { set { data1 = value.ToList();
        // Category1 is rebuilt for the brand already selected, so Categories can be set before or
        // after Data. The list stays empty unless exactly one data1 entry carries that brand's
        // name.
        Category1.Items.Clear();
        if ( data1.Where( d1 => d1["name"].Equals(Brand.SelectedItem as string)).ToArray().Count() == 1)
        {
            foreach (var item in data1.Where(d1 => d1["name"].Equals(Brand.SelectedItem as string)).ToArray()[0].SubCategory)
            {
                Category1.Items.Add(item["name"]);
            }
        }
        if (Category1.Items.Count > 0)
        {
            Category1.SelectedIndex = 0;
        }
        } }

        /// <summary>
        /// Refilling Brand and selecting index 0 fires Brand_SelectedIndexChanged, which refills
        /// the lower lists and, through their selection, starts a fetch.
        /// </summary>
        private void Reload()
        {
            Brand.Items.Clear();
            Category2.Items.Clear();

            if (data != null)
            {
                foreach (SiteCategory item in data)
                {
                    this.Brand.Items.Add(item["name"]);
                }
            }

            if (Brand.Items.Count > 0)
            {
                Brand.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// data is indexed by Brand's position, so Brand's items must keep the same order as data,
        /// which Reload ensures.
        /// </summary>
        private void Brand_SelectedIndexChanged(object sender, EventArgs e)
        {
            SiteCategory category = data[this.Brand.SelectedIndex];

            Category2.Items.Clear();
            if (category != null && category.SubCategory.Count > 0)
            {
                int maxSubCategoryNameLength = 0;
                foreach (var subcat in category.SubCategory)
                {
                    Category2.Items.Add(subcat["name"]);
                    maxSubCategoryNameLength = Math.Max(maxSubCategoryNameLength, TextRenderer.MeasureText(subcat["name"], Category2.Font).Width);
                }
                // The drop-down gets the widest measured name, plus the system scroll bar width
                // when there are more items than MaxDropDownItems, so the bar does not cover text.
                Category2.DropDownWidth = maxSubCategoryNameLength + ((Category2.Items.Count > Category2.MaxDropDownItems) ? SystemInformation.VerticalScrollBarWidth : 0);
            }

            if (data1 != null)
            {
                this.Category1.Items.Clear();
                if (data1.Where(d1 => d1["name"].Equals(Brand.SelectedItem as string)).ToArray().Count() == 1)
                {
                    foreach (var item in data1.Where(d1 => d1["name"].Equals(Brand.SelectedItem as string)).ToArray()[0].SubCategory)
                    {
                        Category1.Items.Add(item["name"]);
                    }
                }
            }
           
            // Category1 is selected before Category2, and both share
            // Category_SelectedIndexChanged. Category2 was just cleared, so its index is still -1
            // and the first event starts no fetch. Only Category2's selection fetches, once both
            // lists are set.
            if ( Category1.Items.Count > 0)
            {
                Category1.SelectedIndex = 0;
            }
            if (Category2.Items.Count > 0)
            {
                Category2.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// This handles changes in either lower list. OnSelectedChanged is raised only when a fetch
        /// really started, with the same URL that fetch uses.
        /// </summary>
        private void Category_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (FetchSelectedBrandCategory())
            {
                this.SelectedChanged(new BrandCategoryChangedEventArg() { BrandChanged = false, Url = data[Brand.SelectedIndex].SubCategory[Category2.SelectedIndex]["url"] + this.getCategory1Path() });
            }
        }

        /// <summary>
        /// Returns field index 3 of the Category1 entry matching the selected name, under the
        /// single data1 entry named like the selected brand. It is empty when there is no such
        /// brand, no match, or a null field.
        /// </summary>
        string getCategory1Path()
        {
            string result = string.Empty;
            if (data1 != null && data1.Where(d1 => d1["name"].Equals(Brand.SelectedItem as string)).ToArray().Count() == 1)
            {
                var subCategories = data1.Where(d1 => d1["name"].Equals(Brand.SelectedItem as string)).First().SubCategory;
                result = subCategories.Where(item => item["name"].Equals(Category1.SelectedItem as string)).Select(item => item[3]).FirstOrDefault() ?? string.Empty;
            }
            return result;
        }

        List<Record> _list = new List<Record>();

        /// <summary>
        /// Handlers are attached before DoAsync so early notifications are not missed. On success
        /// the shared _list is emptied for new results. On refusal both handlers are removed again,
        /// so repeated calls leave no extra subscriptions.
        /// </summary>
        public bool FetchSelectedBrandCategory()
        {
            SiteCategory selected = data[Brand.SelectedIndex];

            if (Category2.SelectedIndex < 0)
            {
                return false;
            }

            _search.OnProgressChanged += new EventHandler(search_OnProgressChanged);
            _search.Status.PropertyChanged += new PropertyChangedEventHandler(Status_PropertyChanged);
            bool result = _search.DoAsync(new Condition() { Category = selected.SubCategory[Category2.SelectedIndex]["url"] + this.getCategory1Path() });
            if (result)
            {
                _list.Clear();
            }
            else
            {
                _search.OnProgressChanged -= search_OnProgressChanged;
                _search.Status.PropertyChanged -= Status_PropertyChanged;
            }
            return result;
        }

        /// <summary>
        /// Collects products unique by Name and reports a percentage. For example, Count 120 with
        /// 30 unique records reports 25. When Count is 0 the search's own Progress is used.
        /// </summary>
        void search_OnProgressChanged(object sender, EventArgs e)
        {
            ISearch search = sender as ISearch;
            SearchEventArgs pe = e as SearchEventArgs;

            if (pe.Product != null)
            {
                if (_list.Where(rec => rec.Name.Equals(pe.Product.Name)).Count() == 0)
                {
                    _list.Add(pe.Product);
                }
            }
            
            if (pe.Count != 0)
            {
                ProgressChanged((int)(100.0 * _list.Count / pe.Count));
            }
            else
            {
                ProgressChanged((int)pe.Progress);
            }

            // Completion is detected when Progress truncates to 100. Only then are both handlers
            // detached and the collected list handed to OnFetchCompleted.
            if ((int)pe.Progress == 100)
            {
                ProgressChanged(100);
                search.OnProgressChanged -= search_OnProgressChanged;
                _search.Status.PropertyChanged -= Status_PropertyChanged;
                this.FetchCompleted(_list);
            }
        }

        void Status_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SearchStatus ss = sender as SearchStatus;
            var value = ss.Value;
        }

        /// <summary>
        /// A call made while the worker is still running is ignored without notice.
        /// </summary>
        public void FetchAll()
        {
            if (!WorkerFetchAll.IsBusy)
                WorkerFetchAll.RunWorkerAsync(data);
        }
        

        /// <summary>
        /// Runs the same crawl as FetchAll, but over a one-item list holding only the selected
        /// brand.
        /// </summary>
        public void FetchBranch()
        {
            List<SiteCategory> branchData = new List<SiteCategory>();
            branchData.Add(data[Brand.SelectedIndex]);
            if (!WorkerFetchAll.IsBusy)
                WorkerFetchAll.RunWorkerAsync(branchData);
        }

        private event EventHandler FetchCompletedEvent;
        private event EventHandler FetchAllCompletedEvent;
        /// <summary>
        /// For each brand, subcategories run in parallel, up to 8 at once. Each one visits its
        /// child URLs, or its own URL if it has none, calling the blocking Do. Records with no
        /// description and no image links then go through GetProductDetails. Progress counts
        /// finished subcategories against the total: 3 plus 5 gives max 8, so 2 done reports 25.
        /// </summary>
        private void WorkerFetchAll_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            List<SiteCategory> data = e.Argument as List<SiteCategory>;
            int max = 0;
            foreach (var item in data)
            {
                max += item.SubCategory.Count;
            }
            worker.ReportProgress(0);
            int index = 0;
            foreach (var pair in data)
            {
                ParallelOptions po = new ParallelOptions();
                // Math.Max keeps the limit at least 1, because ParallelOptions rejects 0 when a
                // brand has no subcategories.
                po.MaxDegreeOfParallelism = Math.Max(1, Math.Min(pair.SubCategory.Count, 8));
                Parallel.ForEach(pair.SubCategory, po, (category, loopState) =>
                {
                    List<string> urllist = new List<string>();
                    if (category.SubCategory.Count > 0)
                    {
                        urllist.AddRange(category.SubCategory.Select(item => { return item["url"]; }).ToArray());
                    }
                    else
                    {
                        urllist.Add(category["url"]);
                    }

                    ParallelOptions po1 = new ParallelOptions();
                    po1.MaxDegreeOfParallelism = Math.Min(pair.SubCategory.Count, 8);

                    Parallel.ForEach(urllist, po1, (url) =>
                    {
                        List<Record> subData = this._search.Do(new Condition() { Category = url });
                        Trace.WriteLine(string.Format("{0}[{1}]:{2}個 URL:[{3}]", pair["name"], category["name"], subData.Count, url));

                        // This guard is needed because the per-record limit equals subData.Count,
                        // and a MaxDegreeOfParallelism of 0 is rejected.
                        if (subData.Count > 0)
                        {
                            Parallel.ForEach(subData, new ParallelOptions() { MaxDegreeOfParallelism = subData.Count }, rec =>
                                {
                                    if (rec.Description.Length == 0 && rec.ImageLinks.Count == 0)
                                    {
                                        this._search.GetProductDetails( ref rec);
                                    }
                                });
                        }
                    });

                    // Interlocked keeps the counter consistent when several subcategory bodies
                    // finish at the same time.
                    Interlocked.Increment(ref index);
                    worker.ReportProgress((int)(100.0 * index / max));
                });
            }
        }

        /// <summary>
        /// BackgroundWorker raises this through the starting thread's synchronization context, so
        /// OnProgressChanged subscribers get it there rather than on a pool thread.
        /// </summary>
        private void WorkerFetchAll_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.ProgressChanged(e.ProgressPercentage);
        }


        /// <summary>
        /// Always passes an empty list, so listeners receive only the end signal and any error
        /// message.
        /// </summary>
        private void WorkerFetchAll_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.FetchAllCompleted(new List<Record>(), e.Error != null ? e.Error.Message : string.Empty);
        }




        #region refact
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox Category2;
        private System.Windows.Forms.ComboBox Brand;
        private System.ComponentModel.BackgroundWorker WorkerFetchAll;
        private System.Windows.Forms.ComboBox Category1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Category1 and Category2 both route SelectedIndexChanged to
        /// Category_SelectedIndexChanged. WorkerReportsProgress must be true, or the ReportProgress
        /// calls in DoWork would throw.
        /// </summary>
        private void InitializeComponent()
        {
            this.Category2 = new System.Windows.Forms.ComboBox();
            this.Brand = new System.Windows.Forms.ComboBox();
            this.WorkerFetchAll = new System.ComponentModel.BackgroundWorker();
            this.Category1 = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // Category2
            // 
            this.Category2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.Category2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Category2.Font = new System.Drawing.Font("Pericles", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Category2.FormattingEnabled = true;
            this.Category2.Location = new System.Drawing.Point(257, 2);
            this.Category2.Name = "Category2";
            this.Category2.Size = new System.Drawing.Size(169, 24);
            this.Category2.TabIndex = 12;
            this.Category2.SelectedIndexChanged += new System.EventHandler(this.Category_SelectedIndexChanged);
            // 
            // Brand
            // 
            this.Brand.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.Brand.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Brand.Font = new System.Drawing.Font("MS UI Gothic", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Brand.FormattingEnabled = true;
            this.Brand.Location = new System.Drawing.Point(4, 4);
            this.Brand.Name = "Brand";
            this.Brand.Size = new System.Drawing.Size(120, 21);
            this.Brand.TabIndex = 13;
            this.Brand.SelectedIndexChanged += new System.EventHandler(this.Brand_SelectedIndexChanged);
            // 
            // WorkerFetchAll
            // 
            this.WorkerFetchAll.WorkerReportsProgress = true;
            this.WorkerFetchAll.DoWork += new System.ComponentModel.DoWorkEventHandler(this.WorkerFetchAll_DoWork);
            this.WorkerFetchAll.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.WorkerFetchAll_ProgressChanged);
            this.WorkerFetchAll.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.WorkerFetchAll_RunWorkerCompleted);
            // 
            // Category1
            // 
            this.Category1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.Category1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Category1.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Category1.FormattingEnabled = true;
            this.Category1.Location = new System.Drawing.Point(130, 6);
            this.Category1.Name = "Category1";
            this.Category1.Size = new System.Drawing.Size(120, 19);
            this.Category1.TabIndex = 14;
            this.Category1.SelectedIndexChanged += new System.EventHandler(this.Category_SelectedIndexChanged);
            // 
            // BrandCategory3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Category1);
            this.Controls.Add(this.Brand);
            this.Controls.Add(this.Category2);
            this.Name = "BrandCategory3";
            this.Size = new System.Drawing.Size(431, 29);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
