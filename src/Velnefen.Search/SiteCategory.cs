/*
 * Wraps an XML element describing one site category, exposing its attributes as typed properties
 * and its child elements as subcategories. The static Get and GetByUrl methods search a tree
 * depth-first through SubCategory, which builds fresh copies of the child elements on each access,
 * and AppendChild records a parent name on each child it adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Velnefen.Search
{
    public class SiteCategory : XmlElement
    {
        /// <summary>
        /// An item matches only when its name attribute equals name and its tag equals level, such
        /// as "Fiction" and "L1"; otherwise its children are searched, and the first match in
        /// document order wins.
        /// </summary>
        public static SiteCategory Get( IEnumerable<SiteCategory> cat, string name, string level)
        {
            SiteCategory result = null;
            foreach (SiteCategory item in cat)
            {
                if (name.Equals(item["name"]) && level.Equals(item.Name))
                    return item;
                else
                {
                    result = null;
                    if (item.ChildNodes.Count > 0)
                        result = Get(item.SubCategory, name, level);
                    if (result != null)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same search ignoring the tag, so the first element with that name at any depth is
        /// returned.
        /// </summary>
        public static SiteCategory Get(IEnumerable<SiteCategory> cat, string name)
        {
            SiteCategory result = null;
            foreach (SiteCategory item in cat)
            {
                if (name.Equals(item["name"]))
                    return item;
                else
                {
                    if (item.ChildNodes.Count > 0)
                        result = Get(item.SubCategory, name);
                    if (result != null)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same search keyed on the url attribute instead of the name.
        /// </summary>
        public static SiteCategory GetByUrl(IEnumerable<SiteCategory> cat, string url)
        {
            SiteCategory result = null;
            foreach (SiteCategory item in cat)
            {
                if (url.Equals(item["url"]))
                    return item;
                else
                {
                    if (item.ChildNodes.Count > 0)
                        result = GetByUrl(item.SubCategory, url);
                    if (result != null)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a separate element in the same document from deep clones of the source's
        /// attributes and children, so later changes here do not reach the source node.
        /// </summary>
        public SiteCategory(XmlNode ele)
            : base("", ele.Name, "", ele.OwnerDocument)
        {
            foreach (XmlAttribute attr in ele.Attributes)
            {
                XmlAttribute attrNew = (XmlAttribute)attr.Clone();
                this.Attributes.Append(attrNew);
            }

            foreach (XmlNode eChildNode in ele.ChildNodes)
            {
                XmlNode eChild = eChildNode.Clone();
                base.AppendChild(eChild);
            }
        }

        /// <summary>
        /// Creates an empty element whose tag is name with every '#' removed, so "#L0" becomes
        /// "L0".
        /// </summary>
        public SiteCategory(XmlDocument xml, string name)
            : base("", name.Replace("#",""), "", xml)
        {
        }

        /// <summary>
        /// True when the post attribute has text; PostData gives that text as UTF-8 bytes.
        /// </summary>
        public Boolean needPostRsq
        {
            get
            {
                return this["post"].Length > 0;
            }
        }

        public byte[] PostData
        {
            get
            {
                return Encoding.UTF8.GetBytes(this["post"]);
            }
        }
        

        /// <summary>
        /// A missing attribute reads as an empty string rather than null, and the setter creates or
        /// overwrites the attribute.
        /// </summary>
        public string this[string attr]
        {
            get
            {
                if (Attributes[attr] != null)
                    return Attributes[attr].Value;
                else
                    return string.Empty;
            }

            set
            {
                SetAttribute(attr, value);
            }
        }

        public string this[int attr]
        {
            get
            {
                if (Attributes[attr] != null)
                    return Attributes[attr].Value;
                else
                    return string.Empty;
            }
        }

        XmlAttributeCollection Attributes
        {
            get
            {
                return base.Attributes;
            }
        }

        IDictionary<string, string> _sortByTag = new Dictionary<string,string>();
        public IDictionary<string, string> SortByTag
        {
            get
            {
                return _sortByTag;
            }
            set
            {
                _sortByTag = value;
            }
        }
        
        
        
        /// <summary>
        /// Assigning false leaves the name unchanged.
        /// </summary>
        public Boolean isSeemore
        {
            get
            {
                return this["name"].Equals("See more");
            }
            set
            {
                if (value)
                    this["name"] = "See more";
            }
        }

        public string Title
        {
            get
            {
                if (this["name"].Length > 0)
                    return this["name"];
                else
                    return "unknown";
            }
        }


        /// <summary>
        /// The getter needs a level attribute holding an integer, which SiteCategories.Get writes;
        /// the setter stores any negative value as "-1".
        /// </summary>
        public int Level
        {
            get
            {
                return int.Parse(this["level"]);
            }
            set
            {
                this["level"] = value >= 0 ? value.ToString() : "-1";
            }
        }


        public string Link
        {
            get
            {
                return this["url"];
            }
        }
       

        /// <summary>
        /// Only element children are wrapped, skipping text and comments, and the list is rebuilt
        /// from copies on every read, so edits to its items do not change this element.
        /// </summary>
        public List<SiteCategory> SubCategory
        {
            get
            {
                List<SiteCategory> cat = new List<SiteCategory>();
                for (XmlNode pNode = this.FirstChild; pNode != null; pNode = pNode.NextSibling)
                {
                    if (pNode.NodeType == XmlNodeType.Element)
                        cat.Add(new SiteCategory(pNode));
                }

                return cat;
            }
        }

        
        /// <summary>
        /// Yields -1 when the count attribute is missing or not an integer; CntPerPage does the
        /// same for cntPerPage.
        /// </summary>
        public int Cnt
        {
            get
            {
                int n = -1;
                if (!int.TryParse(this["count"], out n))
                    return -1;
                else
                    return n;
            }
        }
        
        public int CntPerPage
        {
            get
            {
                int n = -1;
                if (!int.TryParse(this["cntPerPage"], out n))
                    return -1;
                else
                    return n;
            }
        }

        /// <summary>
        /// A leaf counts as 1, so an element whose only child has one child of its own has depth 3.
        /// </summary>
        public int Depth
        {
            get
            {
                if (SubCategory.Count == 0)
                    return 1;
                return SubCategory.Select<SiteCategory, int>(c => c.Depth).Max() + 1;
            }
        }

        /// <summary>
        /// Stamps the child's parent attribute with this element's name before appending; as with
        /// any XmlNode, the child must come from the same document.
        /// </summary>
        public XmlNode AppendChild(SiteCategory newChild)
        {
            newChild["parent"] = this["name"];
            return base.AppendChild(newChild);
        }

        /// <summary>
        /// Appends each child in list order through AppendChild and returns this element.
        /// </summary>
        public XmlNode AppendChildren(List<SiteCategory> childList)
        {
            foreach (SiteCategory child in childList)
            {
                child["parent"] = Title;
                this.AppendChild(child);
            }
            return this;
        }
    }
}
