/*
 * Maps e-shop customers onto ERP trading-unit rows in btype and creates new ones. The single and
 * batch lookups mostly go through the RaldalinCustomerRelations link table, keyed by shop and by
 * e-shop store id or store number. They match btype.brec against ErpBtypeID and return only rows
 * with deleted=0 and bsonnum=0. AddBtype inserts through the p_hh_BasicInsertB procedure, then
 * reads back the new row's brec, which is the value the link table stores as ErpBtypeID. Each
 * method adds its parameters to the IDataBase it is given and then runs its statement on it.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Collections.Generic;
using System;
using RALDALIN.Client.Model.APIResult;
using System.Data;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.QueryParam;
/// <summary>
///  客户，供应商
/// </summary>
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// HH-version implementation of the ICustomer lookups and inserts, written as plain SQL against
    /// btype and the Raldalin relation tables.
    /// </summary>
    public class Customer : ICustomer
    {
        /// <summary>
        /// Resolves one e-shop store id for a shop to its ERP unit; the left join to employee
        /// through Definput adds the salesperson's department as DtypeID and stays null when no
        /// employee matches.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // top(1) keeps the IN subquery to one relation row, so at most one brec is matched
            // even if the link table holds several rows for the same store id and shop.
            string sql = @"  
                    select 
                        b.btypeid,
                        b.GatherBtypeId as BtypeID2,
                        b.busercode,
                        b.bfullname,
                        b.bsonnum as Soncount,
                        b.parid,
                        b.Brec,
                        b.Definput as EtypeID,
                        e.department as DtypeID
                    from btype b
                    left join employee e on b.Definput=e.etypeid
                    where b.brec in (
                                       select top(1) ErpBtypeID from RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                                    )   and  b.deleted=0 and b.bsonnum=0";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }
        /// <summary>
        /// Batch form of the id lookup; a blank input returns null rather than an empty list.
        /// </summary>
        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopID, string userIds)
        {
            if (string.IsNullOrWhiteSpace(userIds))
            {
                return null;
            }
            var userIdList = userIds.ToIntList(',', true);
            // The parsed id list is joined with commas straight into the IN clause, and shopID is
            // the only bound parameter. EcShopStoreID is selected so each returned row can be
            // matched back to the id that found it.
            string sql = @"select 
                                b.btypeid,
                                b.busercode,
                                b.bfullname,
                                b.bsonnum as Soncount,
                                b.parid,
                                b.Brec,
                                b.Definput as EtypeID, 
                                qr.EcShopStoreID 
                            from btype b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.brec
                            where b.deleted=0 and b.bsonnum=0 and qr.shopID=@shopID and qr.EcShopStoreID in(" + userIdList.ToJoinString(',') + ") ";
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<BtypeRelations>(sql);
        }
        /// <summary>
        /// Same as the id lookup but keyed on EcShopStoreNo, and without the employee join, so
        /// DtypeID and BtypeID2 are not filled.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, int shopID, string userCode)
        {
            string sql = @"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID   from btype where brec in (
                   select top(1) ErpBtypeID from RaldalinCustomerRelations where EcShopStoreNo=@userCode  and shopID=@shopID
                )   and  deleted=0 and bsonnum=0";
            db.AddInParam("userCode", userCode);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }
        public override List<BtypeInfo> GetErpBtypeByEcShopUserCodes(IDataBase db, int shopID, string userCodes)
        {
            //传过来的UserCode值
            var userCodeList = userCodes.ToStringList(',');
            //拼接参数
            List<string> paramCodes = new List<string>();
            // Each code gets its own parameter, UserCode_0, UserCode_1 and so on, so codes are
            // never pasted into the SQL. Three codes give "in(@UserCode_0,@UserCode_1,@UserCode_2)".
            for (int i = 0; i < userCodeList.Count; i++)
            {
                string key = string.Format("UserCode_{0}", i);
                db.AddInParam(key, userCodeList[i]);
                paramCodes.Add("@" + key);
            }

            // Unlike the id batch, no relation column is selected, so the rows carry only the
            // btype fields.
            string sql = @"select 
                                btypeid,
                                busercode,
                                bfullname,
                                bsonnum as Soncount,
                                parid,
                                Brec,
                                Definput as EtypeID   
                            from btype b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.brec
                            where b.deleted=0 and b.bsonnum=0 and qr.shopID=@shopID and qr.EcShopStoreNo in(" + paramCodes.ToJoinString(',') + "); ";
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<BtypeInfo>(sql);
        }
        /// <summary>
        /// Searches btype directly rather than through the link table, accepting a match on either
        /// moPhone or busercode.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            string sql = @"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID   from btype where  
                    (moPhone=@mobile or busercode=@mobile) and  deleted=0 and bsonnum=0
                ";
            db.AddInParam("mobile", mobile);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }
        /// <summary>
        /// Exact match on the full name in btype, again without the link table.
        /// </summary>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            string sql = @"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID   from btype where  
                    bfullname=@name  and  deleted=0 and bsonnum=0
                 ";
            db.AddInParam("name", name);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Exact match on the ERP unit code busercode, without the link table.
        /// </summary>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            string sql = @"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID   from btype where  
                    busercode=@userCode  and  deleted=0 and bsonnum=0
                ";
            db.AddInParam("userCode", userCode);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }
        /// <summary>
        /// Creates a new ERP unit for an e-shop store. Most procedure inputs are fixed defaults:
        /// zeros, 31 for skqxmonthday and 100 for changerate. Names come from the order and store
        /// models. The two output parameters report the new btypeid or an error text. On success
        /// rtnStore.ErpId is set to the new brec.
        /// </summary>
        public override Model.APIResult.StoreModel AddBtype(IDataBase db, RaldalinConfig config, Model.APIResult.OrderIndexResult order, Model.APIResult.StoreModel rtnStore)
        {
            string sql = "p_hh_BasicInsertB";
            db.AddInParam("skqx", 0);
            db.AddInParam("skqxtype", 0);
            db.AddInParam("skqxmonthday", 31);
            db.AddInParam("changeday", 0);
            db.AddInParam("pricetype", 0);
            db.AddInParam("isstop", 0);
            db.AddInParam("ueruemode", 0);
            db.AddInParam("artotal00", 0);
            db.AddInParam("aptotal00", 0);
            db.AddInParam("yrtotal00", 0);
            db.AddInParam("yptotal00", 0);
            db.AddInParam("arup", 0);
            db.AddInParam("apup", 0); db.AddInParam("changerate", 100);
            // The parent class defaults to "00000" and is replaced only when getInsertCusParentId
            // returns a non-empty value from the config.
            string parid = "00000";
            string customer_type = getInsertCusParentId(config);
            parid = string.IsNullOrEmpty(customer_type) ? parid : customer_type;
            db.AddInParam("parid", parid);
            db.AddInParam("fullname", order.userName); //往来单位全称
            db.AddInParam("usercode", rtnStore.storeNo); //往来单位编码
            db.AddInParam("name", rtnStore.storeName);//往来单位简称
            // The short name is also sent as its pinyin spelling, produced by PinyinHelper.
            db.AddInParam("namepy", PinyinHelper.GetPYString(rtnStore.storeName));//   往来单位全拼
            db.AddInParam("address", order.addAddr ?? "");

            //地区ID
            db.AddInParam("areatypeid", "");

            //摘要
            db.AddInParam("comment", "");

            //E-mail
            db.AddInParam("email", "");

            // Both outputs are strings of up to 4000 characters: rlttypeid receives the new
            // btypeid and errorvalue the procedure's message.
            db.AddOutParam("rlttypeid", System.Data.DbType.String, 4000);
            db.AddOutParam("errorvalue", System.Data.DbType.String, 4000);

            //业务员
            //往来人员ID
            db.AddInParam("person2", "");

            //新技术-制单人
            db.AddInParam("definput", "");

            //收款重定向ID 默认传空    

            db.AddInParam("gatherbtypeid", "");

            //开户行
            db.AddInParam("bank", "");

            //银行帐号
            db.AddInParam("bankaccounts", "");

            //税号
            db.AddInParam("taxno", "");

            //电话
            db.AddInParam("tel", "");

            //传真
            db.AddInParam("tel2", "");

            //手机
            db.AddInParam("mophone", string.IsNullOrEmpty(rtnStore.Tel) ? "" : rtnStore.Tel);

            //传真
            db.AddInParam("faxno", "");

            //邮编
            db.AddInParam("postcode", "");

            //联系人
            db.AddInParam("person", rtnStore.contacts ?? string.Empty);
            // Output values can only be read after the procedure has run.
            db.ExecScalarByProc(sql);
            string rlttypeid = db.GetOutParamValue<string>("rlttypeid");
            string errorvalue = db.GetOutParamValue<string>("errorvalue");
            // Clearing here means the brec lookup below is bound only to btypeid, not to the
            // insert's parameters.
            db.ClearParam();
            // An empty rlttypeid is treated as a failed insert. The procedure's message, or a
            // default text if it gave none, is logged and thrown as CustomOrderException with code
            // -1.
            if (string.IsNullOrEmpty(rlttypeid))
            {
                string logstr = errorvalue ?? "新增客户失败";
                writeLog("下载新客户", logstr);
                //抛错误日志到同步日志
                throw new CustomOrderException(logstr, -1);
            }
            db.AddInParam("btypeid", rlttypeid);
            // The brec read here is the key other queries join to
            // RaldalinCustomerRelations.ErpBtypeID, so it is what the caller records as the ERP
            // side of the link.
            rtnStore.ErpId = db.GetString("select brec from btype where btypeid=@btypeid");
            // A missing brec also aborts with code -1, and the message carries the btypeid for
            // tracing.
            if (string.IsNullOrEmpty(rtnStore.ErpId))
            {
                string logstr = "获取客户自增id失败，rlttypeid=" + rlttypeid;
                writeLog("下载新客户", logstr);
                //抛错误日志到同步日志
                throw new CustomOrderException(logstr, -1);
            }
            // The same rtnStore instance is returned, now carrying ErpId.
            return rtnStore;
        }

        /// <summary>
        /// Pages linked customers that have a row in xw_P_PtypeBPrice, adding the e-shop price id
        /// whose ErpPriceCode is 'F' followed by the unit's PRTypeId. The WHERE clause repeats the
        /// join conditions, so only units with both a price row and a link for this shop are
        /// returned. cfg.shopID is formatted into the text three times.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            //这里如果之前已经建立好客户关系和价格关系，将进行价格关系更新
            string sql = string.Format(@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.bfullname as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceCode='F'+xw.PRTypeId 
                 and shopID={0}) as EcshopPriceID
                 from btype b
                 left join xw_P_PtypeBPrice xw on b.btypeid=xw.BTypeId
                 left join  RaldalinCustomerRelations a on  b.brec=a.ErpBtypeID and a.shopID={1}
                 where  b.brec=a.ErpBtypeID and b.btypeid=xw.BTypeId and xw.BTypeId<>'' and a.shopID={2}
                ", cfg.shopID, cfg.shopID, cfg.shopID);
            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = pageSize;
            // The query is wrapped as derived table y so GetResultToTable can page it, using the
            // PageSize set just above.
            db.AddSelect(string.Format("({0})y", sql), "y.EcShopStoreID");
            var dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = dt.ToEntitiyList<RaldalinCustomerRelations>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize,
            };
        }

        /// <summary>
        /// Lists linked, not e-shop-deleted customers of a shop whose latest ERP order time still
        /// has to be recorded; a null query or a shopId of zero or less throws.
        /// </summary>
        public override PageResult<List<RaldalinCustomerOrderLastTime>> GetUnSyncCustomerOrderLastTime(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException();
            }

            // bill holds each unit's latest Date among dlyndx rows with vchtype=11 and draft=2. A
            // customer is kept when it has no RaldalinCustomerOrderLastTime row, or when the row's
            // State is non-zero and its stored time differs. For example, a stored 10:00 with
            // State 1 against a bill time of 11:00 is listed, while the same row with State 0 is
            // not.
            string sql = @"select 
	                            qr.shopID,
	                            qr.EcShopStoreID,
	                            qr.EcShopStoreNo,
	                            qr.EcShopStoreName,
	                            bill.OrderLastTime
                            from (
	                            select b.btypeid,max(b.[Date]) as OrderLastTime
	                            from dlyndx b
	                            where vchtype=11 and b.draft=2
	                            group by b.btypeid
                            ) bill
                            inner join btype b on bill.btypeid=b.btypeid
                            inner join RaldalinCustomerRelations qr on b.brec=qr.ErpBtypeID
                            left join RaldalinCustomerOrderLastTime q on qr.EcShopStoreID=q.EcShopStoreID and q.ShopId=qr.ShopId
                            where qr.shopID=@ShopId and qr.IsEcDelete=0 and (q.Id is null or (q.[State]<>0 and q.OrderLastTime<>bill.OrderLastTime))";

            db.AddInParam("ShopId", query.shopId);
            db.AddSelect(string.Format("({0}) y", sql), "y.EcShopStoreID");
            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            // rowCount and pageCount come back from the paging call and are copied into the result
            // beside the caller's pageSize.
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            var data = new PageResult<List<RaldalinCustomerOrderLastTime>>()
            {
                data = dt.ToEntitiyList<RaldalinCustomerOrderLastTime>(),
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount
            };
            return data;
        }
    }
}
