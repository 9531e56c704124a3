/*
 * Reads ERP reference data for the sync layer from the tables t_base_sales_customer,
 * t_base_personnel, t_base_storage_info and t_base_goods_info. Each query aliases the row's single
 * id to every code column (typeid, usercode, rec) and returns a constant Soncount of 0 and an
 * empty parid, so every record looks like a leaf with no parent. Mapping lookups join those tables
 * to relation tables in the raldalin_sys_data schema, which link shop-side ids to ERP ids per
 * shopID. GetErpType chains the rec lookups to assemble one RaldalinConfigErp. Parameters are
 * registered on the caller's IDataBase with AddInParam, so they must go on the same db instance
 * that then runs the query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using APIResult = RALDALIN.Client.Model.APIResult;
using QueryParam = RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.HBase
{
    public class Config
        :Interface.IConfig
    {

        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            throw new NotImplementedException();
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            throw new NotImplementedException();
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            throw new NotImplementedException();
        }

        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string btypeid)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, APIResult.OrderIndexResult order)
        {
            throw new NotImplementedException();
        }

        public override void GetErpDeleteRaldalinCustomerRelations(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, int shopId)
        {
        }

        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            throw new NotImplementedException();
        }

        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            throw new NotImplementedException();
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            throw new NotImplementedException();
        }

        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<StypeInfo>();
        }

        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the ERP id set for a shop config from its customer, storage, employee and
        /// optional delivery-fee product recs, returning null as soon as a required record is not
        /// found.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinConfigErp cfgErp = new RaldalinConfigErp();
            // DTypeId starts empty and only changes if the employee row supplies a department id.
            cfgErp.DTypeId = "";

            var bInfo= GetBtypeInfoByBrec(db,cfg.Brec);
            // GetBtypeInfoByBrec always selects 0 as Soncount, so this check rejects only a
            // missing customer; the same holds for the storage and employee checks below.
            if(bInfo==null || bInfo.Soncount!=0)
            {
                return null;
            }
            cfgErp.BTypeId = bInfo.BtypeID;

            var kInfo = GetKtypeInfoByKrec(db, cfg.Krec);
            if (kInfo == null || kInfo.Soncount != 0)
            {
                return null;
            }
            cfgErp.KTypeId = kInfo.KtypeID;


            var eInfo = GetEmployeeInfoByErec(db, cfg.Erec);
            if (eInfo == null || eInfo.Soncount != 0)
            {
                return null;
            }
            cfgErp.ETypeId = eInfo.EtypeID;
            // With the employee query here, which selects no DtypeID column, the DtypeID on eInfo
            // depends on the entity mapping; if it is null or empty, DTypeId keeps the empty
            // string set at the start.
            cfgErp.DTypeId = !string.IsNullOrEmpty(eInfo.DtypeID) ? eInfo.DtypeID : cfgErp.DTypeId;

            // A delivery-fee product is looked up only when the extension config names one. A
            // named product that is not found rejects the whole config, while an absent setting
            // just yields an empty DlyFeePTypeId.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                var pInfo = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
                if (pInfo == null)
                {
                    return null;
                }
                cfgErp.DlyFeePTypeId = pInfo.PtypeID;
            }
            else
            {
                cfgErp.DlyFeePTypeId = "";
            }

            if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                // The account type comes from the ExtInfo entry whose KeyWord equals the atype
                // enum name. Only the first match found is used.
                var atype = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.atype.ToString());
                if (atype != null && !string.IsNullOrEmpty(atype.KeyValue))
                {
                    // The account-type reader is chosen per shop through SyncFactory. An unknown
                    // id yields an empty AtypeId instead of failing the config, unlike the lookups
                    // above.
                    var atypeinfo = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, atype.KeyValue);
                    cfgErp.AtypeId = atypeinfo != null ? atypeinfo.aTypeId : "";
                }
            }


            // STypeId is always this fixed literal, whatever the config holds.
            cfgErp.STypeId = "00001";
            return cfgErp;

        }

        /// <summary>
        /// Looks up a goods row by id. The same id fills ptypeid, pusercode and prec, so a prec and
        /// a ptypeid are interchangeable here.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            string sql = @"select id as ptypeid,id as pusercode,name as pfullname,0 as Soncount,'' as parid,id as prec from t_base_goods_info where id=@prec ";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// 根据商城大类别编号或仓库编号获取仓库关联关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="kids"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {

            // The shop storage ids are joined into the text of the IN list below; the shop id is
            // formatted into the SQL twice, once for the join and once for the filter.
            string itemids = kids.ToJoinSqlString();

            // The where clause repeats a.ErpStorageID=k.id, so relations without a matching
            // storage row are dropped and the left join returns only matched pairs. ERPType
            // carries the storage id.
            string sql = string.Format(@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.id as ERPType
                from {0}RaldalinStorageRelations  a
                left join t_base_storage_info k on a.ErpStorageID=k.id and shopID='{1}'
                where a.ErpStorageID=k.id and
                EcShopStorageID in({2}) and shopID='{3}'", "raldalin_sys_data.", cfg.shopID, itemids, cfg.shopID);

            return db.GetEntityList<RaldalinStorageRelations>(sql);

        }



        /// <summary>
        /// 根据 商城员工ID 获取映射关系
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            // The subquery turns the shop employee id into ERP person ids through the employee
            // relation table for this shop. Parameters are added after the SQL text is built,
            // which is fine because they bind only when the query runs. DtypeID is always empty
            // here.
            string sql = @"
                select id as etypeid,id as eusercode,name as efullname,0 as soncount,'' as parid,id as Erec,'' as DtypeID
                from t_base_personnel where
                id in (select ErpEtypeID from  raldalin_sys_data.RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);

            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 根据 商城业务经理ID 获取映射关系（业务经理）
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            // Same shape as the employee lookup, but it goes through the sales-manager relation
            // table, so an id mapped only as an employee is not found here.
            string sql = @"
                select id as etypeid,id as eusercode,name as efullname,0 as Soncount,'' as parid,id as Erec,'' as DtypeID
                from t_base_personnel where
                id in (select ErpEtypeID from  raldalin_sys_data.RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);

            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 根据 商城业务经理ID列表 获取映射关系（业务经理）
        /// </summary>
        public override List<EtypeInfo> GetErpEtypeByEcShopSalesManIdList(IDataBase db, int shopID, List<string> SalesManIdList)
        {
            // The shop sales-manager id is returned as EcShopEmployeeID so callers can match each
            // result back to an input id. A person linked to several of the given ids yields one
            // row per link, and the shop id and id list are inlined into the SQL.
            string sql = $@"
                select raldalin.EcShopSalesManID as EcShopEmployeeID,id as etypeid,id as eusercode,name as efullname,0 as Soncount,'' as parid,id as Erec,'' as DtypeID
                from t_base_personnel e 
                inner join {"raldalin_sys_data."}RaldalinEmployeeSalesManRelations raldalin on shopID={shopID} and raldalin.ErpEtypeID=e.id
                where raldalin.EcShopSalesManID in ({SalesManIdList.ToJoinSqlString()}); ";
            return db.GetDataTable(sql).ToEntitiyList<EtypeInfo>();
        }


        /// <summary>
        /// 根据仓库ID获取仓库信息
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            // Backticks quote the name column in MySQL syntax. The id doubles as ktypeid,
            // kusercode and Krec.
            db.AddInParam("ktypeid", ktypeid);
            string sql = "select id as ktypeid,id as kusercode,`name` as kfullname,0 as Soncount,'' as parid,id as Krec from t_base_storage_info where id=@ktypeid";

            return db.GetEntity<KtypeInfo>(sql);
        }


        /// <summary>
        /// 根据客户ID获取ERP客户信息
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            // btypeid2 is filled with the same id as btypeid, so both fields carry one value.
            db.AddInParam("btypeid", btypeid);
            string sql = "select id as btypeid,id as btypeid2,id as busercode,name as bfullname,0 as soncount,'' as parid,id as Brec from t_base_sales_customer where id=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 根据brec获取ERP客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            // In this ERP the brec is just the customer id, so this returns the same row
            // GetBtypeInfoByBTypeID would, with the same aliases in a different column order.
            db.AddInParam("brec", brec);
            string sql = "select id as Brec,id as BtypeID,id as BUserCode,name as BFullName,0 as Soncount,'' as ParID from t_base_sales_customer where Id=@brec";
            return db.GetEntity<BtypeInfo>(sql);
        }
    

        /// <summary>
        /// 获取客户信息列表，只获取末子节点
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <param name="query"></param>
        /// <param name="onlyType"></param>
        /// <returns></returns>
        public override PageResult<List<BtypeInfo>> GetBtypeInfoPageListByParID(IDataBase db, QueryParam.QueryPageParam query, string parid, bool onlyType)
        {
            // All customers with state '1' come back as one page built from a single query. For
            // example, 250 active customers give rowCount 250, pageSize 250 and pageCount 1.
            string sql = "select id as Brec,id as BtypeID,id as BUserCode,name as BFullName,0 as Soncount,'' as ParID from t_base_sales_customer where `state`='1'";
            PageResult<List<BtypeInfo>> result = new PageResult<List<BtypeInfo>>()
            {
                data = db.GetEntityList<BtypeInfo>(sql),
                pageCount = 1,
            };
            result.rowCount = result.data.Count;
            result.pageSize = result.rowCount;
            return result;
        }
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // Returns every person with state 1 as a flat list of leaves, using the same
            // id-for-every-code aliasing as the single-row lookup.
            string sql = "select id as erec,id as etypeid,id as eusercode,name as efullname,0 as soncount,'' as parid from t_base_personnel where `state`=1";
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// 根据erec获取ERP员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erec"></param>
        /// <returns></returns>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // Erec is the person id, so this is a plain id lookup on t_base_personnel.
            db.AddInParam("erec", erec);
            string sql = "select id as erec,id as etypeid,id as eusercode,name as efullname,0 as soncount,'' as parid from t_base_personnel where id=@erec";
            return db.GetEntity<EtypeInfo>(sql);
        }



        /// <summary>
        /// 根据krec获取仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="krec"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            // Krec is the storage id, so this returns the same row as GetKtypeInfoByKTypeID for
            // the same value.
            db.AddInParam("krec", krec);
            string sql = "select id as Krec,id as ktypeid,id as kusercode,`name` as kfullname,0 as soncount,'' as parid from t_base_storage_info where Id=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// 获取仓库列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // Lists every storage with state 1, each shaped as a leaf with an empty parid.
            string sql = "select id as Krec,id as ktypeid,id as kusercode,`name` as kfullname,0 as soncount,'' as parid from t_base_storage_info where `state`=1";
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// 根据查询条件生成SQL条件
        /// </summary>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetCustomerWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Builds a fragment of extra conditions, each starting with " and", for the customer
            // relation query. It uses that query's aliases b (customer) and qc (relation), and it
            // registers each parameter on db as a side effect, so the same db must run the query.
            // Empty or null input adds no filter.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            var ErpNo = "";
            var ErpName = "";
            var ErpMobile = "";
            var RelationsType = "";
            StringBuilder sb = new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !String.IsNullOrWhiteSpace(ErpNo))
            {
                string ErpNoQueryOperator = null;
                // An exact match is used only when the operator key is present and converts to
                // Equal; otherwise the value is wrapped for a contains search. For example, ErpNo
                // "C12" with no operator binds "%C12%" to b.id like @ErpNo.
                if (dicWhere.TryGetValue("ErpNoQueryOperator", out ErpNoQueryOperator) && !String.IsNullOrWhiteSpace(ErpNoQueryOperator) && ErpNoQueryOperator.ToEnum<QueryOperator>() == QueryOperator.Equal)
                {
                    db.AddInParam("ErpNo", ErpNo);
                    sb.Append(" and b.id = @ErpNo");
                }
                else
                {
                    db.AddInParam("ErpNo", $"%{ErpNo}%");
                    sb.Append(" and b.id like @ErpNo");
                }
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                string ErpNameQueryOperator = null;
                // Same rule for the name. ErpName "Lee" with operator Equal appends " and
                // b.name=@ErpName" and binds "Lee" unchanged.
                if (dicWhere.TryGetValue("ErpNameQueryOperator", out ErpNameQueryOperator) && !String.IsNullOrWhiteSpace(ErpNameQueryOperator) && ErpNameQueryOperator.ToEnum<QueryOperator>() == QueryOperator.Equal)
                {
                    db.AddInParam("ErpName", ErpName);
                    sb.Append(" and b.name=@ErpName");
                }
                else
                {
                    db.AddInParam("ErpName", $"%{ErpName}%");
                    sb.Append(" and b.name like @ErpName");
                }
            }
            if (dicWhere.TryGetValue("ErpMobile", out ErpMobile) && !string.IsNullOrWhiteSpace(ErpMobile))
            {
                // The mobile filter follows the same Equal-or-contains rule against b.mobile.
                if (dicWhere.TryGetValue("ErpMobileQueryOperator", out string ErpMobileQueryOperator) && !String.IsNullOrWhiteSpace(ErpMobileQueryOperator) && ErpMobileQueryOperator.ToEnum<QueryOperator>() == QueryOperator.Equal)
                {
                    db.AddInParam("ErpMobile", ErpMobile);
                    sb.Append(" and b.mobile=@ErpMobile");
                }
                else
                {
                    db.AddInParam("ErpMobile", $"%{ErpMobile}%");
                    sb.Append(" and b.mobile like @ErpMobile");
                }
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps customers that already have a relation row for this shop, "2" keeps
                // those without one, and any other value adds no condition. This relies on the
                // caller's left join leaving qc.ID null for unlinked customers.
                switch (RelationsType)
                {
                    case "1":
                        sb.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sb.Append(" and qc.ID is null");
                        break;
                    default:
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取客户关联列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryParam.QueryPageParam query)
        {
            // The where fragment is built first so its parameters are already on db when the paged
            // query runs.
            var whereStr = GetCustomerWhereByDicWhere(db, query.dicWhere);

            // The shop filter sits in the left join's ON clause rather than the WHERE, so active
            // customers with no relation for this shop still appear with null relation columns.
            string sql = $@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.id as ErpBtypeID,
                                b.id as ErpBtypeNo,
                                b.name as ErpBtypeName,
                                b.mobile as ErpBtypeTel,
                                qc.CreateTime
                            from t_base_sales_customer b 
                            LEFT JOIN {"raldalin_sys_data."}RaldalinCustomerRelations qc on b.id=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where b.`state`=1 {whereStr}";

            // The query is wrapped as derived table y so the paging helper treats it as one
            // source; y.ErpBtypeID is the column passed along with it.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            // Totals from the paged read are written back into query, so callers read rowCount and
            // pageCount from the query object they passed in.
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 根据商城用户ID找到ERP映射客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Maps a shop store id to its ERP customer through the customer relation table for
            // this shop. The parameter names userid and shopID match the placeholders in the SQL.
            string sql = $@"  
                    select 
                        Id as btypeid,
                        id as busercode,
                        name as bfullname,
                        0 as soncount,
                        '' as parid,
                        id as Brec 
                        from t_base_sales_customer where Id in (
                   select ErpBtypeID from {"raldalin_sys_data."}RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

    }
}
