/*
 * Stores and pages the results of uploading customer–salesman relations, keyed on the ERP Btype id
 * and Etype id within a shop. AddUploadLog looks that key up first. When a row is found, it hands
 * the whole record to UpdateUploadLog instead of inserting. GetUploadLog lists one shop's rows,
 * with an optional keyword search, through the db paging call. All methods pass their values as
 * parameters on the given db.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// 客户业务员关系上传日志
    /// </summary>
    public class RaldalinCustomerSalesManRelationUploadLogDal : InterFace.RaldalinCustomerSalesManRelationUploadLogDal
    {
        /// <summary>
        /// 获取上传日志
        /// </summary>
        public override QueryListResult<RaldalinCustomerSalesManRelationUploadLog> GetUploadLog(IDataBase db, QueryPageParam param)
        {
                                            
            // string.Format fills in the database prefix. The shop filter always applies, and the
            // keyword filter below only when a keyword is given.
            string sql = string.Format(@"select *
                                FROM  {0}RaldalinCustomerSalesManRelationUploadLog q 
                                WHERE q.shopId=@shopId
                                ", "raldalin_sys_data..");
            db.AddInParam("shopId", param.shopId);

            if (!string.IsNullOrEmpty(param.keyword))
            {
                db.AddInParam("keyword", param.keyword);
                // The keyword matches as a substring of the Btype number, Btype name, Etype name
                // or store name. It goes in as a parameter and only the wildcards are added in
                // SQL, so for example keyword 12 matches an ErpBtypeNo of A123.
                sql += " and ( q.ErpBtypeNo like '%'+@keyword+'%' or q.ErpBtypeName like '%'+@keyword+'%' or q.ErpEtypeName like '%'+@keyword+'%' or q.EcShopStoreName like '%'+@keyword+'%') ";
            }


            db.PageSize = param.pageSize;
            // The finished query is wrapped as derived table y so the paging call can page over
            // it, with y.Id as its key column.
            db.AddSelect("(" + sql + ")y", "y.Id");
            int rowcount, pagecount;
            // rowcount and pagecount from the paging call are copied into the result, and the list
            // holds only the rows of page param.pageIndex.
            var dt = db.GetResultToTable(param.pageIndex, out rowcount, out pagecount);
            return new QueryListResult<RaldalinCustomerSalesManRelationUploadLog>
            {
                list = dt.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),
                count = rowcount,
                pageindex = 0,
                pagesize = 15,
                pagecount = pagecount
            };
        }

        /// <summary>
        /// 添加上传日志
        /// </summary>
        public override bool AddUploadLog(IDataBase db, RaldalinCustomerSalesManRelationUploadLog param)
        {           

            // The two ERP ids plus the shop identify a log row. The Search-prefixed parameter
            // names keep these lookup values apart from the names that the insert or update adds
            // later on the same db.
            string seachs = @"SELECT Id FROM raldalin_sys_data..RaldalinCustomerSalesManRelationUploadLog q 
                                       WHERE  q.ErpBtypeId=@SearchErpBtypeId AND q.ErpEtypeId=@SearchErpEtypeId and shopId=@SearchShopId ";
            db.AddInParam("SearchErpBtypeId", param.ErpBtypeID);
            db.AddInParam("SearchErpEtypeId", param.ErpEtypeId);
            db.AddInParam("SearchShopId", param.ShopId);
            var row = db.GetDataRow(seachs);
            if (row != null)
            {
                // An existing row is overwritten instead of being duplicated, and the update's
                // result is returned.
                return UpdateUploadLog(db,param);
            }

            // @CreateDate fills both CreateDate and UpdateTime, so a new row starts with both
            // times equal.
            string sql = @"INSERT raldalin_sys_data..RaldalinCustomerSalesManRelationUploadLog(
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
            db.AddInParam("ShopId", param.ShopId);            

            // Returns the ExecSQL result of the insert.
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 修改上传日志
        /// </summary>
        public override bool UpdateUploadLog(IDataBase db, RaldalinCustomerSalesManRelationUploadLog param)
        {
            // The three key columns appear only in the WHERE clause, and CreateDate is missing
            // from the SET list, so these columns keep their stored values.
            string sql = @"Update raldalin_sys_data..RaldalinCustomerSalesManRelationUploadLog 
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

            // UpdateTime is taken from the client clock at the time of the call.
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("Message", param.Message);
            db.AddInParam("State", param.State);
            db.AddInParam("ShopId", param.ShopId);
            return db.ExecSQL(sql);
        }

      

       
    }
}
