namespace RALDALIN.Client.Model.QueryParam
{
    /// <summary>
    /// 查询商品批号条件
    /// </summary>
    public class QueryGoodsBatchParam: QueryBaseParam
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        public string ptypeId { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string ktypeId { get; set; }
        /// <summary>
        /// 仓位管理启用时WTypeID
        /// </summary>
        public string WTypeID { set; get; }

        /// <summary>
        /// //ANDDHD_DTLWTypeID
        /// </summary>
        public string cargoid { set; get; }


        /// <summary>
        /// 业务员ID
        /// </summary>
        public string etypeid { set; get; }

        /// <summary>
        /// 部门Id
        /// </summary>
        public string stypeid { set; get; }

        /// <summary>
        /// 批号
        /// </summary>
        public string jobNumber { get; set; }

        /// <summary>
        /// 保质日期
        /// </summary>
        public string usefulEndDate { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        public string outFactoryDate { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public string BRec { get; set; }

        /// <summary>
        /// 底层客户ID
        /// </summary>
        public string BtypeId { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        public string BUserCode { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string BFullName { get; set; }

        /// <summary>
        /// 0:销售出库，1：退货入库
        /// </summary>
        public int QueryType { get; set; }

        /// <summary>
        /// 当前单据类型应为 销售类的单据
        /// </summary>
        public int BillType { set; get; } = 0;

        /// <summary>
        /// 用户信息
        /// </summary>
        public string UserRec { set; get; }

        /// <summary>
        /// 默认使用本品单位cMode="S", 辅助单位:cMode="A"
        /// </summary>
        public string cMode { get; set; } = "S";
        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal Qty { set; get; }
        /// <summary>
        /// 原始辅助单位数量
        /// </summary> 
        public decimal AssQty { set; get; }
    }
}
