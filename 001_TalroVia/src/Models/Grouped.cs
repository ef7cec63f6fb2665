/*
 * A list holding one titled group of items, optionally sorted once when it is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalroVia.Models
{
    public class Grouped<T> : List<T>
    {
        public Grouped(IEnumerable<T> datas, Func<T, object> sortKey = null)
        {
            // Null data leaves an empty list; sortKey orders items ascending and keeps ties in
            // input order.
            if (datas == null)
                return;
            if (sortKey != null)
                datas = datas.OrderBy(sortKey);
            this.AddRange(datas);
        }
        public string Title
        {
            get;
            set;
        }
        public string ShortTitle
        {
            get;
            set;
        }
    }
}
