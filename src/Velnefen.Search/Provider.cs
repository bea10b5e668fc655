/*
 * Holds one seller's offer for an item (name, link, price, stock, shipping and condition) and a
 * per-record summary of offer counts and lowest prices. Provider exposes most of its protected
 * fields read-only, so derived classes fill them while parsing; ID, Name and Level can also be set
 * from outside. CompareByPrice orders offers by the number scraped out of each price string, and
 * ProviderSummary is a plain settable container.
 */
using System;
using System.Globalization;
using Velnefen.Net;

namespace Velnefen.Search
{
    public class Provider : IProvider
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; only the ISearch constructor sets
        /// it.
        /// </summary>
        protected ISearch _engine = null;
        protected string _id = string.Empty;
        protected string _name = string.Empty;
        protected string _link = string.Empty;
        protected string _price = string.Empty;
        protected string _stock = string.Empty;
        protected string _shipping = string.Empty;
        protected string _condition = string.Empty;

        /// <summary>
        /// Every new offer starts at 1.
        /// </summary>
        private int _level = 1;

        public Provider() { }
        public Provider(ISearch engine) { _engine = engine; }

        public virtual ISearch Engine { get { return _engine; } }

        public string Stock { get { return _stock; } }
        public string Shipping { get { return _shipping; } }
        public string ID { get { return _id; } set { _id = value; } }        
        public virtual int Level { get { return _level; } set { _level = value; } }
        public virtual String Name { get { return _name; } set { _name = value; } }
        public virtual String Price { get { return _price; } }
        public virtual String Uri { get { return _link; } }
        public virtual string Condition { get { return _condition; } }

        /// <summary>
        /// Has the Comparison&lt;Provider&gt; shape, so it can be passed to
        /// List&lt;Provider&gt;.Sort to order offers cheapest first. Both prices are reduced to a
        /// number by HtmlDoc.ScrapeValue and parsed with the invariant culture, so a dot is the
        /// decimal separator; a price that does not reduce to a parsable number makes Double.Parse
        /// throw.
        /// </summary>
        public static int CompareByPrice(Provider x, Provider y)
        {
            double xPrice = Double.Parse(HtmlDoc.ScrapeValue(x.Price), CultureInfo.InvariantCulture);
            double yPrice = Double.Parse(HtmlDoc.ScrapeValue(y.Price), CultureInfo.InvariantCulture);
            if (xPrice < yPrice)
                return -1;
            else if (xPrice > yPrice)
                return 1;
            else
                return 0;
        }
    }

    /// <summary>
    /// Offer counts per condition and the lowest new and used prices, kept as display strings
    /// rather than numbers.
    /// </summary>
    public class ProviderSummary
    {
        private int new_number;
        private int used_number;
        private int collectible_number;
        private int refurbished_number;

        private string new_lowest_price = string.Empty;
        private string used_lowest_price = string.Empty;

        private string link = string.Empty;
        private string _condition = string.Empty;

        public string UsedCondition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        public string Url
        {
            get { return link; }
            set { link = value; }
        }

        public string NewLowestPrice
        {
            get { return new_lowest_price; }
            set { new_lowest_price = value; }
        }

        public string UsedLowestPrice
        {
            get { return used_lowest_price; }
            set { used_lowest_price = value; }
        }

        public int NewNumber
        {
            get { return new_number; }
            set { new_number = value; }
        }

        public int UsedNumber
        {
            get { return used_number; }
            set { used_number = value; }
        }

        public int CollectibleNumber
        {
            get { return collectible_number; }
            set { collectible_number = value; }
        }

        public int RefurbishedNumber
        {
            get { return refurbished_number; }
            set { refurbished_number = value; }
        }
    }
}
