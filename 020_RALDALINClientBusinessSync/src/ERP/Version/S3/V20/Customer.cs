/*
 * Finds ERP customer records that match an online shop user, mobile number, full name or user
 * code. It also creates a new ERP customer from an order, and pages through mapped customers that
 * have a sale price type. Every method works the same way on the IDataBase it is given: add the
 * parameters with AddInParam right before the statement that needs them, then run a single query
 * or procedure and map the rows to model objects. Lookups by shop user go through the
 * RaldalinCustomerRelations mapping for one shop, while the mobile, name and code lookups read the
 * customer table directly and keep its first row. AddBtype inserts through Gp_InsertB and then
 * reads the new row back by its user code to report its Bid.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    /// Overrides the customer operations of its base type for this ERP schema; it has no fields, so
    /// all state lives in the IDataBase passed to each call.
    /// </summary>
    public class Customer : Interface.ICustomer
    {
        /// <summary>
        /// 获取 erp用户信息
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopId, string userIds)
        {
            // Blank or whitespace-only input returns null rather than an empty list, so callers
            // must check for null.
            if (string.IsNullOrWhiteSpace(userIds)) return null;
            // The ids are parsed to integers and joined back with commas, so only numbers reach
            // the SQL text; for example "12,34" ends up as in(12,34).
            var userIdList = userIds.ToIntList(',', true);

            // {0} is filled in by string.Format while shopID stays a bound parameter; deleted
            // customers are left out, and bId is returned both as btypeid and as Brec.
            string sql = @"
                select b.bId as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.EID as etypeid,
                e.sid as STypeID,e.DID as DtypeID
                from Bas_BType b
                left join Bas_Employee e on e.EID=b.EID
                where
                b.bid in (select  ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID in({0}) and shopID=@shopID )
                and b.deleted=0; ";


            sql = string.Format(sql, userIdList.ToJoinString(','));
            db.AddInParam("shopID", shopId);
            return db.GetEntityList<BtypeRelations>(sql);
        }
        /// <summary>
        /// 获取 erp用户信息
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {

            // top(1) in the subquery means only the first mapping row for this user and shop is
            // used.
            string sql = @"
                select b.bId as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.EID as etypeid,
                e.sid as STypeID,e.DID as DtypeID
                from Bas_BType b
                left join Bas_Employee e on e.EID=b.EID
                where
                b.bid in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID )
                and b.deleted=0; ";

            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            // The result is mapped to a single BtypeInfo.
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 获取 erp用户信息
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            // Matches the number against any of the three phone columns and keeps the first row
            // only. Unlike the mapping-based lookups above, btypeid comes from typeid, the
            // employee join is on typeId, and deleted rows are not filtered out.
            var sql = @"SELECT TOP 1  b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.etypeid,
                      e.STypeID as STypeID,e.DtypeID as DtypeID 
                      FROM bas_btype b 
                      left join employee e on e.typeId=b.etypeid
                      WHERE  (b.Tel1=@Mobile OR b.Tel2=@Mobile OR b.Tel3=@Mobile)";

            db.AddInParam("Mobile", mobile);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 获取 erp用户信息
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            // Needs an exact FullName match and keeps the first row; deleted rows are not
            // excluded.
            var sql = @"SELECT TOP 1 b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.etypeid,
                      e.STypeID as STypeID,e.DtypeID as DtypeID 
                      FROM bas_btype b left join employee e on e.typeId=b.etypeid WHERE b.FullName = @FullName ;";

            db.AddInParam("FullName", name);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql); ;
        }

        /// <summary>
        /// 获取 erp用户信息
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            // Same shape as the name lookup, but matched exactly on the user code.
            var sql = @"SELECT TOP 1 b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.etypeid,
                      e.STypeID as STypeID,e.DtypeID as DtypeID 
                      FROM bas_btype b left join employee e on e.typeId=b.etypeid 
                     WHERE b.userCode=@userCode";

            db.AddInParam("userCode", userCode);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        ///设置erp线上顾客参数
        /// users：线上顾客（user）信息
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // Arguments are passed to Gp_InsertB by position, so the order of these names must
            // follow the procedure's parameter list; the AddInParam calls below only supply the
            // values.
            string sql = @"exec Gp_InsertB @Parid,@DbName,@UserCode,@FullName,@Name,@Area,
                         @TelAndAddress,@PostCode,@Person,@TaxNumber,@bankandacount,@Artotal00,@Aptotal00,@Comment,
                         @Client,@ARLimit,@ARLimitTime,@PaymentLTime,
                         @Tel1,@Tel2,@Tel3,@WWW,@Email,@Fax,@Bank,@BankName,@LinkMan1,@LinkSex1,@LinkBirthDay1,
                         @LinkJob1,@LinkCall1,@LinkTel1,@LinkMobile1,@LinkEMail1,@LinkPost1,@LinkAddress1,@LinkComment1,@LinkMan2,@LinkSex2,@LinkBirthDay2,
                         @LinkJob2,@LinkCall2,@LinkTel2,@LinkMobile2,@LinkEMail2,@LinkPost2,@LinkAddress2,
                         @LinkComment2,@CreateDate,@SaleZeKou,@BuyZeKou,@PyCode,@Price,@AreaTypeID,
                         @ifStype,@etypeid,@buyprice,@consignee,@consigneetel,@consigneeaddress,@valeditprice,@denominatedid,
                         @backlimitday,@backpercent,@cid,@pricetrackenable,@cqdays,@chkskmonthday,@skmonthday,
                         @chkfkmonthday,@fkmonthday, @dzdays,@dzwarningdays,@ckarlimittime,@ckpaymentltime,@fkcqdays,@fkdzdays,
                         @fkdzwarningdays,@iscarrier";

            // A null or empty parent from the configuration falls back to "00001".
            string Parid = getInsertCusParentId(config);
            if (string.IsNullOrEmpty(Parid))
            {
                //erp默认都添加末级客户
                Parid = "00001";
            }
            db.AddInParam("Parid", Parid);
            db.AddInParam("DbName", "Btype");
            // The store number becomes the customer's user code, which is also the key used below
            // to read the new row back; if rtnStore is null the code is null.
            db.AddInParam("UserCode", rtnStore?.storeNo);

            // The order's user name is the full name and, further down, the source of the pinyin
            // code.
            db.AddInParam("FullName", order.userName);
            db.AddInParam("Name", "");
            db.AddInParam("Area", "");
            // The delivery address goes into TelAndAddress, and the order mobile goes into Tel1,
            // so GetErpBtypeByEcshopMobile can later find this customer by that number.
            db.AddInParam("TelAndAddress", order.addAddr); //   @TelAndAddress
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");
            db.AddInParam("TaxNumber", "");
            db.AddInParam("bankandacount", "");
            db.AddInParam("Artotal00", 0); //   @Artotal00
            db.AddInParam("Aptotal00", 0); //   @Aptotal00
            // Fixed remark used to mark customers created from the shop.
            db.AddInParam("Comment", "商城客户");
            db.AddInParam("Client", 1);
            db.AddInParam("ARLimit", null); //   @ARLimit
            // Both the receivable and payment time limits are set to 9999.0, paired with
            // ckarlimittime and ckpaymentltime set to 1 below.
            db.AddInParam("ARLimitTime", 9999.0d);
            db.AddInParam("PaymentLTime", 9999.0d);
            db.AddInParam("Tel1", order.addMobile);//   @Tel1
            db.AddInParam("Tel2", "");
            db.AddInParam("Tel3", "");
            db.AddInParam("WWW", "");     //   @WWW
            db.AddInParam("Email", "");
            db.AddInParam("Fax", "");
            db.AddInParam("Bank", "");
            db.AddInParam("BankName", "");
            db.AddInParam("LinkMan1", null); //   @LinkMan1
            db.AddInParam("LinkSex1", 1);
            db.AddInParam("LinkBirthDay1", "1980-01-01 00:00:00");
            db.AddInParam("LinkJob1", null);
            db.AddInParam("LinkCall1", null); //   @LinkCall1
            db.AddInParam("LinkTel1", null);//   @LinkTel1
            db.AddInParam("LinkMobile1", null); //   @LinkMobile1
            db.AddInParam("LinkPost1", null); //   @LinkPost1
            db.AddInParam("LinkAddress1", null); //   @LinkAddress1
            db.AddInParam("LinkComment1", null); //   @LinkComment1
            db.AddInParam("LinkMan2", null); //   @LinkMan2
            db.AddInParam("LinkSex2", 1);
            db.AddInParam("LinkBirthDay2", "1980-01-01 00:00:00");
            db.AddInParam("LinkJob2", null);
            db.AddInParam("LinkCall2", null); //   @LinkCall2
            db.AddInParam("LinkTel2", null); //   @LinkTel2
            db.AddInParam("LinkMobile2", null); //   @LinkMobile2
            db.AddInParam("LinkEMail2", null);
            db.AddInParam("LinkPost2", null); //   @LinkPost2
            db.AddInParam("LinkAddress2", null); //   @LinkAddress2
            db.AddInParam("LinkComment2", null); //   @LinkComment2
            // The creation date is the local time at insert.
            db.AddInParam("CreateDate", DateTime.Now);

            db.AddInParam("SaleZeKou", null);
            db.AddInParam("BuyZeKou", null);
            // The pinyin code is derived from the same user name used for FullName.
            db.AddInParam("PyCode", PinyinHelper.GetPYString(order.userName));
            db.AddInParam("Price", "0");
            db.AddInParam("AreaTypeID", "");
            db.AddInParam("ifStype", 1);
            db.AddInParam("etypeid", "");
            db.AddInParam("buyprice", "0");
            db.AddInParam("consignee", null);
            db.AddInParam("consigneetel", null);
            db.AddInParam("consigneeaddress", null);
            db.AddInParam("valeditprice", 0);
            db.AddInParam("denominatedid", "");
            db.AddInParam("backlimitday", 0);
            db.AddInParam("backpercent", 0);
            db.AddInParam("cid", null);
            db.AddInParam("pricetrackenable", 1);
            db.AddInParam("cqdays", null);
            db.AddInParam("chkskmonthday", 0);
            db.AddInParam("skmonthday", null);
            db.AddInParam("chkfkmonthday", 0);
            db.AddInParam("fkmonthday", null);
            db.AddInParam("dzdays", null);
            db.AddInParam("dzwarningdays", null);
            db.AddInParam("ckarlimittime", 1);
            db.AddInParam("ckpaymentltime", 1);
            db.AddInParam("fkcqdays", null);
            db.AddInParam("fkdzdays", null);
            db.AddInParam("fkdzwarningdays", null);
            db.AddInParam("iscarrier", 0);

            db.AddInParam("LinkEMail1", null);
            db.DestroyTransaction();
            // Runs the procedure with every value bound above.
            db.ExecSQL(sql);
            // The row just inserted is found again by its user code (the store number).
            var sqlQueryIndex = "SELECT * FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo", rtnStore?.storeNo);
            var rowCurrentInfo = db.GetDataRow(sqlQueryIndex);
            // When rtnStore is null the lookup still runs, but nothing is written back and null is
            // returned.
            if (rtnStore != null)
            {
                // The Bid column is copied as a string into ErpId.
                rtnStore.ErpId = rowCurrentInfo["Bid"].ToString();//为了返回给小程序客户下单后的客户Erpid
            }
            return rtnStore;
        }

        /// <summary>
        /// 获取已不同步价格体系客户列表
        /// </summary>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // shopID is interpolated into the text. The inner subquery turns each customer's
            // SalePriceType into the first matching shop price id. The where clause requires
            // b.Bid=a.ErpBtypeID, so only customers with a mapping row for this shop and a
            // SalePriceType above 0 are returned.
            string sql = $@"
                select  a.EcShopStoreID,a.ErpBtypeID,b.FullName as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations where  ErpPriceID=b.SalePriceType
                and shopID={cfg.shopID})as EcshopPriceID
                 from Bas_BType b
                left join  RaldalinCustomerRelations a on  b.Bid=a.ErpBtypeID and a.shopID={cfg.shopID}
                where  b.Bid=a.ErpBtypeID and b.SalePriceType>0
                ";
            int count = 0;
            int pagecount = 0;
            // PageSize has to be set before the select is registered and the page is fetched.
            db.PageSize = pageSize;
            // The query is wrapped as the derived table y and keyed on y.EcShopStoreID for paging.
            db.AddSelect("(" + sql + ")y", "y.EcShopStoreID");
            // Returns the rows of page pageIndex and reports the total row count and page count
            // through the out parameters.
            var data = db.GetResultToTable(pageIndex, out count, out pagecount);

            return new QueryListResult<RaldalinCustomerRelations>
            {
                list = data.ToEntitiyList<RaldalinCustomerRelations>(),
                count = count, pagecount = pagecount, pageindex = pageIndex, pagesize = pageSize
            };
        }
    }
}
