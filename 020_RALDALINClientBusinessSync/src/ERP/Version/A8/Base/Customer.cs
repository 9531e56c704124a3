/*
 * Looks up, creates and lists ERP customer records (btype rows) for e-commerce shop customers,
 * using SQL sent through an IDataBase. The single and batch lookups join btype to employee for
 * salesman, stype and dtype ids. Most also join RaldalinCustomerRelations, filtered by shop, to
 * turn a shop user id or store number into an ErpBtypeID. Each method adds its parameters with
 * AddInParam before the call that runs the statement. AddBtype picks a parent category and
 * salesman, runs Gp_InsertB, then reads the new row back by store number to fill the store's
 * ErpId. The two paged queries wrap their SQL as a derived table passed to AddSelect and read one
 * page with GetResultToTable.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// Every member is declared with override, so ICustomer is a base class with virtual or
    /// abstract members, despite its name; this type supplies them for the A8 namespace.
    /// </summary>
    public class Customer : ICustomer
    {
        #region 获取供应商

        /// <summary>
        /// 获取供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // The {0} and {1} placeholders are filled with the text "@userId" and "@shopID", so
            // both values still go in as parameters. The relation is matched on EcShopStoreID and
            // at most one ErpBtypeID is taken. KTypeId is the default stock typeid for the
            // employee's stype in this shop; ISNULL makes it an empty string when none is set.
            // Because employee is left-joined, a btype without a live employee still comes back,
            // with null employee columns.
            var strSql = string.Format(@"
                select b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,e.typeid as etypeid,
                e.STypeID as STypeID,e.DtypeID as DtypeID,
                ISNULL((
                select top 1 k1.typeid
                from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                where a1.stypeId=s1.sid and a1.StockId=k1.kid and a1.shopId=@shopID and s1.typeid=e.stypeId),'') as KTypeId 
                from btype b
                left join employee e on e.typeId=b.etypeid and e.deleted=0 
                where
                bid in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID ={0} and shopID={1} ); ", "@userId", "@shopID");

            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            // When the shop user has no relation row in this shop, the query yields no row.
            return db.GetEntity<BtypeInfo>(strSql);
        }

        /// <summary>
        /// 批量获取ERP客户信息
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopID, string userIds)
        {
            // Blank input returns null, not an empty list, so callers must check for null.
            if (string.IsNullOrWhiteSpace(userIds)) {
                return null;
            }
            // The parsed ids are joined back with commas into the IN list, e.g. "12,7" gives
            // "in(12,7)"; only shopID is sent as a parameter.
            var userIdArr = userIds.ToIntList(',', true);

            // Unlike the single lookup, this inner-joins the relation table, so only users with a
            // relation in this shop appear. It returns EcShopStoreID so each row can be matched
            // back to its shop user. A user with several relation rows in the shop yields several
            // rows.
            var strSql = string.Format(@"
                select b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,e.typeid as etypeid,
                    e.STypeID as STypeID,e.DtypeID as DtypeID,
                    ISNULL((
                    select top 1 k1.typeid
                    from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                    where a1.stypeId=s1.sid and a1.StockId=k1.kid and a1.shopId=@shopID and s1.typeid=e.stypeId),'') as KTypeId,
                    qr.EcShopStoreID
                from btype b
                left join employee e on e.typeId=b.etypeid and e.deleted=0 
                inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.bid
                where qr.shopID=@shopID and qr.EcShopStoreID in({0}); ", userIdArr.ToJoinString(','));

            db.AddInParam("shopID", shopID);

            return db.GetEntityList<BtypeRelations>(strSql);
        }

        /// <summary>
        /// 获取供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, int shopID, string userCode)
        {
            // Same query as GetErpBtypeByEcShopUserId, but the relation is matched on
            // EcShopStoreNo through the @userCode parameter.
            var strSql = string.Format(@"
                select b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,e.typeid as etypeid,
                e.STypeID as STypeID,e.DtypeID as DtypeID,
                ISNULL((
                select top 1 k1.typeid
                from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                where a1.stypeId=s1.sid and a1.StockId=k1.kid and a1.shopId=@shopID and s1.typeid=e.stypeId),'') as KTypeId 
                from btype b
                left join employee e on e.typeId=b.etypeid and e.deleted=0 
                where
                bid in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreNo={0} and shopID={1} ); ", "@userCode", "@shopID");

            db.AddInParam("userCode", userCode);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(strSql);
        }

        /// <summary>
        /// 批量获取ERP客户信息
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="userCodes"></param>
        /// <returns></returns>
        public override List<BtypeInfo> GetErpBtypeByEcShopUserCodes(IDataBase db, int shopID, string userCodes)
        {
            // Store numbers are strings, so each one gets its own parameter instead of being
            // embedded. For example, "A1,B2" adds @UserCode_0 and @UserCode_1, and the IN list
            // becomes "@UserCode_0,@UserCode_1".
            var userCodeArr = userCodes.ToStringList(',');
            var parStrArr = new List<string>();
            for (int i = 0; i < userCodeArr.Count; i++) {
                var parNames = $@"UserCode_{i}";
                db.AddInParam(parNames, userCodeArr[i]);
                parStrArr.Add("@" + parNames);
            }

            // Rows come from the inner join with the relation table, so store numbers without a
            // relation in this shop simply drop out of the list.
            var strSql = string.Format(@"
                select b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,e.typeid as etypeid,
                e.STypeID as STypeID,e.DtypeID as DtypeID,
                ISNULL((
                select top 1 k1.typeid
                from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                where a1.stypeId=s1.sid and a1.StockId=k1.kid and a1.shopId=@shopID and s1.typeid=e.stypeId),'') as KTypeId 
                from btype b
                left join employee e on e.typeId=b.etypeid and e.deleted=0 
                inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.bid
                where qr.shopID=@shopID and qr.EcShopStoreNo in({0}); ", parStrArr.ToJoinString(','));

            db.AddInParam("shopID", shopID);

            return db.GetEntityList<BtypeInfo>(strSql);
        }


        /// <summary>
        /// 购物客（手机号）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            // This searches btype directly, without the relation table. It keeps only rows that
            // are not deleted, have sonnum=0 and client=1, and where any of Tel1 to Tel3 equals
            // the mobile. TOP 1 has no ORDER BY, so when several customers share a number, the
            // database decides which one is returned.
            string strSql = @"SELECT TOP 1  b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,e.typeid as etypeid,
                      e.STypeID as STypeID,e.DtypeID as DtypeID 
                      FROM btype b 
                      left join employee e on e.typeId=b.etypeid and e.deleted=0 
                      WHERE b.deleted=0 and b.sonnum=0 and b.client=1 and (b.Tel1=@Mobile OR b.Tel2=@Mobile OR b.Tel3=@Mobile)";
            db.AddInParam("Mobile", mobile);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(strSql);
        }

        /// <summary>
        /// 通过名字查找客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            // Uses the same row filters as the mobile lookup, with an exact match on FullName; no
            // relation row is needed.
            string strSql = "SELECT TOP 1 b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,e.typeid as etypeid,\r\n                      e.STypeID as STypeID,e.DtypeID as DtypeID \r\n                      FROM btype b left join employee e on e.typeId=b.etypeid and e.deleted=0  WHERE b.deleted=0 and b.sonnum=0 and b.client=1 and b.FullName = @FullName";
            db.AddInParam("FullName", name);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(strSql);
        }

        /// <summary>
        /// 通过usercode UC2查询BType
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            // Uses the same filters again, with an exact match on btype.userCode rather than on
            // the relation table's store number.
            string strSql = "SELECT TOP 1 b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,e.typeid as etypeid,\r\n                      e.STypeID as STypeID,e.DtypeID as DtypeID \r\n                      FROM btype b left join employee e on e.typeId=b.etypeid  and e.deleted=0 \r\n                     WHERE b.deleted=0 and b.sonnum=0 and b.client=1 and b.userCode=@userCode";
            db.AddInParam("userCode", userCode);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(strSql);
        }

        #endregion 获取供应商

        #region 营销版设置客户

        /// <summary>
        ///检查指定目录是不是目录，不是目录则抛出异常
        /// </summary>
        /// <returns></returns>
        public override void CheckBtypeIsCategory(IDataBase db, RaldalinConfig config)
        {
            // A blank configured parent id means customers go under the default parent in
            // AddBtype, so there is nothing to check.
            var typeid = getInsertCusParentId(config);
            if (string.IsNullOrWhiteSpace(typeid))
            {
                return;
            }
            try
            {
                db.AddInParam("baseinfotype", "Btype");
                db.AddInParam("typeid", typeid);
                db.AddInParam("mode", 0);
                // Gp_BaseInfoCheck is called with type "Btype" and mode 0. Any exception it raises
                // is rethrown as CustomOrderException with code -1, and its message is extended to
                // ask for the category to be set again.
                string checkBtypeIsCategoryStr = "EXEC Gp_BaseInfoCheck @baseinfotype,@typeid,@mode";
                db.ExecSQL(checkBtypeIsCategoryStr);
            }
            catch (Exception ex)
            {
                throw new CustomOrderException(ex.Message + "，请重新设置指定目录", -1);
            }
        }

        /// <summary>
        /// 插入一个新的btype
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <param name="rtnStore"></param>
        /// <returns></returns>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // The procedure parameters are positional, so this list must keep the procedure's
            // order. The AddInParam calls below only have to supply every name used here.
            var strSQL = @"exec Gp_InsertB @Parid,@DbName,@UserCode,@FullName,@Name,@Area,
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

            // "00001" is the parent typeid used when the configuration gives no customer category.
            string parId = "00001";

            var cusParId = getInsertCusParentId(config);
            parId = string.IsNullOrEmpty(cusParId) ? parId : cusParId;
            //获取导购员etypeid
            var etypeid = GetEtypeIdByEcshopClerkId(db, config, rtnStore);
            db.AddInParam("Parid", parId);
            db.AddInParam("DbName", "Btype");
            // The store number becomes the btype UserCode, which the read-back below relies on to
            // find the new row.
            db.AddInParam("UserCode", rtnStore?.storeNo);
            db.AddInParam("FullName", order.userName);
            db.AddInParam("Name", "");
            db.AddInParam("Area", "");
            db.AddInParam("TelAndAddress", order.addAddr);
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");
            db.AddInParam("TaxNumber", "");
            db.AddInParam("bankandacount", "");
            db.AddInParam("Artotal00", 0);
            db.AddInParam("Aptotal00", 0);
            db.AddInParam("Comment", "商城客户");
            db.AddInParam("Client", 1);
            db.AddInParam("ARLimit", null);
            // Both the receivable and payment time limits are set to 9999, while ckarlimittime and
            // ckpaymentltime below are set to 1.
            db.AddInParam("ARLimitTime", 9999d);
            db.AddInParam("PaymentLTime", 9999d);
            // The store's own phone is used when present, otherwise the order's mobile. This is
            // the Tel1 that GetErpBtypeByEcshopMobile later searches.
            db.AddInParam("Tel1", string.IsNullOrEmpty(rtnStore.Tel) ? order.addMobile : rtnStore.Tel);
            db.AddInParam("Tel2", "");
            db.AddInParam("Tel3", "");
            db.AddInParam("WWW", "");
            db.AddInParam("Email", "");
            db.AddInParam("Fax", "");
            db.AddInParam("Bank", "");
            db.AddInParam("BankName", "");
            db.AddInParam("LinkMan1", null);
            db.AddInParam("LinkSex1", 1);
            db.AddInParam("LinkBirthDay1", "1980-01-01 00:00:00");
            db.AddInParam("LinkJob1", null);
            db.AddInParam("LinkCall1", null);
            db.AddInParam("LinkTel1", null);
            db.AddInParam("LinkMobile1", null);
            db.AddInParam("LinkPost1", null);
            db.AddInParam("LinkAddress1", null);
            db.AddInParam("LinkComment1", null);
            db.AddInParam("LinkMan2", null);
            db.AddInParam("LinkSex2", 1);
            db.AddInParam("LinkBirthDay2", "1980-01-01 00:00:00");
            db.AddInParam("LinkJob2", null);
            db.AddInParam("LinkCall2", null);
            db.AddInParam("LinkTel2", null);
            db.AddInParam("LinkMobile2", null);
            db.AddInParam("LinkEMail2", null);
            db.AddInParam("LinkPost2", null);
            db.AddInParam("LinkAddress2", null);
            db.AddInParam("LinkComment2", null);
            db.AddInParam("CreateDate", DateTime.Now);
            db.AddInParam("SaleZeKou", null);
            db.AddInParam("BuyZeKou", null);
            // The pinyin code comes from the order's user name, the same text stored as FullName.
            db.AddInParam("PyCode", PinyinHelper.GetPYString(order.userName));
            db.AddInParam("Price", "0");
            db.AddInParam("AreaTypeID", "");
            db.AddInParam("ifStype", 1);
            db.AddInParam("etypeid", etypeid);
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


            // All parameters must be registered before this call, since this is the statement that
            // consumes them.
            db.ExecSQL(strSQL);

            #region 创建erp客户成功


            // The new Bid is found by querying BType on the same store number passed as UserCode,
            // so this relies on that code picking out the new row.
            var strSqlCreateSucess = @"SELECT * FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo", rtnStore?.storeNo);
            DataRow btypeRow = db.GetDataRow(strSqlCreateSucess);
            // ErpId is set from the Bid column as a string; the store is returned with that id so
            // the caller can record the relation.
            if (rtnStore != null)
                rtnStore.ErpId = btypeRow["Bid"].ToString();

            #endregion 创建erp客户成功

            return rtnStore;
        }
        #endregion 营销版设置客户

        #region
        /// <summary>
        /// 获取已经生成的价格体系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keywrod"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // Lists btype rows linked to this shop that have Price greater than 0, together with
            // the shop price id whose ErpPriceCode is "PreSalePrice" followed by the price. For
            // example, Price 2 looks up "PreSalePrice2". The WHERE condition b.Bid=a.ErpBtypeID
            // drops btype rows without a relation, so the left join acts as an inner join. shopID
            // is an int written directly into the text.
            var strSql = $@"
                select  a.EcShopStoreID,a.ErpBtypeID,b.FullName as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceCode='PreSalePrice'+b.Price 
                and shopID={cfg.shopID})as EcshopPriceID
                 from btype b
                left join  RaldalinCustomerRelations a on  b.Bid=a.ErpBtypeID and a.shopID={cfg.shopID}
                where  b.Bid=a.ErpBtypeID and b.Price>0
                ";

            int rowCount = 0;
            int pageCount = 0;
            // PageSize must be set before GetResultToTable. The query is aliased y so it can be
            // selected as a derived table, with y.EcShopStoreID as the column given to the paging
            // helper.
            db.PageSize = pageSize;
            db.AddSelect($@"({strSql})y", "y.EcShopStoreID");
            var dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);


            // Total row and page counts come back through the out arguments of GetResultToTable.
            // The page index and size are echoed from the inputs.
            return new QueryListResult<RaldalinCustomerRelations>() {
                list = dt.ToEntitiyList<RaldalinCustomerRelations>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        #endregion

        #region 最后下单时间
        /// <summary>
        /// 获取未同步过商城的客户下单最后时间（不包括删除的客户订单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerOrderLastTime>> GetUnSyncCustomerOrderLastTime(IDataBase db, QueryPageParam query)
        {
            // A missing query or a shop id of zero or less both throw ArgumentNullException.
            if (query == null || query.shopId <= 0) {
                throw new ArgumentNullException();
            }
            // The inner query takes the latest BillDate per btypeid over bills that are checked
            // (ifcheck='t'), of BillType 11, not red-word and not draft. Customers whose relation
            // is marked IsEcDelete are excluded. A customer is returned when it has no
            // RaldalinCustomerOrderLastTime row yet, or when its row has a nonzero State and a
            // stored time different from the latest bill. A row with State 0 is skipped even if
            // the bill date has changed.
            var strSql = @"select 
	                            qr.shopID,
	                            qr.EcShopStoreID,
	                            qr.EcShopStoreNo,
	                            qr.EcShopStoreName,
	                            bill.OrderLastTime
                            from (
	                            select b.btypeid,max(b.BillDate) as OrderLastTime
	                            from BillIndex b
	                            where b.ifcheck='t' and BillType=11 and b.redword=0 and b.draft=0
	                            group by b.btypeid
                            ) bill
                            inner join btype b on bill.btypeid=b.typeId
                            inner join RaldalinCustomerRelations qr on b.Bid=qr.ErpBtypeID
                            left join RaldalinCustomerOrderLastTime q on qr.EcShopStoreID=q.EcShopStoreID and q.ShopId=qr.ShopId
                            where qr.shopID=@ShopId and qr.IsEcDelete=0 and (q.Id is null or (q.[State]<>0 and q.OrderLastTime<>bill.OrderLastTime))";
            db.AddInParam("ShopId", query.shopId);
            // The query is wrapped the same way as in GetErpBtypePriceCfgInfo: aliased y, with
            // y.EcShopStoreID given to the paging helper.
            db.AddSelect($@"({strSql}) y", "y.EcShopStoreID");
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out var rowCount, out var pageCount);

            // The result carries page size and counts but not the page index.
            return new PageResult<List<RaldalinCustomerOrderLastTime>>() {
                data = dt.ToEntitiyList<RaldalinCustomerOrderLastTime>(),
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount
            };
        }
        #endregion

        /// <summary>
        /// 获取erp员工ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="rtnStore"></param>
        /// <returns></returns>
        public override string GetEtypeIdByEcshopClerkId(IDataBase db, RaldalinConfig config, StoreModel rtnStore)
        {
            // Both early returns give an empty string, which AddBtype passes on as the etypeid
            // parameter.
            if (!config.IsAutoDownLoadCustomerRelatedEmp) {
                return string.Empty;
            }

            if (rtnStore.salesmanId.IsNullOrWhiteSpace()) {
                return string.Empty;
            }
            db.AddInParam("salesmanId", rtnStore.salesmanId);
            // The salesman relation for this shop is joined to employee on erpetypeid=eid to read
            // the employee typeid. ISNULL gives an empty string when the relation exists but no
            // employee matches, and the ?? covers a null result from GetString.
            return db.GetString($@"select ISNULL(typeid,'') from RaldalinEmployeeSalesManRelations left join employee on erpetypeid=eid where shopid={config.shopID} and EcShopSalesManID=@salesmanId") ?? string.Empty;
        }
    }
}
