using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// 配置（企业的ERP表数据转换）: account sets of the server, the shop's base records (customer,
    /// warehouse, employee, department, product) and the ERP settings built from them. The version
    /// classes pass their version tag to GetAccounting.
    /// </summary>
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Interface.IConfig
    {
        /// <summary>
        /// 获取账套信息: the visible account sets of the given version, from the server's account list.
        /// </summary>
        public virtual List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw, string version)
        {
            var mDataBase = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master"));
            mDataBase.AddInParam("Version", version);
            var dt = mDataBase.GetDataTable("select a.AccountName, a.DbName From IndustryTradeSystem.dbo.Account a where a.HideAccount = 0 and a.Version=@Version");
            var list = new List<ZTModel>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                list.Add(new ZTModel { ZT = dt.Rows[i]["DbName"].ToString(), ZTName = dt.Rows[i]["AccountName"].ToString() });
            }
            return list;
        }

        /// <summary>
        /// ERP配置: the configured customer, warehouse and employee (each must be a leaf record, else
        /// null), the employee's department, the freight product and the account.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinConfigErp erpCfg = new RaldalinConfigErp();
            BtypeInfo btInfo = GetBtypeInfoByBrec(db, cfg.Brec);
            if (btInfo == null || btInfo.Soncount != 0)
            {
                return null;
            }
            erpCfg.BTypeId = btInfo.BtypeID;
            erpCfg.BtypeInfo = btInfo;
            erpCfg.BTypeId2 = btInfo.BtypeID;
            erpCfg.BtypeInfo2 = btInfo;
            KtypeInfo kInfo = GetKtypeInfoByKrec(db, cfg.Krec);
            if (kInfo == null || kInfo.Soncount != 0)
            {
                return null;
            }
            erpCfg.KTypeId = kInfo.KtypeID;
            erpCfg.KtypeInfo = kInfo;
            EtypeInfo eInfo = GetEmployeeInfoByErec(db, cfg.Erec);
            if (eInfo == null || eInfo.Soncount != 0)
            {
                return null;
            }
            erpCfg.ETypeId = eInfo.EtypeID;
            erpCfg.EtypeInfo = eInfo;
            erpCfg.DTypeId = eInfo.DtypeID;
            erpCfg.DtypeInfo = new DtypeInfo { DtypeID = eInfo.DtypeID, DUserCode = eInfo.DUserCode, DFullName = eInfo.DFullName };
            erpCfg.DlyFeePTypeId = "";
            if (cfg.extCfg != null && !String.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                erpCfg.DlyFeePTypeId = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec)?.PtypeID ?? "";
            }
            if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                RaldalinExtConfig qEC = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AccountConfig.ToString());
                if (qEC != null && !String.IsNullOrEmpty(qEC.KeyValue))
                {
                    AtypeModel account = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, qEC.KeyValue);
                    erpCfg.AtypeId = account != null ? account.aTypeId : "";
                }
            }
            erpCfg.STypeId = "00001";
            erpCfg.SettlementModes = 0;
            return erpCfg;
        }

        /// <summary>
        /// 通过商城用户ID获取关联的客户 (with the salesman's name and department).
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(@"select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec,etypeid,
                (select fullname from employee where typeid=etypeid and sonnum=0) as efullname,
                (select Department from employee where typeid=etypeid and sonnum=0) as DtypeID,
                SettleBtypeId as btypeid2
                from btype where Rec in (select top(1) ErpBtypeID from RaldalinCustomerRelations where EcShopStoreID=@userId and shopID=@shopID)");
        }

        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            return db.GetEntity<BtypeInfo>("select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec from btype where rec=@brec and sonnum=0");
        }

        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            return db.GetEntity<BtypeInfo>("select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec from btype where typeid=@btypeid");
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Customers under a parent; the root level leaves out the 'root' row, onlyType keeps categories.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);
            string sql = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,Soncount,ParID,rec as Brec from btype where isclient=1 and deleted=0 and parid=@parid";
            if (parid == "00000") { sql += " and parid!='root'"; }
            if (onlyType) { sql += " and Soncount>0"; }
            return db.GetEntityList<BtypeInfo>(sql);
        }

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            return db.GetEntity<KtypeInfo>("select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where rec=@krec and sonnum=0");
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            return db.GetEntity<KtypeInfo>("select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock where typeid=@ktypeid");
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where deleted=0 and parid=@parid";
            if (parid == "00000") { sql += " and parid!='root'"; }
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// A leaf employee with the department it belongs to (empty department fields when it has none).
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            return db.GetEntity<EtypeInfo>(@"select e.typeid as etypeid,e.usercode as eusercode,e.fullname as efullname,e.sonnum as soncount,e.parid,e.rec as erec,
                d.typeid as DtypeId,d.usercode as DUserCode,d.FullName as DFullName
                from employee e left join Department d on e.Department=d.typeid
                where e.rec=@erec and e.sonnum=0");
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            return db.GetEntity<EtypeInfo>("select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec from employee where typeid=@etypeid");
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec from employee where deleted=0 and parid=@parid";
            if (parid == "00000") { sql += " and parid!='root'"; }
            return db.GetEntityList<EtypeInfo>(sql);
        }

        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            return db.GetEntity<DtypeInfo>("select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where rec=@drec");
        }

        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            return db.GetEntity<PtypeInfo>("select typeid as ptypeid,usercode as pusercode,fullname as pfullname,soncount,parid,rec as prec from ptype where rec=@prec");
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Products under a parent; at the root the '0' parent row is left out, onlyType keeps categories.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);
            string sql = "select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,Soncount,ParID,rec as Prec from ptype where deleted=0 and parid=@parid";
            if (parid == "00000") { sql += " and parid!='0'"; }
            if (onlyType) { sql += " and Soncount>0"; }
            return db.GetEntityList<PtypeInfo>(sql);
        }

        /// <summary>
        /// The warehouse linked to a shop storage (one of them when several links exist).
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<KtypeInfo>(@"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock
                where rec in (select top(1) ErpStorageID from RaldalinStorageRelations where EcShopStorageID=@StorageId and shopID=@shopID)");
        }

        /// <summary>
        /// The leaf warehouses with the given codes.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoByUserCode(IDataBase db, List<string> userCode)
        {
            var names = new List<string>();
            for (int i = 0; i < userCode.Count; i++)
            {
                db.AddInParam("code" + i, userCode[i]);
                names.Add("@code" + i);
            }
            if (names.Count == 0)
            {
                return new List<KtypeInfo>();
            }
            return db.GetEntityList<KtypeInfo>("select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where UserCode in (" + string.Join(",", names) + ") and sonnum=0");
        }

        /// <summary>
        /// The supplier linked to a shop supplier.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            db.AddInParam("supplierId", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(@"select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec from btype
                where rec in (select top(1) ErpBtypeID from RaldalinSupplierRelations where EcShopSupplierID=@supplierId and shopID=@shopID)");
        }

        /// <summary>
        /// The employee linked to a shop employee.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(@"select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as Erec,Department as DtypeID from Employee
                where rec in (select top(1) ErpEtypeID from RaldalinEmployeeRelations where EcShopEmployeeID=@EmployeeId and shopID=@shopID)");
        }

        /// <summary>
        /// The employee linked to a shop salesman (salesman links have their own table).
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(@"select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as Soncount,parid,rec as Erec,Department as DtypeID from Employee
                where rec in (select top(1) ErpEtypeID from RaldalinEmployeeSalesManRelations where EcShopSalesManID=@SalesManId and shopID=@shopID)");
        }

        /// <summary>
        /// A live leaf employee by code, with its department.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByEUserCode(IDataBase db, string eusercode)
        {
            db.AddInParam("usercode", eusercode);
            return db.GetEntity<EtypeInfo>(@"select e.typeid as etypeid,e.usercode as eusercode,e.fullname as efullname,e.sonnum as soncount,e.parid,e.rec as erec,
                d.typeid as DtypeId,d.usercode as DUserCode,d.FullName as DFullName
                from employee e left join Department d on e.Department=d.typeid
                where e.sonnum=0 and e.deleted=0 and e.UserCode=@usercode");
        }
    }
}
