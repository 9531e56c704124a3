namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// ERP 业务枚举
    /// </summary>
    public static class EnumRALDALIN
    {
        /// <summary>
        /// ERP 单据类别（单据类型编号）
        /// </summary>
        public enum erp_ClassType
        {
            /// <summary>
            /// 销售出库单
            /// </summary>
            SALES = 11,
        }
    }
}
