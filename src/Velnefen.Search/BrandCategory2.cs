/*
 * Shows a two-level list of site categories in two combo boxes and runs an ISearch against the
 * chosen entry. Setting Data fills the Brand list and selects its first item, which in turn fills
 * Category; picking a category raises OnSelectedChanged with that sub-category's url.
 * FetchSelectedBrandCategory starts one asynchronous search and collects products until progress
 * reaches 100, then raises OnFetchCompleted. FetchAll and FetchBranch give a list of categories to
 * a BackgroundWorker, which writes one CSV per top-level entry and reports its progress through
 * OnProgressChanged. MySearch must be set before any fetch.
 */
using System.Diagnostics;
using System.Web;
using System.Web.UI.WebControls;
using Velnefen.Scrape;
using System.Threading.Tasks;
using Velnefen.IO;
using System.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using Velnefen.Search;
namespace Velnefen{
namespace Search{
	public partial class BrandCategory2:UserControl{
		private delegate void SetDelegate();
		#region "Event"
			private event EventHandler FetchCompletedEvent;
			private event EventHandler FetchAllCompletedEvent;
			private SelectedChangedEventHandler SelectedChangedEvent;
			private ISearch _search;
		public BrandCategory2():base(){
			this.InitializeComponent();
		}
		public ISearch MySearch{set{_search=value;}}
		/// <summary>
		/// True only when both boxes have a selection and both the chosen entry and its chosen
		/// sub-entry are non-null.
		/// </summary>
		public bool isFixed{
			get{
				if((Brand.SelectedIndex!=-1)&&(this.Category.SelectedIndex!=-1))
					return((data[Brand.SelectedIndex]!=null)&&(data[Brand.SelectedIndex].SubCategory[this.Category.SelectedIndex]!=null));
				else
					return false;
			}
		}
		public delegate void ProgressChangedEventHandler(object sender,int percentage);
		private ProgressChangedEventHandler ProgressChangedEvent;
		public event ProgressChangedEventHandler OnProgressChanged{
			add{ProgressChangedEvent+=value;}
			remove{ProgressChangedEvent-=value;}
		}
		protected void ProgressChanged(int percentage){
			if(ProgressChangedEvent!=null)
				ProgressChangedEvent(this,percentage);
		}
		public string SelectedBrand{get{return (string)Brand.SelectedItem;}}
		public string SelectedCategory{get{return (string)this.Category.SelectedItem;}}
		public delegate void SelectedChangedEventHandler(object sender,BrandCategoryChangedEventArg e);
		public event SelectedChangedEventHandler OnSelectedChanged{
			add{SelectedChangedEvent+=value;}
			remove{SelectedChangedEvent-=value;}
		}
		protected void SelectedChanged(BrandCategoryChangedEventArg e){
			if(SelectedChangedEvent!=null)
				SelectedChangedEvent(this,e);
		}
		public event EventHandler OnFetchCompleted{
			add{FetchCompletedEvent+=value;}
			remove{FetchCompletedEvent-=value;}
		}
		protected void FetchCompleted(List<Record> data){
			if(FetchCompletedEvent!=null){
				SearchEventArgs e1=new SearchEventArgs();
				e1.DataSet=data;
				this.FetchCompletedEvent(this,e1);
			}
		}
		public event EventHandler OnFetchAllCompleted{
			add{FetchAllCompletedEvent+=value;}
			remove{FetchAllCompletedEvent-=value;}
		}
		protected void FetchAllCompleted(List<Record> data,string error=""){
			if(FetchAllCompletedEvent!=null){
				SearchEventArgs e1=new SearchEventArgs();
				e1.DataSet=data;
				e1.ErrMsg=error;
				this.FetchAllCompletedEvent(this,e1);
			}
		}
		#endregion
		#region "Var"
		private SiteCategories data=new SiteCategories();
		List<Record> _list=new List<Record>();
		#endregion
		public SiteCategories Data{
			set{
				data=value;
				Reload();
			}
		}
		/// <summary>
		/// Setting SelectedIndex to 0 fires Brand_SelectedIndexChanged, which fills Category. With
		/// empty data nothing is selected and Category stays empty.
		/// </summary>
		private void Reload(){
			Brand.Items.Clear();
			this.Category.Items.Clear();
			foreach(SiteCategory pair in data)
				Brand.Items.Add(pair["name"]);
			if(Brand.Items.Count>0)
				Brand.SelectedIndex=0;
		}
		private void Brand_SelectedIndexChanged(object sender,EventArgs e){
			SiteCategory sc=data[Brand.SelectedIndex];
			this.Category.Items.Clear();
			if(sc!=null){
				if(sc.SubCategory.Count>0){
					int len=0;
					foreach(SiteCategory pair in sc.SubCategory)
					{
						Category.Items.Add(pair["name"]);
						len=Math.Max(len,TextRenderer.MeasureText(pair["name"],Category.Font).Width);
					}
					// The width is the widest measured name, plus room for a scrollbar when the
					// list scrolls. For example, a widest name of 120px with 12 items,
					// MaxDropDownItems of 8 and a 17px scrollbar gives 137.
					Category.DropDownWidth=len+((Category.Items.Count>Category.MaxDropDownItems)?SystemInformation.VerticalScrollBarWidth:0);
				}
			}
		}
		/// <summary>
		/// Reports the url of the selected sub-entry of the current brand, with BrandChanged set to
		/// false.
		/// </summary>
		private void Category_SelectedIndexChanged(object sender,EventArgs e){
			BrandCategoryChangedEventArg be=new BrandCategoryChangedEventArg();
			be.BrandChanged=false;
			be.Url=data[Brand.SelectedIndex].SubCategory[this.Category.SelectedIndex]["url"];
			this.SelectedChanged(be);
		}
		/// <summary>
		/// Handlers are attached before DoAsync so that early progress is caught. If DoAsync
		/// refuses, they are detached again. If it starts, _list is cleared for the new results.
		/// </summary>
		public void FetchSelectedBrandCategory(){
			SiteCategory sc=data[Brand.SelectedIndex];
			_search.OnProgressChanged+=search_OnProgressChanged;
			_search.Status.PropertyChanged+=Status_PropertyChanged;
			if(_search.DoAsync(new Condition(){Category=sc.SubCategory[this.Category.SelectedIndex]["url"]})){
				_list.Clear();}
			else{
				_search.OnProgressChanged-=search_OnProgressChanged;
				_search.Status.PropertyChanged-=Status_PropertyChanged;}
		}
		/// <summary>
		/// The percentage is collected products over the expected Count when Count is known,
		/// otherwise the search's own Progress. For example, 30 of 120 gives 25. Any exception in
		/// here is swallowed.
		/// </summary>
		private void search_OnProgressChanged(object sender,EventArgs e)
		{
			ISearch sc=(ISearch)sender;
			SearchEventArgs e1=(SearchEventArgs)e;
			try{
				if(e1.Product!=null)
					_list.Add(e1.Product);
				if(e1.Count!=0)
					ProgressChanged((int)(100.0*_list.Count/e1.Count));
				else
					ProgressChanged((int)e1.Progress);
				// At 100 both handlers are detached, so the next fetch does not subscribe twice,
				// and the collected list is passed on.
				if((int)e1.Progress==100)
				{
					ProgressChanged(100);
					sc.OnProgressChanged-=search_OnProgressChanged;
					_search.Status.PropertyChanged-=Status_PropertyChanged;
					FetchCompleted(_list);
				}
			}
			catch(Exception){}
		}
		private void Status_PropertyChanged(object sender,PropertyChangedEventArgs e)
		{
			SearchStatus sc=(SearchStatus)sender;
			switch(sc.Value){
				default:break;
			}
		}

