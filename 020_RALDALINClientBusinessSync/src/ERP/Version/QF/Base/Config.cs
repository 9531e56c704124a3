/*
 * Reads and writes an ERP database's customer (btype), employee, department, stock, product
 * (ptype) and stype tables for one shop integration, together with the tables that link shop-side
 * customers, employees, salesmen, storages and suppliers to ERP records. GetErpType checks that a
 * shop's configured default customer, employee and stock exist and are leaves, and returns the
 * combined ids. Customer lookup for an order goes through the relation table first. When nothing
 * is found and auto-download is configured, GetBtypeInfo matches an existing ERP customer or
 * inserts one, stores the link, and then runs the lookup again. Most other methods list relations
 * or build "needs sync" reports through the shared IDataBase object. Each query first sets named
 * parameters or paging state (AddSelect, AddFilter, ColumnNames, PageSize) on db and only then
 * runs, so the order of calls on db matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    /// <summary>
    ///     ERP类型1  
    /// </summary>
    public class Config : IConfig
    {

        /// <summary>
        /// 获取所有帐套
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser,string dbPsw)
        {
            // Builds a connection to the server's master database from the supplied server and
            // credentials, rather than using an account database, because the account list is kept
            // there.
            var db = DataBaseHelper.GetDataBase(
            DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // Each ZtDb row becomes one ZTModel: dbname becomes ZT and ztname becomes ZTName. An
            // empty table yields an empty list, and a NULL cell becomes an empty string through
            // DBNull.ToString.
            var sql = "SELECT [ztid],[dbname],[ztname] FROM [master].[dbo].[ZtDb]";
            var dt = db.GetDataTable(sql);
            List<ZTModel> list = new List<ZTModel>();
            ZTModel model;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                model = new ZTModel
                {
                    ZT= dt.Rows[i]["dbname"].ToString(),
                    ZTName=dt.Rows[i]["ztname"].ToString()
                };
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        ///     获取配置--验证erp类型
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            // Every lookup below sits inside this try, so a database error and an invalid
            // configuration both reach the caller as null.
            try
            {
                // The configured customer must exist and have Soncount 0; a customer record with a
                // non-zero Soncount rejects the whole configuration.
                var btype = GetBtypeInfoByBrec(db, cfg.Brec);
                if (btype == null || btype.Soncount != 0)
                {
                    return null;
                }

                // The configured employee follows the same rule: it must exist and its Soncount
                // must be zero.
                var etype = GetEmployeeInfoByErec(db, cfg.Erec);
                if (etype == null || etype.Soncount != 0)
                {
                    return null;
                }

                // The department is not validated. A missing department is allowed and only leaves
                // DTypeId null through the null-conditional below.
                var dtype = GetDtypeInfoByDrec(db, cfg.Drec);

                // The configured stock follows the same rule as the customer and the employee: it
                // must exist with Soncount 0.
                var ktype = GetKtypeInfoByKrec(db, cfg.Krec);
                if (ktype == null || ktype.Soncount != 0)
                {
                    return null;
                }

                // BTypeId is the customer rec as text. BTypeId2 falls back to the customer's
                // typeid when BtypeID2 (read from JSBRec by GetBtypeInfoByBrec) is null or empty.
                // For example, JSBRec "" and typeid "0001" give BTypeId2 "0001". EtypeId2 is the
                // shop's salesman employee rec that GetEtype2 reads from the extended config
                // table.
                var qctcfg = new RaldalinConfigErp
                {
                    BtypeInfo = btype,
                    BTypeId = btype.Brec.ToString(),
                    BTypeId2 = string.IsNullOrEmpty(btype.BtypeID2) ? btype.BtypeID : btype.BtypeID2,
                    BTypeId3 = "",
                    EtypeInfo = etype,
                    ETypeId = etype.Erec.ToString(),
                    EtypeId2 = GetEtype2(db, cfg.shopID),
                    DtypeInfo = dtype,
                    DTypeId = dtype?.Drec.ToString(),
                    KtypeInfo = ktype,
                    KTypeId = ktype.Krec.ToString()
                };

                // A configuration whose customer or employee rec renders as empty text is
                // rejected, even though both records were found.
                if (string.IsNullOrEmpty(qctcfg.BTypeId) || string.IsNullOrEmpty(qctcfg.ETypeId))
                {
                    return null;
                }

                // The delivery-fee product is optional. Without extCfg or a dlyFeePrec value,
                // DlyFeePTypeId is set to an empty string.
                if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
                {
                    // If no ptype row has this rec, dlyPtype is null, the property access throws,
                    // and the catch below turns the whole result into null.
                    var dlyPtype = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
                    qctcfg.DlyFeePTypeId = dlyPtype.Prec.ToString();
                }
                else
                {
                    qctcfg.DlyFeePTypeId = "";
                }

                if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
                {
                    // The ExtInfo entry whose KeyWord equals the name of
                    // EnumIdentification.AtypeId holds an account id. It is resolved through the
                    // shop-specific atype handler from SyncFactory, and an id that is not found
                    // becomes an empty AtypeId.
                    var autoModeCfg = cfg.ExtInfo.Find(f => f.KeyWord == EnumIdentification.AtypeId.ToString());
                    if (autoModeCfg != null && !string.IsNullOrEmpty(autoModeCfg.KeyValue))
                    {
                        var atypeInfo = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, autoModeCfg.KeyValue);
                        qctcfg.AtypeId = atypeInfo != null ? atypeInfo.aTypeId : "";
                    }
                }

                // The stock rec is the last required value. An empty KTypeId rejects the
                // configuration, as the customer and employee checks did above.
                return string.IsNullOrEmpty(qctcfg.KTypeId) ? null : qctcfg;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 获取业务员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual string GetEtype2(IDataBase db, int shopID)
        {
            // Reads the extended-config value for this keyword and shop and left-joins employee on
            // rec. Both sides are converted to VARCHAR so that a text keyvalue can match a numeric
            // rec. With a config row but no matching employee, erec is NULL and the method returns
            // an empty string through DBNull.ToString.
            var sql = @" SELECT erec FROM (
                    (SELECT keyvalue FROM raldalinExtConfig q WHERE keyword =@keyWord AND shopId = @ShopId) QEC
                    LEFT JOIN(SELECT REc as erec, typeid as etypeid from employee) e on CONVERT(VARCHAR,QEC.keyvalue) = CONVERT(VARCHAR,e.erec) )";
            // The keyword comes from ConstantSet.ETypeId, so the value read is the shop's
            // configured employee, matched by rec.
            db.AddInParam("keyWord", ConstantSet.ETypeId);
            db.AddInParam("ShopId", shopID);
            var dr = db.GetDataRow(sql);
            if (dr == null)
                return "";
            // The query selects only erec, so the first ItemArray element is that column. A
            // missing config row returns "" through the null check above.
            return dr.ItemArray.FirstOrDefault()?.ToString();
        }

        /// <summary>
        ///     获取erp客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Resolves a shop user to an ERP customer through the relation table for this shop.
            // top(1) picks a single relation when several exist for the same user, and deleted
            // customers are excluded. This overload returns the employee's typeid as etypeid,
            // through the correlated subquery on b.erec.
            var sql = @"
                select  b.Rec  as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec,
                (select typeid from Employee e where e.rec=b.erec ) as etypeid
                from btype b where deleted=0 and
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }
        /// <summary>
        /// 根据订单查询客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="shopId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId,
            OrderIndexResult order)
        {
            // This query takes the customer's employee by b.erec and returns the employee Rec. The
            // other overload returns the employee typeid taken from b.erec.
            var sql = @"
                select b.Rec as btypeid,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.Rec as Brec,
                e.rec as etypeid
                from btype b
                left join employee e on e.rec=b.erec
                where  b.deleted=0 and
                b.Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            // The shop user id comes from the order, not from a separate argument, so the same
            // order can later drive the auto-match and insert path.
            db.AddInParam("userId", order.userID);
            db.AddInParam("shopID", shopId);

            // A linked customer is returned directly. The auto-download path below runs only when
            // the relation table has no usable match for this shop user.
            var btypeInfo = db.GetEntity<BtypeInfo>(sql);
            if (btypeInfo != null)
                return btypeInfo;

            // 如果没有数据并且配置项为自动下载客户资料

            var raldalinExtConfig = config.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.DownAutoCustomerMode.ToString());
            // The DownAutoCustomerMode value is a text that names the enabled matching strategies.
            // A missing entry or an empty value means no automatic matching or creation.
            if (raldalinExtConfig == null || string.IsNullOrEmpty(raldalinExtConfig.KeyValue))
            {
                return null;
            }
            // On success GetBtypeInfo stores a relation and then calls this overload again, so a
            // found customer comes back with the same columns as a normal lookup.
            return GetBtypeInfo(db, config, raldalinExtConfig, order, shopId);
        }

        /// <summary>
        /// 获取客户
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        private BtypeInfo GetBtypeInfo(IDataBase db, RaldalinConfig config, RaldalinExtConfig raldalinExtConfig, OrderIndexResult order,
            int shopId)
        {
            // Checked again because the strategy checks below search this text for the names of
            // AutoDownLoadCustomerEnum values.
            if (string.IsNullOrEmpty(raldalinExtConfig.KeyValue))
            {
                return null;
            }

            // Strategies run in a fixed order: mobile, full name, user code, then insert. Each is
            // enabled when KeyValue contains that enum name, compared ordinally. For example,
            // "Mobile,FullName" tries the phone and name matches and then falls through to
            // insertion.
            BtypeInfo btypeInfo = null;
            // The shop's store record is fetched once and reused by the mobile and user-code
            // strategies. It is null when the shop API reports an error or returns no store.
            var storeModel = GetShopBTypeInfo(config, order); //获取商城的客户信息

            // 手机号码匹配
            if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.Mobile.ToString(), StringComparison.Ordinal) >
                -1 && storeModel != null && !string.IsNullOrEmpty(storeModel.Tel))
            {
                // The store phone is compared with three ERP phone columns. Only non-deleted
                // records with sonnum 0 qualify, and the NOT EXISTS excludes customers already
                // linked for this shop, so one ERP customer is never linked twice by this path.
                var sql = $@"SELECT TOP 1  b.typeid AS btypeid,b.usercode AS storeNo,b.fullname AS bfullname,b.soncount,b.parid,b.Rec AS Brec 
                      FROM btype b 
                      left join employee e on e.typeId=b.typeId
                      WHERE  (b.Tel=@Mobile OR b.Fax=@Mobile OR b.LinkPhone=@Mobile) and b.deleted=0 and b.sonnum=0 and
                     NOT EXISTS(select ErpBtypeID from RaldalinCustomerRelations where ErpBtypeID=b.Rec and shopId=@shopId)";
                db.AddInParam("Mobile", storeModel.Tel);
                db.AddInParam("shopId", shopId);
                btypeInfo = db.GetEntity<BtypeInfo>(sql);
            }

            // 客户名称匹配
            if (btypeInfo == null)
            {
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.FullName.ToString(), StringComparison.Ordinal) > -1)
                {
                    // The name match uses order.userName rather than the store model, so it can
                    // run even when the shop API returned nothing. This query filters only on the
                    // name and on the existing-relation check.
                    var sql = $@"SELECT TOP 1  b.typeid AS btypeid,b.usercode AS storeNo,b.fullname AS bfullname,b.soncount,b.parid,b.Rec AS Brec  
                      FROM btype b left join employee e on e.typeId=b.typeid WHERE b.FullName = @FullName and
                     NOT EXISTS(select ErpBtypeID from RaldalinCustomerRelations where erpbtypeId=b.Rec and shopId=@shopId);";

                    // The parameter names match the ones used by the mobile query. Each strategy
                    // runs at most one query, and it runs only when the previous strategies found
                    // nothing.
                    db.AddInParam("FullName", order.userName);
                    db.AddInParam("shopId", shopId);
                    btypeInfo = db.GetEntity<BtypeInfo>(sql);
                }
            }

            // 客户编号匹配
            if (btypeInfo == null)
            {
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.BTypeNo.ToString(), StringComparison.Ordinal) >
                    -1 && storeModel != null && !string.IsNullOrEmpty(storeModel.storeNo))
                {
                    // Matches the ERP user code against the shop's store number. It needs a store
                    // model with a non-empty storeNo and the BTypeNo strategy enabled.
                    var sql = $@"SELECT TOP 1  b.typeid AS btypeid,b.usercode AS storeNo,b.fullname AS bfullname,b.soncount,b.parid,b.Rec AS Brec  
                      FROM btype b left join employee e on e.typeId=b.typeid 
                     WHERE b.userCode=@userCode and
                     NOT EXISTS(select ErpBtypeID from RaldalinCustomerRelations where erpbtypeId=b.Rec and shopId=@shopId)";
                    db.AddInParam("userCode", storeModel.storeNo);
                    db.AddInParam("shopId", shopId);
                    btypeInfo = db.GetEntity<BtypeInfo>(sql);
                }
            }

            // 插入客户信息
            if (btypeInfo == null)
            {
                // Insertion is the last resort. InsertBType fetches the store model itself when it
                // is still null, and a null result aborts without writing any relation.
                storeModel = InsertBType(db, config, order, storeModel);
                if (storeModel == null)
                {
                    return null;
                }
                // The new customer's info is built from the insert result and the order. Brec is
                // the new record's Rec, BtypeID2 is the order's dlyCorpCode, and Soncount is the
                // order's itemsQty, with 0 when that is null.
                btypeInfo = new BtypeInfo()
                {
                    Brec = storeModel.storeID,
                    BtypeID2 = order.dlyCorpCode,
                    BUserCode = storeModel.storeNo,
                    BFullName = order.userName,
                    Soncount = order.itemsQty.ToInt32IfNull(0)
                };
            }
            // Every successful path, whether matched or inserted, ends by writing a relation row
            // that ties the ERP rec, code and name to the shop user id and name for this shop.
            var raldalinDal = new RaldalinDal();
            var custRelModel = new RaldalinCustomerRelations
            {
                ErpBtypeNo = btypeInfo.BUserCode,
                ErpBtypeName = btypeInfo.BFullName,
                ErpBtypeID = btypeInfo.Brec.ToString(),
                EcShopStoreID = order.userID.ToInt(),
                EcShopStoreName = order.userName,
                EcShopStoreNo = btypeInfo.BUserCode,
                shopID = shopId
            };
            // If the relation cannot be saved, the method returns null instead of a customer, so
            // the caller never gets an unlinked match.
            if (!raldalinDal.SetStoreRelations(db, custRelModel, ""))
            {
                return null;
            }
            // The relation now exists, so the relation-table query in the public overload finds
            // this customer and returns it.
            return GetErpBtypeByEcShopUserId(db, config, shopId, order);
        }

        /// <summary>
        /// 获取商城的客户信息
        /// </summary>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        private StoreModel GetShopBTypeInfo(RaldalinConfig config, OrderIndexResult order)
        {
            // The shop service client is built from the config's secret, access token and shop id
            // for each call.
            var raldalinBusApi = new RaldalinServiceAPI(config.appSecret, config.AccessToken, config.shopID);
            // Requests page 1 with a page size of 1, filtered by the order's user id as storeId,
            // so at most the first matching store is used.
            var args = new Dictionary<string, string>() {{"storeId", order.userID}, {"page", "1"}, {"pageSize", "1"}};
            var shopResult = raldalinBusApi.GetStoreList(args);
            // A negative code is treated as failure. A non-negative code with an empty store list
            // also yields null through FirstOrDefault.
            if (shopResult.code < 0)
            {
                return null;
            }
            return shopResult.result.storeList.FirstOrDefault();
        }

        /// <summary>
        /// 保存客户信息到ERP
        /// </summary>
        /// <param name="db"></param>
        private StoreModel InsertBType(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // Reuses the store model from the matching phase when there is one, so the shop API is
            // called at most once per insertion when possible.
            if (rtnStore == null)
            {
                rtnStore = GetShopBTypeInfo(config, order);
            }
            // The highest-Rec leaf customer seeds the insert. Its Rec becomes CurrIndexRec, Rec +
            // 1 becomes nrec, and its typeId is passed as TypeID. For example, a top Rec of 1200
            // gives nrec 1201.
            DataTable dtRecAndJs = GetBtypeByRec(db);

            int RecIndex = 0;
            string typeID = string.Empty;

            // With no qualifying customer, RecIndex stays 0 and typeID stays empty, so nrec is 1
            // and TypeID is an empty string.
            if (dtRecAndJs != null && dtRecAndJs.Rows.Count > 0)
            {
                int.TryParse(dtRecAndJs.Rows[0]["Rec"].ToString(), out RecIndex);
                typeID = dtRecAndJs.Rows[0]["typeId"].ToString();
            }

            var sTypeID = "";
            var sNREC = "";

            // 客户基础信息
            db.AddInParam("CurrIndexRec", RecIndex);
            // Every input of procedure Gp_InsertB is set here. Only the user code and the full
            // name come from the order; the parent id, numeric flags and text fields are fixed
            // constants or empty values.
            db.AddInParam("Parid", "00000");
            db.AddInParam("UserCode", order.userCode);
            db.AddInParam("FullName", order.userName);
            db.AddInParam("Name", "");
            db.AddInParam("Area", 0);
            db.AddInParam("Address", "");
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");
            db.AddInParam("TaxNumber", "");
            db.AddInParam("Bank", "");
            db.AddInParam("Account", "");
            db.AddInParam("CreditCount", 0);
            db.AddInParam("Artotal00", 0);
            db.AddInParam("Aptotal00", 0);
            db.AddInParam("Comment", "");
            db.AddInParam("PYZJM", "");
            db.AddInParam("PriceMode", 1);
            db.AddInParam("FirstCheck", 0);
            db.AddInParam("CreditDays", 2);
            db.AddInParam("UnitType", 0);
            db.AddInParam("Email", "");
            db.AddInParam("Fax", "");
            db.AddInParam("ID_Card", "");
            db.AddInParam("LinkPhone", "");
            db.AddInParam("corporation", "");
            db.AddInParam("ProjectType", 0);
            db.AddInParam("scope", "");
            db.AddInParam("WBZJM", "");
            db.AddInParam("sendway", "");
            //结束
            db.AddInParam("TypeID", typeID);
            // The next rec is derived from the seed row read above rather than from the database
            // at insert time.
            db.AddInParam("nrec", RecIndex + 1);
            db.AddInParam("erec", "");
            db.AddInParam("Flags", 0);
            db.AddInParam("ifStopSale", 0);
            db.AddInParam("GSPValidityPeriod", null);
            db.AddInParam("GMPGSPCode", "");
            db.AddInParam("YfQuota", 0);
            db.AddInParam("UserRec", 0);
            db.AddInParam("YsTotal00", 0);
            db.AddInParam("YFTotal00", 0);
            db.AddInParam("ckdz", "");
            db.AddInParam("WebUniCode", null);
            db.AddInParam("JSBrec", 0);
            db.AddInParam("posid", 0);
            // TypeID and nrec are added a second time as input-output parameters with size 25,
            // seeded from the empty sTypeID and sNREC strings.
            db.AddInOutParam("TypeID", DbType.String, 25, sTypeID);
            db.AddInOutParam("nrec", DbType.Int32, 25, sNREC);
            // The procedure creates the ERP customer. The row is then located by its user code,
            // because the new Rec is read from the table rather than from an output value.
            db.ExecProc("Gp_InsertB");

            // A btype row with order.userCode must exist after the procedure, because drgetBrec is
            // indexed below without a null check.
            var sqlGetBrec = "SELECT * FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo", order.userCode);
            var drgetBrec = db.GetDataRow(sqlGetBrec);
            // When the shop has no store data, a store model is built from the order so the
            // caller can still write a relation.
            if (rtnStore == null)
                rtnStore = new StoreModel { storeNo = order.userCode };
            // The caller stores this Rec as the relation's ErpBtypeID and as the new BtypeInfo's
            // Brec.
            rtnStore.storeID = drgetBrec["Rec"].ToString();

            return rtnStore;
        }

        /// <summary>
        /// Returns at most one row: the non-deleted customer with sonnum 0 and the largest Rec,
        /// skipping typeids that begin with '9'. It returns an empty table when no row qualifies.
        /// </summary>
        private DataTable GetBtypeByRec(IDataBase db)
        {
            var sql = new StringBuilder();
            sql.Append("SELECT ");
            sql.Append("TOP 1 a.Rec,a.typeId ");
            sql.Append("From  ");
            sql.Append("btype a  ");
            sql.Append("WHERE a.sonnum=0  ");
            sql.Append("and a.deleted=0  ");
            sql.Append("And (Left(a.typeid,1) <> '9') ");
            sql.Append("ORDER BY a.Rec DESC ");

            return db.GetDataTable(sql.ToString());
        }

        /// <summary>
        ///     删除关系表所有不存在erp中客户资料关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            // Deletes this shop's customer relations whose ErpBtypeID has no btype row at all.
            // Customers flagged deleted still exist in btype, so their relations are kept. The
            // shop id is concatenated as integer text.
            var sql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join btype b on b.rec=qc.ErpBtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        ///     获取erp客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            // Lookup by the numeric rec. JSBRec is mapped to BtypeID2 and ChangeID to BtypeID4,
            // which GetErpType uses for its fallback of BTypeId2.
            db.AddInParam("brec", brec);
            var sql = "select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec,JSBRec as BtypeID2,ChangeID as BtypeID4,SendWay from btype where rec=@brec";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        ///     根据登陆账户获取Btypeinfo信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Btypeid"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            // Same shape as the rec lookup, but matched on typeid and without the JSBRec and
            // ChangeID columns.
            db.AddInParam("btypeid", btypeid);
            var sql = "select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec,SendWay from btype where typeid=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Delegates with onlyType false, so records of every sonnum are returned.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Both branches keep non-deleted customers whose typeid starts with '0' and whose
        /// ifUnitType is not 1, with sonnum mapped to Soncount. The "00000" branch also adds
        /// parid!='root'.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);

            var sql = "";
            if (parid != "00000")
            {

                sql = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,rec as Brec from btype where ifUnitType<>1 and left(typeid,1)='0' and deleted=0 and parid=@parid";
            }
            else
            {
                sql = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,rec as Brec from btype where ifUnitType<>1 and left(typeid,1)='0' and deleted=0 and parid=@parid and parid!='root'";
            }

            // onlyType narrows the list to rows with sonnum > 0. The clause is appended after the
            // branch choice, so it applies to both SQL texts.
            if (onlyType)
            {
                sql += " and sonnum>0 ";
            }

            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        ///     获取上传客户信息关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="shopID"></param>
        /// <param name="rowCount"></param>
        /// <param name="PageModel"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName,
            string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The separate arguments are packed into the dictionary that GetProductWhereByDcWhere
            // reads. No ErpNoQueryOperator entry is added, so the ERP number is always a contains
            // match.
            var dicWhere = new Dictionary<string, string>();
            dicWhere.Add("ErpNo", ErpNo);
            dicWhere.Add("ErpName", ErpName);
            dicWhere.Add("RelationsType", RelationsType);
            var query = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };

            // The paging overload writes rowCount back onto the query object, and that value is
            // copied to the out parameter.
            var result = GetRaldalinCustomerRelations(db, query);
            rowCount = query.rowCount;
            return result;
        }

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Retail shops and other shops see disjoint customer sets. Retail shops see typeids
            // not starting with '0' that are referenced by non-deleted PosInfo rows; other shops
            // see typeids that start with '0'.
            var isReaderShop = QFHelper.IsReaderShop(db, query.shopId);//是否为零售商
            // Each fragment from this helper begins with " and " and adds its own named parameters
            // to db, so it can be spliced straight after the fixed WHERE below.
            var whereString = GetProductWhereByDcWhere(db, query.dicWhere);
            if (isReaderShop)
            {
                whereString += " and left(b.typeid,1)<>'0' and b.Rec in (select PosToBTypeRec from PosInfo where deleted=0)";
            }
            else
            {
                whereString += " and left(b.typeid,1)='0'";
            }

            // The left join lists every leaf, non-deleted ERP customer with its link for this
            // shop, if any. Unlinked customers come back with NULL relation columns, and StopSale
            // is exposed as Deleted.
            var strSql = $@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.rec as ErpBtypeID,
                                b.usercode as ErpBtypeNo,
                                b.fullname as ErpBtypeName,
                                b.StopSale as Deleted,
                                qc.CreateTime
                            from btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where deleted=0 and sonnum=0 and b.ifUnitType<>'1' {whereString}";
            // The query is wrapped as derived table y keyed on y.ErpBtypeID, so the paging engine
            // can page over the joined result.
            db.AddSelect($"({strSql})y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            // The page index and PageSize drive GetResultToTable, whose total row and page counts
            // are copied back onto the query object for the caller.
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no conditions, and neither do keys whose values are
            // blank.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string ErpNo = null;
            string ErpName = null;
            string RelationsType = null;
            string ErpNoQueryOperator = null;

            var whereSql = new StringBuilder();

            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                // An exact match needs an ErpNoQueryOperator entry that converts to
                // QueryOperator.Equal. Every other case wraps the number in % signs for a contains
                // match; for example "C01" becomes "%C01%".
                if (dicWhere.TryGetValue("ErpNoQueryOperator", out ErpNoQueryOperator) &&
                    !string.IsNullOrWhiteSpace(ErpNoQueryOperator) &&
                    ErpNoQueryOperator.ToEnum(QueryOperator.Equal) == QueryOperator.Equal)
                {

                    db.AddInParam("ErpNo", ErpNo);
                    whereSql.Append(" and b.usercode = @ErpNo");
                }
                else
                {

                    db.AddInParam("ErpNo", "%" + ErpNo + "%");
                    whereSql.Append(" and b.usercode like @ErpNo");
                }
            }

            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                whereSql.Append(" and b.fullname like @ErpName");
            }

            // RelationsType "1" keeps linked customers, "2" keeps unlinked ones, and any other
            // value adds no filter.
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1":
                        whereSql.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        whereSql.Append(" and qc.ID is null");
                        break;
                    default:
                        break;
                }
            }

            string ParID = null;
            // ParID is a prefix filter on the parent id: the first ParID.Length characters of
            // b.parid must equal it. For example, ParID "00001" compares left(b.parid,5).
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                whereSql.Append($" and left(b.parid,{ParID.Length})=@ParID");
            }

            return whereSql.ToString();
        }

        /// <summary>
        ///     获取客户信息关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpNo"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            // Always returns only the first page of at most 10 rows, with the same customer
            // filters as non-retail shops.
            int rowCount, pageCount;
            var pageSize = 10;
            var pageIndex = 1;
            db.PageSize = pageSize;

            db.AddSelect("btype b LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID=" + shopId,
                "b.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("b.ifUnitType<>1");
            db.AddFilter("left(b.typeid,1)='0'");
            db.ColumnNames =
                @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.rec as ErpBtypeID,
                               b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";

            // A non-empty erpNo is matched exactly on the user code. An empty erpNo returns the
            // first 10 customers without a code filter.
            if (!string.IsNullOrEmpty(erpNo))
            {
                db.AddWhereByTextBox("b.usercode", erpNo, QueryOperator.Equal);
            }

            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        ///     获取合理customer信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Relations are the driving table. The shop condition sits in the left join's ON
            // clause, so relations of other shops get NULL btype columns and are removed by the
            // b.rec filter.
            var list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN btype b on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID,
                "qc.ErpBtypeID");
            db.AddFilter("b.rec is not null");

            db.ColumnNames =
                "b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";

            // Both filters use LeftLike on code and name, and they are applied without the empty
            // checks used by the other list methods.
            db.AddWhereByTextBox("b.usercode", ErpCustomerNo, QueryOperator.LeftLike);
            db.AddWhereByTextBox("b.fullname", ErpCustomerName, QueryOperator.LeftLike);

            int pageCount;
            return
                db.GetResultToTable(pageCurrent, out rowCount, out pageCount)
                    .ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        ///     获取不合理customer信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo,
            string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType must not be null because it is split directly. An empty element or a "0"
            // selects every section. For example, "" gives [""] and all sections, while "1,3"
            // builds only sections 1 and 3.
            var arrRT = ReasonType.Split(',');
            var isSelectAll = arrRT.Length == 0 || arrRT.Contains("0") || arrRT.Contains("");
            var sbObj = new StringBuilder();
            //1：表示新增；
            if (isSelectAll || arrRT.Contains("1"))
            {
                // Reason 1 (new): active, not-stopped leaf customers with typeid prefix '0' and
                // ifUnitType not 1, with no relation and no fail row for this shop, and with a
                // user code no other active leaf shares.
                sbObj.AppendFormat(
                    @" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                ARTotal as YsTotal ,APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.LinkPhone as  ErpBtypeTel
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and b.ifUnitType<>1 and left(b.typeid,1)='0' and b.StopSale=0
                and Not EXISTS(select usercode from btype where deleted=0 and sonnum=0 and usercode=b.usercode and b.rec!=rec ) 
               ", shopID);
            }

            //2：表示修改；
            if (isSelectAll || arrRT.Contains("2"))
            {
                // " union ALL " is inserted only when an earlier section was written, so whichever
                // section is chosen first begins the query without a leading union.
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // Reason 2 (changed): linked customers whose current name, code, or receivable or
                // payable total (NULL read as 0) differs from the copy stored in the relation row.
                sbObj.AppendFormat(
                    @" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                ARTotal as YsTotal ,APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.LinkPhone as  ErpBtypeTel
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and b.ifUnitType<>1 and left(b.typeid,1)='0' and b.StopSale=0
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and Not EXISTS(select usercode from btype where deleted=0 and sonnum=0 and usercode=b.usercode and b.rec!=rec )",
                    shopID);
            }
            //3：删除
            if (isSelectAll || arrRT.Contains("3"))
            {
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // Reason 3 (deleted): the active, leaf and not-stopped conditions sit in the ON
                // clause. A relation whose customer is deleted, stopped or gone therefore gets
                // b.rec NULL and is reported, with the relation's stored code and name.
                sbObj.AppendFormat(
                    @" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec AND b.deleted=0 and b.sonnum=0 and b.StopSale=0 and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            //4：编号重复
            if (isSelectAll || arrRT.Contains("4"))
            {
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // Reason 4 (duplicate code): one row per user code shared by more than one active
                // leaf customer, showing the rec and name of an arbitrary top 1 holder. It has no
                // shop filter and no {0} placeholder, so it is appended with Append rather than
                // AppendFormat.
                sbObj.Append(
                    @" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,'' as  ErpBtypeTel
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 GROUP BY b.UserCode HAVING count(1) > 1");
            }
            //5失败列表
            if (isSelectAll || arrRT.Contains("5"))
            {
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // Reason 5 (failed): this shop's fail rows, with the current code and name when
                // the ERP record still exists, and the stored failure message.
                sbObj.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,'' as  ErpBtypeTel
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 where qpf.shopID={0}
                ", shopID);
            }
            var list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // The union becomes derived table y, so the optional code and name filters and the
            // Reason sort apply to every section alike.
            db.AddSelect($"({sbObj.ToString()}) y", "y.ErpBtypeID");

            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.LeftLike);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.LeftLike);
            }

            // Sorting by Reason ascending groups the page as new, changed, deleted, duplicate,
            // then failed.
            db.SortColumnNames = "y.Reason asc";

            int pageCount;
            return
                db.GetResultToTable(pageCurrent, out rowCount, out pageCount)
                    .ToEntitiyList<RaldalinCustomerRelations>();
        }

        #region 部门相关

        /// <summary>
        ///     获取erp部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="drec"></param>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            // Department lookup by rec. The department's typeid, code and name are mapped to the
            // Dtype fields.
            db.AddInParam("drec", drec);
            var sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where rec=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        ///     根据登陆账户获取Dtypeinfo信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Dtypeid"></param>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            // Same department lookup, matched on typeid instead of rec.
            db.AddInParam("dtypeid", dtypeid);
            var sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where typeid=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            var sql = "";
            if (parid != "00000")
            {
                sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where deleted=0";
            }
            else
                sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where deleted=0 ";
            return
                db.GetEntityList<DtypeInfo>(sql);
        }

        #endregion

        #region 仓储相关

        /// <summary>
        ///     获取erp仓储信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="krec"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            // Stock lookup by rec. GetErpType requires the result to be non-null with Soncount 0.
            db.AddInParam("krec", krec);
            var sql =
                "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock where rec=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        ///     根据商城仓库ID获取erp仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="StorageId"></param>
        /// <returns></returns>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            // Resolves a shop storage id through the storage relation table for this shop. top(1)
            // picks one relation when several exist.
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            var sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock 
                      where rec in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        ///     根据登陆账户获取Ktypeinfo信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Ktypeid"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            var sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock where rec=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Lists non-deleted stocks under a parent, mapping sonnum to soncount and excluding typeid
        /// '99999'. The "00000" branch also adds parid!='root'.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            var sql = "";
            if (parid != "00000")
            {
                sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where deleted=0 and parid=@parid and typeid<>'99999'";
            }
            else
                sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where deleted=0 and parid=@parid  and parid!='root' and typeid<>'99999'";

            return db.GetEntityList<KtypeInfo>(sql);
        }

        #endregion

        #region 商城仓库相关

        /// <summary>
        ///     获取MyDBOBJBase仓库
        /// </summary>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcStoragNo(IDataBase db, int shopId,
            List<string> storagNo)
        {
            // The storage numbers are joined by ToJoinSqlString into the IN list, and the shop id
            // is written inline as a quoted literal. The inner join drops relations whose ERP
            // stock no longer exists, and ERPType carries the stock's typeId.
            var ecShopStorageNo = storagNo.ToJoinSqlString();
            var sql = $@"select a.*,b.typeId as ERPType
                            from RaldalinStorageRelations a inner join Stock b on a.ErpStorageID=b.rec where EcShopStorageNo in({ecShopStorageNo}) and shopID='{shopId}'";

            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }

        public override List<KtypeInfo> GetKtypeInfoByUserCode(IDataBase db, List<string> userCode)
        {
            // Matches a list of ERP stock codes joined into an IN list, and keeps only stocks with
            // sonnum 0.
            var sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,Rec as Krec from stock where usercode in (" +
                      userCode.ToJoinSqlString() + ") and sonnum=0";

            return db.GetEntityList<KtypeInfo>(sql);
        }

        #endregion

        #region Ptype相关

        /// <summary>
        ///     获取erp费用项
        /// </summary>
        /// <param name="db"></param>
        /// <param name="prec"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            // Product lookup by rec. GetErpType uses it for the delivery-fee product and reads
            // Prec from the result.
            db.AddInParam("prec", prec);
            var sql = "select typeid as ptypeid,usercode as pusercode,fullname as pfullname,soncount,parid,rec as prec from ptype where rec=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        ///     根据登陆账户获取Ptypeinfo信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Ptypeid"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            // Same product lookup, matched on typeid instead of rec.
            db.AddInParam("ptypeid", ptypeid);
            var sql = "select typeid as Ptypeid,usercode as Pusercode,fullname as Pfullname,soncount,parid,rec as Prec from Ptype where typeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Delegates with onlyType false, so every child product record under the parent is
        /// returned.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Lists non-deleted products under a parent. The "00000" branch also adds parid!='0', and
        /// onlyType appends Soncount&gt;0. This table filters on the Soncount column, where the
        /// btype list filters on sonnum.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);

            var sql = "";
            if (parid != "00000")
            {
                sql = "select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,Soncount,ParID,rec as Prec from ptype where deleted=0 and parid=@parid";
            }
            else
            {
                sql = "select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,Soncount,ParID,rec as Prec from ptype where deleted=0 and parid=@parid and parid!='0'";
            }
            if (onlyType)
            {
                sql += " and Soncount>0";
            }

            return
                db.GetEntityList<PtypeInfo>(sql);
        }

        #endregion

        #region 维护员工配置相关

        /// <summary>
        ///     获取erp不存在删除员工关系数据集合
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            // Deletes this shop's employee relations whose ErpEtypeID no longer has an Employee
            // row; relations to employees flagged deleted remain.
            var sql = @"delete RaldalinEmployeeRelations where ID in 
                                         (select qc.ID from RaldalinEmployeeRelations qc 
                                         left join Employee b on b.rec=qc.ErpEtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        ///     获取用户关系
        /// </summary>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName,
            string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists every active leaf employee with its link for this shop. RelationsType "1" or
            // "2" keeps only linked or only unlinked rows, and code and name filters apply only
            // when non-empty.
            var list = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeRelations qc on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID,
                "b.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames =
                @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.rec as ErpEtypeID,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.LeftLike);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.LeftLike);
            }
            int pageCount;
            return
                db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        ///     根据商城用户ID获取EC客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            // Resolves a shop employee id through the employee relation table for this shop, with
            // no filter on deleted or sonnum.
            var sql =
                @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as Erec 
                from Employee where
                rec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        ///     获取合理员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="ErpEmployeeName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo,
            string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Same pattern as GetCustomerCan: the shop id sits in the join's ON clause, so only
            // this shop's relations whose employee still exists survive the b.rec filter.
            var list = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinEmployeeRelations qc LEFT JOIN employee b on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID,
                "qc.ErpEtypeID");
            db.AddFilter("b.rec is not null");

            db.ColumnNames =
                "b.rec as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName ";

            db.AddWhereByTextBox("b.usercode", ErpEmployeeNo, QueryOperator.LeftLike);
            db.AddWhereByTextBox("b.fullname", ErpEmployeeName, QueryOperator.LeftLike);
            int pageCount;
            return
                db.GetResultToTable(pageCurrent, out rowCount, out pageCount)
                    .ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        ///     获取不合理员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="ErpEmployeeName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo,
            string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Sections follow the customer report, but sections 1 and 2 also exclude employees
            // whose code or name is shared (the g1 and g2 joins), and section 4 reports name
            // duplicates next to code duplicates.
            var arrRT = ReasonType.Split(',');
            var isSelectAll = arrRT.Length == 0 || arrRT.Contains("0") || arrRT.Contains("");
            var sbObj = new StringBuilder();
            //1：表示新增；
            if (isSelectAll || arrRT.Contains("1"))
            {
                // g1 and g2 are groups of active leaf employees with a count above one. An
                // employee matching either group is left out here and appears under reason 4
                // instead.
                sbObj.AppendFormat(
                    @" select b.rec as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
                1 as Reason,0 as EcShopEmployeeID,'新增' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.rec and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpEtypeID is NULL  and qpf.ErpEtypeID is null
                and g1.usercode is null and g2.fullname is null
               ", shopID);
            }

            //2：表示修改；
            if (isSelectAll || arrRT.Contains("2"))
            {
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // Reason 2 compares only name and code with the stored relation copy, since
                // employees carry no totals.
                sbObj.AppendFormat(
                    @" 
                --修改
                select b.rec as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
                2 as Reason,qc.EcShopEmployeeID,'修改' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.rec and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpEtypeID is not NULL and qpf.ErpEtypeID is null
                and (b.FullName!= qc.ErpEtypeName Or b.UserCode!=qc.ErpEtypeNo)
                and g1.usercode is null and g2.fullname is null", shopID);
            }
            //3：删除
            if (isSelectAll || arrRT.Contains("3"))
            {
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // Only b.deleted=0 sits in the ON clause, so a relation whose employee is deleted
                // or gone is reported as deleted; sonnum is not checked here.
                sbObj.AppendFormat(
                    @" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employee b on qc.ErpEtypeID = b.rec and b.deleted=0 and qc.shopID ={0} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpEtypeID is null and qc.shopID ={0}", shopID);
            }
            //4：编号重复
            if (isSelectAll || arrRT.Contains("4"))
            {
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // Both duplicate queries are global, not tied to the shop. A name shared by two
                // employees gives one row with message '名称重复', showing an arbitrary top 1 rec and
                // code.
                sbObj.Append(
                    @" 
               --编号重复
                select(select top 1 b1.rec from Employee b1 where b1.UserCode = b.UserCode) as ErpEtypeID,
                b.UserCode as ErpEtypeNo,
                (select top 1 b1.fullname from Employee b1 where b1.UserCode = b.UserCode) as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'编号重复' as message
                 from Employee b
                where b.deleted = 0 and b.sonnum = 0   GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from Employee b1 where b1.FullName = b.FullName) as ErpEtypeID,
                (select top 1 b1.UserCode from Employee b1 where b1.FullName = b.FullName) as ErpEtypeNo,
                b.FullName as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'名称重复' as message
                 from Employee b
                where b.deleted = 0 and b.sonnum = 0   GROUP BY b.FullName HAVING count(1) > 1");
            }
            //5失败列表
            if (isSelectAll || arrRT.Contains("5"))
            {
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // Failed rows come from this shop's employee fail table, with the current code and
                // name when the employee still exists.
                sbObj.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.UserCode as ErpEtypeNo,b.fullname as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Employee b on qpf.ErpEtypeID=b.rec
                 where  qpf.shopID={0} 
                ", shopID);
            }

            // A ReasonType naming none of the sections 0 to 5 (for example "9") builds no SQL, and
            // the method returns null with rowCount 0.
            if (string.IsNullOrEmpty(sbObj.ToString()))
            {
                rowCount = 0;
                return null;
            }

            var list = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({sbObj.ToString()}) y", "y.ErpEtypeID");
            // ReasonType is also applied as an IN list on Reason. For example, "0,2" selects all
            // sections through the "0" but the filter then keeps only Reason 2 rows.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }

            // The code and name filters are passed on every call, with no empty check around them.
            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo, QueryOperator.LeftLike);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName, QueryOperator.LeftLike);

            int pageCount;
            return
                db.GetResultToTable(pageCurrent, out rowCount, out pageCount)
                    .ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        ///     获取erp员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erec"></param>
        /// <returns></returns>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // Employee lookup by rec. It also reads the Department column as DtypeID, and
            // GetErpType requires Soncount 0 on the result.
            db.AddInParam("erec", erec);
            var sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec,Department as DtypeID from employee where rec=@erec";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        ///     根据登陆账户获取EtypeInfo信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="etypeid"></param>
        /// <returns></returns>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            // Same employee shape, matched on typeid.
            db.AddInParam("etypeid", etypeid);
            var sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec,Department as DtypeID  from employee where typeid=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Lists non-deleted employees under a parent. The "00000" branch also adds parid!='root'.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            //获取员工
            var sql = "";
            if (parid != "00000")
            {
                sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec,Department as DtypeID from employee where deleted=0 and parid=@parid";
            }
            else
                sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec,Department as DtypeID from employee where deleted=0 and parid=@parid and  parid!='root'";

            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// Matches the ERP user code and accepts only active employees with sonnum 0.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByEUserCode(IDataBase db, string eusercode)
        {
            db.AddInParam("usercode", eusercode);
            var sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec,Department as DtypeID from employee where usercode=@usercode and sonnum=0 and deleted=0";
            return db.GetEntity<EtypeInfo>(sql);
        }

        public override EtypeInfo GetErpEtypeByEcShopEmployeeNo(IDataBase db, int shopID, string ecEmpNo)
        {
            // Resolves a shop employee number, rather than an id, through the relation table for
            // this shop. top(1) picks one relation if several share the number.
            var sql =
                @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as Erec,Department as DtypeID 
                from Employee where
                rec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeNo=@EcShopEmployeeNo and shopID=@shopID ); ";

            db.AddInParam("EcShopEmployeeNo", ecEmpNo);
            db.AddInParam("shopID", shopID);
            return
                db.GetEntity<EtypeInfo>(sql);
        }

        #endregion

        #region erp存储瓶相关

        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            db.AddInParam("srec", srec);
            // stype rows are keyed by sid, which is mapped to Srec.
            var sql =
                "select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,soncount,parid,sid as Srec FROM stype where sid=@srec";
            return db.GetEntity<StypeInfo>(sql);
        }

        /// <summary>
        ///     根据登陆账户获取StypeInfo信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string parid)
        {
            // Always returns null, so callers must treat a missing StypeInfo as the normal result
            // here.
            return null;
        }

        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            // Always returns null rather than an empty list.
            return null;
        }

        #endregion

        #region 供应商相关

        /// <summary>
        ///     获取erp不存在删除供应商关系数据集合
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            // Deletes this shop's supplier relations whose ErpBtypeID has no btype row. Suppliers
            // share the btype table with customers.
            var sql = @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.rec=qc.ErpBtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        ///     根据商城供应商ID获取EC客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            // Resolves a shop supplier id through the supplier relation table for this shop, with
            // no deleted filter on btype.
            var sql =
                @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec 
                from btype where
                rec in (select top(1) ErpBtypeID from  RaldalinSupplierRelations where EcShopSupplierID =@supplierId and shopID=@shopID ); ";
            db.AddInParam("supplierId", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        ///     获取供应商信息关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="shopID"></param>
        /// <param name="rowCount"></param>
        /// <param name="PageModel"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName,
            string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Suppliers are btype records with ifUnitType not 2 and typeid prefix '0', where
            // customer queries exclude ifUnitType 1 instead. RelationsType and the filters work as
            // in the employee list.
            var list = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;

            db.AddSelect("btype b LEFT JOIN RaldalinSupplierRelations qc on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID,
                "b.rec");
            db.AddFilter("b.deleted=0");
            db.AddFilter("b.sonnum=0");
            db.AddFilter("b.ifUnitType<>2");
            db.AddFilter("left(b.typeid,1)='0'");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames =
                @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.rec as ErpBtypeID,
b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.LeftLike);
            }

            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.LeftLike);
            }

            int pageCount;
            return
                db.GetResultToTable(pageCurrent, out rowCount, out pageCount)
                    .ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        ///     获取合理supplier信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpSupplierNo"></param>
        /// <param name="ErpSupplierName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Same relation-driven pattern as GetCustomerCan, joined to the supplier relation
            // table.
            var list = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN btype b on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID,
                "qc.ErpBtypeID");
            db.AddFilter("b.rec is not null");

            db.ColumnNames =
                "b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";

            db.AddWhereByTextBox("b.usercode", ErpSupplierNo, QueryOperator.LeftLike);
            db.AddWhereByTextBox("b.fullname", ErpSupplierName, QueryOperator.LeftLike);

            int pageCount;
            return
                db.GetResultToTable(pageCurrent, out rowCount, out pageCount)
                    .ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        ///     获取不合理supplier信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpSupplierNo"></param>
        /// <param name="ErpSupplierName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo,
            string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Parses ReasonType as the other report methods do, and adds a parent name (parName)
            // from the btype row whose typeid equals b.parid with soncount > 0 and leveal <> 0.
            // When no such row exists, parName is an empty string.
            var arrRT = ReasonType.Split(',');
            var isSelectAll = arrRT.Length == 0 || arrRT.Contains("0") || arrRT.Contains("");
            var sbObj = new StringBuilder();
            //1：表示新增；
            if (isSelectAll || arrRT.Contains("1"))
            {
                // Reason 1 for suppliers combines the customer rule (no relation or fail row) with
                // the employee rule that excludes shared codes and shared names. Unlike the
                // customer report, it does not check StopSale.
                sbObj.AppendFormat(
                    @" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message,b.LinkPhone as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and b.ifUnitType<>2 and left(b.typeid,1)='0'
                and g1.usercode is null and g2.fullname is null
               ", shopID);
            }

            //2：表示修改；
            if (isSelectAll || arrRT.Contains("2"))
            {
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // Reason 2 compares name, code and both totals with the relation copy, treating
                // NULL totals as 0, and applies the same duplicate exclusion.
                sbObj.AppendFormat(
                    @" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message,b.LinkPhone as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and b.ifUnitType<>2 and left(b.typeid,1)='0'
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and g1.usercode is null and g2.fullname is null", shopID);
            }
            //3：删除
            if (isSelectAll || arrRT.Contains("3"))
            {
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // The supplier filters sit in the ON clause, so a relation whose record is
                // deleted, has become ifUnitType 2, or changed typeid prefix is reported as
                // deleted.
                sbObj.AppendFormat(
                    @" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message,
                '' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec and qc.shopID ={0} and b.deleted=0 and b.ifUnitType<>2 and left(b.typeid,1)='0'
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            //4：编号重复
            if (isSelectAll || arrRT.Contains("4"))
            {
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // Duplicate checks here are limited to the supplier subset (ifUnitType not 2,
                // typeid prefix '0'), so a code shared only with a customer is not reported.
                sbObj.Append(
                    @" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message,
                '' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and b.ifUnitType<>2 and left(b.typeid,1)='0'  GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message,
               '' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                from btype b
                where b.deleted = 0 and b.sonnum = 0 and b.ifUnitType<>2 and left(b.typeid,1)='0'  GROUP BY b.FullName HAVING count(1) > 1");
            }
            //5失败列表
            if (isSelectAll || arrRT.Contains("5"))
            {
                if (sbObj.Length > 0)
                {
                    sbObj.AppendLine(" union ALL ");
                }
                // The WHERE tests btype columns, so a fail row whose btype record is gone yields
                // NULL there and drops out of the report.
                sbObj.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message,
                 b.LinkPhone as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                 where b.ifUnitType<>2 and left(b.typeid,1)='0'  and qpf.shopID={0} 
                ", shopID);
            }
            // No SQL built, for example for ReasonType "7", means null is returned with rowCount
            // 0.
            if (string.IsNullOrEmpty(sbObj.ToString()))
            {
                rowCount = 0;
                return null;
            }
            var list = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({sbObj.ToString()}) y", "y.ErpBtypeID");
            // Same IN-list filter on Reason as the employee report, with ReasonType written into
            // the SQL as given.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }

            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo, QueryOperator.LeftLike);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName, QueryOperator.LeftLike);
            }

            int pageCount;
            return
                db.GetResultToTable(pageCurrent, out rowCount, out pageCount)
                    .ToEntitiyList<RaldalinSupplierRelations>();
        }

        #endregion

        #region 维护业务员配置相关

        /// <summary>
        ///     获取业务员关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo,
            string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists active leaf employees joined to the salesman relation table for this shop,
            // with the same RelationsType and text filters as the employee list.
            var list = new List<RaldalinEmployeeSalesManRelations>();
            db.PageSize = pageSize;
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeSalesManRelations qc on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID,
                "b.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames =
                @"qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.rec as ErpEtypeID,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.LeftLike);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.LeftLike);
            }
            int pageCount;
            return
                db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinEmployeeSalesManRelations>();
        }

        /// <summary>
        ///     根据商城业务员ID获取erp员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="SalesManId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            // Resolves a shop salesman to an active leaf employee through top(1) in the salesman
            // relations. The department name and code are joined on e.Department = d.typeid, so
            // they are NULL when nothing matches.
            var sql =
                @"
               select e.typeid as etypeid,e.usercode as eusercode,e.fullname as efullname,e.sonnum as Soncount,e.parid,e.rec as Erec,Department as DtypeID,d.FullName DFullName,d.usercode  DUserCode
                     from Employee e
                left  join Department d on e.Department=d.typeid where
               e.rec in (select top(1) ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ) and e.sonnum=0  and e.deleted =0 ; ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        ///     根据商城业务员ID集合获取erp员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="SalesManIdList"></param>
        /// <returns></returns>
        public override List<EtypeInfo> GetErpEtypeByEcShopSalesManIdList(IDataBase db, int shopID, List<string> SalesManIdList)
        {
            // The salesman ids are joined into an IN list, and the shop id is written inline.
            // EcShopSalesManID is returned as EcShopEmployeeID, so each result can be matched back
            // to the requested id.
            var sql = $@"
                select raldalin.EcShopSalesManID as EcShopEmployeeID,typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as Soncount,parid,rec as Erec,Department as DtypeID
                from Employee e 
                inner join RaldalinEmployeeSalesManRelations raldalin on shopID={shopID} and raldalin.ErpEtypeID=e.rec
                where raldalin.EcShopSalesManID in ({SalesManIdList.ToJoinSqlString()}); ";
            return db.GetDataTable(sql).ToEntitiyList<EtypeInfo>();
        }

        /// <summary>
        ///     根据商城仓库ID获取仓库关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="kids"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            // The WHERE repeats the join condition, so relations without a matching stock row are
            // dropped. ERPType here carries the stock rec, not its typeid.
            var ecShopStorageIds = kids.ToJoinSqlString();
            var sql = $@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.rec as ERPType
                from RaldalinStorageRelations  a
                left join stock k on a.ErpStorageID=k.Rec and shopID='{cfg.shopID}'
                where a.ErpStorageID=k.Rec and
                EcShopStorageID in({ecShopStorageIds}) and shopID='{cfg.shopID}'";
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }

        /// <summary>
        ///     获取客户信息关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="userNo"></param>
        /// <returns></returns>
        public override RaldalinCustomerRelations GetRaldalinCustomerRelations(IDataBase db, int shopId, string userNo)
        {
            // Matches the relation by the shop store number within this shop. The inner join
            // returns nothing when the linked customer's btype row is gone, and JSBRec and SendWay
            // are exposed for the caller.
            var sql = @"select qc.* , b.Rec as ERPType,b.JSBRec as ErpBtypeId2,b.SendWay as ErpSendWay 
            from btype b
            inner JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID  and qc.shopID=@shopID where qc.ecshopstoreno=@EcShopStoreNo";

            db.AddInParam("EcShopStoreNo", userNo);
            db.AddInParam("userNo", userNo);
            db.AddInParam("shopID", shopId);
            return db.GetEntity<RaldalinCustomerRelations>(sql);
        }

        /// <summary>
        ///     获取客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userNo"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserNo(IDataBase db, int shopID, string userNo)
        {
            // Matches the ERP user code directly instead of going through a relation table.
            // btypeid is the rec here, and JSBRec and ChangeID fill BtypeID2 and BtypeID4 as in
            // the rec lookup.
            var sql = "select rec as btypeid,usercode as busercode,fullname as bfullname,Soncount,parid,rec as Brec,JSBRec as BtypeID2,ChangeID as BtypeID4,SendWay from btype where usercode=@userNo";
            db.AddInParam("userNo", userNo);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        #endregion
    }
}
