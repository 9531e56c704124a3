/*
 * Looks up customer records in the Clients table for store syncing, and creates new ones. The
 * lookup methods share one column list and the same filters (deleted = 0, child_count = 0, csflag
 * 0 or 2). The first two join RaldalinCustomerRelations to match by shop and by store id or store
 * number. The others match Clients columns directly. Each method registers its parameters on db
 * before it runs its query, and AddBtype inserts a client under a configured category through a
 * stored procedure, then writes the returned id back onto the store model.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    public class Customer : Base.Customer
    {

        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopId, string userIds)
        {
            // Blank input returns null rather than an empty list, so callers must check for null.
            if (string.IsNullOrWhiteSpace(userIds)) { return null; }
            List<int> userIdList = userIds.ToIntList(',', true);
            // The id list is written into the IN clause instead of being bound, but it was parsed
            // to ints first, so only numbers reach the SQL text: "12,34" gives in(12,34). The shop
            // id stays a bound parameter.
            string sql = $@"select 
                                b.class_id as btypeid,
                                b.serial_number as busercode,
                                b.[name] as bfullname,
                                b.child_count as Soncount,
                                b.parent_id as parid,
                                b.client_id as Brec,
                                '' as EtypeID, 
                                qr.EcShopStoreID
                            from Clients b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID = b.client_id
                            where b.deleted = 0 and b.child_count = 0 and b.csflag in (0, 2) and qr.shopID = @shopID and qr.EcShopStoreID in({userIdList.ToJoinString(',')}) ";

            // The parameter must be on db before GetEntityList runs, because the SQL refers to
            // @shopID.
            db.AddInParam("shopID", shopId);
            return db.GetEntityList<BtypeRelations>(sql);
        }

        /// <summary>
        /// Uses the same columns and filters as the id lookup, but matches one relation by store
        /// number (EcShopStoreNo) and returns a single entity.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, int shopId, string userCode)
        {
            string sql = $@"select 
	                            b.class_id as btypeid,
                                b.serial_number as busercode,
                                b.[name] as bfullname,
                                b.child_count as Soncount,
                                b.parent_id as parid,
                                b.client_id as Brec,
                                '' as EtypeID, 
                                qr.EcShopStoreID
                            from Clients b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID = b.client_id
                          
                            where b.deleted = 0 and b.child_count = 0 and b.csflag in (0, 2) and qr.shopID = @shopID and qr.EcShopStoreNo = @userCode";

            db.AddInParam("userCode", userCode);
            db.AddInParam("shopID", shopId);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Queries Clients alone and accepts a match on either phone_number or serial_number with
        /// the same value. With no relation join, EcShopStoreID is not selected and the result is
        /// not limited to a shop.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            string sql = $@"select 
                                b.class_id as btypeid,
                                b.serial_number as busercode,
                                b.[name] as bfullname,
                                b.child_count as Soncount,
                                b.parent_id as parid,
                                b.client_id as Brec,
                                '' as EtypeID
                            from Clients b
                            where b.deleted = 0 and b.child_count = 0 and b.csflag in (0, 2)
                            and(b.phone_number = @mobile or b.serial_number = @mobile)";

            db.AddInParam("mobile", mobile);
            // The query fills a DataTable, which ToEntity maps to one BtypeInfo.
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Requires an exact name match and uses the same filters and result shape as the mobile
        /// lookup.
        /// </summary>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            string sql = $@"select 
                                b.class_id as btypeid,
                                b.serial_number as busercode,
                                b.[name] as bfullname,
                                b.child_count as Soncount,
                                b.parent_id as parid,
                                b.client_id as Brec,
                                '' as EtypeID
                            from Clients b
                            where b.deleted = 0 and b.child_count = 0 and b.csflag in (0, 2)
                            and b.[name] = @name";
          
            db.AddInParam("name", name);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Matches serial_number only, which is the column AddBtype fills from the store number.
        /// </summary>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            string sql = $@"select 
                                b.class_id as btypeid,
                                b.serial_number as busercode,
                                b.[name] as bfullname,
                                b.child_count as Soncount,
                                b.parent_id as parid,
                                b.client_id as Brec,
                                '' as EtypeID
                            from Clients b
                            where b.deleted = 0 and b.child_count = 0 and b.csflag in (0, 2)
                            and b.serial_number = @userCode";
    
            db.AddInParam("userCode", userCode);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Creates a client for the store in several steps. It picks the parent category and copies
        /// that category's csflag. It then calls Ts_L_InsClients with the store's number, name and
        /// phone plus fixed defaults, and stores the procedure's return value as the new id.
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            //min_class_id默认000000
            string class_id = "000000";
            string min_id = getInsertCusParentId(config); //只能增加最小分类，必须这样默认指向
            class_id = string.IsNullOrEmpty(min_id) ? class_id : min_id;//最小分类
            // The parent lookup uses class_id, so with no configured category the lookup runs
            // with "000000".
            db.AddInParam("client_id", class_id);
            // The parent row is read only for its csflag, which the new client inherits from its
            // category.
            var parent = db.GetDataRow("select * from Clients where class_id=@client_id");
            int csflag = parent["csflag"].ToInt32IfNull(0);

            string sql = "Ts_L_InsClients";
            // parent_id takes the same value used in the parent lookup, so the client is created
            // under that category.
            db.AddInParam("parent_id", class_id);
            // storeNo becomes serial_number, which GetErpBtypeByUserCode later matches. storeName
            // fills both name and alias, and a null Tel is sent as an empty string.
            db.AddInParam("serial_number", rtnStore.storeNo);
            db.AddInParam("name", rtnStore.storeName);
            db.AddInParam("alias", rtnStore.storeName);
            db.AddInParam("region_id", 0);
            db.AddInParam("phone_number", (rtnStore.Tel ?? ""));
            db.AddInParam("address", "");
            db.AddInParam("zipcode", "");
            db.AddInParam("contact_personal", "");
            db.AddInParam("tax_number", "");
            db.AddInParam("acount_number", "");
            db.AddInParam("credit_total", 0);
            // The pinyin column is derived from the store name by PinyinHelper.
            db.AddInParam("pinyin", PinyinHelper.GetPYString(rtnStore.storeName));


            // The remaining columns get zero or empty defaults, so no balances, credit, CRM links
            // or contact details come across from the store.
            db.AddInParam("pricemode", 0);
            db.AddInParam("sklimit", 0);
            db.AddInParam("artotal", 0.00M);
            db.AddInParam("artotal_ini", 0.00M);
            db.AddInParam("aptotal", 0.00M);
            db.AddInParam("aptotal_ini", 0.00M);
            db.AddInParam("pre_artotal", 0.00M);
            db.AddInParam("pre_artotal_ini", 0.00M);
            db.AddInParam("pre_aptotal", 0.00M);
            db.AddInParam("pre_aptotal_ini", 0.00M);
            db.AddInParam("firstcheck", 0);
            db.AddInParam("comment", "");
            db.AddInParam("csflag", csflag);
            db.AddInParam("ceType", 0);
            db.AddInParam("GSPNO", "");
            db.AddInParam("GMPNo", "");
            db.AddInParam("incRate", 0);
            db.AddInParam("backRate", 0);
            db.AddInParam("BackDay", 0);
            db.AddInParam("IniBackTotal", 0.00M);
            db.AddInParam("Fax_Number", "");
            db.AddInParam("Email", "");
            db.AddInParam("QQ", "");
            db.AddInParam("MSN", "");
            db.AddInParam("RecGoodsAddress", "");
            db.AddInParam("RecGoodsPerson", "");
            db.AddInParam("RecGoodsTel", "");
            db.AddInParam("Leader", "");
            db.AddInParam("LeaderTel", "");
            db.AddInParam("ct_id", 0);
            db.AddInParam("CE_ID", 0);
            db.AddInParam("CRMR_ID", 0);
            db.AddInParam("CRMCT_ID", 0);
            db.AddInParam("CRMCS_ID", 0);
            db.AddInParam("CRMCL_ID", 0);
            db.AddInParam("CRMCtr_ID", 0);
            db.AddInParam("CRMCP_ID", 0);
            // CRMAddDate and lastDate are stamped with the local clock at insert time.
            db.AddInParam("CRMAddDate", DateTime.Now);
            db.AddInParam("Mophone", "");
            db.AddInParam("lastman", 0);
            db.AddInParam("lastDate", DateTime.Now);
            db.AddInParam("InvoiceType", 0);
            db.AddInParam("isonline", 0);
            // The return parameter must be registered before the call so the procedure's return
            // value can be read afterwards.
            db.AddReturnParam();
            db.ExecScalarByProc(sql);
            int code = db.GetReturnValue<int>();
            // A negative return means no id was generated, and the exception message carries the
            // code, for example -1. A non-negative code such as 1056 becomes ErpId "1056".
            if (code < 0) { throw new Exception("ID号生成错误，可能是这类目录的记录数已经超出限制。精算返回code:" + code); }
            // The same rtnStore instance is updated and returned to the caller.
            rtnStore.ErpId = code.ToString();
            return rtnStore;
        }


    }
}
