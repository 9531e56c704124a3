/*
 * Lists SType rows page by page with each row's default stock for one shop, and sets or clears
 * that per-shop default in RaldalinStypeDefaultStock. The list joins SType to the default-stock
 * table and then to Stock, so StockId and StockFullName are null where no default exists.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Result;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    public class SType : ISType
    {
        public virtual PageResult<List<STypeResult>> GetSTypePageList(STypeRequest request, IDataBase db)
        {
            db.PageSize = request.pageSize;
            // shopId sits in the join condition, so types without a default for that shop still
            // appear; st.TypeId is given alongside the source.
            db.AddSelect(string.Format(@"SType st 
                            LEFT JOIN RaldalinStypeDefaultStock qsds ON st.rec = qsds.StypeId and qsds.shopId={0}
                            LEFT JOIN Stock s ON s.rec = qsds.StockId", request.shopId), "st.TypeId");

            // A null or empty name adds no filter; otherwise the parameter is matched anywhere
            // inside FullName.
            if (!string.IsNullOrEmpty(request.STypeFullName))
            {
                db.AddFilter(" st.FullName LIKE '%'+@STypeFullName+'%' ");
                db.AddInParam("STypeFullName", request.STypeFullName);
            }

            //只查明细
            db.AddFilter($" st.sonnum=0  ");

            // sid is SType.rec, which is the key the default-stock join uses, while STypeId
            // carries TypeId.
            db.ColumnNames = "st.rec as sid,st.TypeId AS STypeId,qsds.StockId AS StockId,st.FullName AS STypeFullName,s.FullName AS StockFullName";

            int rowCount;
            int pageCount;

            var sTypeTable = db.GetResultToTable(request.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<STypeResult>>
            {
                data = sTypeTable.ToEntitiyList<STypeResult>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = request.pageSize
            };
        }
        public bool AddRaldalinStypeDefaultStock(AddRaldalinStypeDefaultStockRequest request, IDataBase db)
        {
            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("shopId", request.shopId);
            // Deleting first means that, for rows written only here, each type and shop pair holds
            // at most one default. The insert adds its parameters again, and its result alone
            // becomes the return value.
            db.ExecSQL("DELETE RaldalinStypeDefaultStock WHERE STypeID=@STypeID and shopId=@shopId");


            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("StockId", request.StockId);
            db.AddInParam("shopId", request.shopId);
            return db.ExecSQL("INSERT INTO RaldalinStypeDefaultStock (STypeID,StockId,shopId) VALUES(@STypeID,@StockId,@shopId)");

        }

        public bool DeleteRaldalinStypeDefaultStock(DeleteRaldalinStypeDefaultStockRequest request, IDataBase db)
        {
            db.AddInParam("STypeID", request.STypeId);
            db.AddInParam("shopId", request.shopId);
            // Removes the default for this type and shop pair and returns what ExecSQL reports.
            return db.ExecSQL("DELETE RaldalinStypeDefaultStock WHERE STypeID=@STypeID and shopId=@shopId");
        }
    }
}
