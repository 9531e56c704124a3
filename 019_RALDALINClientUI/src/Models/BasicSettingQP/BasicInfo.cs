using System;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.Models.BasicSettingQP
{
    /// <summary>
    /// 基础信息
    /// </summary>
    public class BasicInfo
    {
        /// <summary>
        /// 往来单位ID
        /// </summary>
        public string BTypeId { get; set; }

        /// <summary>
        /// 往来单位名称
        /// </summary>
        public string BTypeName { get; set; }

        /// <summary>
        /// 员工Id
        /// </summary>
        public string ETypeId { get; set; }

        /// <summary>
        /// 员工名称
        /// </summary>
        public string ETypeName { get; set; }

        /// <summary>
        /// 部门Id
        /// </summary>
        public string STypeId { get; set; }

        /// <summary>
        /// 部门名称
        /// </summary>
        public string STypeName { get; set; }

        /// <summary>
        /// 仓库Id
        /// </summary>
        public string KTypeId { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string KTypeName { get; set; }

        /// <summary>
        /// 店铺ID
        /// </summary>
        public string DTypeId { get; set; }

        /// <summary>
        /// 店铺名称
        /// </summary>
        public string DTypeName { get; set; }

        /// <summary>
        ///制单人ID
        /// </summary>
        public string DocumentMakerId { get; set; }

        /// <summary>
        ///制单人名称
        /// </summary>
        public string DocumentMakerName { get; set; }

        /// <summary>
        /// 默认预销售单含税/未税
        /// </summary>
        public RALDALIN.Client.Business.Sync.ERP.Version.OrderTaxType TaxType { get; set; }

        /// <summary>
        /// 默认预销售单含税/未税
        /// </summary>
        public string TaxTypeName { get; set; }

        /// <summary>
        /// 是否下定 
        /// </summary>
        public bool DownOrderValue { get; set; }

        /// <summary>
        /// 价格类型列表
        /// </summary>
        public ListItem[] PriceItems { get; set; }

        /// <summary>
        /// 价格类型 id 默认：初始化零售价 
        /// </summary>
        public int PriceValue { get; set; }

        /// <summary>
        /// Pairs with the tag price column; it holds an id, not a price amount.
        /// </summary>
        public int MktPriceValue { get; set; }

        /// <summary>
        /// 价格类型 id 默认：初始化成本价 
        /// </summary>
        public int CostPriceValue { get; set; }

        /// <summary>
        /// 卖价是否随商品资料更新
        /// </summary>
        public bool SyncDly { get; set; }

        /// <summary>
        /// 价格系统方案Id
        /// </summary>
        public string PTypeId { get; set; }

        /// <summary>
        /// 价格系统Id
        /// </summary>
        public string PTypeName { get; set; }

        /// <summary>
        /// 是否下预付款单 
        /// </summary>
        public string IsDownPayBillId { get; set; }

        /// <summary>
        /// 是否下预付款单
        /// </summary>
        public string IsDownPayBillName { get; set; }
    }
}
