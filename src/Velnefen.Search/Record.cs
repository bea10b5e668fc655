/*
 * Models one product found by a search engine, and keeps a collection of such products that
 * announces each new one through an event. Record holds identifiers keyed by Code, descriptive
 * fields, images, offers and a ProviderSummary; derived classes fill these by overriding GetBrief,
 * GetDetails and RefreshDetails. Records maps each Record to a flag that stays false until the
 * new-record event has been raised for it. Instances built with the timer are registered in a
 * shared static list; one timer walks that list every second, raising the event for a batch of
 * pending records and disposing each afterwards, and Add, lookups and the timer all lock that
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Velnefen.Search;
using Velnefen.Net;
using Velnefen.Diagnostics;
using System.IO;
using System.Xml;
using HtmlAgilityPack;

namespace Velnefen.Search
{
    [Serializable]
    public class Record : IRecord, IDisposable
    {
        /// <summary>
        /// Empties the collections the record owns, then, under a lock shared by every Record,
        /// checks the managed heap size; above 500 MiB it forces a generation-0 collection and logs
        /// the sizes before and after. Any exception is only logged, so Dispose does not throw to
        /// its caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _imageUri.Clear();
                _shops.Clear();
                _info.Clear();
                _thumbnailUri.Clear();
                _features.Clear();
                lock (myLock)
                {                    
                    long Freememory = GC.GetTotalMemory(false);
                    if (Freememory > 500 * 1024 * 1024)
                    {
                        GC.Collect(0);
                        GC.WaitForPendingFinalizers();
                        Debug.WriteLine(String.Format("Effect of GC collection:{0:N0}->{1:N0}",
                                                          Freememory, GC.GetTotalMemory(true)));
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }       
        }

        static object myLock = new object();
        protected HtmlDoc htmldoc = new HtmlDoc(-1);

        /// <summary>
        /// Starts with an empty string for each of these five codes; the lookups in Records treat
        /// an empty value as no identifier.
        /// </summary>
        protected IDictionary<Code, string> _id = new Dictionary<Code, string>(){ 
                                            { Code.ASIN,string.Empty },
                                            { Code.ISBN,string.Empty },
                                            { Code.EAN, string.Empty},
                                            { Code.UPC, string.Empty },
                                            { Code.OTHER, string.Empty }};
        protected string _rank = string.Empty;
        protected string _weight = string.Empty;
        protected string _brand = string.Empty;
        protected string _name = string.Empty;
        protected string _link = string.Empty;
        protected string _price = string.Empty;
        protected string _by = string.Empty;
        protected string _platform = string.Empty;
        protected string _model = string.Empty;
        protected string _model_number = string.Empty;
        protected string _item_model_number = string.Empty;
        protected string _manufacturer_reference = string.Empty;
        protected string _description = string.Empty;
        protected string _category = string.Empty;
        protected string _associateTag = string.Empty;
        protected string _packageQuantity = string.Empty; 
        protected List<string> _imageUri = new List<string>();
        protected List<string> _thumbnailUri = new List<string>();
        protected List<string> _features = new List<string>();
        protected List<Provider> _shops = new List<Provider>();
        protected ProviderSummary _summary = new ProviderSummary();

        protected string _stock = string.Empty;
        protected string _condition = string.Empty;
        protected IDictionary<string, string> _info = new Dictionary<string, string>();
        /// <summary>
        /// Ten empty slots; Reserve returns this array itself, so callers write into it directly.
        /// </summary>
        protected string[] _reserveInfo = new string[10]{string.Empty,string.Empty,string.Empty,string.Empty,
            string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty};
        protected string _shipping = string.Empty;

        public Record() { }
        /// <summary>
        /// Creates one empty _info entry per column name the engine lists, skipping repeated names;
        /// these keys decide which properties GetExtendedInfo copies.
        /// </summary>
        public Record(ISearch engine)
            : this()
        {
            _engine = engine;
            _info = new Dictionary<string, string>();
            foreach (var columnname in Engine.RecordColumn)
            {
                if (!_info.ContainsKey(columnname))
                    _info.Add(columnname, string.Empty);
            }
        }
        /// <summary>
        /// The URL is stored as given; the Uri property decodes it on each read.
        /// </summary>
        public Record(ISearch engine, string url)
            : this(engine)
        {
            _link = url;
            Velnefen.Diagnostics.Debug.WriteLine(_link, "[Record]");
        }

        public string Rank
        {
            get { return _rank; }
        }
     
        public string Shipping
        {
            get { return _shipping; }
        }

        public string Category
        {
            get { return _category; }
        }
     
        public string[] Reserve
        {
            get { return _reserveInfo; }
        }

        protected ISearch _engine = null;
        public virtual ISearch Engine { get { return _engine; } }

        public virtual IDictionary<Code, string> ID { get { return _id; } }
        public virtual string Brand { get { return _brand; } }
        public virtual string Name { get { return _name; } }
        public virtual string Price { get { return _price; } }
        public virtual string BY { get { return _by; } }
        public virtual string MODEL_NUMBER { get { return _model_number; } }
        public virtual string Model { get { return _model; } }
        public virtual string Item_Model_Number { get { return _item_model_number; } }
        public virtual string Manufacturer_Reference { get { return _manufacturer_reference; } } 
        public virtual string PackageQuantity { get { return _packageQuantity; } }
        /// <summary>
        /// With a tag set, it is appended as an extra query parameter: link "p?q=1" and tag "t=2"
        /// give "p?q=1&amp;t=2". With no tag the raw link is returned.
        /// </summary>
        public virtual string AssociatedUri
        {
            get
            {
                if (_associateTag.Length == 0) return _link;
                else return _link + "&" + _associateTag;
            }
        }
        public virtual string Uri
        {
            get
            {
                return HtmlDoc.Decode(_link);
            }
        }
        public virtual string Stock { get { return _stock; } } 
        public virtual string Description { get { return _description; } }

        public virtual List<string> ImageLinks { get { return _imageUri; } }
        public virtual List<string> ThumbnailLinks { get { return _thumbnailUri; } }
        public virtual List<string> FeatureList { get { return _features; } }
        public virtual List<Provider> ShopList { get { return _shops; } }
        public virtual ProviderSummary Summary { get { return _summary; } }
        public virtual string Weight { get { return _weight; } }
        public virtual string Condition { get { return _condition; } }
        public virtual string Platform { get { return _platform; } }

        /// <summary>
        /// Each of the four converters parses and formats with the current culture and two
        /// decimals; input that does not parse gives "0.00", because TryParse leaves the value at
        /// zero.
        /// </summary>
        protected string Pounds2G(string pounds)
        {
            double dp;
            if (double.TryParse(pounds, out dp))
            {
                dp = dp * 0.453;
                dp = dp / 100.0;
            }
            return string.Format("{0:f2}", dp * 1000);
        }
        protected string Pounds2Kg(string pounds)
        {
            double dp;
            if (double.TryParse(pounds, out dp))
            {
                dp = dp * 0.453;
                dp = dp / 100.0;
            }
            return string.Format("{0:f2}", dp);
        }
        protected string Inch2Mm(string inch)
        {
            double dp;
            if (double.TryParse(inch, out dp))
            {
                dp = dp * 25.4;
                dp = dp / 100.0;
            }
            return string.Format("{0:f2}", dp);
        }
        protected string Inch2Cm(string inch)
        {
            double dp;
            if (double.TryParse(inch, out dp))
            {
                dp = dp * 2.54;
                dp = dp / 100.0;
            }
            return string.Format("{0:f2}", dp);
        }        
        protected void AddShop(Provider p)
        {
            _shops.Add(p);
        }

        /// <summary>
        /// Refreshes each _info entry from the public property of the same name on the runtime
        /// type; a name with no such property, or one that is not a string, keeps its old value.
        /// The keys are copied to a list first, because writing through the indexer while
        /// enumerating the key collection would invalidate the enumerator. The dictionary handed
        /// back is the record's own, and the result is true whenever at least one column exists.
        /// </summary>
        public virtual bool GetExtendedInfo(out IDictionary<string, string> reference)
        {
            foreach (string column in _info.Keys.ToList())
            {
                System.Reflection.PropertyInfo property = this.GetType().GetProperty(column);
                if (property != null && property.PropertyType == typeof(string))
                    _info[column] = (string)property.GetValue(this, null);
            }
            reference = _info;
            if (_info.Count > 0)
                return true;
            else
                return false;
        }

        public virtual void StockShopInfo(string uri, string referer = "")
        { }

        /// <summary>
        /// Base check for overrides: logs the name, link and price and returns false when the name
        /// or link is still empty, true otherwise; the node is not read here.
        /// </summary>
        public virtual bool GetBrief(HtmlNode node)
        {
            if (_name.Length == 0 || _link.Length == 0)
            {
                Velnefen.Diagnostics.Debug.WriteLine("[GetBrief:_name]" + _name);
                Velnefen.Diagnostics.Debug.WriteLine("[GetBrief:_link]" + _link);
                Velnefen.Diagnostics.Debug.WriteLine("[GetBrief:_price]" + _price);
                return false;
            }
            else return true;
        }

        public virtual bool GetBrief(XmlNode node)
        {
            if (_name.Length == 0 || _link.Length == 0)
            {
                Velnefen.Diagnostics.Debug.WriteLine("[GetBrief:_name]" + _name);
                Velnefen.Diagnostics.Debug.WriteLine("[GetBrief:_link]" + _link);
                Velnefen.Diagnostics.Debug.WriteLine("[GetBrief:_price]" + _price);
                return false;
            }
            return false;
        }

        public virtual bool GetDetails(System.Uri uri)
        {
            Debug.WriteLine("<<<<<<<<Implement Api first!>>>>>>>>");
            return false;
        }
        public virtual bool RefreshDetails()
        {
            Debug.WriteLine(_link, "[Debug:RefreshDetails]");
            return false;
        }
        /// <summary>
        /// Downloads the image to localPath through htmldoc and, on success, adds the URL to
        /// ImageLinks unless it is already listed.
        /// </summary>
        public bool GetImage(string url, string localPath = "./test.jpg")
        {
            var success = htmldoc.GetImage(url, localPath);
            if (success && !_imageUri.Contains(url))
                _imageUri.Add(url);
            return success;
        }
    }   

    /// <summary>
    /// Two records are equal when their identifiers for CompareItem are equal strings; the hash
    /// uses the same value, so it agrees with Equals.
    /// </summary>
    class RecordEqualityComparer : IEqualityComparer<Record>
    {
        Code _compareItem;
        public Code CompareItem { get { return _compareItem; } set { _compareItem = value; } }
        public bool Equals(Record b1, Record b2)
        {
            return b1.ID[CompareItem] == b2.ID[CompareItem];                         
        }
        public int GetHashCode(Record bx)
        {
            return bx.ID[CompareItem].GetHashCode();
        }
    }
    public class Records : Dictionary<Record, bool>, IRecords, IDisposable
    {
        /// <summary>
        /// Holds every Records built with useTimer; the list object is also the lock for adds,
        /// lookups and the timer pass.
        /// </summary>
        private static List<Records> _staticList = new List<Records>();
        /// <summary>
        /// One timer for all instances, starting at once and firing every 1000 ms on a thread-pool
        /// thread.
        /// </summary>
        private static Timer _staticTimer = new Timer(new TimerCallback(sTimerTask), null, 0, 1000);

        private static void sTimerTask(Object StateObj)
        {
            lock (_staticList)
            {
                foreach (var reclist in _staticList)
                    reclist.TimerTask(reclist);
            }            
        }

        private event EventHandler NewRecordIsGotEvent;        
        public event EventHandler OnNewRecordIsGotEvent
        {
            add
            {
                NewRecordIsGotEvent += value;
            }
            remove
            {
                NewRecordIsGotEvent -= value;
            }
        }
        /// <summary>
        /// Always returns true; TimerTask stores the result as the record's flag, marking it
        /// notified.
        /// </summary>
        protected bool NewRecordIsGot(Record rec = null)
        {
            if (NewRecordIsGotEvent != null)
            {
                NewRecordIsGotEvent(this, new SearchEventArgs() { Product = rec });
            }
            return true;
        }

        private string _url;
        public string Url { get { return _url; } protected set { _url = value; } }

        public ISearch Engine { get; protected set; }
        public virtual List<Record> Retrieve(string url, string category, ISearch engine, int stopAtNum = -1, HtmlDoc custmizedHtml = null, bool details = false)
        {
            Console.Write("NotImplementedException");
            throw new NotImplementedException();
        }
        protected HtmlDoc htmldoc = new HtmlDoc(-1);
        /// <summary>
        /// With useTimer false, Add raises the event itself.
        /// </summary>
        public Records(bool useTimer = true)
        {
            if (useTimer) lock (_staticList) { _staticList.Add(this); }
        }
        /// <summary>
        /// Works on a snapshot of the keys, notifying and then disposing only records whose flag is
        /// false. Because count is checked after it is incremented, a pass stops after the eleventh
        /// notification: with 30 pending records, successive ticks handle 11, 11 and 8. The timer
        /// calls this with the shared list locked, so Add cannot change the dictionary mid-pass.
        /// </summary>
        public void TimerTask(object StateObj)
        {
            if (this.Count() > 0)
            {
                int count = 0;
                List<Record> _reclist = this.Keys.ToList();
                for (int i = 0; i < _reclist.Count; i++)
                {
                    Record rec = _reclist[i];
                    if (this.ContainsKey(rec) && !this[rec])
                    {
                        this[rec] = NewRecordIsGot(rec);
                        rec.Dispose();
                        count++;
                    }
                    if (count > 10)
                        return;
                }
            }
        }
        /// <summary>
        /// A record with an empty identifier under code is never reported as present; otherwise
        /// this is a linear scan with that code's comparer.
        /// </summary>
        private bool Contains(Record record, Code code = Code.ASIN)
        {
            return record.ID[code].Length > 0 && this.Keys.Contains(record, new RecordEqualityComparer() { CompareItem = code });
        }
        /// <summary>
        /// An unregistered instance disposes all its records at once. A registered one polls every
        /// second until every flag is true, leaving the timer to notify and dispose the pending
        /// records, and exceptions during polling just retry. It then clears itself and leaves the
        /// shared list, so later ticks skip it.
        /// </summary>
        public void Dispose()
        {
            if (!_staticList.Contains(this))
            {
                foreach (Record rec in this.Keys) rec.Dispose();
            }
            else
            {
                while (true)
                {
                    try
                    {
                        var tasks = Values.Where(t => !t);
                        if (tasks != null && tasks.Count() > 0)
                            System.Threading.Thread.Sleep(1000);
                        else
                            break;
                    }
                    catch { }
                }
            }
            this.Clear();
            if (_staticList.Contains(this))
                lock (_staticList){_staticList.Remove(this);}
        }
        /// <summary>
        /// True when any identifier of any record equals id exactly; an empty id never matches.
        /// </summary>
        public bool Contains(string id)
        {
            lock (_staticList)
                return Keys.ToList().Exists(r => 
                    id.Length>0 && r.ID.Any(pair => pair.Value.Equals(id)));
        }
        /// <summary>
        /// The first record with an identifier equal to id, or null.
        /// </summary>
        public Record this[string id]
        {
            get
            {
                if (!Contains(id)) return null;
                lock (_staticList)
                    return Keys.ToList().Find(r => id.Length > 0 && r.ID.Any(pair => pair.Value.Equals(id)));
            }
        }
        /// <summary>
        /// Gives the position, in key enumeration order, of the record with the same ASIN, or -1.
        /// </summary>
        public new int IndexOf(Record rec)
        {
            if (!Contains(rec))
                return -1;
            else
            {
                return Keys.ToList().FindIndex(r => new RecordEqualityComparer() { CompareItem = Code.ASIN }.Equals(r, rec));
            }
        }
        /// <summary>
        /// Removes any record with the same non-empty ASIN, then stores the new one with its flag
        /// false. IndexOf and Keys.ElementAt walk the same unchanged key order, so the index finds
        /// that duplicate. An instance not registered with the timer raises the event here at once.
        /// </summary>
        public new void Add(Record rec)
        {
            // the timer task runs under the same lock
            lock (_staticList)
            {
                if (Contains(rec))
                {
                    int i=IndexOf(rec);    
                    this.Remove(Keys.ElementAt(i));
                }
                base.Add(rec,false);                 
            }
            if (!_staticList.Contains(this))
            NewRecordIsGot(rec);           
        }        
        /// <summary>
        /// Adds in sequence order, so a later record with a repeated ASIN replaces the earlier one.
        /// </summary>
        public void AddRange(IEnumerable<Record> list)
        {
            foreach (var rec in list)
                Add(rec);
        }
    }
}
