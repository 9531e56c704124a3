/*
 * Keeps one row per shop, bill type and bill number in the RaldalinOtherBill table, recording each
 * non-order bill's ERP number, status, serialized content and sync outcome. The Add*Relation
 * methods map an incoming bill result of one of five kinds (Move, BuyReturn, Utility, CashUtility,
 * Payment) onto a RaldalinOtherBill model and choose its ERP bill number. They then hand it to
 * SetRaldalinOtherBill, which looks the row up and inserts it, updates it or leaves it alone.
 * Other methods page through succeeded and failed rows, fetch single rows, and adjust sync status,
 * message and attempt count by ID. Every statement binds its values through AddInParam on the
 * caller's IDataBase.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 其他单据中间类数据访问类
    /// </summary>
    public abstract class RaldalinOtherBillDal
    {
        /// <summary>
        /// 添加，修改单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual bool SetRaldalinOtherBill(IDataBase db, RaldalinOtherBill model)
        {
            // The lookup key is ShopId plus BillType plus BillNo, so the same bill number under
            // two bill types gives two separate rows.
            var val = Exists(db, model);
            //数据版本没变化
            if ((val != null) && (val.DataVersion == model.DataVersion) && val.SyncMsg==model.SyncMsg)
            {
                // A skipped write still reports success, so callers cannot tell a no-op from a
                // real save by the return value.
                return true;
            }
            //如果本单据不存在，则添加
            bool flag;
            if (val == null)
            {
                // An insert counts as successful only when the identity value read back from the
                // database converts to a number above zero.
                flag = addOtherBill(db, model)>0;

            }
            else
            {
                // The update uses the ID of the row found by Exists rather than the key fields, so
                // the key columns themselves are never rewritten.
                flag = updateOtherBill(db, val.ID, model);
            }

            return flag;
        }
        /// <summary>
        /// 单据是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        private RaldalinOtherBill Exists(IDataBase db, RaldalinOtherBill model)
        {
            // These three parameters must match the placeholders in the query below by name;
            // SetRaldalinOtherBill treats a null result as "no such row".
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("BillType", model.BillType);
            db.AddInParam("BillNo", model.BillNo);
            string sql = string.Format(" select * from  RaldalinOtherBill where ShopId=@ShopId and BillType=@BillType and BillNo=@BillNo");
            // The table is converted to a single entity, and the caller's null check relies on an
            // empty result becoming null.
            return db.GetDataTable(sql).ToEntity<RaldalinOtherBill>();
        }
        /// <summary>
        /// 添加单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        private int addOtherBill(IDataBase db, RaldalinOtherBill model)
        {
            // @@IDENTITY returns the last identity value generated in the session, which becomes
            // the ID returned to SetRaldalinOtherBill.
            var sql = @"insert into RaldalinOtherBill(
                                ShopId,
                                BillType,
                                BillNo,
                                ErpBillNo,
                                UserCode,
                                UserName,
                                BillFinalFee,
                                BillStatus,
                                PayStatus,
                                SyncStatus,
                                SyncMsg,
                                SyncCount,
                                [Json],
                                CreateTime,
                                UpdateTime,
                                [Desc],
                                [DataVersion]
                            ) values ( 
                                @ShopId,
                                @BillType,
                                @BillNo,
                                @ErpBillNo,
                                @UserCode,
                                @UserName,
                                @BillFinalFee,
                                @BillStatus,
                                @PayStatus,
                                @SyncStatus,
                                @SyncMsg,
                                @SyncCount,
                                @Json,
                                @CreateTime,
                                @UpdateTime,
                                @Desc,
                                @DataVersion
                            );select @@IDENTITY";

            // Parameter names here must match the @ placeholders in the insert text one for one; a
            // missing name leaves the statement unable to bind.
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("BillType", model.BillType);
            db.AddInParam("BillNo", model.BillNo);
            db.AddInParam("ErpBillNo", model.ErpBillNo);
            db.AddInParam("UserCode", model.UserCode);
            db.AddInParam("UserName", model.UserName);
            db.AddInParam("BillFinalFee", model.BillFinalFee);
            db.AddInParam("BillStatus", model.BillStatus);
            db.AddInParam("PayStatus", model.PayStatus);
            db.AddInParam("SyncStatus", model.SyncStatus);//表示是否同步成功
            db.AddInParam("SyncMsg", model.SyncMsg);
            // A new row always starts with one attempt, whatever SyncCount the model carries;
            // later writes add to it.
            db.AddInParam("SyncCount", 1);
            db.AddInParam("Json", model.Json);
            // Dates are sent as "yyyy-MM-dd HH:mm:ss" text, so any fraction of a second is dropped
            // before storage.
            db.AddInParam("CreateTime", model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("UpdateTime", model.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("Desc", model.Desc);
            db.AddInParam("DataVersion", model.DataVersion);
            // The scalar result of the trailing select is turned into an int and becomes the new
            // row's ID.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull();
        }
        /// <summary>
        /// 更新单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        private bool updateOtherBill(IDataBase db, int id, RaldalinOtherBill model)
        {
            // ShopId, BillType and BillNo are not in the SET list, so a row's identity stays
            // fixed; CreateTime, by contrast, is overwritten from the incoming model on each
            // update.
            var sql = @"update RaldalinOtherBill set 
                                ErpBillNo=@ErpBillNo,
                                UserCode=@UserCode,
                                UserName=@UserName,
                                BillFinalFee=@BillFinalFee,
                                BillStatus=@BillStatus,
                                PayStatus=@PayStatus,
                                SyncStatus=@SyncStatus,
                                SyncMsg=@SyncMsg,
                                SyncCount=SyncCount+1,
                                [Json]=@Json,
                                CreateTime=@CreateTime,
                                UpdateTime=@UpdateTime,
                                [Desc]=@Desc,
                                [DataVersion]=@DataVersion
                            where ID=@ID";

            // ID is the only filter, so exactly the row found by Exists is changed.
            db.AddInParam("ID", id);
            db.AddInParam("ErpBillNo", model.ErpBillNo);
            db.AddInParam("UserCode", model.UserCode);
            db.AddInParam("UserName", model.UserName);
            db.AddInParam("BillFinalFee", model.BillFinalFee);
            db.AddInParam("BillStatus", model.BillStatus);
            db.AddInParam("PayStatus", model.PayStatus);
            db.AddInParam("SyncStatus", model.SyncStatus);//表示是否同步成功
            db.AddInParam("SyncMsg", model.SyncMsg);
            db.AddInParam("Json", model.Json);
            db.AddInParam("CreateTime", model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("UpdateTime", model.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("Desc", model.Desc);
            db.AddInParam("DataVersion", model.DataVersion);
            // The result is whatever ExecSQL reports for the update, which SetRaldalinOtherBill
            // passes straight back to its caller.
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 同步成功的单据列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<RaldalinOtherBill> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Extra filters collect here as text starting with " and", so they can be appended
            // after the fixed WHERE conditions.
            StringBuilder where = new StringBuilder();

            // BillType is required; a missing key or an empty value stops the query with a
            // BusinessException before any SQL is built.
            if ((!param.ContainsKey("BillType")) || string.IsNullOrEmpty(param["BillType"]))
            {
                throw new BusinessException("单据类型不能为空");
            }
            where.Append(" and a.BillType=@BillType");
            // The value is compared with the stored BillType text, which the Add*Relation methods
            // write as the EOtherBill name, so callers must pass that same name.
            db.AddInParam("BillType", param["BillType"]);

            // The optional search matches the text anywhere in either the local bill number or the
            // ERP bill number, so "123" finds "A1234" as well as an ERP number containing 123.
            if ((param.ContainsKey("BillNo")) && (!string.IsNullOrEmpty(param["BillNo"])))
            {
                where.Append(" and (a.BillNo like '%'+@BillNo+'%' or a.ErpBillNo like '%'+@BillNo+'%')");
                db.AddInParam("BillNo", param["BillNo"]);
            }
            // Only the shop's own rows are listed; SyncStatus 1 is the value this list treats as a
            // successful sync.
            db.AddInParam("shopId", shopId);
            string sql = string.Format(@"select  *
                              from RaldalinOtherBill a 
                              where a.SyncStatus=1 and a.shopId=@shopId {0}", where);
            // The page size has to be set before paging runs; the filtered query is wrapped as
            // derived table y so paging can sort on its columns.
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sql),
              "y.ID desc");
            // The paging call fills rowCount and pageCount for the caller and returns only the
            // requested page, newest ID first.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinOtherBill>();
        }
        /// <summary>
        /// 同步失败的单据列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<RaldalinOtherBill> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Same filter building as GetSuccessList, but the failure list differs in its status
            // test, its bill number match and its sort.
            StringBuilder where = new StringBuilder();

            // BillType is required here too; a missing or empty value raises a BusinessException.
            if ((!param.ContainsKey("BillType")) || string.IsNullOrEmpty(param["BillType"]))
            {
                throw new BusinessException("单据类型不能为空");
            }
            where.Append(" and a.BillType=@BillType");
            db.AddInParam("BillType", param["BillType"]);

            // Unlike the success list, the bill number filter here is an exact match on BillNo
            // only and does not search ErpBillNo.
            if ((param.ContainsKey("BillNo")) && (!string.IsNullOrEmpty(param["BillNo"])))
            {
                where.Append(" and a.BillNo=@BillNo");
                db.AddInParam("BillNo", param["BillNo"]);
            }
            // Any SyncStatus other than 1 counts as a failure; under SQL comparison rules a row
            // whose SyncStatus is NULL would match neither this list nor the success list.
            db.AddInParam("shopId", shopId);
            string sql = string.Format(@"select  *
                              from RaldalinOtherBill a 
                              where a.SyncStatus!=1 and a.shopId=@shopId {0}", where);
            db.PageSize = pageSize;
            // A sort on UpdateTime descending is set as SortColumnNames in addition to the ID
            // descending order passed to AddSelect below.
            db.SortColumnNames = "y.UpdateTime desc";
            db.AddSelect(string.Format("({0}) y", sql),
              "y.ID desc");
            // As with the success list, rowCount and pageCount come back through the out
            // parameters.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinOtherBill>();
        }
        /// <summary>
        /// 根据id查询单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual RaldalinOtherBill GetModel(IDataBase db, int id)
        {
            // Lookup by primary key; the row is returned through GetEntity.
            string sql = string.Format(@"select * from RaldalinOtherBill p where p.Id=@Id");
            db.AddInParam("Id", id);
            return db.GetEntity<RaldalinOtherBill>(sql);
        }
        /// <summary>
        /// 根据单据号查询单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="billType"></param>
        /// <param name="billNo"></param>
        /// <returns></returns>
        public virtual RaldalinOtherBill GetModel(IDataBase db,int shopId, EOtherBill billType,string billNo)
        {
            // Uses the same three-column key as Exists, so it finds the row that
            // SetRaldalinOtherBill would insert or update.
            string sql = string.Format(@"select * from RaldalinOtherBill p where shopId=@shopId and p.BillNo=@BillNo and BillType=@BillType");
            db.AddInParam("shopId", shopId);
            // The enum is stored by name, matching the EOtherBill.X.ToString() values the
            // Add*Relation methods write.
            db.AddInParam("BillType", billType.ToString());
            db.AddInParam("BillNo", billNo);
            return db.GetEntity<RaldalinOtherBill>(sql);
        }
        /// <summary>
        /// 更新同步状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="model"></param>
        public virtual void UpdateSyncStatus(IDataBase db,int id, RaldalinOtherBill model)
        {
            // Only status, message, update time and attempt count change; the stored bill content
            // and ERP number stay as they were.
            db.AddInParam("ID", id);
            db.AddInParam("SyncStatus", model.SyncStatus);
            db.AddInParam("SyncMsg", model.SyncMsg);
            // UpdateTime uses the database server clock through GETDATE(), not the bill's own
            // modify time as SetRaldalinOtherBill does. Each call also counts one more attempt.
            string sql = string.Format(@"update RaldalinOtherBill set UpdateTime=GETDATE(),SyncCount=SyncCount+1,[SyncStatus]=@SyncStatus,[SyncMsg]=@SyncMsg where ID=@ID");
            db.ExecSQL(sql);
        }
        /// <summary>
        /// 更新同步次数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public virtual void UpdateSyncCount(IDataBase db, int id)
        {
            // Records one more attempt and touches UpdateTime while leaving SyncStatus and SyncMsg
            // unchanged, so a row's failure state persists across retries.
            db.AddInParam("ID", id);
            string sql = string.Format(@"update RaldalinOtherBill set UpdateTime=GETDATE(),SyncCount=SyncCount+1 where ID=@ID");
            db.ExecSQL(sql);
        }
        /// <summary>
        /// 根据id更新同步消息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="msg"></param>
        public virtual void UpdateSyncMsg(IDataBase db,int id,string msg)
        {
            // Only the message changes: UpdateTime and SyncCount are left alone, unlike the other
            // two update methods.
            db.AddInParam("ID", id);
            db.AddInParam("SyncMsg", msg);
            // This statement targets RaldalinOtherBill by ID, like the other methods in this class.
            string sql = string.Format(@"update RaldalinOtherBill set [SyncMsg]=@SyncMsg where ID=@ID");
            db.ExecSQL(sql);
        }




        /// <summary>
        /// 增加调拨单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <param name="syncStatus"></param>
        /// <param name="msg"></param>
        /// <param name="ErpBillNo"></param>
        /// <returns></returns>
        public virtual bool AddMoveBillRelation(IDataBase db, int shopId, MoveBillIndexResult index, int syncStatus, string msg, string ErpBillNo = "")
        {
            // Maps a move bill result onto the shared model; the fee is stored as the text "0" for
            // this kind of bill.
            RaldalinOtherBill model = new RaldalinOtherBill();
            model.ShopId = shopId;
            model.BillType = EOtherBill.Move.ToString();
            model.BillNo = index.moveBillNo;
            model.UserCode = index.customerCode;
            model.UserName = index.customerName;
            model.BillFinalFee = "0";
            model.BillStatus = index.billState;
            // The integer status is stored as text; 1 is the value the success list selects.
            model.SyncStatus = syncStatus.ToString();
            model.SyncMsg = msg;
            // The full incoming result is kept as serialized JSON alongside the summary columns.
            model.Json = index.GetJsonByObj();
            // Both time strings from the result are converted to DateTime here and later written
            // with second precision.
            model.CreateTime = index.createTime.ToDateTimeIfNullOrEmpty();
            model.UpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty();
            model.Desc = index.remark;
            // An empty or omitted ErpBillNo, the parameter default, means the ERP number is
            // derived from the move bill number and shop.
            if (string.IsNullOrEmpty(ErpBillNo))
            {
                model.ErpBillNo = OrderImportUtil.getErpMoveBillNumber(index.moveBillNo, shopId);
            }
            else
            {
                model.ErpBillNo = ErpBillNo;
            }
            // DataVersion is not set on the model, so the "no change" shortcut in
            // SetRaldalinOtherBill depends on the default value and on SyncMsg alone.
            return SetRaldalinOtherBill(db, model);
        }
        /// <summary>
        /// 根据传过来的采购退货单保存单据关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <param name="syncStatus"></param>
        /// <param name="msg"></param>
        /// <param name="ErpBillNo"></param>
        /// <returns></returns>
        public virtual bool AddBuyReturnRelation(IDataBase db, int shopId, BuyReturnIndexResult index, int syncStatus, string msg, string ErpBillNo = "")
        {
            // Maps a purchase return result; its returnID is the bill number and its owner fields
            // become the user code and name.
            RaldalinOtherBill model = new RaldalinOtherBill();
            model.ShopId = shopId;
            model.BillType = EOtherBill.BuyReturn.ToString();
            model.BillNo = index.returnID;
            model.UserCode = index.ownerCode;
            model.UserName = index.ownerName;
            model.BillFinalFee = "0";
            // Unlike the expense, income and payment methods, the status comes from the incoming
            // result rather than a fixed value.
            model.BillStatus = index.status;
            model.SyncStatus = syncStatus.ToString();
            model.SyncMsg = msg;
            model.Json = index.GetJsonByObj();
            model.CreateTime = index.createTime.ToDateTimeIfNullOrEmpty();
            model.UpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty();
            model.Desc = index.memo;
            // Without a supplied ERP number, one is derived from the return ID and shop.
            if (string.IsNullOrEmpty(ErpBillNo))
            {
                model.ErpBillNo = OrderImportUtil.getBuyReturnNumber(index.returnID , shopId);
            }
            else
            {
                model.ErpBillNo = ErpBillNo;
            }
            // DataVersion is left unset here as well, so whether SetRaldalinOtherBill skips the
            // write again depends on SyncMsg and the model's default version.
            return SetRaldalinOtherBill(db, model);
        }

        /// <summary>
        /// 根据传过来的[支出]保存单据关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <param name="syncStatus"></param>
        /// <param name="msg"></param>
        /// <param name="ErpBillNo"></param>
        /// <returns></returns>
        public virtual bool AddUtilityBillRelation(IDataBase db, int shopId, UtilityBillRequest index, int syncStatus, string msg, string ErpBillNo = "")
        {
            // Maps an expense request under the Utility bill type, keyed by its utilityNo.
            RaldalinOtherBill model = new RaldalinOtherBill();
            model.ShopId = shopId;
            model.BillType = EOtherBill.Utility.ToString();
            model.BillNo = index.utilityNo;
            model.UserCode = index.userNo;
            model.UserName = index.userName;
            model.BillFinalFee = "0";
            // The status is a fixed text value, not read from the request.
            model.BillStatus = "已完成";
            model.SyncStatus = syncStatus.ToString();
            model.SyncMsg = msg;
            model.Json = index.GetJsonByObj();
            model.CreateTime = index.createTime.ToDateTimeIfNullOrEmpty();
            model.UpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty();
            model.Desc = index.remark;
            // The ERP number is derived with the same helper as AddCashUtilityBillRelation, so
            // both kinds of bill get numbers of the same form for a given utilityNo.
            if (string.IsNullOrEmpty(ErpBillNo))
            {
                model.ErpBillNo = OrderImportUtil.getUtilityBillNumber(index.utilityNo, shopId);
            }
            else
            {
                model.ErpBillNo = ErpBillNo;
            }
            // Saved through the common insert-or-update path.
            return SetRaldalinOtherBill(db, model);
        }
        /// <summary>
        /// 根据传过来的[收入]保存单据关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <param name="syncStatus"></param>
        /// <param name="msg"></param>
        /// <param name="ErpBillNo"></param>
        /// <returns></returns>
        public virtual bool AddCashUtilityBillRelation(IDataBase db, int shopId, UtilityBillRequest index, int syncStatus, string msg, string ErpBillNo = "")
        {
            // Same request type and field mapping as AddUtilityBillRelation; only BillType
            // differs, so the two are stored and looked up as separate rows.
            RaldalinOtherBill model = new RaldalinOtherBill();
            model.ShopId = shopId;
            model.BillType = EOtherBill.CashUtility.ToString();
            model.BillNo = index.utilityNo;
            model.UserCode = index.userNo;
            model.UserName = index.userName;
            model.BillFinalFee = "0";
            // As with expenses, the status is a fixed text value rather than one taken from the
            // request.
            model.BillStatus = "已完成";
            model.SyncStatus = syncStatus.ToString();
            model.SyncMsg = msg;
            model.Json = index.GetJsonByObj();
            model.CreateTime = index.createTime.ToDateTimeIfNullOrEmpty();
            model.UpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty();
            model.Desc = index.remark;
            // Uses getUtilityBillNumber as the expense path does; a caller-supplied ErpBillNo
            // takes precedence.
            if (string.IsNullOrEmpty(ErpBillNo))
            {
                model.ErpBillNo = OrderImportUtil.getUtilityBillNumber(index.utilityNo, shopId);
            }
            else
            {
                model.ErpBillNo = ErpBillNo;
            }
            // Saved through the common insert-or-update path.
            return SetRaldalinOtherBill(db, model);
        }
        /// <summary>
        /// 根据传过来的[付款单]保存单据关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <param name="syncStatus"></param>
        /// <param name="msg"></param>
        /// <param name="ErpBillNo"></param>
        /// <returns></returns>
        public virtual bool AddPaymentBillRelation(IDataBase db, int shopId, PaymentBillListItemResult index, int syncStatus, string msg, string ErpBillNo = "")
        {
            // Maps a payment list item under the Payment bill type, keyed by its payNo.
            RaldalinOtherBill model = new RaldalinOtherBill();
            model.ShopId = shopId;
            model.BillType = EOtherBill.Payment.ToString();
            model.BillNo = index.payNo;
            model.UserCode = index.userCode;
            model.UserName = index.userName;
            model.BillFinalFee = "0";
            // The status is fixed text here too, not taken from the payment item.
            model.BillStatus = "已完成";
            model.SyncStatus = syncStatus.ToString();
            model.SyncMsg = msg;
            model.Json = index.GetJsonByObj();
            model.CreateTime = index.createTime.ToDateTimeIfNullOrEmpty();
            model.UpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty();
            model.Desc = index.remark;
            // Without a supplied ERP number, one is derived from payNo and the shop.
            if (string.IsNullOrEmpty(ErpBillNo))
            {
                model.ErpBillNo = OrderImportUtil.getPaymentNumber(index.payNo, shopId);
            }
            else
            {
                model.ErpBillNo = ErpBillNo;
            }

            // The result is true for an insert, an update or a skipped unchanged save.
            return SetRaldalinOtherBill(db, model);
        }
    }
}
