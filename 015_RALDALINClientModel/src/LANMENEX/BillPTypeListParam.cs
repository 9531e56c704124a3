using Newtonsoft.Json;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 根据往来户查询商品价格
    /// </summary>
    public class BillPTypeListParam
    {
        /// <summary>
        /// Item key sent in a price lookup; the result type adds units to it.
        /// </summary>
        public string skuId { get; set; }//skuId
        public string skuNo { get; set; }//skuNo
        public string skuName { get; set; }//skuName
    }
}
