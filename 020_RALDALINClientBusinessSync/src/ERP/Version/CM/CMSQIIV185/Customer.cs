/*
 * Links platform shop customers to ERP btype records and creates new btype entries for this ERP
 * version. Each method builds SQL against btype, employee, the relation tables and dlyndx, binds
 * values on the IDataBase it is given, and maps the result rows to model types. Single lookups
 * return one BtypeInfo, batch lookups return lists, and the two paged queries wrap their SQL as a
 * derived table y and let the IDataBase work out row and page counts. AddBtype is the only method
 * that writes: it calls a stored procedure, clears the parameters, then runs a follow-up select on
 * the same IDataBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    /// <summary>
    /// ERP customer lookups for this ERP version. Relation rows tie a platform store to btype.rec,
    /// so most lookups go through RaldalinCustomerRelations and join on rec, not typeid.
    /// </summary>
    public class Customer : Interface.ICustomer
    {
        /// <summary>
        /// Finds the btype row linked to the platform customer whose EcShopStoreID equals userId in
        /// this shop. The subquery keeps a single ErpBtypeID through top(1), and only btype rows
        /// with sonnum 0 are returned. The employee subqueries take the salesperson's name, code
        /// and department from the row's etypeid. This is the only lookup here that also returns
        /// EUserCode.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            string sql = @"
                select typeid as btypeid,SettleBtypeId as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname,
                (select usercode as efullname from employee where typeid=etypeid and sonnum=0) as EUserCode,
                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0) as DTypeId

                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ) and sonnum=0; ";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Batch form of the id lookup. It joins relation rows to btype on rec and returns each
        /// match with its EcShopStoreID, so a result can be paired with the platform id it came
        /// from. Unlike the single lookup, it also skips btype rows that have deleted set.
        /// </summary>
        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopId, string userIds)
        {
            // A null, empty or blank id string returns null, not an empty list.
            if (string.IsNullOrWhiteSpace(userIds))
                return null;
            // The ids are parsed into integers and joined straight into the IN list, so "12,34"
            // gives in(12,34). Only the shop id is bound as a parameter.
            List<int> liIds = userIds.ToIntList(',', true);
            string sql = @"select 
                                b.typeid as btypeId,
                                b.usercode as buserCode,
                                b.fullname as BFullName,
                                b.sonnum as Soncount,
                                b.parid,
                                b.rec as Brec,
                                b.EtypeID as EtypeID, 
                                qr.EcShopStoreID,
                            (select fullname as efullname from employee where typeid=b.EtypeID and sonnum=0) as efullname,
                            (select Department as DTypeId from employee where typeid=b.EtypeID and sonnum=0) as DTypeId 
                            from btype b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.rec
                            where b.deleted=0 and b.sonnum=0 and qr.shopID=@shopID and qr.EcShopStoreID in(" + liIds.ToJoinString(',') + ") ";

            db.AddInParam("shopID", shopId);
            return db.GetEntityList<BtypeRelations>(sql);
        }

        /// <summary>
        /// Works the same as the id lookup, but it matches the relation row on EcShopStoreNo and
        /// does not return EUserCode.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, int shopID, string userCode)
        {
            string sql = @"
                select typeid as btypeid,SettleBtypeId as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname,
                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0) as DTypeId
                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreNo =@userCode and shopID=@shopID ) and sonnum=0; ";
            db.AddInParam("userCode", userCode);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Matches relation rows on EcShopStoreNo for several comma-separated codes. Each code is
        /// bound as its own parameter rather than written into the SQL text.
        /// </summary>
        public override List<BtypeInfo> GetErpBtypeByEcShopUserCodes(IDataBase db, int shopID, string userCodes)
        {
            List<string> listCodes= userCodes.ToStringList(',');
            List<string> listParam = new List<string>();
            // Example: "A01,B02" adds UserCode_0=A01 and UserCode_1=B02, and the IN list becomes
            // in(@UserCode_0,@UserCode_1).
            for (int i = 0; i < listCodes.Count; i++)
            {
                string paramName = string.Format("UserCode_{0}", i);
                db.AddInParam(paramName, listCodes[i]);
                listParam.Add("@" + paramName);
            }
            string sql = @"select 
                                typeid as btypeid,
                                SettleBtypeId as btypeid2,
                                usercode as busercode,
                                fullname as bfullname,
                                sonnum as soncount,
                                parid,
                                rec as Brec,
                                etypeid,
                                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname,
                                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0) as DTypeId 
                            from btype b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.rec
                            where b.deleted=0 and b.sonnum=0 and qr.shopID=@shopID and qr.EcShopStoreNo in(" + listParam.ToJoinString(',') + "); ";
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        /// Unlike the relation-based lookups, this one searches btype directly by mobile, with no
        /// relation, sonnum or deleted filter. GetEntity maps the result to a single BtypeInfo.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            string sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname,
                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0) as DTypeId
                from btype where
               mobile=@mobile; ";
            db.AddInParam("mobile", mobile);

            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Matches btype on an exact fullname. It returns the same columns as the mobile lookup and
        /// has the same lack of relation and sonnum filtering.
        /// </summary>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            string sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname,
                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0) as DTypeId
                from btype where
              fullname=@fullname; ";
            db.AddInParam("fullname", name);

            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Matches on btype's own usercode column, not on the relation table's EcShopStoreNo as
        /// GetErpBtypeByEcShopUserCode does.
        /// </summary>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            string sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname,
                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0) as DTypeId
                from btype where
                usercode=@usercode; ";
            db.AddInParam("usercode", userCode);

            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Creates a customer btype for a platform store through the P_Bas_InsertB procedure. It
        /// then reads back the new row's rec into rtnStore.ErpId and returns that same rtnStore
        /// instance. A null result means either the procedure gave no new typeid or no btype row
        /// was found for it.
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            string storedName = "P_Bas_InsertB";
            // The parent typeid defaults to 00000. It is replaced by the SaveErpBTypeID ext config
            // value when that entry exists with a non-empty value.
            string Parid = "00000";
            if ((config != null) && (config.ExtInfo != null) && (config.ExtInfo.Count > 0))
            {
                RaldalinExtConfig extInfo = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SaveErpBTypeID.ToString());
                if (extInfo != null && string.IsNullOrEmpty(extInfo.KeyValue) == false)
                {
                    Parid = extInfo.KeyValue;
                }
            }

            db.AddInParam("Parid", Parid);//上级
            db.AddInParam("dbname", "Btype");// 库名
            // The store name fills both the full and short name, and the store number becomes the
            // user code. Further down, namepy is computed from the store name by PinyinHelper, and
            // the store's Tel goes into Mobile.
            db.AddInParam("FullName", rtnStore.storeName);//全称
            db.AddInParam("Name", rtnStore.storeName);//简称
            db.AddInParam("UserCode", rtnStore.storeNo);//编码
            db.AddInParam("Area", "");//城市
            // The order's addAddr is the only value taken from the order itself.
            db.AddInParam("TelAndAddress", order.addAddr);//地址
            db.AddInParam("PostCode", "");//邮编
            db.AddInParam("Person", "");//联系人
            db.AddInParam("TaxNumber", "");//纳税人识别号
            db.AddInParam("Account", "");//微商银行账户
            db.AddInParam("Artotal00", 0);//初始计划收款额
            db.AddInParam("Aptotal00", 0);//初始计划付款额
            db.AddInParam("Comment", "");//备注
            db.AddInParam("namepy", PinyinHelper.GetPYString(rtnStore.storeName));//拼音助记
            db.AddInParam("isclient", 1);//是否客户
            db.AddInParam("SettleId", "");//结算上级
            db.AddInParam("AreatypeId", "");//区域迁移
            db.AddInParam("fax", "");//传真
            db.AddInParam("preprice", 1);//适用价格
            db.AddInParam("upperlimit", 0);//最高欠款额
            db.AddInParam("aplimit", 0);//定金授信额
            db.AddInParam("Rdate", 0);//定金可结天数
            db.AddInParam("deleted", 0);//是否删除
            db.AddInParam("BankAcount", "");//金蝶客户编号
            db.AddInParam("Email", "");//邮箱
            db.AddInParam("ETypeID", "");//业务员
            db.AddInParam("isWeiWai", 0);//外协商标识
            db.AddInParam("AttnID", "");//对方联系人
            db.AddInParam("TaxRegNum", "");//纳税人识别号
            db.AddInParam("Mobile", rtnStore.Tel);//手机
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
			
            // The procedure returns the new typeid through this output parameter, which is sized
            // for up to 500 characters.
            db.AddOutParam("NewTypeID", DbType.String, 500);//输出id
            db.ExecScalarByProc(storedName);
            string newTypeID = db.GetOutParamValue<string>("NewTypeID");
            // Parameters are cleared here so that the procedure's inputs and output are not
            // carried into the follow-up select, which binds only typeid.
            db.ClearParam();
            if (string.IsNullOrEmpty(newTypeID))
            {
                return null;
            }

            db.AddInParam("typeid", newTypeID);
            // The new row's rec, not its typeid, is stored as ErpId, which matches the ErpBtypeID
            // column used by the relation lookups above.
            rtnStore.ErpId = db.GetString("select rec from btype where typeid=@typeid");
            if (string.IsNullOrEmpty(rtnStore.ErpId))
            {
                return null;
            }
            return rtnStore;
        }

        /// <summary>
        /// Pages the shop's linked customers that have a preprice above 0. Each row also carries
        /// the platform price id mapped to the ERP price column chosen by that preprice.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db,RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // shopID is an int, so formatting it into the SQL three times inserts only digits.
            // ColumnOrder is preprice+1 for a preprice up to 6 and preprice-1 above that: preprice
            // 3 looks for column 4, and preprice 8 for column 7. Because the where clause requires
            // a relation row for this shop, the left join returns only linked btype rows.
            var sql = string.Format(@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.fullname as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations r,T_JXC_PtypePriceColumn xw
                 where r.ErpPriceCode=xw.DataField
                and xw.ColumnOrder=(b.preprice+(CASE WHEN b.preprice <=6 THEN 1 ELSE -1 END))  and r.shopID={0} ) as EcshopPriceID
                 from btype b
                 left join  RaldalinCustomerRelations a on  b.rec=a.ErpBtypeID and a.shopID={1}
                 where  b.rec=a.ErpBtypeID  and b.preprice>0 and a.shopID={2}
                ",cfg.shopID,cfg.shopID,cfg.shopID);
            int count = 0;
            int pageCount = 0;
            db.PageSize = pageSize;
            // The query is wrapped as derived table y and handed to the IDataBase pager together
            // with y.EcShopStoreID. GetResultToTable returns the requested page and reports total
            // rows and pages through its out parameters.
            db.AddSelect("(" + sql + ")y", "y.EcShopStoreID");
            var dt = db.GetResultToTable(pageIndex, out count, out pageCount);
            return new QueryListResult<RaldalinCustomerRelations>
            {
                list = dt.ToEntitiyList<RaldalinCustomerRelations>(),
                count = count,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };

        }

        /// <summary>
        /// Lists the shop's linked platform customers that are not marked deleted on the platform
        /// side and whose latest ERP order date is either not yet recorded or differs from the
        /// recorded one.
        /// </summary>
        public override PageResult<List<RaldalinCustomerOrderLastTime>> GetUnSyncCustomerOrderLastTime(IDataBase db, QueryPageParam query)
        {
            // A null query, or a shop id of 0 or less, is rejected with ArgumentNullException.
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException();
            }
            // For each btypeid, the inner select takes the max Date of dlyndx rows with vchtype 11
            // and draft 2. dlyndx holds the typeId, so btype bridges it to the relation's Rec. A
            // customer is returned when it has no RaldalinCustomerOrderLastTime row, or when its
            // row has a State other than 0 and a different OrderLastTime. For example, a stored T1
            // with State 1 and a latest bill at T2 is returned, but a row with State 0 is never
            // returned.
            var sqlStr = @"select 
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
                            inner join btype b on bill.btypeid=b.typeId
                            inner join RaldalinCustomerRelations qr on b.Rec=qr.ErpBtypeID
                            left join RaldalinCustomerOrderLastTime q on qr.EcShopStoreID=q.EcShopStoreID and q.ShopId=qr.ShopId
                            where qr.shopID=@ShopId and qr.IsEcDelete=0 and (q.Id is null or (q.[State]<>0 and q.OrderLastTime<>bill.OrderLastTime))";
            db.AddInParam("ShopId", query.shopId);
            // Paging follows the same derived-table pattern as the price query, keyed by
            // y.EcShopStoreID.
            db.AddSelect("(" + sqlStr + ") y", "y.EcShopStoreID");
            db.PageSize = query.pageSize;
            int count, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out count, out pageCount);
            return new PageResult<List<RaldalinCustomerOrderLastTime>>()
            {
                data = dt.ToEntitiyList<RaldalinCustomerOrderLastTime>(),
                pageSize = query.pageSize,
                rowCount = count,
                pageCount = pageCount
            };
        }
    }

    /// <summary>
    /// A version-specific Customer2 that only inherits the base class and declares an empty
    /// constructor.
    /// </summary>
    public class Customer2 : Base.Customer2
    {
        public Customer2()
        { }
    }
}
