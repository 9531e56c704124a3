/*
 * Maps shop customers onto rows of the ERP btype table and creates new ones. Five lookups return
 * the same BtypeInfo columns, including the employee's full name as efullname, and differ only in
 * the key: a RaldalinCustomerRelations row matched by store id or store number, or btype's own
 * mobile, fullname or usercode. AddBtype runs the P_Bas_InsertB procedure, then reads the new
 * row's rec into the store it returns. GetErpBtypePriceCfgInfo pages this shop's relation rows
 * joined to btype. Parameters are bound on the shared db object, which AddBtype clears after each
 * statement.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Data;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170
{
    public class Customer:ICustomer
    {

        /// <summary>
        /// Matches the shop user id through RaldalinCustomerRelations for this shop. Only the first
        /// relation row is used, and only leaf btypes with sonnum=0 are returned. The result comes
        /// from a table, so no match gives whatever ToEntity yields for an empty table.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Only the relation subquery uses shopID; btypeid2 comes from SettleBtypeId, and
            // efullname is null when etypeid matches no leaf employee.
            string sql = @"
                select typeid as btypeid,SettleBtypeId as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname
                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ) and sonnum=0; ";
            // These names must match @userId and @shopID in the SQL text; the values are bound on
            // db, not formatted into it.
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }




        /// <summary>
        /// Same query and rules as the store-id lookup, but the relation row is chosen by
        /// EcShopStoreNo.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, int shopID, string userCode)
        {
            string sql = @"
                select typeid as btypeid,SettleBtypeId as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname
                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreNo =@userCode and shopID=@shopID ) and sonnum=0; ";
            db.AddInParam("userCode", userCode);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            // The shopID argument is unused and there is no sonnum filter or btypeid2 column, so
            // any btype with this mobile, parent rows included, can match.
            string sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname
                from btype where
               mobile=@mobile; ";
            db.AddInParam("mobile", mobile);
            return db.GetEntity<BtypeInfo>(sql);
        }

        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            // Exact fullname match with the same columns and filters as the mobile lookup.
            string sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname
                from btype where
              fullname=@fullname; ";
            db.AddInParam("fullname", name);
            return db.GetEntity<BtypeInfo>(sql);
        }

        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            // Exact usercode match, again without a sonnum or shop filter.
            string sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname
                from btype where
                usercode=@usercode; ";
            db.AddInParam("usercode", userCode);
            return db.GetEntity<BtypeInfo>(sql);
        }




        /// <summary>
        /// Returns rtnStore with ErpId set on success, or null when the procedure yields no type id
        /// or the follow-up select finds no rec.
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            var sqlbtype = "P_Bas_InsertB";
            // New btypes go under the fixed parent id "00000", with name and full name both set to
            // storeName and usercode to storeNo.
            db.AddInParam("Parid", "00000");
            db.AddInParam("dbname", "Btype");
            db.AddInParam("FullName", rtnStore.storeName);
            db.AddInParam("Name", rtnStore.storeName);
            db.AddInParam("UserCode", rtnStore.storeNo);
            db.AddInParam("Area", "");
            db.AddInParam("TelAndAddress", order.addAddr);
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");
            db.AddInParam("TaxNumber", "");
            db.AddInParam("Account", "");
            db.AddInParam("Artotal00", 0);
            db.AddInParam("Aptotal00", 0);
            db.AddInParam("Comment", "");
            db.AddInParam("namepy", PinyinHelper.GetPYString(rtnStore.storeName));
            db.AddInParam("isclient", 1);
            db.AddInParam("SettleId", "");
            db.AddInParam("AreatypeId", "");
            db.AddInParam("fax", "");
            // preprice 1 feeds the price query below, where ColumnOrder is preprice+1, so a btype
            // made here maps to price column order 2.
            db.AddInParam("preprice", 1);
            db.AddInParam("upperlimit", 0);
            db.AddInParam("aplimit", 0);
            db.AddInParam("Rdate", 0);
            db.AddInParam("deleted", 0);
            db.AddInParam("BankAcount", "");
            db.AddInParam("Email", "");
            db.AddInParam("ETypeID", "");
            db.AddInParam("isWeiWai", 0);
            db.AddInParam("AttnID", "");
            db.AddInParam("TaxRegNum", "");
            db.AddInParam("Mobile", rtnStore.Tel);
            db.AddInParam("SettleMode", 1);
            db.AddInParam("Comment1", "");
            db.AddInParam("Comment2", "");
            db.AddInParam("Comment3", "");
            db.AddInParam("Comment4", "");
            db.AddInParam("Comment5", "");
            db.AddInParam("Comment6", "");
            db.AddInParam("Comment7", "");
            db.AddInParam("Comment8", "");
            db.AddInParam("bQuality", 0);
            db.AddInParam("InputNo", "会计主管");
            // The procedure writes the new typeid here; it is read once ExecScalarByProc returns.
            db.AddOutParam("NewTypeID", DbType.String, 500);
            db.ExecScalarByProc(sqlbtype);
            var btyperec = db.GetOutParamValue<string>("NewTypeID");
            // Clearing here keeps the procedure's parameters from being bound to the select that
            // follows.
            db.ClearParam();
            // An empty type id means no new row was reported, so the rec lookup is skipped.
            if (string.IsNullOrEmpty(btyperec)) return null;
            db.AddInParam("typeid", btyperec);
            // rtnStore is changed in place before the check, so on the null path its ErpId is left
            // null or empty.
            rtnStore.ErpId = db.GetString("select rec from btype where typeid=@typeid");
            db.ClearParam();
            if (string.IsNullOrEmpty(rtnStore.ErpId)) return null;
            else
            {
                return rtnStore;
            }
        }



        /// <summary>
        /// 得到类别价格定义的分页数据
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // ColumnOrder is preprice+1, so preprice 1 matches column order 2 and preprice 5
            // matches 6; shopID fills all three placeholders, and the where clause keeps only
            // btypes with a relation for this shop and preprice above 0.
            var sql = string.Format(@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.fullname as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations r,T_JXC_PtypePriceColumn xw
                 where r.ErpPriceCode=xw.DataField
                and xw.ColumnOrder=(b.preprice+1)  and r.shopID={0} ) as EcshopPriceID
                 from btype b
                 left join  RaldalinCustomerRelations a on  b.rec=a.ErpBtypeID and a.shopID={1}
                 where  b.rec=a.ErpBtypeID  and b.preprice>0 and a.shopID={2}
                ", cfg.shopID, cfg.shopID, cfg.shopID);



            // rowCount and pageCount are filled by GetResultToTable after PageSize is set;
            // pageIndex and pageSize are echoed unchanged into the result.
            int rowCount = 0, pageCount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.EcShopStoreID");
            var table = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = table.ToEntitiyList<RaldalinCustomerRelations>()
                ,
                count = rowCount
                ,
                pagecount = pageCount
                ,
                pageindex = pageIndex
                ,
                pagesize = pageSize
            };
        }
    }
}
