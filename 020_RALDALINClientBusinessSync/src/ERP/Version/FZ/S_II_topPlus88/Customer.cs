/*
 * Finds the ERP customer row (btype) that matches an online-shop buyer, creates a new customer row
 * for a buyer, and lists mapped customers that have a price type, one page at a time. The lookups
 * try different keys: the stored buyer relation, a phone number, an exact full name or a user
 * code. Each one selects the same columns, so any of them yields a BtypeInfo of the same shape.
 * Every method registers its parameters on the IDataBase it is given with AddInParam before it
 * runs the SQL that uses them. AddBtype runs two statements in order: it inserts through the
 * FzInsertB procedure, then finds the new row by UserCode to read back its Rec.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88
{
    public class Customer : ICustomer
    {

        /// <summary>
        /// Resolves a shop buyer through RaldalinCustomerRelations; only leaf rows (sonnum=0) that
        /// are not deleted can match, and null comes back when no relation exists.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopId, string userId)
        {

            // The subquery supplies at most one ErpBtypeID for this buyer and shop. The left join
            // keeps customers that have no employee, and STypeID and DtypeID are then null.
            string strSql = @"
                select b.typeid as btypeid,b.usercode as busercode,b.fullname as bfullname,
                b.soncount,b.parid,b.rec as Brec,b.etypeid, e.BranchId as STypeID,e.DtypeID as DtypeID
                from btype b
                left join employee e on e.typeId=b.etypeid
                where
                b.deleted=0 and b.sonnum=0
                and b.Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";

            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopId);
            var entity = db.GetEntity<BtypeInfo>(strSql);
            return entity;
        }


        /// <summary>
        /// Matches on either phone column and returns the first row found; only leaf rows
        /// (sonnum=0) that are not deleted can match.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopId, string mobile)
        {
            // TOP 1 has no ORDER BY, so when several customers share the number, the query does
            // not fix which one is returned.
            string strSql = @"SELECT TOP 1 b.typeid as btypeid,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.Rec as Brec,b.etypeid,
                      e.BranchId as STypeID,e.DtypeID as DtypeID 
                      FROM btype b 
                      left join employee e on e.typeId=b.etypeid
                      WHERE  b.deleted=0 and b.sonnum=0 and (b.Tel1=@Mobile OR b.Tel2=@Mobile) ";

            db.AddInParam("Mobile", mobile);
            db.AddInParam("shopId", shopId);
            var entity = db.GetEntity<BtypeInfo>(strSql);
            return entity;
        }

        /// <summary>
        /// Unlike the lookups above, this one has no deleted or sonnum filter, so a deleted row or
        /// a parent row with the same FullName can match.
        /// </summary>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopId, string name)
        {
            string strSql = @"SELECT TOP 1 b.typeid as btypeid,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.Rec as Brec,b.etypeid,
                      e.BranchId as STypeID,e.DtypeID as DtypeID 
                      FROM btype b left join employee e on e.typeId=b.etypeid 
                    WHERE b.FullName = @FullName ;";
            db.AddInParam("FullName", name);
            db.AddInParam("shopId", shopId);
            var entity = db.GetEntity<BtypeInfo>(strSql);
            return entity;
        }

        /// <summary>
        /// As with the name lookup, there is no deleted or sonnum filter, so any btype row with
        /// this exact userCode can be returned.
        /// </summary>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopId, string userCode)
        {
            string strSql = @"SELECT TOP 1 b.typeid as btypeid,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.Rec as Brec,b.etypeid,
                      e.BranchId as STypeID,e.DtypeID as DtypeID 
                      FROM btype b left join employee e on e.typeId=b.etypeid 
                     WHERE b.userCode=@userCode ";

            db.AddInParam("userCode", userCode);
            db.AddInParam("shopId", shopId);
            var entity = db.GetEntity<BtypeInfo>(strSql);
            return entity;
        }




        /// <summary>
        /// rtnStore must not be null: it is dereferenced directly for Tel and storeNo, even though
        /// storeNo is read with ?. once. The returned object is the same rtnStore, with ErpId
        /// filled in when the read-back finds the new row.
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            string strSql = @"exec FzInsertB @parid=@parid,@FullName=@FullName,@UserCode=@UserCode,@Name=@Name,@NamePy=@NamePy,@Address=@Address,@Tel1=@Tel1,@Tel2=@Tel2,@netAddress=@netAddress,
	                                        @Email=@Email,@FaxNo=@FaxNo,@PostCode=@PostCode,@Person=@Person,@Bank=@Bank,@Account=@Account,@BarterRate=@BarterRate,@BarterTerm=@BarterTerm,@usertype=@usertype,
	                                        @discount=@discount,@CanChang=@CanChang,@IniChang=@IniChang,@TaxNo=@TaxNo,@Comment=@Comment,@PriceChoose=@PriceChoose,@LimitBrow=@LimitBrow,@MarketDiscount=@MarketDiscount,
	                                        @CheckAndAccept=@CheckAndAccept,@ArUp=@ArUp,@ApUp=@ApUp,@ifSubstitute=@ifSubstitute,@DiscountChoose=@DiscountChoose,@BuyPricetype=@BuyPricetype,@SalePriceid=@SalePriceid,@discountid=@discountid,
	                                        @MarketDiscountID=@MarketDiscountID,@TaxRate=@TaxRate,@BranchID=@BranchID,@OpID=@OpID,@Days=@Days,@InRate=@InRate,@OutRate=@OutRate,@MaxDays=@MaxDays,@RateFlag=@RateFlag,@CatchSMsg=@CatchSMsg,@Custom1=@Custom1,@Custom2=@Custom2,@Custom3=@Custom3,
	                                        @Custom4=@Custom4,@Custom5=@Custom5,@Stop=@Stop,@BirthType=@BirthType ";
            // The new customer is placed under parent "00002" unless getInsertCusParentId returns
            // a non-empty id. For example, a configured "00005" wins, while null or "" keeps
            // "00002".
            var parId = "00002";
            var cusParId = getInsertCusParentId(config);
            parId = string.IsNullOrEmpty(cusParId) ? parId : cusParId;

            db.AddInParam("parid", parId);
            db.AddInParam("FullName", order.userName);
            db.AddInParam("UserCode", rtnStore?.storeNo);
            db.AddInParam("Name", order.userName);
            // The short name is the pinyin of the buyer name, upper-cased. order.userName is
            // passed straight to PinyinHelper and is not checked for null first.
            db.AddInParam("NamePy", PinyinHelper.GetPYString(order.userName).ToUpper());
            db.AddInParam("Address", order.addAddr);
            // The store's own phone is preferred. The order's delivery mobile is used only when
            // rtnStore.Tel is null or empty.
            db.AddInParam("Tel1", string.IsNullOrEmpty(rtnStore.Tel) ? order.addMobile : rtnStore.Tel);
            db.AddInParam("Tel2", "");
            db.AddInParam("netAddress", "");
            db.AddInParam("Email", "");
            db.AddInParam("FaxNo", "");
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");
            db.AddInParam("Bank", "");
            db.AddInParam("Account", "");
            db.AddInParam("BarterRate", 0);
            db.AddInParam("BarterTerm", 0);
            // User type "2" is the value that the Customer2 queries filter on (UserType = 2), so
            // rows created here appear in those lists.
            db.AddInParam("usertype", "2");
            db.AddInParam("discount", 0);
            db.AddInParam("CanChang", 1);
            db.AddInParam("IniChang", 0);
            db.AddInParam("TaxNo", "");
            db.AddInParam("Comment", "商城客户");
            db.AddInParam("PriceChoose", 0);
            db.AddInParam("LimitBrow", 0);
            db.AddInParam("MarketDiscount", 0);
            db.AddInParam("CheckAndAccept", 0);
            db.AddInParam("ArUp", 0);
            db.AddInParam("ApUp", 0);
            db.AddInParam("ifSubstitute", 0);
            db.AddInParam("DiscountChoose", 0);
            db.AddInParam("BuyPricetype", "");
            db.AddInParam("SalePriceid", "");
            db.AddInParam("discountid", "");
            db.AddInParam("MarketDiscountID", "");
            db.AddInParam("TaxRate", 0);
            // Every customer created here is assigned to branch "00001", whatever the shop or
            // order.
            db.AddInParam("BranchID", "00001");
            db.AddInParam("OpID", 0);
            db.AddInParam("Days", 0);
            db.AddInParam("InRate", 0);
            db.AddInParam("OutRate", 0);
            db.AddInParam("MaxDays", 0);
            db.AddInParam("RateFlag", 0);
            db.AddInParam("CatchSMsg", 0);
            db.AddInParam("Custom1", "");
            db.AddInParam("Custom2", "");
            db.AddInParam("Custom3", "");
            db.AddInParam("Custom4", "");
            db.AddInParam("Custom5", "");
            db.AddInParam("Stop", 0);
            db.AddInParam("BirthType", 2);

            db.ExecSQL(strSql);

            // The new row's Rec is found by matching UserCode against storeNo. If no row matches,
            // ErpId keeps whatever value it had before.
            string strSql1 = "SELECT Rec FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo", rtnStore.storeNo);
            var dt = db.GetDataRow(strSql1);
            if (dt != null)
            {
                rtnStore.ErpId = dt["Rec"].ToString();
            }
            return rtnStore;
        }


        /// <summary>
        /// Only customers that both have a RaldalinCustomerRelations row for this shop and a
        /// non-null PriceTypeid in BtypeDistribute are listed, because the WHERE clause repeats the
        /// join condition. EcshopPriceID comes from the first RaldalinPriceRelations row whose
        /// ErpPriceCode equals that price type.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            string query = string.Format(@"
                select  a.EcShopStoreID,a.ErpBtypeID,b.FullName as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceCode=PriceTypeid 
                and shopID={0})as EcshopPriceID
                 from btype b
                 LEFT JOIN BtypeDistribute bd ON bd.BtypeId=b.TypeId 
                left join  RaldalinCustomerRelations a on  b.Rec=a.ErpBtypeID and a.shopID={1}
                where  b.Rec=a.ErpBtypeID and bd.PriceTypeid IS NOT null ", cfg.shopID, cfg.shopID);
            var pagecout = 0;
            var count = 0;

            db.PageSize = pageSize;
            // The query becomes derived table y, and AddSelect receives y.EcShopStoreID together
            // with it.
            db.AddSelect("(" + query + ")y", "y.EcShopStoreID");
            // The requested page comes back as a table. Total rows and page count come back
            // through the out parameters and are copied into the result.
            var table = db.GetResultToTable(pageIndex, out count, out pagecout);
            return new QueryListResult<RaldalinCustomerRelations>
            {
                pageindex = pageIndex,
                pagesize = pageSize,
                count = count,
                pagecount = pagecout,
                list = table.ToEntitiyList<RaldalinCustomerRelations>()
            };
        }
    }
}
