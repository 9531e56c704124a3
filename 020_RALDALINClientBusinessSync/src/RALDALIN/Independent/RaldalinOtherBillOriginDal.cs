/*
 * Stores "other bill" records (move bills and buy-returns) in the RaldalinOtherBillOrigin table,
 * keyed by shop, bill type and bill number. AddMoveBillOrigin and AddBuyReturnOrigin map an API
 * index result into a RaldalinOtherBillOrigin and hand it to SetRaldalinOtherBillOrigin. That
 * method looks up the stored row through Exists, then skips, inserts or updates depending on
 * whether a row exists and whether its DataVersion matches. Each method adds its parameters to the
 * shared db object just before running the SQL that names them. GetLastUpdateTime gives the newest
 * stored BillUpdateTime for a shop and bill type, falling back to a configured or default start
 * time.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinOtherBillOriginDal : Sync.RALDALIN.InterFace.RaldalinOtherBillOriginDal
    {
        public override bool SetRaldalinOtherBillOrigin(IDataBase db, RaldalinOtherBillOrigin model)
        {
            // The code treats a null result as "no row for this shop, type and bill number".
            var exist_model = Exists(db, model);
            // An equal DataVersion means the stored copy is already current, so nothing is written
            // and the call still reports success.
            if (exist_model != null && exist_model.DataVersion == model.DataVersion)
            {
                return true;
            }
            else if (exist_model == null)
            {
                // The insert returns the new identity; any value above zero counts as success, and
                // a null result becomes 0 through ToInt32IfNull and so reports failure.
                return addOtherBillOrigin(db, model) > 0;
            }
            else
            {
                // The stored row's ID is copied onto the incoming model because the update's where
                // clause matches on ID alone.
                model.ID = exist_model.ID;
                return updateOtherBillOrigin(db, model);
            }
        }
        /// <summary>
        /// Looks up by all three key columns together, for example shop 5, type "MoveBill" and a
        /// given bill number, and maps the result table to an entity with ToEntity.
        /// </summary>
        private RaldalinOtherBillOrigin Exists(IDataBase db, RaldalinOtherBillOrigin model)
        {
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("BillType", model.BillType);
            db.AddInParam("BillNo", model.BillNo);
            string sql = " select * from  " + ConstantSet.RaldalinSysDataTablePrefix + "RaldalinOtherBillOrigin where ShopId=@ShopId and BillType=@BillType and BillNo=@BillNo";
            return db.GetDataTable(sql).ToEntity<RaldalinOtherBillOrigin>();
        }
        private int addOtherBillOrigin(IDataBase db, RaldalinOtherBillOrigin model)
        {
            // The trailing select @@IDENTITY makes the same round trip return the new row's ID,
            // which ExecSQLReturnObj hands back.
            string sql = @"insert into " + ConstantSet.RaldalinSysDataTablePrefix + @"RaldalinOtherBillOrigin(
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
            // Bill times are sent as "yyyy-MM-dd HH:mm:ss" strings, so fractional seconds are
            // dropped, while CreateTime and UpdateTime below are sent as DateTime values.
            db.AddInParam("BillCreateTime", model.BillCreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("BillUpdateTime", model.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            // CreateTime and UpdateTime come from the local clock at write time, not from the
            // model's own CreateTime and UpdateTime.
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("Desc", model.Desc);
            db.AddInParam("DataVersion", model.DataVersion);
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }
        /// <summary>
        /// Rewrites every column except ShopId, BillType, BillNo and CreateTime, so the lookup key
        /// and the original creation stamp stay fixed; the result is whatever db.ExecSQL reports.
        /// </summary>
        private bool updateOtherBillOrigin(IDataBase db, RaldalinOtherBillOrigin model)
        {
            string sql = @"update " + ConstantSet.RaldalinSysDataTablePrefix + @"RaldalinOtherBillOrigin set 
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
            db.AddInParam("ID", model.ID);
            db.AddInParam("UserCode", model.UserCode);
            db.AddInParam("UserName", model.UserName);
            db.AddInParam("BillFinalFee", model.BillFinalFee);
            db.AddInParam("BillStatus", model.BillStatus);
            db.AddInParam("PayStatus", model.PayStatus);
            db.AddInParam("Json", model.Json);
            db.AddInParam("BillCreateTime", model.BillCreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("BillUpdateTime", model.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("Desc", model.Desc);
            db.AddInParam("DataVersion", model.DataVersion);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// BillType is stored as the enum name string, the same form GetLastUpdateTime filters on
        /// with billType.ToString(); BillFinalFee is fixed at "0" and PayStatus is not set here.
        /// </summary>
        public override bool AddMoveBillOrigin(IDataBase db, int shopId, MoveBillIndexResult index)
        {
            RaldalinOtherBillOrigin model = new RaldalinOtherBillOrigin();
            model.ShopId = shopId;
            model.BillType = EOtherBill.MoveBill.ToString();
            model.BillNo = index.moveBillNo;
            model.UserCode = index.customerCode;
            model.UserName = index.customerName;
            model.BillFinalFee = "0";
            model.BillStatus = index.billState;
            // Json keeps the whole index result serialized by GetJsonByObj, so fields not mapped
            // to columns are still kept.
            model.Json = index.GetJsonByObj();
            // A null or empty time string becomes the default DateTime (DateTime.MinValue) instead
            // of failing the record.
            model.BillCreateTime = index.createTime.ToDateTimeIfNullOrEmpty(new DateTime());
            model.BillUpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty(new DateTime());
            model.CreateTime = DateTime.Now;
            model.UpdateTime = DateTime.Now;
            model.Desc = index.remark;
            return SetRaldalinOtherBillOrigin(db, model);
        }

        /// <summary>
        /// Same mapping as for move bills, but the number comes from returnID, the user from the
        /// owner fields, the fee from finalFee and the description from memo.
        /// </summary>
        public override bool AddBuyReturnOrigin(IDataBase db, int shopId, BuyReturnIndexResult index)
        {
            RaldalinOtherBillOrigin model = new RaldalinOtherBillOrigin();
            model.ShopId = shopId;
            model.BillType = EOtherBill.BuyReturn.ToString();
            model.BillNo = index.returnID;
            model.UserCode = index.ownerCode;
            model.UserName = index.ownerName;
            model.BillFinalFee = index.finalFee;
            model.BillStatus = index.status;
            model.Json = index.GetJsonByObj();
            model.BillCreateTime = index.createTime.ToDateTimeIfNullOrEmpty(new DateTime());
            model.BillUpdateTime = index.modifyTime.ToDateTimeIfNullOrEmpty(new DateTime());
            model.CreateTime = DateTime.Now;
            model.UpdateTime = DateTime.Now;
            model.Desc = index.memo;
            return SetRaldalinOtherBillOrigin(db, model);
        }

        /// <summary>
        /// Gives the start point for the next incremental download of one bill type in one shop.
        /// </summary>
        public override DateTime GetLastUpdateTime(IDataBase db, int shopId, EOtherBill billType)
        {
            // Default start is now shifted by ConstantSet.DefaultSyncOrderDay days.
            DateTime dt = DateTime.Now.AddDays(ConstantSet.DefaultSyncOrderDay);
            // A non-empty orderDownStartTime app setting replaces the default, with the default
            // passed in as the fallback for conversion.
            var startTime = WebConfigHelper.GetSiteAppSetting("orderDownStartTime");
            if (!string.IsNullOrEmpty(startTime))
            {
                dt = startTime.ToDateTimeIfNull(dt);
            }
            // The inner MAX returns one row even when nothing matches, with a null value; the
            // outer "is not null" filter drops that row, so a shop and type with no stored times
            // returns no row at all.
            string sql = string.Format(@"select BillupdateTime from (
                            select MAX(BillupdateTime) as BillupdateTime
                        from {0}RaldalinOtherBillOrigin where shopId={1} and BillType='{2}')a 
                        where BillupdateTime is not null"
                                         , ConstantSet.RaldalinSysDataTablePrefix, shopId, billType.ToString());

            var dr = db.GetDataRow(sql);
            // No row means nothing is stored yet for this shop and type, so the configured or
            // default start is used.
            if (dr == null)
            {
                return dt;
            }
            else
            {
                // The newest stored BillUpdateTime, which AddMoveBillOrigin and AddBuyReturnOrigin
                // fill from the API's modifyTime.
                return dr["BillupdateTime"].ToDateTimeIfNull(dt);
            }
        }
    }
}
