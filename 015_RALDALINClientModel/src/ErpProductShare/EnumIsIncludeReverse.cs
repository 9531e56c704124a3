namespace RALDALIN.Client.Model.ErpProductShare
{
    /// <summary>
    /// 包含规则枚举
    /// </summary>
    public enum EnumIsIncludeReverse
    {
        /// <summary>
        /// 白名单
        /// </summary>
        white = 0,
        /// <summary>
        /// 黑名单
        /// </summary>
        black = 1,
        /// <summary>
        /// 按照分类指定
        /// </summary>
        category = 2,
        Include = 3,
        Exclude = 4,
    }
}
