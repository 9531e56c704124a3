/*
 * Looks up ERP client rows in Clients for an online shop: by the shop user IDs or store number
 * recorded in RaldalinCustomerRelations, or directly by mobile, name or serial number. It also
 * creates a new client through the stored procedure Ts_L_InsClients and returns a paged list of
 * the shop's mapped clients together with their shop price ID. Every lookup keeps only clients
 * with deleted = 0, child_count = 0 and csflag 0 or 2. Each method adds its parameters to the
 * shared db right before the call that runs its SQL. GetErpBtypeByEcShopUserId reuses the list
 * lookup and keeps its first row.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    public class Customer : ICustomer
    {
        /// <summary>
        /// Finds the relation rows of one shop whose EcShopStoreID is in a comma-separated list of
        /// shop user IDs. Because of the inner join with RaldalinCustomerRelations, only clients
        /// already linked to the shop come back.
        /// </summary>
        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopId,string userIds)
        {
            // Null, empty or blank input gives null, not an empty list. GetErpBtypeByEcShopUserId
            // checks for that null.
            if (string.IsNullOrWhiteSpace(userIds))
            {
                return null;
            }

            // The IN list is built from these parsed integers, not from the raw string. For
            // example, "12,15" becomes "in(12,15)".
            List<int> inUserIds = userIds.ToIntList(',', true);

          string Sql = @"select 
                                b.class_id as btypeid,
                                b.serial_number as busercode,
                                b.[name] as bfullname,
                                b.child_count as Soncount,
                                b.parent_id as parid,
                                b.client_id as Brec,
                                e.emp_id as EtypeID, 
                                qr.EcShopStoreID
                            from Clients b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID = b.client_id
                            left join Employees e on e.emp_id = b.MPerson_id
                            where b.deleted = 0 and b.child_count = 0 and b.csflag in (0, 2) and qr.shopID = @shopID and qr.EcShopStoreID in("+ inUserIds.ToJoinString(',') + ") ";

            // Limits the match to relations of this shop. The same user ID under another shop is
            // not returned.
            db.AddInParam("shopID",shopId);

            // Gives one row per matching relation. A client linked to several of the given user
            // IDs appears once for each link.
            return db.GetEntityList<BtypeRelations>(Sql);
        }
        /// <summary>
        /// 根据C端用户ID匹配ERP用户档案
        /// </summary>
        /// <param name="userId">C端用户ID</param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopId, string userId)
        {
            // The single userId is passed as a one-item list. If it holds commas, several IDs are
            // matched and the first row is kept.
            List<BtypeRelations> entityList = this.GetErpBtypeByEcShopUserIds(db, shopId, userId);
            if (entityList == null)
            {
                return null;
            }
            // FirstOrDefault gives null when nothing matched. With several rows and no ORDER BY,
            // which row comes first is not fixed.
            return entityList.FirstOrDefault();
        }

        /// <summary>
        /// Matches by the shop-side store number recorded in RaldalinCustomerRelations, scoped to one
        /// shop.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, int shopId, string userCode)
        {
            // Unlike the ID lookup, this matches on qr.EcShopStoreNo, and EtypeID is read from
            // e.class_id instead of e.emp_id.
            string sqlQuery = @"select 
	                            b.class_id as btypeid,
                                b.serial_number as busercode,
                                b.[name] as bfullname,
                                b.child_count as Soncount,
                                b.parent_id as parid,
                                b.client_id as Brec,
                                e.class_id as EtypeID, 
                                qr.EcShopStoreID
                            from Clients b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID = b.client_id
                            left join Employees e on e.emp_id = b.MPerson_id
                            where b.deleted = 0 and b.child_count = 0 and b.csflag in (0, 2) and qr.shopID = @shopID and qr.EcShopStoreNo = @userCode";

            db.AddInParam("userCode", userCode);
            db.AddInParam("shopID", shopId);
            return db.GetEntity<BtypeInfo>(sqlQuery);
        }

        /// <summary>
        /// shopID is not used, and there is no join with the relation table, so clients not yet
        /// linked to any shop are found too. The value is compared with both phone_number and
        /// serial_number, so a client whose serial number equals the mobile also matches.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            string sqlQuery = @"select 
                                b.class_id as btypeid,
                                b.serial_number as busercode,
                                b.[name] as bfullname,
                                b.child_count as Soncount,
                                b.parent_id as parid,
                                b.client_id as Brec,
                                e.class_id as EtypeID
                            from Clients b
                            left join Employees e on e.emp_id = b.MPerson_id
                            where b.deleted = 0 and b.child_count = 0 and b.csflag in (0, 2)
                            and(b.phone_number = @mobile or b.serial_number = @mobile)";

            db.AddInParam("mobile", mobile);
            return db.GetDataTable(sqlQuery).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Exact name match, not LIKE. shopID is not used and unlinked clients are included.
        /// </summary>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            string sqlQuery = @"select 
                                b.class_id as btypeid,
                                b.serial_number as busercode,
                                b.[name] as bfullname,
                                b.child_count as Soncount,
                                b.parent_id as parid,
                                b.client_id as Brec,
                                e.class_id as EtypeID
                            from Clients b
                            left join Employees e on e.emp_id = b.MPerson_id
                            where b.deleted = 0 and b.child_count = 0 and b.csflag in (0, 2)
                            and b.[name] = @name";

            db.AddInParam("name", name);
            return db.GetDataTable(sqlQuery).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Exact match on serial_number among non-deleted leaf clients. shopID is not used.
        /// </summary>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            string sqlQuery = @"select 
                                b.class_id as btypeid,
                                b.serial_number as busercode,
                                b.[name] as bfullname,
                                b.child_count as Soncount,
                                b.parent_id as parid,
                                b.client_id as Brec,
                                e.class_id as EtypeID
                            from Clients b
                            left join Employees e on e.emp_id = b.MPerson_id
                            where b.deleted = 0 and b.child_count = 0 and b.csflag in (0, 2)
                            and b.serial_number = @userCode";

            db.AddInParam("userCode", userCode);
            return db.GetDataTable(sqlQuery).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Creates the client by calling Ts_L_InsClients with the store's number, name and phone;
        /// every other column gets a fixed default. The procedure's return value becomes
        /// rtnStore.ErpId. order is not read.
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            string procName = "Ts_L_InsClients";
            string parentId = "000000";
            string cusParentId = getInsertCusParentId(config);
            // When getInsertCusParentId returns null or empty, the client goes under parent
            // "000000", the same root that GetBtypeList in Customer2 uses by default.
            parentId = string.IsNullOrEmpty(cusParentId) ? parentId : cusParentId;

            db.AddInParam("parent_id", parentId);
            db.AddInParam("serial_number", rtnStore.storeNo);
            db.AddInParam("name", rtnStore.storeName);
            db.AddInParam("alias", rtnStore.storeName);
            db.AddInParam("region_id", 0);
            // A missing phone is sent as an empty string rather than null.
            db.AddInParam("phone_number", rtnStore.Tel ?? "");
            db.AddInParam("address", "");
            db.AddInParam("zipcode", "");
            db.AddInParam("contact_personal", "");
            db.AddInParam("tax_number", "");
            db.AddInParam("acount_number", "");
            db.AddInParam("credit_total", 0);
            db.AddInParam("pinyin", PinyinHelper.GetPYString(rtnStore.storeName));
            db.AddInParam("pricemode", 0);
            db.AddInParam("sklimit", 0);
            db.AddInParam("artotal", 0.00m);
            db.AddInParam("artotal_ini", 0.00m);
            db.AddInParam("aptotal", 0.00m);
            db.AddInParam("aptotal_ini", 0.00m);
            db.AddInParam("pre_artotal", 0.00m);
            db.AddInParam("pre_artotal_ini", 0.00m);
            db.AddInParam("pre_aptotal", 0.00m);
            db.AddInParam("pre_aptotal_ini", 0.00m);
            db.AddInParam("firstcheck", 0);
            db.AddInParam("comment", "");
            // csflag 2 falls inside the "csflag in (0, 2)" filter of every lookup here, so the new
            // client can be found by them right away.
            db.AddInParam("csflag", 2);
            db.AddInParam("ceType", 0);
            db.AddInParam("GSPNO", "");
            db.AddInParam("GMPNo", "");
            db.AddInParam("incRate", 0);
            db.AddInParam("backRate", 0);
            db.AddInParam("BackDay", 0);
            db.AddInParam("IniBackTotal", 0.00m);
            db.AddInParam("Fax_Number", "");
            db.AddInParam("Email", "");
            db.AddInParam("QQ", "");
            db.AddInParam("MSN", "");
            db.AddInParam("RecGoodsAddress", "");
            db.AddInParam("RecGoodsPerson", "");
            db.AddInParam("RecGoodsTel", "");
            db.AddInParam("Leader", "");
            db.AddInParam("LeaderTel", "");
            db.AddInParam("nRow", 0);
            db.AddInParam("RegCode", "");
            db.AddInParam("CorporationType", 0);
            db.AddInParam("JSType", 0);
            db.AddInParam("jndate", "2008-08-08 00:00:00");
            db.AddInParam("jntype", "");
            db.AddInParam("C_definea", "");
            db.AddInParam("C_defineb", "");
            db.AddInParam("C_definec", "");
            db.AddInParam("C_defined", "");
            db.AddInParam("sktype", 0);
            db.AddInParam("memo", "");
            db.AddInParam("jktotalini", 0.00m);
            db.AddInParam("MPerson_id", 0);
            db.AddInParam("NoPurchaseDay", "");
            db.AddInParam("ismd", 0);
            db.AddInParam("zbc_id", 0);
            db.AddInParam("DsRate", 0f);
            db.AddInParam("DsPrice", 0f);
            db.AddInParam("cr_id", 0);
            db.AddInParam("isOnline", 0);
            db.AddInParam("i_id", 1);
            db.AddInParam("DZBeginDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("DZDate", 0);
            db.AddInParam("JSJGMonth", 0);
            db.AddInParam("PaymentDays", 0);
            db.AddInParam("JZtype", "无");
            db.AddInParam("discount", 1.00m);
            db.AddInParam("sprdh", "");
            // The return parameter has to be registered before ExecScalarByProc, so that
            // GetReturnValue can read the procedure's return code afterwards.
            db.AddReturnParam();
            db.ExecScalarByProc(procName);

            int erpId = db.GetReturnValue<int>();
            // A negative return code means no ID was produced. For example, -1 throws with code -1
            // in the message, and rtnStore.ErpId is left unchanged.
            if (erpId < 0)
            {
                throw new Exception("ID号生成错误，可能是这类目录的记录数已经超出限制。精算返回code:" + erpId.ToString());
            }
            rtnStore.ErpId = erpId.ToString();
            return rtnStore;
        }

        /// <summary>
        /// Lists the clients mapped to this shop, each with the first EcshopPriceID whose
        /// ErpPriceID equals the client's pricemode. If no price relation exists, EcshopPriceID is
        /// null. The WHERE repeats the join condition, so the left join acts as an inner join.
        /// keywrod is not used.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            string sql = string.Format(@"
                select  
                    a.EcShopStoreID,
                    a.ErpBtypeID,
                    b.[name] as BFullName,
                    (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceID=b.pricemode and shopID={0}) as EcshopPriceID
                from Clients b
                left join  RaldalinCustomerRelations a on  b.client_id=a.ErpBtypeID and a.shopID={1}
                where  b.client_id=a.ErpBtypeID and a.shopID={2}
                ", cfg.shopID, cfg.shopID, cfg.shopID);
            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = pageSize;
            // The query is wrapped as derived table y so the paging call can read page pageIndex
            // and return the total row and page counts.
            db.AddSelect("(" + sql + ")y", "y.EcShopStoreID");
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = dt.ToEntitiyList<RaldalinCustomerRelations>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
    }
}
