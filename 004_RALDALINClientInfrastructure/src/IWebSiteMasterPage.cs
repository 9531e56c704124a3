namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 基础页
    /// </summary>
    public interface IWebSiteMasterPage
    {
        /// <summary>
        /// 页面标题
        /// </summary>
        string Title { get; set; }
        /// <summary>
        /// 页面关键字
        /// </summary>
        string Keywords { get; set; }
        /// <summary>
        /// 页面描述
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// body标签ID
        /// </summary>
        string BodyID { get; set; }
        /// <summary>
        /// 优化树url值
        /// </summary>
        string SelectedMenuUrl { get; set; }
        /// <summary>
        /// 查询参数
        /// </summary>
        string Param { get; set; }
    }
}
