using RALDALIN.Client.Model.APIParam;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// Custom fields grouped by bill type. The billType codes are listed in the summary on the
    /// property.
    /// </summary>
    public class CustomFieldsResult
    {
        /// <summary>
        /// 单据类型 1、销售订单，2、销售出库单 ，3、销售退单，4、采购进货单，5、采购退货单，6、盘点单
        /// </summary>
        public int billType { get; set; }
        /// <summary>
        /// 自定义字段集合
        /// </summary>
        public List<ExtendFiled> extendFileds { get; set; }
    }

    /// <summary>
    /// One custom field. type decides how filedValue should be read, and the value is always sent
    /// as a string. The "Filed" spelling is part of the JSON keys and must stay.
    /// </summary>
    public class ExtendFiled
    {
        /// <summary>
        /// 字段Id 销售订单：【1】线上定金,【2】线下定金,【3】业绩归属人,【4】配送方式,【5】物流公司,【6】物流费,【7】服务项目,【8】预计发货时间,【9】幣種,【10】匯率
        /// </summary>
        public string filedId { get; set; }
           
        /// <summary>
        /// 启用状态
        /// </summary>
        public bool isEnabled { get; set; }
        /// <summary>
        /// 类型 0、字符 1、数值 2、日期
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 字段名称  如果为 “支付金额”  则字段Id传 WMSBillList 中的每个Id
        /// </summary>
        public string filedName { get; set; }
        /// <summary>
        /// 字段值
        /// </summary>
        public string filedValue { get; set; }

    }
}
