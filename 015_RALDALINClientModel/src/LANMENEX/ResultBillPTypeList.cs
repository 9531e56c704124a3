using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 根据往来户查询商品价格
    /// </summary>
    public class ResultBillPTypeList : BillPTypeListParam
    {
        /// <summary>
        /// 货品单位列表
        /// </summary>
        public List<ResultPTypeuUitsList> units { get; set; }
    }
    /// <summary>
    /// 根据往来户查询商品价格
    /// </summary>
    public class ResultPTypeuUitsList
    {
        /// <summary>
        /// All unit values are strings, so callers must parse them as numbers.
        /// </summary>
        public string unitId { get; set; }//unitId
        public string unit { get; set; }//unit
        public string price { get; set; }//price
        /// <summary>
        /// Defaults to "1", so a missing rate counts as the base unit.
        /// </summary>
        public string unitRate { get; set; } = "1";//unitRate
        public string isDefault { get; set; }//isDefault
        /// <summary>
        /// Defaults to "1", meaning no discount when none is sent.
        /// </summary>
        public string disCount { get; set; } = "1"; //disCount
        public string disPrice { get; set; }//disPrice
        public string tax { get; set; }//tax
        public string taxedPrice { get; set; }//taxedPrice
    }
}
