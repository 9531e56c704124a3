using System;
using RALDALIN.SDK.BelvaLix.Enum;

namespace RALDALIN.SDK.BelvaLix.Model
{
    /// <summary>
    /// 用于上传采购计划.
    /// </summary>
    public class UploadPlanDto
    {
        /// <summary>
        /// Gets or sets the 系统商品编码.
        /// </summary>
        public int GoodsId { get; set; }

        /// <summary>
        /// Gets or sets the 商品编码.
        /// </summary>
        public string GoodsCode { get; set; }

        /// <summary>
        /// Gets or sets the 商品条码.
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// Gets or sets the 计划采购数量.
        /// </summary>
        public Decimal Quantity { get; set; }
    }

}
