/*
 * Keeps one sync log row per refund order in RaldalinRefundBillLog and provides the paged success
 * and failure views over it. addLog is the entry point: it builds a log model from a
 * RefundOrderIndex and, when the status is success, first deletes earlier status 2 and 3 rows. It
 * then calls Add on a NormalERP.RaldalinRefundBillLogDal instance. Add works as an upsert. Exist
 * looks for a row for the same shop and refund whose status is not 3. If one is found,
 * UpdateSyncCount increments it in place; otherwise a new row is inserted with SyncCount 1. Times
 * written by the update methods come from the database server's GETDATE().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN.NormalERP;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract class RaldalinRefundBillLogDal
    {
        #region Method
        public virtual int Add(IDataBase db, RaldalinRefundBillLog model)
        {
            // A positive ID means an existing row is reused. Its status and description are
            // overwritten, SyncCount goes up by one, and the existing ID is returned instead of a
            // new one.
            int id = Exist(db, model);
            if (id > 0 )
            {
                 UpdateSyncCount(db,id,model);
                 return id;
            }
            string sql = @"insert into RaldalinRefundBillLog(
                                ShopId,
                                RefundNo,
                                ErpRefundNo,
                                [Status],
                                Content,
                                [Desc],
                                CreateTime,
                                UpdateTime,
                                SyncCount,
                                JobbatchId   
                            ) values (
                                @ShopId,
                                @RefundNo,
                                @ErpRefundNo,
                                @Status,
                                @Content,
                                @Desc,
                                @CreateTime,
                                @UpdateTime,
                                @SyncCount,
                                @JobbatchId 
                            );select @@IDENTITY";
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("RefundNo", model.RefundNo);
            db.AddInParam("ErpRefundNo", model.ErpRefundNo);
            db.AddInParam("Status", model.Status);
            db.AddInParam("Content", model.Content);
            db.AddInParam("Desc", model.Desc);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            // A new row starts at SyncCount 1. Each later Add for the same refund then raises the
            // count through UpdateSyncCount.
            db.AddInParam("SyncCount", 1);
            db.AddInParam("JobbatchId", model.JobbatchId);
            object obj = db.ExecSQLReturnObj(sql);
            if (obj == null)
            {
                return 0;
            }
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// 检查退单日志是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual int Exist(IDataBase db, RaldalinRefundBillLog model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("RefundNo", model.RefundNo);
            db.AddInParam("ShopId", model.ShopId);
            // Status 3 rows are excluded, so a refund whose only row has status 3 gets a fresh row
            // from Add instead of an update.
            strSql.Append(" select Id from  RaldalinRefundBillLog where shopID=@ShopId and RefundNo=@RefundNo and Status not in('3') ");
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return 0;
            }
            // Gives 0 when no row matches, which Add reads as "insert".
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// 根据条件获取分页列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<RaldalinRefundBillLog> GetSuccessList(IDataBase db,int shopId,Dictionary<string,string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
           
            string filter = string.Empty;
            // The search term is passed as a parameter and wrapped in % on the SQL side. It
            // matches any substring of either the marketplace refund number or the ERP refund
            // number.
            if (param.ContainsKey("refundNo") && !string.IsNullOrEmpty(param["refundNo"]))
            {
                filter += @" and (p.refundNo like '%'+@refundNo+'%' or a.ErpRefundNo like '%'+@refundNo+'%')";
                db.AddInParam("refundNo", param["refundNo"]);
            }
            // Rows are driven by RaldalinRefundBill for the shop. Because the where clause tests
            // p.status, only bills that have a log row with the requested status come back.
            string y = @"(select  p.Id,p.RefundNo,a.ErpRefundNo,p.[Status],p.Content,p.[Desc],p.CreateTime,p.JobbatchId
                              from RaldalinRefundBill a 
                              left join RaldalinRefundBillLog p on  a.refundNo=p.refundNo and a.shopId=p.shopId 
                              where p.status=@status and a.shopId=@shopId " + filter + ") y";

            // Fixes the status filter to 1 for this list, the success view that GetFailList
            // complements.
            db.AddInParam("status", 1);
            db.AddInParam("shopId", shopId);
            db.PageSize = pageSize;
            // The derived table y carries the filters, and the helper pages it by y.ID in
            // descending order.
            db.AddSelect(y, "y.ID desc");
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinRefundBillLog>();
        }


        public virtual List<RaldalinRefundBillLog> GetFailList(IDataBase db,int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("RaldalinRefundBillLog p ", "p.ID");

            db.ColumnNames = " p.shopId,p.Id,p.RefundNo,p.ErpRefundNo,p.[Status],p.Content,p.[Desc],p.CreateTime,p.JobbatchId,p.SyncCount,p.UpdateTime ";
            // Every status other than 1 counts as a failure here, and the newest updates are
            // listed first.
            db.AddFilter("p.status!=1");
            if (param.ContainsKey("refundNo") && !string.IsNullOrEmpty(param["refundNo"]))
            {
                db.AddInWhere("p.refundNo", param["refundNo"]);
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "p.updateTime desc";
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinRefundBillLog>();
        }
        /// <summary>
        /// 获取单个对象实体
        /// </summary>
        /// <returns></returns>
        public virtual RaldalinRefundBillLog GetModel(IDataBase db, int logId)
        {
            string sql = "select * from RaldalinRefundBillLog p where p.Id=@logId";
            db.AddInParam("logId", logId);
            return db.GetEntity<RaldalinRefundBillLog>(sql);
        }
        public virtual RaldalinRefundBillLog GetModel(IDataBase db, string orderId, int shopId)
        {
            string sql = "select * from RaldalinRefundBillLog p where p.orderId=@orderId and shopId=@shopId";
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);
            return db.GetEntity<RaldalinRefundBillLog>(sql);
        }
        /// <summary>
        /// 更新单据状态
        /// </summary>
        /// <returns></returns>
        public virtual bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            string sql = "update RaldalinRefundBillLog set [status]=@status,ErpRefundNo=@ErpOrderId where Id=@logId";
            // The ERP refund number is derived again from the order ID and shop. The shop ID
            // arrives as a string and becomes 0 if it cannot be converted.
            string erpOrderId = global::RALDALIN.Client.Business.Sync.ERP.Version.OrderImportUtil.getErpRefundBillNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erpOrderId);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 更新同步次数、状态及描述
        /// </summary>
        /// <param name="id"></param>
        public virtual void UpdateSyncCount(IDataBase db,int id, RaldalinRefundBillLog model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("Status", model.Status);
            db.AddInParam("Desc", model.Desc);
            // UpdateTime uses the database server clock, unlike the insert in Add, which sends
            // DateTime.Now from the client.
            string sql = "update RaldalinRefundBillLog set UpdateTime=GETDATE(),SyncCount=SyncCount+1,[Status]=@Status,[Desc]=@Desc where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Only touches UpdateTime and SyncCount, leaving status and description as they were.
        /// </summary>
        public virtual void UpdateSyncCount(IDataBase db, int id)
        {
            db.AddInParam("ID", id);
            string sql = "update RaldalinRefundBillLog set UpdateTime=GETDATE(),SyncCount=SyncCount+1 where ID=@ID";
            db.ExecSQL(sql);
        }

        public virtual void UpdateDesc(IDataBase db, int id, string desc)
        {
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            string sql = "update RaldalinRefundBillLog set [desc]=@desc where ID=@ID";
            db.ExecSQL(sql);
        }

        public virtual  void addLog(int shopId, int JobbatchId, RefundOrderIndex index, string desc, int status,string erpOrderId,IDataBase db=null)
        {
            if (db == null)
            {
                // Opens the shop's database by shop ID when the caller has not supplied one.
                db = DataBaseHelper.GetDB(shopId.ToString());
            }
            // The insert goes through the NormalERP subclass instance, so any override of Add or
            // Exist there applies to this log write.
            NormalERP.RaldalinRefundBillLogDal log = new NormalERP.RaldalinRefundBillLogDal();
            RaldalinRefundBillLog qr = new RaldalinRefundBillLog();
            qr.ShopId = shopId;
            qr.RefundNo = index.refundOrderID;
            qr.Status = status;
            qr.Content = index.GetJsonByObj();
            qr.Desc = desc;
            // As in addRelation, an empty ERP number is replaced by the one derived from refund ID
            // and shop.
            if (string.IsNullOrEmpty(erpOrderId))
            {
                  qr.ErpRefundNo = global::RALDALIN.Client.Business.Sync.ERP.Version.OrderImportUtil.getErpRefundBillNumber(index.refundOrderID,shopId); 
            }
            else
            {
               qr.ErpRefundNo=erpOrderId ;
            }

            qr.JobbatchId = JobbatchId;
            //保存成功  删除之前的错误记录
            if (qr.Status == (int)OrderStatus.success)
            {
                // The delete runs before Add so the earlier failure is not reused. Trace: a status
                // 2 row with ID 7 exists, and a success arrives. deleteLog removes row 7, Exist
                // finds no row, and a new row is inserted with SyncCount 1. Without the delete,
                // Exist would return 7 and that row would be updated in place.
                deleteLog(db, qr);
            }
            log.Add(db, qr);
        }

        /// <summary>
        /// 删除　之前失败的订单记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        public virtual void deleteLog(IDataBase db, RaldalinRefundBillLog model)
        {
            db.AddInParam("RefundNo", model.RefundNo);
            db.AddInParam("ShopId", model.ShopId);
            // Same rule as DeleteError in RaldalinRefundBillDal: only status 2 and 3 rows for the
            // refund in this shop are removed.
            string sql = "delete from RaldalinRefundBillLog where RefundNo=@RefundNo and status in(2,3) and shopID=@ShopId ";
            db.ExecSQLReturnObj(sql);
        }

        #endregion
    }
}
