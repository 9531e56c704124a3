namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来帐查询参数
    /// </summary>
    public class BTypeWLZQueryParam : BaseQueryParam
    {
        /// <summary>
        /// 员工名称(可做模糊查询)
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// 员工编号(可做模糊查询)
        /// </summary>
        public string userCode { get; set; }

        /// <summary>
        /// 用户编码(逗号隔开，可获取指定批量员工的客户往来账)
        /// </summary>
        public string userIds { get; set; }

        /// <summary>
        /// 往来单位ID
        /// </summary>
        public string bTypeIds { get; set; }

        /// <summary>
        /// 价格类型id
        /// </summary>
        public string stypeId { get; set; }

        /// <summary>
        /// 排序类型 ym:应收余额降序
        /// </summary>
        public string sortType { get; set; }

        /// <summary>
        /// 往来单位是否强制包含有关系的分销版客户的ID
        /// </summary>
        public int isPaddingNoRelationEcCusIds { get; set; }

        /// <summary>
        /// 是否隐藏余额为零的数据
        /// </summary>
        public int isHideZero { get; set; }
    }
}
