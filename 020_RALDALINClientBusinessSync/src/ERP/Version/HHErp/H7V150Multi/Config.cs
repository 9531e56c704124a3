/*
 * Redirects the H7V150 configuration lookups to the account-set database carried in db.MultiDb.DB,
 * so each query runs against the selected account set rather than the connection passed in. The
 * overrides fall into two groups. The customer, warehouse, employee and Dtype lookups fall back to
 * the caller's db when no account set is attached. The stock list and the relation queries, apart
 * from GetCustomerCan, stop with a BusinessException saying the account-set information cannot be
 * empty. Every override except GetCustomerCan only picks a database and forwards its arguments to
 * the base class. GetCustomerCan instead builds its own paged query over
 * RaldalinMultiCustomerRelations.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Config : ERP.Version.HHErp.H7V150.Config
    {
        /// <summary>
        /// 查询存货数据列表
        /// </summary>
        /// <param name="query">查询参数</param>
        /// <returns></returns>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, QueryPtypeInfoListParam query)
        {
            // Unlike the customer and warehouse lookups below, the stock list requires an account
            // set. The query object is unpacked into ParId and OnlyType for the base overload.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetPtypeInfoListByParID(db.MultiDb.DB, query.ParId, query.OnlyType);
        }

        /// <summary>
        /// 查询客户资料
        /// </summary>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Without an account set this falls back to the caller's db. In both cases onlyType is
            // fixed at false for the base call.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetBtypeInfoListByParID(db, parid, false);
            }
            return base.GetBtypeInfoListByParID(db.MultiDb.DB, parid, false);
        }

        /// <summary>
        /// 查询客户资料
        /// </summary>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // In both branches this overload passes onlyType on to the base method.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetBtypeInfoListByParID(db, parid, onlyType);
            }
            return base.GetBtypeInfoListByParID(db.MultiDb.DB, parid, onlyType);
        }

        /// <summary>
        /// 查询仓库资料
        /// </summary>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // Same fallback rule as the customer lookups: use the account-set database when it is
            // present, otherwise the db passed in.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetKtypeInfoListByParID(db, parid);
            }
            return base.GetKtypeInfoListByParID(db.MultiDb.DB, parid);
        }

        /// <summary>
        /// The employee, customer, warehouse and Dtype lookups from here to GetDtypeInfoByDrec all
        /// share this shape. They prefer db.MultiDb.DB and fall back to db, never throwing on a
        /// missing account set.
        /// </summary>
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

        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetBtypeInfoByBrec(db, brec);
            }
            return base.GetBtypeInfoByBrec(db.MultiDb.DB, brec);
        }

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetKtypeInfoByKrec(db, krec);
            }
            return base.GetKtypeInfoByKrec(db.MultiDb.DB, krec);
        }

        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetDtypeInfoByDrec(db, drec);
            }
            return base.GetDtypeInfoByDrec(db.MultiDb.DB, drec);
        }

        /// <summary>
        /// From here on, except in GetCustomerCan, a missing account set raises BusinessException
        /// instead of falling back to db.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetRaldalinCustomerRelations(db.MultiDb.DB,query);
        }

        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            base.GetErpDeleteRaldalinCustomerRelations(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// The out rowCount is filled by the base query on the account-set database and handed
        /// straight back to the caller.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetCustomerCanNot(db.MultiDb.DB, ErpCustomerNo, ErpCustomerName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// Skips the account-set check and queries RaldalinMultiCustomerRelations on db itself.
        /// Each returned row carries its dbName alongside the ERP customer id, number and name.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // shopID is interpolated into the SQL as a number, while the two text filters below
            // are bound as parameters.
            StringBuilder sbSql = new StringBuilder($@"select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,qc.dbName
                            from RaldalinMultiCustomerRelations qc 
                            where qc.shopID={shopID}");
            // Null or empty filters are skipped entirely, so with both empty every relation of the
            // shop is returned.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddInParam("ErpCustomerNo", ErpCustomerNo);
                sbSql.Append(" and qc.ErpBtypeNo=@ErpCustomerNo");
            }
            // The name filter is a substring match: "Tea" is bound as "%Tea%" and compared with
            // like, whereas the number filter above needs an exact match.
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddInParam("ErpCustomerName", "%" + ErpCustomerName + "%");
                sbSql.Append(" and qc.ErpBtypeName like @ErpCustomerName");
            }
            // Parameters are registered on db before AddSelect and the paged fetch, because the
            // query text refers to @ErpCustomerNo and @ErpCustomerName. The query is wrapped as
            // derived table y, with y.ErpBtypeID given to AddSelect.
            db.AddSelect($@"({sbSql}) y", "y.ErpBtypeID");
            int pageCount;
            // PageSize is set before GetResultToTable fetches page pageCurrent. The pageCount it
            // reports is computed but not returned.
            db.PageSize = pageSize;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetRaldalinEmployeeSalesManRelations(db.MultiDb.DB, ErpNo, ErpName, RelationsType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// Like GetEmployeeCanNot, GetEmployeeCan and GetErpCustomerSalesManRelations, this checks
        /// for an account set but passes the caller's db, not db.MultiDb.DB, to the base method.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetRaldalinEmployeeRelations(db, ErpNo, ErpName, RelationsType, shopID, pageCurrent, pageSize, out rowCount);
        }

        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetEmployeeCanNot(db, ErpEmployeeNo, ErpEmployeeName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
        }

        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetEmployeeCan(db, ErpEmployeeNo, ErpEmployeeName, shopID, pageCurrent, pageSize, out rowCount);
        }

        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam param)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetErpCustomerSalesManRelations(db, param);
        }
    }
}
