/*
 * Buckets a sequence into Grouped lists by a key, titling each group with the key's text and its
 * first character.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalroVia.Models
{
    public static class GroupHelper
    {
        public static IEnumerable<Grouped<T>> ToGroup<T>(this IEnumerable<T> source, Func<T, object> groupKey, Func<T, object> sortKey = null)
        {
            return source.ToLookup(groupKey)
                .Select(l =>
                {
                    // A null key gives title "" and short title "#"; the key "Beijing" gives short
                    // title "B".
                    var title = l.Key == null ? "" : l.Key.ToString();
                    var shortTitle = "#";
                    if (title.Length > 0)
                        shortTitle = title.Substring(0, 1);
                    return new Grouped<T>(l, sortKey) { Title = title, ShortTitle = shortTitle };
                });
        }
    }
}
