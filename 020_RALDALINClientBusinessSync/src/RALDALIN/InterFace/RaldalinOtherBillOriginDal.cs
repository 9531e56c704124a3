/*
 * Keeps one raw copy of each non-order bill per shop, bill type and bill number, and reports how
 * far the stored bills reach in time. Each Add method maps one result object into a common
 * RaldalinOtherBillOrigin, with a fixed BillType and the source object serialised into Json. It
 * then passes that object to SetRaldalinOtherBillOrigin. That method looks up the row by ShopId,
 * BillType and BillNo and returns true without writing when DataVersion is unchanged. Otherwise it
 * inserts a new row or updates the found one by its ID. GetLastUpdateTime returns the latest
 * stored BillUpdateTime, or a configured or default start time when none is stored.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Linq;
using System.Data;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract class RaldalinOtherBillOriginDal
    {
        /// <summary>
        /// 得到一个店铺的所有垃圾订单的最后更新时间
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual DateTime GetLastUpdateTime(IDataBase db, int shopId, EOtherBill billType)
        {
            // Default start point, offset from now by ConstantSet.DefaultSyncOrderDay days. It is
            // used when nothing better is found.
            DateTime dateTime = DateTime.Now.AddDays(ConstantSet.DefaultSyncOrderDay);
            string str = WebConfigHelper.GetSiteAppSetting("orderDownStartTime");//eg:DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd 00:00:00")
            if (!string.IsNullOrEmpty(str))
            {
                // A non-empty orderDownStartTime setting replaces the default, with the current
                // default passed as the fallback for the conversion.
                dateTime = str.ToDateTimeIfNull(dateTime);
            }
            db.AddInParam("ShopId", shopId);
            db.AddInParam("BillType", billType.ToString());
            // MAX over no matching rows still yields one row holding NULL. The outer where removes
            // that row, so a shop with no stored bills of this type returns no row at all.
            string sql = @"select BillupdateTime from (
                            select MAX(BillupdateTime) as BillupdateTime
                        from RaldalinOtherBillOrigin where shopId=@ShopId and BillType=@BillType)a 
                        where BillupdateTime is not null";
            DataRow dr = db.GetDataRow(sql);
            // No row means nothing has been stored yet for this shop and type, so the configured
            // or default time is returned.
            if (dr == null) return dateTime;
            // Otherwise the latest BillUpdateTime is converted, with the default time as the
            // fallback value.
            return dr["BillupdateTime"].ToDateTimeIfNull(dateTime);
        }

        /// <summary>
        /// 添加、更新垃圾单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual bool SetRaldalinOtherBillOrigin(IDataBase db, RaldalinOtherBillOrigin model)
        {
            // The lookup and the write that follows both use db, and each one registers its own
            // parameters before it runs.
            RaldalinOtherBillOrigin oldModel = this.Exists(db, model);
            //如果存在，并且数据版本号没有被修改，直接返回成功，如果版本号被修改，则更新（可能订单日列表会修改）
            if (oldModel != null && oldModel.DataVersion == model.DataVersion) return true;
            if (oldModel == null)
            {
                // An insert counts as success when the returned identity converts to a value above
                // zero.
                return this.addOtherBillOrigin(db, model) > 0;
            }
            // The stored row's ID is copied onto the incoming model because the update statement
            // locates the row by ID alone.
            model.ID = oldModel.ID;
            return this.updateOtherBillOrigin(db, model);
        }

        /// <summary>
        /// A bill is identified by ShopId, BillType and BillNo together. The same BillNo under a
        /// different type or shop is a separate row.
        /// </summary>
        private RaldalinOtherBillOrigin Exists(IDataBase db, RaldalinOtherBillOrigin model)
        {
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("BillType", model.BillType);
            db.AddInParam("BillNo", model.BillNo);
            string str = @" select * from  RaldalinOtherBillOrigin where ShopId=@ShopId and BillType=@BillType and BillNo=@BillNo";
            // The caller treats a null result as a bill not yet stored.
            return db.GetDataTable(str).ToEntity<RaldalinOtherBillOrigin>();
        }

        private int addOtherBillOrigin(IDataBase db, RaldalinOtherBillOrigin model)
        {
            // The trailing select @@IDENTITY returns the new row's ID in the same batch. Json,
            // Desc and DataVersion are bracketed in the column list.
            string sql = @"insert into RaldalinOtherBillOrigin(
                                ShopId,
                                BillType,
                                BillNo,
                                UserCode,
                                UserName,
                                BillFinalFee,
                                BillStatus,
                                PayStatus,
                                [Json],
                                BillCreateTime,
                                BillUpdateTime,
                                CreateTime,
                                UpdateTime,
                                [Desc],
                                [DataVersion]
                            ) values ( 
                                @ShopId,
                                @BillType,
                                @BillNo,
                                @UserCode,
                                @UserName,
                                @BillFinalFee,
                                @BillStatus,
                                @PayStatus,
                                @Json,
                                @BillCreateTime,
                                @BillUpdateTime,
                                @CreateTime,
                                @UpdateTime,
                                @Desc,
                                @DataVersion
                            );select @@IDENTITY";

            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("BillType", model.BillType);
            db.AddInParam("BillNo", model.BillNo);
            db.AddInParam("UserCode", model.UserCode);
            db.AddInParam("UserName", model.UserName);
            db.AddInParam("BillFinalFee", model.BillFinalFee);
            db.AddInParam("BillStatus", model.BillStatus);
            db.AddInParam("PayStatus", model.PayStatus);
            db.AddInParam("Json", model.Json);
            // Bill times are sent as text with whole seconds, so two values that differ only in
            // milliseconds store the same.
            db.AddInParam("BillCreateTime", model.BillCreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("BillUpdateTime", model.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            // CreateTime and UpdateTime come from the clock at insert time. The values set on the
            // model are not used.
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("Desc", model.Desc);
            db.AddInParam("DataVersion", model.DataVersion);
            return db.ExecSQLReturnObj(sql).ToInt32IfNull();
        }

        private bool updateOtherBillOrigin(IDataBase db, RaldalinOtherBillOrigin model)
        {
            // ShopId, BillType, BillNo and CreateTime are not in the set list, so the identity key
            // and the original insert time of the row stay as they were.
            string sql = @"update RaldalinOtherBillOrigin set 
                                UserCode=@UserCode,
                                UserName=@UserName,
                                BillFinalFee=@BillFinalFee,
                                BillStatus=@BillStatus,
                                PayStatus=@PayStatus,
                                [Json]=@Json,
                                BillCreateTime=@BillCreateTime,
                                BillUpdateTime=@BillUpdateTime,
                                UpdateTime=@UpdateTime,
                                [Desc]=@Desc,
                                [DataVersion]=@DataVersion
                            where ID=@ID";
            // ID comes from the row found by Exists, copied in SetRaldalinOtherBillOrigin.
            db.AddInParam("ID", model.ID);
            db.AddInParam("UserCode", model.UserCode);
            db.AddInParam("UserName", model.UserName);
            db.AddInParam("BillFinalFee", model.BillFinalFee);
            db.AddInParam("BillStatus", model.BillStatus);
            db.AddInParam("PayStatus", model.PayStatus);
            db.AddInParam("Json", model.Json);
            db.AddInParam("BillCreateTime", model.BillCreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("BillUpdateTime", model.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            // UpdateTime is refreshed to the moment of this update.
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("Desc", model.Desc);
            db.AddInParam("DataVersion", model.DataVersion);
            return db.ExecSQL(sql);
        }


        #region 增加不同其他单据类型
        /// <summary>
        /// 增加，调拨单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual bool AddMoveBillOrigin(IDataBase db, int shopId, MoveBillIndexResult index)
        {
            // Transfer bill mapping: moveBillNo becomes the key, and the customer fields fill
            // UserCode and UserName.
            RaldalinOtherBillOrigin item = new RaldalinOtherBillOrigin();
            item.ShopId = shopId;
            item.BillType = EOtherBill.move.ToString();
            item.BillNo = index.moveBillNo;
            item.UserCode = index.customerCode;
            item.UserName = index.customerName;
            // The fee is stored as the fixed string "0" for this type, since nothing on the index
            // is mapped to it.
            item.BillFinalFee = "0";
            item.BillStatus = index.billState;
            item.Json = index.GetJsonByObj();
            // The result's time strings are converted with default(DateTime) given as the fallback
            // value, and these become the stored BillCreateTime and BillUpdateTime.
            item.BillCreateTime = index.createTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.BillUpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.CreateTime = DateTime.Now;
            item.UpdateTime = DateTime.Now;
            item.Desc = index.remark;
            // The write and the skip-if-unchanged check both happen in SetRaldalinOtherBillOrigin.
            return this.SetRaldalinOtherBillOrigin(db, item);
        }

        /// <summary>
        /// 增加，采购退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual bool AddBuyReturnOrigin(IDataBase db, int shopId, BuyReturnIndexResult index)
        {
            RaldalinOtherBillOrigin item = new RaldalinOtherBillOrigin();
            item.ShopId = shopId;
            // Purchase return mapping: returnID is the key, the owner fields fill the user
            // columns, and finalFee and status are copied as they are.
            item.BillType = EOtherBill.buyreturn.ToString();
            item.BillNo = index.returnID;
            item.UserCode = index.ownerCode;
            item.UserName = index.ownerName;
            item.BillFinalFee = index.finalFee;
            item.BillStatus = index.status;
            item.Json = index.GetJsonByObj();
            item.BillCreateTime = index.createTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.BillUpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.CreateTime = DateTime.Now;
            item.UpdateTime = DateTime.Now;
            item.Desc = index.memo;
            return this.SetRaldalinOtherBillOrigin(db, item);
        }

        /// <summary>
        /// 增加采购单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual bool AddBuyBillOrigin(IDataBase db, int shopId, BuyIndexResult index)
        {
            RaldalinOtherBillOrigin item = new RaldalinOtherBillOrigin();
            item.ShopId = shopId;
            // Purchase mapping follows the same field layout as the purchase return, keyed by
            // buyID.
            item.BillType = EOtherBill.buy.ToString();
            item.BillNo = index.buyID;
            item.UserCode = index.ownerCode;
            item.UserName = index.ownerName;
            item.BillFinalFee = index.finalFee;
            item.BillStatus = index.status;
            item.Json = index.GetJsonByObj();
            item.BillCreateTime = index.createTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.BillUpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.CreateTime = DateTime.Now;
            item.UpdateTime = DateTime.Now;
            item.Desc = index.memo;
            return this.SetRaldalinOtherBillOrigin(db, item);
        }

        /// <summary>
        /// 增加生活缴费
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual bool AddUtilityBillOrigin(IDataBase db, int shopId, UtilityBillRequest index)
        {
            RaldalinOtherBillOrigin item = new RaldalinOtherBillOrigin();
            item.ShopId = shopId;
            // Utility bill, keyed by utilityNo under the utility type.
            item.BillType = EOtherBill.utility.ToString();
            item.BillNo = index.utilityNo;
            item.UserCode = index.userID;
            item.UserName = index.userName;
            // The fee is the sum of the detail money values as text. When details is null the
            // whole chain yields null and "" is stored. For example, details of 10 and 5.5 give
            // "15.5".
            item.BillFinalFee = index.details?.Sum(s => s.money).ToString() ?? "";
            // The status is the fixed literal, since the request supplies no status field here.
            item.BillStatus = "已完成";
            item.Json = index.GetJsonByObj();
            item.BillCreateTime = index.createTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.BillUpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.CreateTime = DateTime.Now;
            item.UpdateTime = DateTime.Now;
            item.Desc = index.remark;
            return this.SetRaldalinOtherBillOrigin(db, item);
        }

        /// <summary>
        /// 增加生活缴费
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual bool AddCashUtilityBillOrigin(IDataBase db, int shopId, UtilityBillRequest index)
        {
            RaldalinOtherBillOrigin item = new RaldalinOtherBillOrigin();
            item.ShopId = shopId;
            // Same mapping as AddUtilityBillOrigin but under the cashutility type. The same
            // utilityNo stored by both methods gives two separate rows.
            item.BillType = EOtherBill.cashutility.ToString();
            item.BillNo = index.utilityNo;
            item.UserCode = index.userID;
            item.UserName = index.userName;
            item.BillFinalFee = index.details?.Sum(s => s.money).ToString() ?? "";
            item.BillStatus = "已完成";
            item.Json = index.GetJsonByObj();
            item.BillCreateTime = index.createTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.BillUpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.CreateTime = DateTime.Now;
            item.UpdateTime = DateTime.Now;
            item.Desc = index.remark;
            return this.SetRaldalinOtherBillOrigin(db, item);
        }

        /// <summary>
        /// 增加收款单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual bool AddPaymentBillOrigin(IDataBase db, int shopId, PaymentBillListItemResult index)
        {
            RaldalinOtherBillOrigin item = new RaldalinOtherBillOrigin();
            item.ShopId = shopId;
            item.BillType = EOtherBill.payment.ToString();
            item.BillNo = index.payNo;
            item.UserCode = index.userID;
            item.UserName = index.userName;
            // Each detail's money is converted to decimal before summing. When details is null the
            // result is null.
            item.BillFinalFee = index.details?.Sum(d => d.money.ToDecimalIfNull()).ToString();
            // A null sum from missing details is stored as "0", unlike the utility methods, which
            // store "".
            item.BillFinalFee = item.BillFinalFee ?? "0";
            item.BillStatus = "已完成";
            item.Json = index.GetJsonByObj();
            item.BillCreateTime = index.createTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.BillUpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty(default(DateTime));
            item.CreateTime = DateTime.Now;
            item.UpdateTime = DateTime.Now;
            item.Desc = index.remark;
            // As with the other types, DataVersion decides whether an existing payment row is
            // rewritten.
            return this.SetRaldalinOtherBillOrigin(db, item);
        }
        #endregion

    }
}
