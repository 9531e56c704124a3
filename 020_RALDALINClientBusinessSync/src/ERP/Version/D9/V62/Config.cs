/*
 * Implements the IConfig lookups for one ERP database layout. It maps the BD_Btype, BD_Goods,
 * BD_Employee, BD_Dept and BD_Whs tables and their type tables onto the shared BtypeInfo,
 * PtypeInfo, EtypeInfo, DtypeInfo and KtypeInfo models. It also manages the link tables that pair
 * ERP records with online-shop customers, suppliers, employees, salesmen and storages. Most
 * methods add named parameters or paging settings to the passed IDataBase and then run a query on
 * that same instance, so parameters and filters must be registered before the query call.
 * GetErpType chains the single-record lookups to resolve a shop's defaults. The CanNot methods
 * build union queries that sort records into new, changed, deleted, duplicated or failed for sync
 * screens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// Keeps no fields of its own and reads and writes only through the IDataBase passed into each
    /// call. Shop scoping comes entirely from the shopID arguments and the config objects.
    /// </summary>
    public class Config : IConfig
    {
        /// <summary>
        /// Lists the accounts registered in D9Master..D9AccountList whose Deleted flag is 0. It
        /// connects to the master database with the given server credentials instead of using a
        /// passed IDataBase.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {

            // The connection targets master, and the account list is read by a three-part name, so
            // no account database has to be selected first.
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));

            string sqlText = "select FullName,DbName from D9Master..D9AccountList where Deleted=0;";

            DataTable dt = db.GetDataTable(sqlText);
            List<ZTModel> zts = new List<ZTModel>();

            foreach (DataRow dr in dt.Rows)
            {
                var zt = new ZTModel()
                {
                    ZT = dr["DbName"].ToString(),
                    ZTName = dr["FullName"].ToString(),
                };

                // An account without a full name falls back to its database name; for example
                // FullName '' with DbName 'Acct01' gives ZTName 'Acct01'.
                if (string.IsNullOrEmpty(zt.ZTName))
                {
                    zt.ZTName = zt.ZT;
                }

                zts.Add(zt);
            }

            return zts;

        }


        /// <summary>
        /// In this layout the record number and the ID are the same BTypeID column, so this query
        /// and GetBtypeInfoByBTypeID return identical rows; only the parameter name differs.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);

            string strBylist = @"select a.BTypeID as btypeid,a.BTypeCode as busercode,a.BTypeName as bfullname,a.BTypeID as Brec 
                        from BD_Btype a
                        where a.BTypeID=@brec";

            return db.GetEntity<BtypeInfo>(strBylist);
        }

        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);

            string strBylist = @"select a.BTypeID as btypeid,a.BTypeCode as busercode,a.BTypeName as bfullname,a.BTypeID as Brec 
                        from BD_Btype a
                        where a.BTypeID=@btypeid";

            return db.GetEntity<BtypeInfo>(strBylist);
        }


        /// <summary>
        /// Goods map to PtypeInfo with GoodsID serving as both Ptypeid and Prec, which is why
        /// GetPtypeInfoByPrec runs the same lookup.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);

            string strBylist = @"select GoodsID as Ptypeid,GoodsNo as Pusercode,GoodsName as Pfullname,GoodsID as Prec from BD_Goods where GoodsID=@ptypeid";

            return db.GetEntity<PtypeInfo>(strBylist);
        }
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);

            string strBylist = @"select GoodsID as ptypeid,GoodsNo as pusercode,GoodsName as pfullname,GoodsID as prec from BD_Goods where GoodsID=@prec";

            return db.GetEntity<PtypeInfo>(strBylist);
        }


        /// <summary>
        /// Defaults to listing records rather than categories.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }
        /// <summary>
        /// With onlyType true, returns the direct child categories of parid from BD_Btype_Type.
        /// Otherwise it returns every active customer joined to its category, and parid is not
        /// applied. In the customer case BtypeID carries the category ID while Brec carries the
        /// customer ID.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // '00000' is the caller's root marker; in BD_Btype_Type the root parent is taken as 0,
            // so '00000' with onlyType lists the top-level categories.
            if (parid == "00000")
            {
                parid = "0";
            }

            string sql = null;
            if (onlyType)
            {
                sql = @"select 
                            BtypeTypeId as BtypeID,
                            TypeCode as BUserCode,
                            TypeName as BFullName,
                            BtypeTypeId as Brec ,
                            SonNum as Soncount
                        from BD_Btype_Type
                        where Stt=1 and ParID=@ParID";
                // ParID is registered only on the category branch, because only that query
                // contains @ParID.
                db.AddInParam("ParID", parid);

            }
            else
            {

                sql = @"select 
                            t.BtypeTypeId as BtypeID,
                            a.BTypeCode as BUserCode,
                            a.BTypeName as BFullName,
                            a.BTypeID as Brec ,
                            SonNum as Soncount
                        from BD_Btype a
                        inner join BD_Btype_Type t on a.BtypeTypeID=t.BtypeTypeID
                        where a.Stt=1";
            }

            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        /// Defaults to listing goods rather than goods categories.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // For goods the root marker '00000' maps to parent 1, unlike customers where it maps
            // to 0.
            if (parid == "00000")
            {
                parid = "1";
            }

            string sql = null;
            if (onlyType)
            {
                sql = @"select 
                                GoodsTypeID as PtypeID,
                                TypeCode as PUserCode,
                                TypeName as PFullName,
                                GoodsTypeID as Prec 
                            from BD_Goods_Type t
                            where t.stt=1 and t.ParID=@ParID";
                db.AddInParam("ParID", parid);

            }
            else
            {

                // Lists all active, non-deleted goods with the category ID in PtypeID and the
                // goods ID in Prec; parid is not used on this branch.
                sql = @"select 
                                t.GoodsTypeID as PtypeID,
                                GoodsNo as PUserCode,
                                GoodsName as PFullName,
                                GoodsID as Prec 
                            from BD_Goods p
                            inner join BD_Goods_Type t on p.GoodsTypeID=t.GoodsTypeID
                            where p.Del=0 and p.stt=1";
            }

            return db.GetEntityList<PtypeInfo>(sql);
        }


        /// <summary>
        /// Employee record number and ID are the same ElyID column.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);

            string strBylist = @"select a.ElyID as etypeid,a.ElyCode as eusercode,a.ElyName as efullname,a.ElyID as erec
                        from BD_Employee a
                        where a.ElyID=@erec";

            return db.GetEntity<EtypeInfo>(strBylist);
        }
        /// <summary>
        /// Unlike the other employee lookups, this one reads a table named employee with typeid,
        /// usercode and fullname columns rather than BD_Employee.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);

            string strBylist = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,eid as erec  from employee where typeid=@etypeid";

            return db.GetEntity<EtypeInfo>(strBylist);
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // A parsed value of 0 returns every active employee whose DeptId matches a BD_Dept
            // row. Any other value keeps only employees whose department has that parid. The inner
            // join drops employees without a matching department in both cases.
            int parent = parid.ToInt32IfNullOrEmpty();
            string sql;

            if (parent != 0)
            {
                // The parameter is added only on the branch whose query references @parid.
                db.AddInParam("parid", parent);
                sql = @"select a.ElyID as etypeid,a.ElyCode as eusercode,a.ElyName as efullname,b.SonNum as soncount,b.parid,a.ElyID as erec 
                        from BD_Employee a
                        inner join BD_Dept b on a.DeptId=b.DeptID 
                        where a.stt=1 and b.parid=@parid";
            }
            else
            {
                sql = @"select a.ElyID as etypeid,a.ElyCode as eusercode,a.ElyName as efullname,b.SonNum as soncount,b.parid,a.ElyID as erec 
                        from BD_Employee a
                        inner join BD_Dept b on a.DeptId=b.DeptID  
                        where a.stt=1";
            }

            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// Joins the warehouse to its type, so soncount and parid come from BD_Whs_Type and StypeID
        /// from WhsTypeID. GetErpType uses that StypeID before it falls back to the Srec lookup.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);

            string sqlText = @"select a.WhsID as ktypeid,a.WhsNO as kusercode,a.WhsName as kfullname,b.SonNum as soncount,b.parid,a.WhsID as Krec, a.WhsTypeID as StypeID 
                            from BD_Whs a
                            inner join BD_Whs_Type b on a.WhsTypeID=b.WhsTypeID
                            where a.WhsID=@krec";

            return db.GetEntity<KtypeInfo>(sqlText);
        }

        /// <summary>
        /// Reads the second employee (picker or courier) configured for the shop in
        /// raldalinExtConfig. It returns an empty string when the shop has no such config row.
        /// </summary>
        public virtual string GetEtype2(IDataBase db, int shopID)
        {
            // Both the config value and ElyID are converted to VARCHAR, so a keyvalue stored as
            // text still matches a numeric ID. The LEFT JOIN keeps the config row even when no
            // employee matches; etypeid then comes back as DBNull.
            string sqlText = @" SELECT etypeid FROM (
                    (SELECT keyvalue FROM raldalinExtConfig q WHERE keyword =@keyWord AND shopId = @ShopId) QEC
                    LEFT JOIN(SELECT ElyID as erec, ElyID as etypeid from BD_Employee) e on CONVERT(VARCHAR,QEC.keyvalue) = CONVERT(VARCHAR,e.erec) )";

            db.AddInParam("keyWord", ConstantSet.ETypeId);
            db.AddInParam("ShopId", shopID);

            DataRow row = db.GetDataRow(sqlText);
            if (row == null)
            {
                return "";
            }

            // ItemArray holds the single etypeid column. DBNull.ToString() is an empty string, so
            // a config value that matches no employee also yields ''.
            var first = row.ItemArray.FirstOrDefault();
            return first == null ? null : first.ToString();
        }

        /// <summary>
        /// Unlike GetKtypeInfoByKrec, this does no type join, so soncount, parid and StypeID are
        /// not selected here.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);

            string sqlText = @"select 
                                WhsID as ktypeid,WhsNO as kusercode,WhsName as kfullname,WhsID as Krec 
                        from BD_Whs 
                        where WhsID=@ktypeid";

            return db.GetEntity<KtypeInfo>(sqlText);
        }
        /// <summary>
        /// Maps a shop storage id to an ERP warehouse through RaldalinStorageRelations. If several
        /// relation rows exist, only the first one (top(1)) is used.
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);

            // This lookup reads the stock table with kid as the record key, not BD_Whs.
            string sqlText = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock 
                      where kid in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";

            return db.GetEntity<KtypeInfo>(sqlText);
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // A parsed value of 0 returns every active warehouse. Any other value keeps only
            // warehouses whose type row has that parid. The parameter is registered on both
            // branches.
            int parent = parid.ToInt32IfNullOrEmpty();

            db.AddInParam("parid", parent);
            string sql;
            if (parent != 0)
            {
                sql = @"select a.WhsID as ktypeid,a.WhsNo as kusercode,a.WhsName as kfullname,b.SonNum as soncount,b.parid,a.WhsID as Krec,a.WhsTypeID as StypeID 
                        from BD_Whs a
                        inner join BD_Whs_Type b on a.WhsTypeID=b.WhsTypeID 
                        where a.stt=1 and b.parid=@parid";
            }
            else
            {
                sql = @"select a.WhsID as ktypeid,a.WhsNo as kusercode,a.WhsName as kfullname,b.SonNum as soncount,b.parid,a.WhsID as Krec,a.WhsTypeID as StypeID 
                        from BD_Whs a
                        inner join BD_Whs_Type b on a.WhsTypeID=b.WhsTypeID 
                        where a.stt=1 ";
            }
            return db.GetEntityList<KtypeInfo>(sql);
        }



        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            // A value of 0 returns the departments directly under ParID=1, treating 1 as the root.
            // Any other value returns the active children of that department.
            int parent = parid.ToInt32IfNullOrEmpty();

            db.AddInParam("parid", parent);
            string sql;

            if (parent != 0)
            {
                sql = @"select DeptID as Dtypeid,DeptCode as DUserCode,DeptName as DFullName,SonNum as soncount,ParID,DeptID as Drec 
                        from BD_Dept 
                        where Stt=1 and  ParID=@parid";
            }
            else
            {
                sql = @"select DeptID as Dtypeid,DeptCode as DUserCode,DeptName as DFullName,SonNum as soncount,ParID,DeptID as Drec  
                        from BD_Dept 
                        where Stt=1 and ParID=1";
            }

            return db.GetEntityList<DtypeInfo>(sql);
        }



        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            // ToInt32IfNull (not the OrEmpty variant) converts the ID. When it gives 0, no WHERE
            // clause is appended and GetEntity receives the unfiltered department query.
            int dept = dtypeid.ToInt32IfNull();

            string sql = @"select DeptID as Dtypeid,DeptCode as DUserCode,DeptName as DFullName,SonNum as soncount,ParID,DeptID as Drec 
                            from BD_Dept ";
            if (dept != 0)
            {
                db.AddInParam("dtypeid", dept);
                sql += " where DeptID=@dtypeid";
            }


            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// Drec and Dtypeid are both DeptID; unlike GetDtypeInfoByDTypeID, the string is passed
        /// straight through as the parameter without conversion.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);

            string sqlText = @"select DeptID as Dtypeid,DeptCode as DUserCode,DeptName as DFullName,SonNum as soncount,ParID,DeptID as Drec 
                            from BD_Dept 
                            where DeptID=@drec";

            return db.GetEntity<DtypeInfo>(sqlText);
        }



        /// <summary>
        /// Warehouse categories are not listed for this layout; callers receive null, not an empty
        /// list.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {

            return null;

        }

        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            db.AddInParam("stypeid", stypeid);

            string sqlText = "select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,sid as Srec FROM stype where typeid=@stypeid";

            return db.GetEntity<StypeInfo>(sqlText);
        }


        /// <summary>
        /// GetErpType reaches this only when the resolved warehouse carries no StypeID of its own.
        /// </summary>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            db.AddInParam("srec", srec);

            // Here soncount is selected by name, whereas the typeid lookup aliases sonnum.
            string sqlText = "select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,soncount,parid,sid as Srec FROM stype where sid=@srec";

            return db.GetEntity<StypeInfo>(sqlText);
        }

        /// <summary>
        /// Resolves the shop's configured customer, employee, department and warehouse into ERP
        /// IDs, in that order, and returns null at the first one that is missing or not a leaf. Any
        /// exception along the way also becomes null, such as dereferencing a missing stype or
        /// fee-product row. Callers therefore see either a filled RaldalinConfigErp or null.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            try
            {
                RaldalinConfigErp item = new RaldalinConfigErp();

                //往来单位操作
                BtypeInfo btypeInfo = GetBtypeInfoByBrec(db, cfg.Brec);
                // A Soncount other than 0 marks a category with children; only leaf records are
                // accepted as defaults.
                if (btypeInfo == null || btypeInfo.Soncount != 0)
                {
                    return null;
                }

                item.BTypeId = btypeInfo.BtypeID;
                // BTypeId2 falls back to BTypeId when the lookup supplies no second ID; the query
                // behind GetBtypeInfoByBrec selects no BtypeID2 column.
                item.BTypeId2 = string.IsNullOrEmpty(btypeInfo.BtypeID2) ? item.BTypeId : btypeInfo.BtypeID2;

                //职员操作
                EtypeInfo etypeInfo = GetEmployeeInfoByErec(db, cfg.Erec);
                if (etypeInfo == null || etypeInfo.Soncount != 0)
                {
                    return null;
                }

                item.ETypeId = etypeInfo.EtypeID;

                //职员操作2(拣货员/配送员)
                item.EtypeId2 = GetEtype2(db, cfg.shopID);

                //部门操做
                DtypeInfo dtypeInfo = GetDtypeInfoByDrec(db, cfg.Drec);
                if (dtypeInfo == null || dtypeInfo.Soncount != 0)
                {
                    return null;
                }


                item.DTypeId = dtypeInfo.DtypeID;

                //仓库操作
                KtypeInfo ktypeInfo = GetKtypeInfoByKrec(db, cfg.Krec);
                if (ktypeInfo == null || ktypeInfo.Soncount != 0)
                {
                    return null;
                }


                item.KTypeId = ktypeInfo.KtypeID;

                //仓库类型
                item.STypeId = string.IsNullOrEmpty(ktypeInfo.StypeID) ? GetStypeInfoBySrec(db, cfg.Srec).StypeID : ktypeInfo.StypeID;

                //运费商品 
                if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
                {
                    item.DlyFeePTypeId = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec).PtypeID;
                }
                else
                {
                    item.DlyFeePTypeId = "";
                }

                // Checked after all lookups, so an empty ID on any of the three required records
                // rejects the config even though the record itself was found.
                if (string.IsNullOrEmpty(item.BTypeId) || string.IsNullOrEmpty(item.ETypeId) || string.IsNullOrEmpty(item.DTypeId))
                {
                    return null;
                }

                // The settlement account comes from the ExtInfo entry keyed by
                // EnumIdentification.AtypeId and is resolved through the per-shop Atype
                // implementation from SyncFactory. An unknown ID sets AtypeId to ''; without the
                // entry AtypeId is left unset.
                if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
                {
                    //通用结算账户设置（订单单据）
                    var raldalinExtConfigAd = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AtypeId.ToString());
                    if (raldalinExtConfigAd != null && !string.IsNullOrEmpty(raldalinExtConfigAd.KeyValue))
                    {
                        var atypeInfo = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, raldalinExtConfigAd.KeyValue);
                        item.AtypeId = atypeInfo != null ? atypeInfo.aTypeId : "";
                    }

                }

                // KTypeId is the last required value; an empty one yields null here.
                return string.IsNullOrEmpty(item.KTypeId) ? null : item;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Wraps the filter arguments into a QueryPageParam and delegates. rowCount is read back
        /// from that object because the overload stores the total there.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var dicWhere = new Dictionary<string, string>
            {
                {"ErpNo",ErpNo},
                {"ErpName",ErpName},
                {"RelationsType",RelationsType},
            };
            var queryPageParam = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere,
            };

            var rtnList = GetRaldalinCustomerRelations(db, queryPageParam);
            rowCount = queryPageParam.rowCount;

            return rtnList;
        }
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {

            // Building the WHERE text first also registers its parameters on db, and they must
            // exist before GetResultToTable runs the combined query.
            var strWhere = GetProductWhereByDcWhere(db, query.dicWhere);

            string strJoin = "";
            // The category join is added whenever the ParID key is present, because the ParID
            // predicate refers to alias t. A present but blank value adds the join without any
            // extra filter.
            if (query.dicWhere != null && query.dicWhere.ContainsKey("ParID"))
            {
                strJoin = " inner join BD_Btype_Type t on b.BtypeTypeID=t.BtypeTypeID";
            }

            // Lists every active customer with its relation row for this shop if one exists; the
            // relation columns are null for unlinked customers. The shop ID is formatted in as an
            // int, and strWhere appends the predicates built from dicWhere.
            string sql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.BTypeID as ErpBtypeID,
                                b.BTypeCode as ErpBtypeNo,
                                b.BTypeName as ErpBtypeName,
                                qc.CreateTime
                            from BD_Btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.BTypeID=qc.ErpBtypeID and qc.shopID={0}
                            {1}
                            where b.Stt=1 {2}", query.shopId, strJoin, strWhere);

            // The query is wrapped as derived table y and paged on y.ErpBtypeID; query.rowCount
            // and query.pageCount are filled from the paging result.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            var dtPage = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dtPage.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Turns the known keys of dicWhere into AND predicates over the aliases b, qc and t,
        /// adding a db parameter for each value-based filter. Absent, blank or unknown keys add
        /// nothing, and a null or empty dictionary yields ''. Callers must use those aliases in
        /// their FROM clause.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            string sErpCustomerCode = null;
            string sErpCustomerName = null;
            string RelationsType = null;
            string parId = null;
            string keyword = null;

            StringBuilder where = new StringBuilder();

            // Code and name filters are substring matches: ErpNo 'A1' becomes the parameter
            // '%A1%'.
            if (dicWhere.TryGetValue("ErpNo", out sErpCustomerCode) && !string.IsNullOrWhiteSpace(sErpCustomerCode))
            {
                db.AddInParam("ErpNo", "%" + sErpCustomerCode + "%");
                where.Append(" and b.BTypeCode like @ErpNo");
            }

            if (dicWhere.TryGetValue("ErpName", out sErpCustomerName) && !string.IsNullOrWhiteSpace(sErpCustomerName))
            {
                db.AddInParam("ErpName", "%" + sErpCustomerName + "%");
                where.Append(" and b.BTypeName like @ErpName");
            }

            // keyword matches a name containing it or a code equal to it; for example 'A1' finds
            // name 'XA1Y' or code 'A1' but not code 'A12'. Two parameters are needed because one
            // carries wildcards and the other does not.
            if (dicWhere.TryGetValue("keyword", out keyword) && !string.IsNullOrWhiteSpace(keyword))
            {
                db.AddInParam("keyword", "%" + keyword + "%");
                db.AddInParam("keyword1", keyword);
                where.Append(" and (b.BTypeName like @keyword or  b.BTypeCode = @keyword1) ");
            }

            // '1' keeps customers that have a relation row for the shop and '2' those that have
            // none; other values leave the list unfiltered.
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1":
                        where.Append(" and qc.ID is not null"); break;
                    case "2":
                        where.Append(" and qc.ID is null"); break;
                    default:
                        break;
                }
            }

            // Matches every customer whose category path starts with the given category's path, so
            // the whole subtree under it is included. This predicate needs the BD_Btype_Type join
            // aliased t.
            if (dicWhere.TryGetValue("ParID", out parId) && !string.IsNullOrWhiteSpace(parId))
            {
                db.AddInParam("ParID", parId);
                where.Append(" and t.Path LIKE (SELECT [PATH] FROM BD_Btype_Type WHERE BtypeTypeID=@ParID) +'%' ");
            }

            return where.ToString();
        }



        /// <summary>
        /// Returns only the first page of at most 10 active customers with their relation for the
        /// shop, optionally narrowed by a code substring; no total is passed back.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, int shopID)
        {
            int rowCount;
            int pageCount;

            int pageCurrent = 1;

            db.PageSize = 10;
            db.AddSelect("BD_Btype b LEFT JOIN RaldalinCustomerRelations qc on b.BTypeID=qc.ErpBtypeID and qc.shopID=" + shopID, "b.BTypeID");
            db.AddFilter("Stt=1");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.BTypeID as ErpBtypeID,
b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.BTypeCode", ErpNo, QueryOperator.Contains);
            }

            var dtPage = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtPage.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Follows the relation table from a shop user to one ERP customer; top(1) has no ORDER BY,
        /// so with several relation rows any one of them may be used.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            string sqlText = @"
                select b.BTypeID as btypeid,b.BTypeCode as busercode,b.BTypeName as bfullname,b.BTypeID as Brec
                from BD_Btype b
                where b.BTypeID in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";

            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);

            return db.GetEntity<BtypeInfo>(sqlText);
        }

        /// <summary>
        /// Looks the order's buyer up in the relation table first. Only when no link exists and
        /// ExtInfo has a non-empty AutoDownLoadCustomer entry does it try to match or create an ERP
        /// customer. config.ExtInfo must not be null when the first lookup misses.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            string sqlText = @"
                select 
                    b.BTypeID as btypeid,
                    b.BTypeCode as busercode,
                    b.BTypeName as bfullname,
                    b.BTypeID as Brec
                from BD_Btype b
                where b.BTypeID in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";

            db.AddInParam("userId", order.userID);
            db.AddInParam("shopID", shopId);

            var result = db.GetEntity<BtypeInfo>(sqlText);
            if (result != null)
            {
                return result;
            }
            var raldalinExtConfigDowd = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AutoDownLoadCustomer.ToString());
            if (raldalinExtConfigDowd == null || String.IsNullOrEmpty(raldalinExtConfigDowd.KeyValue))
            {
                return null;
            }
            return GetBtypeInfo(db, config, raldalinExtConfigDowd, order, shopId);
        }

        /// <summary>
        /// 根据订单信息获取erp的往来单位
        /// 若获取不到，则根据关联设置进行模糊获取，以及订单的买家信息获取（根据手机号、姓名）
        /// 根据需要进行企业版往来单位的添加
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="raldalinExtConfig"></param>
        /// <param name="order"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        private BtypeInfo GetBtypeInfo(IDataBase db, RaldalinConfig config, RaldalinExtConfig raldalinExtConfig, OrderIndexResult order, int shopId)
        {
            if (string.IsNullOrEmpty(raldalinExtConfig.KeyValue))
            {
                return null;
            }
            BtypeInfo rtnItem = null;
            // The store record is fetched once from the shop API and reused by the mobile and
            // store-code rules and by InsertBType. It is null when the API reports an error or
            // returns no store.
            var shopCustomer = GetShopBTypeInfo(config, order);

            //如果往来单位关系表没有获取到，则查找该订单企业版中是否存在此往来单位，若存在，则不抛出异常
            //(会员手机号) 判断优先顺序如下
            if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.autoDownLoadBuyerMobile.ToString(), StringComparison.Ordinal) > -1)
            {
                if (shopCustomer != null && !String.IsNullOrEmpty(shopCustomer.Tel))
                {
                    // The store's phone number is compared with MTel and also with TaxNo; TOP 1
                    // takes any one row when several qualify.
                    const string raldalinSql = @"SELECT TOP 1  
                        b.BTypeID as btypeid,
                        b.BTypeCode as busercode,
                        b.BTypeName as bfullname,
                        b.BTypeID as Brec
                      FROM BD_Btype b 
                      WHERE  (b.MTel=@Mobile OR b.MTel=@Mobile OR b.TaxNo=@Mobile) and
                     NOT EXISTS(select ErpBtypeID from RaldalinCustomerRelations where erpbtypeId=b.BTypeID and shopId=@shopId)";
                    db.AddInParam("Mobile", shopCustomer.Tel);
                    db.AddInParam("shopId", shopId);
                    rtnItem = db.GetEntity<BtypeInfo>(raldalinSql);
                }
            }

            //(往来单位全称=ERP用户名) 判断优先顺序如下
            if (rtnItem == null)
            {
                // Matches the ERP customer name exactly against the order's buyer name.
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.AutoDownLoadCustomerFullName.ToString(), StringComparison.Ordinal) > -1)
                {
                    const string raldalinSql = @"SELECT TOP 1 
                        b.BTypeID as btypeid,
                        b.BTypeCode as busercode,
                        b.BTypeName as bfullname,
                        b.BTypeID as Brec
                     FROM BD_Btype b 
                     WHERE b.BTypeName = @FullName and
                     NOT EXISTS(select ErpBtypeID from RaldalinCustomerRelations where erpbtypeId=b.BTypeID and shopId=@shopId);";
                    db.AddInParam("FullName", order.userName);
                    db.AddInParam("shopId", shopId);
                    rtnItem = db.GetEntity<BtypeInfo>(raldalinSql);
                }
            }
            //(企业版往来单位代码=商城店铺bizNo) 判断优先顺序如下
            if (rtnItem == null)
            {
                // Matches the ERP customer code against the store number from the shop API, and
                // only when that number is present.
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.AutoDownLoadCustomerFullNameCode.ToString(), StringComparison.Ordinal) > -1 && shopCustomer != null && !string.IsNullOrEmpty(shopCustomer.storeNo))
                {
                    const string raldalinSql = @"SELECT TOP 1 
                        b.BTypeID as btypeid,
                        b.BTypeCode as busercode,
                        b.BTypeName as bfullname,
                        b.BTypeID as Brec
                     FROM BD_Btype b 
                     WHERE b.BTypeCode=@userCode and
                     NOT EXISTS(select erpbtypeId from RaldalinCustomerRelations where erpbtypeId=b.BTypeID and shopId=@shopId)";
                    db.AddInParam("userCode", shopCustomer.storeNo);
                    db.AddInParam("shopId", shopId);
                    rtnItem = db.GetEntity<BtypeInfo>(raldalinSql);
                }
            }

            //新增往来单位 新增完后，就可以直接获取到相关单位进行下一步操作
            if (rtnItem == null)
            {
                // No rule matched, so a new ERP customer is created from the order and store data;
                // a null result from creation ends the search with null.
                shopCustomer = InsertBType(db, config, order, shopCustomer);
                if (shopCustomer == null)
                {
                    return null;
                }
                // Only Brec, BUserCode and BFullName of this object are read below to build the
                // relation row; Brec takes the store ID returned by creation.
                rtnItem = new BtypeInfo()
                {
                    Brec = shopCustomer.storeID,
                    BtypeID2 = order.dlyCorpCode,
                    BUserCode = shopCustomer.storeNo,
                    BFullName = order.userName,
                    Soncount = order.itemsQty.ToInt32IfNull()
                };
            }
            //与往来单位建立关联
            var dal = new RaldalinDal();
            // The relation pairs the ERP customer with the order's user ID for this shop;
            // EcShopStoreNo copies the ERP code, not a shop-side number.
            var raldalinBtype = new RaldalinCustomerRelations()
            {
                ErpBtypeNo = rtnItem.BUserCode,
                ErpBtypeName = rtnItem.BFullName,
                ErpBtypeID = rtnItem.Brec.ToString(),
                EcShopStoreID = order.userID.ToInt(),
                EcShopStoreName = order.userName,
                EcShopStoreNo = rtnItem.BUserCode,
                shopID = shopId,
            };
            // A failed relation write returns null, because the final lookup can find the customer
            // only through the relation table.
            if (!dal.SetStoreRelations(db, raldalinBtype, ""))
            {
                return null;
            }
            //获取新建的往来单位
            return GetErpBtypeByEcShopUserId(db, config, shopId, order);
        }


        /// <summary>
        /// Fetches the store from the shop API when the caller has none, then hands creation to
        /// Customer.AddBtype and returns its result unchanged, which may be null.
        /// </summary>
        private StoreModel InsertBType(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel shopCustomer)
        {

            if (shopCustomer == null)
            {
                shopCustomer = GetShopBTypeInfo(config, order);
            }
            ICustomer categoryConfig = new Customer();
            var result = categoryConfig.AddBtype(db, config, order, shopCustomer);
            return result;
        }

        /// <summary>
        /// Asks the shop API for the order's user as a store, one record on page 1. A negative code
        /// yields null; otherwise the first store is returned, or null when the list is empty.
        /// </summary>
        private StoreModel GetShopBTypeInfo(RaldalinConfig config, OrderIndexResult order)
        {
            RaldalinServiceAPI raldalinService = new RaldalinServiceAPI(config.appSecret, config.AccessToken, config.shopID);
            var temp = new Dictionary<string, string>
                {
                    { "storeId", order.userID},
                    { "page", "1" },
                    { "pageSize", "1" }
                };
            var sResult = raldalinService.GetStoreList(temp);
            if (sResult.code < 0)
            {
                return null;
            }
            return sResult.result.storeList.FirstOrDefault();
        }
        /// <summary>
        /// Removes this shop's relation rows whose ERP customer no longer exists in BD_Btype. The
        /// subquery finds orphaned IDs across all shops, and the outer shopId condition limits the
        /// delete to this one.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            string sql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join BD_Btype b on b.BTypeID=qc.ErpBtypeID
                                          where b.BTypeID is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Lists linked customers whose ERP record still exists. Putting the shop condition in the
        /// join and filtering on b.BTypeID not null together keep only this shop's relation rows.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            int pageCount;

            db.PageSize = pageSize;
            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN BD_Btype b on b.BTypeID=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.BTypeID is not null");
            db.ColumnNames = @"b.BTypeID as ErpBtypeID,b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName ";

            // Both text filters use the KeyWords operator and are registered without an empty
            // check.
            db.AddWhereByTextBox("b.BTypeCode", ErpCustomerNo, QueryOperator.KeyWords);
            db.AddWhereByTextBox("b.BTypeName", ErpCustomerName, QueryOperator.KeyWords);

            DataTable dtPage = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtPage.ToEntitiyList<RaldalinCustomerRelations>();
        }


        /// <summary>
        /// ReasonType is a comma-separated list of codes: 1 new, 2 changed, 3 deleted, 4 duplicated
        /// code or name, 5 recorded failure. An empty string, '0' or an empty entry such as in
        /// '1,,3' selects all five. Each selected reason adds one SELECT joined by UNION ALL, so a
        /// record can appear under several reasons. Split is called on ReasonType, so it must not
        /// be null.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var reasons = ReasonType.Split(new[] { ',' });
            var reasonAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");

            StringBuilder subSql = new StringBuilder();
            // Reason 1: active customers with no relation and no failure row for the shop,
            // skipping any whose code is shared by another active customer.
            if (reasonAll || reasons.Contains("1"))
            {
                subSql.Append(string.Format(@" select b.BTypeID as ErpBtypeID,b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName,b.MTel as ErpBtypeTel,
                0 as YsTotal,
                0 as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message
                from BD_Btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.BTypeID and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.BTypeID and qpf.shopID={1}
                where b.Stt=1 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and NOT EXISTS (select BTypeCode from BD_Btype b1 where b1.Stt=1 and b1.BTypeID!=b.BTypeID and b1.BTypeCode=b.BTypeCode)", shopID, shopID));
            }
            // Reason 2: linked customers whose current name or code differs from what the relation
            // stored, excluding any whose code or name is duplicated among active customers.
            if (reasonAll || reasons.Contains("2"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                subSql.Append(string.Format(@" 
                --修改
                select b.BTypeID as ErpBtypeID,b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName,b.MTel as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message
                from BD_Btype b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.BTypeID and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.BTypeID and qpf.shopID={1} 
                left join (select BTypeCode,count(0) as num from BD_Btype b where b.Stt=1 GROUP BY b.BTypeCode) g1 on g1.BTypeCode=b.BTypeCode and g1.num>1
                left join (select BTypeName,count(0) as num from BD_Btype b where b.Stt=1 GROUP BY b.BTypeName) g2 on g2.BTypeName=b.BTypeName and g2.num>1
               
                where b.Stt=1 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.BTypeName!= qc.ErpBtypeName Or b.BTypeCode!=qc.ErpBtypeNo )
                and g1.BTypeCode is null and g2.BTypeName is null ", shopID, shopID));
            }

            // Reason 3: relation rows of this shop whose ERP customer no longer exists, unless a
            // failure row is recorded for it.
            if (reasonAll || reasons.Contains("3"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                subSql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN BD_Btype b on qc.ErpBtypeID = b.BTypeID and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={1} 
                where b.BTypeID is NULL and qpf.ErpBtypeID is null and qc.shopID ={2}", shopID, shopID, shopID));
            }
            // Reason 4 does not depend on the shop: one row per duplicated code and one per
            // duplicated name among active customers, with the other columns taken from the first
            // matching customer.
            if (reasonAll || reasons.Contains("4"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                subSql.Append(@" 
                --编号重复
                select(select top 1 b1.BTypeID from BD_Btype b1 where b1.BTypeCode = b.BTypeCode) as ErpBtypeID,
                b.BTypeCode as ErpBtypeNo,
                (select top 1 b1.BTypeName from BD_Btype b1 where b1.BTypeCode = b.BTypeCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                from BD_Btype b
                where b.Stt = 1  GROUP BY b.BTypeCode HAVING count(1) > 1

                UNION all
                --名称重复
                select(select top 1 b1.BTypeID from BD_Btype b1 where b1.BTypeName = b.BTypeName) as ErpBtypeID,
                (select top 1 b1.BTypeCode from BD_Btype b1 where b1.BTypeName = b.BTypeName) as ErpBtypeNo,
                b.BTypeName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from BD_Btype b
                where b.Stt = 1  GROUP BY b.BTypeName HAVING count(1) > 1");
            }
            // Reason 5 lists the shop's failure rows with their stored message; the left join
            // keeps failures whose customer is gone, leaving code and name null.
            if (reasonAll || reasons.Contains("5"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                subSql.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName,b.MTel as ErpBtypeTel,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from RaldalinCustomerFail qpf
                 left join BD_Btype b on qpf.ErpBtypeID=b.BTypeID
                 where qpf.shopID={0} ", shopID));
            }

            // Reached when ReasonType names only codes outside 1 to 5, such as '7'; no query runs,
            // rowCount is 0 and null is returned.
            if (string.IsNullOrEmpty(subSql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            int pageCount;


            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", subSql.ToString()), "y.ErpBtypeID");
            // An explicit list is also applied as a filter on y.Reason, so '1,3' keeps only
            // reasons 1 and 3; for '' or '0' no filter is added.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            if (!String.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.KeyWords);
            }
            if (!String.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.KeyWords);
            }

            // Results come back grouped by reason code, lowest first.
            db.SortColumnNames = "y.Reason asc";

            DataTable dtPage = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtPage.ToEntitiyList<RaldalinCustomerRelations>();
        }



        /// <summary>
        /// Same paging as for customers, but the links come from RaldalinSupplierRelations. "1" means
        /// linked and "2" unlinked.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            int pageCount;

            db.PageSize = pageSize;
            // Suppliers are read from the same BD_Btype table as customers; only the relation
            // table differs.
            db.AddSelect("BD_Btype b LEFT JOIN RaldalinSupplierRelations qc on b.BTypeID=qc.ErpBtypeID and qc.shopID=" + shopID, "b.BTypeID");
            db.AddFilter("Stt=1");

            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }

            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.BTypeID as ErpBtypeID,
b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.BTypeCode", ErpNo, QueryOperator.KeyWords);
            }
            if (!String.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.BTypeName", ErpName, QueryOperator.KeyWords);
            }

            DataTable dtPage = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtPage.ToEntitiyList<RaldalinSupplierRelations>();
        }




        /// <summary>
        /// Resolves a shop supplier ID to its linked ERP record; the SQL parameter is named userId
        /// but carries the supplier ID.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            string sqlText = @"
                select BTypeID as btypeid,BTypeCode as busercode,BTypeName as bfullname,BTypeID as Brec 
                from BD_Btype where
                BTypeID in (select top(1) ErpBtypeID from  RaldalinSupplierRelations where EcShopSupplierID =@userId and shopID=@shopID ); ";

            db.AddInParam("userId", supplierId);
            db.AddInParam("shopID", shopID);

            return db.GetEntity<BtypeInfo>(sqlText);
        }

        /// <summary>
        /// Removes this shop's supplier relation rows whose ERP record no longer exists; the
        /// subquery spans all shops and the outer shopId condition narrows the delete.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            string sql = @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join BD_Btype b on b.BTypeID=qc.ErpBtypeID
                                          where b.BTypeID is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }


        /// <summary>
        /// Uses the same reason codes and all-reasons rule as GetCustomerCanNot, but over
        /// RaldalinSupplierRelations and RaldalinSupplierFail. No sort order is set on the result.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            var reasons = ReasonType.Split(new[] { ',' });
            var reasonAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");

            StringBuilder subSql = new StringBuilder();
            if (reasonAll || reasons.Contains("1"))
            {
                // Reason 1 here excludes records whose code or name is duplicated among active
                // ones, through the g1 and g2 counts.
                subSql.AppendFormat(@" select b.BTypeID as ErpBtypeID,b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName,
                0 as YsTotal,
                0 as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message
                from BD_Btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.BTypeID and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.BTypeID and qpf.shopID={0} 
                left join (select BTypeCode,count(0) as num from BD_Btype b where b.Stt=1 GROUP BY b.BTypeCode) g1 on g1.BTypeCode=b.BTypeCode and g1.num>1
                left join (select BTypeName,count(0) as num from BD_Btype b where b.Stt=1 GROUP BY b.BTypeName) g2 on g2.BTypeName=b.BTypeName and g2.num>1
               
                where b.Stt=1 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                 and g1.BTypeCode is null and g2.BTypeName is null      
               ", shopID);
            }

            // A relation stores the code and name at link time, so renaming or recoding the ERP
            // record afterwards makes it appear under reason 2.
            if (reasonAll || reasons.Contains("2"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                subSql.AppendFormat(@" 
                --修改
                select b.BTypeID as ErpBtypeID,b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName,
                0 as YsTotal,
                0 as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message
                from BD_Btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.BTypeID and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.BTypeID and qpf.shopID={0} 
                left join (select BTypeCode,count(0) as num from BD_Btype b where b.Stt=1 GROUP BY b.BTypeCode) g1 on g1.BTypeCode=b.BTypeCode and g1.num>1
                left join (select BTypeName,count(0) as num from BD_Btype b where b.Stt=1 GROUP BY b.BTypeName) g2 on g2.BTypeName=b.BTypeName and g2.num>1
               
                where b.Stt=1 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.BTypeName!= qc.ErpBtypeName Or b.BTypeCode!=qc.ErpBtypeNo)
                 and g1.BTypeCode is null and g2.BTypeName is null", shopID);
            }

            // Every {0} placeholder takes the same shopID, so AppendFormat needs only one
            // argument.
            if (reasonAll || reasons.Contains("3"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                subSql.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message
                from RaldalinSupplierRelations qc LEFT JOIN BD_Btype b on qc.ErpBtypeID = b.BTypeID and qc.shopID ={0} 
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.BTypeID is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            // Duplicates are reported across all active records regardless of shop.
            if (reasonAll || reasons.Contains("4"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                subSql.Append(@" 
               --编号重复
                select(select top 1 b1.BTypeID from BD_Btype b1 where b1.BTypeCode = b.BTypeCode) as ErpBtypeID,
                b.BTypeCode as ErpBtypeNo,
                (select top 1 b1.BTypeName from BD_Btype b1 where b1.BTypeCode = b.BTypeCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message
                 from BD_Btype b
                where b.Stt = 1 GROUP BY b.BTypeCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.BTypeID from BD_Btype b1 where b1.BTypeName = b.BTypeName) as ErpBtypeID,
                (select top 1 b1.BTypeCode from BD_Btype b1 where b1.BTypeName = b.BTypeName) as ErpBtypeNo,
                b.BTypeName as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message
                 from BD_Btype b
                where b.Stt = 1 GROUP BY b.BTypeName HAVING count(1) > 1");
            }
            if (reasonAll || reasons.Contains("5"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                subSql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message
                 from RaldalinSupplierFail qpf
                 left join BD_Btype b on qpf.ErpBtypeID=b.BTypeID
                 where qpf.shopID={0} 
                ", shopID);
            }

            // Empty only when no listed code is between 1 and 5.
            if (string.IsNullOrEmpty(subSql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            int pageCount;

            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", subSql.ToString()), "y.ErpBtypeID");

            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            if (!String.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo, QueryOperator.KeyWords);
            }
            if (!String.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName, QueryOperator.KeyWords);
            }

            DataTable dtPage = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtPage.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Lists this shop's supplier relations whose ERP record still exists; the text filters are
        /// skipped when empty.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            int pageCount;

            db.PageSize = pageSize;
            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN BD_Btype b on b.BTypeID=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.BTypeID is not null");
            db.ColumnNames = @"b.BTypeID as ErpBtypeID,b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName ";

            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("b.BTypeCode", ErpSupplierNo, QueryOperator.KeyWords);
            }

            if (!String.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("b.BTypeName", ErpSupplierName, QueryOperator.KeyWords);
            }

            DataTable dtPage = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtPage.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /****************************** 企业版 - 职员关联 ***************************/
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Pages active employees that belong to a department (DeptId!=0) with their relation
            // for the shop. RelationsType '1' keeps linked and '2' unlinked employees.
            int pageCount;

            db.PageSize = pageSize;
            db.AddSelect("BD_Employee b LEFT JOIN RaldalinEmployeeRelations qc on b.ElyID=qc.ErpEtypeID and qc.shopID=" + shopID, "b.ElyID");
            db.AddFilter("Stt=1");
            db.AddFilter("DeptId!=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.ElyID as ErpEtypeID,
                               b.ElyCode as ErpEtypeNo,b.ElyName as ErpEtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.ElyCode", ErpNo, QueryOperator.KeyWords);
            }
            if (!String.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.ElyName", ErpName, QueryOperator.KeyWords);
            }

            DataTable dtPage = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtPage.ToEntitiyList<RaldalinEmployeeRelations>();
        }


        /// <summary>
        /// Also returns the employee's DeptId as DtypeID, so callers get the department together
        /// with the employee.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            string sqlText = @"
                select ElyID as etypeid,ElyCode as eusercode,ElyName as efullname,ElyID as Erec,DeptId as DtypeID 
                from BD_Employee where
                ElyID in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";

            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);

            return db.GetEntity<EtypeInfo>(sqlText);
        }


        /// <summary>
        /// Employee version of the reason scheme over RaldalinEmployeeRelations and
        /// RaldalinEmployeeFail. The new, changed and duplicate branches consider only active
        /// employees with a department.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var reasons = ReasonType.Split(new[] { ',' });
            var reasonAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");

            StringBuilder subSql = new StringBuilder();
            if (reasonAll || reasons.Contains("1"))
            {
                subSql.AppendFormat(@" select b.ElyID as ErpEtypeID,b.ElyCode as ErpEtypeNo,b.ElyName as ErpEtypeName,
                1 as Reason,0 as EcShopEmployeeID,'新增' as message
                from BD_Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.ElyID and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.ElyID and qpf.shopID={0} 
                left join (select ElyCode,count(0) as num from BD_Employee b where b.Stt=1 GROUP BY b.ElyCode) g1 on g1.ElyCode=b.ElyCode and g1.num>1
                left join (select ElyName,count(0) as num from BD_Employee b where b.Stt=1 GROUP BY b.ElyName) g2 on g2.ElyName=b.ElyName and g2.num>1
                where b.Stt=1 and b.DeptId!=0 and qc.ErpEtypeID is NULL  and qpf.ErpEtypeID is null
                and g1.ElyCode is null and g2.ElyName is null
               ", shopID);
            }
            if (reasonAll || reasons.Contains("2"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                subSql.AppendFormat(@" 
                --修改
                select b.ElyID as ErpEtypeID,b.ElyCode as ErpEtypeNo,b.ElyName as ErpEtypeName,
                2 as Reason,qc.EcShopEmployeeID,'修改' as message
                from BD_Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.ElyID and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.ElyID and qpf.shopID={0} 
                left join (select ElyCode,count(0) as num from BD_Employee b where b.Stt=1 GROUP BY b.ElyCode) g1 on g1.ElyCode=b.ElyCode and g1.num>1
                left join (select ElyName,count(0) as num from BD_Employee b where b.Stt=1 GROUP BY b.ElyName) g2 on g2.ElyName=b.ElyName and g2.num>1
                where b.Stt=1 and b.DeptId!=0 and qc.ErpEtypeID is not NULL and qpf.ErpEtypeID is null
                and (b.ElyName!= qc.ErpEtypeName Or b.ElyCode!=qc.ErpEtypeNo)
                and g1.ElyCode is null and g2.ElyName is null", shopID);
            }

            if (reasonAll || reasons.Contains("3"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                // Reason 3 lists this shop's employee relations whose ERP employee is gone, unless
                // a failure row exists for it.
                subSql.AppendFormat(@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN BD_Employee b on qc.ErpEtypeID = b.ElyID and qc.shopID ={0} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.ElyID is NULL and qpf.ErpEtypeID is null and qc.shopID ={0} ", shopID);
            }
            if (reasonAll || reasons.Contains("4"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                subSql.Append(@" 
               --编号重复
                select(select top 1 b1.ElyID from BD_Employee b1 where b1.ElyCode = b.ElyCode) as ErpEtypeID,
                b.ElyCode as ErpEtypeNo,
                (select top 1 b1.ElyName from BD_Employee b1 where b1.ElyCode = b.ElyCode) as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'编号重复' as message
                 from BD_Employee b
                where b.Stt=1 and b.DeptId!=0 GROUP BY b.ElyCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.ElyID from BD_Employee b1 where b1.ElyName = b.ElyName) as ErpEtypeID,
                (select top 1 b1.ElyCode from BD_Employee b1 where b1.ElyName = b.ElyName) as ErpEtypeNo,
                b.ElyName as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'名称重复' as message
                 from BD_Employee b
                where b.Stt=1 and b.DeptId!=0 GROUP BY b.ElyName HAVING count(1) > 1");
            }
            if (reasonAll || reasons.Contains("5"))
            {
                if (subSql.Length > 0)
                {
                    subSql.AppendLine(" union ALL ");
                }
                subSql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.ElyCode as ErpEtypeNo,b.ElyName as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join BD_Employee b on qpf.ErpEtypeID=b.ElyID
                 where  qpf.shopID={0} 
                ", shopID);
            }

            if (string.IsNullOrEmpty(subSql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            int pageCount;

            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", subSql.ToString()), "y.ErpEtypeID");

            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }

            // Unlike the customer and supplier versions, both text filters are registered even
            // when empty.
            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo, QueryOperator.KeyWords);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName, QueryOperator.KeyWords);

            DataTable dtPage = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtPage.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// Lists this shop's employee relations whose ERP employee still exists; the text filters
        /// are registered even when empty.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            int pageCount;

            db.PageSize = pageSize;
            db.AddSelect("RaldalinEmployeeRelations qc LEFT JOIN BD_Employee b on b.ElyID=qc.ErpEtypeID and qc.shopID=" + shopID, "qc.ErpEtypeID");
            db.AddFilter("b.ElyID is not null");
            db.ColumnNames = @"b.ElyID as ErpEtypeID,b.ElyCode as ErpEtypeNo,b.ElyName as ErpEtypeName ";
            db.AddWhereByTextBox("b.ElyCode", ErpEmployeeNo, QueryOperator.KeyWords);
            db.AddWhereByTextBox("b.ElyName", ErpEmployeeName, QueryOperator.KeyWords);
            DataTable dtPage = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtPage.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /****************************** 企业版 - 业务员关联 ***************************/
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Same listing as the employee relations but against
            // RaldalinEmployeeSalesManRelations, which is a separate table from the employee
            // links.
            int pageCount;

            db.PageSize = pageSize;
            db.AddSelect("BD_Employee b LEFT JOIN RaldalinEmployeeSalesManRelations qc on b.ElyID=qc.ErpEtypeID and qc.shopID=" + shopID, "b.ElyID");
            db.AddFilter("Stt=1");
            db.AddFilter("DeptId!=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.ElyID as ErpEtypeID,
                               b.ElyCode as ErpEtypeNo,b.ElyName as ErpEtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.ElyCode", ErpNo, QueryOperator.KeyWords);
            }
            if (!String.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.ElyName", ErpName, QueryOperator.KeyWords);
            }

            DataTable dtPage = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtPage.ToEntitiyList<RaldalinEmployeeSalesManRelations>();
        }

        /// <summary>
        /// Resolves a shop salesman ID to the linked ERP employee, including its DeptId as DtypeID.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            string sqlText = @"
                select ElyID as etypeid,ElyCode as eusercode,ElyName as efullname,ElyID as Erec ,DeptId as DtypeID
                from BD_Employee e where
                ElyID in (select top(1) ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";

            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);

            return db.GetEntity<EtypeInfo>(sqlText);
        }




        /// <summary>
        /// Maps shop storage IDs to the linked ERP warehouses for cfg.shopID. A null or empty list
        /// returns an empty list without querying.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            var list = new List<RaldalinStorageRelations>();
            if (kids == null || !kids.Any())
            {
                return list;
            }
            // Distinct drops repeated IDs before they are joined into the IN list.
            var lKids = kids.ToLongList().Distinct().ToList();
            // The WHERE repeats a.ErpStorageID=k.WhsID, so relations whose warehouse is missing
            // are dropped despite the LEFT JOIN. cargoId is the first active position of type 1 in
            // that warehouse as text, or null when there is none.
            var strWhere = string.Format(@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.WhsID as ERPType,
               (select top 1 CONVERT(varchar,WhsPtID) from BD_Whs_Position where WhsID=k.WhsID and Stt=1 and WhsPtType=1) as cargoId
                from RaldalinStorageRelations  a
                left join BD_Whs k on a.ErpStorageID=k.WhsID and shopID={0}
                where a.ErpStorageID=k.WhsID and
                EcShopStorageID in({1}) and shopID={2}", cfg.shopID, lKids.ToJoinString(','), cfg.shopID);
            list = db.GetEntityList<RaldalinStorageRelations>(strWhere);
            return list;
        }

        /// <summary>
        /// Pages customers that are linked for the shop and whose assigned employee (b.ElyID) is
        /// linked as a salesman for the same shop, giving one row per customer and salesman pair.
        /// </summary>
        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam param)
        {
            var shopId = param.shopId;
            var strWhere = string.Format(@"select 
                                    qcr.EcShopStoreID,
                                    qcr.EcShopStoreNo,
                                    qcr.EcShopStoreName,
                                    qesr.EcShopSalesManID AS EcShopEmployeeID,
                                    qesr.EcShopSalesManNo AS EcShopEmployeeNo,
                                    qesr.EcShopSalesManName AS EcShopEmployeeName,
                                    b.BTypeID as ErpBtypeID,
                                    b.BTypeCode as ErpBtypeNo,
                                    b.BTypeName as ErpBtypeName,
                                    e.ElyID as ErpEtypeId,
                                    e.ElyCode as ErpEtypeNo, 
                                    e.ElyName AS ErpEtypeName  
                                FROM  BD_Btype b 
                                INNER JOIN RaldalinCustomerRelations qcr ON qcr.ErpBtypeID=b.BTypeID AND qcr.shopId={0}
                                INNER JOIN BD_Employee e ON e.ElyID=b.ElyID
                                INNER JOIN RaldalinEmployeeSalesManRelations qesr ON qesr.ErpEtypeID=e.ElyID AND qesr.shopId={1}
                                WHERE b.Stt=1", shopId, shopId);

            db.PageSize = param.pageSize;
            db.AddSelect("( " + strWhere + ") a", "a.ErpEtypeId");
            var pageCount = 0;
            var pageSize = 0;
            // The other paging calls read these outputs as (row total, page count), so the local
            // named pageCount receives the row total and pageSize the page count. The result
            // object maps them back to rowCount and pageCount.
            var dtPage = db.GetResultToTable(param.pageIndex, out pageCount, out pageSize);
            return new PageResult<List<RaldalinCustomerSalesManRelationUploadLog>>
            {
                data = dtPage.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),
                pageCount = pageSize,
                pageSize = param.pageSize,
                rowCount = pageCount
            };
        }
    }
}
