/*
 * Lists leaf system categories for a shop together with the default stock assigned to each, and
 * sets or clears that per-shop default in RaldalinStypeDefaultStock. Each method works on the
 * IDataBase it is handed, adding parameters to it and then running one statement. The setter runs
 * a delete followed by an insert on the same object.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.Model.Result;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public class SType:ERP.Interface.ISType
    {
        /// <summary>
        /// 系统类别
        /// </summary>
        public virtual PageResult<List<STypeResult>> GetSTypePageList(STypeRequest request, IDataBase db)
        {
            db.PageSize = request.pageSize;
            // Both joins are LEFT joins, so categories with no default stock still appear, with
            // StockId and StockFullName null. The shopId test sits in the join condition, so
            // another shop's mapping neither filters the category out nor supplies its stock.
            db.AddSelect($@"SType st 
                            LEFT JOIN RaldalinStypeDefaultStock qsds ON st.sid = qsds.StypeId and qsds.shopId=@shopId
                            LEFT JOIN Stock s ON s.kid = qsds.StockId"
                , "st.TypeId");
            db.AddInParam("shopId", request.shopId);
            // A null or empty name adds no filter; otherwise the name is matched as a substring
            // anywhere in FullName.
            if (!string.IsNullOrEmpty(request.STypeFullName))
            {
                db.AddFilter(" st.FullName LIKE '%'+@STypeFullName+'%' ");
                db.AddInParam("STypeFullName", request.STypeFullName);
            }
            db.AddFilter(" st.sonnum=0  ");//只查询最底层类别
            db.ColumnNames = "st.sid,st.typeid AS STypeId,qsds.StockId AS StockId,st.FullName AS STypeFullName,s.FullName AS StockFullName";
            int rowCount;
            int pageCount;
            // The paging call fills rowCount and pageCount, which are copied into the result
            // alongside the requested page size.
            var dt = db.GetResultToTable(request.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<STypeResult>>()
            {
                data = dt.ToEntitiyList<STypeResult>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = request.pageSize
            };
        }
        /// <summary>
        /// 设置系统类别的默认仓库
        /// </summary>
        public bool AddRaldalinStypeDefaultStock(AddRaldalinStypeDefaultStockRequest request, IDataBase db)
        {
            //删除原来的
            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("shopId", request.shopId);
            // Deleting first keeps repeated calls from adding a second row for the same category
            // and shop. The delete's outcome is not checked, so a category with no existing row
            // goes straight to the insert.
            db.ExecSQL("DELETE RaldalinStypeDefaultStock WHERE STypeID=@STypeID and shopId=@shopId");
            //插入新的
            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("StockId", request.StockId);
            db.AddInParam("shopId", request.shopId);
            // The method returns the result of the insert alone.
            return db.ExecSQL("INSERT INTO RaldalinStypeDefaultStock (STypeID,StockId,shopId) VALUES(@STypeID,@StockId,@shopId)");
        }
        /// <summary>
        /// 删除系统类别的默认仓库
        /// </summary>
        public bool DeleteRaldalinStypeDefaultStock(DeleteRaldalinStypeDefaultStockRequest request, IDataBase db)
        {
            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("shopId", request.shopId);
            // Removes the mapping for one category and shop, after which the list query shows that
            // category with a null stock.
            return db.ExecSQL("DELETE RaldalinStypeDefaultStock WHERE STypeID=@STypeID and shopId=@shopId");
        }
    }
}
