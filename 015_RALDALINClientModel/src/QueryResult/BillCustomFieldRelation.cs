namespace RALDALIN.Client.Model.QueryResult
{
    /// <summary>
    /// ERP与WMS单据自定义字段映射关系
    /// </summary>
    public class BillCustomFieldRelation
    {
        /// <summary>
        /// K3C站存储字段
        /// </summary>
        public string erpFieldCode { get; set; }

        /// <summary>
        /// K3C站存储字段名
        /// </summary>
        public string erpFieldName { get; set; }

        /// <summary>
        /// WMS传输字段名
        /// </summary>
        public string fieldCode { get; set; }

        /// <summary>
        /// WMS传输字段名
        /// </summary>
        public string fieldName { get; set; }
        /// <summary>
        /// WMS传输字段类型
        /// </summary>
        public string fieldType { get; set; }

        /// <summary>
        /// 启用的单据类型：可支持多个单据，用逗号分割
        /// 单据类型说明：
        /// 0   采购订单
        /// 1   采购退货单
        /// 2   批发订单
        /// 3   批发退货订单
        /// 4    直营订单
        /// 5    直营退货订单
        /// 6  	 采购入库单
        /// 7    采购退货单
        /// 8    批发出库单
        /// 9    批发退货单（入库单）
        ///10    直营出库单
        ///11    直营退货单（入库单）
        /// </summary>
        public string billType { get; set; }

    }
}
