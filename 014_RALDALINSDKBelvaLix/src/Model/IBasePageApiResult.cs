using System.Collections.Generic;

namespace RALDALIN.SDK.BelvaLix.Model
{
    /// <summary>
    /// 接口返回列表数据结果基类
    /// </summary>
    public interface IBasePageApiResult<T>
    {
        /// <summary>
        /// 总条数
        /// </summary>
        int DataCount { get; set; }

        /// <summary>
        /// 当前页数
        /// </summary>
        int CurrentPage { get; set; }

        /// <summary>
        /// 总页数
        /// </summary>
        int TotalPage { get; set; }

        /// <summary>
        /// 数据集
        /// </summary>
        List<T> Details { get; set; }
    }
}
