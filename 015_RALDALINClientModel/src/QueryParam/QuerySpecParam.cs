namespace RALDALIN.Client.Model.QueryParam
{
    /// <summary>
    /// Spec query for one shop, filtered by name and analysis type.
    /// </summary>
    public class QuerySpecParam
    {

        /// <summary>
        /// 电商数据库ID
        /// </summary>
        public int ShopId { get; set; }
        /// <summary>
        /// /根据规格名称查询指定规格
        /// </summary>
        public string ErpProductName { get; set; }

        /// <summary>
        /// Decimal precision; the allowed range is not set here.
        /// </summary>
        public int Prec { get; set; } //精度

        /// <summary>
        /// 是否以规则检查
        /// </summary>
        public bool HaveSetRelation { get; set; }

        /// <summary>
        /// 查询规格类型
        /// </summary>
        public productSpecAutoAnlysisTypeEnum AnlysisType { get; set; }

        /// <summary>
        /// Sent as a plain string with no format checked here.
        /// </summary>
        public string SRec { get; set; }
    }
}
