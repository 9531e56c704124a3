using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    /// <summary>
    /// Plain auto-properties with no validation. Unset strings stay null and unset decimals stay 0.
    /// Draft defaults to false, so a bill built without setting it is not a draft. Nothing ties the
    /// detail amounts together: with Qty 3 and Price 2.50, Total stays 0 until set to 7.50
    /// explicitly. Several unit fields (MUnitRate, Mprice, FloatQty, FloatUnitRate) are strings
    /// while Qty, MQty, Price and Total are decimals, so numbers for the former must be formatted
    /// by the caller. Details may be left null or empty; which of these the server accepts is not
    /// decided here.
    /// </summary>
    public class FxERPS3BaoSunBaoYiIndex
    {
        /// <summary>
        /// 单据ID
        /// </summary>
        public string BillNumberID { get; set; }

        /// <summary>
        /// 日期：如果为空,默认当前时间
        /// </summary>
        public string BillDate { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string BillCode { get; set; }

        /// <summary>
        /// 单据类型 ymckedbs
        /// </summary>
        public string BillType { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public string BID { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string BFullName { get; set; }

        /// <summary>
        /// 往来客户ID
        /// </summary>
        public string DealBID { get; set; }

        /// <summary>
        /// 往来客户名称
        /// </summary>
        public string DealBName { get; set; }

        /// <summary>
        /// 员工ID
        /// </summary>
        public string EID { get; set; }

        /// <summary>
        /// 员工名称
        /// </summary>
        public string EFullName { get; set; }

        /// <summary>
        /// 调入仓库ID
        /// </summary>
        public string KInID { get; set; }

        /// <summary>
        /// 调入仓库名称
        /// </summary>
        public string KInFullName { get; set; }

        /// <summary>
        /// 调出仓库ID
        /// </summary>
        public string KOutID { get; set; }

        /// <summary>
        /// 调出仓库名称
        /// </summary>
        public string KOutFullName { get; set; }

        /// <summary>
        /// 部门ID
        /// </summary>
        public string DID { get; set; }

        /// <summary>
        /// 部门名称
        /// </summary>
        public string DFullName { get; set; }

        /// <summary>
        /// 是否草稿
        /// </summary>
        public bool Draft { get; set; }

        /// <summary>
        /// 制单人ID
        /// </summary>
        public string Maker { get; set; }

        /// <summary>
        /// 制单人名称
        /// </summary>
        public string MakerName { get; set; }


        /// <summary>
        /// 关联单据ID
        /// </summary>
        public string SID { get; set; }

        /// <summary>
        /// 关联单据
        /// </summary>
        public string SFullName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Explain { get; set; }

        /// <summary>
        /// 评语：CW2016新增
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// 导入类型 1子母件拆分，2调整单转调拨单，不传默认为0
        /// </summary>
        public string ImportType { get; set; }

        /// <summary>
        /// 单据详细
        /// </summary>
        public List<FxERPS3BaoSunBaoYiDetail> Details { get; set; }
    }

    /// <summary>
    /// 单据详细
    /// </summary>
    public class FxERPS3BaoSunBaoYiDetail
    {
        /// <summary>
        /// Row序号：判断明细数量
        /// </summary>
        public string __RowIndex { get; set; }

        /// <summary>
        /// 该子项目的单据ID：，该单据的ID， 如果没有明细的话，该项必填
        /// </summary>
        public string BillNumberID { get; set; }

        /// <summary>
        /// 商品ID
        /// </summary>
        public string PID { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 商品全名
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// 计价方式，移动平均，先进先出
        /// </summary>
        public string CostingMethod { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 明细ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 序列(批次)号，只有当商品的规格型号启用了存储条件时才启用
        /// </summary>
        public string GoodsNumber { get; set; }

        /// <summary>
        /// 生产日期，只有当其对应序列(批次)号才启用
        /// </summary>
        public string ProduceDate { get; set; }

        /// <summary>
        /// 有效日期，只有当其 对应序列(批次)号才启用
        /// </summary>
        public string ValidDate { get; set; }

        /// <summary>
        /// 关联明细ID
        /// </summary>
        public string SID { get; set; }

        /// <summary>
        /// 数量(基本单位数量)
        /// </summary>
        public decimal Qty { get; set; }

        /// <summary>
        /// 单价(基本单位单价)
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 总额
        /// </summary>
        public decimal Total { get; set; }

        /// <summary>
        /// 基本单位
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// 主要单位
        /// </summary>
        public string MUID { get; set; }

        /// <summary>
        /// 主要单位 数量：该子项目的主要单位的数量，如果没有明细，该项必填
        /// </summary>
        public decimal MQty { get; set; }

        /// <summary>
        /// 主要单位量 ： 该子项目的主要单位的主要单位数量，如果没有明细，该项必填
        /// </summary>
        public string MUnitRate { get; set; }

        /// <summary>
        /// 主要单位 ：该子项目的主要单位信息，如果没有明细，该项必填
        /// </summary>
        public string MUnitMsg { get; set; }

        /// <summary>
        /// 单价折算系数：该子项目的主要单位的单价， 如果没有明细，该项必填
        /// </summary>
        public string Mprice { get; set; }

        /// <summary>
        /// 辅助单位
        /// </summary>
        public string FloatUID { get; set; }

        /// <summary>
        /// 辅助单位数量
        /// </summary>
        public string FloatUnitRate { get; set; }

        /// <summary>
        /// 辅助单位量
        /// </summary>
        public string FloatUnitMsg { get; set; }

        /// <summary>
        /// 辅助单位：该子项目的辅助单位信息，如果没有明细，该项必填
        /// </summary>
        public string FloatQty { get; set; }

        /// <summary>
        /// 货位ID
        /// </summary>
        public string CargoID { get; set; }

        /// <summary>
        /// 货位名称
        /// </summary>
        public string CargoFullName { get; set; }

        /// <summary>
        /// 明细类型ID
        /// </summary>
        public string ItemID { get; set; }

        /// <summary>
        /// 明细类型
        /// </summary>
        public string SFullName { get; set; }

        /// <summary>
        /// 仓库ID
        /// </summary>
        public string KID { get; set; }

        /// <summary>
        /// 成本价
        /// </summary>
        public string GoodsCostPrice { get; set; }

        /// <summary>
        /// 采购入库单ID 
        /// </summary>
        public string GoodsCostOrder { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// 储存条件序列号
        /// </summary>
        public string IfSerial { get; set; }

        /// <summary>
        /// 序列号长度
        /// </summary>
        public string SerialLength { get; set; }

        /// <summary>
        /// 备注1
        /// </summary>
        public string Remarks1 { get; set; }

        /// <summary>
        /// 备注2
        /// </summary>
        public string Remarks2 { get; set; }
    }
}
