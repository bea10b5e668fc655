/*
 * Prints each main category with the names of its subcategories, then picks a category URL: the
 * first command-line argument, or else the first subcategory's URL. For that URL it prints the
 * result count and every record that Do returns. It then fills in the first record through
 * GetProductDetails and prints its details. The exit code is 1 when there is no subcategory or no
 * record, and 0 otherwise.
 */
using System;
using System.Linq;
using Velnefen.Search;
using Velnefen.Search.Wristwatch;

namespace WristwatchExample
{
    /// <summary>
    /// Loads Wristwatch's categories, lists the products of one category with their prices,
    /// then fetches one product's details. The site is reached through the http_proxy setting.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            Wristwatch engine = new Wristwatch(true);
            foreach (SiteCategory brand in engine.MainCategories)
                Console.WriteLine("{0}: {1}", brand["name"], string.Join(", ", brand.SubCategory.Select(c => c["name"])));

            // SelectMany flattens the subcategories of all brands. FirstOrDefault gives null when
            // none exist, and then the program ends with 1 even if a URL argument was passed.
            SiteCategory first = engine.MainCategories.SelectMany(b => b.SubCategory).FirstOrDefault();
            if (first == null)
            {
                Console.WriteLine("No categories.");
                return 1;
            }
            string url = args.Length > 0 ? args[0] : first["url"];

            Console.WriteLine();
            Console.WriteLine("{0} ({1} items)", url, engine.GetResultNum(url));
            var products = engine.Do(new Condition { Category = url });
            foreach (Record rec in products)
                Console.WriteLine("  {0,-10} {1,-40} {2}", rec.ID[Code.ASIN], rec.Name, rec.Price);
            // Returning here on an empty list keeps products[0] below from throwing.
            if (products.Count == 0)
                return 1;

            Record product = products[0];
            // GetProductDetails takes the record by ref and may replace it, so the lines below
            // read the local variable rather than products[0].
            engine.GetProductDetails(ref product);
            Console.WriteLine();
            Console.WriteLine(product.Name);
            Console.WriteLine("  Item No.    {0}", product.Reserve[2]);
            Console.WriteLine("  Price       {0}", product.Price);
            Console.WriteLine("  Description {0}", product.Description);
            foreach (string image in product.ImageLinks)
                Console.WriteLine("  Image       {0}", image);
            return 0;
        }
    }
}
