/*
 * Finds or creates customer records in KSDAK for shop orders. The lookups match through the
 * RaldalinCustomerRelations link for a shop user id, or directly by phone, by name (GSMC) or by
 * KS_ID. Each one binds its parameters on db before running the query and maps the resulting table
 * into a BtypeInfo with Soncount 0, an empty parid and Brec taken from KS_ID. AddBtype numbers a
 * new record after the highest KS_ID starting with "05", inserts it, and reads it back before
 * setting ErpId.
 */
using System.Data;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HYSW.Base
{
    public class Customer : ICustomer
    {
 

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Same linked-user lookup as in Config, but the select also fills Soncount, parid and
            // Brec.
            string sql = @"  
                    select KS_ID as btypeid,KS_ID as busercode,GSMC as bfullname,0 as Soncount,'' as parid,KS_ID as Brec 
                  from KSDAK where KS_ID in (
                   select top 1 ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";

            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);

            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            // Matches the value against KSST, the column AddBtype fills from the store's Tel, or
            // against DH1.
            string sql = @"  
                    select KS_ID as btypeid,KS_ID as busercode,GSMC as bfullname,0 as Soncount,'' as parid,KS_ID as Brec
                    from KSDAK 
                    where  
                    (KSST=@mobile or DH1=@mobile)
                ";

            db.AddInParam("mobile", mobile);

            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            // Exact match on GSMC, the column AddBtype fills from the store name.
            string sql = @"  
                    select KS_ID as btypeid,KS_ID as busercode,GSMC as bfullname,0 as Soncount,'' as parid,KS_ID as Brec
                    from KSDAK 
                    where  
                    GSMC=@name  
                 ";

            db.AddInParam("name", name);

            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            string sql = @"  
                    select KS_ID as btypeid,KS_ID as busercode,GSMC as bfullname,0 as Soncount,'' as parid,KS_ID as Brec
                    from KSDAK 
                    where    
                    KS_ID=@userCode  
                ";

            db.AddInParam("userCode", userCode);

            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }


        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // The highest KS_ID starting with '05' is the base for the next number.
            string sql = "select top 1 KS_ID,GSMC from KSDAK where left(KS_ID,2) = '05' order by KS_ID desc";

            var drNo = db.GetDataRow(sql);
            string No = "050001";
            if (drNo != null)
            {

                // For example, "050123" gives 50123, plus 1 is 50124, and D6 pads it back to
                // "050124". With no matching row, the first id is "050001".
                No = (drNo["KS_ID"].ToString().ToInt64IfNull(0) + 1).ToString("D6");
            }
            sql = @"insert into KSDAK(KS_ID, GSMC, JDRQ, KSST,KSLB,KSDZ) values(@KS_ID, @GSMC, @JDRQ, @KSST,@KSLB,@KSDZ); ";
            db.AddInParam("KS_ID", No);
            db.AddInParam("GSMC", rtnStore.storeName);
            // JDRQ records the current local time, and KSLB is set to the fixed category label on
            // the following line.
            db.AddInParam("JDRQ", System.DateTime.Now);
            db.AddInParam("KSST", rtnStore.Tel);
            db.AddInParam("KSLB", "客户");
            db.AddInParam("KSDZ", rtnStore.addr);
            // A failed insert returns null and leaves ErpId unset.
            if (!db.ExecSQL(sql)) { return null; }

            // The new id is read back under its own parameter name. ErpId is set only when the row
            // is found; otherwise the method returns null.
            db.AddInParam("newKsId", No);
            rtnStore.ErpId = db.GetString("select KS_ID from KSDAK where KS_ID=@newKsId");
            if (string.IsNullOrEmpty(rtnStore.ErpId))
            {
                return null;
            }
            return rtnStore;
        }
    }

}
