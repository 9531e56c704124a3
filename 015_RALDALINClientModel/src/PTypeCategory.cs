namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 商品品牌
    /// </summary>
    public class PTypeCategory
    {
        /// <summary>
        /// 商品分类Id
        /// </summary>
        public string CategoryId { get; set; }

        /// <summary>
        /// 商品品牌编号
        /// </summary>
        public string CategoryCode { get; set; }

        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// 父分类Id
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// 父分类编号
        /// </summary>
        public string ParentCode { get; set; }

        /// <summary>
        /// 父分类名称
        /// </summary>
        public string ParentName { get; set; }

        /// <summary>
        /// 商品品牌级别
        /// </summary>
        public int Level { get; set; }
    }
}
