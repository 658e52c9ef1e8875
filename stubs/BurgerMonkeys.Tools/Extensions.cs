// Stand-in for the BurgerMonkeys.Tools package (not served here): extension methods on strings and lists.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BurgerMonkeys.Tools
{
    public static class Extensions
    {
        /// <summary>Joins the strings into one, separated by commas (e.g. { "a", "b" } gives "a,b").</summary>
        public static string ArrayStringToString(this string[] values)
        {
            return string.Join(",", values);
        }

        /// <summary>Joins the text that selector takes from each item, with separator between them.</summary>
        public static string Concat<T>(this IEnumerable<T> items, Func<T, string> selector, string separator)
        {
            return string.Join(separator, items.Select(selector));
        }
    }
}
