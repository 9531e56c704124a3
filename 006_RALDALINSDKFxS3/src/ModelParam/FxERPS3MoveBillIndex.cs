using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    /// <summary>
    /// Header of a stock transfer bill. Totals and the skip flags are carried as given; nothing in
    /// this class computes TotalMoney or TotalQty from Details.
    /// </summary>
    public class FxERPS3MoveBillIndex
    {
        /// <summary>
        /// 单据编号ID 从1到999，自动生成的不能改。
        /// </summary>
        public string BillNumberId { get; set; }

        /// <summary>
        /// 业务日期 格式可以是yyyy-mm-dd hh:MM ,yyyy-mm-dd,yyyy年mm月dd日
        /// </summary>
        public string BillDate { get; set; }

        /// <summary>
        /// 单证号
        /// </summary>
        public string BillCode { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string BillType { get; set; }

        /// <summary>
        /// 经办人ID
        /// </summary>
        public string EID { get; set; }

        /// <summary>
        /// 经办人姓名
        /// </summary>
        public string EFullName { get; set; }

        /// <summary>
        /// 转入仓库ID
        /// </summary>
        public string KInID { get; set; }

        /// <summary>
        /// 转入仓库名称
        /// </summary>
        public string KInFullName { get; set; }

        /// <summary>
        /// 转出仓库ID
        /// </summary>
        public string KOutID { get; set; }

        /// <summary>
        /// 转出仓库名称
        /// </summary>
        public string KOutFullName { get; set; }

        /// <summary>
        /// 转入部门
        /// </summary>
        public string DID { get; set; }

        /// <summary>
        /// 转入部门名称
        /// </summary>
        public string DFullName { get; set; }

        /// <summary>
        /// 转出部门
        /// </summary>
        public string SID { get; set; }

        /// <summary>
        /// 转出部门名称
        /// </summary>
        public string SFullName { get; set; }

        /// <summary>
        /// 制单员ID
        /// </summary>
        public string Maker { get; set; }

        /// <summary>
        /// 制单员名称
        /// </summary>
        public string MakerName { get; set; }

        /// <summary>
        /// 金额小计
        /// </summary>
        public decimal TotalMoney { get; set; }

        /// <summary>
        /// 数量小计
        /// </summary>
        public decimal TotalQty { get; set; }

        /// <summary>
        /// 摘要
        /// </summary>
        public string Explain { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// 是否暂存
        /// </summary>
        public bool Draft { get; set; }

        /// <summary>
        /// 定价方案
        /// <summary>
        public string PrePriceNum { get; set; }

        /// <summary>
        /// 详情
        /// </summary>
        public List<FxERPS3MoveBillDetail> Details { get; set; }
        /// <summary>
        /// 是否不进行预警
        /// </summary>
        public string SkipVirtualStock { get; set; }
        /// <summary>
        /// 是否不进行审核成本调整
        /// </summary>
        public string SkipCostPrice { get; set; }
    }


    /// <summary>
    /// One line of a stock transfer. It repeats the in/out warehouse and location pairs so that
    /// each row can name its own source and target next to the header's.
    /// </summary>
    public class FxERPS3MoveBillDetail
    {

        /// <summary>
        /// Row position within the bill. Typed as string here, whereas the other row shapes use
        /// int, so values are set as text.
        /// </summary>
        public string __RowIndex { get; set; }
        /// <summary>
        /// 单据编号ID 从1到999，自动生成的不能改。
        /// </summary>
        public string BillNumberId { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary>
        public string PID { get; set; }

        /// <summary>
        /// 核算方式
        /// </summary>
        public string CostingMethod { get; set; }

        /// <summary>
        /// 货品编码
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 货品全称
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// ItemID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Stored as a string, unlike the decimal cost fields below, so whatever text is set is
        /// passed on unchanged.
        /// </summary>
        public string InputCostPrice { get; set; }

        /// <summary>
        /// 批号
        /// </summary>
        public string GoodsNumber { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        public string ProduceDate { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        public string ValidDate { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public string GoodsCostPrice { get; set; }

        /// <summary>
        /// 成本价
        /// </summary>
        public string IsInputCostPrice { get; set; }

        /// <summary>
        /// SID
        /// </summary>
        public string SID { get; set; }
        /// <summary>
        /// SFullName
        /// </summary>
        public string SFullName { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal Qty { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 成本总金额
        /// </summary>
        public decimal Total { get; set; }

        /// <summary>
        /// 单位成本
        /// </summary>
        public decimal CostPrice { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal CostTotal { get; set; }

        /// <summary>
        /// 是否为系统单位
        /// </summary>
        public string IsBaseUnitID { get; set; }

        /// <summary>
        /// 入库单位ID
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// 出库单位ID
        /// </summary>
        public string MUID { get; set; }

        /// <summary>
        /// 出库入库数量
        /// </summary>
        public decimal MQty { get; set; }

        /// <summary>
        /// 换算率
        /// </summary>
        public decimal MUnitRate { get; set; }

        /// <summary>
        /// 单位1换算率问答
        /// </summary>
        public string MUnitMsg { get; set; }

        /// <summary>
        /// 成本单价
        /// </summary>
        public decimal MPrice { get; set; }

        /// <summary>
        /// 辅助单位ID
        /// </summary>
        public string FloatUID { get; set; }

        /// <summary>
        /// 辅助单位换算率
        /// </summary>
        public string FloatUnitRate { get; set; }

        /// <summary>
        /// 辅助单位换算率提问
        /// </summary>
        public string FloatUnitMsg { get; set; }

        /// <summary>
        /// 辅助单位
        /// </summary>
        public string FloatUnit { get; set; }

        /// <summary>
        /// 辅助数量
        /// </summary>
        public string FloatQty { get; set; }

        /// <summary>
        /// 转入货位ID
        /// </summary>
        public string InCargoID { get; set; }

        /// <summary>
        /// 转入货位名称
        /// </summary>
        public string InCargoFullName { get; set; }

        /// <summary>
        /// 转出货位ID
        /// </summary>
        public string OutCargoID { get; set; }

        /// <summary>
        /// 转出货位名称
        /// </summary>
        public string OutCargoFullName { get; set; }

        /// <summary>
        /// 项目ID
        /// </summary>
        public string ItemID { get; set; }

        /// <summary>
        /// 项目名称
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// 是否为草稿
        /// </summary>
        public bool Draft { get; set; }

        /// <summary>
        /// 转入仓库ID
        /// </summary>
        public string KInID { get; set; }

        /// <summary>
        /// 转入仓库名称
        /// </summary>
        public string KInFullName { get; set; }

        /// <summary>
        /// 转出仓库ID
        /// </summary>
        public string KOutID { get; set; }

        /// <summary>
        /// 转出仓库名称
        /// </summary>
        public string KOutFullName { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        public string Serial { get; set; }


        /// <summary>
        /// Free-text extra fields with no rules applied in this class.
        /// </summary>
        public string Remarks1 { get; set; }

        public string Remarks2 { get; set; }

    }
}
