namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Joins a customer type with its province, so one row carries both sides for a shop.
    /// </summary>
    public class StypeAtypeModel
    {
        /// <summary>
        /// 客户类型ID
        /// </summary>
        public string sTypeId { get; set; }

        /// <summary>
        /// 客户类型编号
        /// </summary>
        public string sRec { get; set; }

        /// <summary>
        /// 客户类型名称
        /// </summary>
        public string sFullname { get; set; }

        /// <summary>
        /// 客户类型用户编号
        /// </summary>
        public string sUsercode { get; set; }

        /// <summary>
        /// 省区ID
        /// </summary>
        public string aTypeId { get; set; }

        /// <summary>
        /// 省区编号
        /// </summary>
        public string aRec { get; set; }

        /// <summary>
        /// 省区名称
        /// </summary>
        public string aFullname { get; set; }

        /// <summary>
        /// 省区用户编号
        /// </summary>
        public string aUsercode { get; set; }

        /// <summary>
        /// 店铺ID
        /// </summary>
        public int shopId { get; set; }
    }
}
