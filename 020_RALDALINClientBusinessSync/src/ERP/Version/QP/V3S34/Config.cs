/*
 * Reads master data from an ERP database for a sync client and matches it against per-shop
 * relation tables. It lists the account databases on a server, fetches single btype, ptype,
 * employee, stock, department and stype rows by id, and lists the child rows under a parent id. It
 * also builds paged lists that compare ERP customer, supplier, employee and sales-man records with
 * those relation tables. Parameters, filters and paging are registered on the IDataBase passed in
 * before the call that runs the query. GetErpType chains the single-row lookups to check a shop's
 * configured defaults. The CanNot methods union up to five SQL parts, each tagged with a Reason
 * number, into a derived table that is then filtered and paged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.V3S34
{
    /// <summary>
    /// Overrides members of IConfig with the queries for this schema version. Every method works on
    /// the database handle its caller passes, except GetAccounting, which opens its own connection
    /// from server name and credentials.
    /// </summary>
    public class Config : IConfig
    {

        #region 帐套

        /// <summary>
        /// Returns one ZTModel per user database on the server that has a QPZTInfo table with an
        /// active row. The caller gives only server and credentials, because the method itself
        /// connects to the master database.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            IDataBase db = DateBaseHelper.GetDataBase(DateBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));

            // System databases and the northwind and pubs sample databases are excluded by name;
            // every other database is probed one by one below.
            string sql = @"select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            DataTable table = db.GetDataTable(sql);
            List<ZTModel> list = new List<ZTModel>();
            ZTModel zt;
            StringBuilder sb = new StringBuilder();
            // Each database gets its own query, so a database that cannot be read only skips
            // itself: its exception is caught and the loop moves on.
            for (int i = 0, j = table.Rows.Count; i < j; i++)
            {
                sb.Clear();
                // The existence test guards the select, so only databases that actually have a
                // QPZTInfo table can yield a row. The database name is bracketed so that names
                // with spaces or other special characters still form valid SQL.
                sb.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='QPZTInfo' )", table.Rows[i]["name"]);
                // The database name is selected back as column ztdb, so the row records which
                // database it came from. Only rows with Actived=1 are read, and at most one row
                // per database is turned into an entry.
                sb.AppendFormat(" select ZTCode,ZTName,'{0}' as ztdb from [{0}]..QPZTInfo where Actived=1", table.Rows[i]["name"]);
                sb.AppendLine("");
                DataRow row;
                try
                {
                    row = db.GetDataRow(sb.ToString());
                }
                catch (System.Exception)
                {
                    continue;
                }
                if (row != null)
                {
                    zt = new ZTModel();
                    zt.ZT = row["ztdb"].ToString();
                    zt.ZTName = row["ZTName"].ToString();
                    // A blank ZTName falls back to the database name, so every entry has a display
                    // name. For example, database ABC with an empty ZTName is listed as ABC for
                    // both ZT and ZTName.
                    if (string.IsNullOrEmpty(zt.ZTName))
                    {
                        zt.ZTName = zt.ZT;
                    }
                    list.Add(zt);
                }
            }
            return list;
        }

        #endregion

        #region 根据ID查找科目项目信息

        /// <summary>
        /// The brec value is matched against typeid, and Brec is computed by converting typeid to
        /// int: a typeid of '00012' gives Brec 12, and a non-numeric typeid makes the CONVERT fail
        /// in SQL. The child count here comes from the soncount column.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {

            db.AddInParam("brec", brec);
            string sql = "select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,CONVERT(int,typeid) as Brec from btype where typeid=@brec";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Same match on typeid, but it also reads denominatedid into BtypeID2 and takes the child
        /// count from sonnum.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            string sql = "select typeid as btypeid,denominatedid as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,CONVERT(int,typeid) as Brec from btype where typeid=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Prec is read from the pid column here, whereas GetPtypeInfoByPrec reports it as 0.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {

            db.AddInParam("ptypeid", ptypeid);
            string sql = "select typeid as Ptypeid,usercode as Pusercode,fullname as Pfullname,sonnum as soncount,parid,pid as Prec from Ptype where typeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// The prec value is matched against typeid and prec is always returned as 0, so only the
        /// id, code, name, count and parent are meaningful. GetErpType reads only PtypeID from this
        /// result.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {

            db.AddInParam("prec", prec);
            string sql = "select typeid as ptypeid,usercode as pusercode,fullname as pfullname,soncount,parid,0 as prec from ptype where typeid=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

        #endregion

        #region 根据父ID查找子科目项目列表


        /// <summary>
        /// Lists all children, leaves included, by passing onlyType false.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Lists the undeleted btype children of parid. A null, empty or '00000' parid is replaced
        /// with '00001' first, so GetBtypeInfoListByParID(db, null, false) returns the children of
        /// '00001'.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            parid = string.IsNullOrEmpty(parid) || parid == "00000" ? "00001" : parid;

            // The parameter is bound after that replacement, so the query sees the replaced value,
            // not the caller's.
            db.AddInParam("parid", parid);

            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,CONVERT(int,typeid)  as Brec from btype where deleted=0 and parid=@parid";
            }
            else
            {
                sql = @"select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,CONVERT(int,typeid) as Brec from btype where deleted=0 and parid=@parid and parid!='root'";
            }

            // With onlyType, only rows with sonnum>0, meaning nodes that have children, are
            // returned.
            if (onlyType)
            {
                sql += " and sonnum>0 ";
            }
            return db.GetEntityList<BtypeInfo>(sql);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Unlike the btype list, parid is bound exactly as given. For '00000' the query also
        /// requires parid!='0'. Prec is always 0 in this list.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);

            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,0 as Prec from ptype where deleted=0 and parid=@parid";
            }
            else
            {
                sql = @"select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,0 as Prec from ptype where deleted=0 and parid=@parid and parid!='0'";
            }
            if (onlyType)
            {
                sql += " and sonnum>0";
            }
            return db.GetEntityList<PtypeInfo>(sql);
        }

        #endregion

        #region 职员类别信息

        /// <summary>
        /// The erec value is matched against employee.typeid and erec is reported as 0. The child
        /// count comes from soncount, not sonnum.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            string sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,0 as erec from employee where typeid=@erec";

            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// This lookup fills erec from the eid column, so it is the one that returns the employee's
        /// eid.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            string sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,eid as erec  from employee where typeid=@etypeid";

            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Lists undeleted employees directly under parid, with erec fixed at 0. For '00000' the
        /// query also requires parid!='root'.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {

            db.AddInParam("parid", parid);

            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,0 as erec from employee where deleted=0 and parid=@parid";
            }
            else
            {
                sql = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,0 as erec from employee where deleted=0 and parid=@parid and  parid!='root'";
            }

            return db.GetEntityList<EtypeInfo>(sql);
        }
        #endregion

        #region 仓库信息


        /// <summary>
        /// The krec value is matched against stock.typeid and Krec is reported as 0. StypeID is
        /// carried through so GetErpType can take the stype from the warehouse.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            string sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,0 as Krec,StypeID from stock where typeid=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Reads the per-shop employee setting stored in raldalinExtConfig under the
        /// ConstantSet.ETypeId keyword. That setting holds an eid, which is translated to the
        /// employee typeid.
        /// </summary>
        public virtual string GetEtype2(IDataBase db, int shopID)
        {
            // Both keyvalue and eid are converted to VARCHAR before comparing, so a stored
            // keyvalue of '15' matches eid 15 whatever the columns' declared types. The LEFT JOIN
            // keeps the config row even when no employee matches; etypeid is then NULL.
            string sql = @" SELECT etypeid FROM (
                    (SELECT keyvalue FROM raldalinExtConfig q WHERE keyword =@keyWord AND shopId = @ShopId) QEC
                    LEFT JOIN(SELECT eid as erec, typeid as etypeid from employee) e on CONVERT(VARCHAR,QEC.keyvalue) = CONVERT(VARCHAR,e.erec) )";
            db.AddInParam("keyWord", global::RALDALIN.Client.Business.Sync.Utils.ConstantSet.ETypeId);
            db.AddInParam("ShopId", shopID);
            DataRow row = db.GetDataRow(sql);
            // With no config row for the shop the result is an empty string. A config row with no
            // matching employee yields DBNull, whose ToString() is also an empty string.
            if (row == null)
            {
                return "";
            }
            return row.ItemArray.FirstOrDefault()?.ToString();
        }

        /// <summary>
        /// Same columns as the krec lookup, but the child count is read from sonnum.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            string sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,0 as Krec,StypeID from stock where typeid=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            // Maps a shop storage to a warehouse through RaldalinStorageRelations. top(1) picks a
            // single mapping when a shop storage is linked more than once, and the warehouse is
            // matched on kid.
            string sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,typeId as Krec,StypeID from stock 
                      where kid in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            // Krec is filled from typeId here, not the fixed 0 used by the other stock lookups.
            return db.GetEntity<KtypeInfo>(sql);
        }
        /// <summary>
        /// The stype filter is not a parameter of this method. It is read through
        /// WebHelper.GetRequestParam("stypeID"), so the list holds only warehouses of whatever
        /// stype that request value names, in both parid branches.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            string stypeId = WebHelper.GetRequestParam("stypeID");
            db.AddInParam("stypeID", stypeId);
            
            db.AddInParam("parid", parid);

            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,0 as Krec,StypeID from stock where deleted=0 and parid=@parid and stypeID=@stypeID";
            }
            else
            {
                sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,0 as Krec,StypeID from stock where deleted=0 and parid=@parid  and parid!='root' and stypeID=@stypeID";
            }

            return db.GetEntityList<KtypeInfo>(sql);
        }

        #endregion

        #region 部门信息


        /// <summary>
        /// Lists undeleted departments under parid, with Drec read from the rec column. For '00000'
        /// the query also requires parid!='root'.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {

            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,rec as Drec from Department where deleted=0 and  parid=@parid";
            }
            else
            {
                sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,rec as Drec from Department where deleted=0 and parid=@parid and parid!='root'";
            }
            return db.GetEntityList<DtypeInfo>(sql);
        }

        /// <summary>
        /// Drec comes from the rec column in this lookup.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            string sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,rec as Drec from Department where typeid=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// The drec value is matched against typeId and Drec is reported as 0.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            string sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,0 as Drec from Department where typeId=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }
        #endregion

        #region 仓库类型

        /// <summary>
        /// Lists undeleted stype rows under parid; Srec is always 0 here.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);

            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,0 as Srec FROM stype where deleted=0 and  parid=@parid";
            }
            else
            {
                sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,0 as Srec FROM stype where deleted=0 and parid=@parid and parid!='root'";
            }

            return db.GetEntityList<StypeInfo>(sql);
        }

        /// <summary>
        /// Srec is read from the sid column in this lookup.
        /// </summary>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            db.AddInParam("stypeid", stypeid);
            string sql = "select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,sid as Srec FROM stype where typeid=@stypeid";
            return db.GetEntity<StypeInfo>(sql);
        }

        /// <summary>
        /// The srec value is matched against typeId and Srec is reported as 0. GetErpType calls
        /// this only when the warehouse row has no StypeID.
        /// </summary>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            db.AddInParam("srec", srec);
            string sql = "select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,soncount,parid,0 as Srec FROM stype where typeId=@srec";
            return db.GetEntity<StypeInfo>(sql);
        }
        #endregion

        #region 其他

        /// <summary>
        /// Turns a shop's configured rec values into type ids. The btype, employee, department and
        /// warehouse records are looked up in that order. Each must exist and be a leaf (Soncount
        /// 0); the first that is missing or has children returns null at once. For example, a Drec
        /// that points at a department group returns null before the warehouse is read. Any
        /// exception in the whole sequence also returns null.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            try
            {
                var config = new RaldalinConfigErp();

                BtypeInfo btypeInfo = GetBtypeInfoByBrec(db, cfg.Brec);
                if (btypeInfo == null || btypeInfo.Soncount != 0)
                {
                    return null;
                }

                config.BTypeId = btypeInfo.BtypeID;
                config.BTypeId2 = btypeInfo.BtypeID2;

                EtypeInfo einfo = GetEmployeeInfoByErec(db, cfg.Erec);
                if (einfo == null || einfo.Soncount != 0)
                {
                    return null;
                }
                config.ETypeId = einfo.EtypeID;
                // EtypeId2 is the separate per-shop employee setting from GetEtype2. Unlike
                // ETypeId it is not checked and may be an empty string.
                config.EtypeId2 = GetEtype2(db, cfg.shopID);

                DtypeInfo dinfo = GetDtypeInfoByDrec(db, cfg.Drec);
                if (dinfo == null || dinfo.Soncount != 0)
                {
                    return null;
                }
                config.DTypeId = dinfo.DtypeID;

                KtypeInfo kinfo = GetKtypeInfoByKrec(db, cfg.Krec);
                if (kinfo == null || kinfo.Soncount != 0)
                {
                    return null;
                }
                config.KTypeId = kinfo.KtypeID;
                // The stype comes from the warehouse row when it has one, otherwise from the
                // configured Srec. If that lookup finds no row, reading StypeID throws and the
                // catch returns null.
                config.STypeId = string.IsNullOrEmpty(kinfo.StypeID) ? GetStypeInfoBySrec(db, cfg.Srec).StypeID : kinfo.StypeID;

                // The dlyFeePrec product is optional: without extCfg or a dlyFeePrec value, the id
                // is set to an empty string rather than left null.
                if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
                {
                    config.DlyFeePTypeId = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec).PtypeID;
                }
                else
                {
                    config.DlyFeePTypeId = "";
                }

                // The ids themselves are checked last, because a row can be found and still carry
                // an empty typeid.
                if (string.IsNullOrEmpty(config.BTypeId) || string.IsNullOrEmpty(config.ETypeId) || string.IsNullOrEmpty(config.DTypeId))
                {
                    return null;
                }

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
        #endregion

        #region 客户tab

        /// <summary>
        /// Packs the filter arguments into the dictionary that GetProductWhereByDcWhere reads, then
        /// delegates to the QueryPageParam overload. No ParID key is added, so the default '00001'
        /// prefix filter applies.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("ErpNo", ErpNo);
            dic.Add("ErpName", ErpName);
            dic.Add("RelationsType", RelationsType);
            QueryPageParam param = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dic,
            };
            List<RaldalinCustomerRelations> list = GetRaldalinCustomerRelations(db, param);
            // The overload reports its counts by writing them into the param object, so rowCount
            // is copied out of it after the call.
            rowCount = param.rowCount;
            return list;
        }

        /// <summary>
        /// Lists undeleted leaf btype rows with client=1 and attaches this shop's customer relation
        /// when one exists. Unmapped records still appear, with null relation columns. shopId is an
        /// int and is formatted straight into the join condition.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // This runs before the paged query because it registers the LIKE and ParID parameters
            // on db that the appended conditions refer to.
            string where = GetProductWhereByDcWhere(db, query.dicWhere);
            string sql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.typeid as ERPType,
                                b.typeid as ErpBtypeID,
                                b.usercode as ErpBtypeNo,
                                b.fullname as ErpBtypeName,
                                qc.CreateTime
                            from btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.typeid=qc.ERPType and qc.shopID={0}
                            where deleted=0 and sonnum=0 and client=1 {1}", query.shopId, where);
            // The whole statement is wrapped as derived table y and handed to AddSelect together
            // with y.ErpBtypeID; the page size set next applies to it.
            db.AddSelect($"({sql})y", @"y.ErpBtypeID");

            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            // Row and page counts come back through out parameters and are stored on query for the
            // caller.
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Builds the extra AND conditions for the customer list from the filter dictionary and
        /// registers their values on db. A null or empty dictionary returns an empty string, which
        /// also drops the parid prefix filter. A non-empty dictionary always ends with some prefix
        /// condition.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string outValue = null;
            StringBuilder sbWhere = new StringBuilder();
            // Text filters become contains-matches: ErpNo 'A1' is bound as '%A1%'. A key whose
            // value is null or whitespace adds nothing.
            if (dicWhere.TryGetValue("ErpNo", out outValue) && !string.IsNullOrWhiteSpace(outValue))
            {
                db.AddInParam("ErpNo", $"%{outValue}%");
                sbWhere.Append($" and b.usercode like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out outValue) && !string.IsNullOrWhiteSpace(outValue))
            {
                db.AddInParam("ErpName", $"%{outValue}%");
                sbWhere.Append($" and b.fullname like @ErpName");
            }

            // '1' keeps rows that have a relation and '2' rows that have none; any other value
            // adds no condition. Both refer to alias qc, so the result fits only queries that join
            // the relation table as qc.
            if (dicWhere.TryGetValue("RelationsType", out outValue) && !string.IsNullOrWhiteSpace(outValue))
            {
                switch (outValue)
                {
                    case "1":
                        sbWhere.Append($" and qc.ID is not null");
                        break;
                    case "2":
                        sbWhere.Append($" and qc.ID is null");
                        break;
                }
            }
            // ParID is a prefix match whose length follows the value: '00001003' adds
            // left(b.parid,8)=@ParID and so takes every row below that node. Only the length goes
            // into the SQL text; the value itself is bound as a parameter. Without ParID the
            // prefix defaults to '00001'.
            if (dicWhere.TryGetValue("ParID", out outValue) && !string.IsNullOrWhiteSpace(outValue))
            {
                db.AddInParam("ParID", outValue);
                sbWhere.Append($" and left(b.parid,{outValue.Length})=@ParID");
            }
            else
            {
                sbWhere.Append($" and left(b.parid,5)='00001'");
            }
            return sbWhere.ToString();
        }

        /// <summary>
        /// Returns only the first page, of at most 10 rows. ErpNo, when given, must equal usercode
        /// exactly (QueryOperator.Equal), unlike the LIKE matching the other list methods use.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, int shopID)
        {
            int rowCount, pageCount;
            int pageCurrent = 1;
            db.PageSize = 10;
            #region sql
            // The relation table is joined for this shop only, so btype rows without a link still
            // appear with null qc columns.
            db.AddSelect($"btype b LEFT JOIN RaldalinCustomerRelations qc on b.typeid=qc.ERPType and qc.shopID={shopID}", "b.typeid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("client=1");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.typeid as ERPType,
                               b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Equal);
            }
            db.AddFilter("left(parid,5)='00001'");
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            #endregion
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Finds the btype mapped to a shop user id; top(1) picks one relation row when several
        /// exist. btypeid2 is returned as an empty string, and etypeid is read from btype.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            string sql = @"
                select typeid as btypeid,'' as btypeid2,usercode as busercode,fullname as bfullname,soncount,parid,CONVERT(int,typeid) as Brec,etypeid 
                from btype where
                typeid in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);

        }

        /// <summary>
        /// Deletes this shop's customer relation rows whose ErpBtypeID has no btype row at all.
        /// Rows whose btype is only flagged deleted are kept, because the join does not test
        /// deleted.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            //下载本地有但B坛无的数据（删除）
            string delete = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join btype b on b.typeid=qc.ErpBtypeID
                                          where b.typeid is null) and shopId=" + shopId;
            db.ExecSQL(delete);
        }

        /// <summary>
        /// Lists mapped customers whose btype row still exists. The shop id sits in the join
        /// condition, so relations of other shops find no btype match and are dropped by the
        /// b.typeid is not null filter. Only this shop's links remain.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            int pageCount;

            #region SQL
            new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"RaldalinCustomerRelations qc LEFT JOIN btype b on b.typeid=qc.ERPType and qc.shopID=" + shopID, "qc.ERPType");
            db.AddFilter("b.typeid is not null");
            db.ColumnNames = @"b.typeid as ERPType,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpCustomerNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpCustomerName, QueryOperator.Like);
            #endregion
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        /// <summary>
        /// Builds the list of customers that need attention as a UNION ALL of up to five parts,
        /// each tagged with a Reason: 1 unmapped leaves, 2 mapped rows whose data changed, 3
        /// relations whose btype is gone, 4 duplicate codes or names, 5 recorded failures.
        /// ReasonType must not be null, since it is split at once.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // '0' or an empty item selects every part. '' splits into one empty item, so it also
            // counts as all; '1,3' builds only parts 1 and 3.
            string[] reasonList = ReasonType.Split(',');
            bool isAll = reasonList.Length == 0 || reasonList.Contains("0") || reasonList.Contains("");
            StringBuilder sb = new StringBuilder();
            if (isAll || reasonList.Contains("1"))
            {
                // Takes undeleted leaves under prefix '00001' with no relation and no failure
                // record. Codes or names that occur more than once among those leaves are excluded
                // through g1 and g2, so such rows appear only under reason 4. AR and AP totals are
                // summed per btype from BType_ArApTotal. Every part of the union must return these
                // ten columns in this order.
                sb.AppendFormat(@" select b.typeid as ErpBtypeID, b.typeid as ERPType,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ERPType=b.typeid and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ERPType=b.typeid and qpf.shopID={0}
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ERPType is NULL  and qpf.ERPType is null and LEFT(b.parid,5)='00001'
                and g1.usercode is null and g2.FullName is null
               ", shopID);
            }
            if (isAll || reasonList.Contains("2"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 2 compares current values with those stored on the relation row. Totals
                // are wrapped in ISNULL, so a missing sum and a stored NULL both count as 0 and do
                // not show as a change.
                sb.AppendFormat(@" 
                --修改
                select b.typeid as ErpBtypeID, b.typeid as ERPType,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message
                from btype b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ERPType=b.typeid and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ERPType=b.typeid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
               
                where b.deleted=0 and b.sonnum=0 and qc.ERPType is not NULL and qpf.ERPType is null and LEFT(b.parid,5)='00001'
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or 
                isnull((select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
                isnull((select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0))
                and g1.usercode is null and g2.FullName is null                ", shopID);
            }
            if (isAll || reasonList.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }

                // Starts from the relation table: a relation is listed when its btype no longer
                // matches an undeleted row under '00001', because those tests sit in the join
                // condition. Tel and totals are returned as constants.
                sb.AppendFormat(@" 
                --删除
                select qc.ERPType as ErpBtypeID,qc.ERPType,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ERPType = b.typeid and qc.shopID ={0} and LEFT(b.parid,5)='00001' and b.deleted=0
                left join RaldalinCustomerFail qpf on qpf.ERPType=qc.ERPType and qpf.shopID={0} 
                where b.typeid is NULL and qpf.ERPType is null and qc.shopID ={0}", shopID);
            }
            if (isAll || reasonList.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Uses Append rather than AppendFormat because this part has no shop placeholder
                // and is not tied to a shop. It yields one row per duplicated code and one per
                // duplicated name. The id and other fields come from whichever matching row top 1
                // returns, since there is no ORDER BY.
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.typeid from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                (select top 1 b1.typeid from btype b1 where b1.UserCode = b.UserCode) as ERPType,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00001'  GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.typeid from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.typeid from btype b1 where b1.FullName = b.FullName) as ERPType,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00001'  GROUP BY b.FullName HAVING count(1) > 1");
            }
            if (isAll || reasonList.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Lists this shop's failure records. The prefix test on b sits in WHERE, so a
                // failure whose btype row is missing does not appear.
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ERPType as ErpBtypeID,qpf.ERPType,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ERPType=b.typeid
                 where  LEFT(b.parid,5)='00001'  and qpf.shopID={0} 
                ", shopID);
            }

            // Reached only when no part was added, e.g. ReasonType '7'. The method then sets
            // rowCount to 0 and returns null, not an empty list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({sb.ToString()}) y", @"y.ErpBtypeID");
            // When specific reasons were chosen, the numeric items are applied again as a Reason
            // filter: '1,3' gives y.Reason in (1,3). Items that fail int.TryParse are left out of
            // the list.
            if (ReasonType != "0" && !isAll)
            {
                int reason;
                db.AddFilter("y.Reason in (" + string.Join(",", reasonList.Where(r => int.TryParse(r, out reason))) + ")");
            }


            // Code and name filters apply to the derived columns, so they narrow every reason part
            // alike.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Rows come back ordered by reason, lowest first.
            db.SortColumnNames = "y.Reason asc";

            int temp;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out temp);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        #endregion
        #region 供应商tab

        /// <summary>
        /// Paged list of undeleted leaf btype rows under prefix '00002', with this shop's supplier
        /// relation attached. RelationsType '1' keeps mapped rows, '2' unmapped ones, and anything
        /// else both. The join uses qc.ERPType, while the other supplier queries match on
        /// ErpBtypeID.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            #region sql
            db.PageSize = pageSize;
            db.AddSelect($"btype b LEFT JOIN RaldalinSupplierRelations qc on b.typeid=qc.ERPType and qc.shopID={shopID}", "b.typeid");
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

            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.typeid as ErpBtypeID,b.typeid as ERPType,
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

            // pageCurrent is passed as the page to read, and the same variable then receives the
            // page count; it is not read afterwards.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCurrent);
            #endregion
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Finds the btype mapped to a shop supplier id, taking one relation row through top(1).
        /// The supplier id is bound under the parameter name userId.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            string sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,CONVERT(int,typeid) as Brec 
                from btype where
                typeid in (select top(1) ErpBtypeID from  RaldalinSupplierRelations where EcShopSupplierID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);

        }

        /// <summary>
        /// Deletes this shop's supplier relations whose ErpBtypeID has no btype row at all; rows
        /// only flagged deleted still count as present.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            //下载本地有但B坛无的数据（删除）
            string delete = @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.typeid=qc.ErpBtypeID
                                          where b.typeid is null) and shopId=" + shopId;
            db.ExecSQL(delete);
        }

        /// <summary>
        /// Supplier counterpart of GetCustomerCanNot, with the same five reasons and the same
        /// ReasonType handling. It works under prefix '00002', matches relations and failures on
        /// ErpBtypeID, and returns eight columns including EcShopSupplierID. No sort order is set.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] reasonList = ReasonType.Split(',');
            bool isAll = reasonList.Length == 0 || reasonList.Contains("0") || reasonList.Contains("");

            StringBuilder sb = new StringBuilder();

            if (isAll || reasonList.Contains("1"))
            {
                // New suppliers: undeleted leaves that are unmapped, have no failure record, and
                // whose code and name are each unique among the leaves under '00002'.
                sb.AppendFormat(@" select b.typeid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message
                from btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.typeid and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.typeid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00002'
                 and g1.usercode is null and g2.FullName is null      
               ", shopID);

            }
            if (isAll || reasonList.Contains("2"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }

                // Changed suppliers: mapped, not failed, and differing from the stored code, name,
                // or AR/AP totals, with missing totals treated as 0.
                sb.AppendFormat(@" 
                --修改
                select b.typeid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message
                from btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.typeid and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.typeid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00002' 
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or 
                isnull((select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
                isnull((select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0))
                 and g1.usercode is null and g2.FullName is null", shopID);
            }
            if (isAll || reasonList.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }

                // Stale relations: the btype is missing or lies outside '00002'. Unlike the
                // customer part, the join does not test deleted, so a deleted btype still counts
                // as matched.
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.typeid and qc.shopID ={0} and LEFT(b.parid,5)='00002'
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.typeid is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            if (isAll || reasonList.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Duplicate codes and names among supplier leaves, one row per group, with fields
                // taken from whichever matching row top 1 returns.
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.typeid from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00002'  GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.typeid from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00002'  GROUP BY b.FullName HAVING count(1) > 1");
            }
            if (isAll || reasonList.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // This shop's failure records whose btype still lies under '00002'.
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID=b.typeid
                 where  LEFT(b.parid,5)='00002'  and qpf.shopID={0} 
                ", shopID);
            }

            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({sb.ToString()}) y", @"y.ErpBtypeID");
            // The numeric items become the Reason filter, e.g. '2,5' gives y.Reason in (2,5).
            if (ReasonType != "0" && !isAll)
            {
                int reason;
                db.AddFilter("y.Reason in (" + string.Join(",", reasonList.Where(r => int.TryParse(r, out reason))) + ")");
            }


            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName, QueryOperator.Like);
            }
            int temp;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out temp);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Lists mapped suppliers whose btype still exists. Because the shop id is in the join,
        /// other shops' relations lose their btype match and are dropped by the b.typeid is not
        /// null filter.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            int temp;

            #region SQL

            new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"RaldalinSupplierRelations qc LEFT JOIN btype b on b.typeid=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.typeid is not null");
            db.ColumnNames = @"b.typeid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";

            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpSupplierNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("b.fullname", ErpSupplierName, QueryOperator.Like);
            }
            #endregion
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out temp);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }
        #endregion
        #region 员工tab

        /// <summary>
        /// Paged list of undeleted leaf employees, with this shop's employee relation joined on
        /// typeId. No parid prefix applies. RelationsType '1' keeps mapped rows and '2' unmapped
        /// ones.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            #region sql
            new List<RaldalinEmployeeRelations>();

            db.PageSize = pageSize;
            db.AddSelect($"employee b LEFT JOIN RaldalinEmployeeRelations qc on b.typeId=qc.ERPType and qc.shopID={shopID}", "b.typeId");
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

            db.ColumnNames = @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.typeId as ErpEtypeID,b.typeId as ERPType,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.Like);
            }

            // The page count is written into pageCurrent after the page has been read.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCurrent);
            #endregion

            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// Looks up the employee by Eid, the value relation rows store in ErpEtypeID; top(1) picks
        /// one relation when several exist.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            string sql = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,Eid as Erec 
                from Employee where
                Eid in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Employee counterpart of the CanNot lists. It returns six columns, takes ids from eid,
        /// applies no parid prefix and has no totals, so reason 2 compares only code and name.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] reasonList = ReasonType.Split(',');
            bool isAll = reasonList.Length == 0 || reasonList.Contains("0") || reasonList.Contains("");

            StringBuilder sb = new StringBuilder();

            if (isAll || reasonList.Contains("1"))
            {
                // New employees: undeleted, unmapped leaves with no failure record, whose code and
                // name are each unique across all employee leaves.
                sb.AppendFormat(@" select b.eid as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
                1 as Reason,0 as EcShopEmployeeID,'新增' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eid and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpEtypeID is NULL  and qpf.ErpEtypeID is null
                and g1.usercode is null and g2.fullname is null
               ", shopID);
            }
            if (isAll || reasonList.Contains("2"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Changed employees: mapped, not failed, and differing from the stored code or
                // name.
                sb.AppendFormat(@" 
                --修改
                select b.eid as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
                2 as Reason,qc.EcShopEmployeeID,'修改' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eid and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpEtypeID is not NULL and qpf.ErpEtypeID is null
                and (b.FullName!= qc.ErpEtypeName Or b.UserCode!=qc.ErpEtypeNo)
                and g1.usercode is null and g2.fullname is null", shopID);
            }
            if (isAll || reasonList.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }

                // Stale relations: no employee with that eid exists. The deleted flag is not
                // tested, so a deleted employee still counts as matched.
                sb.AppendFormat(@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employee b on qc.ErpEtypeID = b.eid and qc.shopID ={0} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.eid is NULL and qpf.ErpEtypeID is null and qc.shopID ={0}", shopID);
            }
            if (isAll || reasonList.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Duplicate codes and names across all employee leaves, with fields taken from
                // whichever matching row top 1 returns.
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.eid from Employee b1 where b1.UserCode = b.UserCode) as ErpEtypeID,
                b.UserCode as ErpEtypeNo,
                (select top 1 b1.fullname from Employee b1 where b1.UserCode = b.UserCode) as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'编号重复' as message
                 from Employee b
                where b.deleted = 0 and b.sonnum = 0   GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.eid from Employee b1 where b1.FullName = b.FullName) as ErpEtypeID,
                (select top 1 b1.UserCode from Employee b1 where b1.FullName = b.FullName) as ErpEtypeNo,
                b.FullName as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'名称重复' as message
                 from Employee b
                where b.deleted = 0 and b.sonnum = 0   GROUP BY b.FullName HAVING count(1) > 1");
            }
            if (isAll || reasonList.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Every failure record of the shop. There is no WHERE test on b, so failures for
                // removed employees stay in the list with null code and name.
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.UserCode as ErpEtypeNo,b.fullname as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Employee b on qpf.ErpEtypeID=b.eid
                 where  qpf.shopID={0} 
                ", shopID);
            }

            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({sb.ToString()}) y", @"y.ErpEtypeID");
            if (ReasonType != "0" && !isAll)
            {
                int reason;
                // The numeric items become the Reason filter, e.g. '3,4' gives y.Reason in (3,4).
                db.AddFilter("y.Reason in (" + string.Join(",", reasonList.Where(r => int.TryParse(r, out reason))) + ")");
            }


            // Unlike the customer and supplier versions, these filters are added even when the
            // strings are empty.
            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName, QueryOperator.Like);
            int temp;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out temp);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// Lists mapped employees whose eid still exists. The shop id in the join leaves only this
        /// shop's relations after the b.eid is not null filter.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            #region SQL
            new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"RaldalinEmployeeRelations qc LEFT JOIN employee b on b.eid=qc.ErpEtypeID and qc.shopID=" + shopID, "qc.ErpEtypeID");
            db.AddFilter("b.eid is not null");
            db.ColumnNames = @"b.eid as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpEmployeeName, QueryOperator.Like);

            #endregion
            int temp;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out temp);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        //员工导购员关系表
        #region
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            #region sql
            new List<RaldalinEmployeeSalesManRelations>();
            // Same shape as the employee relation list, but joined to the sales-man relation table
            // on typeId. RelationsType '1' or '2' keeps mapped or unmapped rows.
            db.PageSize = pageSize;
            db.AddSelect($"employee b LEFT JOIN RaldalinEmployeeSalesManRelations qc on b.typeId=qc.ERPType and qc.shopID={shopID}", "b.typeId");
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

            db.ColumnNames = @"qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.typeId as ErpEtypeID,b.typeId AS ERPType,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.Like);
            }
            #endregion
            // The page count overwrites pageCurrent after the page has been read.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCurrent);

            return dt.ToEntitiyList<RaldalinEmployeeSalesManRelations>();
        }

        /// <summary>
        /// Finds the employee mapped to a shop sales-man id by Eid, taking one relation through
        /// top(1). The result also carries the employee's DtypeID.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            string sql = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,Eid as Erec ,DtypeID 
                from Employee where
                Eid in (select top(1) ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }
        #endregion
        #endregion
    }
}
