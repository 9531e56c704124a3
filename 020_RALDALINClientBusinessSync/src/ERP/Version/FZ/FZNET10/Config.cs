/*
 * Extends the FZNET97 configuration with FZNET10-specific SQL. It finds candidate account-set
 * databases on a server. It also resolves the ERP ids that an order sync needs for a shop:
 * department, unit, warehouse, employee, delivery-fee product and optional account. Shop-side
 * storage, employee and salesman ids are mapped to ERP rows through RaldalinStorageRelations,
 * RaldalinEmployeeRelations and RaldalinEmployeeSalesManRelations. The lookup methods use the
 * caller's open IDataBase and add named parameters to it before each query, while GetAccounting
 * opens its own connection to master.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
	public class Config : FZNET97.Config
	{
        #region 获取ERP账套信息
        /// <summary>
        /// 获取ERP账套信息
        /// </summary>
        /// <param name="dbServer">数据库服务器</param>
        /// <param name="dbUser">数据库登录用户名</param>
        /// <param name="dbPsw">数据库登录密码</param>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Queries start from master because the candidate list comes from sys.databases on the
            // whole server rather than from any one account set.
            var db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // Skips the four system databases and any name listed in MYDBServer.dbo.ReadDatabase,
            // so rows in that table keep their databases out of the result.
            string sql = "SELECT DISTINCT name FROM sys.databases where name not in (select dbname from MYDBServer.dbo.ReadDatabase) and name not in ('master','model','msdb','tempdb');";
            DataTable dt = db.GetDataTable(sql);
            // sql is reused to build one UNION ALL query with a branch for each remaining
            // database.
            sql = "";
            foreach (DataRow dw in dt.Rows)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union all ";
                }

                string dbName = dw["name"].ToString();
                // Each branch yields the database name only when that database has a table named
                // FZBSXIWAZTInfo, so other databases drop out. The name is escaped two ways:
                // quotes are doubled for the string literal and ] is doubled for the bracketed
                // identifier. For example, a'b]c becomes 'a''b]c' and [a'b]]c].
                sql += string.Format(" select  '{0}' as dbname,'{0}' as ZTNAME from [{1}].sys.tables where name='FZBSXIWAZTInfo' ", dbName.Replace("'", "''"), dbName.Replace("]", "]]"));
            }
            dt=db.GetDataTable(sql);
            List<ZTModel> lst = new List<ZTModel>();
            for (int i = 0, j = dt.Rows.Count; i < j; i++)
            {
               
                    ZTModel item = new ZTModel();
                    item.ZT = dt.Rows[i]["dbname"].ToString();
                    item.ZTName = dt.Rows[i]["ZTNAME"].ToString();
                    // Both columns carry the same name in the query, so ZTName falls back to ZT
                    // only if it comes back empty.
                    item.ZTName = string.IsNullOrEmpty(item.ZTName) ? item.ZT : item.ZTName;
                    lst.Add(item);
               
            }
            return lst;
        }
        #endregion
        #region 查询数据库
        #region 根据ECShopKID获取ERP ID关系
        /// <summary>
        /// 根据ECShopKID获取ERP ID关系
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            // kids is turned into the IN list text by ToJoinSqlString and spliced into the SQL
            // together with cfg.shopID.
            string kidsCon = kids.ToJoinSqlString();
            // The inner join on stock drops mappings whose ERP storage row no longer exists and
            // supplies ERPType from stock.TypeID.
            string sql = string.Format(@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.TypeID as ERPType
                from RaldalinStorageRelations  a
                inner join stock k on a.ErpStorageID=k.Rec and a.shopID={0}
                where a.EcShopStorageID in({1})", cfg.shopID, kidsCon);
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }
        #endregion
        #region 根据drec获取部门ERP ID/name信息
        /// <summary>
        /// 根据drec获取部门ERP ID/name信息
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinConfigErp erpCfg = new RaldalinConfigErp();
            // Department, unit, warehouse and employee are checked in this order. Any record that
            // is missing or has children (Soncount not 0) makes the whole result null, so only
            // leaf records are accepted.
            DtypeInfo dinfo = GetDtypeInfoByDrec(db, cfg.Drec);
            if (dinfo == null || dinfo.Soncount != 0) { return null; }
            erpCfg.DTypeId = dinfo.DtypeID;

            BtypeInfo bInfo = GetBtypeInfoByBrec(db, cfg.Brec);
            if (bInfo == null || bInfo.Soncount != 0) { return null; }
            erpCfg.BTypeId = bInfo.BtypeID;

            KtypeInfo kInfo = GetKtypeInfoByKrec(db, cfg.Krec);
            if (kInfo == null || kInfo.Soncount != 0) { return null; }
            erpCfg.KTypeId = kInfo.KtypeID;

            EtypeInfo eInfo = GetEmployeeInfoByErec(db, cfg.Erec);
            if (eInfo == null || eInfo.Soncount != 0) { return null; }
            erpCfg.ETypeId = eInfo.EtypeID;
            // The employee's own department, when set, overrides the one found from cfg.Drec.
            erpCfg.DTypeId = !string.IsNullOrEmpty(eInfo.DtypeID) ? eInfo.DtypeID : erpCfg.DTypeId;
            if (cfg.extCfg!=null&&!string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                // A delivery-fee product that no longer exists makes the config null as well.
                PtypeInfo pInfo = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
                if (pInfo == null) { return null; }
                erpCfg.DlyFeePTypeId = pInfo.PtypeID;
            }
            else
            {
                // With no delivery-fee product configured, the id is an empty string rather than
                // null.
                erpCfg.DlyFeePTypeId = "";
            }
            if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                // The account comes from the ExtInfo entry keyed by EnumIdentification.Atype.
                // Without such an entry AtypeId stays unassigned, and an id that matches no
                // account gives an empty string.
                RaldalinExtConfig qcfg = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.Atype.ToString());
                if (qcfg != null && !string.IsNullOrEmpty(qcfg.KeyValue))
                {
                    var atypeModel = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, qcfg.KeyValue);
                    erpCfg.AtypeId = atypeModel != null ? atypeModel.aTypeId : "";
                }
            }
           // STypeId is a fixed value here, not read from cfg.
           erpCfg.STypeId = "0000100001";
            return erpCfg;
        }
        /// <summary>
        /// 通过电商仓库ID获取ERP仓库信息
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="storageId">商城仓库ID</param>
        public override KtypeInfo GetErpStypeByEcShopStorageId(IDataBase db, int shopID, string storageId)
        {
            // The LEFT JOIN to Stock plus k.Rec IS NOT NULL keeps only mappings whose warehouse
            // exists. The Branch join stays optional, so StypeID can come back null.
            string sql = @"
              SELECT k.Rec AS Krec,k.typeId AS KtypeID,k.UserCode AS KUserCode,k.FullName AS KFullName,e.BranchID AS StypeID 
                FROM RaldalinStorageRelations q
                LEFT JOIN  Stock k ON q.ErpStorageID=k.Rec 
                LEFT JOIN Branch e ON k.BranchID=e.BranchID
                WHERE k.Rec IS NOT NULL AND q.EcShopStorageID=@StorageId AND q.shopID=@shopID;";
            db.AddInParam("StorageId", storageId);
            // shopID limits the lookup to this shop's mapping of the storage id.
            db.AddInParam("shopID", shopID);
            return db.GetEntity<KtypeInfo>(sql);
        }
        #endregion
        #region 获取电商业务员对应的ERP业务ID
        public override List<EtypeInfo> GetErpEtypeByEcShopEmployeeIdList(IDataBase db, int shopID, List<string> EmployeeIdList)
        {
            // Returns one row per mapped employee of this shop, carrying EcShopEmployeeID so
            // callers can match rows back to the input ids. Ids without a mapping or an Employee
            // row are simply absent.
            string sql = string.Format(@"
                select raldalin.EcShopEmployeeID,typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,rec as Erec,DtypeID 
                from Employee e
                inner join RaldalinEmployeeRelations raldalin on raldalin.shopID={0} and e.rec=raldalin.ErpEtypeID
                where raldalin.EcShopEmployeeID in ({1})", shopID, EmployeeIdList.ToJoinSqlString());
            return (db.GetDataTable(sql)).ToEntitiyList<EtypeInfo>();
        }
        #endregion
        #region 获取达人对应的ERP业务员ID
        /// <summary>
        /// 获取达人对应的ERP业务员ID
        /// </summary>
        public override List<EtypeInfo> GetErpEtypeByEcShopSalesManIdList(IDataBase db, int shopID, List<string> SalesManIdList)
        {
            // The salesman id is aliased as EcShopEmployeeID so salesman results fill the same
            // EtypeInfo shape as the employee lookup.
            string sql = string.Format(@"
                select raldalin.EcShopSalesManID as EcShopEmployeeID,typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as Soncount,parid,rec as Erec,DtypeID
                from Employee e 
                inner join RaldalinEmployeeSalesManRelations raldalin on shopID={0} and raldalin.ErpEtypeID=e.rec
                where raldalin.EcShopSalesManID in ({1}); ", shopID, SalesManIdList.ToJoinSqlString());
            return (db.GetDataTable(sql)).ToEntitiyList<EtypeInfo>();
        }
        #endregion
        #endregion

    }
}
