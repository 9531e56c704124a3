using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// 配置（企业的ERP表数据转换）: account sets of the server, the shop's base records (customer,
    /// warehouse, employee, department, product) and the ERP settings built from them. The version
    /// classes pass their version tag to GetAccounting. The SQL of the account sets and of the
    /// base-record lookups is GM's (the same database), so those members call GM's base config.
    /// </summary>
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Interface.IConfig
    {
        /// <summary>
        /// GM's base config, which reads the lookups below with the same SQL. CM does not derive
        /// from it: GM's other members (relation pages and the like) would replace the ones CM has.
        /// </summary>
        private static readonly GM.Base.Config gm = new GM.Base.Config();

        /// <summary>
        /// 获取账套信息: the visible account sets of the given version, from the server's account list.
        /// </summary>
        public virtual List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw, string version)
        {
            return gm.GetAccounting(dbServer, dbUser, dbPsw, version);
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
            return gm.GetErpBtypeByEcShopUserId(db, shopID, userId);
        }

        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            return gm.GetBtypeInfoByBrec(db, brec);
        }

        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            return gm.GetBtypeInfoByBTypeID(db, btypeid);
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
            return gm.GetBtypeInfoListByParID(db, parid, onlyType);
        }

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            return gm.GetKtypeInfoByKrec(db, krec);
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            return gm.GetKtypeInfoByKTypeID(db, ktypeid);
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            return gm.GetKtypeInfoListByParID(db, parid);
        }

        /// <summary>
        /// A leaf employee with the department it belongs to (empty department fields when it has none).
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            return gm.GetEmployeeInfoByErec(db, erec);
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            return gm.GetEmployeeInfoByETypeID(db, etypeid);
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            return gm.GetEmployeeInfoListByParID(db, parid);
        }

        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            return gm.GetDtypeInfoByDrec(db, drec);
        }

        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            return gm.GetPtypeInfoByPrec(db, prec);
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
            return gm.GetPtypeInfoListByParID(db, parid, onlyType);
        }

        /// <summary>
        /// The warehouse linked to a shop storage (one of them when several links exist).
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            return gm.GetErpKtypeByEcShopStorageId(db, shopID, StorageId);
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
            return gm.GetErpBtypeByEcShopSupplierId(db, shopID, supplierId);
        }

        /// <summary>
        /// The employee linked to a shop employee.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            return gm.GetErpEtypeByEcShopEmployeeId(db, shopID, EmployeeId);
        }

        /// <summary>
        /// The employee linked to a shop salesman (salesman links have their own table).
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            return gm.GetErpEtypeByEcShopSalesManId(db, shopID, SalesManId);
        }

        /// <summary>
        /// A live leaf employee by code, with its department.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByEUserCode(IDataBase db, string eusercode)
        {
            return gm.GetEmployeeInfoByEUserCode(db, eusercode);
        }
    }
}
