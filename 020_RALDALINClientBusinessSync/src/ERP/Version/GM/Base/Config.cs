/*
 * Reads customers, warehouses, employees, departments and products from the ERP tables for one ERP
 * version. It resolves them from shop-side IDs through per-shop relation tables, and it builds the
 * paged lists that the relation management pages show. GetErpType combines several single-record
 * lookups into one ERP config object and returns null as soon as a required record is missing. For
 * an order, the customer path first looks for an existing relation; failing that, it matches or
 * creates an ERP customer, saves a new relation and reads it back. Most methods work through the
 * IDataBase passed in, registering named parameters or paging settings on it before the query that
 * uses them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    /// <summary>
    /// The members marked override replace the versions in the IConfig base named by its full
    /// global path, so callers holding the base type reach these queries. The class declares no
    /// fields, so nothing is kept between calls; state lives in the IDataBase arguments and in the
    /// databases they reach.
    /// </summary>
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Interface.IConfig
    {
        /// <summary>
        ///  获取云账套信息
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Fixes the version filter to the string "17.5" and forwards to the four-argument
            // overload, so only accounts stored under exactly that version value are listed.
            return GetAccounting(dbServer, dbUser, dbPsw, "17.5");
        }

        /// <summary>
        /// 获取谷铭云账套信息
        /// </summary>
        /// <returns></returns>
        public List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw ,string version)
        {
            // Opens its own connection to the master database of the given server instead of using
            // a caller's IDataBase, because the query reaches the account table with a three-part
            // name in the IndustryTradeSystem database.
            var mDataBase = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master"));

            // Passed as a parameter so the version text is compared as a value in the query; for
            // the default overload it is "17.5".
            mDataBase.AddInParam("Version", version);

            // Accounts with HideAccount other than 0 are left out; an empty result gives an empty
            // list, never null.
            string sql = @"select a.AccountName, a.DbName From IndustryTradeSystem.dbo.Account a where a.HideAccount = 0  and a.Version=@Version ";
            var dt = mDataBase.GetDataTable(sql);
            var zTModels = new List<ZTModel>();
            // Each row becomes one ZTModel in table order: DbName goes to ZT and AccountName to
            // ZTName.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ZTModel model = new ZTModel();
                model.ZT = dt.Rows[i]["DbName"].ToString();
                model.ZTName = dt.Rows[i]["AccountName"].ToString();
                zTModels.Add(model);
            }
            return zTModels;

        }

        /// <summary>
        /// 获取谷铭配置信息
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            // Builds the ERP config step by step. Customer, warehouse and employee are required,
            // so the method returns null at the first one that cannot be resolved instead of
            // returning a partly filled object.
            RaldalinConfigErp erpCfg = new RaldalinConfigErp();
            #region 客户
            ///客户ID
            BtypeInfo btInfo = GetBtypeInfoByBrec(db, cfg.Brec);
            // With this class's GetBtypeInfoByBrec the query already restricts to sonnum=0 and
            // reads sonnum as Soncount, so a found row has Soncount 0 here and the test in
            // practice rejects only a Brec that matches no leaf row.
            if (btInfo == null || btInfo.Soncount != 0)//如果不存在 或 不是末级,就返回null
            {
                return null;
            }
            erpCfg.BTypeId = btInfo.BtypeID;
            erpCfg.BtypeInfo = btInfo;
            // The second customer slot gets the same record, so BTypeId2 equals BTypeId and
            // BtypeInfo2 is the same object as BtypeInfo.
            erpCfg.BTypeId2 = btInfo.BtypeID;
            erpCfg.BtypeInfo2 = btInfo;
            #endregion

            #region 仓库
            //仓库ID
            KtypeInfo kInfo = GetKtypeInfoByKrec(db, cfg.Krec);
            // GetKtypeInfoByKrec also filters sonnum=0 and maps sonnum to Soncount, so, as with
            // the customer, this mainly catches a Krec that matches no leaf stock row.
            if (kInfo == null || kInfo.Soncount != 0)//如果不存在 或 不是末级,就返回null
            {
                return null;
            }
            erpCfg.KTypeId = kInfo.KtypeID;
            erpCfg.KtypeInfo = kInfo;
            #endregion
            #region 客户经理
            //ID
            EtypeInfo eInfo = GetEmployeeInfoByErec(db, cfg.Erec);
            // GetEmployeeInfoByErec filters e.sonnum=0 as well. Its department columns come from a
            // left join, so an employee with no matching Department row still passes, with DtypeID
            // and the department names null.
            if (eInfo == null || eInfo.Soncount != 0)//如果不存在 或 不是末级,就返回null
            {
                return null;
            }
            erpCfg.ETypeId = eInfo.EtypeID;
            erpCfg.EtypeInfo = eInfo;
            // The department is not looked up separately. A DtypeInfo is assembled from the
            // department columns the employee query already returned, so it carries only the ID,
            // code and full name.
            erpCfg.DTypeId = eInfo.DtypeID;
            erpCfg.DtypeInfo = new DtypeInfo { DtypeID = eInfo.DtypeID, DUserCode = eInfo.DUserCode, DFullName = eInfo.DFullName };
            #endregion

            #region 运费产品
            // The delivery-fee product is optional. When extCfg or its dlyFeePrec is missing, the
            // ID becomes an empty string, but a configured Prec that matches no ptype row makes
            // the whole config null.
            if (cfg.extCfg != null && !String.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                PtypeInfo pInfo = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
                if (pInfo == null)
                {
                    return null;
                }
                erpCfg.DlyFeePTypeId = pInfo.PtypeID;
            }
            else
            {
                erpCfg.DlyFeePTypeId = "";
            }
            #endregion
            #region 额外配置
            // Without an AccountConfig entry, or with an empty value, AtypeId keeps whatever
            // default RaldalinConfigErp gives it. A configured ID that GetAtypeById cannot resolve
            // sets it to an empty string.
            if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                // List.Find returns the first entry whose KeyWord equals the enum member name, so
                // when keywords repeat only the first entry counts.
                RaldalinExtConfig qEC = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AccountConfig.ToString());
                if (qEC != null && !String.IsNullOrEmpty(qEC.KeyValue))
                {
                    // The account is resolved by the handler SyncFactory returns for this shop ID,
                    // passed as text, using the same db as the other lookups.
                    AtypeModel account = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, qEC.KeyValue);
                    erpCfg.AtypeId = account != null ? account.aTypeId : "";
                }
            }
            #endregion
            // STypeId is always set to the fixed value "00001", whatever the configuration holds.
            erpCfg.STypeId = "00001";

            erpCfg.SettlementModes = getErpConfigBalanceMode(db);

            return erpCfg;
        }

        /// <summary>
        /// 获取预收付款结算方式0 ：预收预付自动结算、1：预收预付手动结算
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public int getErpConfigBalanceMode(IDataBase db)
        {
            return 0;
        }

        /// <summary>
        /// 通过商城用户ID 获取谷铭客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Resolves the customer through the relation table. The inner select takes one
            // ErpBtypeID for the shop-side store ID and shop, and the outer select returns that
            // btype row with its Rec. The two subqueries fetch the salesman's full name and
            // department from leaf employee rows whose typeid equals the customer's etypeid; they
            // yield null when none matches. SettleBtypeId is returned as btypeid2.
            string sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname,
                (select Department as DtypeID from employee where typeid=etypeid and sonnum=0) as DtypeID,
                SettleBtypeId as btypeid2
                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            // The parameter names must match @userId and @shopID in the text; they are registered
            // on db before GetEntity sends the query.
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            // Same relation lookup as the other overload, keyed by order.userID and shopId, but
            // without the salesman and department subqueries.
            string sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec,etypeid
                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId", order.userID);
            db.AddInParam("shopID", shopId);
            BtypeInfo entity = db.GetEntity<BtypeInfo>(sql);//先查询关联表里是否存在
            // An existing relation wins. Matching or creating a customer happens only for a shop
            // user with no relation yet in this shop.
            if (entity != null)
            {
                return entity;
            }
            // Automatic matching is driven by the CustomerCfg extra entry; without it, or with an
            // empty value, an unrelated user yields null and no customer is created.
            // config.ExtInfo is read without a null check here, so it must be set on this path.
            RaldalinExtConfig qExtConfig = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CustomerCfg.ToString());
            if (qExtConfig == null || String.IsNullOrEmpty(qExtConfig.KeyValue))
            {
                return null;
            }
            else
            {
                return GetBtypeInfo(db, config, qExtConfig, order, shopId);
            }
        }
        /// <summary>
        /// Tries to attach the shop user to an existing ERP customer by mobile, then by name, then
        /// by code. Each step runs only if the earlier steps found nothing and KeyValue names that
        /// step; if all three fail, a customer is created. The result is written to the relation
        /// table and read back through GetErpBtypeByEcShopUserId, so the returned object has the
        /// same shape as a normal relation lookup.
        /// </summary>
        private BtypeInfo GetBtypeInfo(IDataBase db, RaldalinConfig config, RaldalinExtConfig raldalinExtConfig, OrderIndexResult order, int shopId)
        {
            // Repeats the caller's empty check so the method also holds when called with an entry
            // that was not checked.
            if (String.IsNullOrEmpty(raldalinExtConfig.KeyValue))
            {
                return null;
            }
            BtypeInfo btInfo = null;

            // The store record is fetched once from the shop service and reused: its Tel feeds the
            // mobile match and its storeNo the code match. It is also handed to InsertBType so
            // that method need not fetch it again. It is null when the service reports an error or
            // returns no store.
            StoreModel storeInfo = GetShopBTypeInfo(config, order);
            // KeyValue is searched as plain text for the enum member names. For example, a
            // KeyValue of "Mobile,UserCode" enables the mobile and code steps and skips the name
            // step. The ordinal comparison makes the test case-sensitive.
            if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.Mobile.ToString(), StringComparison.Ordinal) > -1 && storeInfo != null && !String.IsNullOrEmpty(storeInfo.Tel))//如果有勾选所属手机号码&&并且 商城返回的客户手机号码不为空
            {
                // The NOT EXISTS clause skips ERP customers already related to a user of this
                // shop, so one ERP customer is not attached to two users of the same shop. TOP 1
                // picks a single row when several share the mobile number.
                string sw = @"SELECT TOP 1  b.typeid as btypeid,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.Rec as Brec,b.etypeid 
                       FROM btype b 
                      left join employee e on e.typeId=b.etypeid
                      WHERE b.Mobile=@Mobile and
                     NOT EXISTS(select erpbtypeId from RaldalinCustomerRelations where erpbtypeId=b.Rec and shopId=@shopId)";
                db.AddInParam("Mobile", storeInfo.Tel);
                db.AddInParam("shopId", shopId);
                btInfo = db.GetEntity<BtypeInfo>(sw);
            }
            // Name matching compares order.userName exactly with b.FullName and does not use
            // storeInfo, so it can run even when the shop service returned no store.
            if (btInfo == null)
            {
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.Name.ToString(), StringComparison.Ordinal) > -1)//如果有勾选所属客户名称
                {
                    string sw = @"SELECT TOP 1 b.typeid as btypeid,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.Rec as Brec,b.etypeid 
                      FROM btype b left join employee e on e.typeId=b.etypeid 
                      WHERE b.FullName = @FullName and
                      NOT EXISTS(select erpbtypeId from RaldalinCustomerRelations where erpbtypeId=b.Rec and shopId=@shopId);";
                    db.AddInParam("FullName", order.userName);
                    db.AddInParam("shopId", shopId);
                    btInfo = db.GetEntity<BtypeInfo>(sw);
                }
            }
            if (btInfo == null)//如果还没查到 ,但是有勾选所属编号
            {
                // Code matching needs a store with a storeNo, because b.userCode is compared with
                // storeInfo.storeNo rather than with any order field.
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.UserCode.ToString(), StringComparison.Ordinal) > -1 && storeInfo != null && !String.IsNullOrEmpty(storeInfo.storeNo))//如果有勾选所属客户编号
                {
                    string sw = @"SELECT TOP 1  b.typeid as btypeid,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.Rec as Brec,b.etypeid 
                               FROM btype b left join employee e on e.typeId=b.etypeid 
                               WHERE b.userCode=@userCode and
                               NOT EXISTS(select erpbtypeId from RaldalinCustomerRelations where erpbtypeId=b.Rec and shopId=@shopId)";
                    db.AddInParam("userCode", storeInfo.storeNo);
                    db.AddInParam("shopId", shopId);
                    btInfo = db.GetEntity<BtypeInfo>(sw);
                }
            }



            // This is the only place a customer is created. InsertBType returns null if the new
            // row cannot be read back, which ends the method with null and writes no relation.
            if (btInfo == null)//如果还是没匹配到,那么新增
            {
                storeInfo = InsertBType(db, config, order, storeInfo);
                if (storeInfo == null)
                {
                    return null;
                }
                else
                {
                    // This object only feeds the relation record below. Brec is the Rec that
                    // InsertBType read back, and BUserCode is the store number. It is not
                    // returned; the final re-read replaces it.
                    btInfo = new BtypeInfo
                    {
                        Brec = storeInfo.storeID,
                        BtypeID2 = order.dlyCorpCode,
                        BUserCode = storeInfo.storeNo,
                        BFullName = order.userName,
                        Soncount = order.itemsQty.ToInt32IfNull(0)
                    };
                }
            }
            RaldalinDal qdl = new RaldalinDal();
            // The relation stores the ERP side (code, name, and Rec as text) and the shop side
            // (user ID converted to int, and user name). EcShopStoreNo is set to the ERP code, so
            // both numbers in the relation hold the same value.
            var relation = new RaldalinCustomerRelations
            {
                ErpBtypeNo = btInfo.BUserCode,
                ErpBtypeName = btInfo.BFullName,
                ErpBtypeID = btInfo.Brec.ToString(),
                EcShopStoreID = order.userID.ToInt(),
                EcShopStoreName = order.userName,
                EcShopStoreNo = btInfo.BUserCode,
                shopID = shopId
            };
            // A false result from SetStoreRelations returns null, leaving any customer created
            // above without a relation.
            bool ok = qdl.SetStoreRelations(db, relation, "1");
            if (!ok)
            {
                return null;
            }
            // Re-reads through the public overload. With the relation now saved, that method's
            // first query finds it and returns the related customer, so the matching branch is not
            // entered again.
            return GetErpBtypeByEcShopUserId(db, config, shopId, order);

        }
        private StoreModel GetShopBTypeInfo(RaldalinConfig config, OrderIndexResult order)
        {
            // Calls the shop service with the config's secret, token and shop ID, asking for page
            // 1 with one row filtered by storeId, so at most the first matching store is used.
            RaldalinServiceAPI api = new RaldalinServiceAPI(config.appSecret, config.AccessToken, config.shopID);
            Dictionary<string, string> customCondition = new Dictionary<string, string>();
            customCondition["storeId"] = order.userID;
            customCondition["page"] = "1";
            customCondition["pageSize"] = "1";
            var storeResult = api.GetStoreList(customCondition);
            // A negative code counts as failure and returns null; otherwise an empty storeList
            // also gives null through FirstOrDefault.
            if (storeResult.code < 0)
            {
                return null;
            }
            var store = storeResult.result.storeList.FirstOrDefault();
            return store;
        }
        /// <summary>
        /// Creates an ERP customer through the stored procedure P_BAS_InsertB, then finds it again
        /// by code to learn its Rec. The code is the shop's storeNo. The returned StoreModel is the
        /// object passed in or fetched here, with storeID set to the new Rec.
        /// </summary>
        private StoreModel InsertBType(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {

            // When the caller could not supply the store, one more fetch is tried; the store may
            // still be null afterwards.
            if (rtnStore == null)
            {
                rtnStore = GetShopBTypeInfo(config, order);
            }

            string strSQL = "P_BAS_InsertB";
            // Default parent for the new customer. It is replaced below by the
            // insertCustomerAdvancedCfg value when that entry exists and is not empty.
            string partID = "00000";

            RaldalinExtConfig qExtConfig = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.insertCustomerAdvancedCfg.ToString());
            if (qExtConfig != null && !String.IsNullOrEmpty(qExtConfig.KeyValue))
            {
                partID = qExtConfig.KeyValue;
            }
            // Every procedure input is supplied, most of them as empty strings or zero. Only the
            // parent, full name, code, address text, mobile, pinyin, comment and a few flags carry
            // data from the config, order or store.
            db.AddInParam("Parid", partID);//客户类别
            db.AddInParam("dbname", "Btype");//表名
            db.AddInParam("FullName", order.userName);//全名
            db.AddInParam("Name", "");

            // rtnStore?.storeNo passes null when no store could be obtained.
            db.AddInParam("UserCode", rtnStore?.storeNo);//编号
            db.AddInParam("Area", "");//地区
            db.AddInParam("TelAndAddress", order.addAddr);
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");
            db.AddInParam("TaxNumber", "");
            db.AddInParam("Account", "");
            db.AddInParam("Artotal00", 0);
            db.AddInParam("Aptotal00", 0);
            db.AddInParam("Comment", "商城客户");
            // PinyinHelper computes the pinyin form of the user name, which is stored in namepy.
            db.AddInParam("namepy", PinyinHelper.GetPYString(order.userName));
            db.AddInParam("isclient", "1");//是否为客户
            db.AddInParam("SettleId", "");
            db.AddInParam("AreatypeId", ""); //地区 】 [成都市】
            db.AddInParam("fax", "");
            db.AddInParam("preprice", "1");
            db.AddInParam("upperlimit", 0);
            db.AddInParam("aplimit", 0);
            db.AddInParam("Rdate", 0);//开户日期
            db.AddInParam("deleted", 0);
            db.AddInParam("BankAcount", "");
            db.AddInParam("Email", "");
            db.AddInParam("ETypeID", "");//业务员
            db.AddInParam("isWeiWai", "");//默认0 未委外
            db.AddInParam("AttnID", "");//供应商
            db.AddInParam("TaxRegNum", "");//
            db.AddInParam("Mobile", order.addMobile);
            db.AddInParam("SettleMode", "");//结算方式
            db.AddInParam("Comment1", "");
            db.AddInParam("Comment2", "");
            db.AddInParam("Comment3", "");
            db.AddInParam("Comment4", "");
            db.AddInParam("Comment5", "");
            db.AddInParam("Comment6", "");
            db.AddInParam("Comment7", "");
            db.AddInParam("Comment8", "");
            db.AddInParam("bQuality", "");
            db.AddInParam("InputNo", "");
            // The procedure reports the new type ID and an error text through output parameters
            // declared with size 1000, plus a return value; these are read back by name after the
            // call.
            db.AddOutParam("NewTypeID", DbType.String, 1000);
            db.AddOutParam("ErrMsg", DbType.String, 1000);
            db.AddReturnParam();
            db.ExecScalarByProc(strSQL);
            var newTypeID = db.GetOutParamValue<string>("NewTypeID");
            var errMsg = db.GetOutParamValue<string>("ErrMsg");//返回msg
            // Clears the procedure's parameters so that the follow-up select is sent with only
            // @storeNo attached.
            db.ClearParam();
            // The new row is located by its code, not by the NewTypeID output.
            string qStr = "SELECT * FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo", rtnStore?.storeNo);
            var mDataRow = db.GetDataRow(qStr);
            if (mDataRow == null)
            {
                return null;
            }

            // storeID is written only when a store exists. With a null store the method returns
            // null even if a row was read.
            if (rtnStore != null)
            {
                rtnStore.storeID = mDataRow["Rec"].ToString();
            }
            return rtnStore;
        }

        /// <summary>
        /// 删除失效的关系
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            // Removes this shop's relation rows whose ErpBtypeID matches no btype Rec, found by a
            // left join where b.rec is null. shopId is an int and is formatted into the text.
            string sql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join btype b on b.rec=qc.ErpBtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 通过brec  获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            // Only leaf rows (sonnum=0) are returned, and sonnum is read into soncount, so any row
            // returned has Soncount 0. A Brec that belongs to a parent row gives null.
            db.AddInParam("brec", brec);
            string sql = @"select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec from btype where rec=@brec and sonnum=0";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 根据btypeid  获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            // Unlike the Brec lookup, this one has no leaf filter and reads the soncount column,
            // so a parent row can be returned with its child count.
            string sql = @"select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec from btype where typeid=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 根据父类型获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Delegates with onlyType false, so both leaf and parent rows are returned.
            return GetBtypeInfoListByParID(db, parid, false);
        }
        /// <summary>
        /// Lists non-deleted client rows (isclient=1) directly under parid. With onlyType true,
        /// only rows whose Soncount is above 0 are kept.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            // When parid is "00000" the query also requires parid not equal to 'root'; any other
            // parid uses the plain equality filter.
            if (parid != "00000")
            {
                sql = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,Soncount,ParID,rec as Brec from btype where isclient=1 and  deleted=0 and parid=@parid";
            }
            else
            {
                sql = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,Soncount,ParID,rec as Brec from btype where isclient=1 and  deleted=0 and parid=@parid and parid!='root'";
            }
            // The extra condition is appended after the parid filter, so it combines with AND in
            // either branch.
            if (onlyType) { sql += " and Soncount>0 "; }
            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        /// 获取客户/供应商管理页面显示 分页信息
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
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Packs the page filters into the dictionary that the QueryPageParam overload reads.
            // No ErpNoQueryOperator or ParID key is added, so on this path ErpNo is always matched
            // with LIKE and there is no parent filter.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("ErpNo", ErpNo);
            dicWhere.Add("ErpName", ErpName);
            dicWhere.Add("RelationsType", RelationsType);

            var queryParam = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere,
            };

            // The overload writes the totals into queryParam, which is why rowCount is read from
            // it after the call.
            var relations = GetRaldalinCustomerRelations(db, queryParam);

            rowCount = queryParam.rowCount;
            return relations;
        }

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // The where text must be built before the select, because GetProductWhereByDcWhere
            // also registers on db the @ErpNo, @ErpName and @ParID parameters that the text refers
            // to.
            string whereSql = GetProductWhereByDcWhere(db, query.dicWhere);
            // Lists every leaf client btype row, related or not. The left join keeps unrelated
            // rows with null relation columns, and the shop ID sits in the ON clause so only this
            // shop's relations attach. The RelationsType clause from the dictionary then keeps
            // either related rows (qc.ID not null) or unrelated ones.
            string selectSql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.rec as ErpBtypeID,
                                b.usercode as ErpBtypeNo,
                                b.fullname as ErpBtypeName,
                                b.deleted as Deleted,
                                qc.CreateTime
                            from btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID={0}
                            where sonnum=0 and isclient=1 {1}", query.shopId, whereSql);
            // Wraps the query as derived table y for the paging helper, with y.ErpBtypeID passed
            // as its key column.
            db.AddSelect("(" + selectSql + ")y", "y.ErpBtypeID");

            db.PageSize = query.pageSize;

            // The page count and total rows come back as out values and are stored on query so
            // that callers of this overload can read them.
            var custData = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return custData.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 解析查询参数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Null or empty input yields an empty string, which the caller appends after its own
            // where clause without effect.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            string ErpNo = null, ErpNoQueryOperator = null, ErpName = null, RelationsType = null, ParID = null;
            var sqlWhere = new StringBuilder();

            // Blank values are ignored. For example, ErpNo "A01" with no operator becomes the
            // parameter "%A01%" and the clause b.usercode like @ErpNo. With an operator that
            // converts to Equal, it becomes b.usercode = @ErpNo.
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                if (dicWhere.TryGetValue("ErpNoQueryOperator", out ErpNoQueryOperator) && !string.IsNullOrWhiteSpace(ErpNoQueryOperator) && ErpNoQueryOperator.ToEnum(QueryOperator.Equal) == QueryOperator.Equal)
                {
                    db.AddInParam("ErpNo", ErpNo);
                    sqlWhere.Append(" and b.usercode = @ErpNo");
                }
                else
                {
                    db.AddInParam("ErpNo", "%" + ErpNo + "%");
                    sqlWhere.Append(" and b.usercode like @ErpNo");
                }
            }

            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sqlWhere.Append(" and b.fullname like @ErpName");
            }

            // RelationsType "1" keeps rows that have a relation and "2" keeps rows that have none;
            // any other value adds nothing. These clauses name the alias qc, so they only work
            // inside a query that joins the relation table as qc.
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1":
                        sqlWhere.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sqlWhere.Append(" and qc.ID is null");
                        break;
                    default:
                        break;
                }
            }

            // ParID is a prefix match. The value is sent as a parameter, but its length is written
            // into the SQL, so ParID "00012" gives left(b.parid,5)=@ParID and matches every parid
            // that starts with those five characters.
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                sqlWhere.Append($" and left(b.parid,{ParID.Length})=@ParID");
            }

            return sqlWhere.ToString();
        }

        /// <summary>
        /// 根据ERP客户编号获取客户关联信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpNo"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            // Looks up ERP customers by exact code together with their relation for the shop,
            // returning at most the first page of 10 rows.
            db.PageSize = 10;
            db.AddSelect("btype b LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID=" + shopId, "b.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("isclient=1");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.rec as ErpBtypeID,
                               b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";
            // Passes QueryOperator.Equal, so erpNo must match b.usercode as a whole value rather
            // than as a fragment.
            db.AddWhereByTextBox("b.usercode", erpNo, QueryOperator.Equal);
            var dt = db.GetResultToTable(1, out int rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 获取客户/供应商管理页面的三中状态的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinCustomerRelations> BasicDGList = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // Starts from the relation table and left-joins btype with the shop ID inside the ON
            // clause. The b.rec not null filter then drops both relations of other shops and
            // relations whose btype row is gone, leaving this shop's live relations.
            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN btype b on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.rec is not null");
            db.ColumnNames = @"b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpCustomerNo);
            db.AddWhereByTextBox("b.fullname", ErpCustomerName);
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 获取客户/供应商管理页面的待关联客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma list of reason codes. Split never returns an empty array, so
            // an empty ReasonType gives one empty entry and turns isShowAll on; a "0" in the list
            // does the same. For example, "1,3" builds only the new and deleted sections.
            string[] reasonTypes = ReasonType.Split(',');
            bool isShowAll = reasonTypes.Length == 0 || reasonTypes.Contains("0") || reasonTypes.Contains("");
            StringBuilder strSql = new StringBuilder();

            // Reason 1 (new): non-deleted leaf client rows with no relation and no failure record
            // for this shop. Rows with a duplicate code or name are not excluded here, so they can
            // also appear under reason 4.
            if (isShowAll || reasonTypes.Contains("1"))
            {
                strSql.AppendFormat(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0} 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0}
               -- left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                -- left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null AND b.isclient = 1
                -- and g1.usercode is null and g2.FullName is null
               ", shopID);
                strSql.AppendLine();
            }

            // Reason 2 (changed): related rows whose current full name, code, receivable total or
            // payable total differs from the copy stored in the relation. isnull makes a null
            // total compare as 0.
            if (isShowAll || reasonTypes.Contains("2"))
            {
                // Each section after the first is joined with UNION ALL. All sections return the
                // same fifteen columns in the same order, which the union requires; a column added
                // to one section must be added to all of them.
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0} 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
               -- left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
               -- left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null AND b.isclient = 1
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                -- and g1.usercode is null and g2.FullName is null ", shopID);
                strSql.AppendLine();
            }

            // Reason 3 (deleted): this shop's relations whose btype row is missing, no longer a
            // client, or deleted. The ERP fields come from the copy stored in the relation,
            // because the btype row may be gone.
            if (isShowAll || reasonTypes.Contains("3"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec AND b.isclient = 1 and b.deleted = 0 and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
                strSql.AppendLine();
            }

            // Reason 4 (duplicates): one row for each code shared by more than one non-deleted
            // leaf client, and one for each shared full name. The ID and the other text field come
            // from a TOP 1 subquery, and those subqueries do not apply the deleted, leaf or client
            // filters.
            if (isShowAll || reasonTypes.Contains("4"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.AppendFormat(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 AND b.isclient = 1 GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 AND b.isclient = 1 GROUP BY b.FullName HAVING count(1) > 1");
                strSql.AppendLine();
            }

            // Reason 5 (failed): every failure record of this shop, with current btype data from a
            // left join, so the row stays even when its btype row is gone.
            if (isShowAll || reasonTypes.Contains("5"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                5 as Reason,0 as EcShopStoreID,qpf.message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId 
                 where qpf.shopID={0}
                ", shopID);
                strSql.AppendLine();
            }

            List<RaldalinCustomerRelations> BasicDGList = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // The combined sections become derived table y. The text filters then apply to y's
            // columns, so they cover all reason types alike, and rows are ordered by Reason so
            // that lower reason codes come first.
            db.AddSelect(string.Format("({0}\r\n) y", strSql.ToString()), "y.ErpBtypeID");
            if (!String.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo);
            }
            if (!String.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName);
            }
            db.SortColumnNames = "y.Reason asc";
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 通过drec  获取部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="drec"></param>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            // Reads a department by Rec. There is no leaf or deleted filter, so parent and deleted
            // departments are returned too.
            string sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where rec=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// 根据DTypeID  获取部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            // Same column mapping as the Rec lookup, keyed by typeid instead.
            string sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where typeid=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// 根据父类型获取部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            // Lists non-deleted departments directly under parid, with the extra parid <> 'root'
            // test when parid is "00000".
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where deleted=0 and  parid=@parid";
            }
            else
            {
                sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where deleted=0 and parid=@parid and parid!='root'";
            }
            return db.GetEntityList<DtypeInfo>(sql);
        }

        /// <summary>
        /// 通过krec  获取仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            // Only leaf stock rows are returned, with sonnum read as soncount, so GetErpType's
            // Soncount check passes for any row found.
            db.AddInParam("krec", krec);
            string sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where rec=@krec and sonnum=0";

            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        ///  获取谷铭仓库对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="StorageId"></param>
        /// <returns></returns>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            // Maps a shop storage ID to an ERP stock row through one storage relation of the shop,
            // taken with TOP 1. No leaf or deleted filter is applied to the stock row.
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            string sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock 
                      where rec in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }
        /// <summary>
        /// 通过ktypeid  获取仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            // Stock lookup by typeid. Unlike the Krec lookup, it reads the soncount column and has
            // no leaf filter.
            db.AddInParam("ktypeid", ktypeid);
            string sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock where typeid=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// 根据仓库类型获取icNo和icName 和Rec
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                // Non-deleted stock rows directly under parid, with sonnum read as soncount. The
                // parid <> 'root' test is added when parid is "00000".
                sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where deleted=0 and parid=@parid";
            }
            else
            {
                sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where deleted=0 and parid=@parid  and parid!='root'";
            }

            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// 通过prec  获取产品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            // Product by Rec with no leaf or deleted filter; GetErpType checks only that a row
            // exists, not its child count.
            db.AddInParam("prec", prec);
            string sql = @"select typeid as ptypeid,usercode as pusercode,fullname as pfullname,soncount,parid,rec as prec from ptype where rec=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// 通过PTypeID  获取产品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            // Product by typeid, with the same columns as the Rec lookup.
            db.AddInParam("ptypeid", ptypeid);
            string sql = @"select typeid as Ptypeid,usercode as Pusercode,fullname as Pfullname,soncount,parid,rec as Prec from Ptype where typeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// 根据父类型名称获取产品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            // Delegates with onlyType false.
            return GetPtypeInfoListByParID(db, parid, false);
        }
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // Non-deleted products directly under parid. When parid is "00000", rows with parid
            // '0' are excluded, not 'root' as in the other entity lists. With onlyType true, only
            // rows with Soncount above 0 are kept.
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,Soncount,ParID,rec as Prec from ptype where deleted=0 and parid=@parid";
            }
            else
            {
                sql = "select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,Soncount,ParID,rec as Prec from ptype where deleted=0 and parid=@parid and parid!='0'";
            }
            if (onlyType) { sql += " and Soncount>0"; }
            return db.GetEntityList<PtypeInfo>(sql);
        }

        public override List<PTypeCategory> GetPTypeCategory(IDataBase db)
        {
            // Returns each non-deleted product row that has children (sonnum>0), except typeId
            // "00000", joined to its parent when that parent is also such a row. A category whose
            // parent is "00000", or is not a group, gets empty parent fields: the left join finds
            // nothing and ISNULL turns the nulls into ''.
            string sql = @"select 
                            p.typeid as CategoryId,
                            p.usercode as  CategoryCode,
                            p.fullname as CategoryName,
                            ISNULL(p1.typeid,'') as ParentId,
                            ISNULL(p1.usercode,'') as ParentCode,
                            ISNULL(p1.fullname,'') as ParentName,
                            p.leveal as [Level]
                        from ptype p 
                        left join (
	                        select typeid,usercode,fullname from ptype where deleted=0 and typeId!='00000' and sonnum>0
                        ) p1 on p1.typeid=p.ParId
                        where p.deleted=0 and p.typeId!='00000' and p.sonnum>0
                        ";

            return db.GetEntityList<PTypeCategory>(sql);
        }

        /// <summary>
        /// 删除 失效的关联表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            // Deletes this shop's employee relations whose ErpEtypeID matches no Employee Rec.
            string sql = @"delete RaldalinEmployeeRelations where ID in 
                                         (select qc.ID from RaldalinEmployeeRelations qc 
                                         left join Employee b on b.rec=qc.ErpEtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取员工关联分页信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="ErpEmployeeName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinEmployeeRelations> BasicDGList = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            // Lists every non-deleted leaf employee, left-joined to this shop's relations.
            // RelationsType "1" keeps related employees, "2" keeps unrelated ones, and any other
            // value keeps both.
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeRelations qc on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID, "b.rec");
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
            db.ColumnNames = @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.rec as ErpEtypeID,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName);
            }
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// 获取谷铭员工对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            // Maps a shop employee ID to an ERP employee through one relation row. The employee
            // row is returned without leaf or deleted filtering, with its Department column as
            // DtypeID.
            string sql = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as Erec,Department as DtypeID 
                from Employee where
                rec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 批量获取客户经理信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="EmployeeIdList"></param>
        /// <returns></returns>
        public override List<EtypeInfo> GetErpEtypeByEcShopEmployeeIdList(IDataBase db, int shopID, List<string> EmployeeIdList)
        {
            // Resolves many shop employee IDs in one query. EcShopEmployeeID is returned with each
            // row so callers can pair results with inputs. IDs without a relation are absent from
            // the result, and an employee related under several IDs appears once per ID.
            string sql = string.Format(@"
                select raldalin.EcShopEmployeeID,typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as Erec,Department as DtypeID 
                from Employee e
                inner join RaldalinEmployeeRelations raldalin on raldalin.shopID={0} and e.rec=raldalin.ErpEtypeID
                where raldalin.EcShopEmployeeID in ({1})", shopID,EmployeeIdList.ToJoinSqlString());
            return db.GetDataTable(sql).ToEntitiyList<EtypeInfo>();
        }

        /// <summary>
        /// 通过商城的员工编号 获取谷铭员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erPEmployeeNo"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeNo(IDataBase db, int shopID, string ecEmpNo)
        {
            // Looks up by the shop employee number instead of the ID and returns only a
            // non-deleted leaf employee. The department code and name come from a left join and
            // are null when the Department column matches no department.
            string sql = @"select 
                                e.typeid as etypeid,
                                e.usercode as eusercode,
                                e.fullname as efullname,
                                e.sonnum as soncount,
                                e.parid,
                                e.rec as erec,
                                d.typeid as DtypeId,
	                            d.usercode as DUserCode,
	                            d.FullName as DFullName
                            from employee e
                            left join Department d on e.Department=d.typeid
                            where e.sonnum=0 and e.deleted=0 and e.rec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeNo=@EcShopEmployeeNo and shopID=@shopID )";
            db.AddInParam("EcShopEmployeeNo", ecEmpNo);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 获取已关联员工 分页的
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="ErpEmployeeName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinEmployeeRelations> BasicDGList = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            // Same pattern as GetCustomerCan: the shop ID in the ON clause plus the b.rec not null
            // filter keep only this shop's relations whose employee row still exists.
            db.AddSelect("RaldalinEmployeeRelations qc LEFT JOIN employee b on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID, "qc.ErpEtypeID");
            db.AddFilter("b.rec is not null");
            db.ColumnNames = @"b.rec as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpEmployeeNo);
            db.AddWhereByTextBox("b.fullname", ErpEmployeeName);
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        ///获取待关联的员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="ErpEmployeeName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Uses the same reason-code handling as the customer version. Here reasons 1 and 2
            // also exclude employees whose code or name is shared by another non-deleted leaf
            // employee (the g1 and g2 joins), so such employees appear under reason 4 instead.
            string[] reasonTypes = ReasonType.Split(',');
            bool isShowAll = reasonTypes.Length == 0 || reasonTypes.Contains("0") || reasonTypes.Contains("");
            StringBuilder strSql = new StringBuilder();
            if (isShowAll || reasonTypes.Contains("1"))
            {
                // Each section yields six columns in this order: ID, code, name, Reason, shop
                // employee ID and message. Every later section must keep that order for the union.
                strSql.AppendFormat(@" select b.rec as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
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
            if (isShowAll || reasonTypes.Contains("2"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.AppendFormat(@" 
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
            if (isShowAll || reasonTypes.Contains("3"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                // Reason 3 lists this shop's relations whose employee row no longer exists. Unlike
                // the customer version it does not test deleted, so a relation to a deleted
                // employee is not listed here.
                strSql.AppendFormat(@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employee b on qc.ErpEtypeID = b.rec and qc.shopID ={0} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpEtypeID is null and qc.shopID ={0}", shopID);
            }
            if (isShowAll || reasonTypes.Contains("4"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                // Appended without formatting since it has no shop placeholder. The duplicate
                // groups are computed over all non-deleted leaf employees, whatever the shop.
                strSql.Append(@" 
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
            if (isShowAll || reasonTypes.Contains("5"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.UserCode as ErpEtypeNo,b.fullname as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Employee b on qpf.ErpEtypeID=b.rec
                 where  qpf.shopID={0} 
                ", shopID);
            }
            // When no known code was given, for example ReasonType "7", no section is built and
            // the method returns null with rowCount 0 instead of querying.
            if (string.IsNullOrEmpty(strSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinEmployeeRelations> BasicDGList = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", strSql.ToString()), "y.ErpEtypeID");
            // Keeps only entries made entirely of digits, so "1, 2" yields "1" because " 2"
            // contains a space. When ReasonType is not exactly "0", the result becomes an extra
            // Reason IN filter. For "0,1", every section is built, but the filter Reason in (0,1)
            // leaves only reason 1 rows.
            string reasonFilter = string.Join(",", reasonTypes.Where(r => r.Length > 0 && r.All(char.IsDigit)));
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType) && reasonFilter.Length > 0)
            {
                db.AddFilter("y.Reason in (" + reasonFilter + ")");
            }
            // Unlike GetCustomerCanNot and GetSupplierCanNot, the text filters here are added even
            // when their values are empty.
            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName);
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// 通过erec  获取员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpEtid"></param>
        /// <returns></returns>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // Only leaf employees (e.sonnum=0) are returned, whether deleted or not. sonnum is
            // read as soncount, and the department is joined by typeid for its ID, code and name.
            db.AddInParam("erec", erec);
            string sql = @"select 
	                        e.typeid as etypeid,
	                        e.usercode as eusercode,
	                        e.fullname as efullname,
	                        e.sonnum as soncount,
	                        e.parid,
	                        e.rec as erec,
	                        d.typeid as DtypeId,
	                        d.usercode as DUserCode,
	                        d.FullName as DFullName
                        from employee e 
                        left join Department d on e.Department=d.typeid
                        where e.rec=@erec and e.sonnum=0";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 通过eusercode  获取员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpEtid"></param>
        /// <returns></returns>
        public override EtypeInfo GetEmployeeInfoByEUserCode(IDataBase db, string eusercode)
        {
            // Finds a non-deleted leaf employee by exact code, with the same columns and
            // department join as the Erec lookup.
            db.AddInParam("usercode", eusercode);
            string sql = @"select 
                                e.typeid as etypeid,
                                e.usercode as eusercode,
                                e.fullname as efullname,
                                e.sonnum as soncount,
                                e.parid,
                                e.rec as erec,
                                d.typeid as DtypeId,
	                            d.usercode as DUserCode,
	                            d.FullName as DFullName
                            from employee e
                            left join Department d on e.Department=d.typeid
                            where e.sonnum=0 and e.deleted=0 and e.UserCode=@usercode";

            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 通过EtypeId  获取员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpEtid"></param>
        /// <returns></returns>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            // Employee by typeid, without department data and without leaf or deleted filters;
            // soncount here is the table's own column.
            db.AddInParam("etypeid", etypeid);
            string sql = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec  from employee where typeid=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 根据部门ID获取业务员列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // Non-deleted employees directly under parid, with the parid <> 'root' test added when
            // parid is "00000".
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec " +
                               "from employee where deleted=0 and parid=@parid";
            }
            else
            {
                sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec " +
                               "from employee where deleted=0 and parid=@parid and  parid!='root'";
            }
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// 通过SrecID  获取供应商信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="SrecID"></param>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        /// <summary>
        /// 通过STypeId  获取供应商信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string parid)
        {
            return null;
        }

        /// <summary>
        /// 根据父类型获取供应商类型信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }

        /// <summary>
        /// 删除 失效的关联表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            // Same removal as for customer relations, applied to this shop's supplier relations
            // whose btype Rec no longer exists.
            string sql = @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.rec=qc.ErpBtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);

        }

        /// <summary>
        ///  获取谷铭供应商对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            // Maps a shop supplier ID to a btype row through one supplier relation, taken with TOP
            // 1. No isClient, leaf or deleted filter is applied to the btype row.
            string sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec 
                from btype where
                rec in (select top(1) ErpBtypeID from  RaldalinSupplierRelations where EcShopSupplierID =@supplierId and shopID=@shopID ); ";
            db.AddInParam("supplierId", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 获取客户/供应商管理页面 已管理的供应商分页
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pattern"></param>
        /// <param name="RelationsType"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinSupplierRelations> BasicDGList = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            // Lists non-deleted leaf btype rows with isClient=0 together with their relation for
            // this shop. RelationsType "1" or "2" narrows the list to related or unrelated rows.
            db.AddSelect("btype b LEFT JOIN RaldalinSupplierRelations qc on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID, "b.rec");
            db.AddFilter("b.deleted=0");
            db.AddFilter("b.sonnum=0");
            db.AddFilter("b.isClient=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.rec as ErpBtypeID,
b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName);
            }
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// 获取客户/供应商管理页面 可操作的供应商分页
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpSupplierNo"></param>
        /// <param name="ErpSupplierName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinSupplierRelations> BasicDGList = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            // Same as GetCustomerCan but over supplier relations. The shop ID in the ON clause
            // together with b.rec not null leaves this shop's relations whose btype row exists,
            // with no isClient test.
            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN btype b on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.rec is not null");
            db.ColumnNames = @"b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpSupplierNo);
            db.AddWhereByTextBox("b.fullname", ErpSupplierName);
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        ///获取客户/供应商管理页面的三中状态的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpSupplierNo"></param>
        /// <param name="ErpSupplierName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Supplier counterpart of the reason lists, restricted to btype rows with isClient=0.
            // Like the employee version, it keeps codes and names duplicated among suppliers out
            // of reasons 1 and 2, and it returns null when no section is built.
            string[] reasonTypes = ReasonType.Split(',');
            bool isShowAll = reasonTypes.Length == 0 || reasonTypes.Contains("0") || reasonTypes.Contains("");
            StringBuilder strSql = new StringBuilder();
            if (isShowAll || reasonTypes.Contains("1"))
            {
                strSql.AppendFormat(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                 b.ARTotal as YsTotal , b.APTotal as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and b.isClient=0
                and g1.usercode is null and g2.FullName is null
               ", shopID);
            }
            if (isShowAll || reasonTypes.Contains("2"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                 b.ARTotal as YsTotal , b.APTotal as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and b.isClient=0 
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and g1.usercode is null and g2.fullname is null", shopID);
            }
            if (isShowAll || reasonTypes.Contains("3"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                // Reason 3: the join requires isClient=0, so a relation whose btype row still
                // exists but is now a client is also listed as deleted. The mobile, address and
                // remark columns come from b and are therefore null in these rows.
                strSql.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec and qc.shopID ={0} and b.isClient=0 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId 
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            if (isShowAll || reasonTypes.Contains("4"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.Append(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message,''  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and b.isClient=0  GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message,''  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and b.isClient=0  GROUP BY b.FullName HAVING count(1) > 1");
            }
            if (isShowAll || reasonTypes.Contains("5"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                // Reason 5 tests b.isClient=0 after a left join, so a failure record whose btype
                // row no longer exists has a null isClient and is not listed.
                strSql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId 
                 where  b.isClient=0  and qpf.shopID={0} 
                ", shopID);
            }

            if (string.IsNullOrEmpty(strSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinSupplierRelations> BasicDGList = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", strSql.ToString()), "y.ErpBtypeID");
            // Same digit-only reason filter as the employee version; for example, "2,4" adds
            // y.Reason in (2,4).
            string reasonFilter = string.Join(",", reasonTypes.Where(r => r.Length > 0 && r.All(char.IsDigit)));
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType) && reasonFilter.Length > 0)
            {
                db.AddFilter("y.Reason in (" + reasonFilter + ")");
            }
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName);
            }
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// 获取客户/供应商管理页面 已管理的业务员分页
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
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinEmployeeSalesManRelations> BasicDGList = new List<RaldalinEmployeeSalesManRelations>();
            db.PageSize = pageSize;
            // Employee list for the salesman relation table, using the same filters as
            // GetRaldalinEmployeeRelations.
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeSalesManRelations qc on b.Rec=qc.ErpEtypeID and qc.shopID=" + shopID, "b.rec");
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
            db.ColumnNames = @"qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.rec as ErpEtypeID,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName);
            }
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeSalesManRelations>();
        }

        /// <summary>
        ///  获取谷铭ERP业务员对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="SalesManId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            // Maps a shop salesman ID to an ERP employee through one salesman relation, with
            // sonnum read as Soncount and no leaf or deleted filter.
            string sql = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as Soncount,parid,rec as Erec,Department as DtypeID
                from Employee where
                rec in (select top(1) ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 批量获取ERP业务员对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="SalesManIdList"></param>
        /// <returns></returns>
        public override List<EtypeInfo> GetErpEtypeByEcShopSalesManIdList(IDataBase db, int shopID, List<string> SalesManIdList)
        {
            // Batch form of the salesman lookup. EcShopSalesManID is returned under the name
            // EcShopEmployeeID, so the rows map onto the same EtypeInfo property as the employee
            // batch lookup.
            string sql = string.Format(@"
                select raldalin.EcShopSalesManID as EcShopEmployeeID,typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as Soncount,parid,rec as Erec,Department as DtypeID
                from Employee e 
                inner join RaldalinEmployeeSalesManRelations raldalin on shopID={0} and raldalin.ErpEtypeID=e.rec
                where raldalin.EcShopSalesManID in ({1}); ", shopID, SalesManIdList.ToJoinSqlString());
            return db.GetDataTable(sql).ToEntitiyList<EtypeInfo>();
        }

        /// <summary>
        /// 获取WMS可调拨的全部仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            // Reads the shop's storage relations for the given shop storage IDs together with
            // their stock rows. The where clause repeats a.ErpStorageID=k.rec, so relations whose
            // stock row is gone are dropped and the left join acts as an inner join. The shop ID
            // is written into the text as a quoted literal.
            string shopIds = kids.ToJoinSqlString();//全部的仓库
            string strSql = string.Format(@"select 
                                k.rec as ErpStorageID,
                                k.FullName as ErpStorageName,
                                k.UserCode as ErpStorageNo,
                                a.EcShopStorageID,
                                a.EcShopStorageName,
                                a.EcShopStorageNo,
                                k.typeid as ERPType
                            from RaldalinStorageRelations  a
                            left join stock k on a.ErpStorageID=k.rec and shopID='{0}'
                            where a.ErpStorageID=k.rec and
                            EcShopStorageID in({1}) and shopID='{2}'", cfg.shopID, shopIds, cfg.shopID);
            return db.GetEntityList<RaldalinStorageRelations>(strSql);
        }

        /// <summary>
        /// 获取业务员维护的客户
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam param)
        {
            int shopId = param.shopId;
            // Chains four tables: customer to its relation for the shop, customer to its salesman
            // (Employee typeId equal to btype etypeid), and that employee to its salesman relation
            // for the same shop. All joins are inner, so a customer missing any link is left out.
            // Only non-deleted leaf btype rows count.
            string strSql = string.Format(@"select qcr.EcShopStoreID,qcr.EcShopStoreNo,qcr.EcShopStoreName,
                                qesr.EcShopSalesManID AS EcShopEmployeeID,qesr.EcShopSalesManNo AS EcShopEmployeeNo,qesr.EcShopSalesManName AS EcShopEmployeeName,
                                b.rec as ErpBtypeID,b.UserCode as ErpBtypeNo,b.FullName as ErpBtypeName,
                                e.rec as ErpEtypeId,e.UserCode as ErpEtypeNo,e.FullName AS ErpEtypeName  
                                FROM  Btype b 
                                INNER JOIN RaldalinCustomerRelations qcr ON qcr.ErpBtypeID=b.Rec AND qcr.shopId={0}
                                INNER JOIN Employee e ON e.typeId=b.etypeid
                                INNER JOIN RaldalinEmployeeSalesManRelations qesr ON qesr.ErpEtypeID=e.Rec AND qesr.shopId={1}
                                WHERE b.deleted=0 AND b.sonnum=0  
                                ", shopId, shopId);
            db.PageSize = param.pageSize;
            // Paged as derived table a with a.ErpEtypeId as the key column. The page count and row
            // count come back from the helper and are copied into the PageResult together with the
            // requested page size.
            db.AddSelect("( " + strSql + ") a", "a.ErpEtypeId");

            int rowCount = 0;
            int pageCount = 0;
            var custsData = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<RaldalinCustomerSalesManRelationUploadLog>>()
            {
                data = custsData.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),
                pageCount = pageCount,
                pageSize = param.pageSize,
                rowCount = rowCount
            };



        }

        /// <summary>
        /// 获取订单表头的自定义字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public override List<CustomFieldData> GetCustomFieldDataHeader(IDataBase db, string billType)
        {
            // A fixed list that does not depend on db or billType: ten header fields numbered 01,
            // 02, 04, 05 and 08 to 13, each with its own label.
            return new List<CustomFieldData>() {
                    new CustomFieldData(){ DataField="userdefined01",Label="自定义字段1" },
                    new CustomFieldData(){  DataField="userdefined02",Label="自定义字段2" },
                    new CustomFieldData(){  DataField="userdefined04",Label="自定义字段4" },
                    new CustomFieldData(){  DataField="userdefined05",Label="自定义字段5" },
                    new CustomFieldData(){  DataField="userdefined08",Label="自定义字段8" },
                    new CustomFieldData(){  DataField="userdefined09",Label="自定义字段9" },
                    new CustomFieldData(){  DataField="userdefined10",Label="自定义字段10" },
                    new CustomFieldData(){  DataField="userdefined11",Label="自定义字段11" },
                    new CustomFieldData(){  DataField="userdefined12",Label="自定义字段12" },
                    new CustomFieldData(){  DataField="userdefined13",Label="自定义字段13" },
                };
        }

        /// <summary>
        /// 获取订单表体的自定义字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public override List<CustomFieldData> GetCustomFieldDataBody(IDataBase db, string billType)
        {
            // Also fixed and independent of db and billType: the ten body fields freedom01 to
            // freedom10.
            return new List<CustomFieldData>() {
                    new CustomFieldData(){ DataField="freedom01",Label="自由项1" },
                    new CustomFieldData(){  DataField="freedom02",Label="自由项2" },
                    new CustomFieldData(){  DataField="freedom03",Label="自由项3" },
                    new CustomFieldData(){  DataField="freedom04",Label="自由项4" },
                    new CustomFieldData(){  DataField="freedom05",Label="自由项5" },
                    new CustomFieldData(){  DataField="freedom06",Label="自由项6" },
                    new CustomFieldData(){  DataField="freedom07",Label="自由项7" },
                    new CustomFieldData(){  DataField="freedom08",Label="自由项8" },
                    new CustomFieldData(){  DataField="freedom09",Label="自由项9" },
                    new CustomFieldData(){  DataField="freedom10",Label="自由项10" },
                };
        }

        /// <summary>
        /// 根据商城仓库编号获取 ERP 和 Ec 仓库自定义字关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="storagNo"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcStoragNo(IDataBase db, int shopId, List<string> storagNo)
        {
            string strNos = storagNo.ToJoinSqlString();
            // Finds storage relations by shop storage number for one shop and adds the ERP stock
            // typeid as ERPType. The inner join drops relations whose stock row no longer exists.
            string strSql = string.Format(@"select a.*,b.typeId as ERPType
                            from RaldalinStorageRelations a inner join Stock b on a.ErpStorageID=b.Rec where EcShopStorageNo in({0}) and shopID='{1}'", strNos, shopId);
            return db.GetEntityList<RaldalinStorageRelations>(strSql);
        }

        /// <summary>
        /// 通过Usercode 仓库编号获取谷铭的仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="usercode"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoByUserCode(IDataBase db, List<string> userCode)
        {
            // Returns leaf stock rows whose code is in the list, which ToJoinSqlString writes into
            // the IN clause; deleted rows are not filtered out.
            string sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where UserCode in (" + userCode.ToJoinSqlString() + ") and sonnum=0";

            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// 获取自定义字段配置列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billType">单据类型 151 销售订单；11 销售单</param>
        /// <returns></returns>
        public override List<CustomFieldData> GetCustomFieldData(IDataBase db, string billType)
        {
            List<CustomFieldData> result = new List<CustomFieldData>();
            db.AddInParam("vchtype", billType);
            // Reads visible, non-system title rows of the bill type whose titlename begins with
            // the custom-field prefix. titlename becomes DataField and FieldNameo becomes the
            // label.
            var dts = db.GetEntityList<CustomFieldData>(@"select titlename as DataField,FieldNameo as Label from t_jxc_vchtitle where vchtype=@vchtype and visible=1 and IsSystem=0 and titlename like '自定义字段%'");
            // Null or empty results are returned unchanged, so callers get null or an empty list
            // rather than a normalized one.
            if (dts == null||dts.Count==0)
            {
                return dts;
            }
            foreach (var m in dts)
            {
                // A blank label falls back to the original titlename before DataField is
                // rewritten. The field name is then reduced to its number and padded to two
                // digits: "自定义字段3" gives "UserDefined03", and "自定义字段12" gives "UserDefined12".
                m.Label = m.Label.IsNullOrEmpty() ? m.DataField : m.Label;
                m.DataField = m.DataField.Replace("自定义字段", "");
                m.DataField = "UserDefined" + (m.DataField.ToInt32IfNullOrEmpty(0) < 10 ? "0" + m.DataField : m.DataField);
            }
            return dts;
        }
        /// <summary>
        /// 获取客户关联
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userNo"></param>
        /// <returns></returns>
        public override RaldalinCustomerRelations GetRaldalinCustomerRelations(IDataBase db, int shopId, string userNo)
        {
            // Looks for a btype row related to the given shop number as either a customer or a
            // supplier of this shop; isnull prefers the customer relation's values when both
            // exist. ErpBtypeID is filled from typeId here, whereas the paged queries fill it from
            // rec.
            string sql = $@"select isnull(qc.ID,su.ID) as ID,isnull(qc.EcShopStoreID,su.EcShopSupplierID) as EcShopStoreID,isnull(qc.EcShopStoreNo,su.EcShopSupplierNo) as EcShopStoreNo,isnull(qc.EcShopStoreName,su.EcShopSupplierName) as EcShopStoreName,isnull(qc.CreateTime,su.CreateTime) as CreateTime 
                   ,b.typeId as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.SettleBtypeId as ErpBtypeId2 from btype b 
                   LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID={shopId} 
                   LEFT JOIN RaldalinSupplierRelations su on b.rec=su.ErpBtypeID and su.shopID={shopId} 
                   where (qc.ecshopstoreno=@EcShopStoreNo or su.EcShopSupplierNo=@EcShopStoreNo)";
            db.AddInParam("EcShopStoreNo", userNo);
            // userNo is passed as a parameter, while shopId is written into the text; ToEntity
            // builds the result from the returned table.
            return db.GetDataTable(sql).ToEntity<RaldalinCustomerRelations>();
        }
        public override BtypeInfo GetErpBtypeByEcShopUserNo(IDataBase db, int shopID, string userNo)
        {
            // Looks up the customer by ERP code alone, not through a relation; the shopID argument
            // is not used in the query. SettleBtypeId is returned as BtypeID2.
            string sql = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,parid,rec as Brec,SettleBtypeId as BtypeID2 from btype where UserCode=@userNo";
            db.AddInParam("userNo", userNo);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// 获取支持的订单类型 
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<CustomFieldData> GetBillCustomBillTypes(IDataBase db)
        {
            // Fixed list of the two supported bill types, 11 and 151, with their labels.
            return new List<CustomFieldData>() {
                new CustomFieldData(){ DataField="11",Label="销售单"}
                ,new CustomFieldData(){ DataField="151",Label="销售订单"}
            };
        }

        /// <summary>
        /// 系统级：启用含税基准可用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override string GetErpPriceBenchmark(IDataBase db, int shopId)
        {
            // Reads BillPriceCalcMode from the system settings table; ISNULL turns a null SubValue
            // into 0. Any non-zero value, for example 1, returns the tax-inclusive unit price
            // label, and 0 returns the tax-exclusive one.
            int BillPriceCalcModel = db.GetInt32("select ISNULL(SubValue,0) SubValue from T_GBL_SysDataCW  WHERE subname = 'BillPriceCalcMode'");
            if (BillPriceCalcModel != 0)
            {
                return "含税单价";
            }
            return "不含税单价";
        }
    }
}
