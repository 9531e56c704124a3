/*
 * Identifies a bill by number and type and carries a list of key/value pairs, one BillStatus per
 * entry.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    public class BillStatusParam
    {
       public string BillNo { get; set; }
            public string BillType { get; set; }
            /// <summary>
            /// Stays null unless assigned.
            /// </summary>
            public List<BillStatus> Status { get; set; }
    }
    public class BillStatus
    {
            public string KeyWord { get; set; }
            public string KeyValue { get; set; }
    }
}
