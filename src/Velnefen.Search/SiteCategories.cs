/*
 * A list of category elements, searched by name at a level tag such as L0 or L1, or by a
 * '//'-separated path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velnefen.Search
{
    public class SiteCategories : List<SiteCategory>
    {

        /// <summary>
        /// Searches the whole tree for the first L0 element with that name, returns it alone in a
        /// new list, or returns null.
        /// </summary>
        public virtual SiteCategories Category(string name)
        {
            SiteCategory cat = SiteCategory.Get(this, name, "L0");
            if (cat == null)
            {
                return null;
            }
            return new SiteCategories{cat};
        }

        public virtual SiteCategories SubCategory(string name)
        {
            SiteCategory cat = SiteCategory.Get(this, name, "L1");
            if (cat == null)
            {
                return null;
            }
            return new SiteCategories { cat };
        }

        /// <summary>
        /// Adds only items whose name is not yet in this list, which also drops repeats within the
        /// incoming list.
        /// </summary>
        public void MergeRange(SiteCategories list)
        {
            foreach (SiteCategory item in list)
            {
                if (!this.Any(m => m["name"].Equals(item["name"])))
                    Add(item);
            }
        }


        /// <summary>
        /// For "Books//Fiction" with root 0, finds an L0 named Books, then an L1 named Fiction
        /// below it, setting each hit's level; returns null once a segment is missing.
        /// </summary>
        public SiteCategory Get(string xpath, int root=0)
        {

            string[] pathList = xpath.Split(new string[]{"//"}, StringSplitOptions.RemoveEmptyEntries);
            int i = root;
            SiteCategory cat = SiteCategory.Get(this, pathList[i - root], string.Format("L{0}", i));
            if (cat != null)
                cat.Level = i;
            i++;
            while (cat != null && i < pathList.Length + root)
            {
                cat = SiteCategory.Get(cat.SubCategory, pathList[i - root], string.Format("L{0}", i));
                if (cat != null)
                    cat.Level = i;
                i++;
            }
            return cat;
        }
    }
}
