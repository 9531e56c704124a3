/*
 * Maps online-shop customers to ERP customer (btype) rows and creates new ones. The lookups
 * resolve a shop user id, store number, id list, phone, full name or user code to btype rows
 * joined with the assigned employee. AddBtype inserts a customer through the Gp_InsertB procedure
 * and reads its Bid back by store number. Two paged queries list customer price levels and
 * customers whose last order time needs syncing. Every method queues named parameters on the
 * caller's IDataBase before the single execute call that consumes them, so parameters must be
 * added before that call.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    /// <summary>
    /// 客户操作接口实现类
    /// </summary>
    public class Customer : ICustomer
    {
        /// <summary>
        /// 根据商城客户服务ID获取客户对象——erp客户对象
        /// </summary>
        /// <returns>客户对象</returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Finds the first relation row for this shop and shop user, matches its ErpBtypeID to
            // btype.rec, and adds the employee's STypeID/DtypeID; KTypeId is the first default
            // stock set for that employee's stype in this shop, or an empty string when none
            // exists, and btypeid2 is always an empty literal here.
            string sql = @"
                select b.typeid as btypeid,'' as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.rec as Brec,b.etypeid,
                e.STypeID as STypeID,e.DtypeID as DtypeID,ISNULL((
                select top 1 k1.typeid
                from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                where a1.stypeId=s1.rec and a1.StockId=k1.rec and a1.shopId=@shopID and s1.typeid=e.stypeId),'') as KTypeId 
                from btype b
                left join employee e on e.typeId=b.etypeid
                where
                b.rec = (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            // The names must match @userId and @shopID in the SQL text; both values are bound as
            // parameters rather than spliced into the string.
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            // GetEntity maps the single row onto BtypeInfo through the column aliases such as Brec
            // and busercode.
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Same query and column set as GetErpBtypeByEcShopUserId, except that the relation row is
        /// matched on EcShopStoreNo instead of EcShopStoreID.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, int shopID, string userCode)
        {
            string sql = @"
               select b.typeid as btypeid,'' as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.rec as Brec,b.etypeid,
                e.STypeID as STypeID,e.DtypeID as DtypeID,ISNULL((
                select top 1 k1.typeid
                from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                where a1.stypeId=s1.rec and a1.StockId=k1.rec and a1.shopId=@shopID and s1.typeid=e.stypeId),'') as KTypeId 
                from btype b
                left join employee e on e.typeId=b.etypeid
                where
                b.rec = (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreNo=@userCode and shopID=@shopID ); ";
            // Only userCode and shopID are referenced in the SQL, so only those two values are
            // bound here.
            db.AddInParam("userCode", userCode);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 根据商城客户服务ID组获取客户对象页集合——erp客户对象
        /// </summary>
        /// <returns>客户对象集合</returns>
        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopID, string userIds)
        {
            // Null or blank input returns null, not an empty list, so callers must check for null.
            if (string.IsNullOrWhiteSpace(userIds))
            {
                return null;
            }
            // The ids are parsed to integers, and the parsed list is joined back with commas into
            // the IN clause below.
            List<int> userIdList = userIds.ToIntList(',', true);
            // Unlike the single lookups, KTypeId here comes from an outer apply that takes the
            // Stock row with the lowest rec for the employee's STypeID, excluding typeId '00000'.
            // The inner join on relations drops users that have no relation, and EcShopStoreID is
            // returned so each row can be matched back to its shop user.
            string sql = @"
                select b.typeid as btypeid,'' as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.rec as Brec,b.etypeid,
                    e.STypeID as STypeID,e.DtypeID as DtypeID,sk.typeId as KTypeId,
                    qr.EcShopStoreID
                from btype b
                left join employee e on e.typeId=b.etypeid
                outer apply (select top 1 s2.typeId from Stock s2 where s2.STypeID=e.STypeID and s2.typeId<>'00000' order by s2.rec) sk
                inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.rec
                where qr.shopID=@shopID and qr.EcShopStoreID in(" + userIdList.ToJoinString(',') + "); ";

            // Only shopID is a parameter; the id list is already embedded in the SQL text.
            db.AddInParam("shopID", shopID);
            // One row comes back per matching relation, so a user with several relations in this
            // shop yields several entries.
            return db.GetEntityList<BtypeRelations>(sql);
        }

        /// <summary>
        /// 根据商城客户移动电话获取客户对象——erp客户对象
        /// </summary>
        /// <returns>客户对象</returns>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            // Matches the value against any of the three phone columns and keeps the first hit.
            // Unlike the relation lookups, btypeid2 comes from denominatedid and Brec from b.bid.
            string sql = @"SELECT TOP 1  b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.etypeid,
                      e.STypeID as STypeID,e.DtypeID as DtypeID 
                      FROM btype b 
                      left join employee e on e.typeId=b.etypeid
                      WHERE  (b.Tel1=@Mobile OR b.Tel2=@Mobile OR b.Tel3=@Mobile) ";
            db.AddInParam("Mobile", mobile);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 根据客户名称获取客户对象——erp客户对象
        /// </summary>
        /// <returns>客户对象</returns>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            // Exact full-name equality; when several customers share a name, TOP 1 picks one of
            // them.
            string sql = @"SELECT TOP 1 b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.etypeid,
                      e.STypeID as STypeID,e.DtypeID as DtypeID 
                      FROM btype b left join employee e on e.typeId=b.etypeid WHERE b.FullName = @FullName ;";
            db.AddInParam("FullName", name);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 根据客户编号获取客户对象——erp客户对象
        /// </summary>
        /// <returns>客户对象</returns>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            // Looks up by the ERP user code, using the same column mapping as the phone and name
            // lookups.
            string sql = @"SELECT TOP 1 b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.etypeid,
                      e.STypeID as STypeID,e.DtypeID as DtypeID 
                      FROM btype b left join employee e on e.typeId=b.etypeid 
                     WHERE b.userCode=@userCode";
            db.AddInParam("userCode", userCode);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 新增客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <param name="rtnStore"></param>
        /// <returns></returns>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // Gp_InsertB takes its arguments by position, so the order of this list fixes their
            // meaning; each @name is bound by name, so the AddInParam calls below may come in any
            // order.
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
            // Used as the parent id unless getInsertCusParentId returns a non-empty value for this
            // config.
            string parid = "00001";
            string storeParid = getInsertCusParentId(config);
            parid = string.IsNullOrEmpty(storeParid) ? parid : storeParid;
            db.AddInParam("Parid", parid);
            db.AddInParam("DbName", "Btype");
            // The store number becomes the ERP user code, and the read-back query after the insert
            // finds the new row by this same value.
            db.AddInParam("UserCode", rtnStore?.storeNo);
            // The order's user name is the full name and is also the source of PyCode further
            // down.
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
            db.AddInParam("ARLimitTime", 9999d);
            db.AddInParam("PaymentLTime", 9999d);
            // Prefers the store's phone and falls back to the order's mobile number when the store
            // phone is null or empty.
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
            // CreateDate is the local clock time at the moment of the insert.
            db.AddInParam("CreateDate", DateTime.Now);
            db.AddInParam("SaleZeKou", null);
            db.AddInParam("BuyZeKou", null);
            // PyCode is computed from the customer name with PinyinHelper.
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
            // LinkEMail1 is bound last, out of list order; this works because parameters bind by
            // name.
            db.AddInParam("LinkEMail1", null);
            // The procedure call does not return the new id, so the row is read back by user code
            // on the next lines.
            db.ExecSQL(sql);
            string queryBtypeSql = @"SELECT * FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo", rtnStore?.storeNo);
            // The read-back fetches a single row; if several rows share the store number,
            // GetDataRow decides which one is used.
            DataRow dr = db.GetDataRow(queryBtypeSql);
            // ErpId is set only when a store object was passed; the same object is returned to the
            // caller.
            if (rtnStore != null)
            {
                rtnStore.ErpId = dr["Bid"].ToString();
            }
            return rtnStore;
        }

        /// <summary>
        /// 获取客户价格层级数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keywrod"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // The shop id is formatted into the text twice. The WHERE clause keeps only btype rows
            // that have a relation in this shop and a Price above zero. EcshopPriceID is the first
            // shop price whose ErpPriceCode is 'PreSalePrice' followed by the customer's Price
            // value.
            string wherestr = string.Format(
                    @"
                select  a.EcShopStoreID,a.ErpBtypeID,b.FullName as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceCode='PreSalePrice'+b.Price 
                and shopID={0})as EcshopPriceID
                 from btype b
                left join  RaldalinCustomerRelations a on  b.rec=a.ErpBtypeID and a.shopID={1}
                where  b.rec=a.ErpBtypeID and b.Price>0
                ", cfg.shopID, cfg.shopID);
            // The two counts are filled through out parameters by GetResultToTable.
            int pageCount = 0, recordCount = 0;
            // PageSize must be set before the paged query runs, because GetResultToTable reads it
            // from the same db object.
            db.PageSize = pageSize;
            // The query is wrapped as derived table y so the paging helper can page over it, with
            // y.EcShopStoreID passed as the second argument.
            db.AddSelect("(" + wherestr + ")y", "y.EcShopStoreID");
            var dt = db.GetResultToTable(pageIndex, out recordCount, out pageCount);
            // pageIndex and pageSize are echoed back with the rows and counts.
            var ret = new QueryListResult<RaldalinCustomerRelations>()
            {
                list = dt.ToEntitiyList<RaldalinCustomerRelations>(),
                count = recordCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
            return ret;
        }

        /// <summary>
        /// Lists this shop's customers whose latest order date should be pushed to the shop, one
        /// page at a time.
        /// </summary>
        public override PageResult<List<RaldalinCustomerOrderLastTime>> GetUnSyncCustomerOrderLastTime(IDataBase db, QueryPageParam query)
        {
            // A null query and a non-positive shopId both raise ArgumentNullException.
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException();
            }

            // For each btype, the inner query takes the latest BillDate among checked (ifcheck
            // 't'), non-red-word, non-draft bills of BillType 11. These dates are joined through
            // btype.typeId to relations that are not deleted in the shop. A row is kept when no
            // OrderLastTime record exists yet, or when the stored record has a non-zero State and
            // a different time. So a record with State 0 is excluded even when a newer bill
            // exists.
            string whereStr = @"select 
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
                            inner join RaldalinCustomerRelations qr on b.rec=qr.ErpBtypeID
                            left join RaldalinCustomerOrderLastTime q on qr.EcShopStoreID=q.EcShopStoreID and q.ShopId=qr.ShopId
                            where qr.shopID=@ShopId and qr.IsEcDelete=0 and (q.Id is null or (q.[State]<>0 and q.OrderLastTime<>bill.OrderLastTime))";
            // Bound before AddSelect and the paged call, which use the same parameter set.
            db.AddInParam("ShopId", query.shopId);
            //整合总sql
            db.AddSelect("(" + whereStr + ") y", "y.EcShopStoreID");

            // Page size comes from the query object and must be set before GetResultToTable.
            db.PageSize = query.pageSize;
            int recordCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out recordCount, out pageCount);
            // Unlike GetErpBtypePriceCfgInfo, this result carries no page index, only the size and
            // the two counts.
            return new PageResult<List<RaldalinCustomerOrderLastTime>>()
            {
                data = dt.ToEntitiyList<RaldalinCustomerOrderLastTime>(),
                pageSize = query.pageSize,
                rowCount = recordCount,
                pageCount = pageCount
            };
        }
    }
}
