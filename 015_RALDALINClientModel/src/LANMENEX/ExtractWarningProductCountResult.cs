namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 提取核对数据判断货品是否属于当前品牌返回结果集
    /// </summary>
    public class ExtractWarningProductCountResult
    {
        /// <summary>
        /// 品牌没共享报警货品数
        /// </summary>
        public int brandProductNotShareCount { get; set; }

        /// <summary>
        /// 非品牌共享报警货品数
        /// </summary>
        public int notBrandProductShareCount { get; set; }

        /// <summary>
        /// 品牌没共享忽略货品数
        /// </summary>
        public int brandProductNotShareIgloreCount { get; set; }

        /// <summary>
        /// 非品牌共享忽略货品数
        /// </summary>
        public int notBrandProductShareIgloreCount { get; set; }
    }
}
