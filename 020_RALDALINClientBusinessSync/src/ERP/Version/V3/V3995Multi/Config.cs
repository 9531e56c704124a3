/*
 * Routes ERP basic-data lookups for goods, business units, warehouses, staff, locations and
 * customer relations to the ledger database held in db.MultiDb.DB, so each base query runs against
 * that ledger rather than the connection passed in. If the ledger is missing, goods and
 * customer-relation calls throw BusinessException, while unit, warehouse, staff and location calls
 * fall back to running the base query on db itself. GetCustomerCan builds its own paged query
 * instead of delegating.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    /// <summary>
    /// 第三方开放平台基础资料接口
    /// (Hopson、J6、OpenPlant、奕阳通)多账套版本
    /// </summary>
    [global::RALDALIN.Client.Infrastructure.Version("3.9.9.4")]
    public class Config : V3993.Config
    {
        #region 货品

        /// <summary>
        /// Goods listing needs a ledger. It unpacks query.ParId and query.OnlyType into the base's
        /// three-argument overload, which takes the ledger database directly.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, QueryPtypeInfoListParam query)
        {
            // Both MultiDb and its DB must be non-null. A connection with MultiDb set but no DB
            // inside is rejected the same way as one with no MultiDb.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetPtypeInfoListByParID(db.MultiDb.DB, query.ParId, query.OnlyType);
        }

        #endregion

        #region 往来单位

        /// <summary>
        /// Calls the base three-argument method directly, not this class's override, so the same
        /// ledger redirect has to be repeated here. onlyType is fixed to false.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // With no ledger attached the query runs on the connection as given instead of
                // failing.
                return base.GetBtypeInfoListByParID(db, parid, false);
            }
           
            return base.GetBtypeInfoListByParID(db.MultiDb.DB, parid, false);
        }
        /// <summary>
        /// The onlyType argument is passed on to the base in both branches.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid,bool onlyType)
        {
            // Same fallback rule as the two-argument overload: a missing ledger sends the query to
            // db unchanged.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetBtypeInfoListByParID(db, parid,onlyType);
            }
            
            return base.GetBtypeInfoListByParID(db.MultiDb.DB, parid,onlyType);
        }

        #endregion

        #region 仓库
        /// <summary>
        /// Warehouse, staff, business-unit, location and their single-record lookups below follow
        /// one pattern. They use the ledger database when db.MultiDb.DB is set, and otherwise use
        /// db.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetKtypeInfoListByParID(db, parid);
            }
           
            return base.GetKtypeInfoListByParID(db.MultiDb.DB, parid);
        }
        #endregion
        #region 职员
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetEmployeeInfoListByParID(db, parid);
            }
            
            return base.GetEmployeeInfoListByParID(db.MultiDb.DB, parid);
        }
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetEmployeeInfoByErec(db, erec);
            }
            
            return base.GetEmployeeInfoByErec(db.MultiDb.DB, erec);
        }
        #endregion

        #region 往来单位
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetBtypeInfoByBrec(db, brec);
            }
            
            return base.GetBtypeInfoByBrec(db.MultiDb.DB, brec);
        }
        #endregion

        #region 仓库
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetKtypeInfoByKrec(db, krec);
            }
          
            return base.GetKtypeInfoByKrec(db.MultiDb.DB, krec);
        }
        #endregion
        #region 货位
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetDtypeInfoByDrec(db, drec);
            }
            
            return base.GetDtypeInfoByDrec(db.MultiDb.DB, drec);
        }
        #endregion
        #region 货位
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetDtypeInfoListByParID(db, parid);
            }
            
            return base.GetDtypeInfoListByParID(db.MultiDb.DB, parid);
        }
        #endregion

        #region 获取对应客户信息
        /// <summary>
        /// Customer relations are read only from a ledger, so a missing ledger is an error here
        /// rather than a fallback.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetRaldalinCustomerRelations(db.MultiDb.DB, query);
        }
        #endregion

        #region erp侧删除客户关系
        /// <summary>
        /// Deleting ERP-side customer relations for shopId runs only against the ledger database
        /// and throws if none is attached.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            base.GetErpDeleteRaldalinCustomerRelations(db.MultiDb.DB, shopId);
        }
        #endregion

        #region 获取未对应客户信息
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }

            // rowCount is filled by the base query against the ledger and handed back through the
            // out parameter unchanged.
            return base.GetCustomerCanNot(db.MultiDb.DB, ErpCustomerNo, ErpCustomerName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
        }
        #endregion

        #region  获取可对应客户信息
        /// <summary>
        /// This override does not redirect to the ledger database; it runs on db itself and reads
        /// RaldalinMultiCustomerRelations, which carries a dbName per row.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The base query selects ledger customers for one shop. Filters are appended to this
            // builder before it is wrapped for paging, so every condition ends up inside the
            // derived table.
            StringBuilder sb = new StringBuilder(
                          string.Format(
                          @"select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,qc.dbName
                            from RaldalinMultiCustomerRelations qc 
                            where qc.shopID={0}", shopID)
                          );

            // An empty or null number adds no filter. A non-empty one is matched exactly through a
            // bound parameter added to db.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddInParam("ErpCustomerNo", ErpCustomerNo);
                sb.Append(" and qc.ErpBtypeNo=@ErpCustomerNo");
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                // The name is wrapped in % for a contains match, e.g. "abc" becomes "%abc%" and
                // matches "xabcy". Empty or null adds no filter.
                db.AddInParam("ErpCustomerName", "%" + ErpCustomerName + "%");
                sb.Append(" and qc.ErpBtypeName like @ErpCustomerName");
            }
            // Wraps the built SQL as derived table y and registers it on db with y.ErpBtypeID. The
            // parameters added above must already be on db when the paged query runs.
            db.AddSelect(string.Format("({0}) y", sb), "y.ErpBtypeID");
            // Page size must be set on db before GetResultToTable reads it.
            db.PageSize = pageSize;
            int pageCount;
            // Fetches the requested page, returns the total row count through rowCount, discards
            // the page count and maps rows to RaldalinCustomerRelations.
            var list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            return list;
        }
        #endregion
    }
}
