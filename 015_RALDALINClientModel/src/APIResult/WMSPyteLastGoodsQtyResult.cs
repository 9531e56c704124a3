/*
 * Wraps a single list of per-product quantity rows, held mostly as strings. qty defaults to "0"
 * and the three batch and date strings default to empty.
 */
using RALDALIN.Client.Model.APIParam;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    public class WMSPyteLastGoodsQtyResult
    {
        public List<WMSPyteLastGoodsQty> list { get; set; }
    }
    public class WMSPyteLastGoodsQty
    {
        public string pid { get; set; }
        public string pUserCode { get; set; }
        public string pName { get; set; }
        public string attributeName { get; set; }
        public string qty { get; set; } = "0";
        public string model { get; set; }
        public string brandName { get; set; }
        public string unitId { get; set; }
        public string unitName { get; set; }
        public string barCode { get; set; }
        public string oid { get; set; }
        public string oUserCode { get; set; }
        /// <summary>
        /// An int, so a row without it reads 0; the string fields without initializers stay null.
        /// </summary>
        public int validityDay { get; set; }
        public string GoodsNumber { get; set; } = "";
        public string ProduceDate { get; set; } = "";
        public string EndDate { get; set; } = "";

    }
}
