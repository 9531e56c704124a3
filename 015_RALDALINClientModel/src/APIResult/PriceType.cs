/*
 * Holds a count with a list of store types, plus a per-SKU, per-unit price result whose success
 * flag is an int rather than a bool and comes with a message string.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    public class PriceType
    {
        public int total { get; set; }

        public List<StoreTypeList> storeTypeList { get; set; }
    }

    public class StoreTypeList
    {
        public int storeTypeID { get; set; }

        public string storeTypeName { get; set; }
    }
    public class ProcutTypePriceResult
    {
        public string customerTypeId { get; set; }

        public string skuID { get; set; }

        public string unit { get; set; }

        public string msg { get; set; }

        public int success { get; set; }
    }
}
