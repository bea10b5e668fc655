/*
 * Provides a base for site scrapers. It holds the category lists, the search status, a
 * cancellation flag and throttling settings, and declares the ISearch entry points as virtual
 * methods whose base bodies only log and return neutral values. The constructor reads the static
 * ExtractSpeed once to set the parallelism and the pause used after each progress report. Derived
 * searches report through the ProgressChanged overloads, which raise OnProgressChanged and then
 * sleep. Categories are saved and loaded through IXmlSerializable, with _Category index 0 holding
 * main categories and index 1 subcategories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using Velnefen.Diagnostics;
using Velnefen.Net;

namespace Velnefen.Search
{
	[System.Xml.Serialization.XmlRootAttribute("Search", IsNullable=false)]
	public class Search : ISearch, System.Xml.Serialization.IXmlSerializable
	{
		#region Member Field and Default Constructor
		public static Speed		ExtractSpeed = Speed.Car;
		private        NationCulture _culture = null;

		static public bool     ShowProgressBarInTaskBar = false;
		private EventHandler   _progressChangedHandler = null;
		/// <summary>
		/// volatile so that a Stop call from another thread is seen by loops reading
		/// IsStopRequested without a lock.
		/// </summary>
		private volatile bool wholeCancelRequested = false;
		
		/// <summary>
		/// asmttl must stay above TempPath because static field initializers run in text order and
		/// TempPath reads its Title. TempPath is writable, but its folder is created only once, in
		/// the static constructor, for the value it holds then.
		/// </summary>
		private static readonly    AssemblyTitleAttribute asmttl =  (AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
		public static string   TempPath = System.IO.Path.GetTempPath() + asmttl.Title + "\\";
		public static readonly string   Urlregex = @"http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?";
		protected static readonly Velnefen.IO.Ini _setting = new Velnefen.IO.Ini("./setting.ini");

		/// <summary>
		/// _Category is a list of levels: index 0 feeds MainCategories and index 1 SubCategories,
		/// and later entries are not read by those properties.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Category")]
		protected List<SiteCategory[]> _Category = new List<SiteCategory[]>();
		protected List<SiteCategory[]> _FeaturedCategory = new List<SiteCategory[]>();
		private SearchStatus	       _status = new SearchStatus() { Value = SearchStats.Idle };
		protected object         _myLock = new object();
		/// <summary>
		/// The defaults of 64 and 1.0 second remain only for Speed.Light, which the constructor
		/// switch leaves unchanged.
		/// </summary>
		private int                     maxDegreeOfParallelism = 64;
		private double                  restTime = 1.0;
		protected Velnefen.Net.HtmlDoc   htmldoc = new Velnefen.Net.HtmlDoc(-1);

		private DoubleCheck      _doubleCheckFunc = null;
		private string           _site = string.Empty;
		private string           _xmlName = string.Empty;
		private string           _encoding = "UTF-8";
		private Nation           _area = Nation.Japan;
		protected List<String> _header = new List<String>();
		/// <summary>
		/// 類別(含子節點)Node
		/// </summary>
		protected XmlDocument _CategoryNodeDoc = new XmlDocument();
		private string           _error = string.Empty;
		#endregion
		/// <summary>
		/// 初始類別(含子節點)XML
		/// </summary>
		public Search()
		{
			wholeCancelRequested = false;
			var declaration = _CategoryNodeDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
			_CategoryNodeDoc.AppendChild(declaration);

			// ExtractSpeed is static but read here per instance, so changing it affects only
			// searches created afterwards; restTime is the pause in seconds exposed as WaitTime.
			switch (ExtractSpeed)
			{
				
				case Speed.Tortoise:
					MaxDegreeOfParallelism = 1;
					restTime = 5.0;																				// call the web port 1 times/5 seconds
					break;
				case Speed.Rabbit:
					MaxDegreeOfParallelism = 2;
					restTime = 1.0;																				// call the web port 2 times/1 seconds
					break;
				case Speed.Horse:
					MaxDegreeOfParallelism = 2;
					restTime = 0.5;																				// call the web port 2 times/0.5 seconds
					break;
				case Speed.Panther:
					MaxDegreeOfParallelism = 2;
					restTime = 0.1;																				// call the web port 2 times/0.1 seconds
					break;
				case Speed.Car:
					MaxDegreeOfParallelism = 4;
					restTime = 0.0;																				// call the web port 4 times/0.0 seconds
					break;
				case Speed.Plan:
					MaxDegreeOfParallelism = 8;
					restTime = 0.0;																				// call the web port 8 times/0.0 seconds
					break;
				case Speed.Rocket:
					MaxDegreeOfParallelism = 12;
					restTime = 0.0;																				// call the web port 12 times/0.0 seconds
					break;
				case Speed.SpaceShip:
					MaxDegreeOfParallelism = 16;
					restTime = 0.0;																				// call the web port 16 times/0.0 seconds
					break;
				case Speed.Light:
					break;
			}
		}

		/// <summary>
		/// A call with no arguments binds to the parameterless constructor, so this body runs only
		/// when an argument, possibly null, is passed; the parameterless constructor always runs
		/// first.
		/// </summary>
		public Search(DoubleCheck dc = null) : this()
		{
			DoubleCheckFunc = dc;
		}


		/// <summary>
		/// A static constructor is used to initialize any static data, or to 
		/// perform a particular action that needs performed once only. 
		/// It is called automatically before the first instance is created 
		/// or any static members are referenced.
		/// </summary>
		static Search()
		{
			// TempPath already holds its initialized value here, since static field initializers
			// run before the static constructor body.
			if(!Directory.Exists(TempPath)) 
			{
				Directory.CreateDirectory(TempPath);
			}
			if (ShowProgressBarInTaskBar)
			{
				Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance.SetProgressState(Microsoft.WindowsAPICodePack.Taskbar.TaskbarProgressBarState.Normal);
			}
		}

		#region Common Event in Search Engine
		public static Object ParseJScriptGetValue(String valueName, String nodetype)
		{
			return null;
		}

		/// <summary>
		/// Usable as a Comparison for List.Sort; it orders categories by their name entry.
		/// </summary>
		protected int CompareByCategoryName(SiteCategory x, SiteCategory y)
		{
			return x["name"].CompareTo(y["name"]);
		}
		private event EventHandler ProgressChangedEvent
		{
            add
            {
				EventHandler old;
				EventHandler comp;
				do
				{
					// Lock-free subscribe: read the current delegate, build the combined one, and
					// store it only if the field still holds what was read; if another thread
					// changed it meanwhile, retry so that no handler is lost. Removal works the
					// same way with Delegate.Remove.
					old = _progressChangedHandler;
					var nw = (EventHandler)Delegate.Combine(old, value);
            		comp = System.Threading.Interlocked.CompareExchange(ref _progressChangedHandler, nw, old);
				} while (comp != old);
			}
            remove
            {
				EventHandler old;
				EventHandler comp;
				do
				{
					old = _progressChangedHandler;
					var nw = (EventHandler)Delegate.Remove(old, value);
					comp = System.Threading.Interlocked.CompareExchange(ref _progressChangedHandler, nw, old);
				} while (comp != old);
			}
		}
		/// <summary>
		/// Handlers run synchronously on whatever thread calls ProgressChanged.
		/// </summary>
		public event EventHandler OnProgressChanged
		{
            add { ProgressChangedEvent += value; }
            remove { ProgressChangedEvent -= value; }
		}
		protected void ProgressChanged(double percentage, Record rec = null) {
			// The sleep sits inside this check, so WaitTime throttling happens only while a
			// handler is subscribed. Example: Speed.Tortoise sets WaitTime to 5.0, so each report
			// pauses 5000 ms.
			if (_progressChangedHandler != null) {
				//
				// 因為有可能會動用UI Component，所以需要Underlying System.
				//             
				_progressChangedHandler?.Invoke(this, new SearchEventArgs { Progress = percentage, Product = rec });
				if (ShowProgressBarInTaskBar)
				{
					// percentage is truncated to int against a maximum of 100, so it is read on a
					// 0 to 100 scale; 42.9 shows as 42.
					Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance.SetProgressValue((int)percentage, 100);
				}
				if (WaitTime > 0.0) {
					System.Threading.Thread.Sleep((Int32)(WaitTime * 1000.0));	// 加上 Timeout delay
				}
			}
		}
		/// <summary>
		/// Same as the double overload, but it sets Count instead of Progress and leaves the
		/// taskbar alone.
		/// </summary>
		protected void ProgressChanged(int total, Record rec = null) {
			if (_progressChangedHandler != null) {
				//
				// 因為有可能會動用UI Component，所以需要Underlying System.
				//             
				_progressChangedHandler?.Invoke(this, new SearchEventArgs { Count = total, Product = rec });
				if (WaitTime > 0.0) {
					System.Threading.Thread.Sleep((Int32)(WaitTime * 1000.0));	// 加上 Timeout delay
				}
			}
		}
		protected void ProgressChanged(SearchEventArgs ev) {
			if (_progressChangedHandler != null) {
				//
				// 因為有可能會動用UI Component，所以需要Underlying System.
				//             
				_progressChangedHandler?.Invoke(this, ev);
				if (WaitTime > 0.0) {
					System.Threading.Thread.Sleep((Int32)(WaitTime * 1000.0));	// 加上 Timeout delay
				}
			}
		}
		#endregion
		public virtual List<Record> Scrap(SiteCategory category)
		{
			// Passes the category's url entry with no practical limit; the base Do returns null,
			// so Scrap does too unless Do is overridden.
			return Do(new Condition { Category = category["url"], Limit = int.MaxValue });
		}

		protected void NewRequst()
		{
			// Clears an earlier Stop so that a new run is not cancelled at once.
			wholeCancelRequested = false;
		}

		#region ISearch Members
		public void Stop() {
			wholeCancelRequested = true;
		}
		public bool IsStopRequested {
			get { return wholeCancelRequested; }
			protected set { wholeCancelRequested = value; }
		}

		/// <summary>
		/// 放置API回傳的訊息
		/// </summary>
		public string LastErrorMsg {
			get { return _error; }
			protected set { _error = value; }
		}
		public List<String> RecordColumn {
			get { return _header;
			}
		}
		public virtual string GetSearchingUrl(string keywords){
			return string.Empty;
		}
		public virtual SiteCategories Division(Provider provider, Action<double> report)
		{
			return null;
		}
		public virtual SiteCategories Division(string keywords, Action<double> report)
		{
			return null;
		}
			
		/// <summary>
		/// 依本身設定條件返回前X產品記錄
		/// </summary>
		public virtual List<Record>	TopX(List<string> keywords, int X) {
			return Do(new Condition{ Keys = keywords, Status = CondStatus.CondKeys, Limit = X }); }
			
		/// <summary>
		/// Implment API first
		/// </summary>
		/// <param name="condition">the specific condition key</param>
		/// <returns>MAX limited value</returns>
		public virtual int ConditionLimitedValue(string condition) {
			// This and the base API methods below only write a debug line and return a neutral
			// value (0, null, false or an empty list), so a search that does not override them
			// yields empty results.
			Debug.WriteLine("<<<<<<<<Implement Api first!>>>>>>>>");
			new NotImplementedException();
			return 0; }

		/// <summary>
		/// 依本身設定條件(ex. 價格、評論)在已知的類別範圍中收集商品
		/// </summary>
		public virtual List<Record> Do(Condition cond) {
			Debug.WriteLine("<<<<<<<<Implement Api first!>>>>>>>>");
			new NotImplementedException();
			return null; }
		public virtual int Do(Condition cond, ref List<string> pages) {
			Debug.WriteLine("<<<<<<<<Implement Api first!>>>>>>>>");
			new NotImplementedException();
			return 0; }
		public virtual bool DoAsync(Condition cond) {
			Debug.WriteLine("<<<<<<<<Implement Api first!>>>>>>>>");
			new NotImplementedException();
			return false; }
		public virtual int GetResultNum(Object obj) {
			Debug.WriteLine("<<<<<<<<Implement Api first!>>>>>>>>");
			new NotImplementedException();
			return 0; }

		public virtual IEnumerable<string> GetScappableUrls(string url) {
			Debug.WriteLine("<<<<<<<<Implement Api first!>>>>>>>>");
			new NotImplementedException();
			return new List<string>();
		}
		public virtual bool LoadCategory() {
			Debug.WriteLine("<<<<<<<<Implement Api first!>>>>>>>>");
			new NotImplementedException();
			return false; }
		public virtual bool LoadFeaturedCategory(Condition cond) {
			Debug.WriteLine("<<<<<<<<Implement Api first!>>>>>>>>");
			new NotImplementedException();
			return false;
		}

		/// <summary>
		/// 抓ProductUrl, 利用ProductUrl再去取得DoubleCheck使用的產品詳細資料.
		/// </summary>
		/// <param name="prod"></param>
		/// <returns>ProductDetails or ProductsDetails or null</returns>
		
		public virtual bool GetProductDetails(ref Record prod)
		{
			// Forwards to the record's own RefreshDetails; ref lets an override replace the Record
			// instance itself.
			return prod.RefreshDetails();
		}

		#endregion
		#region 
		[System.Xml.Serialization.XmlAttribute("Site")]
		public virtual string Site { 
			get { return _site; }
			protected set { _site = value;
			}
		}
		public virtual string Host{
			get{
				// Site must hold an absolute URI before Host is read; with the default empty
				// string the Uri constructor throws.
				return new Uri(_site).Host;
			}
		}
		[System.Xml.Serialization.XmlAttribute("MainCategories")]
		public SiteCategories MainCategories { 
			get {
				// Each call builds a fresh SiteCategories, so adding to the result does not change
				// _Category; a missing or null level yields an empty collection.
				SiteCategories categories = new SiteCategories();
				if (_Category.Count > 0 && _Category[0] != null)
					foreach (SiteCategory c in _Category[0])
						categories.Add(c);
				return categories;
			}
		}
		[System.Xml.Serialization.XmlAttribute("FeaturedCategories")]
		public SiteCategories FeaturedCategories { 
			get {
				SiteCategories categories = new SiteCategories();
				if (_FeaturedCategory.Count > 0 && _FeaturedCategory[0] != null)
					foreach (SiteCategory c in _FeaturedCategory[0])
						categories.Add(c);
				return categories;
			}
		}
		[System.Xml.Serialization.XmlAttribute("SubCategories")]
		public SiteCategories SubCategories { 
			get {
					SiteCategories categories = new SiteCategories();
					if (_Category.Count > 1 && _Category[1] != null)
						foreach (SiteCategory c in _Category[1])
							categories.Add(c);
					return categories;
			}
		}

		public virtual Nation Area {
			get { return _area; }
			protected set { 
				_area = value;
				// Culture stays null until Area is assigned through this setter, even though _area
				// starts as Japan.
				_culture = new NationCulture(_area);
			}
		}
		public NationCulture Culture {
			get { return _culture; }
		}

		public string Encoding {
			get { return _encoding; }
			protected set {
				_encoding = value;
			}
		}

		public string Xml {
			get { return _xmlName; }
			protected set { _xmlName = value;
			}
		}

		public SearchStatus Status
		{
			get {
				// Reads and writes of the reference are serialized on _myLock.
				lock (_myLock)
				{
					return _status;
				}
			}
			protected set {
				lock (_myLock)
				{
					_status = value;
				}
			}
		}

		public double WaitTime { 
			get { return restTime; }
		}

		public int MaxDegreeOfParallelism {
			get { return maxDegreeOfParallelism; }
			protected set { maxDegreeOfParallelism = value; }
		}
		#endregion
		#region Public Helpers Function
		/// <summary>
		/// 繼承其他站台的商品分類
		/// </summary>
		/// <param name="s"></param>
		public void CategoryImport(Search s) {
			// Appends the other search's main and subcategories as two new levels; they show
			// through MainCategories and SubCategories only when _Category was empty before, since
			// those properties read indices 0 and 1.
			List<SiteCategory> list = new List<SiteCategory>();
			foreach (SiteCategory c in s.MainCategories) {
				list.Add(c);
			}
			_Category.Add(list.ToArray());
			List<SiteCategory> list1 = new List<SiteCategory>();
			foreach (SiteCategory c in s.SubCategories) {
				list1.Add(c);
			}
			_Category.Add(list1.ToArray());
		}
		#endregion
		#region XML Specifies
		public System.Xml.Schema.XmlSchema GetSchema() {
			return null;
		}

		public void ReadXml(XmlReader xml) {
			XmlSerializer serial;
			
			// An empty Search element leaves _Category untouched.
			if(xml.IsEmptyElement)
				return;

			// Read 分類資料
			xml.ReadToDescendant("MainCategories");
			// MainCategories must carry a Number attribute; int.Parse throws if it is missing or
			// not an integer.
			int count = int.Parse( xml.GetAttribute("Number"));
			List<SiteCategory> list = new List<SiteCategory>();
			if(count > 0) {
				XmlElement nodes;
				xml.ReadToFollowing("L0");
				// Deserialize consumes one L0 element and leaves the reader on the next node, so
				// the loop continues while consecutive siblings are L0 elements.
				do {
					serial = new XmlSerializer(typeof(XmlElement));
					nodes = serial.Deserialize(xml) as XmlElement;
					list.Add(new SiteCategory(nodes));
				} while (xml.Name.Equals("L0"));
			}
			// Both levels are always appended, even when empty, so on a fresh instance indices 0
			// and 1 line up with MainCategories and SubCategories.
			_Category.Add(list.ToArray());
			
			List<SiteCategory> list1 = new List<SiteCategory>();
			xml.ReadToNextSibling("SubCategories");
			xml.MoveToElement();
			count = int.Parse( xml.GetAttribute("Number") ?? "0");	// no SubCategories when there are no main categories
			// Mirrors WriteXml, which writes SubCategories only when main categories exist.
			if(MainCategories.Count() > 0 && count > 0) {
				XmlElement nodes;
				xml.ReadToFollowing("L0");
				do {
					serial = new XmlSerializer(typeof(XmlElement));
					nodes =  serial.Deserialize(xml) as XmlElement;
					list1.Add(new SiteCategory(nodes));
				} while (xml.Name.Equals("L0"));
			}
			_Category.Add(list1.ToArray());
		}

		public void WriteXml(XmlWriter xml) {
			// Site is written as its own element ahead of the categories, and each category is
			// serialized with a serializer for its runtime type.
			xml.WriteStartElement("Site");
			xml.WriteAttributeString("Url", Site);
			xml.WriteEndElement();
			
			xml.WriteStartElement("MainCategories");
			xml.WriteAttributeString("Number", MainCategories.Count().ToString());
			foreach (SiteCategory c in MainCategories) {
				XmlSerializer serial = new XmlSerializer(c.GetType());
				serial.Serialize(xml, c);
			}
			xml.WriteEndElement();
			
			if (MainCategories.Count() > 0 && SubCategories != null) {
				xml.WriteStartElement("SubCategories");
				xml.WriteAttributeString("Number", SubCategories.Count().ToString());
				if (SubCategories.Count() > 0)
					foreach (SiteCategory c in SubCategories) {
						XmlSerializer serial = new XmlSerializer(c.GetType());
						serial.Serialize(xml, c);
					}
				xml.WriteEndElement();
			}
		}
		/// <summary>
		/// 抓分類名稱後方的件數
		/// </summary>
		/// <param name="category"></param>
		/// <returns></returns>
		protected string GetCategoryCount(ref string category, string newPatten = @"\([0-9,\.]*\)")
		{
			// Example: "Chairs (1,234)" matches "(1,234)", category becomes "Chairs " with its
			// trailing space, all non-digits are stripped to give "1234", and that is returned;
			// "(12.5)" gives "125". No match, zero, or a number too large for int returns "".
			int num = 0;			// avoid a neggative number
			try
			{
				category = HtmlDoc.Decode(category);
				Regex keepRegex = new Regex(newPatten);
				Match m = keepRegex.Match(category);
				if (m.Success == true)
				{
					category = category.Replace(m.Value, "");
					MatchCollection mc = new Regex(@"[^0-9]").Matches(m.Value);
					string tmp = m.Value;
					foreach( Match a in mc) {
						tmp = tmp.Replace(a.Value, "");
					}
					int.TryParse(tmp, out num);
				} 
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}

			if (num <= 0) {
				return "";
			}
			else {
				return num.ToString();
			}
		}

		protected bool isUrl(String value) {
			Boolean isURL = false;
			try		//check valid URL when there is still useful.
			{
				// Any string the Uri constructor rejects yields false; otherwise the result is
				// whether it parsed as an absolute URI.
				Uri purl = new Uri(value);
				isURL = purl.IsAbsoluteUri;
			} 
			catch{}
			return isURL;
		}

		public void CategoryExportXml(String name) {
			// Serializing typeof(Search) calls WriteXml inside a root Search element;
			// FileMode.Create overwrites an existing file, and finally closes it even when
			// serialization fails.
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Search));
			FileStream fs = new FileStream(name, FileMode.Create);
			try {
				serializer.Serialize(fs, this);
			}
			finally {
				fs.Close();
			}
		}
		public void SetHeader(List<string> headers)
		{
			// Keeps the caller's list itself, so RecordColumn and any later changes the caller
			// makes share one instance.
			_header = headers;
		}
		public DoubleCheck DoubleCheckFunc { 
			get { return _doubleCheckFunc; } 
			set { _doubleCheckFunc = value; }
		}
		#endregion
		/// <summary>
		/// Signature for DoubleCheckFunc: a caller-supplied test that takes a Record and returns a
		/// bool.
		/// </summary>
		public delegate bool DoubleCheck(Record record);
	}
}
