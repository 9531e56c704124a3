using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALDALIN.SDK.BelvaLix.Model
{
    /// <summary>
    /// 商品库存返回对象
    /// </summary>
    [Serializable]
    public class GoodsStockResult:BaseApiResult
    {
        /// <summary>
        /// 实时库存明细
        /// </summary>
        [DataMember(Name = "details")]
        public List<GoodsStockDetailResult> details { get; set; }
    }

    /// <summary>
    /// 商品库存明细
    /// </summary> 
    [Serializable]
    public class GoodsStockDetailResult
    {
        /// <summary>
        /// 公司机构
        /// </summary>
        [DataMember(Name = "公司机构")]
        public string CorporateInstitutions { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        [DataMember(Name = "商品编号")]
        public string skuCode { get; set; }
        /// <summary>
        /// 实时库存
        /// </summary>
        [DataMember(Name = "实时库存")]
        public string qty { get; set; }
        /// <summary>
        /// 效期
        /// </summary>
        [DataMember(Name = "效期")]
        public string xq { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        [DataMember(Name = "生产日期")]
        public string sqrq { get; set; }
    }
}
