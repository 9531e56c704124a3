/*
 * Plain data holder with three settable string properties and no behaviour of its own.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
    public class ErpTableInfo
    {
        public string TableIndexName { get; set; }
        public string TableDetialName { get; set; }
        public string IdTo { get; set; }
    }
}
