/*
 * Maps a shop's settings and e-commerce records onto rows of the database tables btype, employee,
 * Department, stock, ptype and stype, and keeps per-shop relation tables that pair shop-side IDs
 * with those rows. Most methods first add named parameters to the IDataBase instance with
 * AddInParam and then run the SQL that uses them. Paged lists are built on the same instance
 * through AddSelect, AddFilter, ColumnNames and PageSize before GetResultToTable runs the page.
 * Customer lookup for an order first tries a saved relation, then matching by phone, name or code,
 * then inserting through Gp_InsertB, saves the relation and re-reads it. The CanNot methods
 * assemble UNION ALL queries that sort records into reason groups for sync screens.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.QF;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFSP.V94
{
    /// <summary>
    /// Overrides of IConfig members for the V94 QFSP database layout; the class declares no fields,
    /// so every result depends only on the arguments and the IDataBase instance passed in.
    /// </summary>
    public class Config : IConfig
    {
        //账套
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Opens its own connection from server, user and password instead of taking an
            // IDataBase, because the account-set list is read from the ZtDb table in the master
            // database. Each row becomes a ZTModel, with ZT taken from dbname and ZTName from
            // ztname.
            var db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw));
            string sql = "SELECT [ztid],[dbname],[ztname] FROM [master].[dbo].[ZtDb]";
            DataTable table = db.GetDataTable(sql);
            List<ZTModel> ztResult = new List<ZTModel>();
            ZTModel model;
            // An empty ZtDb table yields an empty list rather than null; a DBNull column becomes
            // an empty string through ToString.
            for (int i = 0; i < table.Rows.Count; i++)
            {
                model = new ZTModel { ZT = table.Rows[i]["dbname"].ToString(), ZTName = table.Rows[i]["ztname"].ToString() };
                ztResult.Add(model);
            }
            return ztResult;
        }

        /// <summary>
        /// Builds the RaldalinConfigErp for a shop from the record numbers cfg.Brec, cfg.Erec,
        /// cfg.Drec and cfg.Krec. Every rejected case, and every exception thrown inside the try,
        /// ends in a null return, so callers can only tell that the configuration is unusable, not
        /// why.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            try
            {

                // The btype and employee records must both exist and be leaf records; a record
                // with Soncount 3, for example, makes the whole result null.
                var btype = GetBtypeInfoByBrec(db, cfg.Brec);
                if (btype == null || btype.Soncount != 0)
                {
                    return null;
                }

                var employee = GetEmployeeInfoByErec(db, cfg.Erec);
                if (employee == null || employee.Soncount != 0)
                {
                    return null;
                }

                // The Department record is optional: it is not null-checked and its Soncount is
                // not tested, and DTypeId becomes null through the ?. operator when no row matches
                // cfg.Drec.
                var dtype = GetDtypeInfoByDrec(db, cfg.Drec);

                // The stock record follows the same rule as btype: it must exist and have Soncount
                // 0.
                var ktype = GetKtypeInfoByKrec(db, cfg.Krec);
                if (ktype == null || ktype.Soncount != 0)
                {
                    return null;
                }


                // BTypeId2 takes BtypeID2, which GetBtypeInfoByBrec fills from the JSBRec column,
                // and falls back to BtypeID when that is empty. EtypeId2 does not come from the
                // employee found above but from the employee rec stored in raldalinExtConfig for
                // this shop, through GetEtype2.
                var model = new RaldalinConfigErp
                {
                    BTypeId = btype.Brec.ToString(),
                    BTypeId2 = string.IsNullOrEmpty(btype.BtypeID2) ? btype.BtypeID : btype.BtypeID2,
                    ETypeId = employee.Erec.ToString(),
                    EtypeId2 = GetEtype2(db, cfg.shopID),
                    DTypeId = dtype?.Drec.ToString(),
                    KTypeId = ktype.Krec.ToString(),
                    BTypeId3 = ""

                };
                // BTypeId and ETypeId are required; an empty value for either returns null just as
                // a missing record does.
                if (string.IsNullOrEmpty(model.BTypeId) || string.IsNullOrEmpty(model.ETypeId))
                {
                    return null;
                }

                // The delivery-fee product is resolved only when extCfg.dlyFeePrec is set. If no
                // ptype row matches that rec, reading .Prec throws, and the catch turns the whole
                // configuration into null rather than leaving only this field empty.
                if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
                {
                    model.DlyFeePTypeId = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec).Prec.ToString();
                }
                else
                {
                    model.DlyFeePTypeId = "";
                }

                // AtypeId is set only when ExtInfo holds an atypeId keyword entry with a value;
                // the lookup goes through the implementation SyncFactory returns for this shop ID,
                // and an unmatched id gives an empty string.
                if (cfg.ExtInfo != null && cfg.ExtInfo.Count() > 0)
                {
                    var atype = cfg.ExtInfo.Find(
                        f => f.KeyWord == EnumIdentification.atypeId.ToString());
                    if (atype != null && !string.IsNullOrEmpty(atype.KeyValue))
                    {
                        var item = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, atype.KeyValue);
                        model.AtypeId = item != null ? item.aTypeId : "";
                    }
                }

                // The last check returns null when KTypeId is empty, so a usable result always
                // carries a stock id.
                return string.IsNullOrEmpty(model.KTypeId) ? null : model;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the employee typeid whose rec is stored in raldalinExtConfig under the
        /// ConstantSet.ETypeId keyword for the shop. Both sides of the join are converted to
        /// VARCHAR because keyvalue is compared as text against the numeric rec. With no config row
        /// the method returns an empty string; with a config row but no matching employee the LEFT
        /// JOIN still yields a row, and its null etypeid turns into an empty string through
        /// ToString. The method is virtual, so subclasses can swap the lookup.
        /// </summary>
        public virtual string GetEtype2(IDataBase db, int shopID)
        {
            string sql = @" SELECT etypeid FROM (
                    (SELECT keyvalue FROM raldalinExtConfig q WHERE keyword =@keyWord AND shopId = @ShopId) QEC
                    LEFT JOIN(SELECT REc as erec, typeid as etypeid from employee) e on CONVERT(VARCHAR,QEC.keyvalue) = CONVERT(VARCHAR,e.erec) )";
            // Parameter names match the @keyWord and @ShopId placeholders in the SQL above and
            // must be added before GetDataRow runs it.
            db.AddInParam("keyWord", ConstantSet.ETypeId);
            db.AddInParam("ShopId", shopID);
            var row = db.GetDataRow(sql);
            if (row == null)
            {
                return "";
            }
            return row.ItemArray.FirstOrDefault()?.ToString();
        }

        /// <summary>
        /// Finds the btype row linked to an e-commerce user for this shop through
        /// RaldalinCustomerRelations. top(1) limits the lookup to one relation row even when
        /// several exist, and deleted btype rows are ignored. In this overload btypeid holds b.Rec
        /// and etypeid holds the linked employee's typeid.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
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
        /// Same relation lookup for an order, except that etypeid here carries the employee rec
        /// instead of its typeid. Only when no relation exists does it fall through to automatic
        /// matching, and only if ExtInfo has an AutoDownLoadCustomer entry with a value;
        /// config.ExtInfo is read without a null check, so callers must supply a list.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            var sql = @"
                select b.Rec as btypeid,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.Rec as Brec,
                e.rec as etypeid
                from btype b
                left join employee e on e.rec=b.erec
                where  b.deleted=0 and
                b.Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId", order.userID);
            db.AddInParam("shopID", shopId);
            // A btype found through an existing relation is returned at once, so matching and
            // insertion run only for users not yet linked for this shop.
            var btype = db.GetEntity<BtypeInfo>(sql);
            if (btype != null)
            {
                return btype;
            }

            RaldalinExtConfig raldalinExtConfig = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AutoDownLoadCustomer.ToString());
            if (raldalinExtConfig == null || string.IsNullOrEmpty(raldalinExtConfig.KeyValue))
            {
                return null;
            }

            // GetBtypeInfo saves a new relation and then calls this method again, so the second
            // pass finds the relation at the first query and returns the row in the same shape as
            // a normal lookup.
            return GetBtypeInfo(db, config, raldalinExtConfig, order, shopId);
        }

        /// <summary>
        /// Tries to match an unlinked btype row to the order's user and links it, inserting a new
        /// btype when nothing matches. KeyValue is searched for the names of
        /// AutoDownLoadCustomerEnum members with an ordinal substring test, and each step runs only
        /// if its name occurs. The steps run in order: phone, store name, store code, insert. For
        /// example, a KeyValue containing BTypeMobile and BTypeStoreCode tries phone, skips name,
        /// then tries code.
        /// </summary>
        private BtypeInfo GetBtypeInfo(IDataBase db, RaldalinConfig config, RaldalinExtConfig raldalinExtConfig, OrderIndexResult order, int shopId)
        {
            // Guard for direct calls; the public caller already rejects an empty KeyValue.
            if (string.IsNullOrEmpty(raldalinExtConfig.KeyValue))
            {
                return null;
            }
            #region--自动获取客户 匹配成功就返回一个btype

            BtypeInfo btype = null;
            // Store details are requested from the service once and reused by the phone and code
            // steps, and are passed to InsertBType so it only calls the service again when this
            // result is null.
            var ecShopStoreInfo = GetShopBTypeInfo(config, order);
            if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.BTypeMobile.ToString(), StringComparison.Ordinal) > -1
                && ecShopStoreInfo != null && !string.IsNullOrEmpty(ecShopStoreInfo.Tel))
            {
                // Phone matching compares the store's Tel against Tel, Fax and LinkPhone, and TOP
                // 1 picks a single row when several match. The NOT EXISTS clause skips btype rows
                // already linked for this shop, so one row is never linked to two users of the
                // same shop by this path.
                var sql = @"SELECT TOP 1  b.typeid AS btypeid,b.usercode AS storeNo,b.fullname AS bfullname,b.soncount,b.parid,b.Rec AS Brec 
                      FROM btype b 
                      left join employee e on e.typeId=b.typeId
                      WHERE  (b.Tel=@Mobile OR b.Fax=@Mobile OR b.LinkPhone=@Mobile) and
                     NOT EXISTS(select ErpBtypeID from RaldalinCustomerRelations where ErpBtypeID=b.Rec and shopId=@shopId)";
                db.AddInParam("Mobile", ecShopStoreInfo.Tel);
                db.AddInParam("shopId", shopId);
                btype = db.GetEntity<BtypeInfo>(sql);
            }
            if (btype == null)
            {
                // Name matching uses order.userName rather than the store details, so it can still
                // run when the store lookup returned null.
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.BTypeStoreName.ToString(), StringComparison.Ordinal) > -1)
                {
                    var sql = @"SELECT TOP 1  b.typeid AS btypeid,b.usercode AS storeNo,b.fullname AS bfullname,b.soncount,b.parid,b.Rec AS Brec  
                      FROM btype b left join employee e on e.typeId=b.typeid WHERE b.FullName = @FullName and
                     NOT EXISTS(select ErpBtypeID from RaldalinCustomerRelations where erpbtypeId=b.Rec and shopId=@shopId);";
                    db.AddInParam("FullName", order.userName);
                    db.AddInParam("shopId", shopId);
                    btype = db.GetEntity<BtypeInfo>(sql);
                }
            }
            if (btype == null)
            {
                // Code matching compares the store's storeNo with btype.userCode and needs store
                // details that include storeNo.
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.BTypeStoreCode.ToString(), StringComparison.Ordinal) > -1 && ecShopStoreInfo != null && !string.IsNullOrEmpty(ecShopStoreInfo.storeNo))
                {
                    var sql = @"SELECT TOP 1  b.typeid AS btypeid,b.usercode AS storeNo,b.fullname AS bfullname,b.soncount,b.parid,b.Rec AS Brec  
                      FROM btype b left join employee e on e.typeId=b.typeid 
                     WHERE b.userCode=@userCode and
                     NOT EXISTS(select ErpBtypeID from RaldalinCustomerRelations where erpbtypeId=b.Rec and shopId=@shopId)";
                    db.AddInParam("userCode", ecShopStoreInfo.storeNo);
                    db.AddInParam("shopId", shopId);
                    btype = db.GetEntity<BtypeInfo>(sql);
                }
            }
            #endregion
            // When no step matched, a new btype is inserted. InsertBType returns null when no
            // store details could be obtained, and then no relation is saved and the method
            // returns null.
            if (btype == null)
            {
                #region--自动新增客户
                ecShopStoreInfo = InsertBType(db, config, order, ecShopStoreInfo);
                if (ecShopStoreInfo == null)
                {
                    return null;
                }
                // This in-memory BtypeInfo only supplies the values for the relation row below;
                // the caller receives the row re-read at the end, not this object.
                btype = new BtypeInfo { Brec = ecShopStoreInfo.storeID, BtypeID2 = order.dlyCorpCode, BUserCode = ecShopStoreInfo.storeNo, BFullName = order.userName, Soncount = order.itemsQty.ToInt32IfNull(0) };
                #endregion
            }

            #region--成功新增QctCustomerRelations表
            // The relation stores the btype's code and name, the order's user ID parsed as an int,
            // and the btype code again as EcShopStoreNo. If SetStoreRelations reports failure,
            // null is returned and the recursive re-read is skipped.
            RaldalinDal qfDal = new RaldalinDal();
            //获取门店对应信息
            RaldalinCustomerRelations qmStoreRelations = new RaldalinCustomerRelations
            {
                ErpBtypeNo = btype.BUserCode,
                ErpBtypeName = btype.BFullName,
                ErpBtypeID = btype.Brec.ToString(),
                EcShopStoreID = order.userID.ToInt(),
                EcShopStoreName = order.userName,
                EcShopStoreNo = btype.BUserCode,
                shopID = shopId
            };
            if (!qfDal.SetStoreRelations(db, qmStoreRelations, ""))
            {
                return null;
            }
            #endregion
            // Re-read through the public overload; with the relation now saved, its first query
            // returns the linked row.
            return GetErpBtypeByEcShopUserId(db, config, shopId, order);
        }

        /// <summary>
        /// Asks the service for the store whose storeId equals order.userID, with page 1 and
        /// pageSize 1, so at most one store comes back. A negative result code gives null, and an
        /// empty storeList also gives null through FirstOrDefault.
        /// </summary>
        private StoreModel GetShopBTypeInfo(RaldalinConfig config, OrderIndexResult order)
        {
            var api = new RaldalinServiceAPI(config.appSecret, config.AccessToken, config.shopID);
            var dicParam = new Dictionary<string, string>();
            dicParam["storeId"] = order.userID;
            dicParam["page"] = "1";
            dicParam["pageSize"] = "1";

            var result = api.GetStoreList(dicParam);
            if (result.code < 0)
            {
                return null;
            }
            return result.result.storeList.FirstOrDefault();
        }

        /// <summary>
        /// Inserts a btype for the order's user through the Gp_InsertB procedure and returns the
        /// store details with storeID set to the new row's Rec. Numbering is seeded from the
        /// highest-Rec leaf btype: if that Rec is 120, CurrIndexRec is 120 and nrec is 121; with no
        /// qualifying row both start at 0 and 1. The insert runs even when no store details were
        /// found, but the method then returns null.
        /// </summary>
        private StoreModel InsertBType(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {

            // Store details are fetched here only when the caller could not supply them.
            if (rtnStore == null)
            {
                rtnStore = GetShopBTypeInfo(config, order);
            }
            #region--生成编码
            DataTable dt = GetBtypeByRec(db);
            int maxNum = 0;
            string maxBtypeId = string.Empty;
            if (dt != null && dt.Rows.Count > 0)
            {
                // A Rec that does not parse as an int leaves maxNum at 0, so nrec becomes 1.
                int.TryParse(dt.Rows[0]["Rec"].ToString(), out maxNum);
                maxBtypeId = dt.Rows[0]["typeId"].ToString();
            }
            string p_TypeId = "";
            string p_nrec = "";
            #endregion
            // Parid "00000" is the value the ListByParID methods treat as the top level, so the
            // new record sits there. Code and name come from order.userCode and order.userName,
            // and the remaining business fields get empty or zero defaults.
            db.AddInParam("CurrIndexRec", maxNum);
            db.AddInParam("Parid", "00000");
            db.AddInParam("UserCode", order.userCode);
            db.AddInParam("FullName", order.userName);
            db.AddInParam("Name", "");
            db.AddInParam("Area", 0);       //地域
            db.AddInParam("Address", "");
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");    //联系人
            db.AddInParam("TaxNumber", ""); //税务登记号
            db.AddInParam("Bank", "");      //开户银行
            db.AddInParam("Account", "");   //帐号
            db.AddInParam("CreditCount", 0);//信用额度
            db.AddInParam("Artotal00", 0); //应收账款金额
            db.AddInParam("Aptotal00", 0); //应付帐款共计
            db.AddInParam("Comment", "");   //备注 
            db.AddInParam("PYZJM", "");
            db.AddInParam("PriceMode", 1);
            db.AddInParam("FirstCheck", 0);
            db.AddInParam("CreditDays", 2);//信用天数
            db.AddInParam("UnitType", 0);//往来类型
            db.AddInParam("Email", "");
            db.AddInParam("Fax", "");
            db.AddInParam("ID_Card", "");//证件号码
            db.AddInParam("LinkPhone", "");//联系电话
            db.AddInParam("corporation", "");//法人代表
            db.AddInParam("ProjectType", 0);//核算方式类型
            db.AddInParam("scope", "");
            db.AddInParam("WBZJM", "");
            db.AddInParam("sendway", "");
            db.AddInParam("TypeID", maxBtypeId);
            db.AddInParam("nrec", maxNum + 1);
            db.AddInParam("erec", "");
            db.AddInParam("Flags", 0);
            db.AddInParam("ifStopSale", 0);
            db.AddInParam("GSPValidityPeriod", null);
            db.AddInParam("GMPGSPCode", "");
            db.AddInParam("YfQuota", 0);
            db.AddInParam("UserRec", 0);
            db.AddInParam("YsTotal00", 0); //期初应收款
            db.AddInParam("YFTotal00", 0);//期初应付款
            db.AddInParam("ckdz", "");//超账地址
            db.AddInParam("WebUniCode", null);
            db.AddInParam("JSBrec", 0);
            db.AddInParam("posid", 0);
            // TypeID and nrec are also registered as in-out parameters of size 25; their returned
            // values are not read, and the new row is found again by its UserCode below.
            db.AddInOutParam("TypeID", DbType.String, 25, p_TypeId);
            db.AddInOutParam("nrec", DbType.Int32, 25, p_nrec);
            db.ExecProc("Gp_InsertB");
            // The new row is located by UserCode, so this relies on order.userCode matching the
            // code just inserted.
            var sql = @"SELECT * FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo", order.userCode);
            var row = db.GetDataRow(sql);
            if (rtnStore != null)
            {
                rtnStore.storeID = row["Rec"].ToString();
            }
            return rtnStore;
        }
        /// <summary>
        /// Returns at most one row: the non-deleted leaf btype (sonnum 0) with the highest Rec
        /// whose typeid does not start with '9'. Its Rec and typeId seed the numbering in
        /// InsertBType.
        /// </summary>
        private DataTable GetBtypeByRec(IDataBase db)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append("SELECT ");
            strSQL.Append("TOP 1 a.Rec,a.typeId ");
            strSQL.Append("From  ");
            strSQL.Append("btype a  ");
            strSQL.Append("WHERE a.sonnum=0  ");
            strSQL.Append("and a.deleted=0  ");
            strSQL.Append("And (Left(a.typeid,1) <> '9') ");
            strSQL.Append("ORDER BY a.Rec DESC ");
            return db.GetDataTable(strSQL.ToString());
        }
        /// <summary>
        /// Removes this shop's customer relations whose ErpBtypeID no longer matches any btype rec.
        /// shopId is an int, so only digits can enter the concatenated SQL.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            var sql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join btype b on b.rec=qc.ErpBtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Looks up btype by rec; besides the common columns it maps JSBRec to BtypeID2 and
        /// ChangeID to BtypeID4, and GetErpType reads BtypeID2 from here.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            var sql = @"select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec,JSBRec as BtypeID2,ChangeID as BtypeID4,SendWay from btype where rec=@brec";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up btype by typeid, with no check on deleted.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            var sql = @"select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec from btype where typeid=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Delegates with onlyType false, so rows with and without children are returned.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Lists the child btype rows under parid, keeping only non-deleted rows whose typeid
        /// starts with '0' and whose ifUnitType is not 1. Soncount is filled from sonnum here,
        /// unlike the single-row lookups that read soncount. For the top level "00000" rows whose
        /// parid is 'root' are also excluded, and onlyType keeps only rows with sonnum above 0.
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
            if (onlyType)
            {
                sql += " and sonnum>0 ";
            }
            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        /// Packs the filter strings into a QueryPageParam; rowCount is copied from query afterwards
        /// because the other overload writes the record count back into that object.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var dicWhere = new Dictionary<string, string>();
            dicWhere.Add("ErpNo", ErpNo);
            dicWhere.Add("ErpName", ErpName);
            dicWhere.Add("RelationsType", RelationsType);
            var query = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            var result = GetRaldalinCustomerRelations(db, query);
            rowCount = query.rowCount;
            return result;
        }

        /// <summary>
        /// Lists leaf, non-deleted btype rows with ifUnitType other than 1, each with its relation
        /// for this shop when one exists. The LEFT JOIN keeps unlinked rows, whose qc columns come
        /// back null.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // For a shop QFHelper reports as a reader shop, only rows whose typeid does not start
            // with '0' and that are referenced by a non-deleted PosInfo are listed; otherwise only
            // typeids starting with '0'.
            var isReaderShop = QFHelper.IsReaderShop(db, query.shopId);
            var where = GetProductWhereByDcWhere(db, query.dicWhere);
            if (isReaderShop)
            {
                where += " and left(b.typeid,1)<>'0' and b.Rec in (select PosToBTypeRec from PosInfo where deleted=0)";
            }
            else
            {
                where += " and left(b.typeid,1)='0'";
            }
            // shopId is formatted into two places: the shopID output column and the join condition
            // that limits relations to this shop. The filter string is appended after the fixed
            // WHERE, which is why each clause starts with " and".
            string sql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.rec as ErpBtypeID,
                                b.usercode as ErpBtypeNo,
                                b.fullname as ErpBtypeName,
								b.LinkPhone ErpBtypeTel,
                                qc.CreateTime,
								b.AddDate ErpCreateTime,
								{0} shopID,
								qc.YsTotal,qc.YfTotal,
								b.Address Address
                            from btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID={1}
                            where deleted=0 and sonnum=0 and b.ifUnitType<>'1' {2}",
                query.shopId, query.shopId, where);
            // The query is wrapped as derived table y keyed by y.ErpBtypeID, and GetResultToTable
            // returns the page and reports totals, which are copied back into query.
            db.AddSelect(@"(" + sql + @")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pages;
            int records;
            var dt = db.GetResultToTable(query.pageIndex, out records, out pages);
            query.rowCount = records;
            query.pageCount = pages;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Turns the filter dictionary into SQL fragments that each begin with " and" and adds the
        /// matching parameters to db. A null or empty dictionary gives an empty string, and keys
        /// whose values are blank add nothing.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            string erpNo = null, ErpName = null, productFromType = null, parId = null;

            var where = new StringBuilder();

            // ErpNo is an exact match only when ErpNoQueryOperator is present and resolves to
            // Equal; otherwise it becomes a contains match, so "C01" looks for %C01%.
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                string erpNoQueryOperator;
                if (dicWhere.TryGetValue("ErpNoQueryOperator", out erpNoQueryOperator) && !string.IsNullOrWhiteSpace(erpNoQueryOperator) && erpNoQueryOperator.ToEnum(QueryOperator.Equal) == QueryOperator.Equal)
                {
                    db.AddInParam("ErpNo", erpNo);
                    where.Append(" and b.usercode = @ErpNo");
                }
                else
                {
                    db.AddInParam("ErpNo", "%" + erpNo + "%");
                    where.Append(" and b.usercode like @ErpNo");
                }
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                where.Append(" and b.fullname like @ErpName");
            }

            // RelationsType "1" keeps linked rows, "2" unlinked rows, and any other value adds no
            // condition. The clauses use the qc alias, so the outer query must join the relation
            // table as qc.
            if (dicWhere.TryGetValue("RelationsType", out productFromType) && !string.IsNullOrWhiteSpace(productFromType))
            {
                switch (productFromType)
                {
                    case "1"://已关联
                        where.Append(" and qc.ID is not null");
                        break;
                    case "2": //未关联
                        where.Append(" and qc.ID is null");
                        break;
                }
            }

            // ParID matches by prefix: for "00001", length 5 gives left(b.parid,5)=@ParID, which
            // keeps rows whose parid begins with that value.
            if (dicWhere.TryGetValue("ParID", out parId) && !string.IsNullOrWhiteSpace(parId))
            {
                db.AddInParam("ParID", parId);
                where.Append(string.Format(" and left(b.parid,{0})=@ParID", parId.Length));
            }

            return where.ToString();
        }

        /// <summary>
        /// Returns only the first page of at most 10 rows of leaf, non-deleted btype with typeid
        /// starting '0' and ifUnitType other than 1, joined to this shop's relations. A non-empty
        /// erpNo narrows the list to an exact usercode match.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            int rowCount;
            var currIdex = 1;
            var currShowNum = 10;
            var pageCount = 1;

            db.PageSize = currShowNum;
            db.AddSelect("btype b LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID=" + shopId, "b.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("b.ifUnitType<>1");
            db.AddFilter("left(b.typeid,1)='0'");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.rec as ErpBtypeID,
                               b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(erpNo))
            {
                db.AddWhereByTextBox("b.usercode", erpNo, QueryOperator.Equal);
            }
            var dt = db.GetResultToTable(currIdex, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Lists relation rows whose btype row still exists. Both text filters go to
        /// AddWhereByTextBox with Like, whatever their value.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN btype b on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.rec is not null");
            db.ColumnNames = @"b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpCustomerNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpCustomerName, QueryOperator.Like);
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Gathers btype rows needing sync action, grouped by Reason. 1: unlinked active leaf rows
        /// with typeid starting '0', no failure entry and a usercode no other leaf row shares. 2:
        /// linked rows whose name, code or AR/AP totals differ from the saved relation. 3:
        /// relations whose btype is gone, deleted, non-leaf or stopped. 4: usercodes shared by
        /// several leaf rows. 5: failures stored for this shop.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var reasonTypeArr = ReasonType.Split(',');
            // Split returns one empty entry for an empty string, so an empty ReasonType counts as
            // all, as does any list containing "0". "1,3", for example, builds only parts 1 and 3.
            var all = reasonTypeArr.Length == 0 || reasonTypeArr.Contains("0") || reasonTypeArr.Contains("");
            var sb = new StringBuilder();
            if (all || reasonTypeArr.Contains("1"))
            {
                sb.AppendFormat(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                ARTotal as YsTotal ,APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.LinkPhone as  ErpBtypeTel
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and b.ifUnitType<>1 and left(b.typeid,1)='0' and b.StopSale=0
                and Not EXISTS(select usercode from btype where deleted=0 and sonnum=0 and usercode=b.usercode and b.rec!=rec ) 
               ", shopID);
            }
            if (all || reasonTypeArr.Contains("2"))
            {
                // The UNION ALL separator is added only after an earlier part, so the first
                // selected part never starts with one.
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                ARTotal as YsTotal ,APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.LinkPhone as  ErpBtypeTel
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and b.ifUnitType<>1 and left(b.typeid,1)='0' and b.StopSale=0
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and Not EXISTS(select usercode from btype where deleted=0 and sonnum=0 and usercode=b.usercode and b.rec!=rec )", shopID);
            }
            if (all || reasonTypeArr.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec AND b.deleted=0 and b.sonnum=0 and b.StopSale=0 and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            if (all || reasonTypeArr.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // This part has no shop placeholder and uses Append. Each duplicated code yields
                // one row, with rec and fullname taken from one of the rows sharing it by TOP 1
                // subqueries.
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,'' as  ErpBtypeTel
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 GROUP BY b.UserCode HAVING count(1) > 1");
            }
            if (all || reasonTypeArr.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,'' as  ErpBtypeTel
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 where qpf.shopID={0}
                ", shopID);
            }

            // The union is paged as derived table y keyed by ErpBtypeID, with optional contains
            // filters on code and name, and sorted so lower Reason values come first.
            db.PageSize = pageSize;
            db.AddSelect(string.Format(@"({0}) y", sb), "y.ErpBtypeID");

            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            db.SortColumnNames = "y.Reason asc";
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Looks up Department by rec; GetErpType uses this for cfg.Drec.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            var sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where rec=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up Department by typeid.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            var sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where typeid=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// Either branch selects the non-deleted Department rows as DtypeInfo.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            var sql = "";
            if (parid != "00000")
            {
                sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where deleted=0";
            }
            else
            {
                sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where deleted=0 ";
            }
            return db.GetEntityList<DtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up stock by rec; GetErpType rejects the result when it has children.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            var sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock where rec=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Finds the stock row linked to a shop storage ID for this shop through
        /// RaldalinStorageRelations, using at most one relation row.
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID,string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            var sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock 
                      where rec in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }


        /// <summary>
        /// Matches the given value against stock.rec.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            var sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock where rec=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Lists non-deleted stock rows under parid, leaving out typeid '99999'; for the top level
        /// "00000" rows whose parid is 'root' are also excluded. Soncount is filled from sonnum.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            var sql = "";
            if (parid != "00000")
            {
                sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where deleted=0 and parid=@parid and typeid<>'99999'";
            }
            else
            {
                sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where deleted=0 and parid=@parid  and parid!='root' and typeid<>'99999'";
            }
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up ptype by rec; GetErpType uses it for the delivery-fee product.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            var sql = @"select typeid as ptypeid,usercode as pusercode,fullname as pfullname,soncount,parid,rec as prec from ptype where rec=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up ptype by typeid.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            var sql = @"select typeid as Ptypeid,usercode as Pusercode,fullname as Pfullname,soncount,parid,rec as Prec from Ptype where typeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Delegates with onlyType false.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Lists non-deleted ptype children of parid; at the top level rows with parid '0' are left
        /// out, and onlyType keeps only rows with Soncount above 0.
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
            return db.GetEntityList<PtypeInfo>(sql);
        }

        /// <summary>
        /// Removes this shop's employee relations whose ErpEtypeID no longer matches any employee
        /// rec.
        /// </summary>
        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            var sql = @"delete RaldalinEmployeeRelations where ID in 
                                         (select qc.ID from RaldalinEmployeeRelations qc 
                                         left join Employee b on b.rec=qc.ErpEtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Pages non-deleted leaf employees with their relation for this shop; RelationsType "1"
        /// keeps linked rows, "2" unlinked ones, and other values keep both. Code and name filters
        /// use contains matching and apply only when non-empty.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect(@"employee b LEFT JOIN RaldalinEmployeeRelations qc on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID, "b.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            if (RelationsType == "1")//已关联
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null"); //未关联
            }
            db.ColumnNames = @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.rec as ErpEtypeID,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.Like);
            }
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// Finds the employee linked to a shop employee ID for this shop, using at most one
        /// relation row.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID,string EmployeeId)
        {
            var sql = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as Erec 
                from Employee where
                rec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Lists employee relation rows whose employee still exists, with contains filters on code
        /// and name.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect(@"RaldalinEmployeeRelations qc LEFT JOIN employee b on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID, "qc.ErpEtypeID");
            db.AddFilter("b.rec is not null");
            db.ColumnNames = @"b.rec as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpEmployeeName, QueryOperator.Like);
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// Same reason grouping as GetCustomerCanNot, for employees and without totals. Parts 1 and
        /// 2 also drop employees whose usercode or fullname is shared by another leaf employee, and
        /// part 4 lists both duplicated codes and duplicated names.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var reasonTypeArr = ReasonType.Split(',');
            var all = reasonTypeArr.Length == 0 || reasonTypeArr.Contains("0") || reasonTypeArr.Contains("");
            var sb = new StringBuilder();
            if (all || reasonTypeArr.Contains("1"))
            {
                // g1 and g2 join only to groups with more than one row, so a null g1.usercode and
                // g2.fullname mean the code and the name are each unique.
                sb.AppendFormat(@" select b.rec as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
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
            if (all || reasonTypeArr.Contains("2"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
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
            if (all || reasonTypeArr.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employee b on qc.ErpEtypeID = b.rec and b.deleted=0 and qc.shopID ={0} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpEtypeID is null and qc.shopID ={0}", shopID);
            }
            if (all || reasonTypeArr.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(@" 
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
            if (all || reasonTypeArr.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.UserCode as ErpEtypeNo,b.fullname as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Employee b on qpf.ErpEtypeID=b.rec
                 where  qpf.shopID={0} 
                ", shopID);
            }

            // When no part was selected, for example ReasonType "9", rowCount is 0 and the result
            // is null, not an empty list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }

            db.PageSize = pageSize;
            db.AddSelect(string.Format(@"({0}) y", sb), "y.ErpEtypeID");
            // The chosen reasons are also applied as a filter on y.Reason, so "1,3" becomes
            // y.Reason in (1,3).
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }

            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName, QueryOperator.Like);
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// Looks up employee by rec; GetErpType requires this record to be a leaf.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            var sql = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec from employee where rec=@erec";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up employee by typeid.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            var sql = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec  from employee where typeid=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Lists non-deleted employees under parid; for the top level "00000" rows whose parid is
        /// 'root' are excluded.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            var sql = "";
            if (parid != "00000")
            {
                sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec from employee where deleted=0 and parid=@parid";
            }
            else
            {
                sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec from employee where deleted=0 and parid=@parid and  parid!='root'";
            }
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up stype by its sid column, returned as Srec.
        /// </summary>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            db.AddInParam("srec", srec);
            var sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,soncount,parid,sid as Srec FROM stype where sid=@srec";
            return db.GetEntity<StypeInfo>(sql);
        }

        /// <summary>
        /// Returns null for every input.
        /// </summary>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string parid)
        {
            return null;
        }

        /// <summary>
        /// Returns null for every input.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }

        /// <summary>
        /// Removes this shop's supplier relations whose ErpBtypeID no longer matches any btype rec.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            var sql = @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.rec=qc.ErpBtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Finds the btype linked to a shop supplier ID for this shop, using at most one relation
        /// row.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            var sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec 
                from btype where
                rec in (select top(1) ErpBtypeID from  RaldalinSupplierRelations where EcShopSupplierID =@supplierId and shopID=@shopID ); ";
            db.AddInParam("supplierId", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Pages leaf, non-deleted btype with typeid starting '0' and ifUnitType other than 2
        /// (customer lists exclude 1 instead), joined to this shop's supplier relations.
        /// RelationsType "1" and "2" select linked or unlinked rows.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect(@"btype b LEFT JOIN RaldalinSupplierRelations qc on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID, "b.rec");
            db.AddFilter("b.deleted=0");
            db.AddFilter("b.sonnum=0");
            db.AddFilter("b.ifUnitType<>2");
            db.AddFilter("left(b.typeid,1)='0'");
            if (RelationsType == "1")//已关联
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null"); //未关联
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.rec as ErpBtypeID,
b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.Like);
            }
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Lists supplier relation rows whose btype still exists, with contains filters on code and
        /// name.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect(@"RaldalinSupplierRelations qc LEFT JOIN btype b on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.rec is not null");
            db.ColumnNames = @"b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpSupplierNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpSupplierName, QueryOperator.Like);
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Supplier version of the reason grouping, with the same unique code and name rule as the
        /// employee version and AR/AP totals as in the customer one. Part 3 treats a relation as
        /// orphaned when its btype is missing, deleted, has ifUnitType 2 or a typeid not starting
        /// '0'.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var reasonTypeArr = ReasonType.Split(',');
            var all = reasonTypeArr.Length == 0 || reasonTypeArr.Contains("0") || reasonTypeArr.Contains("");
            var sb = new StringBuilder();
            if (all || reasonTypeArr.Contains("1"))
            {
                sb.AppendFormat(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                ARTotal as YsTotal ,APTotal as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message
                from btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and b.ifUnitType<>2 and left(b.typeid,1)='0'
                and g1.usercode is null and g2.fullname is null
               ", shopID);
            }
            if (all || reasonTypeArr.Contains("2"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
               ARTotal as YsTotal ,APTotal as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message
                from btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and b.ifUnitType<>2 and left(b.typeid,1)='0'
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and g1.usercode is null and g2.fullname is null", shopID);
            }
            if (all || reasonTypeArr.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec and qc.shopID ={0} and b.deleted=0 and b.ifUnitType<>2 and left(b.typeid,1)='0'
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            if (all || reasonTypeArr.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and b.ifUnitType<>2 and left(b.typeid,1)='0'  GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and b.ifUnitType<>2 and left(b.typeid,1)='0'  GROUP BY b.FullName HAVING count(1) > 1");
            }
            if (all || reasonTypeArr.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Because the WHERE filters on columns of the left-joined btype, failure entries
                // whose btype row is missing or outside the supplier filters are not listed.
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 where b.ifUnitType<>2 and left(b.typeid,1)='0'  and qpf.shopID={0} 
                ", shopID);
            }

            // No part selected gives rowCount 0 and a null result.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }

            db.PageSize = pageSize;
            db.AddSelect(string.Format(@"({0}) y", sb), "y.ErpBtypeID");
            // As in the employee version, the chosen reasons become a y.Reason filter.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }

            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName, QueryOperator.Like);
            }
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Returns an empty list and rowCount 0 for every input.
        /// </summary>
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return new List<RaldalinEmployeeSalesManRelations>();
        }

        /// <summary>
        /// Returns null for every input.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID,string SalesManId)
        {
            return null;
        }

        /// <summary>
        /// Returns storage relations for the given shop storage IDs, which ToJoinSqlString turns
        /// into the IN list. Requiring a.ErpStorageID=k.Rec in the WHERE clause drops relations
        /// whose stock row no longer exists, and ERPType carries the stock rec. The shop ID is
        /// formatted in twice as a quoted value.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            var kidStr = kids.ToJoinSqlString();
            var sql = string.Format(
                @"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.rec as ERPType
                from RaldalinStorageRelations  a
                left join stock k on a.ErpStorageID=k.Rec and shopID='{0}'
                where a.ErpStorageID=k.Rec and
                EcShopStorageID in({1}) and shopID='{2}'", cfg.shopID, kidStr, cfg.shopID);
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }
    }
}
