using System.ComponentModel.DataAnnotations;

namespace RALDALIN.Client.UI.Models.MiniApi
{
    /// <summary>
    /// 页面查询基础参数
    /// </summary>
    public class PageQueryBaseParam
    {
        /// <summary>
        /// 每页数量
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        public int pageIndex { get; set; }
        /// <summary>
        /// 关键字
        /// </summary>
        public string keyword { get; set; }
    }



}
