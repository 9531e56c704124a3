using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// 功能：分页查询接口
    /// 创建日期：2012年10月26日
    /// </summary>
   public partial interface IQuery
    {
        #region 属性
        /// <summary>
        /// 查询字段名集合
        /// </summary>
        string ColumnNames { get; set; }

        /// <summary>
        /// 排序列集合
        /// </summary>
        string SortColumnNames { get; set; }

        /// <summary>
        /// 页码大小
        /// </summary>
        int PageSize { get; set; }
        #endregion

        #region  分页处理

        /// <summary>
        /// 计算总数
        /// </summary> 
        void GetCount(out int rowCount, out int pageCount);

        /// <summary>
        /// 获取结果集(多查询条件模式使用,不需要返回总数与页数)
        /// </summary> 
        DataTable GetResultToTable(int pageIndex);

        DataTable GetResultToTable(int pageIndex, out int rowCount, out int pageCount);

        /// <summary>
        /// 获取结果集
        /// </summary>
        /// <remarks>需要手动关闭DataReader</remarks> 
        SafeDataReader GetResultToReader(int pageIndex);

        SafeDataReader GetResultToReader(int pageIndex, out int rowCount, out int pageCount);

        /// <summary>
        /// 获取结果集
        /// </summary>
        /// <remarks>需要手动关闭DataReader</remarks> 
        List<T> GetResultToList<T>(int pageIndex) where T : class;

        List<T> GetResultToList<T>(int pageIndex, out int rowCount, out int pageCount) where T : class;

        /// <summary>
        /// 统计记录
        /// </summary>
        /// <remarks>需要手动关闭DataReader</remarks> 
        SafeDataReader GetTotalToReader();
       
        #endregion
    }
}
