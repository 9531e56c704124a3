/*
 * Keeps one stored copy of each other bill, keyed by shop, bill type and bill number.
 * SetRaldalinOtherBillOrigin first looks the bill up with Exists. If the stored DataVersion equals
 * the incoming one it does nothing; if no row is found it inserts; otherwise it updates the found
 * row. Exists must run first because the update is addressed by the row ID that Exists returns.
 */
using RALDALIN.Client.Model;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
   public class RaldalinOtherBillOriginDal : InterFace.RaldalinOtherBillOriginDal
   {
        /// <summary>
        /// 设置其他单（不存在时插入，否则更新）
        /// </summary>
        public override bool SetRaldalinOtherBillOrigin(IDataBase db, RaldalinOtherBillOrigin model)
        {
            RaldalinOtherBillOrigin raldalinOtherBill = Exists(db, model);
            // Example: a stored DataVersion of 5 with an incoming 5 returns true with no write,
            // while an incoming 6 falls through to the update.
            if (raldalinOtherBill != null && raldalinOtherBill.DataVersion == model.DataVersion)
            {
                return true; //已存在，且版本相等,直接返回成功，
            }

            bool result;
            // A null result from Exists is read as no row for this shop, type and number.
            if (raldalinOtherBill == null)
            { 
                // The insert counts as successful only when a positive id comes back.
                result = addOtherBillOrigin(db,model)>0;
            }
            else
            { 
                // Copies the stored ID onto the caller's model so the update hits the found row.
                // The caller's object keeps that ID afterwards.
                model.ID = raldalinOtherBill.ID;
                result = updateOtherBillOrigin(db,model);
            }  
            return result;
        }

        /// <summary>
        /// Matches on ShopId, BillType and BillNo together. The whole row comes back so the caller
        /// can compare DataVersion and reuse ID.
        /// </summary>
        private RaldalinOtherBillOrigin Exists(IDataBase db, RaldalinOtherBillOrigin model)
        {  
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("BillType", model.BillType);
            db.AddInParam("BillNo", model.BillNo);
            string sql = @" select * from  RaldalinOtherBillOrigin where ShopId=@ShopId and BillType=@BillType and BillNo=@BillNo";
            return db.GetDataTable(sql).ToEntity<RaldalinOtherBillOrigin>();
        }

        private int addOtherBillOrigin(IDataBase db, RaldalinOtherBillOrigin model)
        {
            // json, desc and dataversion are quoted in the column list. RETURNING id makes the
            // statement yield the new row's id.
            string sql = @"insert into RaldalinOtherBillOrigin(
                                ShopId,
                                BillType,
                                BillNo,
                                UserCode,
                                UserName,
                                BillFinalFee,
                                BillStatus,
                                PayStatus,
                                ""json"",
                                BillCreateTime,
                                BillUpdateTime,
                                CreateTime,
                                UpdateTime,
                                ""desc"",
                                ""dataversion""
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
                            )RETURNING id;";
            
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("BillType", model.BillType);
            db.AddInParam("BillNo", model.BillNo);
            db.AddInParam("UserCode", model.UserCode);
            db.AddInParam("UserName", model.UserName);
            db.AddInParam("BillFinalFee", model.BillFinalFee);
            db.AddInParam("BillStatus", model.BillStatus);
            db.AddInParam("PayStatus", model.PayStatus);
            db.AddInParam("Json", model.Json);
            // Bill times are bound as yyyy-MM-dd HH:mm:ss strings, which drops sub-second parts.
            // CreateTime and UpdateTime take the client's current time.
            db.AddInParam("BillCreateTime", model.BillCreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("BillUpdateTime", model.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("Desc", model.Desc);
            db.AddInParam("DataVersion", model.DataVersion); 
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        private bool updateOtherBillOrigin(IDataBase db, RaldalinOtherBillOrigin model)
        {
            // ShopId, BillType, BillNo and the original CreateTime are left unchanged. Every other
            // column, including DataVersion, is replaced by the incoming values.
            string sql = @"update RaldalinOtherBillOrigin set 
                                UserCode=@UserCode,
                                UserName=@UserName,
                                BillFinalFee=@BillFinalFee,
                                BillStatus=@BillStatus,
                                PayStatus=@PayStatus,
                                ""json""=@Json,
                                BillCreateTime=@BillCreateTime,
                                BillUpdateTime=@BillUpdateTime,
                                UpdateTime=@UpdateTime,
                                ""desc""=@Desc,
                                ""dataversion""=@DataVersion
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
    }
} 
