/*
 * Keeps a per-shop log of order sync attempts in the RALDALINBuyLog table. Add first asks Exist
 * for a row with the same shop and order that is not in status 3. If one is found, it bumps that
 * row's sync count, status and desc through UpdateSyncCount and does not insert, so a repeated
 * failure for the same order updates one row instead of adding another. GetSuccessList pages
 * status-1 logs joined to their RaldalinNewBuy orders, and GetFailList pages every other status.
 * UpdateState, UpdateDesc and deleteLog change or remove rows later. Each method registers its
 * parameters on the shared IDataBase just before running its SQL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
	/// <summary>
	/// 数据访问类:RALDALINBuyLog
	/// </summary>
	public abstract class RALDALINBuyLogDal
	{
		public RALDALINBuyLogDal()
		{}
       
		/// <summary>
		/// 增加一条数据
		/// </summary>
        public virtual int Add(IDataBase db, RALDALINBuyLog model)
        {
            // A positive id means a row outside status 3 already exists for this shop and order; 0
            // means there is none.
            int exist = Exist(db, model);
            if (exist > 0)
            {
                //如果已经存在数据，则累加失败次数
                UpdateSyncCount(db, exist, model);
                // Returns the existing row's id, so the caller gets an id back whether the row was
                // inserted or updated.
                return exist;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("insert into RALDALINBuyLog(");
            sb.Append("OrderId,ErpOrderId,status,content,[desc],createTime,JobbatchId,shopID,syncCount,updateTime)");
            sb.Append(" values (");
            // A new row starts with syncCount 1 and an updateTime from the database clock, while
            // createTime below comes from this machine's clock.
            sb.Append("@OrderId,@ErpOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,GETDATE())");
            // Appending select @@IDENTITY makes the scalar result the id generated by the insert.
            sb.Append(";select @@IDENTITY");
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("ErpOrderId", model.ErpOrderId);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
            db.AddInParam("shopID", model.shopID);
            object obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
            {
                // 0 signals that no id came back, which callers cannot tell apart from an Exist
                // miss.
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }

        /// <summary>
        /// 判断是否已经存在
        /// </summary>
        public virtual int Exist(IDataBase db, RALDALINBuyLog model)
        {
            StringBuilder sb = new StringBuilder();
            db.AddInParam("orderID", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            // Rows in status 3 are ignored, so an order whose only logs are in status 3 gets a
            // fresh row from Add.
            sb.Append(" select Id from  RALDALINBuyLog where shopID=@shopID and orderID=@orderID and status not in('3') ");
            object obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }

        /// <summary>
        /// 获取成功记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
		public virtual List<RALDALINBuyLog> GetSuccessList(IDataBase db, int shopId, Dictionary<String, String> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
		{
			// The log is left-joined onto the order table, so order rows drive the result, and the
			// p.status filter below then keeps only orders that have a status-1 log.
			db.AddSelect(@"
               RaldalinNewBuy a 
               left join RALDALINBuyLog p on  a.orderID=p.orderID and a.shopId=p.shopId ", "p.ID");
            // ErpOrderId is read from the order's erpOrderNo, not from the log, and syncStatus and
            // message also come from the order row.
            db.ColumnNames = @" p.Id,p.OrderId,a.erpOrderNo as ErpOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,
                           a.issync as syncStatus,a.[message]
                           ";
           
            db.AddInWhere("p.status", "1");
            // The order number filter applies only when an "orderno" key is present and not empty;
            // the shop filter below always applies.
            if (param.ContainsKey("orderno") && !String.IsNullOrEmpty(param["orderno"]))
            {
                db.AddInWhere("p.OrderId", param["orderno"]);
            }
            db.AddInWhere("a.shopId", shopId+"");
            // Orders with isCancel 1, which UpdateCancel in the order DAL sets, are left out; the
            // -1 written by UpdateSyncTag and UpdateSyncMessage still passes this filter.
            db.AddFilter("a.isCancel!=1");
			db.PageSize = pageSize;
			db.SortColumnNames = "a.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINBuyLog>();
		}


        /// <summary>
        /// 获取失败记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<RALDALINBuyLog> GetFailList(IDataBase db, int shopId, Dictionary<String, String> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("RALDALINBuyLog p ", "p.ID");
            db.ColumnNames = @"  p.Id,p.OrderId,p.ErpOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.syncCount,p.updateTime ";
            // Every status except 1 counts as a failure here, including 2 and 3.
            db.AddFilter("p.status!=1");
            if (param.ContainsKey("orderno") && !String.IsNullOrEmpty(param["orderno"]))
            {
                db.AddInWhere("p.OrderId", param["orderno"]);
            }
            db.AddInWhere("p.shopId", shopId + "");
            db.PageSize = pageSize;
            // The most recently retried logs come first, because each UpdateSyncCount call
            // refreshes updateTime.
            db.SortColumnNames = "p.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINBuyLog>();
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public virtual RALDALINBuyLog GetModel(IDataBase db, int logId)
        {
            String sql = "select * from RALDALINBuyLog p where p.Id=@logId";
            db.AddInParam("logId", logId);
            return db.GetEntity<RALDALINBuyLog>(sql);
        }


        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public virtual RALDALINBuyLog GetModel(IDataBase db,String orderId,int shopId)
        {
            // Unlike Exist, this lookup does not skip rows in status 3.
            String sql = "select * from RALDALINBuyLog p where p.orderId=@orderId and shopId=@shopId";
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);
            return db.GetEntity<RALDALINBuyLog>(sql);
        }

        /// <summary>
        /// 更新状态
        /// </summary>
        public virtual Boolean UpdateState(IDataBase db, int logId, int status,String orderId,String shopId)
        {
            String sql = "update RALDALINBuyLog set [status]=@status,ErpOrderId=@ErpOrderId where Id=@logId";
            // The ERP order id is worked out again from the order id and the shop, and a shopId
            // that does not convert to an integer falls back to 0. For example, "abc" leads to
            // getBuyNumber(orderId, 0).
            String expOrderId = OrderImportUtil.getBuyNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", expOrderId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 更新失败次数
        /// </summary>
        public virtual void UpdateSyncCount(IDataBase db, int id, RALDALINBuyLog model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            // The increment happens inside SQL, so the read and write of syncCount are one
            // statement, and status and desc are overwritten with the model's values.
            String sql = "update RALDALINBuyLog set updateTime=GETDATE(),syncCount=syncCount+1,status=@status,[desc]=@desc where ID=@ID";
            db.ExecSQL(sql);
        }



        /// <summary>
        /// 更新失败次数
        /// </summary>
        public virtual void UpdateSyncCount(IDataBase db, int id)
        {
            db.AddInParam("ID", id);
            // Does the same increment and timestamp refresh as the other overload but leaves
            // status and desc unchanged.
            String sql = "update RALDALINBuyLog set updateTime=GETDATE(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(sql);
        }

        public virtual void UpdateDesc(IDataBase db, int id,String desc)
        {
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            String sql = "update RALDALINBuyLog set [desc]=@desc where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        public virtual void deleteLog(IDataBase db,RALDALINBuyLog model)
        {
            // Removes only the rows in status 2 or 3 for the order and shop; rows in status 1 or
            // any other status stay.
            String sql = "delete from RALDALINBuyLog where OrderId=@OrderId and status in(2,3) and shopID=@shopID ";
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            db.ExecSQLReturnObj(sql);
        }
	}
}
