/*
 * Keeps one log row per ERP customer and salesman pair within a shop, recording the e-commerce
 * store and employee they were uploaded as, with a message and a state. GetUploadLog pages through
 * one shop's rows, with an optional keyword filter. AddUploadLog first looks the pair up and hands
 * an existing row to UpdateUploadLog, inserting only when none is found. Every method builds its
 * SQL locally and registers values on the passed IDataBase through AddInParam before the execute
 * call that uses them.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 客户业务员关系上传日志
    /// </summary>
    public abstract class RaldalinCustomerSalesManRelationUploadLogDal
    {
        /// <summary>
        /// 客户业务员关系上传日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual QueryListResult<RaldalinCustomerSalesManRelationUploadLog> GetUploadLog(IDataBase db, QueryPageParam param)
        {
            // The shop filter is the only mandatory condition, so without a keyword every log row
            // of that shop is listed.
            string sqlMore = string.Format(@"select *
                                FROM  RaldalinCustomerSalesManRelationUploadLog q 
                                WHERE q.shopId={0}
                                ", param.shopId);

            //关键字查询：
            if (!string.IsNullOrEmpty(param.keyword))
            {
                db.AddInParam("keyword", param.keyword);
                // The keyword matches as a substring in any of five columns: ERP customer number
                // or name, salesman name, store name or employee name. For example, keyword 'Li'
                // matches a row whose ErpEtypeName contains 'Li'. The OR group is parenthesised so
                // it is ANDed with the shop filter as one condition.
                sqlMore += @" and ( q.ErpBtypeNo like '%'+@keyword+'%'
         or q.ErpBtypeName like '%'+@keyword+'%'  or q.ErpEtypeName like '%'+@keyword+'%' or q.EcShopStoreName like '%'+@keyword+'%' or q.EcShopEmployeeName like '%'+@keyword+'%') ";
            }


            //搜索
            db.PageSize = param.pageSize;
            // The whole filtered query becomes a derived table aliased y, and y.Id, the log row
            // key, is passed alongside it to the paged select.
            db.AddSelect("(" + sqlMore + ")y", "y.Id");

            int allcount, pagecount;
            // Fetches only the requested page and returns the total matching row count and the
            // page count through the out parameters.
            DataTable dt = db.GetResultToTable(param.pageIndex, out allcount, out pagecount);

            // Page index and size are echoed back from the request, while count and pagecount come
            // from the database call.
            return new QueryListResult<RaldalinCustomerSalesManRelationUploadLog>
            {
                list = dt.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),
                count = allcount,
                pageindex = param.pageIndex,
                pagesize = param.pageSize,
                pagecount = pagecount
            };


        }


      
        /// <summary>
        /// 客户业务员关系上传日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        public virtual bool AddUploadLog(IDataBase db, RaldalinCustomerSalesManRelationUploadLog param)
        {
            //电商平台门店&ERP的客户&业务员&公司（ID+编号+名称）
            string sql = @"SELECT Id FROM RaldalinCustomerSalesManRelationUploadLog q 
                                       WHERE  q.ErpBtypeId=@QueryErpBtypeId AND q.ErpEtypeId=@QueryErpEtypeId and shopId=@QueryShopId ";
            // The lookup key is the ERP customer id, ERP salesman id and shop id. These parameters
            // carry a Query prefix, so their names differ from the insert and update parameters
            // added later.
            db.AddInParam("QueryErpBtypeId", param.ErpBtypeID);
            db.AddInParam("QueryErpEtypeId", param.ErpEtypeId);
            db.AddInParam("QueryShopId", param.ShopId);
            if (db.GetDataRow(sql) != null)
            {//存在就更新
                // An existing row is updated rather than duplicated. The update's result is
                // returned and the insert below is skipped.
                return UpdateUploadLog(db, param);
            }
            string sql1 = @"INSERT RaldalinCustomerSalesManRelationUploadLog(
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
            // The single CreateDate value fills both the CreateDate and UpdateTime columns, so a
            // new row starts with equal timestamps.
            db.AddInParam("CreateDate", DateTime.Now);
            db.AddInParam("Message", param.Message);
            db.AddInParam("State", param.State);
            db.AddInParam("ShopId", param.ShopId);

            // The bool from ExecSQL is the method's result for the insert path.
            return db.ExecSQL(sql1);
        }


        /// <summary>
        /// 客户业务员关系上传日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        public virtual bool UpdateUploadLog(IDataBase db, RaldalinCustomerSalesManRelationUploadLog param)
        {
            // The three key columns appear only in the WHERE clause, so an update never moves a
            // row to another customer, salesman or shop. CreateDate keeps the value written at
            // insert.
            string sqlUpdate = @"Update RaldalinCustomerSalesManRelationUploadLog 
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
            // UpdateTime takes the current time on every update, while the other columns are
            // overwritten from param.
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("Message", param.Message);
            db.AddInParam("State", param.State);
            db.AddInParam("ShopId", param.ShopId);

            return db.ExecSQL(sqlUpdate);
        }
    }
}
