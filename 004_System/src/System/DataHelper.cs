using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace System
{
    public static class DataHelper
    {
        /// <summary>
        /// A deep copy through JSON, the form the data travels in; a sequence comes back as a new
        /// list, so changing the copies leaves the source alone.
        /// </summary>
        public static T Clone<T>(this T src)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(src));
        }

        /// <summary>
        /// Index of the first item that matches, or -1.
        /// </summary>
        public static int FindIndex<T>(this IEnumerable<T> source, Func<T, bool> match)
        {
            var i = 0;
            foreach (var item in source)
            {
                if (match(item))
                    return i;
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Removes every character that matches pattern (by default all but letters, digits and _).
        /// </summary>
        public static string ToAz_09(this string str, string pattern = @"[^A-Za-z0-9_]")
        {
            return Regex.Replace(str, pattern, "");
        }
    }
}
