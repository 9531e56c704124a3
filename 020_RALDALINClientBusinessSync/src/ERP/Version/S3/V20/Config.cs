/*
 * Implements the lookups and relation maintenance for one ERP database schema used by the shop
 * synchronisation client. It reads goods categories, warehouses, stock classes, customers and
 * suppliers, employees and departments by internal id, type id or parent. It also maintains the
 * tables that link shop-side stores, suppliers, employees, salesmen and storages to those ERP
 * rows. Most methods take an IDataBase and either bind named parameters with AddInParam before
 * running one statement, or stage a paged query with AddSelect, AddFilter, ColumnNames and
 * PageSize before GetResultToTable. GetErpType assembles a shop's default document settings from
 * the single-row lookups. For orders, GetErpBtypeByEcShopUserId resolves the buyer through the
 * customer relation table; when no link exists, GetBtypeInfo matches or creates a customer
 * (InsertBType, fed by GetShopBTypeInfo's remote call), saves the link and reads it back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.CustomField;
using APIResult = RALDALIN.Client.Model.APIResult;
using RaldalinServiceAPI = RALDALIN.SDK.RaldalinServiceAPI;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    /// Holds no fields of its own; every method works through the IDataBase it is given, so
    /// parameters and query settings a method stages on that object belong to the statement it runs
    /// next.
    /// </summary>
    public class Config : Interface.IConfig
    {
        /// <summary>
        /// Connects to the master database on the given server and reads the active entries of
        /// FxMasterDB's account list, turning each row into a ZTModel whose ZT is the database name
        /// and whose ZTName is the account name.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            var db = MyDBHelper.DataBaseHelper.GetDataBase(MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string sql = "select DBName,ACode,AName from FxMasterDB.dbo.FMD_AccountList where Actived = 1";
            var dt = db.GetDataTable(sql);
            List<ZTModel> list = new List<ZTModel>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                ZTModel lm = new ZTModel();
                lm.ZT = row["DBName"].ToString();
                lm.ZTName = row["AName"].ToString();
                // A blank account name falls back to the database name. For example, a row with
                // DBName "A1" and an empty AName yields ZT "A1" and ZTName "A1", so the list never
                // shows an empty label.
                if (string.IsNullOrEmpty(lm.ZTName))
                {
                    lm.ZTName = lm.ZT;
                }
                list.Add(lm);
            }

            return list;
        }

        /// <summary>
        /// 根据编号获取品牌信息
        /// </summary>
        /// <param name="ptypeid">ptypeid</param>
        /// <returns>Ptype对象</returns>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            // The parameter is bound before the query that refers to @ptypeid. The columns are
            // aliased to PtypeInfo property names (sonnum as soncount, pid as Prec) so GetEntity
            // can fill the object by column name.
            db.AddInParam("ptypeid", ptypeid);
            string sql = @"select typeid as Ptypeid,usercode as Pusercode,fullname as Pfullname,sonnum as soncount,parid,pid as Prec from Bas_Ptype where typeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// 根据rec编号获取品牌信息
        /// </summary>
        /// <param name="prec">品牌rec</param>
        /// <returns>Ptype对象</returns>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            // Same shape as the type-id lookup but keyed on the internal pid. This variant reads
            // the soncount column rather than sonnum for the child count. GetErpType uses it to
            // resolve the configured delivery-fee product.
            db.AddInParam("prec", prec);
            string sql = @"select typeid as ptypeid,usercode as pusercode,fullname as pfullname,soncount,parid,pid as prec from Bas_ptype where pid=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// 根据父品牌编号获取子品牌集
        /// </summary>
        /// <param name="parid">父id值</param>
        /// <returns>PtypeInfo集合</returns>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            // Delegates with onlyType false, so every non-deleted child of the parent is returned
            // whether or not it has children of its own.
            return GetPtypeInfoListByParID(db, parid, false);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid,bool onlyType)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            // The root key "00000" gets an extra parid!='0' condition, while any other key uses
            // only the plain parent match. Both queries return non-deleted rows only.
            if (parid != "00000")
                sql = @"select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,pid as Prec from Bas_ptype where deleted=0 and parid=@parid";
            else
                sql = @"select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,pid as Prec from Bas_ptype where deleted=0 and parid=@parid and parid!='0'";

            // With onlyType set, children without sub-items (sonnum 0) are dropped. For example, a
            // parent with one leaf child and one branch child returns only the branch.
            if (onlyType)
            {
                sql += " and sonnum>0";
            }

            return db.GetEntityList<PtypeInfo>(sql);
        }

        /// <summary>
        /// 获取仓库信息
        /// </summary>
        /// <param name="ktypeid">ktypeid</param>
        /// <returns>Ktype对象</returns>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            // Resolves a warehouse by type id only as a leaf (sonnum=0), and only when it joins to
            // a stock class row and a cargo row. Because both joins are inner, a warehouse missing
            // either target returns nothing.
            string sql = @"select b.typeid as ktypeid,b.usercode as kusercode,b.fullname as kfullname,b.sonnum as soncount,b.parid,b.kid as Krec,s.SID,s.TypeId as StypeId,s.UserCode as StypeNo,s.FullName as StypeName,car.CargoId from bas_stock b inner join Bas_SType s on s.SID=b.SID inner join Bas_CargoType car on car.KID=b.KID where b.typeid=@ktypeid and b.sonnum=0";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// 根据编码获取仓库信息
        /// </summary>
        /// <param name="userCode">仓库编码集合</param>
        /// <returns>Ktype对象集合</returns>
        public override List<KtypeInfo> GetKtypeInfoByUserCode(IDataBase db, List<string> userCode)
        {
            // ToJoinSqlString expands the code list into an SQL IN list. The result holds every
            // leaf warehouse whose usercode is listed, with the same stock-class and cargo joins
            // as the single-warehouse lookup.
            string sql = $@"select b.typeid as ktypeid,b.usercode as kusercode,b.fullname as kfullname,b.sonnum as soncount,b.parid,b.kid as Krec,s.SID,s.TypeId as StypeId,s.UserCode as StypeNo,s.FullName as StypeName,car.CargoId from bas_stock b inner join Bas_SType s on s.SID=b.SID inner join Bas_CargoType car on car.KID=b.KID where b.UserCode in ({userCode.ToJoinSqlString()}) and b.sonnum=0";
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// 根据父类编号获取子类集
        /// </summary>
        /// <param name="parid">父id信息</param>
        /// <returns>StypeInfo集合</returns>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            // As with the other tree lookups, the root key "00000" adds a parid!='root' condition;
            // any other parent matches directly. Deleted stock classes are excluded either way.
            if (parid != "00000")
                sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,sid as Srec FROM Bas_SType where deleted=0 and  parid=@parid";
            else
                sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,sid as Srec FROM Bas_SType where deleted=0 and parid=@parid and parid!='root'";
            return db.GetEntityList<StypeInfo>(sql);
        }

        /// <summary>
        /// 根据StypeID获取类目信息
        /// </summary>
        /// <param name="stypeid"></param>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            db.AddInParam("stypeid", stypeid);
            // Looks a stock class up by its type id without a deleted filter, so a removed class
            // can still be resolved from older settings.
            string sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,sid as Srec FROM Bas_SType where typeid=@stypeid";
            return db.GetEntity<StypeInfo>(sql);
        }

        /// <summary>
        /// 根据Srec获取类目信息
        /// </summary>
        /// <param name="srec">srec</param>
        /// <returns>Styp对象</returns>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            db.AddInParam("srec", srec);
            // Keyed on the internal sid. This variant reads the soncount column, where the type-id
            // lookup reads sonnum; GetErpType uses it when the warehouse has no stock class of its
            // own.
            string sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,soncount,parid,sid as Srec FROM bas_stype where sid=@srec";
            return db.GetEntity<StypeInfo>(sql);
        }

        /// <summary>
        /// 根据前台站点配置的ERP类型信息，获取单据需要录入的单据依赖关系信息
        /// </summary>
        /// <param name="cfg">QCT站点配置信息</param>
        /// <returns>RaldalinConfigErp对象</returns>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            // Any exception thrown inside, for instance when a lookup finds nothing and a member
            // of the result is then read, is turned into a null result. Callers therefore see
            // either a complete config or null, never a partly filled one.
            try
            {
                RaldalinConfigErp config = new RaldalinConfigErp();
                // The configured customer must exist and be a leaf (Soncount 0). A missing row or
                // a category aborts the whole config with null. The same rule is applied in turn
                // to the employee, the department and the warehouse below.
                BtypeInfo bt = GetBtypeInfoByBrec(db, cfg.Brec);
                if (bt == null || bt.Soncount != 0)
                {
                    return null;
                }
                config.BTypeId = bt.Brec.ToString();
                // BTypeId2 prefers the customer's denominated id and falls back to BTypeId when
                // that is empty.
                config.BTypeId2 = string.IsNullOrEmpty(bt.BtypeID2) ? config.BTypeId : bt.BtypeID2;
                EtypeInfo et = GetEmployeeInfoByErec(db, cfg.Erec);
                if (et == null || et.Soncount != 0)
                {
                    return null;
                }
                config.ETypeId = et.Erec.ToString();
                // The secondary employee comes from the shop's extended configuration through
                // GetEtype2 and is not checked here; it may be an empty string.
                config.EtypeId2 = GetEtype2(db, cfg.shopID);
                DtypeInfo dt = GetDtypeInfoByDrec(db, cfg.Drec);
                if (dt == null || dt.Soncount != 0)
                {
                    return null;
                }
                config.DTypeId = dt.Drec.ToString();
                KtypeInfo kt = GetKtypeInfoByKrec(db, cfg.Krec);
                if (kt == null || kt.Soncount != 0)
                {
                    return null;
                }
                config.KTypeId = kt.Krec.ToString();
                // The stock class is taken from the warehouse when the warehouse carries one.
                // Otherwise the shop's configured Srec is looked up and its rec is used.
                config.STypeId = string.IsNullOrEmpty(kt.StypeID) ? GetStypeInfoBySrec(db, cfg.Srec).Srec.ToString() : kt.StypeID;


                // The delivery-fee product is optional. When one is configured, its type id is
                // used, or null if the product is not found; with no configuration the field is
                // set to an empty string.
                if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
                {
                    var ptype = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
                    config.DlyFeePTypeId = ptype?.PtypeID;
                }
                else
                {
                    config.DlyFeePTypeId = "";
                }

                // This check runs after all lookups have succeeded. The ids are ToString values of
                // the rec fields, so it only trips when those print as empty.
                if (string.IsNullOrEmpty(config.BTypeId) ||
                    string.IsNullOrEmpty(config.ETypeId) ||
                    string.IsNullOrEmpty(config.DTypeId))
                {
                    return null;
                }

                // The accounting type is optional. It is resolved through the shop's Atype
                // provider only when an Atype entry with a non-empty value exists, and an id that
                // is not found leaves AtypeId as an empty string.
                if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
                {
                    RaldalinExtConfig atypeExt = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.Atype.ToString());
                    if (atypeExt != null && !string.IsNullOrEmpty(atypeExt.KeyValue))
                    {
                        var atype = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, atypeExt.KeyValue);
                        config.AtypeId = atype != null ? atype.aRec : "";
                    }
                }

                // The warehouse id is checked last, so a missing value still discards everything
                // built above.
                if (string.IsNullOrEmpty(config.KTypeId))
                {
                    return null;
                }
                return config;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 通过订单信息，创建ERP往来单位
        /// </summary>
        private BtypeInfo GetBtypeInfo(IDataBase db, RaldalinConfig config,RaldalinExtConfig raldalinExtConfig, 
            APIResult.OrderIndexResult order, int shopId)
        {
            // The extended-config value carries the matching rules, and each rule is tested by
            // looking for an enum name inside it. An empty value disables matching and creation
            // entirely, so the order gets no customer.
            if (string.IsNullOrEmpty(raldalinExtConfig.KeyValue))
            {
                return null;
            }

            BtypeInfo btype = null;
            // The shop-side store record is fetched once from the remote service. It is reused by
            // the phone and store-number matches and handed on to InsertBType so that method need
            // not fetch it again.
            APIResult.StoreModel storeModel = GetShopBTypeInfo(config, order);
            // Rule One matches by telephone: it takes the first non-deleted customer whose assist
            // row holds the store phone in Tel1, Tel2 or Tel3. The NOT EXISTS skips customers
            // already linked in this shop, so one ERP customer is not linked to two buyers of the
            // same shop.
            if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.One.ToString(), StringComparison.Ordinal) > -1)
            {
                if (storeModel != null && !string.IsNullOrEmpty(storeModel.Tel))
                {
                    string sql = $@"SELECT TOP 1  b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.BID as etypeid,
                      e.SID as STypeID,e.DID as DtypeID 
                      FROM Bas_BType b 
                      inner join Bas_BType_Assist ba on b.BID=ba.BID
                      left join Bas_Employee e on e.EID=b.EID 
                      WHERE  (ba.Tel1=@Mobile OR ba.Tel2=@Mobile OR ba.Tel3=@Mobile) and b.deleted=0 and
                     NOT EXISTS(select erpbtypeId from RaldalinCustomerRelations where erpbtypeId=b.Bid and shopId=@shopId)";
                    db.AddInParam("Mobile", storeModel.Tel);
                    db.AddInParam("shopId", shopId);
                    btype = db.GetEntity<BtypeInfo>(sql);
                }
            }
            if (btype == null)
            {
                // Rule Three is tried second and matches the order's userName against FullName
                // under the same not-yet-linked condition. Containment is an ordinal substring
                // test, so a value such as "One,Three" runs the phone match and then this one, and
                // skips the store-number match.
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.Three.ToString(), StringComparison.Ordinal) > -1)
                {
                    string sql = $@"SELECT TOP 1 b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.bid as etypeid,
                      e.SID as STypeID,e.DID as DtypeID 
                      FROM Bas_BType b left join Bas_Employee e on e.EID=b.EID WHERE b.FullName = @FullName and b.deleted=0 and
                     NOT EXISTS(select erpbtypeId from RaldalinCustomerRelations where erpbtypeId=b.Bid and shopId=@shopId);";
                    db.AddInParam("FullName", order.userName);
                    db.AddInParam("shopId", shopId);
                    btype = db.GetEntity<BtypeInfo>(sql);
                }

            }
            if (btype == null)
            {
                // Rule Two is tried last and matches the store number against the customer's
                // usercode. It needs a store record with a non-empty storeNo; without one the rule
                // is skipped even when it is enabled.
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.Two.ToString(), StringComparison.Ordinal) > -1)
                {
                    if (storeModel != null && !string.IsNullOrEmpty(storeModel.storeNo))
                    {
                        string sql = $@"SELECT TOP 1 b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.bid as etypeid,
                      e.SID as STypeID,e.DID as DtypeID 
                      FROM Bas_BType b left join Bas_Employee e on e.EID=b.EID 
                     WHERE b.userCode=@userCode and b.deleted=0 and
                     NOT EXISTS(select erpbtypeId from RaldalinCustomerRelations where erpbtypeId=b.Bid and shopId=@shopId)";
                        db.AddInParam("userCode", storeModel.storeNo);
                        db.AddInParam("shopId", shopId);
                        btype = db.GetEntity<BtypeInfo>(sql);
                    }
                }
            }

            // When nothing matched, or no rule applied, a new customer row is inserted. The
            // BtypeInfo is then built locally from the returned store model, whose storeID
            // InsertBType has set to the new row id.
            if (btype == null)
            {
                storeModel = InsertBType(db, config, order, storeModel);
                if (storeModel == null)
                {
                    return null;
                }

                btype = new BtypeInfo
                {
                    Brec = storeModel.storeID,
                    BtypeID2 = order.dlyCorpCode,//部门编码
                    BUserCode = storeModel.storeNo,
                    BFullName = order.userName,
                    Soncount = order.itemsQty.ToInt32IfNull()
                };

            }


            //根据信息生成往来单位关系表
            var raldalinDal = new RaldalinDal();
            // The relation ties the ERP customer id to the buyer's userID within this shop, and
            // the shop-side store number is set to the customer's usercode. If SetStoreRelations
            // reports failure, no customer is returned.
            RaldalinCustomerRelations customerRelation = new RaldalinCustomerRelations
            {
                ErpBtypeNo = btype.BUserCode,
                ErpBtypeName = btype.BFullName,
                ErpBtypeID = btype.Brec.ToString(),
                EcShopStoreID = order.userID.ToInt(),
                EcShopStoreName = order.userName,
                EcShopStoreNo = btype.BUserCode,
                shopID = shopId
            };
            if (!raldalinDal.SetStoreRelations(db, customerRelation, ""))
            {
                return null;
            }



            // Re-reads the customer through the relation just written. The result therefore
            // carries the employee, stock class and department fields from the joined tables,
            // which the locally built object lacks.
            return GetErpBtypeByEcShopUserId(db, config, shopId, order);
        }

        /// <summary>
        /// 插入Bas_BType
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        private APIResult.StoreModel InsertBType(IDataBase db, RaldalinConfig config,
            APIResult.OrderIndexResult order, APIResult.StoreModel rtnStore)
        {
            // A store model passed in is reused as is. Otherwise one is fetched from the remote
            // service; without one nothing is inserted and null is returned.
            if (rtnStore == null)
            {
                rtnStore = GetShopBTypeInfo(config, order);
                if (rtnStore == null)
                {
                    return null;
                }
            }

            int id;
            try
            {
                db.BeginTransaction();

                // New customers go under parent type id "00001" unless the shop's extended
                // configuration has a Btype entry with a value, in which case that value names the
                // parent.
                string parid = "00001";
                RaldalinExtConfig btypeExt = config.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.Btype.ToString());
                if (btypeExt != null && !string.IsNullOrEmpty(btypeExt.KeyValue))
                {
                    parid = btypeExt.KeyValue;
                }
                

                string user_sql, code;
                int num = 1;
                bool exist = true;
                // Builds the new type id as the parent's TypeId followed by sonnum+num, padded to
                // five digits, and retries with the next num while that id exists. For a parent
                // "00001" with sonnum 7, the first try is "0000100008", then "0000100009". After
                // 1000 tries a BusinessException ends the transaction through the catch below.
                do
                {
                    if (num > 1000)
                    {
                        throw new BusinessException("新增往来单位，获取typeID失败", -1);
                    }
                    user_sql = $"select top 1 TypeId+RIGHT('00000'+CONVERT(VARCHAR(5),sonnum+{num}),5) from Bas_BType where typeId=@parid";
                    // @parid is added again on every pass, so each pass's own query has it bound
                    // alongside the @code from the previous pass.
                    db.AddInParam("parid", parid);
                    code = db.GetString(user_sql);
                    db.AddInParam("code", code);
                    exist = db.GetBoolean("select 1 from Bas_BType where typeId=@code");
                    num++;
                } while (exist);
                // The new row sits one level below its parent; the parent is read again here
                // because its level is needed for the insert.
                string level_sql = "select top 1 level+1 from Bas_BType where typeId=@parid";
                db.AddInParam("parid", parid);
                int level = db.GetInt32(level_sql);


                // Inserts the main row and reads the new identity back with @@IDENTITY in the same
                // batch. The row is created as a non-deleted client leaf with zero children.
                string sql = $@"INSERT INTO [Bas_BType] ([Bas_BType].[TypeId], [Bas_BType].[Parid], [Bas_BType].[Level], [Bas_BType].[Soncount],
                    [Bas_BType].[Sonnum], [Bas_BType].[UserCode], [Bas_BType].[FullName], [Bas_BType].[Name], [Bas_BType].[Deleted], [Bas_BType].[IsClient], 
                    [Bas_BType].[SaleDiscount], [Bas_BType].[BuyDiscount], [Bas_BType].[PyCode], [Bas_BType].[CID], [Bas_BType].[PriceTrackEnable], 
                    [Bas_BType].[EID], [Bas_BType].[SalePriceType], [Bas_BType].[BuyPriceType], [Bas_BType].[CanNotModifyPrice], 
                    [Bas_BType].[DenominateDID], [Bas_BType].[IsCarrier], [Bas_BType].[WithPic], [Bas_BType].[ImportType]) 
                    VALUES (@TypeId, @Parid, @Level, @Soncount, @Sonnum, @UserCode, @FullName, @Name, @Deleted, @IsClient, @SaleDiscount, 
                    @BuyDiscount, @PyCode, @CID, @PriceTrackEnable, @EID, @SalePriceType, @BuyPriceType, @CanNotModifyPrice,
                    @DenominateDID, @IsCarrier, @WithPic, @ImportType);select @@IDENTITY;";
                db.AddInParam("BuyDiscount", null);
                db.AddInParam("BuyPriceType", 0);
                db.AddInParam("CID", 0);
                db.AddInParam("CanNotModifyPrice", 0);
                db.AddInParam("Deleted", 0);
                db.AddInParam("DenominateDID", 0);
                db.AddInParam("EID", 0);
                // FullName comes from the shop store's name, while the pinyin code below is built
                // from the order's userName.
                db.AddInParam("FullName", rtnStore.storeName);
                db.AddInParam("ImportType", -999);
                db.AddInParam("IsCarrier", 0);
                db.AddInParam("IsClient", 1);
                db.AddInParam("Level", level);
                db.AddInParam("Name", "");
                db.AddInParam("Parid", parid);
                db.AddInParam("PriceTrackEnable", 1);
                db.AddInParam("PyCode", PinyinHelper.GetPYString(order.userName));
                db.AddInParam("SaleDiscount", null);
                db.AddInParam("SalePriceType", 0);
                db.AddInParam("Soncount", 0);
                db.AddInParam("Sonnum", 0);
                db.AddInParam("TypeId", code);
                db.AddInParam("UserCode", rtnStore.storeNo);
                db.AddInParam("WithPic", 0);

                // An id below 1 means the insert gave no usable identity. The exception sends
                // control to the catch, which rolls back.
                id = db.ExecSQLReturnObj(sql).ToInt32IfNull();
                if (id < 1)
                {
                    throw new Exception("插入Bas_BType主表失败");
                }

                // Every new customer gets a companion assist row keyed by the new BID. Only Tel1,
                // set to the store phone, and CreateDate carry data; Tel1 is the column Rule One's
                // phone match searches on later orders.
                string sql2 = @"INSERT INTO [Bas_BType_Assist](
                             [BID]
                            ,[ArID]
                            ,[TelAndAddress]
                            ,[PostCode]
                            ,[TaxNumber]
                            ,[BankAndAcount]
                            ,[Comment]
                            ,[CreateDate]
                            ,[Tel1]
                            ,[Tel2]
                            ,[Tel3]
                            ,[Fax]
                            ,[WWW]
                            ,[Bank]
                            ,[BankName]
                            ,[Email]
                            ,[ARLimitTime]
                            ,[paymentLTime]
                            ,[cqdays]
                            ,[chkskmonthday]
                            ,[skmonthday]
                            ,[chkfkmonthday]
                            ,[fkmonthday]
                            ,[dzdays]
                            ,[dzwarningdays]
                            ,[ckarlimittime]
                            ,[ckpaymentltime]
                            ,[fkcqdays]
                            ,[fkdzdays]
                            ,[fkdzwarningdays]
                            ,[ConsigneeAddress]
                            ,[Consignee]
                            ,[ConsigneeTel]
                            ,[BackLimitDay]
                            ,[BackPercent]
                        )VALUES(
                             @BID
                            ,@ArID
                            ,@TelAndAddress
                            ,@PostCode
                            ,@TaxNumber
                            ,@BankAndAcount
                            ,@Comment
                            ,@CreateDate
                            ,@Tel1
                            ,@Tel2
                            ,@Tel3
                            ,@Fax
                            ,@WWW
                            ,@Bank
                            ,@BankName
                            ,@Email
                            ,@ARLimitTime
                            ,@paymentLTime
                            ,@cqdays
                            ,@chkskmonthday
                            ,@skmonthday
                            ,@chkfkmonthday
                            ,@fkmonthday
                            ,@dzdays
                            ,@dzwarningdays
                            ,@ckarlimittime
                            ,@ckpaymentltime
                            ,@fkcqdays
                            ,@fkdzdays
                            ,@fkdzwarningdays
                            ,@ConsigneeAddress
                            ,@Consignee
                            ,@ConsigneeTel
                            ,@BackLimitDay
                            ,@BackPercent)";
                db.AddInParam("BID", id);
                db.AddInParam("ArID", 0);
                db.AddInParam("TelAndAddress", "");
                db.AddInParam("PostCode", "");
                db.AddInParam("TaxNumber", "");
                db.AddInParam("BankAndAcount", "");
                db.AddInParam("Comment", "");
                db.AddInParam("CreateDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                db.AddInParam("Tel1", rtnStore.Tel);
                db.AddInParam("Tel2", "");
                db.AddInParam("Tel3", "");
                db.AddInParam("Fax", "");
                db.AddInParam("WWW", "");
                db.AddInParam("Bank", "");
                db.AddInParam("BankName", "");
                db.AddInParam("Email", "");
                db.AddInParam("ARLimitTime", 0);
                db.AddInParam("paymentLTime", 0);
                db.AddInParam("cqdays", 0);
                db.AddInParam("chkskmonthday", false);
                db.AddInParam("skmonthday", 0);
                db.AddInParam("chkfkmonthday", false);
                db.AddInParam("fkmonthday", 0);
                db.AddInParam("dzdays", 0);
                db.AddInParam("dzwarningdays", 0);
                db.AddInParam("ckarlimittime", 1);
                db.AddInParam("ckpaymentltime", 1);
                db.AddInParam("fkcqdays", 0);
                db.AddInParam("fkdzdays", 0);
                db.AddInParam("fkdzwarningdays", 0);
                db.AddInParam("ConsigneeAddress", "");
                db.AddInParam("Consignee", "");
                db.AddInParam("ConsigneeTel", "");
                db.AddInParam("BackLimitDay", 0);
                db.AddInParam("BackPercent", 0);

                db.ExecSQL(sql2);

                // DenominateDID is pointed at the row's own id. The parent's SonCount and sonnum
                // both rise by one, so the next generated type id starts past this child.
                string upd_id = $@"update Bas_BType set DenominateDID={id} where BID={id};
                                      update bas_Btype set SonCount=SonCount+1,sonnum=sonnum+1 where TypeId = @parid;";
                db.AddInParam("parid", parid);

                db.ExecSQL(upd_id);
                // The commit covers the main row, the assist row and both updates together; none
                // of them is kept unless all succeed.
                db.CommitTransaction();
            }catch (Exception e)
            {
                // Any failure rolls back the whole set, logs the message and trace, and returns
                // null. DestroyTransaction in finally runs on both the success and the failure
                // path.
                db.RollbackTransaction();
                ILog loger = LogHelper.GetLogger();
                loger.Caption = "=根据订单信息创建ERP往来单位并返回往来单位信息失败=";
                loger.Content.AppendNewLine(e.Message);
                loger.WriteTraceLog(e);
                return null;
            }
            finally
            {
                db.DestroyTransaction();
            }
            // After the commit the row is read again by store number. The store model is returned
            // with storeID set to the new id only if the row GetDataRow yields has that Bid;
            // otherwise the method returns null.
            var sql3 = "SELECT * FROM Bas_BType where UserCode=@storeNo";
            db.AddInParam("storeNo", rtnStore.storeNo);
            var row = db.GetDataRow(sql3);
            if (row != null && row["Bid"] != null && row["Bid"].ToInt32IfNull() == id)
            {
                if (rtnStore != null) rtnStore.storeID = id.ToString();
                return rtnStore;

            }
            return null;
        }

        /// <summary>
        /// 根据订单的购物平台往来单位Id获取平台往来单位信息
        /// </summary>
        private APIResult.StoreModel GetShopBTypeInfo(RaldalinConfig config, APIResult.OrderIndexResult order)
        {
            // Asks the shop platform's store list, through a client built from the shop's secret,
            // token and id, for the order's userID, requesting page 1 with one entry. A negative
            // result code gives null, and an empty list gives null through FirstOrDefault.
            var api = new RaldalinServiceAPI(config.appSecret, config.AccessToken, config.shopID);
            var param = new Dictionary<string, string>();
            param["storeId"] = order.userID;
            param["page"] = "1";
            param["pageSize"] = "1";
            var result = api.GetStoreList(param);
            if (result.code < 0)
            {
                return null;
            }
            return result.result.storeList.FirstOrDefault();
        }

        /// <summary>
        /// 获取用户类型信息(品牌库 PType)
        /// </summary>
        /// <param name="brec">Brec</param>
        /// <returns>Btype对象</returns>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            // Looks up a customer by internal bid. This is the lookup GetErpType uses for the
            // shop's default customer, and it reads the soncount column for the leaf check.
            db.AddInParam("brec", brec);
            string sql = @"select typeid as btypeid,denominatedid as btypeid2,usercode as busercode,fullname as bfullname,soncount,parid,bid as Brec from Bas_BType where bid=@brec";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 获取往来单位信息(BType)
        /// </summary>
        /// <param name="btypeid">btypeid</param>
        /// <returns>Btype对象</returns>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            // Looks up a customer by type id and also returns CID, which the bid-based lookup does
            // not select.
            db.AddInParam("btypeid", btypeid);
            string sql = @"select typeid as btypeid,denominatedid as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,bid as Brec,CID from Bas_BType where typeid=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 根据购物平台往来单位编码获取BType信息
        /// </summary>
        /// <param name="userNo">购物平台仓库Code</param>
        /// <returns>Btype对象</returns>
        public override BtypeInfo GetErpBtypeByEcShopUserNo(IDataBase db, int shopID, string userNo)
        {
            // Matches customers by usercode across the whole customer table, and ToEntity fills
            // the result from the returned table.
            string sql = @"select typeid as btypeid,denominatedid as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,bid as Brec,CID from Bas_BType where  usercode=@userNo";
            db.AddInParam("userNo", userNo);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// 根据购物平台往来单位编码获取往来单位关系
        /// </summary>
        /// <param name="userNo">购物平台往来单位编码</param>
        /// <returns>往来单位关系对象</returns>
        public override RaldalinCustomerRelations GetRaldalinCustomerRelations(IDataBase db, int shopId, string userNo)
        {
            // Finds a customer by shop-side number in either this shop's customer relation table
            // or its supplier relation table. Each output column takes the customer relation's
            // value and falls back to the supplier relation's through isnull, so a row linked both
            // ways reports its customer-side data.
            var sql = $@"select isnull(qc.ID,su.ID) as ID,isnull(qc.EcShopStoreID,su.EcShopSupplierID) as EcShopStoreID,isnull(qc.EcShopStoreNo,su.EcShopSupplierNo) as EcShopStoreNo,isnull(qc.EcShopStoreName,su.EcShopSupplierName) as EcShopStoreName,isnull(qc.CreateTime,su.CreateTime) as CreateTime,b.BId as ERPType,b.typeId as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.CID from Bas_BType b LEFT JOIN RaldalinCustomerRelations qc on b.Bid=qc.ErpBtypeID and qc.shopID={shopId} LEFT JOIN RaldalinSupplierRelations su on b.Bid=su.ErpBtypeID and su.shopID={shopId}  where (qc.ecshopstoreno=@EcShopStoreNo or su.EcShopSupplierNo=@EcShopStoreNo)";
            db.AddInParam("EcShopStoreNo", userNo);
            return db.GetDataTable(sql).ToEntity<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 根据购物平台往来单位用户获取BType信息
        /// </summary>
        /// <param name="order">订单信息</param>
        /// <returns>Btype对象</returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config ,int shopId, APIResult.OrderIndexResult order)
        {
            // First tries the existing link: the top(1) relation for this shop and buyer id,
            // limited to non-deleted customers. Stock class and department come from the
            // customer's employee only when that employee is not deleted. Here btypeid carries the
            // bid, not the typeid.
            var sql = $@"
                select b.bId as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,e.EID as etypeid,
                e.sid as STypeID,e.DID as DtypeID,b.CID
                from Bas_BType b
                left join Bas_Employee e on e.EID=b.EID and e.Deleted=0
                where
                b.bid in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID )
                and b.deleted=0; ";
            db.AddInParam("userId", order.userID);
            db.AddInParam("shopID", shopId);
            var btype = db.GetEntity<BtypeInfo>(sql);
            if (btype != null) return btype;
            // Without a link, automatic matching or creation happens only when the shop has a Vip
            // entry with a value. That value holds the matching rules that GetBtypeInfo reads.
            var raldalinExtConfig = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.Vip.ToString());
            if (raldalinExtConfig == null || string.IsNullOrEmpty(raldalinExtConfig.KeyValue))
                return null;
            return GetBtypeInfo(db, config, raldalinExtConfig, order, shopId);
        }

        /// <summary>
        /// 根据父类编号获取子类集
        /// </summary>
        /// <param name="parid">父id信息</param>
        /// <returns>BtypeInfo集合</returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Delegates with onlyType false, so every non-deleted child is listed.
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// 根据父类编号获取子类集
        /// </summary>
        /// <param name="parid">父id信息</param>
        /// <param name="onlyType">为true只查存在下级信息的资料、返回全部</param>
        /// <returns>BtypeInfo集合</returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {

            // A null, empty or "00000" parent is redirected to "00001", so a root request lists
            // the children of that node.
            parid = string.IsNullOrEmpty(parid) || parid=="00000" ? "00001" : parid;

            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
                sql = @"select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,bid as Brec from Bas_BType where deleted=0 and parid=@parid";
            else
                sql = @"select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,bid as Brec from Bas_BType where deleted=0 and parid=@parid and parid!='root'";

            // With onlyType set, only children that have sub-items themselves (sonnum>0) are kept.
            if (onlyType)
            {
                sql += " and sonnum>0 ";
            }

            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        /// 根据店铺往来单位Code号获取往来单位关系集合列表
        /// </summary>
        /// <param name="ErpNo">ErpNo</param>
        /// <param name="ErpName">ErpName</param>
        /// <param name="RelationsType">RelationsType</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>往来单位关系集合</returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Packs the three filters into a dictionary and reuses the QueryPageParam overload.
            // The row count is then read back from the query object, which that overload fills.
            Dictionary<string, string> dc = new Dictionary<string, string>();
            dc.Add("ErpNo", ErpNo);
            dc.Add("ErpName", ErpName);
            dc.Add("RelationsType", RelationsType);
            QueryPageParam query = new QueryPageParam { shopId = shopID, pageIndex = pageCurrent, pageSize = pageSize, dicWhere = dc };
            var list = GetRaldalinCustomerRelations(db, query);
            rowCount = query.rowCount;
            return list;
        }

        /// <summary>
        /// 添加往来单位关系过滤条件
        /// </summary>
        /// <param name="dicWhere">字段 条件集合</param>
        /// <returns>往来单位关系过滤字符串</returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Returns SQL fragments that each start with " and", meant to follow an existing
            // WHERE. With no dictionary nothing is added at all, not even the default
            // parent-prefix and deleted filters that any non-empty dictionary brings.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string erpNo = null;
            string erpName = null;
            string relationsType = null;
            string parId = null;
            string isShowStop = null;
            var sbWhere = new StringBuilder();
            // Code and name filters are substring matches. The value is wrapped in % and bound as
            // a parameter, so "A1" finds "XA12".
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                db.AddInParam("ErpNo", "%" + erpNo + "%");
                sbWhere.Append(" and b.usercode like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                db.AddInParam("ErpName", "%" + erpName + "%");
                sbWhere.Append(" and b.fullname like @ErpName");
            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                // RelationsType "1" keeps customers already linked to the shop and "2" keeps
                // unlinked ones. Any other value adds no link filter.
                switch (relationsType)
                {
                    case "1":
                        sbWhere.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sbWhere.Append(" and qc.ID is null");
                        break;
                }
            }
            // A given ParID restricts the list to descendants by comparing that many leading
            // characters of parid. For example, ParID "0000100002" yields left(b.parid,10)=@ParID;
            // without one, the five-character prefix "00001" is used.
            if (dicWhere.TryGetValue("ParID", out parId) && !string.IsNullOrWhiteSpace(parId))
            {
                db.AddInParam("ParID", parId);
                sbWhere.Append($" and left(b.parid,{parId.Length})=@ParID");
            }
            else
            {
                sbWhere.Append(" and left(b.parid,5)='00001'");
            }
            // Deleted customers are hidden unless isShowStop is present and converts to true.
            if (!dicWhere.TryGetValue("isShowStop", out isShowStop) || string.IsNullOrWhiteSpace(isShowStop) || !isShowStop.ToBool())
            {
                sbWhere.Append($"  and b.deleted=0 ");
            }
            return sbWhere.ToString();
        }

        /// <summary>
        /// 获取往来单位关系集
        /// </summary>
        /// <param name="query">查询参数</param>
        /// <returns>往来单位集</returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Lists leaf client customers left-joined to this shop's relations, so unlinked
            // customers appear with null relation columns. The filter fragment binds its own
            // parameters on db, and they must be in place before the paged query runs.
            string where = GetProductWhereByDcWhere(db, query.dicWhere); //获取查询条件
            var sql = $@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.bid as ErpBtypeID,
                                b.usercode as ErpBtypeNo,
                                b.fullname as ErpBtypeName,
                                qc.CreateTime,
                                b.deleted as Deleted
                            from Bas_BType b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.bid=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where sonnum=0 and isclient=1 {where}";
            // The statement is wrapped as derived table y and paged on y.ErpBtypeID. Total rows
            // and pages come back through out parameters and are stored on the query object for
            // the caller.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int rowCount, totalPage;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out totalPage);
            query.rowCount = rowCount;
            query.pageCount = totalPage;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();

        }

        /// <summary>
        /// 根据购物平台往来单位用户获取往来单位关系
        /// </summary>
        /// <param name="ErpNo">ErpNo</param>
        /// <returns>往来单位关系集合</returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, int shopID)
        {
            int totalPage;
            // Reads one page of ten non-deleted leaf clients together with their relation for this
            // shop. When ErpNo is given it must match the usercode exactly; the total count is
            // discarded.
            db.PageSize = 10;

            db.AddSelect("Bas_BType b LEFT JOIN RaldalinCustomerRelations qc on b.bid=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "b.bid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("isclient=1");
            db.ColumnNames = $@"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.bid as ErpBtypeID,
b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Equal);
            }
            // Limits the rows to customers whose parid starts with "00001".
            db.AddFilter("left(parid,5)='00001'");
            return db.GetResultToTable(1, out int count, out totalPage).ToEntitiyList<RaldalinCustomerRelations>();

        }

        /// <summary>
        /// 根据购物平台往来单位用户获取往来单位关系
        /// </summary>
        /// <param name="userId">购物平台往来单位Id</param>
        /// <returns>Btype对象</returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Unlike the order-based overload, this one filters neither deleted customers nor
            // deleted employees and has no matching or creation fallback. Here etypeid carries the
            // customer's EID.
            var sql = $@"
                select b.bid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.EID as etypeid,
                e.sid as STypeID,e.DID as DtypeID
                from Bas_BType b
                left join Bas_Employee e on e.EID=b.EID
                where
                b.bid in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 根绝ErpID删除erp中不存在的往来单位关系数据
        /// </summary>
        /// <param name="shopId">店铺Id</param>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            // Removes this shop's relation rows whose ERP customer no longer exists, found by the
            // left join returning no bid.
            var sql = $@"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join Bas_BType b on b.bid=qc.ErpBtypeID
                                          where b.bid is null) and shopId={shopId}";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取往来单位关系集
        /// </summary>
        /// <param name="ErpCustomerNo">往来单位编号</param>
        /// <param name="shopID">店铺Id</param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The shop id sits in the join condition rather than the filter. Relations of other
            // shops therefore get no customer row and are removed by the b.Bid is not null filter,
            // leaving this shop's relations whose customer still exists.
            db.PageSize = pageSize;

            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN Bas_BType b on b.Bid=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpBtypeID");
            db.AddFilter("b.Bid is not null");
            db.ColumnNames = $@"b.Bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";

            // Code and name narrow the list with LIKE conditions on the customer's usercode and
            // full name.
            db.AddWhereByTextBox("b.usercode", ErpCustomerNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpCustomerName, QueryOperator.Like);

            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int totalPage);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        public virtual string GetCustomerCanNotSql(string ReasonType, int shopID,string whereSql)
        {
            // ReasonType is a comma list of categories 1 to 5. A "0" entry or an empty entry
            // selects them all, and an empty ReasonType splits into one empty entry. For example,
            // "1,3" builds only the new and deleted branches, and whereSql is appended to the new
            // branch only.
            string[] reCond = ReasonType.Split(',');
            bool allType = reCond.Length == 0 || reCond.Contains("0") || reCond.Contains("");
            StringBuilder sbSql = new StringBuilder();
            // New: non-deleted leaf customers under prefix "00001" that are neither linked nor
            // recorded as failed for this shop, and whose usercode no other such customer shares.
            if (allType || reCond.Contains("1"))
            {
                //新增
                sbSql.AppendFormat($@" select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b1.tel1 as ErpBtypeTel,b1.TelAndAddress Address,b1.Comment Remark,isnull(bp.FullName,'') parName,  
               0 as YsTotal,0 as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message
                from Bas_BType b 
                left join Bas_BType bp on b.parid = bp.typeId and bp.level > 1 
                left join  Bas_BType_Assist b1 on b.bid=b1.bId
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={shopID}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={shopID}
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and NOT EXISTS (select usercode from Bas_BType b1 where b1.deleted=0 and b1.sonnum=0 and LEFT(b1.parid,5)='00001' and b1.bid!=b.bid and b1.usercode=b.usercode)
                {whereSql}
               ");

            }
            // Changed: linked customers whose current full name or usercode differs from the
            // values stored in the relation, excluding those recorded as failed.
            if (allType || reCond.Contains("2"))
            {
                //修改
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.AppendFormat($@" 
                --修改
                select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b1.tel1 as ErpBtypeTel,b1.TelAndAddress Address,b1.Comment Remark,isnull(bp.FullName,'') parName,
               0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message
                from Bas_BType b 
                left join Bas_BType bp on b.parid = bp.typeId and bp.level > 1 
                left join  Bas_BType_Assist b1 on b.bid=b1.bId
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={shopID}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={shopID} 
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo  
                )             ");

            }
            // Deleted: relations of this shop whose customer no longer exists or no longer sits
            // under prefix "00001", excluding those recorded as failed.
            if (allType || reCond.Contains("3"))
            {
                //删除
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.AppendFormat($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,'' as address,'' as remark,'' as parname,
                0 as YsTotal,0 as YfTotal,
                3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN Bas_BType b on qc.ErpBtypeID = b.bid and qc.shopID ={shopID} and LEFT(b.parid,5)='00001'
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopID} 
                where b.bid is NULL and qpf.ErpBtypeID is null and qc.shopID ={shopID}");

            }
            // Duplicate code: one row per usercode shared by more than one non-deleted leaf under
            // "00001". The id and name shown come from a single top 1 row with that code.
            if (allType || reCond.Contains("4"))
            {
                //编号重复
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.Append(@" 
               --编号重复
                select(select top 1 b1.bid from Bas_BType b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from Bas_BType b1 where b1.UserCode = b.UserCode) as ErpBtypeName,'' as ErpBtypeTel,'' Address,'' Remark,'' parName,
                0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from Bas_BType b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00001'  GROUP BY b.UserCode HAVING count(1) > 1");

            }
            // Failed: entries of the shop's failure table with their stored message. The parid
            // prefix test in the WHERE keeps only failures whose customer still exists under
            // "00001".
            if (allType || reCond.Contains("5"))
            {
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.AppendFormat($@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,'' as ErpBtypeTel,b1.TelAndAddress Address,b1.Comment Remark,isnull(bp.FullName,'') parName,
                0 as YsTotal,0 as YfTotal,
                5 as Reason,0 as EcShopStoreID,qpf.message  
                 from RaldalinCustomerFail qpf
                 left join Bas_BType b on qpf.ErpBtypeID=b.bid 
                 left join Bas_BType bp on b.parid = bp.typeId and bp.level > 1 
                 left join  Bas_BType_Assist b1 on b.bid=b1.bId 
                 where  LEFT(b.parid,5)='00001'  and qpf.shopID={shopID} 
                ");
            }
            // Every branch yields the same twelve columns in the same order, which UNION ALL
            // requires, so a branch added or changed here must keep that list. When no category is
            // selected the result is an empty string.
            return sbSql.ToString();
        }

        /// <summary>
        /// 获取往来单位关系集
        /// </summary>
        /// <param name="ErpCustomerNo">往来单位编号</param>
        /// <param name="shopID">店铺Id</param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // No whereSql is passed here. An empty statement, as from a ReasonType of "9" only,
            // returns null with rowCount 0.
            string sbSql = GetCustomerCanNotSql(ReasonType, shopID,"");
            if (string.IsNullOrEmpty(sbSql))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;

            db.AddSelect($"({sbSql.ToString()}) y", "y.ErpBtypeID");
            // The digit-only entries are applied again as a Reason filter unless ReasonType is
            // exactly "0". For example, "1,0" builds every branch because of the "0", then keeps
            // only Reason 1 rows, since no branch yields Reason 0.
            string reasonFilter = string.Join(",", ReasonType.Split(',').Where(x => x.Length > 0 && x.All(char.IsDigit)));
            if (ReasonType != "0" && !string.IsNullOrEmpty(reasonFilter))
            {
                db.AddFilter("y.Reason in (" + reasonFilter + ")");
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Rows are ordered by category, so new entries come first and failures last.
            db.SortColumnNames = "y.Reason asc";
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int totalPage);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }


        /// <summary>
        /// 根据店铺往来单位Code号获取往来单位关系集合列表
        /// </summary>
        /// <param name="ErpNo">ErpNo</param>
        /// <param name="ErpName">ErpName</param>
        /// <param name="RelationsType">RelationsType</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>往来单位关系集合</returns>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Same layout as the customer relation list, but against the supplier relation table
            // and the "00002" parent prefix, with no client flag filter. RelationsType "1" keeps
            // linked rows, "2" unlinked ones, and anything else keeps both.
            db.PageSize = pageSize;

            db.AddSelect("Bas_BType b LEFT JOIN RaldalinSupplierRelations qc on b.bid=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "b.bid");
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
            db.ColumnNames = $@"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.bid as ErpBtypeID,
b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Like);
            }

            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.Like);
            }
            db.AddFilter("left(parid,5)='00002'");
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int totalPage);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }





        /// <summary>
        /// 根据购物平台供应商获取往来单位信息
        /// </summary>
        /// <param name="supplierId">购物平台供应商Id</param>
        /// <returns>Btype对象</returns>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            // Resolves a supplier through the top(1) supplier relation for this shop and shop-side
            // supplier id. Only basic customer fields are returned, without employee, stock class
            // or department data.
            var sql = $@"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,bid as Brec 
                from Bas_BType where
                bid in (select top(1) ErpBtypeID from  RaldalinSupplierRelations where EcShopSupplierID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 根绝ErpID删除erp中不存在的往来单位关系数据
        /// </summary>
        /// <param name="shopId">店铺Id</param>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            // Removes this shop's supplier relation rows whose ERP row no longer exists.
            var sql = $@"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join Bas_BType b on b.bid=qc.ErpBtypeID
                                          where b.bid is null) and shopId={shopId}";
            db.ExecSQL(sql);
        }
        /// <summary>
        /// 获取往来单位关系集
        /// </summary>
        /// <param name="ErpSupplierNo">往来单位编号</param>
        /// <param name="ErpSupplierName">往来单位名称</param>
        /// <param name="shopID">店铺Id</param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Builds the same five categories as the customer report, but for the "00002" prefix
            // and the supplier tables. It parses ReasonType the same way: "0" or an empty entry
            // selects all categories.
            string[] reCond = ReasonType.Split(',');
            bool allType = reCond.Length == 0 || reCond.Contains("0") || reCond.Contains("");
            StringBuilder sbSql = new StringBuilder();
            // New suppliers need an assist row, because the join is inner. Any usercode held by
            // more than one supplier is excluded through the g1 grouping, so duplicates appear
            // only in category 4.
            if (allType || reCond.Contains("1"))
            {
                //新增
                sbSql.AppendFormat($@" select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
               0 as YsTotal,0 as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message,b1.tel1 as ErpBtypeTel,b1.TelAndAddress Address,b1.Comment Remark,isnull(bp.FullName,'') parName 
                from Bas_BType b 
                inner join Bas_BType_Assist b1 on b.BID = b1.BID 
                left join Bas_BType bp on b.parid = bp.typeId and bp.level > 1 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={shopID}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={shopID} 
                left join (select usercode,count(0) as num from Bas_BType b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00002'
                 and g1.usercode is null      
               ");

            }
            // Changed suppliers follow the same name-or-code comparison with the stored relation,
            // and also exclude duplicated usercodes.
            if (allType || reCond.Contains("2"))
            {
                //修改
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.AppendFormat($@" 
                --修改
                select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message,b1.tel1 as ErpBtypeTel,b1.TelAndAddress Address,b1.Comment Remark,isnull(bp.FullName,'') parName 
                from Bas_BType b  
                inner join Bas_BType_Assist b1 on b.BID = b1.BID 
                left join Bas_BType bp on b.parid = bp.typeId and bp.level > 1 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={shopID}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={shopID} 
                left join (select usercode,count(0) as num from Bas_BType b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00002' 
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo)
                 and g1.usercode is null ");

            }
            // Deleted: supplier relations whose ERP row is gone or no longer sits under "00002",
            // excluding those recorded as failed.
            if (allType || reCond.Contains("3"))
            {
                //删除
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.AppendFormat($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message,'' as ErpBtypeTel,'' Address,'' Remark,'' parName
                from RaldalinSupplierRelations qc 
                LEFT JOIN Bas_BType b on qc.ErpBtypeID = b.bid and qc.shopID ={shopID} and LEFT(b.parid,5)='00002'
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopID} 
                where b.bid is NULL and qpf.ErpBtypeID is null and qc.shopID ={shopID}");

            }
            // Category 4 here also lists duplicated full names, as separate rows with the message
            // "名称重复". Both the code and the name rows keep Reason 4 and the twelve-column layout.
            if (allType || reCond.Contains("4"))
            {
                //编号重复
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.Append(@" 
               --编号重复
                select(select top 1 b1.bid from Bas_BType b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from Bas_BType b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message,'' as ErpBtypeTel,'' Address,'' Remark,'' parName 
                 from Bas_BType b 
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00002'  GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.bid from Bas_BType b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from Bas_BType b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message,'' as ErpBtypeTel,'' Address,'' Remark,'' parName 
                 from Bas_BType b 
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00002'  GROUP BY b.FullName HAVING count(1) > 1");

            }
            // Failed suppliers are listed only when both the ERP row and its assist row exist,
            // because the assist join is inner.
            if (allType || reCond.Contains("5"))
            {
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.AppendFormat($@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message,b1.tel1 as ErpBtypeTel,b1.TelAndAddress Address,b1.Comment Remark,isnull(bp.FullName,'') parName 
                 from RaldalinSupplierFail qpf
                 left join Bas_BType b on qpf.ErpBtypeID=b.bid 
                inner join Bas_BType_Assist b1 on b.BID = b1.BID
                left join Bas_BType bp on b.parid = bp.typeId and bp.level > 1 
                 where  LEFT(b.parid,5)='00002'  and qpf.shopID={shopID} 
                ");
            }
            // With no category selected the statement is empty, and the method returns null with
            // rowCount 0.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;

            db.AddSelect($"({sbSql.ToString()}) y", "y.ErpBtypeID");
            // The Reason filter follows the same rule as the customer report: it applies to the
            // digit-only entries unless ReasonType is exactly "0".
            string reasonFilter = string.Join(",", reCond.Where(x => x.Length > 0 && x.All(char.IsDigit)));
            if (ReasonType != "0" && !string.IsNullOrEmpty(reasonFilter))
            {
                db.AddFilter("y.Reason in (" + reasonFilter + ")");
            }
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName, QueryOperator.Like);
            }
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int totalPage);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// 获取往来单位关系集
        /// </summary>
        /// <param name="ErpSupplierNo">往来单位编号</param>
        /// <param name="ErpSupplierName">往来单位名称</param>
        /// <param name="shopID">店铺Id</param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists this shop's supplier relations whose ERP row still exists. The shop id sits in
            // the join, so relations of other shops are dropped by the not-null filter.
            db.PageSize = pageSize;

            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN Bas_BType b on b.Bid=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpBtypeID");
            db.AddFilter("b.Bid is not null");
            db.ColumnNames = "b.Bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";

            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpSupplierNo, QueryOperator.Like);
            }

            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("b.fullname", ErpSupplierName, QueryOperator.Like);
            }

            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int totalPage);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// 获取员工信息(EType)
        /// </summary>
        /// <param name="erec">erec</param>
        /// <returns>EtypeInfo对象</returns>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // Looks up an employee by internal eid; GetErpType uses this for the shop's default
            // employee and checks the returned soncount.
            db.AddInParam("erec", erec);
            string sql = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,eid as erec from bas_employee where eid=@erec";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 根据购物平台员工编号获取员工信息
        /// </summary>
        /// <param name="ecEmpNo">购物平台员工编号</param>
        /// <returns>EtypeInfo对象</returns>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeNo(IDataBase db, int shopID, string ecEmpNo)
        {
            // Resolves an employee through the top(1) employee relation for this shop and
            // shop-side employee number. The employee's department is added through a left join,
            // so an employee without a department still returns.
            var sql = $@"
                select e.typeid as etypeid,e.usercode as eusercode,e.fullname as efullname,e.sonnum as soncount,e.parid,e.Eid as Erec,d.DID as Did,d.typeid as DtypeID,d.usercode as DUserCode,d.FullName as DFullName 
                from bas_Employee e left join Bas_Department d on d.DID=e.DID where
                Eid in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeNo=@EcShopEmployeeNo and shopID=@shopID ); ";
            db.AddInParam("EcShopEmployeeNo", ecEmpNo);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }
        /// <summary>
        /// 获取员工信息(EType)
        /// </summary>
        /// <param name="eusercode">eusercode</param>
        /// <returns>EtypeInfo对象</returns>
        public override EtypeInfo GetEmployeeInfoByEUserCode(IDataBase db, string eusercode)
        {
            // Looks up an employee by usercode, with department data from a left join.
            db.AddInParam("usercode", eusercode);
            string sql = @"select e.typeid as etypeid,e.usercode as eusercode,e.fullname as efullname,e.sonnum as soncount,e.parid,e.Eid as Erec,d.DID as Did,d.typeid as DtypeID,d.usercode as DUserCode,d.FullName as DFullName from bas_Employee e left join Bas_Department d on d.DID=e.DID where e.usercode=@usercode";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 根据购物平台销售员Id集合获取员工信息集
        /// </summary>
        /// <param name="SalesManIdList">购物平台销售员Id集合</param>
        /// <returns>员工信息集</returns>
        public override List<EtypeInfo> GetErpEtypeByEcShopSalesManIdList(IDataBase db, int shopID, List<string> SalesManIdList)
        {
            // Maps shop-side salesman ids to employees through this shop's salesman relations.
            // Each row carries the shop-side id as EcShopEmployeeID so callers can pair results
            // with their input, and KTypeId is always empty.
            var sql = $@"
                select raldalin.EcShopSalesManID as EcShopEmployeeID,typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,Eid as Erec ,DID as DtypeID,sid stypeId,'' as KTypeId 
                from bas_Employee e 
                inner join RaldalinEmployeeSalesManRelations raldalin on shopID={shopID} and raldalin.ErpEtypeID=e.Eid
                where raldalin.EcShopSalesManID in ({SalesManIdList.ToJoinSqlString()}); ";
            return db.GetDataTable(sql).ToEntitiyList<EtypeInfo>();
        }

        /// <summary>
        /// 根据购物平台员工Id集合获取员工信息集
        /// </summary>
        /// <param name="EmployeeIdList">购物平台员工Id集合</param>
        /// <returns>员工信息集</returns>
        public override List<EtypeInfo> GetErpEtypeByEcShopEmployeeIdList(IDataBase db, int shopID, List<string> EmployeeIdList)
        {
            // Same as the salesman variant but through the employee relation table, keyed on
            // shop-side employee ids.
            var sql = $@"
                select raldalin.EcShopEmployeeID as EcShopEmployeeID,typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,Eid as Erec ,DID as DtypeID,sid stypeId
                from bas_Employee e
                inner join RaldalinEmployeeRelations raldalin on raldalin.shopID={shopID} and e.Eid=raldalin.ErpEtypeID
                where raldalin.EcShopEmployeeID in ({EmployeeIdList.ToJoinSqlString()})";
            return db.GetDataTable(sql).ToEntitiyList<EtypeInfo>();
        }

        /// <summary>
        /// 获取员工
        /// </summary>
        /// <param name="etypeid">etypeid</param>
        /// <returns>EtypeInfo对象</returns>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            // Looks up an employee by type id. The department rec, type id and name come from a
            // left join, so they are empty when the employee has no department.
            db.AddInParam("etypeid", etypeid);
            string sql = @"select 
                            a.typeid as etypeid,
                            a.usercode as eusercode,
                            a.fullname as efullname,
                            a.sonnum as soncount,
                            a.parid,eid as erec,
	                        b.DID as Drec,
                            b.typeid as DtypeID,
                            b.FullName as DFullName
                        from bas_employee a
                        left join Bas_Department b on a.DID=b.DID where a.typeid=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 根据父类编号获取子类集
        /// </summary>
        /// <param name="parid">父id信息</param>
        /// <returns>EtypeInfo集合</returns>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // Employee tree lookup. The root key "00000" adds a parid!='root' condition, and only
            // non-deleted employees are returned.
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
                sql = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,eid as erec from bas_employee where deleted=0 and parid=@parid";
            else
                sql = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,eid as erec from bas_employee where deleted=0 and parid=@parid and  parid!='root'";
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// 获取店铺配置的第二员工编号
        /// </summary>
        /// <returns>员工编号</returns>
        public virtual string GetEtype2(IDataBase db, int shopID)
        {
            // Reads the shop's extended config entry under the employee-id keyword and joins its
            // value, compared as text, to an employee EID to return that employee's type id.
            string sql = @" SELECT etypeid FROM (
                    (SELECT keyvalue FROM raldalinExtConfig q WHERE keyword =@keyWord AND shopId = @ShopId) QEC
                    LEFT JOIN(SELECT EID as erec, typeid as etypeid from Bas_Employee) e on CONVERT(VARCHAR,QEC.keyvalue) = CONVERT(VARCHAR,e.erec) )";
            db.AddInParam("keyWord", ConstantSet.ETypeId);
            db.AddInParam("ShopId", shopID);
            var row = db.GetDataRow(sql);
            if (row == null)
            {
                return "";
            }
            // Returns an empty string when no config row exists. When the config exists but no
            // employee matches, the column is null, and its ToString also gives an empty string.
            return row.ItemArray.FirstOrDefault()?.ToString();
        }

        /// <summary>
        /// 根据店铺用户编号获取员工关系集合列表
        /// </summary>
        /// <param name="ErpNo">ErpNo</param>
        /// <param name="ErpName">ErpName</param>
        /// <param name="RelationsType">RelationsType</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>员工关系集合</returns>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists non-deleted leaf employees with this shop's employee relation. RelationsType
            // "1" keeps linked rows, "2" unlinked ones, and code and name filters are LIKE
            // matches.
            db.PageSize = pageSize;

            db.AddSelect("Bas_Employee b LEFT JOIN RaldalinEmployeeRelations qc on b.eid=qc.ErpEtypeID and qc.shopID=" + shopID.ToString(), "b.eid");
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
                $@"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.Eid as ErpEtypeID,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Like);
            }

            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.Like);
            }

            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int totalPage);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// 根据购物平台员工Id获取员工信息
        /// </summary>
        /// <param name="EmployeeId">购物平台员工Id</param>
        /// <returns>EtypeInfo对象</returns>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            // Resolves an employee through the top(1) employee relation for this shop and
            // shop-side employee id.
            var sql = $@"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,Eid as Erec,DID as DtypeID 
                from Bas_Employee where
                Eid in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 获取员工关系集
        /// </summary>
        /// <param name="ErpEmployeeNo">员工编号</param>
        /// <param name="ErpEmployeeName">员工名称</param>
        /// <param name="shopID">店铺Id</param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Employee version of the five-category report. There is no parent prefix here, and
            // both duplicated usercodes and duplicated full names are excluded from the new and
            // changed categories. Rows have six columns, without the telephone, address and total
            // columns.
            string[] reCond = ReasonType.Split(',');
            bool allType = reCond.Length == 0 || reCond.Contains("0") || reCond.Contains("");
            StringBuilder sbSql = new StringBuilder();
            if (allType || reCond.Contains("1"))
            {
                //新增
                sbSql.AppendFormat($@" select b.eid as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
                1 as Reason,0 as EcShopEmployeeID,'新增' as message
                from Bas_Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eid and qc.shopID={shopID}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eid and qpf.shopID={shopID} 
                left join (select usercode,count(0) as num from Bas_Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from Bas_Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpEtypeID is NULL  and qpf.ErpEtypeID is null
                and g1.usercode is null and g2.fullname is null
               ");

            }
            if (allType || reCond.Contains("2"))
            {
                //修改
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.AppendFormat($@" 
                --修改
                select b.eid as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
                2 as Reason,qc.EcShopEmployeeID,'修改' as message
                from Bas_Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eid and qc.shopID={shopID}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eid and qpf.shopID={shopID} 
                left join (select usercode,count(0) as num from Bas_Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from Bas_Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpEtypeID is not NULL and qpf.ErpEtypeID is null
                and (b.FullName!= qc.ErpEtypeName Or b.UserCode!=qc.ErpEtypeNo)
                and g1.usercode is null and g2.fullname is null");

            }
            if (allType || reCond.Contains("3"))
            {
                //删除
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.AppendFormat($@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc 
                LEFT JOIN Bas_Employee b on qc.ErpEtypeID = b.eid and qc.shopID ={shopID} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={shopID} 
                where b.eid is NULL and qpf.ErpEtypeID is null and qc.shopID ={shopID}");

            }
            // Category 4 lists duplicated codes and duplicated names among non-deleted leaf
            // employees, each showing one top 1 match.
            if (allType || reCond.Contains("4"))
            {
                //编号重复
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.Append(@" 
               --编号重复
                select(select top 1 b1.eid from Bas_Employee b1 where b1.UserCode = b.UserCode) as ErpEtypeID,
                b.UserCode as ErpEtypeNo,
                (select top 1 b1.fullname from Bas_Employee b1 where b1.UserCode = b.UserCode) as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'编号重复' as message
                 from Bas_Employee b
                where b.deleted = 0 and b.sonnum = 0   GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.eid from Bas_Employee b1 where b1.FullName = b.FullName) as ErpEtypeID,
                (select top 1 b1.UserCode from Bas_Employee b1 where b1.FullName = b.FullName) as ErpEtypeNo,
                b.FullName as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'名称重复' as message
                 from Bas_Employee b
                where b.deleted = 0 and b.sonnum = 0   GROUP BY b.FullName HAVING count(1) > 1");

            }
            if (allType || reCond.Contains("5"))
            {
                if (sbSql.Length > 0) sbSql.AppendLine(" union ALL ");
                sbSql.AppendFormat($@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.UserCode as ErpEtypeNo,b.fullname as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Bas_Employee b on qpf.ErpEtypeID=b.eid
                 where  qpf.shopID={shopID} 
                ");
            }
            // An empty statement returns null with rowCount 0.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;

            db.AddSelect($"({sbSql.ToString()}) y", "y.ErpEtypeID");
            string reasonFilter = string.Join(",", reCond.Where(x => x.Length > 0 && x.All(char.IsDigit)));
            if (ReasonType != "0" && !string.IsNullOrEmpty(reasonFilter))
            {
                db.AddFilter("y.Reason in (" + reasonFilter + ")");
            }
            // Number and name filters are passed on without an emptiness check here, unlike the
            // customer and supplier reports.
            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName, QueryOperator.Like);
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int totalPage);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// 获取员工关系集
        /// </summary>
        /// <param name="ErpEmployeeNo">员工编号</param>
        /// <param name="ErpEmployeeName">员工名称</param>
        /// <param name="shopID">店铺Id</param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;

            // Lists this shop's employee relations whose employee still exists. The shop id in the
            // join plus the not-null filter drops relations of other shops.
            db.AddSelect("RaldalinEmployeeRelations qc LEFT JOIN Bas_Employee b on b.eid=qc.ErpEtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpEtypeID");
            db.AddFilter("b.eid is not null");
            db.ColumnNames = $@"b.eid as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName ";

            db.AddWhereByTextBox("b.usercode", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpEmployeeName, QueryOperator.Like);

            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int totalPage);

            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// 获取销售员配置
        /// </summary>
        /// <returns>销售员关系集合</returns>
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName,
            string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists non-deleted leaf employees with this shop's salesman relation, using the same
            // RelationsType and LIKE filter rules as the employee relation list.
            db.PageSize = pageSize;

            db.AddSelect("Bas_Employee b LEFT JOIN RaldalinEmployeeSalesManRelations qc on b.eid=qc.ErpEtypeID and qc.shopID=" + shopID.ToString(), "b.eid");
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
            db.ColumnNames = $@"qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.Eid as ErpEtypeID,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Like);
            }

            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.Like);
            }

            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int totalPage);
            return dt.ToEntitiyList<RaldalinEmployeeSalesManRelations>();
        }

        /// <summary>
        /// 根据购物平台销售员Id获取员工信息
        /// </summary>
        /// <param name="SalesManId">购物平台销售员Id</param>
        /// <returns>EtypeInfo对象</returns>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            // Resolves a salesman through the top(1) salesman relation for this shop. Here etypeid
            // carries the EID rather than the type id.
            var sql = $@"
                select EID as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,Eid as Erec,DID as DtypeID
                from Bas_Employee e where
                Eid in (select top(1) ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 获取往来单位-销售员关联表，并读取核算往来单位与员工(销售员)的关系
        /// </summary>
        /// <param name="param">查询参数</param>
        /// <returns>往来单位|销售员 集</returns>
        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam param)
        {
            
            // Chains customer, customer relation, the customer's employee and that employee's
            // salesman relation, all with inner joins. Only non-deleted leaf customers linked in
            // this shop whose employee is also linked as a salesman appear.
            var sql = $@"select 
                                qcr.EcShopStoreID,qcr.EcShopStoreNo,qcr.EcShopStoreName,
                                 b.bId as ErpBtypeId,b.usercode as ErpBtypeNo,b.FullName as ErpBtypeName,
                                qesr.EcShopSalesManID AS EcShopEmployeeID,qesr.EcShopSalesManNo AS EcShopEmployeeNo,qesr.EcShopSalesManName AS EcShopEmployeeName,
                                e.eid as ErpEtypeId,e.usercode as ErpEtypeNo,e.FullName AS ErpEtypeName 
                                FROM  Bas_BType b 
                                INNER JOIN RaldalinCustomerRelations qcr ON qcr.ErpBtypeID=b.Bid AND qcr.shopId={param.shopId}
                                INNER JOIN Bas_Employee e ON e.EID=b.EID
                                INNER JOIN RaldalinEmployeeSalesManRelations qesr ON qesr.ErpEtypeID=e.Eid AND qesr.shopId={param.shopId}
                                WHERE b.deleted=0 AND b.sonnum=0  
                                ";

            db.PageSize = param.pageSize;
            // The chain is paged on the employee id with all columns selected, and the counts are
            // returned inside the PageResult together with the requested page size.
            db.AddSelect("( "+sql+ ") a", "a.ErpEtypeId");
            db.ColumnNames = "*";
            int rowCount = 0;int totalPage = 0;
            var dt = db.GetResultToTable(param.pageIndex, out rowCount, out totalPage);
            return new PageResult<List<RaldalinCustomerSalesManRelationUploadLog>>
            {
                data = dt.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),
                pageCount = totalPage,
                pageSize = param.pageSize,
                rowCount = rowCount
            };
        }



        /// <summary>
        /// 根据仓库编号获取仓库信息
        /// </summary>
        /// <param name="krec">仓库rec</param>
        /// <returns>仓库信息</returns>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            // Looks up a warehouse by internal kid, including its stock class id. GetErpType uses
            // this for the shop's default warehouse.
            string sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,kid as Krec,sid as StypeID from bas_stock where kid=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// 根SQL读取仓储关系对象
        /// </summary>
        /// <param name="cfg">参数集合</param>
        /// <param name="kids">前台传入的仓储Krec集合</param>
        /// <returns>仓储关系对象集合</returns>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            string krecs = kids.ToJoinSqlString();
            // Returns this shop's storage relations for the given shop-side storage ids, joined to
            // existing ERP warehouses. Each row carries the warehouse's default, non-deleted cargo
            // id, or null when none exists.
            string sql = $@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.KID as ERPType,
               (select top 1 CONVERT(varchar,CargoID) from Bas_CargoType where KID=k.Kid and deleted=0 and IsDefault=1) as cargoId
                from RaldalinStorageRelations  a
                left join bas_stock k on a.ErpStorageID=k.Kid and shopID='{cfg.shopID}'
                where a.ErpStorageID=k.Kid and
                EcShopStorageID in({ krecs}) and shopID='{cfg.shopID}'";
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }

        /// <summary>
        /// 根据购物平台仓储Id获取Ktype信息
        /// </summary>
        /// <param name="StorageId">购物平台仓库Id</param>
        /// <returns>Ktype对象</returns>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            // Resolves a warehouse through the top(1) storage relation for this shop and shop-side
            // storage id.
            var sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec from bas_stock 
                      where kid in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// 根据父类编号获取子类集
        /// </summary>
        /// <param name="parid">父id信息</param>
        /// <returns>KtypeInfo集合</returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            WebHelper.GetRequestParam("stypeID");
            db.AddInParam("parid", parid);
            string sql = "";
            // Warehouse tree lookup. The root key "00000" adds a parid!='root' condition, and
            // deleted warehouses are excluded.
            if (parid != "00000")
                sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec from bas_stock where deleted=0 and parid=@parid ";
            else
                sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec from bas_stock where deleted=0 and parid=@parid  and parid!='root'";
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// 根据购物平台店铺仓库编号获取QctStorageRelations信息
        /// </summary>
        /// <param name="storagNo">购物平台仓库Code</param>
        /// <returns>仓储关系对象集合</returns>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcStoragNo(IDataBase db, int shopId, List<string> storagNo)
        {
            string stmNo = storagNo.ToJoinSqlString();
            // Returns storage relations for the given shop-side storage numbers, enriched with the
            // warehouse type id, stock class and cargo id. Because those joins are inner,
            // relations lacking any of them are left out.
            string sql = $@"select a.*,b.typeId as ERPType,s.SID,s.TypeId as StypeId,s.UserCode as StypeNo,s.FullName as StypeName,car.CargoID
                            from RaldalinStorageRelations a inner join Bas_Stock b on a.ErpStorageID=b.KID inner join Bas_SType s on s.SID=b.SID inner join Bas_CargoType car on car.KID=b.KID
                           where EcShopStorageNo in({stmNo}) and shopID='{shopId}'";
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }

        /// <summary>
        /// 根据父类编号获取子类集
        /// </summary>
        /// <param name="parid">父id信息</param>
        /// <returns>DtypeInfo集合</returns>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            // Department tree lookup. The root key "00000" adds a parid!='root' condition, and
            // only non-deleted departments are listed.
            if (parid != "00000")
                sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,DID as Drec from Bas_Department where deleted=0 and  parid=@parid";
            else
                sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,DID as Drec from Bas_Department where deleted=0 and parid=@parid and parid!='root'";
            return db.GetEntityList<DtypeInfo>(sql);
        }

        /// <summary>
        /// 根据编码获取部门信息
        /// </summary>
        /// <param name="dtypeid">dtypeid</param>
        /// <returns>Dtype对象</returns>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            // Looks up a department by type id without a deleted filter.
            string sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,DID as Drec from Bas_Department where typeid=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// 根据Drec编号获取部门信息
        /// </summary>
        /// <param name="drec">drec</param>
        /// <returns>Dtype对象</returns>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            // Looks up a department by internal DID; GetErpType uses this for the shop's default
            // department and checks the returned soncount.
            string sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,DID as Drec from Bas_Department where DID=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// 返回自定义字段信息
        /// </summary>
        /// <param name="billType">订单类型</param>
        /// <returns>自定义字段列表</returns>
        public override List<CustomFieldData> GetCustomFieldData(IDataBase db, string billType)
        {
            var list = new List<CustomFieldData>();
            // Reads the user-defined header columns (DetailPart 0) that are marked for display for
            // the given bill type, pairing each display name with its column name.
            var sql = "select b.DisplayName,a.UserDefineColumnName " +
                      "from Sys_Column_UserDefineDisplayName a " +
                      "inner join Sys_Column_UserDefine b on a.ColumnID = b.ColumnID " +
                      "inner join Sys_Column_ConfigMoudle c on b.ConfigModuleID = c.ConfigModuleID and c.DetailPart = 0 " +
                      "where c.billtype=@billType and b.IsDisplay = 1 ";
            db.AddInParam("billType", billType);
            var dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }
            // Each row becomes a field whose Label is the display name and whose DataField is the
            // column name. No rows, or no table, gives an empty list rather than null.
            foreach (DataRow row in dt.Rows)
            {
                var customField = new CustomFieldData
                {
                    Label = row["DisplayName"].ToString(),
                    DataField = row["UserDefineColumnName"].ToString()
                };
                list.Add(customField);
            }
            return list;
        }
    }
}
