using System;
using System.Collections.Generic;

namespace RALDALIN.SDK.JalveVan.Param
{
    /// <summary>
    /// 根据标题查询
    /// </summary>
    public class UserDefinedQueryParam
    {
        /// <summary>
        /// 单据名称
        /// 销售发货单
        /// 销售出库单
        /// 销售订单
        /// 销售退货清单
        /// 销售退货单（非劳务采购）
        /// 销售（红字）发票
        /// 供应商档案
        /// 外部交易类型
        /// 会员档案
        /// </summary>
        public string voucherTitle { get; set; }
    }
    /// <summary>
    /// 根据标题查询返回结果
    /// </summary>
    public class UserDefinedQueryResult
    {
        /// <summary>
        /// 自定义项编码
        /// </summary>
        public string bizCode { get; set; }
        /// <summary>
        /// 单据名称
        /// 销售发货单
        /// 销售出库单
        /// 销售订单
        /// 销售退货清单
        /// 销售退货单（非劳务采购）
        /// 销售（红字）发票
        /// 供应商档案
        /// 外部交易类型
        /// 会员档案
        /// </summary>
        public string voucherName { get; set; }
        /// <summary>
        /// 自定义列表
        /// </summary>
        public List<UserDefinedResultItem> userdefineInfo { get; set; }
    }
    /// <summary>
    /// 返回的自定义项业务单据项(属性)
    /// </summary>
    public class UserDefinedResultItem
    {
        /// <summary>
        /// 金蝶苍穹添加的时候传递参数的Key
        /// </summary>
        public string fieldName { get; set; }
        /// <summary>
        /// 苍穹属性的唯一标识
        /// </summary>
        public string fieldOriginalTitle { get; set; }
        /// <summary>
        /// 自定义显示的标题
        /// </summary>
        public string fieldTitle { get; set; }
        /// <summary>
        /// 数据类型 字符 int32 长整数 decimal 小数 date 日期 datetime 时间日期
        /// enum 枚举 字符集时enumRange是字典表 datesnippet 日期区间 byte 整数 字符集 bool 布尔
        /// </summary>
        public string fieldType { get; set; }

        /// <summary>
        /// Kept as a string, not a bool, so the reply's value is passed through as it comes.
        /// </summary>
        public string allowNone { get; set; }
        /// <summary>
        /// 自定义属性父级
        /// </summary>
        public string parent { get; set; }
        /// <summary>
        /// 苍穹属性分类 主表单 组单据体
        /// </summary>
        public string dtoName { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string enumName { get; set; }
        /// <summary>
        /// 如果是枚举值 这里放key value形式描述的枚举内容
        /// </summary>
        public List<Object> enumRange { get; set; }
        /// <summary>
        /// 取值类型 0（1）：自由录入1（2）：常量 2（3）：关联数据3（4）：多选数据
        /// </summary>
        public string fieldSourceType { get; set; }
        /// <summary>
        /// 取值提示词（参考1688）
        /// </summary>
        public string fieldSourceTips { get; set; }
        /// <summary>
        /// 取值表达式（ 表达式语法参考凭证行动设置取值规则）
        /// </summary>
        public string fieldValueExpression { get; set; }
    }
}
