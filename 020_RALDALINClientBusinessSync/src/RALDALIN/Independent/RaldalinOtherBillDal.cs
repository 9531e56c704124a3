/*
 * Stores and queries sync records for non-order bills in the RaldalinOtherBill table, one row per
 * shop, bill type and bill number. AddMoveBillRelation and AddBuyReturnRelation turn a fetched
 * bill index into a model and pass it to SetRaldalinOtherBill. That method looks the row up, then
 * inserts it, updates it, or skips it when nothing it checks has changed. The list methods split
 * rows by SyncStatus, with 1 for success and any other value for failure, and page them through
 * the passed IDataBase. Every method binds its parameters on that db with AddInParam before
 * running the SQL that names them.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;using RALDALIN.Client.Model.APIResult;using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinOtherBillDal : InterFace.RaldalinOtherBillDal
    {
        /// <summary>
        /// Upsert keyed on ShopId, BillType and BillNo. It returns true without writing when the
        /// stored row has the same DataVersion and SyncMsg. A different SyncMsg alone is enough to
        /// force an update, so a new error text on a retry is recorded even when the bill data is
        /// unchanged.
        /// </summary>
        public override bool SetRaldalinOtherBill(IDataBase db, Model.RaldalinOtherBill model)
        {
            Model.RaldalinOtherBill exists = Exists(db, model);
            if (exists != null && exists.DataVersion == model.DataVersion && exists.SyncMsg == model.SyncMsg)
            { 
                //数据没有更变，版本号一致，err信息一致 
                return true;
            }
            bool result = false;

            // With no stored row it inserts, and treats a positive new identity as success.
            if (exists == null)
            {
                result = addOtherBill(db, model) > 0;
            }
            else
            {
                // With an existing row it overwrites by that row's ID, which also raises SyncCount
                // by one.
                result = updateOtherBill(db, exists.ID, model);
            }
            return result;
        }

        /// <summary>
        /// Finds the stored row for the same shop, bill type and bill number, the triple that
        /// identifies a bill here. A null result sends SetRaldalinOtherBill down the insert path.
        /// </summary>
        private Model.RaldalinOtherBill Exists(IDataBase db, Model.RaldalinOtherBill model)
        {
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("BillType", model.BillType);
            db.AddInParam("BillNo", model.BillNo);

            string sql = @" select * from  raldalin_sys_data..RaldalinOtherBill where ShopId=@ShopId and BillType=@BillType and BillNo=@BillNo";
            return db.GetDataTable(sql).ToEntity<Model.RaldalinOtherBill>();

        }

        private int addOtherBill(IDataBase db, Model.RaldalinOtherBill model)
        {
            // SELECT @@IDENTITY after the insert returns the new row's ID as the scalar result
            // read by ExecSQLReturnObj.
            string sql = @"insert into raldalin_sys_data..RaldalinOtherBill(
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

            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("BillType", model.BillType);
            db.AddInParam("BillNo", model.BillNo);
            db.AddInParam("ErpBillNo", model.ErpBillNo);
            db.AddInParam("UserCode", model.UserCode);
            db.AddInParam("UserName", model.UserName);
            db.AddInParam("BillFinalFee", model.BillFinalFee);
            db.AddInParam("BillStatus", model.BillStatus);
            db.AddInParam("PayStatus", model.PayStatus);
            db.AddInParam("SyncStatus", model.SyncStatus);
            db.AddInParam("SyncMsg", model.SyncMsg);
            // A new row starts with SyncCount 1 whatever the model holds, and each later update
            // adds 1. A bill inserted once and updated twice therefore shows 3.
            db.AddInParam("SyncCount", 1);
            db.AddInParam("Json", model.Json);
            // Times are sent as text to the whole second, so fractional seconds are dropped.
            db.AddInParam("CreateTime", model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("UpdateTime", model.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("Desc", model.Desc);
            db.AddInParam("DataVersion", model.DataVersion);
            return db.ExecSQLReturnObj(sql).ToInt32IfNull();
        }

        private bool updateOtherBill(IDataBase db, int ID, Model.RaldalinOtherBill model)
        {
            // ShopId, BillType and BillNo are left alone because they are the lookup key.
            // SyncCount is raised in SQL instead of being taken from the model.
            string sql = @"update raldalin_sys_data..RaldalinOtherBill set 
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

            db.AddInParam("ID", ID);
            db.AddInParam("ErpBillNo", model.ErpBillNo);
            db.AddInParam("UserCode", model.UserCode);
            db.AddInParam("UserName", model.UserName);
            db.AddInParam("BillFinalFee", model.BillFinalFee);
            db.AddInParam("BillStatus", model.BillStatus);
            db.AddInParam("PayStatus", model.PayStatus);
            db.AddInParam("SyncStatus", model.SyncStatus);
            db.AddInParam("SyncMsg", model.SyncMsg);
            db.AddInParam("Json", model.Json);
            db.AddInParam("CreateTime", model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("UpdateTime", model.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("Desc", model.Desc);
            db.AddInParam("DataVersion", model.DataVersion);
            return db.ExecSQL(sql);
        }



        /// <summary>
        /// Requires a non-empty BillType in param and throws BusinessException with code -1 when it
        /// is absent or empty. BillNo is optional.
        /// </summary>
        public override List<RaldalinOtherBill> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            StringBuilder sbWhere = new StringBuilder();

            if (!param.ContainsKey("BillType") || string.IsNullOrEmpty(param["BillType"]))
            {
                throw new BusinessException("单据类型不能为空", -1);
            }
            sbWhere.Append(" and a.BillType=@BillType");
            db.AddInParam("BillType", param["BillType"]);

            if (param.ContainsKey("BillNo") && !string.IsNullOrEmpty(param["BillNo"]))
            {
                // The success search matches the text anywhere in either the bill number or the
                // ERP bill number.
                sbWhere.Append(" and (a.BillNo like '%'+@BillNo+'%' or a.ErpBillNo like '%'+@BillNo+'%')");
                db.AddInParam("BillNo", param["BillNo"]);
            }
            db.AddInParam("shopId", shopId);

            // The inner query is wrapped as derived table y and handed to the paging layer with
            // y.ID desc as the sort. That layer returns page pageCurrent of pageSize rows and
            // reports totals through rowCount and pageCount.
            string select = string.Format(@"select  *
                              from {0}RaldalinOtherBill a 
                              where a.SyncStatus=1 and a.shopId=@shopId {1}", "raldalin_sys_data..", sbWhere);
            db.PageSize = pageSize;
            db.AddSelect("(" + select + ") y", "y.ID desc");
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<Model.RaldalinOtherBill>();

        }

        /// <summary>
        /// Same contract as GetSuccessList, but for rows whose SyncStatus is not 1.
        /// </summary>
        public override List<RaldalinOtherBill> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            StringBuilder sbWhere = new StringBuilder();

            if (!param.ContainsKey("BillType") || string.IsNullOrEmpty(param["BillType"]))
            {
                throw new BusinessException("单据类型不能为空", -1);
            }
            sbWhere.Append(" and a.BillType=@BillType");
            db.AddInParam("BillType", param["BillType"]);

            if (param.ContainsKey("BillNo") && !string.IsNullOrEmpty(param["BillNo"]))
            {
                // Unlike the success list, the failure search matches BillNo exactly and ignores
                // ErpBillNo.
                sbWhere.Append(" and a.BillNo=@BillNo");
                db.AddInParam("BillNo", param["BillNo"]);
            }
            db.AddInParam("shopId", shopId);

            string select = string.Format(@"select  *
                              from {0}RaldalinOtherBill a 
                              where a.SyncStatus!=1 and a.shopId=@shopId {1}", "raldalin_sys_data..", sbWhere);
            db.PageSize = pageSize;
            db.SortColumnNames = "y.UpdateTime desc";
            db.AddSelect("(" + select + ") y", "y.ID desc");
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<Model.RaldalinOtherBill>();

        }

        public override RaldalinOtherBill GetModel(IDataBase db, int id)
        {
            string sql = "select * from raldalin_sys_data..RaldalinOtherBill p where p.Id=@Id";

            db.AddInParam("Id", id);
            return db.GetEntity<Model.RaldalinOtherBill>(sql);
        }

        /// <summary>
        /// BillType is compared as the enum name string. That is the same form AddMoveBillRelation
        /// and AddBuyReturnRelation write, so this lookup finds the rows they create.
        /// </summary>
        public override RaldalinOtherBill GetModel(IDataBase db, int shopId, Model.Enum.EOtherBill billType, string billNo)
        {
            string sql = "select * from raldalin_sys_data..RaldalinOtherBill p where shopId=@shopId and p.BillNo=@BillNo and BillType=@BillType";

            db.AddInParam("shopId", shopId);
            db.AddInParam("BillType", billType.ToString());
            db.AddInParam("BillNo", billNo);

            return db.GetEntity<Model.RaldalinOtherBill>(sql);
        }
        

        /// <summary>
        /// Records the outcome of a sync attempt. SyncCount goes up by one, and UpdateTime is set
        /// from the database server's clock instead of the model's time.
        /// </summary>
        public override void UpdateSyncStatus(IDataBase db, int id, RaldalinOtherBill model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("SyncStatus", model.SyncStatus);
            db.AddInParam("SyncMsg", model.SyncMsg);
            string sql = @"update raldalin_sys_data..RaldalinOtherBill set UpdateTime=GETDATE(),SyncCount=SyncCount+1,[SyncStatus]=@SyncStatus,[SyncMsg]=@SyncMsg where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Counts one more attempt without changing the status or the message.
        /// </summary>
        public override void UpdateSyncCount(IDataBase db, int id)
        {
            db.AddInParam("ID", id);
            string sql = @"update raldalin_sys_data..RaldalinOtherBill set UpdateTime=GETDATE(),SyncCount=SyncCount+1 where ID=@ID";
            db.ExecSQL(sql);
        }


        public override void UpdateSyncMsg(IDataBase db, int id, string msg)
        {
            db.AddInParam("ID", id);
            db.AddInParam("SyncMsg", msg);
            // This writes to RaldalinOtherBill, so the id must be a row id in that table.
            string sql = @"update raldalin_sys_data..RaldalinOtherBill set [SyncMsg]=@SyncMsg where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Builds a move-bill record from the index and upserts it. syncStatus is stored as its
        /// decimal text, so 1 becomes "1" and the row then shows in GetSuccessList. When ErpBillNo
        /// is empty, a number is derived from the move bill number and the shop through
        /// OrderImportUtil.
        /// </summary>
        public override bool AddMoveBillRelation(IDataBase db, int shopId
            , MoveBillIndexResult index, int syncStatus, string msg, string ErpBillNo = "")
        {
            Model.RaldalinOtherBill otherBill = new Model.RaldalinOtherBill();
            otherBill.ShopId = shopId;
            otherBill.BillType = Model.Enum.EOtherBill.移库单.ToString();
            otherBill.BillNo = index.moveBillNo;
            otherBill.UserCode = index.customerCode;
            otherBill.UserName = index.customerName;
            // These records carry no fee, so BillFinalFee is fixed at zero.
            otherBill.BillFinalFee = "0";
            otherBill.BillStatus = index.billState;
            otherBill.SyncStatus = syncStatus.ToString();
            otherBill.SyncMsg = msg;
            otherBill.Json = index.GetJsonByObj();
            otherBill.CreateTime = index.createTime.ToDateTimeIfNullOrEmpty();
            otherBill.UpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty();
            otherBill.Desc = index.remark;
            if (string.IsNullOrEmpty(ErpBillNo))
            {
                otherBill.ErpBillNo = ERP.Version.OrderImportUtil.getErpMoveBillNumber(index.moveBillNo, shopId);
            }
            else
            {
                otherBill.ErpBillNo = ErpBillNo;
            }

            // Returns whatever SetRaldalinOtherBill reports, which includes true when the stored
            // copy already matched.
            return SetRaldalinOtherBill(db, otherBill);
        }

        /// <summary>
        /// Same mapping as AddMoveBillRelation, for purchase-return bills. returnID becomes the
        /// bill number, the owner fields fill the user columns, and memo becomes Desc. A missing
        /// ErpBillNo is derived through getBuyReturnNumber.
        /// </summary>
        public override bool AddBuyReturnRelation(IDataBase db, int shopId
           , BuyReturnIndexResult index, int syncStatus, string msg, string ErpBillNo = "")
        {
            Model.RaldalinOtherBill otherBill = new Model.RaldalinOtherBill();
            otherBill.ShopId = shopId;
            otherBill.BillType = Model.Enum.EOtherBill.采退单.ToString();
            otherBill.BillNo = index.returnID;
            otherBill.UserCode = index.ownerCode;
            otherBill.UserName = index.ownerName;
            otherBill.BillFinalFee = "0";
            otherBill.BillStatus = index.status;
            otherBill.SyncStatus = syncStatus.ToString();
            otherBill.SyncMsg = msg;
            otherBill.Json = index.GetJsonByObj();
            otherBill.CreateTime = index.createTime.ToDateTimeIfNullOrEmpty();
            otherBill.UpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty();
            otherBill.Desc = index.memo;
            if (string.IsNullOrEmpty(ErpBillNo))
            {
                otherBill.ErpBillNo = ERP.Version.OrderImportUtil.getBuyReturnNumber(index.returnID, shopId);
            }
            else
            {
                otherBill.ErpBillNo = ErpBillNo;
            }

            return SetRaldalinOtherBill(db, otherBill);
        }
    }
}
