using System;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Common bill header. String fields marked with = "" start empty rather than null.
    /// </summary>
    public class RENMETRAParamBillBase
    {
        /// <summary>
        /// 商品价格是否有变动。
        /// 用户货品传入的含税单价与当前货品的含税单价不相同
        /// 影响的属性： priceispreset
        /// </summary>
        [NonSerialized]
        public bool productIsUpdate = false;
        /// <summary>
        /// 商品价格更新提示信息
        /// </summary>
        [NonSerialized]
        public string productUpdateMessage = "";
        /// <summary>
        /// 单据日期
        /// 格式 ：1991-08-14
        /// </summary>
        public string date { get; set; }
        /// <summary>
        /// 单据编号
        /// </summary>
        public string number { get; set; }
        /// <summary>
        /// 摘要
        /// </summary>
        public string summary { get; set; }
        /// <summary>
        /// 供应商、客户编码
        /// </summary>
        public string busercode { get; set; }
        /// <summary>
        /// 供应商、客户名称
        /// </summary>
        public string bfullname { get; set; }
        /// <summary>
        /// 结算对象编码
        /// </summary>
        public string settlebusercode { get; set; } = "";
        /// <summary>
        /// 结算对象名称
        /// </summary>
        public string settlebfullname { get; set; } = "";
        /// <summary>
        /// 业务员编码
        /// </summary>
        public string eusercode { get; set; }
        /// <summary>
        /// 业务员名称
        /// </summary>
        public string efullname { get; set; }
        /// <summary>
        /// 部门编码
        /// </summary>
        public string kusercode { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string kfullname { get; set; }
        /// <summary>
        /// 仓库编码
        /// </summary>
        public string dusercode { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string dfullname { get; set; }
        /// <summary>
        /// 收款日期（收款单，预收款单、付款单）
        /// 格式 ：1991-08-14
        /// </summary>
        public string gatheringdate { get; set; } = "";
        /// <summary>
        /// 源单单据代码
        /// 取基表记录中对应的VchCode，只有在"调拨到门店销售"方式下需要使用，其他情况可以空置。
        /// </summary>
        public string sourcevchcode { get; set; } = "";
        /// <summary>
        /// 源单单据类型
        /// 只有在"调拨到门店销售"方式下需要使用，其他情况可以空置。
        /// </summary>
        public string sourcevchtype { get; set; } = "";
        /// <summary>
        /// 库管员编码
        /// </summary>
        public string musercode { get; set; } = "";
        /// <summary>
        /// 库管员名称
        /// </summary>
        public string mfullname { get; set; } = "";
        /// <summary>
        /// 备注
        /// </summary>
        public string userdefined01 { get; set; } = "";
        /// <summary>
        /// 往来单位编码
        /// </summary>
        public string userdefined02 { get; set; } = "";
        /// <summary>
        /// 往来单位名称
        /// </summary>
        public string userdefined03 { get; set; } = "";
        /// <summary>
        /// 系统使用 不用赋值
        /// </summary>
        public string userdefined04 { get; set; } = "";
        /// <summary>
        /// 系统使用 不用赋值
        /// </summary>
        public string userdefined05 { get; set; } = "";
        /// <summary>
        /// 父订单 采购单特有
        /// </summary>
        public string userdefined06 { get; set; } = "";
        /// <summary>
        /// 子订单 采购单特有
        /// </summary>
        public string userdefined07 { get; set; } = "";
        /// <summary>
        /// 系统使用 不用赋值
        /// </summary>
        public string userdefined08 { get; set; } = "";
        /// <summary>
        /// 系统使用 不用赋值
        /// </summary>
        public string userdefined09 { get; set; } = "";
        /// <summary>
        /// 系统使用 不用赋值
        /// </summary>
        public string userdefined10 { get; set; } = "";
        /// <summary>
        /// 系统使用 不用赋值
        /// </summary>
        public string userdefined11 { get; set; } = "";
        /// <summary>
        /// 系统使用 不用赋值
        /// </summary>
        public string userdefined12 { get; set; } = "";
        /// <summary>
        /// 系统使用 不用赋值
        /// </summary>
        public string userdefined13 { get; set; } = "";
        /// <summary>
        /// 系统使用 不用赋值
        /// </summary>
        public decimal userdefined14 { get; set; }
        /// <summary>
        /// 系统使用 不用赋值
        /// </summary>
        public decimal userdefined15 { get; set; }
        /// <summary>
        /// 系统使用 不用赋值
        /// </summary>
        public decimal userdefined16 { get; set; }
        /// <summary>
        /// 本地单据编码 一般用不上
        /// </summary>

        public string inputno { get; set; }
        /// <summary>
        /// 单据类型（暂时没用，用不上）
        /// 1:普通 3：报损 4：报溢
        /// </summary>
        public int billtype { get; set; }

        /// <summary>
        /// 优惠总金额 不用填写
        /// </summary>
        public decimal dtotal { get; set; }

        /// <summary>
        /// 订单总额--含税总金额
        /// </summary>
        public decimal billtotal { get; set; }
        /// <summary>
        /// 保存时间 不用赋值 有上层实体写入
        /// </summary>
        public string LogOnDate { get; set; }
    }
}
