/*
 * Lists product categories with each one's default stock for a shop, one page at a time, and sets
 * or clears that per-shop default. The paged query builds everything on the passed IDataBase
 * first: page size, source tables, parameters, filters and columns. Only then does it fetch the
 * table and map the rows to results. Both write methods key rows on category and shop, and setting
 * a default deletes before it inserts.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Result;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    /// 类别信息
    /// </summary>
    public class SType : ISType
    {
        /// <summary>
        /// 获取类别列表
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="db">数据库上下文</param>
        /// <returns>类别分页列表</returns>
        public virtual PageResult<List<STypeResult>> GetSTypePageList(STypeRequest request, IDataBase db)
        {
            db.PageSize = request.pageSize;
            // The LEFT JOINs keep categories that have no default stock for this shop, returning
            // null StockId and StockFullName. The shop condition sits in the join rather than a
            // filter, so defaults saved for other shops never drop a category from the list.
            db.AddSelect(@"SType st 
                            LEFT JOIN RaldalinStypeDefaultStock qsds ON st.sid = qsds.StypeId and qsds.shopId=@shopId
                            LEFT JOIN Stock s ON s.kid = qsds.StockId", "st.TypeId");
            db.AddInParam("shopId", request.shopId);

            if (!string.IsNullOrEmpty(request.STypeFullName))
            {
                // The wildcards on both sides match the name anywhere in FullName; a null or empty
                // name adds no filter at all.
                db.AddFilter(" st.FullName LIKE '%'+@STypeFullName+'%' ");
                db.AddInParam("STypeFullName", request.STypeFullName);
            }
            // Only categories whose soncount is 0 are listed.
            db.AddFilter(" st.soncount=0  ");
            db.ColumnNames = @"st.sid,st.typeid AS STypeId,qsds.StockId AS StockId,st.FullName AS STypeFullName,s.FullName AS StockFullName";
            int pageCount;
            int rowCount;
            // The call also fills rowCount and pageCount, which are copied into the result.
            DataTable result = db.GetResultToTable(request.pageIndex, out rowCount, out pageCount);
            PageResult<List<STypeResult>> pageResult = new PageResult<List<STypeResult>>
            {
                data = result.ToEntitiyList<STypeResult>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = request.pageSize
            };
            return pageResult;
        }
        /// <summary>
        /// 类别添加默认仓库
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="db">数据库上下文</param>
        /// <returns>该方法是否执行成功</returns>
        public bool AddRaldalinStypeDefaultStock(AddRaldalinStypeDefaultStockRequest request, IDataBase db)
        {
            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("shopId", request.shopId);
            // Clearing any existing default for this category and shop first means repeated calls
            // replace the row rather than add another.
            db.ExecSQL(@"DELETE RaldalinStypeDefaultStock WHERE STypeID=@STypeID and shopId=@shopId");
            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("StockId", request.StockId);
            db.AddInParam("shopId", request.shopId);
            // Only the insert's outcome is returned; the delete's result is not checked.
            return db.ExecSQL(@"INSERT INTO RaldalinStypeDefaultStock (STypeID,StockId,shopId) VALUES(@STypeID,@StockId,@shopId)");
        }
        /// <summary>
        /// 类别删除默认仓库
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="db">数据库上下文</param>
        /// <returns>该方法是否执行成功</returns>
        public bool DeleteRaldalinStypeDefaultStock(DeleteRaldalinStypeDefaultStockRequest request, IDataBase db)
        {
            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("shopId", request.shopId);
            // Removes the default whatever stock it points to, returning ExecSQL's result.
            return db.ExecSQL(@"DELETE RaldalinStypeDefaultStock WHERE STypeID=@STypeID and shopId=@shopId");
        }
    }
}