		public void FetchAll(){
			if(!WorkerFetchAll.IsBusy)
				WorkerFetchAll.RunWorkerAsync(data);
		}
		/// <summary>
		/// Wraps only the current brand in a one-element list. The call is ignored while the worker
		/// is busy.
		/// </summary>
		public void FetchBranch(){
			List<SiteCategory> ls=new List<SiteCategory>();
			ls.Add(data[Brand.SelectedIndex]);
			if(!WorkerFetchAll.IsBusy)
				WorkerFetchAll.RunWorkerAsync(ls);
		}
		/// <summary>
		/// max is the total number of sub-categories across all entries, and progress moves once
		/// per finished sub-category. For example, entries with 3 and 5 sub-categories give max 8,
		/// and 2 finished gives 25%.
		/// </summary>
		private void WorkerFetchAll_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			List<SiteCategory> ls=e.Argument as List<SiteCategory>;
			int max=0;
			foreach(SiteCategory pair in ls)
				max+=pair.SubCategory.Count;
			worker.ReportProgress(0);
			int index=0;
			foreach(SiteCategory pair in ls){
				// One CSV per top-level entry, named after it, with RecordColumn as its header
				// row.
				CSV _csv = new CSV(_search.RecordColumn.Count, 0, pair["name"] + ".csv", true);
				_csv.Add(_search.RecordColumn.ToArray(), null, false);
				// Writes the extended info of each product the search reports as a row. It is
				// detached once this entry's loop ends.
				EventHandler eventHandler = new EventHandler(delegate(object o, EventArgs e1) {
					SearchEventArgs se = (e1 as SearchEventArgs);
					if (se.Product != null)
					{
						Record rec = se.Product;
						IDictionary<string, string> list;
						rec.GetExtendedInfo(out list);
						_csv.Add(list.Values.ToArray(), null, false);
					}
				});
				_search.OnProgressChanged += eventHandler;
				
				// Runs up to 8 sub-categories at once, and at least 1.
				Parallel.ForEach(pair.SubCategory,
					new ParallelOptions() { MaxDegreeOfParallelism = Math.Max(1, Math.Min(pair.SubCategory.Count, 8)) },
					(category, loopState) =>
					{
						/* for parallel */
						List<string> urls = new List<string>();
						// A sub-category with children is searched through each child's url,
						// otherwise through its own url.
						if (category.SubCategory.Count > 0)
						{
							urls.AddRange(
								category.SubCategory.Select(item => item["url"]).ToArray()
								);
						}
						else
							urls.Add(category["url"]);
						Parallel.ForEach(
							urls,
							new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(pair.SubCategory.Count, 8) },
							(url) =>
							{
								/* for parallel */
								List<Record> reclist = this._search.Do(new Condition() { Category = url });
								Trace.WriteLine(String.Format("{0}[{1}]:{2}個 URL:[{3}]"
									, pair["name"]
									, category["name"]
									, reclist.Count
									, url
									));
								if (reclist.Count > 0)
								{
									// Details are fetched only for records that have neither a
									// description nor images.
									Parallel.ForEach(reclist,
										new ParallelOptions() { MaxDegreeOfParallelism = reclist.Count },
										(rec) =>
										{
											/* for parallel */
											if ((rec.Description.Length == 0) && (rec.ImageLinks.Count == 0))
											{
												this._search.GetProductDetails(ref rec);
											}
										}
									);
								}
							}
						);
						// Interlocked because sub-categories finish on different threads.
						Interlocked.Increment(ref index);
						worker.ReportProgress((int)(100.0 * index / max));
					}
				);
				_search.OnProgressChanged -= eventHandler;
			}
		}
		/// <summary>
		/// ReportProgress raises this handler on the thread that started the worker, so listeners
		/// get progress there.
		/// </summary>
		private void WorkerFetchAll_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressChanged(e.ProgressPercentage);
		}
		private void WorkerFetchAll_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Always passes an empty list. The message is the worker's exception text, or empty on
			// success.
			FetchAllCompleted(new List<Record>(),e.Error!=null?e.Error.Message:string.Empty);
		}
	}
}}
