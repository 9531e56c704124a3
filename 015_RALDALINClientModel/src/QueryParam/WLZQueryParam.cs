namespace RALDALIN.Client.Model.QueryParam
{
    /// <summary>
    /// 往来账 来往账查询1.0实体
    /// </summary>
    public class WLZQueryParam
    {
        /// <summary>
        /// SID
        /// </summary>
        public string ecshopCutomerId { get; set; }
        /// <summary>
        /// 往来单位code
        /// </summary>
        public string btypeId { get; set; }
        /// <summary>
        /// 往来单位code
        /// </summary>
        public string StypeId { get; set; }


        /// <summary>
        /// 电商shopid
        /// </summary>
        public string shopId { get; set; }

        /// <summary>
        /// 订单起始时间
        /// </summary>
        public string startTime { get; set; }
        /// <summary>
        /// Parent id filter; the other filters here are strings too, so dates are passed as text
        /// and are not checked.
        /// </summary>
        public string ParID { get; set; }
        /// <summary>
        /// 订单结束时间
        /// </summary>
        public string endTime { get; set; }
        /// <summary>
        /// 分页页序号
        /// </summary>
        public int pageIndex { get; set; }
        /// <summary>
        /// 分页页大小
        /// </summary>
        public int pageSize { get; set; }

    }
}
