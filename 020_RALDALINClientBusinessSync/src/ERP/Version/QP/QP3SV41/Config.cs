/*
 * Reads ERP master data and shop link tables from SQL Server account databases, and builds the
 * paged lists used to map shop records to ERP records. Single lookups bind one named parameter on
 * the IDataBase they are given, then map one row or a list onto a model by column alias.
 * GetErpType chains several rec lookups to turn a shop's stored configuration into ERP type ids.
 * It returns null when any required part is missing or is not a leaf. The relation and reason-list
 * methods build SQL text and pass it to db through AddSelect, AddFilter and AddWhereByTextBox,
 * then let GetResultToTable page it, so every filter has to be added before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    /// <summary>
    /// ERP configuration for this accounting system. Every query reads master-data tables (btype,
    /// ptype, employee, stock, Department, stype) and the Raldalin* link tables in the account
    /// database behind the given IDataBase. Most methods add named parameters to db before running,
    /// so a db instance carries parameters and paging state from one call into the query it runs.
    /// </summary>
    public class Config : Interface.IConfig
    {
        /// <summary>
        /// 根据端口号，登陆名，登陆密码获取ERP账套列表
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Connects to the master catalog of the given server with the caller's login, so that
            // every database on the server can be listed and then probed in turn. This db instance
            // is local to the method and is not shared with any other call.
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // System and sample databases are excluded by name. Every other database name returned
            // is probed below for a QPZTInfo table, and only the databases that answer with a row
            // become entries in the result.
            string sqlCommand = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs','reportserver$sql2008tempdb','reportserver$sql2008')";
            DataTable dt = db.GetDataTable(sqlCommand);
            List<ZTModel> lstInfo = new List<ZTModel>();
            ZTModel model;
            StringBuilder sb = new StringBuilder();
            // The row count is read once. Each iteration reuses the same StringBuilder, cleared at
            // the top of the loop, and the same db instance, which carries no bound parameters in
            // this method.
            for (int i = 0, count = dt.Rows.Count; i < count; i++)
            {
                string zt = dt.Rows[i]["name"].ToString();
                sb.Clear();
                // The select runs only when the database has an object named QPZTInfo. A database
                // without that table therefore returns no row, and the null check further down
                // passes over it. The name is bracketed so that it forms a valid three-part
                // reference even when it contains spaces.
                sb.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='QPZTInfo' )", zt);
                // Only rows with Actived=1 qualify, and GetDataRow returns a single DataRow, so a
                // database with several active rows contributes one entry. ZTCode and ztdb are
                // selected, but only ZTName is read back.
                sb.AppendFormat(" select ZTCode,ZTName,'{0}' as ztdb from [{0}]..QPZTInfo where Actived=1", dt.Rows[i]["name"].ToString());
                sb.AppendLine();
                DataRow dr;
                try
                {
                    // A probe that throws, for example when the login cannot open that database,
                    // is swallowed and the loop moves on. One unreadable database therefore does
                    // not fail the whole list.
                    dr = db.GetDataRow(sb.ToString());
                }
                catch (System.Exception)
                {
                    continue;
                }
                if (dr != null)
                {
                    model = new ZTModel();
                    model.ZT = zt;
                    model.ZTName = dr["ZTName"].ToString();
                    // This is the fallback for a blank name. A database named ACC01 whose active
                    // QPZTInfo row has an empty ZTName is listed with ZTName ACC01. A NULL ZTName
                    // also lands here, because DBNull converts to an empty string.
                    if (string.IsNullOrEmpty(model.ZTName))
                    {
                        model.ZTName = model.ZT;
                    }
                    lstInfo.Add(model);
                }
            }
            return lstInfo;
        }
        /// <summary>
        /// 根据往来单位的物理ID获取信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            // The value is bound as @brec on db before the query runs, so the parameter travels
            // with the db instance into GetEntity. This rec lookup reads the soncount column
            // directly, while the typeid lookup below aliases sonnum as soncount. GetErpType uses
            // this variant and treats a non-zero Soncount as a group node.
            db.AddInParam("brec", brec);
            string sql = "select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec from btype where rec=@brec";
            return db.GetEntity<BtypeInfo>(sql);
        }
        /// <summary>
        /// 根据往来单位的ID获取信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="btypeid"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            // This lookup matches on typeid rather than rec, and it also maps denominatedid into
            // btypeid2, which GetErpType copies into BTypeId2. The aliases are what GetEntity maps
            // onto BtypeInfo, so they must match its property names.
            string sql = "select typeid as btypeid,denominatedid as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec from btype where typeid=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }
        /// <summary>
        /// 根据往来项目的ID获取信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            // Same shape as the btype typeid lookup, run against the ptype table. sonnum is
            // aliased as soncount so that PtypeInfo receives a child count.
            db.AddInParam("ptypeid", ptypeid);
            string sql = "select typeid as Ptypeid,usercode as Pusercode,fullname as Pfullname,sonnum as soncount,parid,rec as Prec from Ptype where typeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }
        /// <summary>
        /// 根据往来项目的物理ID获取信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="prec"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            // Rec lookup for ptype. GetErpType calls it to turn the configured dlyFeePrec into a
            // ptype typeid.
            db.AddInParam("prec", prec);
            string sql = "select typeid as ptypeid,usercode as pusercode,fullname as pfullname,soncount,parid,rec as prec from ptype where rec=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }
        /// <summary>
        /// 根据往来单位父ID获取下级列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Passing false returns every non-deleted child of parid, groups and leaves alike.
            return GetBtypeInfoListByParID(db, parid, false);
        }
        /// <summary>
        /// 根据往来单位父ID获取下级列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <param name="onlyType"></param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // Null, empty and "00000" are all replaced by "00001" before binding, so a caller
            // asking for the top level gets the children of "00001". For example, parid "" binds
            // @parid as "00001".
            parid = string.IsNullOrEmpty(parid) || parid == "00000" ? "00001" : parid;
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,rec as Brec from btype where deleted=0 and parid=@parid";
            }
            else
            {
                sql = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,rec as Brec from btype where deleted=0 and parid=@parid and parid!='root'";
            }
            // With onlyType set, only children whose sonnum is above zero are kept, which means
            // rows that themselves have children. The clause is appended after the base query has
            // been chosen, so it applies whichever branch ran.
            if (onlyType)
            {
                sql += " and sonnum>0 ";
            }
            return db.GetEntityList<BtypeInfo>(sql);
        }
        /// <summary>
        /// 根据往来项目父ID获取下级列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            // Delegates with onlyType false, so both group and leaf ptype rows are returned.
            return GetPtypeInfoListByParID(db, parid, false);
        }
        /// <summary>
        /// 根据往来项目父ID获取下级列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <param name="onlyType"></param>
        /// <returns></returns>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // Unlike the btype overload, parid is bound exactly as given, with no defaulting, so
            // an empty parid reaches SQL as an empty string.
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,rec as Prec from ptype where deleted=0 and parid=@parid";
            }
            else
            {
                sql = "select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,rec as Prec from ptype where deleted=0 and parid=@parid and parid!='0'";
            }
            if (onlyType)
            {
                sql += " and sonnum>0";
            }
            return db.GetEntityList<PtypeInfo>(sql);
        }
        /// <summary>
        /// 根据员工物理ID获取信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erec"></param>
        /// <returns></returns>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // Employee rec lookup used by GetErpType. It reads soncount directly, while the typeid
            // lookup below aliases sonnum.
            db.AddInParam("erec", erec);
            string sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec from employee where rec=@erec";
            return db.GetEntity<EtypeInfo>(sql);
        }
        /// <summary>
        /// 根据员工ID获取信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="etypeid"></param>
        /// <returns></returns>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            string sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,rec as erec  from employee where typeid=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }
        /// <summary>
        /// 根据员工父ID获取下级列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // Lists the non-deleted children of parid. There is no onlyType switch and no
            // defaulting of parid, and the extra parid!='root' clause is used only when the
            // literal "00000" is passed.
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,rec as erec from employee where deleted=0 and parid=@parid";
            }
            else
            {
                sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,rec as erec from employee where deleted=0 and parid=@parid and  parid!='root'";
            }
            return db.GetEntityList<EtypeInfo>(sql);
        }
        /// <summary>
        /// 根据仓库物理ID获取信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="krec"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            // The stock rec lookup also returns StypeID, which GetErpType prefers over the stock
            // type stored separately in the shop configuration.
            db.AddInParam("krec", krec);
            string sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec,StypeID from stock where rec=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }
        /// <summary>
        /// Reads the raldalinExtConfig row whose keyword is ConstantSet.ETypeId for the shop,
        /// treats its keyvalue as an employee rec, and returns that employee's typeid. Both sides
        /// are converted to VARCHAR before the comparison, so a text keyvalue can match the rec
        /// column. The left join keeps the config row even when no employee matches.
        /// </summary>
        public virtual string GetEtype2(IDataBase db, int shopID)
        {
            string sql = @" SELECT etypeid FROM (
                    (SELECT keyvalue FROM raldalinExtConfig q WHERE keyword =@keyWord AND shopId = @ShopId) QEC
                    LEFT JOIN(SELECT rec as erec, typeid as etypeid from employee) e on CONVERT(VARCHAR,QEC.keyvalue) = CONVERT(VARCHAR,e.erec) )";
            db.AddInParam("keyWord", ConstantSet.ETypeId);
            db.AddInParam("ShopId", shopID);
            DataRow resultRow = db.GetDataRow(sql);
            // If the shop has no config row, the result is an empty string. If a config row's
            // keyvalue matches no employee, the result is a DBNull whose ToString is also an empty
            // string, so callers see the same empty result in both cases.
            if (resultRow == null)
                return "";
            // etypeid is the only column selected, so the first item of the row is the answer.
            return resultRow.ItemArray.FirstOrDefault()?.ToString();
        }
        /// <summary>
        /// 根据仓库ID获取信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            // Stock typeid lookup. Like the other typeid lookups, it aliases sonnum as soncount.
            db.AddInParam("ktypeid", ktypeid);
            string sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec,StypeID from stock where typeid=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }
        /// <summary>
        /// 根据ECShop仓管员账号关联,获取Erp系统中的仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            // Two parameters are bound before the query runs: the shop-side storage id and the
            // shop. The subquery takes the top(1) ErpStorageID from the link table and compares it
            // with stock.kid. With no ORDER BY, SQL Server decides which link row top(1) picks
            // when several match.
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            string sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec,StypeID from stock 
                      where kid in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }
        /// <summary>
        /// 根据父仓库ID获取下级列表
        /// </summary>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // The stock type filter is read through WebHelper from the request parameter named
            // stypeID, not from an argument, so the result depends on the request being served
            // when this runs. A missing or empty value falls back to "00001".
            var stypeID = WebHelper.GetRequestParam("stypeID");
            if (string.IsNullOrEmpty(stypeID))
            stypeID = "00001"; //如果没有提供仓库类型,默认带出通用默认仓库
            db.AddInParam("stypeID", stypeID);
            // Both parameters are added to db before the SQL text is chosen, and both branches
            // reference @parid and @stypeID. Only stock rows of the chosen stock type are listed.
            // For example, with no stypeID in the request and parid "00001", the query lists
            // non-deleted stock under "00001" whose StypeID is "00001".
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec,StypeID from stock where deleted=0 and parid=@parid and stypeID=@stypeID";
            }
            else
            {
                sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec,StypeID from stock where deleted=0 and parid=@parid  and parid!='root' and stypeID=@stypeID";
            }
            return db.GetEntityList<KtypeInfo>(sql);
        }
        /// <summary>
        /// 根据部门父ID获取下级列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            // Department children of parid, non-deleted only. parid is bound as given, and the
            // parid!='root' variant is chosen only for the literal "00000".
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,rec as Drec from Department where deleted=0 and  parid=@parid";
            }
            else
            {
                sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,rec as Drec from Department where deleted=0 and parid=@parid and parid!='root'";
            }
            return db.GetEntityList<DtypeInfo>(sql);
        }
        /// <summary>
        /// 根据部门ID获取部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtypeid"></param>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            // The department lookups by typeid and by rec share one column list, and both alias
            // sonnum as soncount.
            db.AddInParam("dtypeid", dtypeid);
            string sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,rec as Drec from Department where typeid=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }
        /// <summary>
        /// 根据部门物理ID获取部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="drec"></param>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            string sql = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,rec as Drec from Department where rec=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }
        /// <summary>
        /// 根据仓库类型父ID获取下级列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            // Stock-type children of parid, non-deleted only, with the same shape as the
            // department list.
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,rec as Srec FROM stype where deleted=0 and  parid=@parid";
            }
            else
            {
                sql = "select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,rec as Srec FROM stype where deleted=0 and parid=@parid and parid!='root'";
            }
            return db.GetEntityList<StypeInfo>(sql);
        }
        /// <summary>
        /// 根据仓库类型ID获取仓库类型信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="stypeid"></param>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            db.AddInParam("stypeid", stypeid);
            string sql = "select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,rec as Srec FROM stype where typeid=@stypeid";
            return db.GetEntity<StypeInfo>(sql);
        }
        /// <summary>
        /// 根据仓库类型物理ID获取仓库类型信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="srec"></param>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            // Stock type by rec. GetErpType calls this only when the configured stock has an empty
            // StypeID. This variant reads the soncount column directly.
            db.AddInParam("srec", srec);
            string sql = "select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,soncount,parid,rec as Srec FROM stype where rec=@srec";
            return db.GetEntity<StypeInfo>(sql);
        }
        /// <summary>
        /// 根据网店绑定的物理ID获取erp对应的编号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            // Builds the ERP ids for one shop configuration by chaining lookups on the same db.
            // The order is btype, employee, the extra employee from GetEtype2, department, stock,
            // stock type and the optional ptype. Each lookup binds its own parameter name on db
            // before running its query.
            try
            {
                RaldalinConfigErp erpCfg = new RaldalinConfigErp();

                var btypeModel = GetBtypeInfoByBrec(db, cfg.Brec);
                // The btype must exist and be a leaf. A Brec that points at a group, for example
                // one with Soncount 3, makes the whole configuration null. The same rule is
                // applied to the employee, department and stock below.
                if (btypeModel == null || btypeModel.Soncount != 0)
                {
                    return null;
                }
                erpCfg.BTypeId = btypeModel.BtypeID;
                erpCfg.BTypeId2 = btypeModel.BtypeID2;

                var typeModel = GetEmployeeInfoByErec(db, cfg.Erec);
                if (typeModel == null || typeModel.Soncount != 0)
                {
                    return null;
                }
                erpCfg.ETypeId = typeModel.EtypeID;
                // The second employee id comes from raldalinExtConfig for this shop. When the shop
                // has no such entry it is an empty string, and it is not checked below, so it
                // never rejects the configuration.
                erpCfg.EtypeId2 = GetEtype2(db, cfg.shopID);

                var dtypeModel = GetDtypeInfoByDrec(db, cfg.Drec);
                if (dtypeModel == null || dtypeModel.Soncount != 0)
                {
                    return null;
                }
                erpCfg.DTypeId = dtypeModel.DtypeID;

                var ktypeModel = GetKtypeInfoByKrec(db, cfg.Krec);
                if (ktypeModel == null || ktypeModel.Soncount != 0)
                {
                    return null;
                }
                erpCfg.KTypeId = ktypeModel.KtypeID;
                // StypeID comes from the stock row when it is present, and cfg.Srec is looked up
                // only when that value is null or empty. If the Srec lookup finds no row, reading
                // StypeID from the null result throws, and the catch below returns null.
                erpCfg.STypeId = string.IsNullOrEmpty(ktypeModel.StypeID) ? GetStypeInfoBySrec(db, cfg.Srec).StypeID : ktypeModel.StypeID;

                // The ptype is optional and is resolved only when extCfg exists and has a
                // non-empty dlyFeePrec. A dlyFeePrec with no matching ptype row throws on the null
                // result and ends in the catch.
                if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))//如果有
                {
                    erpCfg.DlyFeePTypeId = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec).PtypeID;
                }
                else
                {
                    erpCfg.DlyFeePTypeId = "";//没有就传空
                }
                //防止空值返回
                if (string.IsNullOrEmpty(erpCfg.BTypeId) || string.IsNullOrEmpty(erpCfg.ETypeId) || string.IsNullOrEmpty(erpCfg.DTypeId))
                {
                    return null;
                }
                return string.IsNullOrEmpty(erpCfg.KTypeId) ? null : erpCfg;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 分页获取客户对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="RelationsType">对应关系的状态:0=全部,1=已对应,2=未对应</param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Packs the filters into a dictionary keyed by the parameter names, which are the same
            // keys GetProductWhereByDcWhere looks up. No ParID key is added, so the prefix filter
            // defaults to parid starting with "00001".
            Dictionary<string, string> dic = new Dictionary<string, string> { { nameof(ErpNo), ErpNo }, { nameof(ErpName), ErpName }, { nameof(RelationsType), RelationsType } };
            QueryPageParam model = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dic
            };
            var result = GetRaldalinCustomerRelations(db, model);
            // The dictionary overload writes rowCount and pageCount back onto the QueryPageParam,
            // so the out value is read from model after the call.
            rowCount = model.rowCount;
            return result;
        }
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // This must run before the query. Besides returning the extra where text, it binds
            // @ErpNo, @ErpName or @ParID on db, and those names appear in the text it returns.
            string where = GetProductWhereByDcWhere(db, query.dicWhere);
            // Lists leaf, non-deleted btype rows with client=1 and left-joins this shop's links on
            // rec, so an unlinked customer still appears with null link columns. shopId is an int
            // formatted into the text. The where text from above is appended after the fixed
            // conditions.
            string sql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.typeid as ERPType,
                                b.rec as ErpBtypeID,
                                b.usercode as ErpBtypeNo,
                                b.fullname as ErpBtypeName,
                                qc.CreateTime
                            from btype b 
                              LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID={0}
                            where deleted=0 and sonnum=0 and client=1 {1}", query.shopId, where);
            // The query is wrapped as derived table y and handed to db's paging, with y.ErpBtypeID
            // as the second argument. PageSize is set before GetResultToTable runs.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            // The counts from the pager are copied onto query, so both overloads can report them.
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }


        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string ErpNo = null;
            string ErpName = null;
            string RelationsType = null;
            string ParID = null;
            StringBuilder where = new StringBuilder();
            if (dicWhere.TryGetValue(nameof(ErpNo), out ErpNo))
            {
                if (!string.IsNullOrWhiteSpace(ErpNo))
                {
                    // The value is wrapped in % on both sides, so it matches codes that contain
                    // the text anywhere. A whitespace-only value adds nothing.
                    db.AddInParam(nameof(ErpNo), "%" + ErpNo + "%");
                    where.Append(" and b.usercode like @ErpNo");
                }
            }
            if (dicWhere.TryGetValue(nameof(ErpName), out ErpName))
            {
                if (!string.IsNullOrWhiteSpace(ErpName))
                {
                    db.AddInParam(nameof(ErpName), "%" + ErpName + "%");
                    where.Append(" and b.fullname like @ErpName");
                }
            }
            if (dicWhere.TryGetValue(nameof(RelationsType), out RelationsType))
            {
                if (!string.IsNullOrWhiteSpace(RelationsType))
                {
                    // "1" keeps linked rows and "2" keeps unlinked rows. "0", or any other value,
                    // adds no clause, so every row is shown.
                    switch (RelationsType)
                    {
                        case "1":
                            where.Append(" and qc.ID is not null");
                            break;
                        case "2":
                            where.Append(" and qc.ID is null");
                            break;
                    }
                }
            }
            if (dicWhere.TryGetValue(nameof(ParID), out ParID))
            {
                if (!string.IsNullOrWhiteSpace(ParID))
                {
                    // The prefix length follows the given ParID, so deeper nodes narrow the list
                    // further. ParID "0000100003" gives left(b.parid,10)=@ParID, which keeps rows
                    // whose parid starts with those ten characters. An empty ParID falls back to
                    // the "00001" prefix.
                    db.AddInParam(nameof(ParID), ParID);
                    where.Append(string.Format(" and left(b.parid,{0})=@ParID", ParID.Length));
                }
                else
                {
                    where.Append(" and left(b.parid,5)='00001'");
                }
            }
            else
            {
                where.Append(" and left(b.parid,5)='00001'");
            }
            return where.ToString();
        }
        /// <summary>
        /// 分页获取客户对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, int shopID)
        {
            // Paging is fixed here: the call always returns the first page of ten rows. The join
            // is on b.typeid=qc.ERPType, whereas the paged overload joins on rec. No RelationsType
            // filter is applied, so linked and unlinked rows both appear.
            int rowCount = 0, pageCount = 0;
            int pageCurrent = 1;
            db.PageSize = 10;
            db.AddSelect("btype b LEFT JOIN RaldalinCustomerRelations qc on b.typeid=qc.ERPType and qc.shopID=" + shopID, "b.typeid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("client=1");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.rec as ErpBtypeID,b.typeid as ERPType,
                               b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                // The code filter is added only when ErpNo has text, through AddWhereByTextBox
                // without an explicit operator.
                db.AddWhereByTextBox("b.usercode", ErpNo);
            }
            db.AddFilter("left(parid,5)='00001'");
            // The row and page counts from the pager are discarded.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }
        /// <summary>
        /// 根据ECShop顾客账号关联,获取Erp系统中的往来方
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // btypeid2 comes back as an empty string, and etypeid is carried along. The link's
            // ErpBtypeID is matched against rec. When several link rows share the same shop-side
            // id and shop, top(1) without ORDER BY takes one of them.
            string sql = @"
                select typeid as btypeid,'' as btypeid2,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec,etypeid 
                from btype where
                rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 删除无用的客户对应关系(数据清理,每次做同步时把erp中已经被删除的对应关系移除)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            // Removes this shop's links whose ErpBtypeID matches no btype rec at all. A btype
            // flagged deleted=1 still exists as a row, so its link is kept; only records gone from
            // the table lose their links.
            string sql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join btype b on b.rec=qc.ErpBtypeID
                                          where b.typeid is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }
        /// <summary>
        /// 分页获取未导入的客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists this shop's links whose btype still exists. shopID sits in the join condition,
            // so links of other shops get a null b and are removed by the b.rec is not null
            // filter. The result is therefore the linked set of one shop.
            List<RaldalinCustomerRelations> data = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN btype b on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.rec is not null");
            db.ColumnNames = "b.rec as ErpBtypeID,b.typeid as ERPType,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpCustomerNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpCustomerName, QueryOperator.Like);
            int filterRecords;
            // The second out value is not used.
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out filterRecords);
            data = dt.ToEntitiyList<RaldalinCustomerRelations>();
            return data;
        }
        /// <summary>
        /// 获取未导入原因的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="ReasonType">0=全部,1=新增,2=修改,3=删除,4=编号或名称重复,5=同步失败</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Reasons are chosen by splitting ReasonType on commas. "0", or any empty element such
            // as the one from "" or "1,", selects all five blocks, while "1,3" selects only the
            // new and removed blocks. The chosen blocks are joined with union ALL, so each must
            // produce the same columns in the same order.
            string[] reasons = ReasonType.Split(',');
            bool all = reasons.Length == 0
                || reasons.Contains("0")
                || reasons.Contains("");
            StringBuilder sb = new StringBuilder();
            // Reason 1, new: leaf, non-deleted btype rows under "00001" that have neither a link
            // nor a failure row for this shop. Receivable and payable sums from BType_ArApTotal
            // are attached as YsTotal and YfTotal.
            if (all || reasons.Contains("1"))
            {
                //新增
                sb.AppendFormat(@" select b.rec as ErpBtypeID, b.typeid as ERPType,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0}
             --   left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
             --   left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ERPType is null and LEFT(b.parid,5)='00001'
              --  and g1.usercode is null and g2.FullName is null
               ", shopID);
            }
            // Reason 2, changed: the customer is linked for this shop, has no failure row, and the
            // stored link name or code differs from btype. union ALL is inserted only when an
            // earlier block has already been written.
            if (all || reasons.Contains("2"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID, b.typeid as ERPType,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message
                from btype b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
             --   left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
             --   left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ERPType is null and LEFT(b.parid,5)='00001'
                and 
                (
                    b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo 
             -- or   isnull((select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
             --   isnull((select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0)
                )
             --   and g1.usercode is null and g2.FullName is null
               ", shopID);
            }
            // Reason 3, removed: this shop's links whose btype no longer qualifies. The join also
            // requires the "00001" prefix and deleted=0, so a btype that was flagged deleted or
            // moved out of that branch counts as gone. The values come from the link row, since b
            // is null for these rows.
            if (all || reasons.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID as ErpBtypeID,qc.ERPType as ERPType,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID=b.rec and qc.shopID ={0} and LEFT(b.parid,5)='00001' and b.deleted=0
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.typeid is NULL and qpf.ERPType is null and qc.shopID ={0}", shopID);
            }
            // Reason 4, duplicates: one row for each code, and one for each name, shared by more
            // than one leaf, non-deleted btype under "00001". The representative rec, typeid and
            // name come from top 1 subqueries that do not repeat those filters. The block has no
            // shop placeholder, so it is appended with Append and is the same for every shop.
            if (all || reasons.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(@" 
               --编号重复
                select (select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                 (select top 1 b1.typeid from btype b1 where b1.UserCode = b.UserCode) as ERPType,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00001'  GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select (select top 1 b1.rec from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                 (select top 1 b1.typeid from btype b1 where b1.FullName = b.FullName) as ERPType,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00001'  GROUP BY b.FullName HAVING count(1) > 1");
            }
            if (all || reasons.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Failures come from RaldalinCustomerFail with its stored message. The parid filter
                // on the left-joined btype drops failures whose ERP record is gone, because
                // LEFT(NULL,5) is never equal to '00001'.
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,qpf.ERPType,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 where  LEFT(b.parid,5)='00001'  and qpf.shopID={0} 
                ", shopID);
            }
            // No block is chosen when the split yields none of 0 to 5 and no empty element, for
            // example ReasonType "7". In that case rowCount is 0 and the method returns null
            // rather than an empty list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinCustomerRelations> data = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // The union is paged as derived table y, so the code and name filters below apply to
            // the combined rows.
            db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpBtypeID");
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                // ReasonType is placed into the IN list as text, which repeats the block choice:
                // "1,3" becomes y.Reason in (1,3). With "0,1", every block is built, but the
                // filter in (0,1) keeps only the reason 1 rows.
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by Reason puts new rows first and failures last across the pages.
            db.SortColumnNames = "y.Reason asc";
            int filterRecords;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out filterRecords);
            data = dt.ToEntitiyList<RaldalinCustomerRelations>();
            return data;
        }

        /// <summary>
        /// 分页获取供应商对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="RelationsType">对应关系的状态:0=全部,1=已对应,2=未对应</param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Supplier links are keyed on typeid: the join uses b.typeid=qc.ERPType, and the
            // output ErpBtypeID column holds typeid, not rec. RelationsType "1" and "2" pick
            // linked or unlinked rows, and there is no client filter.
            db.PageSize = pageSize;
            db.AddSelect("btype b LEFT JOIN RaldalinSupplierRelations qc on b.typeid=qc.ERPType and qc.shopID=" + shopID, "b.typeid");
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
            // The "00002" prefix filter is added last, after the text filters. The second out
            // value from GetResultToTable is unused.
            return db.GetResultToTable(pageCurrent, out rowCount, out int temp).ToEntitiyList<RaldalinSupplierRelations>();
        }
        /// <summary>
        /// 根据ECShop供应商账号关联,获取Erp系统中的往来方
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            // The link's ErpBtypeID is compared with typeid, and Brec carries typeid converted to
            // int, because supplier links store typeid. top(1) takes one link row for each
            // supplier id and shop.
            string sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,CONVERT(int,typeid) as Brec 
                from btype where
                typeid in (select top(1) ErpBtypeID from  RaldalinSupplierRelations where EcShopSupplierID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }
        /// <summary>
        /// 删除无用的供应商对应关系(数据清理,每次做同步时把erp中已经被删除的对应关系移除)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            // Deletes this shop's supplier links whose ErpBtypeID matches no btype typeid. btype
            // rows flagged deleted still match and keep their links.
            string sql = @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.typeid=qc.ErpBtypeID
                                          where b.typeid is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Builds the same five-reason union as GetCustomerCanNot, over btype under "00002" and
            // keyed on typeid. The new and changed blocks left-join per-code and per-name counts
            // as g1 and g2, and drop any btype whose code or name is shared. ReasonType parsing
            // and the null result when no block is chosen work as in the customer method.
            string[] reasons = ReasonType.Split(',');
            bool all = reasons.Length == 0
                || reasons.Contains("0")
                || reasons.Contains("");
            StringBuilder sb = new StringBuilder();
            if (all || reasons.Contains("1"))
            {
                //新增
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
            if (all || reasons.Contains("2"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Changed here also covers balances. A link whose stored YsTotal or YfTotal
                // differs from the current sums counts as changed. ISNULL turns a missing sum or
                // stored value into 0, so a NULL stored total against no BType_ArApTotal rows is
                // not a change.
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
            if (all || reasons.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // The removed block's join requires the "00002" prefix but not deleted=0, so a
                // supplier that is only flagged deleted still counts as present.
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.typeid and qc.shopID ={0} and LEFT(b.parid,5)='00002'
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.typeid is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            if (all || reasons.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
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
            if (all || reasons.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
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
            List<RaldalinSupplierRelations> data = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpBtypeID");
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
            // No sort column is set here, unlike the customer version, so row order within the
            // pages is whatever the pager produces.
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int temp);
            data = dt.ToEntitiyList<RaldalinSupplierRelations>();
            return data;
        }
        /// <summary>
        /// Lists this shop's supplier links whose btype typeid still exists. shopID sits in the
        /// join, so rows of other shops get a null b and are filtered out. The text filters are
        /// added only when they have a value.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinSupplierRelations> data = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN btype b on b.typeid=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.typeid is not null");
            db.ColumnNames = "b.typeid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpSupplierNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("b.fullname", ErpSupplierName, QueryOperator.Like);
            }
            int filterRecords;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out filterRecords);
            data = dt.ToEntitiyList<RaldalinSupplierRelations>();
            return data;
        }

        /// <summary>
        /// 分页获取员工对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="RelationsType">对应关系的状态:0=全部,1=已对应,2=未对应</param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Employee links are keyed on rec. Every leaf, non-deleted employee is listed with no
            // branch prefix and left-joined to this shop's links. RelationsType "1" keeps linked
            // rows, "2" keeps unlinked rows, and any other value keeps both.
            List<RaldalinEmployeeRelations> result = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            //分页取erp中的员工信息

                db.AddSelect("employee b LEFT JOIN RaldalinEmployeeRelations qc on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID, "b.rec");
                db.AddFilter("deleted=0");
                db.AddFilter("sonnum=0");
                if (RelationsType == "1")
                {
                    db.AddFilter("qc.ID is not null");
                } else if (RelationsType == "2")
                {
                    db.AddFilter("qc.ID is null");
                }
                // ERPType carries the employee typeid alongside the rec held in ErpEtypeID, so
                // callers get both keys for each row.
                db.ColumnNames = @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.rec as ErpEtypeID,b.typeId as ERPType,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";
                if (!string.IsNullOrEmpty(ErpNo))
                {
                    db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Like);
                }
                if (!string.IsNullOrEmpty(ErpName))
                {
                    db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.Like);
                }
                int filterRecords;
                var dt = db.GetResultToTable(pageCurrent, out rowCount, out filterRecords);
                result = dt.ToEntitiyList<RaldalinEmployeeRelations>();

            return result;
        }
        /// <summary>
        /// 根据ECShop员工账号关联,获取Erp系统中的员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            // The link table is matched against rec, like the other employee link queries here.
            string sql = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as Erec,DtypeID,STypeID 
                from Employee where
                rec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";
            // Both parameters are bound before GetEntity runs. DtypeID and STypeID come back with
            // the employee, and top(1) takes one link row for each shop-side employee id and shop.
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Builds the same reason union as the customer version, over the Employee table keyed on
        /// rec, with no branch prefix filter. The new and changed blocks drop employees whose code
        /// or name is shared by another leaf, non-deleted employee. The failure block has only the
        /// shop filter, so failures whose employee is gone stay listed with null code and name.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] reasons = ReasonType.Split(',');
            bool all = reasons.Length == 0
                || reasons.Contains("0")
                || reasons.Contains("");
            StringBuilder sb = new StringBuilder();
            if (all || reasons.Contains("1"))
            {
                //新增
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
            if (all || reasons.Contains("2"))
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
            if (all || reasons.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Removed means the link's rec matches no employee row at all. Employees that are
                // only flagged deleted still match.
                sb.AppendFormat(@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employee b on qc.ErpEtypeID = b.rec and qc.shopID ={0} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpEtypeID is null and qc.shopID ={0}", shopID);
            }
            if (all || reasons.Contains("4"))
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
            if (all || reasons.Contains("5"))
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
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinEmployeeRelations> data = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            // The union is paged as derived table y, with y.ErpEtypeID as the second argument.
            db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpEtypeID");
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            // Both text filters are added unconditionally here, whereas the customer and supplier
            // versions test for an empty value before calling AddWhereByTextBox.
            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName, QueryOperator.Like);
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int temp);
            data = dt.ToEntitiyList<RaldalinEmployeeRelations>();
            return data;
        }
        /// <summary>
        /// Lists this shop's employee links whose employee rec still exists. shopID is in the join,
        /// so links of other shops get a null b and are dropped by the filter.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinEmployeeRelations> data = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinEmployeeRelations qc LEFT JOIN employee b on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID, "qc.ErpEtypeID");
            db.AddFilter("b.rec is not null");
            db.ColumnNames = "b.rec as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpEmployeeName, QueryOperator.Like);
            int filterRecords;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out filterRecords);
            data = dt.ToEntitiyList<RaldalinEmployeeRelations>();
            return data;
        }

        /// <summary>
        /// 分页获取业务员对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="RelationsType">对应关系的状态:0=全部,1=已对应,2=未对应</param>
        /// <returns></returns>
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Salesman links use their own table, RaldalinEmployeeSalesManRelations, over the same
            // leaf, non-deleted employees keyed on rec. The same RelationsType values select
            // linked or unlinked rows.
            List<RaldalinEmployeeSalesManRelations> result = new List<RaldalinEmployeeSalesManRelations>();
            db.PageSize = pageSize;
            //分页取erp中的员工信息

            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeSalesManRelations qc on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID, "b.rec");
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
            db.ColumnNames = @"qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.rec as ErpEtypeID,b.typeId AS ERPType,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.Like);
            }
            int filterRecords;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out filterRecords);
            result = dt.ToEntitiyList<RaldalinEmployeeSalesManRelations>();

            return result;
        }
        /// <summary>
        /// 根据ECShop业务员账号关联,获取Erp系统中的员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            // Besides the employee fields, KTypeId is the stock typeid set in
            // RaldalinStypeDefaultStock for this shop and the employee's stype. That link row
            // holds stype and stock recs, which are joined to stype and Stock so the typeids can
            // be compared. With no such row, ISNULL gives an empty string. @shopID is used both in
            // the subquery and in the link filter.
            string sql = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as Erec ,DtypeID,STypeID, ISNULL((
                select top 1 k1.typeid
                from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                where a1.stypeId=s1.rec and a1.StockId=k1.rec and a1.shopId=@shopID and s1.typeid=e.stypeId),'') as KTypeId  
                from Employee e where
                rec in (select top(1) ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }
        /// <summary>
        /// 分页获取客户业务员对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam param)
        {
            // Lists customers that are linked for this shop and whose btype.etypeid employee is
            // linked as a salesman for the same shop. The inner joins drop a customer that lacks
            // either link, so a linked customer whose employee has no salesman link does not
            // appear. shopId fills both placeholders.
            string sql = string.Format(@"select 
                                qcr.EcShopStoreID,qcr.EcShopStoreNo,qcr.EcShopStoreName,
                                 b.rec as ErpBtypeId,b.usercode as ErpBtypeNo,b.FullName as ErpBtypeName,
                                qesr.EcShopSalesManID AS EcShopEmployeeID,qesr.EcShopSalesManNo AS EcShopEmployeeNo,qesr.EcShopSalesManName AS EcShopEmployeeName,
                                e.rec as ErpEtypeId,e.usercode as ErpEtypeNo,e.FullName AS ErpEtypeName 
                                FROM  btype b 
                                INNER JOIN RaldalinCustomerRelations qcr ON qcr.ErpBtypeID=b.rec AND qcr.shopId={0}
                                INNER JOIN employee e ON e.typeId=b.etypeid
                                INNER JOIN RaldalinEmployeeSalesManRelations qesr ON qesr.ErpEtypeID=e.rec AND qesr.shopId={1}
                                WHERE b.deleted=0 AND b.sonnum=0  
                                ", param.shopId, param.shopId);
            db.PageSize = param.pageSize;
            // The query is paged as derived table a with all columns. pageSize comes from param,
            // and the pager's counts go into the returned PageResult.
            db.AddSelect("( " + sql + ") a", "a.ErpEtypeId");
            db.ColumnNames = "*";
            Int32 rowCount = 0;
            Int32 pageCount = 0;
            var dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<RaldalinCustomerSalesManRelationUploadLog>>
            {
                data = dt.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),
                pageCount = pageCount,
                pageSize = param.pageSize,
                rowCount = rowCount,
            };
        }

        /// <summary>
        /// 根据仓库ERP ID集合获取仓库信息
        /// </summary>
        /// <param name="db">数据库实例</param>
        /// <param name="cfg">店铺配置信息</param>
        /// <param name="kids">仓库ERP ID集合</param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            // kids is turned into the IN list text by ToJoinSqlString. The where clause repeats
            // a.ErpStorageID=k.rec, so only links whose stock still exists come back. cfg.shopID
            // is formatted into the text twice, each time in quotes.
            string storageJoin = kids.ToJoinSqlString();
            string sql = string.Format(@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.typeId as ERPType
                from {0}  a
                left join {1} k on a.ErpStorageID=k.rec and {2}='{3}'
                where a.ErpStorageID=k.rec and
                EcShopStorageID in({4}) and {5}='{6}'", "RaldalinStorageRelations", "stock", "shopID", cfg.shopID,
                storageJoin, "shopID", cfg.shopID);
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }

        /// <summary>
        /// 根据EcShop仓管员账号关联获取仓库类型
        /// </summary>
        /// <param name="db">数据库实例</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="userId">仓储ID</param>
        /// <returns></returns>
        public override KtypeInfo GetErpStypeByEcShopStorageId(IDataBase db, int shopID, string storageId)
        {
            // Returns the stock for this shop's link to the storage id. shopID is in the join, so
            // links of other shops get a null k and are removed by k.rec IS NOT NULL. Only stock
            // fields, including StypeID, are mapped onto KtypeInfo.
            string sql = @"
              SELECT k.rec AS Krec,k.typeId AS KtypeID,k.UserCode AS KUserCode,k.FullName AS KFullName,k.StypeID 
                FROM RaldalinStorageRelations q
                LEFT JOIN  Stock k ON q.ErpStorageID=k.rec AND q.shopID=@shopID
                WHERE k.rec IS NOT NULL AND q.EcShopStorageID=@StorageId;";
            db.AddInParam("StorageId", storageId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<KtypeInfo>(sql);
        }
    }
}
