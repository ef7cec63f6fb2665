/*
 * A node in a pickup-time tree: Times holds child choices, and Time may be null.
 */
using System;
using System.Collections.Generic;

namespace TalroVia.Models
{
    public class PickupTime
    {
        public string Label { get; set; }
        public string ParentLabel { get; set; }
        public DateTime? Time { get; set; }
        public IEnumerable<PickupTime> Times { get; set; }
    }
}
