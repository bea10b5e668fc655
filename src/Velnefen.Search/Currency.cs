/*
 * Extracts and formats prices held in text. GetValue removes spaces and takes the first run that
 * starts with a digit and goes on with digits, commas or periods. It then deletes the nation's
 * grouping separator. For example, "$1,234.50" for the United States becomes "1234.50", and
 * "1.234,50 €" for Germany becomes "1234,50". FormatPrice chooses a currency prefix by matching
 * substrings of an area code and regroups an invariant-culture number.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Velnefen.Search
{
    public class Currency
    {
        static Currency Parse(string price)
        {
            return null;
            
        }

        public static string GetValue(string str, Nation nation = Nation.UnitedStates)
        {
            //regex for number
            Regex regex = new Regex(@"[0-9][0-9,\.]*");

            //remove all whitespaces
            var match = regex.Match(str.Replace(" ", ""));
            // If no digit is found, known currency symbols and codes are stripped instead, and the
            // rest is trimmed.
            string value = match.Success ? match.Value:(str.Replace("￥", "").Replace("JPY", "").Replace("￡", "").Replace("£", "").Replace("＄", "").Replace("$", "").Replace("€", "").Replace("EUR", "").Replace("CDN", "").Replace("Rs.", "")).Trim();

            //remove ignore
            value = value.Replace(_sIgnoreList.ContainsKey(nation) ? _sIgnoreList[nation] : ",", "");

            return value;
        }

        public static string FormatPrice(string value, string area)
        {
            string prefix = string.Empty;

            // Tests run in this order, and the first match wins; an area matching none of them
            // gets the euro sign.
            if (area.Contains("jp"))
            {
                prefix = "￥";
            }
            else if (area.Contains("com"))
            {
                prefix = "＄";
            }
            else if (area.Contains("uk"))
            {
                prefix = "￡";
            }
            else if (area.Contains("ca"))
            {
                prefix = "CDN＄";
            }
            else
            {
                prefix = "€";
            }

            // value must parse under the invariant culture; "1234.5" gives "1,234.5", since
            // "#,0.##" groups thousands and keeps at most two decimals.
            return string.Format("{0} {1}", prefix, double.Parse(value, CultureInfo.InvariantCulture).ToString("#,0.##"));
        }
        /// <summary>
        /// Maps each nation to the grouping separator that GetValue deletes: a period for Germany,
        /// France and Italy, and a comma for every other listed nation.
        /// </summary>
        static IDictionary<Nation, string> _sIgnoreList = new Dictionary<Nation, string>()
            {
                {Nation.UnitedKingdom,"," },
                {Nation.UnitedStates,"," },
                {Nation.Japan,"," },
                {Nation.Canada,"," },
                {Nation.Germany,"." },
                {Nation.France,"." },
                {Nation.Italy,"." },
                {Nation.India,"," },
                {Nation.Argentina,"," },
                {Nation.Australia,"," },
                {Nation.Austria,"," },
                {Nation.Belgium,"," },
                {Nation.Brazil,"," },
                {Nation.China,"," },
                {Nation.CzechRepublic,"," },
                {Nation.Denmark,"," },
                {Nation.Finland,"," },
                {Nation.Greece,"," },
                {Nation.HongKong,"," },
                {Nation.Hungary,"," },
                {Nation.Ireland,"," },
                {Nation.Korea,"," },
                {Nation.Malaysia,"," },
                {Nation.Mexico,"," },
                {Nation.Netherlands,"," },
                {Nation.NewZealand,"," },
                {Nation.Norway,"," },
                {Nation.Philippines,"," },
                {Nation.Poland,"," },
                {Nation.Portugal,"," },
                {Nation.Russia,"," },
                {Nation.Singapore,"," },
                {Nation.Spain,"," },
                {Nation.Sweden,"," },
                {Nation.Switzerland,"," },
                {Nation.Taiwan,"," },
                {Nation.Thailand,"," },
                {Nation.Turkey,"," },
                {Nation.Vietnam,"," },
            };
    }
}
