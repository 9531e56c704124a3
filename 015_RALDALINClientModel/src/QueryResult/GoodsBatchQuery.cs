using RALDALIN.Client.Model.Common;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.QueryResult
{
    /// <summary>
    /// 商品批号
    /// </summary>
    public class GoodsBatchQuery
    {
        /// <summary>
        /// 出库商品 创建时记录下单据商品详情ID||入库商品 则为空
        /// </summary>
        public string GoodsOrderID { set; get; } = "";

        /// <summary>
        /// 商品批号
        /// </summary>
        private string _JobNumber = "";
        /// <summary>
        /// These wrappers default to an empty string rather than null, but assigning null stores
        /// null.
        /// </summary>
        public string JobNumber
        {
            set => _JobNumber = value;
            get => _JobNumber;
        }
        /// <summary>
        /// 生产日期
        /// </summary>
        private string _OutFactoryDate = "";
        /// <summary>
        /// Defaults to "", but an assigned null is kept.
        /// </summary>
        public string OutFactoryDate
        {
            set => _OutFactoryDate = value;
            get => _OutFactoryDate;
        }
        /// <summary>
        /// 保质日期
        /// </summary>
        private string _UsefulEndDate = "";
        /// <summary>
        /// Defaults to "", but an assigned null is kept.
        /// </summary>
        public string UsefulEndDate
        {
            set => _UsefulEndDate = value;
            get => _UsefulEndDate;
        }
        /// <summary>
        /// Cost price held as text, unlike the decimal price and total fields.
        /// </summary>
        public string GoodsCostPrice { set; get; }
        /// <summary>
        /// 批号ID
        /// </summary>
        private string _GoodsBatchID = "";
        /// <summary>
        /// Defaults to "", but an assigned null is kept.
        /// </summary>
        public string GoodsBatchID
        {
            set => _GoodsBatchID = value;
            get => _GoodsBatchID;
        }
        /// <summary>
        /// 商品ID
        /// </summary>
        public string ptypeId { set; get; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string ktypeId { set; get; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal qty { set; get; }
        /// <summary>
        /// 成本
        /// </summary>
        public decimal total { set; get; }
        /// <summary>
        /// 商品批号新建用进价单位
        /// </summary>
        public decimal price { set; get; }
        /// <summary>
        /// 商品 病菌批次编码
        /// </summary>
        public string GermJobNumber { set; get; }

        /// <summary>
        /// 仓位Id 
        /// </summary>
        public string CargoId { set; get; }

        /// <summary>
        /// 仓位名称
        /// </summary>
        public string CargoName { set; get; }

        /// <summary>
        /// 检验报告
        /// </summary>
        public string CheckReportNo { set; get; }

        /// <summary>
        /// 注册证号
        /// </summary>
        public string Registration { set; get; }

        /// <summary>
        /// 组号
        /// </summary>
        public string JobCode { set; get; }

        /// <summary>
        /// 更新商品时使用此记录是否没有匹配上批号信息
        /// </summary>
        public bool productIsUpdate { set; get; }

        /// <summary>
        /// 没有匹配上批次记录
        /// </summary>
        public decimal notFoundQty { set; get; }
        /// <summary>
        /// 此商品所有批次信息（组合商品，多级批号需求）
        /// </summary>
        public List<GoodsBatchInfo> StockUniqueids { get; set; }
        /// <summary>
        /// 自定义字段1 编码+名称
        /// </summary>
        public NoAndName Custom1 { set; get; }
        /// <summary>
        /// 自定义字段2 编码+名称
        /// </summary>
        public NoAndName Custom2 { set; get; }
        /// <summary>
        /// 自定义字段3
        /// </summary>
        public string Custom3 { set; get; }
        /// <summary>
        /// 自定义字段4
        /// </summary>
        public string Custom4 { set; get; }
    }

    /// <summary>
    /// Batch details for one component of a combined product. Qty and price apply to this batch
    /// only.
    /// </summary>
    public class GoodsBatchInfo
    {
        /// <summary>
        /// 商品组合子项批号信息
        /// </summary>
        public string JobNumber { set; get; }
        /// <summary>
        /// 生产日期
        /// </summary>
        public string OutFactoryDate { set; get; }
        /// <summary>
        /// 保质日期
        /// </summary>
        public string UsefulEndDate { set; get; }
        /// <summary>
        /// 组号
        /// </summary>
        public string JobCode { set; get; }
        /// <summary>
        /// 商品 病菌批次编码
        /// </summary>
        public string GermJobNumber { set; get; }
        /// <summary>
        /// 检验报告
        /// </summary>
        public string CheckReportNo { set; get; }
        /// <summary>
        /// 注册证号
        /// </summary>
        public string Registration { set; get; }
        /// <summary>
        /// 批号id
        /// </summary>
        public string GoodsBatchID { set; get; }

        /// <summary>
        /// 本批号商品用于关联的ID  
        /// </summary>
        public string GoodsOrderID { set; get; }

        /// <summary>
        /// 批号售价
        /// </summary>
        public decimal price { set; get; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal Qty { set; get; }
    }

}
