/*
 * Records the split and sync state of orders in RaldalinMultiNewOrderSplit, one row per shop,
 * order and dbInfoId. Add is the entry point: it calls exists to look the row up by those three
 * keys, then inserts it, rewrites only its sync fields, or rewrites the whole row, and reports the
 * outcome as one int code. The UpdateState overloads and Update change rows that already exist.
 * GetList reads many orders at once through the table parameter that addRaldalinParamTable fills
 * and getDefaultInSql refers to. Each method binds named parameters on the passed IDataBase before
 * it runs its SQL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;


namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public class RaldalinMultiNewOrderSplitDal
    {
        /// <summary>
        /// Returns the new identity after an insert. It returns -1000 when a row with the same
        /// dataVersion existed and its sync fields were updated, and -2000 when the version
        /// differed and the whole row was updated. It returns 0 when a write fails or the insert
        /// yields no ID.
        /// </summary>
        public virtual int Add(IDataBase db, RaldalinMultiNewOrderSplit model)
        {
            RaldalinMultiNewOrderSplit isExistsModel = exists(db, model);
            if (isExistsModel != null)
            {
                int  exCode= -2000;
                // Matching versions take the narrow path; e.g. stored version 3 and incoming 3
                // write only version, split rule, source info, sync state, remark and ERP number,
                // then return -1000.
                if (isExistsModel.dataVersion == model.dataVersion)
                {
                    if (!UpdateState(db,model))
                    {
                        return 0;
                    }
                    return -1000;
                }
                // Any other version, older or newer, rewrites all mutable columns; nothing here
                // checks which version is later.
                if (!Update(db, model))
                {
                    return 0;
                }
                return  exCode;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("insert into RaldalinMultiNewOrderSplit");
            sb.Append(@"(
                shopID,dbName,dbInfoId,
                orderID,erpOrderNo,
                userCode,userName,itemsQty,
                finalFee,dlyFee,issync,
                createTime,updateTime,
                billType,billTypeName,
                dataVersion,remark,
                SplitRule,originalInfo
                )");
            sb.Append(" values ");
            sb.Append(@"(
                    @shopID,@dbName,@dbInfoId,
                    @orderID,@erpOrderNo,
                    @userCode,@userName,@itemsQty,
                    @finalFee,@dlyFee,@issync,
                    @createTime,@updateTime,
                    @billType,@billTypeName,
                    @dataVersion,@remark,
                    @SplitRule,@originalInfo
                )");
            // Running select @@IDENTITY in the same batch returns the key of the row just
            // inserted, which ExecSQLReturnObj hands back as an object.
            sb.Append(";select @@IDENTITY");
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("dbInfoId", model.dbInfoId);
            db.AddInParam("dbName", model.dbName);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("erpOrderNo", model.ErpOrderNo);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            db.AddInParam("issync", model.issync);
            db.AddInParam("createTime", model.createTime);
            db.AddInParam("updateTime", model.updateTime);
            db.AddInParam("billType", model.BillType);
            db.AddInParam("billTypeName", model.BillTypeName);
            db.AddInParam("dataVersion", model.dataVersion);
            db.AddInParam("remark", model.remark);
            db.AddInParam("SplitRule", model.SplitRule);
            db.AddInParam("originalInfo", model.OriginalInfo);
            object id = db.ExecSQLReturnObj(sb.ToString());
            if (id == null)
            {
                return 0;
            }
            // Convert.ToInt32 is used because @@IDENTITY arrives as a numeric value rather than an
            // int.
            return Convert.ToInt32(id);
        }
        /// <summary>
        /// Sets only issync and updateTime for one order of a shop. It matches every dbInfoId row
        /// of that order and stores the enum as its integer value.
        /// </summary>
        public virtual bool UpdateState(IDataBase db, string orderID,int shopId,EnumMultiBillSysncState  state)
        {
            string sql = @"update RaldalinMultiNewOrderSplit set 
                issync=@issync,
                updateTime=@updateTime 
                where shopId=@shopId and  orderID=@orderID";
            db.AddInParam("orderID", orderID);
            db.AddInParam("issync", (int)state);
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("shopID", shopId);

            return db.ExecSQL(sql); ;
        }

        /// <summary>
        /// Rewrites every business column of the row matched by shop, order and dbInfoId, and adds
        /// one to syncCount on each call. createTime and dbName keep their inserted values.
        /// </summary>
        public virtual bool Update(IDataBase db, RaldalinMultiNewOrderSplit model)  
        {
            string sql = @"update RaldalinMultiNewOrderSplit set 
                                userCode=@userCode,
                                userName=@userName,
                                itemsQty=@itemsQty,
                                finalFee=@finalFee,
                                dlyFee=@dlyFee,
                                billType=@billType,
                                billTypeName=@billTypeName,
                                issync=@issync,
                                syncCount=syncCount+1,
                                remark=@remark,
                                erpOrderNo=@erpOrderNo,
                                dataVersion=@dataVersion,
                                        SplitRule=@SplitRule,
                                        originalInfo=@originalInfo,
                                updateTime=@updateTime 
                            where shopId=@shopId and  orderID=@orderID and dbInfoId=@dbInfoId ";
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("erpOrderNo", model.ErpOrderNo);
            db.AddInParam("dbInfoId",model.dbInfoId);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            db.AddInParam("issync", model.issync);
            db.AddInParam("billType", model.BillType);
            db.AddInParam("billTypeName", model.BillTypeName);
            db.AddInParam("remark", model.remark);
            db.AddInParam("dataVersion", model.dataVersion);
            db.AddInParam("updateTime", model.updateTime);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("SplitRule", model.SplitRule);
            db.AddInParam("originalInfo", model.OriginalInfo);

            return db.ExecSQL(sql); ;
        }
        /// <summary>
        /// Narrower than Update. It leaves user, quantity, fee and bill type columns as stored, but
        /// it still increments syncCount and refreshes version, split rule, source info, sync
        /// state, remark and ERP number.
        /// </summary>
        public virtual bool UpdateState(IDataBase db, RaldalinMultiNewOrderSplit model)
        {
            string sql = @"update RaldalinMultiNewOrderSplit 
                                    set 
                                        dataVersion=@dataVersion,
                                        SplitRule=@SplitRule,
                                        originalInfo=@originalInfo,
                                        issync=@issync,
                                syncCount=syncCount+1,
                                        remark=@remark,
                                        erpOrderNo=@erpOrderNo,
                                        updateTime=@updateTime 
                                    where shopId=@shopId and  orderID=@orderID and dbInfoId=@dbInfoId ";
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("erpOrderNo", model.ErpOrderNo);
            db.AddInParam("dbInfoId",model.dbInfoId);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            db.AddInParam("issync", model.issync);
            db.AddInParam("createTime", model.createTime);
            db.AddInParam("updateTime", model.updateTime);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("billType", model.BillType);
            db.AddInParam("billTypeName", model.BillTypeName);
            db.AddInParam("remark", model.remark);
            db.AddInParam("dataVersion", model.dataVersion);
            db.AddInParam("SplitRule", model.SplitRule);
            db.AddInParam("originalInfo", model.OriginalInfo);
            return db.ExecSQL(sql); ;
        }

        /// <summary>
        /// Returns the single row matching shop, order and dbInfoId, or null when GetEntity finds
        /// none; Add uses this result to choose between insert and update.
        /// </summary>
        public virtual RaldalinMultiNewOrderSplit exists(IDataBase db, RaldalinMultiNewOrderSplit model)
        {
            StringBuilder strSql = new StringBuilder();
     
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("dbInfoId", model.dbInfoId);
            db.AddInParam("shopID", model.shopID);
            strSql.Append(" select * from  RaldalinMultiNewOrderSplit where shopID=@shopID and orderID=@orderID and dbInfoId=@dbInfoId");
        
            var ds= db.GetEntity<RaldalinMultiNewOrderSplit>(strSql.ToString());
            if (ds == null)
            {
                return null;
            }
            return ds;
        }
        /// <summary>
        /// The IN clause reads the order IDs from the table parameter filled by
        /// addRaldalinParamTable, so the SQL text stays the same whatever the number of IDs.
        /// </summary>
        public virtual List<RaldalinMultiNewOrderSplit> GetList(IDataBase db,int shopId,List<string> orderIds)
        {
            string sql = @"select * from RaldalinMultiNewOrderSplit where shopId=@shopId 
                    and orderID in ("+ RaldalinTableParamHelper.getDefaultInSql()+@")
                    ";

            db.AddInParam("shopId", shopId);
            db.addRaldalinParamTable(orderIds);

            return db.GetEntityList<RaldalinMultiNewOrderSplit>(sql);
        }
    }
}
