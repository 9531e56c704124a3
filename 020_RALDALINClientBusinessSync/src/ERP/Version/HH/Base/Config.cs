/*
 * Reads and links master data in a SQL Server ERP database for syncing with an e-commerce shop.
 * Most methods put named parameters or paging settings on the `IDataBase` passed in, then run one
 * statement and map the rows to model objects. That object therefore carries state between the
 * setup calls (`AddInParam`, `AddSelect`, `AddFilter`, `ColumnNames`, `PageSize`) and the call
 * that runs the query. Tree lookups read the btype, ptype, stock, employee and Department tables
 * by parent or by record key. Relation queries left-join those tables to per-shop relation and
 * failure tables, and the "CanNot" queries union rows tagged with reason codes 1 to 5. Body
 * custom-field columns are cached in static dictionaries for 60 minutes, keyed by database key and
 * bill type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.CustomField;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model.APIResult;
using System.Collections.Concurrent;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// Every public member is marked override, so behaviour reached through the base type lands
    /// here; several members return null or do nothing and rely on callers accepting that.
    /// </summary>
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Interface.IConfig
    {
        /// <summary>
        /// Builds its own connection from the server credentials instead of taking an `IDataBase`,
        /// so it can run before any account database is chosen. It returns one `ZTModel` per row of
        /// `GraspcwZt`, and an empty list, never null, when nothing is found.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            var list = new List<ZTModel>();

            //判断是否有数据库存在
            var istrue = DataBaseHelper.ValidateConn(dbServer, dbUser, dbPsw, "hherpmaster");
            // Uses the hherpmaster database when the credentials can open it, otherwise master;
            // the same `GraspcwZt` query is then run against whichever one was picked.
            string connStr = null;
            if (istrue)
            {
                //同时操作采蝶ERP,基础库
                connStr = DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "hherpmaster", 30);

            }
            else
            {
                // Both branches pass 30 as the last argument of `GetConnStr`; only the database
                // name differs.
                connStr = DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30);

            }


            var ddb = DataBaseHelper.GetDataBase(connStr);
            // With multi mode off, every row of `GraspcwZt` is listed; with it on, only rows with
            // IsActive=1 and IsSubBranch=0 are listed.
            var sql = "select * from dbo.GraspcwZt ";
            if (MultiHelper.IsOpenMulti(this.GetType()))
            {
                sql += $" where IsActive=1 and IsSubBranch=0 ";

            }
            var dt = ddb.GetDataTable(sql);
            // A null table, null rows or zero rows all end here with the empty list, so callers
            // can iterate the result without a null check.
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            { return list; }

            ZTModel model;
            for (int i = 0, size = dt.Rows.Count; i < size; i++)
            {
                model = new ZTModel();
                // dbname becomes the account key (`ZT`) and fullname its display name; a NULL cell
                // gives an empty string because `DBNull.ToString()` returns "".
                model.ZT = dt.Rows[i]["dbname"].ToString();
                model.ZTName = dt.Rows[i]["fullname"].ToString();
                list.Add(model);

            }
            return list;

        }
        /// <summary>
        /// Same as the three-argument overload with onlyType false, so leaf and non-leaf children
        /// are both returned.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }
        /// <summary>
        /// Lists the non-deleted direct children of one btype node. The parameter is registered on
        /// db first, so db must not carry leftover parameters from an earlier unfinished call.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            // "00000" is treated as the root. For the root an extra parid!='0' test is added; for
            // any other parent only the equality test applies.
            if (parid != "00000")
            {
                // Rows whose btypeid begins with the five characters 'n0001' are left out in both
                // branches.
                sql = "select BtypeID,BUserCode,BFullName,bsonnum as Soncount,ParID,Brec from btype where " +
                    "  deleted=0  " +
                    "  and parid=@parid and  LEFT(btypeid,5)<>'n0001'";
            }
            else
            {
                sql = "select BtypeID,BUserCode,BFullName,bsonnum as Soncount,ParID,Brec from btype where  " +
                    "  deleted=0  " +
                    "  and parid=@parid and parid!='0' and  LEFT(btypeid,5)<>'n0001'";
            }
            // onlyType keeps only rows with bsonnum>0, that is rows that have children of their
            // own and show up as Soncount above zero.
            if (onlyType)
            {
                sql += " and bsonnum>0 ";
            }
            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up by btypeid with no deleted filter, so a deleted row is still returned. The Brec
        /// lookup below skips deleted rows instead.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            string sql = "select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec from btype where btypeid=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Same as the three-argument overload with onlyType false.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }
        /// <summary>
        /// Mirrors the btype child list for ptype. Here the 'n0001' exclusion is absent, and the
        /// root "00000" case adds parid!='0'.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select PtypeID,PUserCode,PFullName,psonnum as Soncount,ParID,Prec from ptype where deleted=0 and parid=@parid";
            }
            else
            {
                sql = "select PtypeID,PUserCode,PFullName,psonnum as Soncount,ParID,Prec from ptype where deleted=0 and parid=@parid and parid!='0'";

            }
            // With onlyType set, only ptype rows that themselves have children (psonnum>0) are
            // returned.
            if (onlyType)
            {
                sql += " and psonnum>0";
            }
            return db.GetEntityList<PtypeInfo>(sql);
        }

        /// <summary>
        /// Returns every non-deleted ptype row that has children, except the root "00000", together
        /// with its parent's ID, code and name. The parent subquery also drops the root and leaf
        /// rows. A category directly under "00000" therefore gets '' in all three parent columns
        /// through ISNULL, rather than the root's values.
        /// </summary>
        public override List<PTypeCategory> GetPTypeCategory(IDataBase db)
        {
            string sql = @"select 
                            p.ptypeid as CategoryId,
                            p.pusercode as  CategoryCode,
                            p.pfullname as CategoryName,
                            ISNULL(p1.ptypeid,'') as ParentId,
                            ISNULL(p1.pusercode,'') as ParentCode,
                            ISNULL(p1.pfullname,'') as ParentName,
                            p.leveal as [Level]
                        from ptype p 
                        left join (
	                        select ptypeid,pusercode,pfullname from ptype where deleted=0 and ptypeid!='00000' and psonnum>0
                        ) p1 on p1.ptypeid=p.ParId
                        where p.deleted=0 and p.ptypeid!='00000' and p.psonnum>0
                        ";

            return db.GetEntityList<PTypeCategory>(sql);
        }

        /// <summary>
        /// Looks up by ptypeid without checking the deleted flag.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            string sql = "select Ptypeid,Pusercode,Pfullname,psonnum as Soncount,parid,Prec from Ptype where ptypeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Non-deleted stock children of one parent; for the root "00000" an extra parid!='0' test
        /// is added. There is no leaf-only option here.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where   deleted=0   and parid=@parid";
            }
            else
            {
                sql = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where   deleted=0   and parid=@parid  and parid!='0'";

            }
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up by ktypeid without checking the deleted flag.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            string sql = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where ktypeid=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }
        /// <summary>
        /// 根据优云会回调的StorageId获取ERP仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="StorageId"></param>
        /// <returns></returns>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db,int shopID,string StorageId)
        {
            // Takes the first relation row for this storage ID and shop and returns the stock row
            // whose Krec equals its ErpStorageID. With no relation row the IN list is empty, so
            // the result is whatever `GetEntity` gives for no rows. The deleted flag is not
            // checked.
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            // 采购单   入库到仓库
            string sql = $@"select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock 
                      where Krec in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<global::RALDALIN.Client.Model.KtypeInfo>(sql);
        }

        /// <summary>
        /// Non-deleted employee children of one parent. Department is exposed as DtypeID so
        /// `GetErpType` can take the employee's department from it.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID from employee where   deleted=0   and parid=@parid";
            }
            else
            {
                sql = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID from employee where   deleted=0   and parid=@parid and  parid!='0'";
            }
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up by etypeid without checking the deleted flag.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            string sql = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID from employee where etypeid=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Matches eusercode only among non-deleted leaf employees (esonnum=0), so a group node
        /// with the same code is never returned.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByEUserCode(IDataBase db, string eusercode)
        {
            db.AddInParam("usercode", eusercode);
            string sql = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID from employee where eusercode=@usercode and esonnum=0 and deleted=0";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Employee by Erec, non-deleted only; `GetErpType` uses it to turn the configured Erec
        /// into an etypeid.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            string sql = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID from employee where erec=@erec and deleted=0";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Stock by Krec, non-deleted only; `GetErpType` resolves the configured warehouse through
        /// this.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            string sql = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where krec=@krec and deleted=0";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// btype by brec, non-deleted only; `GetErpType` resolves the configured Brec through this.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            string sql = "select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec from btype where brec=@brec and deleted=0 ";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// ptype by prec, non-deleted only; `GetErpType` uses it for the delivery-fee product.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            string sql = "select ptypeid,pusercode,pfullname,psonnum as Soncount,parid,prec from ptype where prec=@prec and deleted=0";
            return db.GetEntity<PtypeInfo>(sql);
        }
        /// <summary>
        /// 获取部门
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        { 
            // Department reads a soncount column directly. Its root test excludes parid 'root'
            // rather than '0' as the other trees do.
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select Dtypeid,DUserCode,DFullName,soncount,parid,Drec from Department where deleted=0 and  parid=@parid";
            }
            else
            {
                sql = "select Dtypeid,DUserCode,DFullName,soncount,parid,Drec from Department where deleted=0 and parid=@parid and parid!='root'";
            }
            return db.GetEntityList<DtypeInfo>(sql);
        }

        /// <summary>
        /// Department by Dtypeid, with no deleted filter.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            string sql = "select Dtypeid,DUserCode,DFullName,soncount,parid,Drec from Department where Dtypeid=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// Department by Drec, with no deleted filter.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            string sql = "select Dtypeid,DUserCode,DFullName,soncount,parid,Drec from Department where Drec=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }
        /// <summary>
        /// Returns null for every input, so callers of the S-type list, ID and Srec lookups always
        /// get null here.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        { 
            return null;
        }

        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            return null;
        }

        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }
        #region 服饰类的 
        /// <summary>
        /// Turns the shop config's record keys (Brec, Krec, Erec) into ERP type IDs. Each of the
        /// three rows must exist, be non-deleted and be a leaf (Soncount 0). The checks run in
        /// order btype, stock, employee, and the first one that fails returns null for the whole
        /// result, so later lookups are skipped. Example: a Krec that points at a warehouse group
        /// with Soncount 2 returns null even when the btype matched.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinConfigErp info = new RaldalinConfigErp();
            info.DTypeId = "";
            BtypeInfo btype = this.GetBtypeInfoByBrec(db, cfg.Brec);
            if (btype == null || btype.Soncount != 0)
                return null;
            info.BTypeId = btype.BtypeID;
            KtypeInfo ktype = this.GetKtypeInfoByKrec(db, cfg.Krec);
            if (ktype == null || ktype.Soncount != 0)
                return null;
            info.KTypeId = ktype.KtypeID;
            EtypeInfo etype = this.GetEmployeeInfoByErec(db, cfg.Erec);
            if (etype == null || etype.Soncount != 0)
                return null;
            info.ETypeId = etype.EtypeID;
            // DTypeId starts as "" and is replaced only when the employee row has a non-empty
            // Department value.
            info.DTypeId = !string.IsNullOrEmpty(etype.DtypeID) ? etype.DtypeID : info.DTypeId;

            // The delivery-fee product is optional. A missing extCfg, an empty dlyFeePrec, or a
            // prec with no non-deleted ptype row all give "".
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                info.DlyFeePTypeId = this.GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec)?.PtypeID ?? "";
            }
            else
            {
                info.DlyFeePTypeId = "";
            }

            // AtypeId is set only when ExtInfo has an entry whose KeyWord is the name of
            // `EnumIdentification.ExpressCompany` and whose value is non-empty; otherwise it keeps
            // whatever `RaldalinConfigErp` starts with.
            if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                var item = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ExpressCompany.ToString());
                if (item != null && !string.IsNullOrEmpty(item.KeyValue))
                {
                    // The A-type lookup goes through the sync factory keyed by the shop ID as a
                    // string, so the implementation can differ per shop. An unknown ID yields "".
                    var aType = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, item.KeyValue);
                    info.AtypeId = aType != null ? aType.aTypeId : "";
                }

            }
            // STypeId is always the fixed value "00001", not read from the config.
            info.STypeId = "00001";

            //获取本电商店铺对应的结算方式
            info.SettlementModes = getErpConfigBalanceMode(db);

            return info;
        }
        #endregion



        /// <summary>
        /// Reads the BalanceMode entry from sysdata as an integer; `GetErpType` stores it as the
        /// settlement mode.
        /// </summary>
        public int getErpConfigBalanceMode(IDataBase db)
        {
            string sql = $"select SubValue from sysdata  where SubName='BalanceMode'";
            return db.GetInt32(sql);
        }
        #region 通用列表查询
        /// <summary>
        /// 获取客户的关联关系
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
            // Packs the three filters into the dictionary read by `GetProductWhereByDcWhere` and
            // delegates to the paged overload. rowCount is read back from param because that
            // overload writes the total into the object it receives.
            var dicWhere = new Dictionary<string, string>();
            dicWhere.Add("ErpNo", ErpNo);
            dicWhere.Add("ErpName", ErpName);
            dicWhere.Add("RelationsType", RelationsType);
            var param = new QueryPageParam() { shopId = shopID, pageIndex = pageCurrent, pageSize = pageSize,dicWhere= dicWhere };
            var list = GetRaldalinCustomerRelations(db, param);
            rowCount = param.rowCount;
            return list;
        }

        /// <summary>
        /// Pages through non-deleted leaf btype rows, each with its relation to this shop if one
        /// exists. Unlinked rows come back with null relation columns. The where fragment must be
        /// built first because it also registers its parameters on db.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {

            //获取配置部分的查询条件
            string strWhere = this.GetProductWhereByDcWhere(db, query.dicWhere);
            // shopId is an int, so it is inlined into the join; the dictionary filters arrive as
            // parameters through strWhere. Deleted is filled from b.isStop, not from b.deleted.
            string strSql = $@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                qc.CreateTime,
                                b.brec as ErpBtypeID,
                                b.busercode as ErpBtypeNo,
                                b.bfullname as ErpBtypeName,
                                b.isStop as Deleted,
                                b.Area as Address
                            from btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.brec=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where deleted=0 and bsonnum=0 {strWhere}";
            // The query is wrapped as derived table y so the paging builder works over one source,
            // with ErpBtypeID (the brec) given as its column.
            db.AddSelect($"({strSql})y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            // The paging call fills the out counts, which are copied back onto query so the string
            // overload above can return rowCount.
            var dt = db.GetResultToTable(query.pageIndex,out var rowCount, out var pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 根据采蝶ERP获取查询条件
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected virtual string GetProductWhereByDcWhere(IDataBase db, Dictionary<string,string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string ErpNo = null; string ErpNoOperator = null;
            string ErpName = null;
            string RelationsType = null;
            string ParID = null;
            StringBuilder strWhere = new StringBuilder();
            //客户编号
            if (dicWhere.TryGetValue("ErpNo",out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                //匹配查询   默认查询
                if (dicWhere.TryGetValue("ErpNoQueryOperator", out ErpNoOperator) && !string.IsNullOrWhiteSpace(ErpNoOperator) && ErpNoOperator.ToEnum(QueryOperator.Default)== QueryOperator.Default)
                {
                    db.AddInParam("ErpNo", ErpNo);
                    strWhere.Append($" and b.busercode = @ErpNo"); 
                }
                else
                {
                    db.AddInParam("ErpNo", $"%{ErpNo}%");
                    strWhere.Append($" and b.busercode like @ErpNo");
                }
            }
            //客户名称
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", $"%{ErpName}%");
                strWhere.Append($" and b.bfullname like @ErpName");
            }
            //查询未配置客户、已配置客户
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1":
                        strWhere.Append($" and qc.ID is not null");
                        break;
                    case "2":
                        strWhere.Append($" and qc.ID is null");
                        break;
                }
            }
            // Prefix match on the parent path, so descendants are included. Example: ParID "00002"
            // gives left(b.parid,5)=@ParID, which matches parid "00002" and "0000200001".
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                //1.客户的分类根据业务系统类目进行过滤
                strWhere.Append($" and left(b.parid,{ParID.Length})=@ParID");
            }
            return strWhere.ToString();
        }

        /// <summary>
        /// Returns only the first page of at most 10 leaf, non-deleted btype rows, optionally
        /// narrowed by code. The counts from the paging call are not returned to the caller.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            int rowCount;
            int pageSize = 10;
            int pageCurrent = 1;
            int pageCount;
            db.PageSize = pageSize;
            db.AddSelect("btype b LEFT JOIN RaldalinCustomerRelations qc on b.brec=qc.ErpBtypeID and qc.shopID=" + shopId, "b.brec");
            db.AddFilter("deleted=0");
            db.AddFilter("bsonnum=0");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.brec as ErpBtypeID,
            b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.busercode", erpNo);
            DataTable dt = db.GetResultToTable(pageCurrent, out pageCount, out rowCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Finds a btype by shop-side number in either the customer or the supplier relations of
        /// this shop. ISNULL prefers the customer relation's values and falls back to the
        /// supplier's. Here ErpBtypeID is filled from btypeid, unlike the list queries, which use
        /// brec.
        /// </summary>
        public override RaldalinCustomerRelations GetRaldalinCustomerRelations(IDataBase db, int shopId, string userNo)
        {
            string sql = $@"select isnull(qc.ID,su.ID) as ID,isnull(qc.EcShopStoreID,su.EcShopSupplierID) as EcShopStoreID,isnull(qc.EcShopStoreNo,su.EcShopSupplierNo) as EcShopStoreNo,isnull(qc.EcShopStoreName,su.EcShopSupplierName) as EcShopStoreName,isnull(qc.CreateTime,su.CreateTime) as CreateTime ,b.btypeid as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName from btype b LEFT JOIN RaldalinCustomerRelations qc on b.brec=qc.ErpBtypeID and qc.shopID={shopId} LEFT JOIN RaldalinSupplierRelations su on b.brec=su.ErpBtypeID and su.shopID={shopId}  where (qc.ecshopstoreno=@EcShopStoreNo or su.EcShopSupplierNo=@EcShopStoreNo)";
            db.AddInParam("EcShopStoreNo", userNo);
            DataTable dt = db.GetDataTable(sql);
            return dt.ToEntity<RaldalinCustomerRelations>();
        }
        /// <summary>
        /// 根据电商店铺会员ID获取ERP往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            string sql = $@"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID   from btype where brec in (
                   select top(1) ErpBtypeID from RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Matches busercode directly against userNo. shopID is not used and no relation table is
        /// read.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserNo(IDataBase db, int shopID, string userNo)
        {
            string sql = $@"select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID from btype where busercode=@userNo";
            db.AddInParam("userNo", userNo);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Uses only shopId and order.userID; config is not read.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config,int shopId, OrderIndexResult order)
        {
           BtypeInfo model = GetErpBtypeByEcShopUserId(db, shopId,order.userID);
            return model;
        }


        /// <summary>
        /// Removes this shop's customer relation rows whose ErpBtypeID has no btype row at all. A
        /// btype that is flagged deleted still matches the join, so its relation is kept.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            string sql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join btype b on b.brec=qc.ErpBtypeID
                                          where b.brec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }
        #endregion

        #region 客户通知
        #region  -----客户通知
        /// <summary>
        /// 查询能匹配的客户 //-- 都有 正常匹配
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN btype b on b.brec=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");

            db.AddFilter("b.brec is not null");

            db.ColumnNames = "b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("b.busercode", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.bfullname", ErpCustomerName, QueryOperator.Like);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();

        }
        /// <summary>
        /// 查询匹配异常的客户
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
            string ErpCustomerName, string ReasonType, int shopID, int pageCurrent,
            int pageSize, out int rowCount)
        {
            // ReasonType must not be null, since it is split directly. An empty string splits to
            // one empty item, and any "0" item also selects every category. Example: "1,3" builds
            // only the new and deleted branches, joined by one union ALL.
            var  ReasonTypes =ReasonType.Split(',');
            bool isAll = ReasonTypes.Length == 0 || ReasonTypes.Contains("0") || ReasonTypes.Contains("");
            StringBuilder sb = new StringBuilder();
            // Reason 1: a leaf, non-deleted, non-stopped btype with no relation and no failure row
            // for this shop, whose busercode appears on no other leaf, non-deleted row.
            if (isAll || ReasonTypes.Contains("1"))//新增
            {
                sb.AppendFormat(@" select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,
                '' as province,'' as city,'' as county,'' as address
                from btype b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0}
                where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
               ", shopID);
            }
            // Reason 2: a linked btype with no failure row whose name, code, AR total or AP total
            // differs from the snapshot stored on the relation. NULL totals count as 0 on both
            // sides, and duplicate codes are excluded as in reason 1.
            if (isAll || ReasonTypes.Contains("2"))//修改
            {
                // The separator is written only when an earlier branch produced SQL, so the text
                // never starts with a union. Each branch must keep the same column list and order
                // or the union fails.
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --修改 
                 select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                 b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,
                 '' as province,'' as city,'' as county,'' as address
                 from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                 left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0}
                 where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.bFullName!= qc.ErpBtypeName Or b.bUserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0) )
                 and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                ", shopID);
            }
            // Reason 3: this shop's relation rows whose btype is missing or flagged deleted (the
            // join requires b.deleted=0) and that have no failure row. Values come from the
            // relation, since b is null.
            if (isAll || ReasonTypes.Contains("3"))//删除
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,
                '' as province,'' as city,'' as county,'' as address
                from RaldalinCustomerRelations qc 
                LEFT JOIN btype b on qc.ErpBtypeID = b.brec  and  b.deleted=0  and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.brec is NULL and qpf.ErpBtypeID is  null and qc.shopID ={0}", shopID);
            }
            // Reason 4: one row per busercode used by more than one leaf, non-deleted btype, after
            // dropping rows that have a failure record. The brec and name come from whichever row
            // top 1 picks, including deleted rows.
            if (isAll || ReasonTypes.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append($@" 
               --编号重复
                select(select top 1 b1.brec from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeID,
                b.BUserCode as ErpBtypeNo,
                (select top 1 b1.bfullname from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as province,'' as city,'' as county,'' as address
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 
                and not exists (select 1 from RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.brec and qpf.shopID={shopID}) 
                GROUP BY b.bUserCode HAVING count(1) > 1
                ");
            }

            // Reason 5: every failure row of this shop with its stored message. btype columns are
            // null when the brec no longer exists.
            if (isAll || ReasonTypes.Contains("5"))//失败
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.bUserCode as ErpBtypeNo,b.bfullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,
                '' as province,'' as city,'' as county,'' as address
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.brec 
                 where qpf.shopID={0}
                ", shopID);
            }
            // A ReasonType matching no branch, such as "9", returns null with rowCount 0, not an
            // empty list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // The union becomes derived table y, so the optional code and name filters and the
            // Reason ordering apply across all branches at once.
            db.AddSelect($"({sb.ToString()}) y", "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            db.SortColumnNames = "y.Reason asc";
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }


        #endregion
        #endregion
        #region 供应商
        /// <summary>
        /// Pages non-deleted leaf btype rows with their supplier relation for this shop; "1" keeps
        /// linked rows and "2" unlinked ones. The code and name filters are passed on even when
        /// empty, unlike the customer and employee versions.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinSupplierRelations> list = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect("btype b LEFT JOIN RaldalinSupplierRelations qc on b.brec=qc.ErpBtypeID and qc.shopID=" + shopID, "b.brec");

            db.AddFilter("deleted=0");
            db.AddFilter("bsonnum=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.brec as ErpBtypeID,
b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.busercode", ErpNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.bfullname", ErpName, QueryOperator.Like);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinSupplierRelations>();

        }

        /// <summary>
        /// 根据电商店铺会员ID获取ERP往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            string sql = $@"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec from btype where brec in (
                   select top(1) ErpBtypeID from RaldalinSupplierRelations where EcShopSupplierID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }
        /// <summary>
        /// Removes this shop's supplier relation rows whose btype row no longer exists; btype rows
        /// flagged deleted still count as present.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            string sql = @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.brec=qc.ErpBtypeID
                                          where b.brec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 供应商异常情况  --失败    关联不正确情况
        /// </summary>
        /// <param name="ErpSupplierNo"></param>
        /// <param name="ErpSupplierName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Checks whether btype has a province column. Only then are province, city, region and
            // Area added through placeholder {1}, so the query runs on databases with or without
            // that column.
            bool isCol = db.GetBoolean("select 1 from syscolumns where id=OBJECT_ID('btype') and name='province'");
            string str = " ,b.province,b.city,b.region as county,b.Area as address ";
            if (!isCol)
            {
                str = "";
            }
            var ReasonTypes = ReasonType.Split(',');
            bool isAll = ReasonTypes.Length == 0 || ReasonTypes.Contains("0") || ReasonTypes.Contains("");
            StringBuilder sb = new StringBuilder();
            if (isAll || ReasonTypes.Contains("1"))//新增   
            {
                // bp is the parent group row: it has children and leveal is not 0; top-level
                // groups give parName ''.
                sb.AppendFormat(@" select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message,b.TelAndAddress as ErpBtypeTel,b.bcomment Remark,isnull(bp.bfullname,'') parName {1}  
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0}
                where b.deleted=0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null 
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
				and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and bfullname=b.bfullname and b.brec!=brec )
               ", shopID, str);
            }
            if (isAll || ReasonTypes.Contains("2"))//修改 
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --修改
                select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message,b.TelAndAddress as ErpBtypeTel,b.bcomment Remark,isnull(bp.bfullname,'') parName {1} 
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0} 
                where b.deleted=0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null  
                and (b.bfullname!= qc.ErpBtypeName Or b.busercode!=qc.ErpBtypeNo or  isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
				and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and bfullname=b.bfullname and b.brec!=brec )

                ", shopID, str);
            }
            if (isAll || ReasonTypes.Contains("3"))//删除
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message,b.TelAndAddress as ErpBtypeTel,b.bcomment Remark,isnull(bp.bfullname,'') parName {1}  
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.brec  and  b.deleted=0 and qc.shopID ={0} 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.brec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID, str);
            }
            if (isAll || ReasonTypes.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Branch 4 has no btype row to read from, so it supplies the same number of ''
                // columns when isCol is true to keep the union aligned.
                string emptyCols = isCol ? " ,'' as province,'' as city,'' as county,'' as address " : "";
                // Reason 4 covers both duplicate codes and duplicate full names among leaf,
                // non-deleted rows. No failure rows are excluded here. A row can appear twice when
                // both its code and its name repeat.
                sb.AppendFormat(@" 
               --编号重复
                select(select top 1 b1.brec from btype b1 where b1.busercode = b.busercode) as ErpBtypeID,
                b.busercode as ErpBtypeNo,
                (select top 1 b1.bfullname from btype b1 where b1.busercode = b.busercode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message,'' as ErpBtypeTel,'' Remark,'' parName {0} 
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0  GROUP BY b.busercode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.brec from btype b1 where b1.bFullName = b.bfullname) as ErpBtypeID,
                (select top 1 b1.busercode from btype b1 where b1.bFullName = b.bfullname) as ErpBtypeNo,
                b.bfullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message,'' as ErpBtypeTel,'' Remark,'' parName {0} 
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 GROUP BY b.bfullname HAVING count(1) > 1", emptyCols);

            }
            if (isAll || ReasonTypes.Contains("5"))//失败
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message,b.TelAndAddress as ErpBtypeTel,b.bcomment Remark,isnull(bp.bfullname,'') parName {1} 
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID=b.brec 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                 where   qpf.shopID={0} 
                ", shopID, str);
            }
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinSupplierRelations> list = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({sb.ToString()}) y", "y.ErpBtypeID");
            // Adds a second filter on Reason using the raw comma list, e.g. "1,3" becomes y.Reason
            // in (1,3), besides choosing the branches above.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter($"y.Reason in ({ReasonType})");

            }

            db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName, QueryOperator.Like);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }


        #region  -----供应商通知
        /// <summary>
        /// 正常可以匹配的供应商数量
        /// </summary>
        /// <param name="ErpSupplierName"></param>
        /// <param name="ErpSupplierNo"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinSupplierRelations> list = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN btype b on b.brec=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");

            db.AddFilter("b.brec is not null");

            db.ColumnNames = @"b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("b.busercode", ErpSupplierNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("b.bfullname", ErpSupplierName, QueryOperator.Like);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinSupplierRelations>();
        }
        #endregion
        #endregion

        #region   ----员工
        /// <summary>
        /// 获取员工 的关联关系
        /// </summary>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinEmployeeRelations> list = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeRelations qc on b.ERec=qc.ErpEtypeID and qc.shopID=" + shopID, "b.erec");
            db.AddFilter("deleted=0");
            db.AddFilter("esonnum=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.Erec as ErpEtypeID,
                               b.eusercode as ErpEtypeNo,b.efullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.eusercode", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.efullname", ErpName, QueryOperator.Like);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinEmployeeRelations>();
        }


        /// <summary>
        /// 根据电商店铺员工ID查询对应ERP员工RecID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            string sql = $@"
                select etypeid as etypeid,eusercode as eusercode,efullname as efullname,soncount,parid,erec as Erec,Department as DtypeID
                from Employee where
                erec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<global::RALDALIN.Client.Model.EtypeInfo>(sql);
        }
        /// <summary>  目前推送到电商的员工只有主营业务员
        /// 根据电商店铺员工ID查询对应ERP员工RecID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        public override List<EtypeInfo> GetErpEtypeByEcShopEmployeeIdList(IDataBase db, int shopID, List<string> EmployeeIdList)
        {
            string sql = $@"
                select raldalin.EcShopEmployeeID,etypeid as etypeid,eusercode as eusercode,efullname as efullname,soncount,parid,erec as Erec,Department as DtypeID
                from Employee e
                inner join RaldalinEmployeeRelations raldalin on raldalin.shopID={shopID} and e.erec=raldalin.ErpEtypeID
                where raldalin.EcShopEmployeeID in ({EmployeeIdList.ToJoinSqlString()})";
            return db.GetDataTable(sql).ToEntitiyList<EtypeInfo>();
        }
        /// <summary>
        /// 根据电商店铺员工编号查询对应ERP员工RecID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="ecEmpNo"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeNo(IDataBase db, int shopID, string ecEmpNo)
        {
            // Same as the ID lookup, but matched on the shop-side employee number.
            string sql = $@"
                select etypeid as etypeid,eusercode as eusercode,efullname as efullname,soncount,parid,erec as Erec,Department as DtypeID 
                from Employee where
                erec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeNo=@EcShopEmployeeNo and shopID=@shopID ); ";
            db.AddInParam("EcShopEmployeeNo", ecEmpNo);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<global::RALDALIN.Client.Model.EtypeInfo>(sql);
        }
        /// <summary>
        /// Empty body: nothing is removed for employees, unlike the customer and supplier cleanups.
        /// </summary>
        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
        }
        /// <summary>
        /// 员工异常情况  --失败    关联不正确情况
        /// </summary>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="ErpEmployeeName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            var ReasonTypes = ReasonType.Split(',');
            bool isAll = ReasonTypes.Length == 0 || ReasonTypes.Contains("0") || ReasonTypes.Contains("");
            StringBuilder sb = new StringBuilder();
            if (isAll || ReasonTypes.Contains("1"))//新增   
            {
                // g1 and g2 join only when a code or name is shared by more than one leaf,
                // non-deleted employee, so a non-null g1 or g2 marks a duplicate. Example: two
                // leaves coded "E01" get g1.num 2 and drop out of reasons 1 and 2, then appear
                // once under reason 4.
                sb.AppendFormat(@" select b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,
                1 as Reason,0 as EcShopEmployeeID,'新增' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eRec and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eRec and qpf.shopID={0} 
                left join (select eusercode,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eusercode) g1 on g1.eusercode=b.eusercode and g1.num>1
                left join (select eFullName,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eFullName) g2 on g2.eFullName=b.eFullName and g2.num>1
                where b.deleted=0 and b.esonnum=0 and qc.ErpEtypeID is NULL  and qpf.ErpEtypeID is null
                and g1.eusercode is null and g2.efullname is null
               ", shopID);
            }
            if (isAll || ReasonTypes.Contains("2"))//修改 
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 2 compares only name and code with the relation snapshot; employees have
                // no totals to compare.
                sb.AppendFormat(@" 
                --修改
                select b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,
                2 as Reason,qc.EcShopEmployeeID,'修改' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eRec and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eRec and qpf.shopID={0} 
                left join (select eusercode,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eusercode) g1 on g1.eusercode=b.eusercode and g1.num>1
                left join (select eFullName,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eFullName) g2 on g2.eFullName=b.eFullName and g2.num>1
                where b.deleted=0 and b.esonnum=0 and qc.ErpEtypeID is not NULL and qpf.ErpEtypeID is null
                and (b.efullname!= qc.ErpEtypeName Or b.eUsercode!=qc.ErpEtypeNo)
                and g1.eusercode is null and g2.efullname is null", shopID);
            }
            if (isAll || ReasonTypes.Contains("3"))//删除
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 3: this shop's relations whose employee is missing or flagged deleted and
                // that have no failure row.
                sb.AppendFormat(@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employee b on qc.ErpEtypeID = b.eRec and b.deleted=0 and qc.shopID ={0} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.eRec is NULL and qpf.ErpEtypeID is null and qc.shopID ={0}", shopID);
            }
            if (isAll || ReasonTypes.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // No shop value is needed here, so plain Append is used instead of AppendFormat.
                // Both duplicate codes and duplicate names are reported, and no failure rows are
                // excluded.
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.ERec from Employee b1 where b1.eUserCode = b.eUsercode) as ErpEtypeID,
                b.eUsercode as ErpEtypeNo,
                (select top 1 b1.efullname from Employee b1 where b1.eUserCode = b.eUsercode) as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'编号重复' as message
                 from Employee b
                where b.deleted = 0 and b.esonnum = 0   GROUP BY b.eUsercode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.ERec from Employee b1 where b1.eFullName = b.efullname) as ErpEtypeID,
                (select top 1 b1.eUserCode from Employee b1 where b1.eFullName = b.efullname) as ErpEtypeNo,
                b.efullname as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'名称重复' as message
                 from Employee b
                where b.deleted = 0 and b.esonnum = 0   GROUP BY b.efullname HAVING count(1) > 1");
            }
            if (isAll || ReasonTypes.Contains("5"))//失败
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Employee b on qpf.ErpEtypeID=b.eRec
                 where  qpf.shopID={0} 
                ", shopID);
            }
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinEmployeeRelations> list = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({sb.ToString()}) y", "y.ErpEtypeID");
            // As in the supplier version, the raw ReasonType list is applied again as a filter on
            // y.Reason.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter($"y.Reason in ({ReasonType})");

            }

            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName, QueryOperator.Like);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// 正常可以匹配的员工数量
        /// </summary>
        /// <param name="ErpEmployeeName"></param>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinEmployeeRelations> list = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinEmployeeRelations qc LEFT JOIN employee b on b.eRec=qc.ErpEtypeID and qc.shopID=" + shopID, "qc.ErpEtypeID");

            db.AddFilter("b.eRec is not null");

            db.ColumnNames = @"b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName ";
            if (!string.IsNullOrEmpty(ErpEmployeeNo))
            {
                db.AddWhereByTextBox("b.eUsercode", ErpEmployeeNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpEmployeeName))
            {
                db.AddWhereByTextBox("b.efullname", ErpEmployeeName, QueryOperator.Like);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinEmployeeRelations>();
        }
        #endregion
        #region ----业务员
        /// <summary>
        /// 获取员工 的关联关系
        /// </summary>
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
            List<RaldalinEmployeeSalesManRelations> list = new List<RaldalinEmployeeSalesManRelations>();
            db.PageSize = pageSize;
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeSalesManRelations qc on b.ERec=qc.ErpEtypeID and qc.shopID=" + shopID, "b.erec");
            db.AddFilter("deleted=0");
            db.AddFilter("esonnum=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.Erec as ErpEtypeID,
                               b.eusercode as ErpEtypeNo,b.efullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.eusercode", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.efullname", ErpName, QueryOperator.Like);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinEmployeeSalesManRelations>();
        }


        /// <summary>
        /// 根据电商店铺业务员ID查询对应ERP员工RecID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            string sql = $@"
                select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID
                from Employee where
                Erec in (select top(1) ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<global::RALDALIN.Client.Model.EtypeInfo>(sql);
        }
        /// <summary> 目前推送到电商的员工只有主营业务员
        /// 根据电商店铺员工ID查询对应ERP员工RecID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        public override List<EtypeInfo> GetErpEtypeByEcShopSalesManIdList(IDataBase db, int shopID, List<string> SalesManIdList)
        {
            // EcShopSalesManID is aliased as EcShopEmployeeID so the result maps onto the same
            // `EtypeInfo` property as the employee list lookup.
            string sql = $@"
                select raldalin.EcShopSalesManID as EcShopEmployeeID,etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID
                from Employee e 
                inner join RaldalinEmployeeSalesManRelations raldalin on shopID={shopID} and raldalin.ErpEtypeID=e.Erec
                where raldalin.EcShopSalesManID in ({SalesManIdList.ToJoinSqlString()}); ";
            return db.GetDataTable(sql).ToEntitiyList<EtypeInfo>();
        }
        #endregion
        #region  -- 仓库

        /// <summary>
        /// The IN list is built from kids by `ToJoinSqlString`. Repeating a.ErpStorageID=k.krec in
        /// the WHERE drops relations without a stock row, so the left join acts like an inner join.
        /// ERPType carries the stock's ktypeid.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db,RaldalinConfig cfg, List<string> kids)
        {
            string sql = kids.ToJoinSqlString();
            string strSql = $@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.ktypeid as ERPType
                from RaldalinStorageRelations  a
                left join stock k on a.ErpStorageID=k.krec and shopID='{cfg.shopID}'
                where a.ErpStorageID=k.krec and
                EcShopStorageID in({sql}) and shopID='{cfg.shopID}'";
            var listKTypeId = db.GetEntityList<RaldalinStorageRelations>(strSql); 
            return listKTypeId; 

        }
        #endregion

        /// <summary>
        /// 获取客户对应的业务员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db,QueryPageParam param)
        {
            var shopId = param.shopId;
            string sql = $@"select qcr.EcShopStoreID,qcr.EcShopStoreNo,qcr.EcShopStoreName,
                                qesr.EcShopSalesManID AS EcShopEmployeeID,qesr.EcShopSalesManNo AS EcShopEmployeeNo,qesr.EcShopSalesManName AS EcShopEmployeeName,
                                b.brec as ErpBtypeID,b.bUserCode as ErpBtypeNo,b.bFullname as ErpBtypeName,
                                e.erec as ErpEtypeId,e.eusercode as ErpEtypeNo, e.efullname AS ErpEtypeName  
                                FROM  btype b 
                                INNER JOIN RaldalinCustomerRelations qcr ON qcr.ErpBtypeID=b.brec AND qcr.shopId={shopId}
                                INNER JOIN employee e ON e.etypeId=b.DefInput
                                INNER JOIN RaldalinEmployeeSalesManRelations qesr ON qesr.ErpEtypeID=e.erec AND qesr.shopId={shopId}
                                WHERE b.deleted=0 AND b.bsonnum=0 
                                ";
            db.PageSize = param.pageSize;
            db.AddSelect($"( {sql}) a", "a.ErpEtypeId");//防止一个erp业务员对应多个ec业务员出现重复
            int rowCount = 0;
            int pageCount = 0;
            var dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            // Returns the page of rows together with the page count, page size and total row count
            // from the paging call.
            return new PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> {  data= dt.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),pageCount= pageCount,pageSize= param.pageSize,rowCount=rowCount };
        }

       
        /// <summary>
        /// billType is not used: every field whose control name starts with Xw_Vsf is returned, in
        /// table order.
        /// </summary>
        public override List<CustomFieldData> GetCustomFieldDataHeader(IDataBase db,string billType)
        {
            string sql = @"SELECT x.ControlName AS DataField,x.DisplayCaption AS Label 
                                FROM Xw_VSFCustomFields x where x.ControlName like 'Xw_Vsf%'
                                 ";
            return db.GetDataTable(sql).ToEntitiyList<CustomFieldData>();
        }




        /// <summary>
        /// Decrypts the string with the helper and copies the server address, port, user and
        /// password into a `DBServerInfo`. The type is set from the `MySqlServer` enum member.
        /// </summary>
        public override DBServerInfo GetDBInfoByEncodeStr(string encodeStr)
        {
            var result = new YHHDBDeryptHelper().HHComDecrypt(encodeStr);
            var model = new DBServerInfo()
            {
                DBType = FactoryDBType. MySqlServer.ToString(),
                DBName = "",//没有记录数据库
                DBServer = result.InnerAddress,
                DBUser = result.DbUser,
                DBPsw = result.Password,
                Port=result.InnerPort,
          };
            return model;

        }

        /// <summary>
        /// Static, so shared by every `Config` instance and thread. A key is
        /// "DataBaseKey_billType", and its entry in the time dictionary holds the moment the cached
        /// list expires.
        /// </summary>
        public static ConcurrentDictionary<string, List<CustomFieldData>> customFieldCache = new ConcurrentDictionary<string, List<CustomFieldData>>();
        public static ConcurrentDictionary<string, DateTime> customFieldCacheTime = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// 获取表体的自定义的字段
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<CustomFieldData> GetCustomFieldData(IDataBase db,string billType)
        {
            var list = new List<CustomFieldData>();
            if (string.IsNullOrEmpty(billType) || !billType.All(char.IsDigit))
            {
                return list;
            }
            // Any exception from either query is swallowed, and the list is returned as it stood
            // at that point.
            try
            {
                // First source: visible fields of this group, ordered by TabOrder.
                list = db.GetEntityList<CustomFieldData>($"SELECT ControlName AS DataField,DisplayCaption AS Label FROM XW_vBaseInfoCustom where Visible=1  and ControlName like 'Xw_Vsf%' and GroupID={billType}  order by TabOrder");
                if (list.IsNull() || list.Count == 0)
                {
                    // Fallback when the first source is empty: fields whose visible_json marks
                    // this bill type with "1", with or without a space after the colon. Example:
                    // billType "11" matches "11": "1" and "11":"1".
                    list = db.GetEntityList<CustomFieldData>($"SELECT a.ControlName AS DataField,a.DisplayCaption AS Label FROM Xw_VSFCustomFields a,Xw_BS_VSFCoustomFieldConfig b where a.groupid = b.groupid and a.controlname = b.controlname and  a.ControlName like 'Xw_Vsf%' and  (b.visible_json LIKE '%\"{billType}\": \"1\"%' or b.visible_json LIKE '%\"{billType}\":\"1\"%')");
                }
            }
            catch { }
            return list;
        }
        /// <summary>
        /// Stores the list and an expiry 60 minutes from now under the same key, overwriting any
        /// earlier entry.
        /// </summary>
        public void setCustomFieldCache(string key, List<CustomFieldData> list)
        {
            int minute = 60;
            customFieldCache[key] = list;
            customFieldCacheTime[key] = DateTime.Now.AddMinutes(minute);
        }
        /// <summary>
        /// 获取表体的自定义的字段  供频繁调用 用于缓存
        /// Xw_BS_DSFCustomFields^VchColConfig
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<CustomFieldData> GetCustomFieldDataBody(IDataBase db,string billType)
        {
            var key = db.DataBaseKey + "_"+ billType;
            // A hit needs both the list and a future expiry; an expired entry stays stored until
            // it is overwritten.
            if (customFieldCache.ContainsKey(key) && customFieldCacheTime.ContainsKey(key) && customFieldCacheTime[key] > DateTime.Now)
            {
                return customFieldCache[key];
            }
            var list = new List<CustomFieldData>();
            // An empty bill type means "8". A non-digit value returns an empty list without
            // caching, since it would be inlined into the SQL.
            billType = string.IsNullOrEmpty( billType) ? "8" : billType;
            if (!billType.All(char.IsDigit))
            {
                return list;
            }
            try
            {
                // The preferred source is used only when the Xw_BS_DSFCustomFields user table
                // exists. Its names and labels take priority over VchColConfig, and errors from
                // this step are ignored so the fallback still runs.
                if (db.GetBoolean("select 1 from sysObjects where Id=OBJECT_ID(N'Xw_BS_DSFCustomFields') and xtype='U'"))
                {
                    list = db.GetEntityList<CustomFieldData>($"select isnull(b.ColumnName,a.colname) AS DataField,isnull(b.ShowName,a.ColDisname) AS Label,a.IsDis IsVisible from VchColConfig a left join Xw_BS_DSFCustomFields b on a.Colname=b.ColumnName where a.Vchtype={billType} and a.Colname  like 'xw_dsf%' order by a.Ordid;");
                }
            }
            catch
            {

            }
            if (list == null || list.Count == 0)
            {
                // The fallback returns two result sets: the xw_dsf columns of VchColConfig, and
                // the grid config row that holds replacement captions.
                DataSet ds =  db.GetDataSet($"select Colname  AS DataField,ColDisname as Label,a.IsDis IsVisible from VchColConfig a where Vchtype={billType}   and Colname  like 'xw_dsf%' order by Ordid;select * from xw_gridfieldconfig where moduleno={billType};");
                // Empty results are cached too, so a bill type with no custom columns is not
                // queried again for an hour.
                if (ds == null || ds.Tables.Count == 0)
                {
                    this.setCustomFieldCache(key, list);
                    return list;
                }
                if (ds.Tables[0] == null || ds.Tables[0].Rows == null || ds.Tables[0].Rows.Count == 0)
                {
                    this.setCustomFieldCache(key, list);
                    return list;
                }
                list = ds.Tables[0].ToList<CustomFieldData>(false);
                if (ds.Tables[1] == null || ds.Tables[1].Rows == null || ds.Tables[1].Rows.Count == 0 || ds.Tables[1].Rows[0]["captionstr"].IsNull())
                {
                    this.setCustomFieldCache(key, list);
                    return list;
                }
                // captionstr is read as a comma list in which the item after a match is its
                // replacement. `FindIndex` takes the first equal item at any position. Example:
                // "A,B,C,D" turns label "C" into "D", while label "D" (index 3) stays as it is
                // because index 4 is past the end.
                var captionStr = ds.Tables[1].Rows[0]["captionstr"].ToStringIfNull().Split(',');
                int index = 0;
                list.ForEach(i =>
                {
                    index = Array.FindIndex(captionStr, c => c == i.Label);
                    if (index >= 0 && index + 1 < captionStr.Length)
                    {
                        i.Label = captionStr[index + 1];
                    }
                });
            }
            this.setCustomFieldCache(key, list);
            return list;
        }
        
        /// <summary>
        /// Returns relation rows with their stock ktypeid for the given shop-side storage numbers;
        /// the inner join drops relations whose stock row is missing. shopId is compared as a
        /// quoted string.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcStoragNo(IDataBase db, int shopId, List<string> storagNo)
        {
            string sql = storagNo.ToJoinSqlString();
            string strSql = $@"select a.*,b.ktypeId as ERPType
                            from RaldalinStorageRelations a inner join Stock b on a.ErpStorageID=b.krec where EcShopStorageNo in({sql}) and shopID='{shopId}'";
            return db.GetEntityList<RaldalinStorageRelations>(strSql);
        }
        /// <summary>
        /// Returns leaf stock rows whose kusercode is in the list, with no deleted filter.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoByUserCode(IDataBase db, List<string> userCode)
        {
            string sql = $@"select ktypeid as ktypeid,kusercode as kusercode,kfullname as kfullname,ksonnum as soncount,parid,krec as Krec from stock where kusercode in ({userCode.ToJoinSqlString()}) and ksonnum=0";
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// A fixed list of two bill types, with the type code in DataField and the bill name in
        /// Label; "8" is also the default `GetCustomFieldDataBody` falls back to.
        /// </summary>
        public override List<CustomFieldData> GetBillCustomBillTypes(IDataBase db)
        {
            return new List<CustomFieldData>
            {
                new CustomFieldData{DataField="11",Label="销售单"},
                new CustomFieldData{DataField="8",Label="销售订单"},
            };
           
        }
    }
}
