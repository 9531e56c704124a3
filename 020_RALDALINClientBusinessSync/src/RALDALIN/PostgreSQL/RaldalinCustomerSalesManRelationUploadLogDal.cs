/*
 * Keeps one upload-log row per ERP Btype Id, Etype Id and shop in
 * RaldalinCustomerSalesManRelationUploadLog. AddUploadLog acts as an upsert: it looks up that key
 * and calls UpdateUploadLog when a row exists, otherwise it inserts one. GetUploadLog pages a
 * shop's rows, with an optional keyword search, and wraps them in a QueryListResult along with the
 * paging figures.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    public class RaldalinCustomerSalesManRelationUploadLogDal : InterFace.RaldalinCustomerSalesManRelationUploadLogDal
    {
        public override QueryListResult<RaldalinCustomerSalesManRelationUploadLog> GetUploadLog(IDataBase db, QueryPageParam param)
        {
            // shopId is formatted into the SQL text, while the keyword is bound as a parameter.
            string selectSql = string.Format(@"select *
                                FROM  RaldalinCustomerSalesManRelationUploadLog q 
                                WHERE q.shopId={0}
                                ", param.shopId);
            // The keyword is wrapped in % for a substring LIKE across five number and name
            // columns. For example, "ab" becomes "%ab%".
            if (!string.IsNullOrEmpty(param.keyword))
            {
                db.AddInParam("keyword", "%" + param.keyword + "%");
                selectSql += @" and ( q.ErpBtypeNo like @keyword 
                                or q.ErpBtypeName like @keyword
                                or q.ErpEtypeName like @keyword
                                or q.EcShopStoreName like @keyword
                                or q.EcShopEmployeeName like @keyword) ";
            }
            db.PageSize = param.pageSize;
            // No SortColumnNames is set here, unlike the other paged lists. Paging keys on y.Id.
            db.AddSelect("(" + selectSql + ")y", "y.Id");
            int totalCount, pageCount;
            var dt = db.GetResultToTable(param.pageIndex, out totalCount, out pageCount);
            return new QueryListResult<RaldalinCustomerSalesManRelationUploadLog>
            {
                list = dt.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),
                count = totalCount,
                pageindex = param.pageIndex,
                pagesize = param.pageSize,
                pagecount = pageCount
            };
        }

        /// <summary>
        /// The lookup uses check-prefixed parameter names, which differ from the ErpBtypeId,
        /// ErpEtypeId and ShopId names that the insert or update then adds to the same db. A ShopId
        /// that is null or empty converts to 0.
        /// </summary>
        public override bool AddUploadLog(IDataBase db, RaldalinCustomerSalesManRelationUploadLog param)
        {
            string selectSql = @"SELECT Id FROM RaldalinCustomerSalesManRelationUploadLog q 
                                       WHERE  q.ErpBtypeId=@checkBtypeId AND q.ErpEtypeId=@checkEtypeId and shopId=@checkShopId ";
            db.AddInParam("checkBtypeId", param.ErpBtypeID);
            db.AddInParam("checkEtypeId", param.ErpEtypeId);
            db.AddInParam("checkShopId", param.ShopId.ToInt32IfNullOrEmpty(0));
            if (db.GetDataRow(selectSql) != null)
            {
                return UpdateUploadLog(db, param);
            }
            // The single @CreateDate value fills both CreateDate and UpdateTime, so a new row
            // starts with equal timestamps.
            string strSql = @"INSERT INTO RaldalinCustomerSalesManRelationUploadLog(
                                EcShopStoreID,EcShopStoreNo,EcShopStoreName,EcShopEmployeeID,EcShopEmployeeNo,EcShopEmployeeName,
                                ErpBtypeId,ErpBtypeNo,ErpBtypeName,ErpEtypeId,ErpEtypeNO,ErpEtypeName,CreateDate,UpdateTime,Message,State,ShopId)
                               VALUES(@EcShopStoreID,@EcShopStoreNo,@EcShopStoreName,@EcShopEmployeeID,@EcShopEmployeeNo,@EcShopEmployeeName,
                                   @ErpBtypeId,@ErpBtypeNo,@ErpBtypeName,@ErpEtypeId,@ErpEtypeNO,@ErpEtypeName,@CreateDate,@CreateDate,@Message,@State,@ShopId)
                                ";

            db.AddInParam("EcShopStoreID", param.EcShopStoreID);
            db.AddInParam("EcShopStoreNo", param.EcShopStoreNo);
            db.AddInParam("EcShopStoreName", param.EcShopStoreName);
            db.AddInParam("EcShopEmployeeID", param.EcShopEmployeeID);
            db.AddInParam("EcShopEmployeeNo", param.EcShopEmployeeNo);
            db.AddInParam("EcShopEmployeeName", param.EcShopEmployeeName);

            db.AddInParam("ErpBtypeId", param.ErpBtypeID);
            db.AddInParam("ErpBtypeNo", param.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", param.ErpBtypeName);

            db.AddInParam("ErpEtypeId", param.ErpEtypeId);
            db.AddInParam("ErpEtypeNo", param.ErpEtypeNo);
            db.AddInParam("ErpEtypeName", param.ErpEtypeName);

            db.AddInParam("CreateDate", DateTime.Now);
            db.AddInParam("Message", param.Message);
            db.AddInParam("State", param.State);
            db.AddInParam("ShopId", param.ShopId.ToInt32IfNullOrEmpty(0));
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Matches on ErpBtypeId, ErpEtypeId and ShopId, and overwrites every other stored column
        /// except CreateDate, with a fresh UpdateTime. Returns the result of ExecSQL.
        /// </summary>
        public override bool UpdateUploadLog(IDataBase db, RaldalinCustomerSalesManRelationUploadLog param)
        {
            string strSql = @"Update RaldalinCustomerSalesManRelationUploadLog 
                               set
                                EcShopStoreID=@EcShopStoreID,EcShopStoreNo=@EcShopStoreNo,EcShopStoreName=@EcShopStoreName,
                                EcShopEmployeeID=@EcShopEmployeeID,EcShopEmployeeNo=@EcShopEmployeeNo,EcShopEmployeeName=@EcShopEmployeeName,
                                ErpBtypeNo=@ErpBtypeNo,ErpBtypeName=@ErpBtypeName,
                                ErpEtypeNO=@ErpEtypeNO,ErpEtypeName=@ErpEtypeName,
                                Message=@Message,State=@State,UpdateTime=@UpdateTime 
                               where
                                ErpBtypeId=@ErpBtypeId  and ErpEtypeId=@ErpEtypeId and ShopId=@ShopId
                                ";

            db.AddInParam("EcShopStoreID", param.EcShopStoreID);
            db.AddInParam("EcShopStoreNo", param.EcShopStoreNo);
            db.AddInParam("EcShopStoreName", param.EcShopStoreName);
            db.AddInParam("EcShopEmployeeID", param.EcShopEmployeeID);
            db.AddInParam("EcShopEmployeeNo", param.EcShopEmployeeNo);
            db.AddInParam("EcShopEmployeeName", param.EcShopEmployeeName);

            db.AddInParam("ErpBtypeId", param.ErpBtypeID);
            db.AddInParam("ErpBtypeNo", param.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", param.ErpBtypeName);

            db.AddInParam("ErpEtypeId", param.ErpEtypeId);
            db.AddInParam("ErpEtypeNo", param.ErpEtypeNo);
            db.AddInParam("ErpEtypeName", param.ErpEtypeName);

            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("Message", param.Message);
            db.AddInParam("State", param.State);
            db.AddInParam("ShopId", param.ShopId.ToInt32IfNullOrEmpty(0));
            return db.ExecSQL(strSql);
        }
    }
}
