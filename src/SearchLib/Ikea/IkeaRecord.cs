/*
 * Builds one product record from a product page URL. The constructor fetches and parses the page
 * and pulls the part number, description, item number, name, price and image link out of fixed
 * HTML paths. It then saves the product image under a temp folder named after the part number and
 * queries a stock XML service for that part number. The part number is read first because both the
 * image folder and the stock query depend on it. Results are exposed through read-only properties,
 * isValid reports whether the key text fields were found, and Dispose releases the loaded Bitmap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using Velnefen.Diagnostics;
using Velnefen.Net;
using HtmlAgilityPack;

namespace Velnefen.Search.Ikea
{
    public class IkeaRecord : IDisposable {

		private string _ProductImgPath = null;
		private string _ProductImgFileName = null;
		private string _ProductImg = null;
		private	string _ItemNumber = null;
		private string _PartNumber = null;
		private string _PackagePrice = null;
		private string _Description = null;
		private string _ProductName = null;
		private string _urlRecord = null;

        private System.Drawing.Image _image = null;
        private static readonly string site;
        private static readonly string baseSite;
        private static readonly string stockQuery;

		private static readonly string directory;
		/// <summary>
		/// Runs once before first use; reading Search.TempPath here also triggers Search's static
		/// constructor, which creates the temp root folder but not the Ikea subfolder.
		/// </summary>
		static IkeaRecord() {
			directory = Search.TempPath + "Ikea/";
			site = Ikea.Site(string.Empty);
			baseSite = Ikea.Site("jp");
			stockQuery = baseSite + "/iows/catalog/availability/";
		}
		/// <summary>
		/// http://www.ikea.com/iows/catalog/availability/80109380/?
		/// availability=
		/// number, type, classunitkey, buyingMultiple, conService, ICAorderable
		/// availability=80216156T
		/// 4,20,PUCP27,4, N, 2013-01-30 00:00:00.0T
		/// 0.0, 17, 5, 2
		/// </summary>
		private void GetStockQuery(string partnumber)
		{
			// url1 is declared outside the try so the WebException handler can log the exact URL
			// that failed; only XML and web failures are absorbed here, and any other exception
			// reaches the constructor's catch-all.
			string url1 = stockQuery;
			try
			{
				url1 += partnumber + "/?";
				HttpWebRequest req1 = (HttpWebRequest)WebRequest.Create(url1);
				using (HttpWebResponse res1 = (HttpWebResponse)req1.GetResponse())
				if (res1.StatusCode == System.Net.HttpStatusCode.OK || res1.StatusCode == System.Net.HttpStatusCode.MovedPermanently
					|| res1.StatusCode == System.Net.HttpStatusCode.Found)
				{
					// Only XML responses are parsed; any other content type leaves Stock unchanged
					// without an error.
					if (res1.ContentType.StartsWith("text/xml", StringComparison.OrdinalIgnoreCase))
					{
						using (StreamReader sr = new StreamReader(res1.GetResponseStream()))
						{
							string xmlstr = sr.ReadToEnd();

							XmlDocument xmldoc = new XmlDocument();
							xmldoc.LoadXml(xmlstr);
							// availability
							foreach (XmlNode n in xmldoc.DocumentElement.ChildNodes)
							{
								// Every child of each root-level availability element becomes one
								// IkeaStock, appended to the same list that Stock returns; the
								// list is never cleared, so entries accumulate across calls.
								if (n.Name.Trim() == "availability")
								{
									foreach (XmlNode m in n.ChildNodes)
									{
										Stock.Add(new IkeaStock(m));
									}
								}
							}
						}
					}
				}
			}
			catch (System.Xml.XmlException xe)
			{
				Debug.WriteLine(xe.ToString());
			}
			catch (WebException we)
			{
				Debug.WriteLine(string.Format("[{0}]\n{1}", url1, we.ToString()));
			}
		}
		#region Structure
        /// <summary>
        /// Any exception in the body is swallowed, including the one thrown for a page whose body
        /// id is not productDisplay. Fields set before the failure keep their values, later ones
        /// stay null, and isValid then reflects what was found.
        /// </summary>
        public IkeaRecord(string url)
        {
            try
            {
				Velnefen.Net.HtmlDoc doc = new HtmlDoc(-1);
				var htmlDoc = doc.Get(url, @"UTF-8", @"");
                _urlRecord = url;
                if (htmlDoc.DocumentNode != null)
                {
                    HtmlNode body = htmlDoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    HtmlNode header = htmlDoc.DocumentNode.SelectSingleNode("//html[1]//head[1]");
					// check id="productDisplay"
                    if (body == null || body.Id != "productDisplay")
                        throw new Exception("IkeaRecord.ERROR");
                    // If the part number is empty no folder is created, and the image path becomes
                    // directory followed directly by "//image.jpg".
                    _PartNumber = GetPartNumber(header);
                    _ProductImgPath = directory + _PartNumber;
                    if (_PartNumber != string.Empty && !Directory.Exists(directory + _PartNumber))
                    {
						Directory.CreateDirectory(directory + _PartNumber);
                    }
                    _ProductImgFileName = _PartNumber + "//image.jpg";
                    _ProductImgPath += "//image.jpg";
                    _Description = GetDescription(header);
                    _ItemNumber = GetItemNumber(body);
                    _ProductName = GetProductName(body);

                    _PackagePrice = GetPackagePrice(body);
                    _ProductImg = GetImageLink(body);
                    // The image is downloaded only when a link was found; a false result is
                    // ignored here and the stock query still runs.
                    if (_ProductImg != string.Empty)
                    {
                        LoadImageUrl(_ProductImg, _ProductImgPath);
                    }
					GetStockQuery(_PartNumber);
                }
            }
            catch
            {	}
        }
		#endregion
		#region Get Ikea Page Items

        /// <summary>
        /// Meta in head which name is description!
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        private string GetDescription(HtmlNode header)
        {
            string title = string.Empty;
            // Returns an empty string when no matching meta node is found, which isValid later
            // detects through Information.Length.
            HtmlNode res = HtmlDoc.GetInner(header, "meta", "name", "description");

            if (res != null)
                title = res.Attributes["content"].Value.Trim();
            return title;
        }
		/// <summary>
		/// <<<meta name="partnumber" (.content) />>>
		/// </summary>
		/// <param name="header"></param>
		/// <returns></returns>
		private string GetPartNumber(HtmlNode header)
		{
			string title = string.Empty;
			// Same lookup as GetDescription, on the partnumber meta tag; an empty result makes the
			// constructor skip folder creation.
			HtmlNode res = HtmlDoc.GetInner(header, "meta", "name", "partnumber");

			if (res != null)
				title = res.Attributes["content"].Value.Trim();
			return title;
		}
		/// <summary>
		/// 即Product Number
		/// </summary>
		/// <param name="body"></param>
		/// <returns></returns>
		private string GetItemNumber(HtmlNode body)
		{
			string title = string.Empty;
			// Each GetInner call takes the previous node as its parent, so a value is found only
			// when the page keeps exactly this nesting; the final div must also carry class
			// floatLeft, or the result stays empty.
			HtmlNode res = HtmlDoc.GetInner(body, "div", "id", "allContent");
			res = HtmlDoc.GetInner(res, "div", "id", "mainPadding");
			res = HtmlDoc.GetInner(res, "div", "id", "main");
			res = HtmlDoc.GetInner(res, "div", "class", "rightContent");
			res = HtmlDoc.GetInner(res, "div", "id", "pipContainer");
			res = HtmlDoc.GetInner(res, "div", "id", "rightNavContainer");
			res = HtmlDoc.GetInner(res, "div", "id", "rightNavInfoDiv");
			res = HtmlDoc.GetInner(res, "div", "class", "itemNumber");
			res = HtmlDoc.GetInner(res, "div", "id", "itemNumber");
			if(res != null && res.Attributes["class"].Value.Trim() == "floatLeft")
				title = res.InnerText.Trim();
			return title;
		}
        private string GetProductName(HtmlNode body)
        {
            string title = string.Empty;
            HtmlNode res = HtmlDoc.GetInner(body, "div", "id", "allContent");
            res = HtmlDoc.GetInner(res, "div", "id", "mainPadding");
            res = HtmlDoc.GetInner(res, "div", "id", "main");
            res = HtmlDoc.GetInner(res, "div", "class", "rightContent");
            res = HtmlDoc.GetInner(res, "div", "id", "pipContainer");
            res = HtmlDoc.GetInner(res, "div", "id", "rightNavContainer");
            res = HtmlDoc.GetInner(res, "div", "id", "rightNavInfoDiv");
            res = HtmlDoc.GetInner(res, "div", "id", "productInfoWrapper1");
            res = HtmlDoc.GetInner(res, "div", "id", "productInfoWrapper2");
            // This step passes empty strings for the attribute name and value, unlike the others,
            // which match on an id or class.
            res = HtmlDoc.GetInner(res, "h1", string.Empty, string.Empty);
            res = HtmlDoc.GetInner(res, "div", "class", "productName");
			// The text is taken only when the matched productName div has id name.
			if (res != null && res.Id == "name")
                title = res.InnerText.Trim();
            return title;
        }
        private string GetPackagePrice(HtmlNode body)
        {
            string title = string.Empty;
            HtmlNode res = HtmlDoc.GetInner(body, "div", "id", "allContent");
            res = HtmlDoc.GetInner(res, "div", "id", "mainPadding");
            res = HtmlDoc.GetInner(res, "div", "id", "main");
            res = HtmlDoc.GetInner(res, "div", "class", "rightContent");
            res = HtmlDoc.GetInner(res, "div", "id", "pipContainer");
            res = HtmlDoc.GetInner(res, "div", "id", "rightNavContainer");
            res = HtmlDoc.GetInner(res, "div", "id", "rightNavInfoDiv");
            res = HtmlDoc.GetInner(res, "div", "id", "productInfoWrapper1");
            res = HtmlDoc.GetInner(res, "div", "id", "productInfoWrapper2");
            res = HtmlDoc.GetInner(res, "div", "class", "priceContainer");
            res = HtmlDoc.GetInner(res, "div", "id", "prodPrice");
            res = HtmlDoc.GetInner(res, "span", "class", "packagePrice");
			// Only the span with id price1 is read, and its trimmed text is returned as it
			// appears, not parsed into a number.
			if (res != null && res.Id == "price1")    
                title = res.InnerText.Trim();
            return title;
        }

        private string GetImageLink(HtmlNode body)
        {
            string title = string.Empty;
            HtmlNode res = HtmlDoc.GetInner(body, "div", "id", "allContent");
            res = HtmlDoc.GetInner(res, "div", "id", "mainPadding");
            res = HtmlDoc.GetInner(res, "div", "id", "main");
            res = HtmlDoc.GetInner(res, "div", "class", "rightContent");
            res = HtmlDoc.GetInner(res, "div", "id", "pipContainer");
            res = HtmlDoc.GetInner(res, "div", "id", "leftMainContainer");
            res = HtmlDoc.GetInner(res, "div", "id", "mainImgConatiner");
            res = HtmlDoc.GetInner(res, "img", "id", "productImg");
			// The src value is appended to site, built from Ikea.Site(string.Empty), so the result
			// is a full URL only when src is a path relative to that site.
			if (res != null && res.Id == "productImg")
                title = site + res.Attributes["src"].Value.Trim();
            return title;
        }
		#endregion
		/// <summary>
		/// 由NetWork抓取照片, 並存成Image
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="fileName"></param>
		/// <returns></returns>
        private bool LoadImageUrl(string uri, string fileName)
        {
            // Only failures of GetResponse are caught and turned into false; errors from decoding
            // the bitmap or writing the file propagate to the caller.
            HttpWebRequest req1 = (HttpWebRequest)WebRequest.Create(uri);
            HttpWebResponse res1;
            
            try 
            {
                res1 = (HttpWebResponse)req1.GetResponse();
            } 
            catch (Exception)
            {
                return false;
            }
            
            // Check if the request to the URI was successful.
            using (res1)
            if (res1.StatusCode == System.Net.HttpStatusCode.OK || res1.StatusCode == System.Net.HttpStatusCode.MovedPermanently
                || res1.StatusCode == System.Net.HttpStatusCode.Found)
            {
                // Accepts any content type starting with image; the file receives the downloaded
                // bytes unchanged, so its format is whatever the server sent, whatever its file
                // name.
                if (res1.ContentType.StartsWith("image", StringComparison.OrdinalIgnoreCase))
                {
					using (var imageStream = res1.GetResponseStream())
					{
						// the bitmap keeps reading its stream: give it one of its own
						MemoryStream memory = new MemoryStream();
						imageStream.CopyTo(memory);
						_image = new System.Drawing.Bitmap(memory);
						File.WriteAllBytes(fileName, memory.ToArray());
					}
                    return true;
                }
            }
            return false;
        }
		#region Property

		/// <summary>
		/// The field initializer runs before the constructor body, so GetStockQuery can already add
		/// to this list during construction.
		/// </summary>
		private List<IkeaStock> _StockInfo = new List<IkeaStock>();
        public System.Drawing.Image Picture { 
			get { return _image; }
		}

		public string Name{ get{
			// Example: product name Chair and item number 123 give "Chair\n(123)\n"; missing
			// fields leave empty slots, as in "\n()\n".
			return string.Format("{0}\n({1})\n", _ProductName, _ItemNumber);
		} }

		public string Information{ get { return _Description; } }

		public string Price { get { return _PackagePrice; } }

		public bool isValid{ get{
			try{
				// Requires a product name or an item number, plus a description and a price; a
				// null Information or Price throws inside the try and is reported as false.
				return (_ProductName + _ItemNumber).Length > 0 && Information.Length > 0 && Price.Length > 0;
			}catch{
				return false;
			}
		} }
		
		public List<IkeaStock> Stock{ get{ return _StockInfo; } }
		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			// Only the Bitmap is released; the string properties stay readable afterwards, but
			// Picture then returns the disposed image.
			if (_image != null)
			{
				_image.Dispose();
			}
		}

		#endregion
	}
}
