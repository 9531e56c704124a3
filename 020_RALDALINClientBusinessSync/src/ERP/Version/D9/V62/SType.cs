/*
 * Lists leaf SType rows a page at a time, each with its default stock for one shop, and sets or
 * clears that default in RaldalinStypeDefaultStock. Every method builds its SQL on the IDataBase
 * it is given and binds its parameters before running it. The add method runs its delete and its
 * insert on that same object, one after the other.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.Model.Result;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    [Export(typeof(ERP.Interface.ISType))]
    public class SType : ERP.Interface.ISType
    {
        /// <summary>
        /// Builds a paged select. The shop id sits in the join condition, so a type with no default
        /// for that shop still appears, with StockId and StockFullName null.
        /// </summary>
        public virtual PageResult<List<STypeResult>> GetSTypePageList(STypeRequest request, IDataBase db)
        {
            db.PageSize = request.pageSize;
            db.AddInParam("shopId", request.shopId);
            db.AddSelect(@"SType st 
                            LEFT JOIN RaldalinStypeDefaultStock qsds ON st.sid = qsds.StypeId and qsds.shopId=@shopId
                            LEFT JOIN Stock s ON s.kid = qsds.StockId","st.TypeId");
            // The name filter is a substring match and is left out when the name is null or empty.
            if (!string.IsNullOrEmpty(request.STypeFullName))
            {
                db.AddFilter(" st.FullName LIKE '%'+@STypeFullName+'%' ");
                db.AddInParam("STypeFullName", request.STypeFullName);
            }
            // Only types whose soncount is 0 are listed.
            db.AddFilter(" st.soncount=0  ");
            db.ColumnNames = "st.sid,st.typeid AS STypeId,qsds.StockId AS StockId,st.FullName AS STypeFullName,s.FullName AS StockFullName";
            int pageCount = 0, rowCount = 0;
            // rowCount and pageCount come back through out parameters and are copied into the
            // result with the requested page size.
            var dt = db.GetResultToTable(request.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<STypeResult>>
            {
                data = dt.ToEntitiyList<STypeResult>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = request.pageSize
            };
        }
        /// <summary>
        /// Deleting first means the STypeID and shop pair ends up with only the one row that is
        /// inserted, in place of whatever rows it had.
        /// </summary>
        public bool AddRaldalinStypeDefaultStock(AddRaldalinStypeDefaultStockRequest request, IDataBase db)
        {
            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("shopId", request.shopId);
            db.ExecSQL(@"DELETE RaldalinStypeDefaultStock WHERE STypeID=@STypeID and shopId=@shopId");

            // The insert binds all three of its parameters itself.
            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("StockId", request.StockId);
            db.AddInParam("shopId", request.shopId);
            return db.ExecSQL(@"INSERT INTO RaldalinStypeDefaultStock (STypeID,StockId,shopId) VALUES(@STypeID,@StockId,@shopId)");
        }
        /// <summary>
        /// Removes every default-stock row for the STypeID and shop pair.
        /// </summary>
        public bool DeleteRaldalinStypeDefaultStock(DeleteRaldalinStypeDefaultStockRequest request, IDataBase db)
        {
            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("shopId", request.shopId);
            return db.ExecSQL(@"DELETE RaldalinStypeDefaultStock WHERE STypeID=@STypeID and shopId=@shopId");
        }
    }
}
