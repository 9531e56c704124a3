/*
 * Stores and looks up the link between a marketplace refund order and its ERP refund number in the
 * RaldalinRefundBill table, and clears earlier failure rows for the same refund from
 * RaldalinRefundBillLog. addRelation is the main path: it fills a RaldalinRefundBill from a
 * RefundOrderIndex and calls Add. Add first calls exists and skips the insert when a matching row
 * is found. When Add does insert, addRelation then calls DeleteError so that stale failure log
 * rows do not outlive a recorded refund. Every method takes the caller's IDataBase, registers its
 * parameters with AddInParam, and then runs its SQL through that same object.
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
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN.NormalERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.SDK;


namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Abstract base, so callers work through a subclass that may override any of these virtual
    /// methods.
    /// </summary>
    public  abstract class RaldalinRefundBillDal
    {
              #region Method
        public virtual int  Add(IDataBase db,RaldalinRefundBill model)
        {
            // -1000 is the "already recorded" result that addRelation tests for. It is kept apart
            // from 0, which means the insert returned no identity.
            if (exists(db, model))
            {
                return -1000;
            }
             // The trailing select @@IDENTITY makes the statement return the new row's ID. Add
             // converts that value to int and returns it.
             string sql = @"insert into RaldalinRefundBill(
                                ShopId,
                                RefundNo,
                                ErpRefundNo,
                                UserCode,
                                UserName,
                                RefundFee,
                                RefundOrderStatus,
                                [Json],
                                CreateTime,
                                UpdateTime,
                                [Message]
                            ) values ( 
                                @ShopId,
                                @RefundNo,
                                @ErpRefundNo,
                                @UserCode,
                                @UserName,
                                @RefundFee,
                                @RefundOrderStatus,
                                @Json,
                                @CreateTime,
                                @UpdateTime,
                                @Message
                            );select @@IDENTITY";

            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("RefundNo", model.RefundNo);
            db.AddInParam("ErpRefundNo", model.ErpRefundNo);
            db.AddInParam("UserCode", model.UserCode);
            db.AddInParam("UserName", model.UserName);
            db.AddInParam("RefundFee", model.RefundFee);
            db.AddInParam("RefundOrderStatus", model.RefundOrderStatus);
            db.AddInParam("Json", model.Json);
            // Both timestamps come from the local clock when the row is inserted, not from
            // model.CreateTime or model.UpdateTime.
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime",DateTime.Now);
            db.AddInParam("Message", model.Message);


            object obj = db.ExecSQLReturnObj(sql);
            // A null scalar gives 0, so callers can treat any positive result as a new row ID.
            if (obj == null)
            {
                return 0;
            }
            return Convert.ToInt32(obj);
        }
          
        public virtual bool exists(IDataBase db, RaldalinRefundBill model)
        {
            StringBuilder strSql=new StringBuilder();
            db.AddInParam("RefundNo",model.RefundNo);
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("ErpRefundNo", model.ErpRefundNo);
            // A row counts as a duplicate only when ShopId, RefundNo and ErpRefundNo all match.
            // For example, the same RefundNo stored under a different ErpRefundNo returns false
            // here, and Add inserts a second row.
            strSql.Append(" select count(0) from  RaldalinRefundBill where ShopId=@ShopId and RefundNo=@RefundNo and ErpRefundNo=@ErpRefundNo");
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return false;
            }
            return Convert.ToInt32(obj) > 0;
        }

        public virtual int Count(IDataBase db, RaldalinRefundBill model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("RefundNo", model.RefundNo);
            db.AddInParam("ShopId", model.ShopId);
            // Unlike exists, this ignores ErpRefundNo, so it returns how many ERP refund numbers
            // are stored for one refund in one shop.
            strSql.Append(" select count(0) from  RaldalinRefundBill where ShopId=@ShopId and RefundNo=@RefundNo");
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return 0;

            }
            return Convert.ToInt32(obj);
        }

        public virtual int Count(IDataBase db,int shopID,string refundNo)
        {
            // Builds a throwaway model holding only the two key fields and reuses the model-based
            // Count.
            RaldalinRefundBill model = new RaldalinRefundBill();
            model.ShopId = shopID;
            model.RefundNo = refundNo;
            return Count(db,model);
        }

        /// <summary>
        /// 根据条件获取分页列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<RaldalinRefundBill> GetList(IDataBase db, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Paging is done by the IDataBase helper: the table alias and key column, the column
            // list, the page size and the newest-ID-first sort are set up before GetResultToTable.
            // That call fills rowCount and pageCount and returns only the requested page.
            db.AddSelect("RaldalinRefundBill p ", "p.ID");
            db.ColumnNames = " p.ID,p.ShopId,p.RefundNo,p.ErpRefundNo,p.UserCode,p.UserName,p.RefundFee,p.RefundOrderStatus,p.[Json],p.CreateTime,p.UpdateTime,p.[Message]";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinRefundBill>();
        }

        /// <summary>
        /// 插入关联表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <param name="ErpRefundNo"></param>
        /// <returns></returns>
        public virtual bool addRelation(IDataBase db, int shopId, RefundOrderIndex index, string ErpRefundNo = "")
        {
            RaldalinRefundBill model = new RaldalinRefundBill();
            model.CreateTime = DateTime.Now;
            model.ShopId = shopId;
            model.RefundNo = index.refundOrderID;
            model.UserCode = index.userCode;
            model.UserName = index.userName;
            // Missing values fall back to 0 for the fee and to default(DateTime) for both times.
            // The JSON of the whole index is kept in the Json column.
            model.RefundFee = index.refundFee.ToDecimalIfNull(0);
            model.RefundOrderStatus = index.refundOrderStatus;
            model.Json = index.GetJsonByObj();
            model.CreateTime = index.createTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            model.UpdateTime = index.examineTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            model.Message = index.description;

            // When the caller passes no ERP refund number, one is derived from the refund order ID
            // and shop through OrderImportUtil.getErpRefundBillNumber, as RaldalinRefundBillLogDal
            // does for log rows.
            if(string.IsNullOrEmpty(ErpRefundNo))
            {
                 model.ErpRefundNo = global::RALDALIN.Client.Business.Sync.ERP.Version.OrderImportUtil.getErpRefundBillNumber(index.refundOrderID,shopId);
            }
            else
            {
                model.ErpRefundNo = ErpRefundNo;
            }
            // On -1000 the method returns before DeleteError, so failure logs are removed only
            // after Add got past the duplicate check. Status 2 and 3 log rows for this refund are
            // deleted whether the insert returned an ID or 0.
            int r = Add(db, model);
            if (r == -1000) //已存在
            {
                return true;
            }
            //删除之前的错误日志
            DeleteError(db, shopId, index.refundOrderID);
            // Both branches return true, so the caller gets true for a new row, an existing row,
            // or an insert that returned 0.
            if (r > 0)
            {
                return true;
            }
            return true;
        }
        /// <summary>
        /// 根据退货单号删除
        /// </summary>
        /// <returns></returns>
        public virtual bool Delete(IDataBase db, int shopId, string payNO, int status = -1)
        {
            // With the default -1 the filter is empty and every log row for the refund in this
            // shop is removed. With status 2 the SQL gains " and status=2", and only those rows
            // are deleted.
            string addStatus = status > -1 ? " and status=" + status : "";
            string sql = "delete from RaldalinRefundBillLog where RefundNo=@payNO and  shopID=@shopID  " + addStatus + ";"; ;
            db.AddInParam("payNO", payNO);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 根据退货单号删除之前的错误日志，保留正确日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="refundNo"></param>
        /// <returns></returns>
        public virtual bool DeleteError(IDataBase db, int shopId, string refundNo)
        {
            // Only status 2 and 3 log rows are removed. Rows with any other status for the refund
            // stay in place.
            string sql = "delete from RaldalinRefundBillLog where RefundNo=@RefundNo and  shopID=@shopID and status in (2,3);";
            db.AddInParam("RefundNo", refundNo);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sql);
        }
        #endregion
    }
}
