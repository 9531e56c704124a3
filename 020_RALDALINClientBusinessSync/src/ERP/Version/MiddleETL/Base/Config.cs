/*
 * Configuration queries for middle-layer ERP sync setups on SQL Server. GetAccounting connects to
 * the server's master catalog and lists the user databases that can be picked as accounting sets.
 * GetRaldalinCustomerRelations takes the customer SELECT that a subclass supplies through
 * _BtypeSql and wraps it as a derived table. It then adds optional number and name filters taken
 * from the query's dicWhere and pages the result through IDataBase. The row and page totals are
 * written back onto the same query object. Per-ERP subclasses override _BtypeSql and may replace
 * GetAccounting with their own database listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base
{
    /// <summary>
    /// Base for the per-ERP Config classes in this namespace; the subclasses inherit the filtering
    /// and paging logic and only change the SQL they feed into it.
    /// </summary>
    public class Config : IConfig
    {
        /// <summary>
        /// Returns one ZTModel per user database, with ZTName and ZT both holding the database
        /// name, sorted by name.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // SQL Server gives its four system databases (master, tempdb, model, msdb) IDs 1 to 4,
            // so database_id > 4 leaves only user databases.
            string sql = @"
                        SELECT name AS ZTName,name as ZT
                        FROM sys.databases
                        WHERE database_id > 4
                        ORDER BY name;
               ";
            // The connection is opened against master, so listing databases works before any
            // accounting database has been chosen.
            return DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master")).GetEntityList<ZTModel>(sql);
        }

        /// <summary>
        /// Builds a paged customer list from the subclass query. ErpNo filters on an exact match of
        /// ErpBtypeNo and ErpName on a substring match of ErpBtypeName, and both filters can apply
        /// together. The totals come back through query.rowCount and query.pageCount rather than
        /// the return value.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, Model.QueryParam.QueryPageParam query)
        {
            // The filter values come from dicWhere through TryGetValue, so a missing key leaves
            // the variable null and no filter is added.
            string ErpNo = null, ErpName = null;
            var p = query.dicWhere;
            string wheresql = "";
            // Blank and whitespace-only values count as absent. For example, ErpNo "C001" binds
            // @ErpNo = "C001" and appends " and b.ErpBtypeNo = @ErpNo", while ErpNo "  " adds
            // nothing.
            if (p.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                // The value is bound as a parameter on the same db object that later runs the
                // paged query, so it is never spliced into the SQL text.
                db.AddInParam("ErpNo", ErpNo ?? "");
                wheresql += " and b.ErpBtypeNo = @ErpNo";
            }
            if (p.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                // Wrapping the value in % makes LIKE match anywhere in the name. For example,
                // "ABC" becomes "%ABC%" and matches "XABCY".
                db.AddInParam("ErpName", "%" + ErpName + "%");
                wheresql += "  and b.ErpBtypeName like @ErpName";
            }
            // The subclass SELECT becomes derived table B, so the filters refer to its output
            // aliases (ErpBtypeNo, ErpBtypeName) instead of each ERP's own column names. WHERE 1=1
            // lets every appended condition start with "and", whether zero, one or both filters
            // are present.
            string strSql = @"
                          select * from (
                            " + _BtypeSql + @"
                            )  B WHERE 1=1 " + wheresql;
            // The filtered query is handed to db as derived table y together with the y.ErpBtypeID
            // column. The parameters added above live on the same db object, so they must all be
            // in place before GetResultToTable runs.
            db.AddSelect("(" + strSql + ")y", "y.ErpBtypeID");
            // PageSize has to be set before GetResultToTable, because that call computes the page
            // count from it.
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            // query.pageIndex is passed through unchanged; the total row and page counts come back
            // through the out parameters.
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Writing the totals onto the query object lets the caller read them from the same
            // object it passed in.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            // The table rows are converted into RaldalinCustomerRelations entities for the caller.
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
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

        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            throw new NotImplementedException();
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string btypeid)
        {
            throw new NotImplementedException();
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, Model.APIResult.OrderIndexResult order)
        {
            throw new NotImplementedException();
        }

        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            throw new NotImplementedException();
        }

        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            throw new NotImplementedException();
        }

        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            throw new NotImplementedException();
        }

        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            throw new NotImplementedException();
        }

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            throw new NotImplementedException();
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            throw new NotImplementedException();
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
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
            throw new NotImplementedException();
        }

        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        #region base 原自定义的类

        /// <summary>
        /// Subclasses return the customer SELECT for their ERP. It must expose ErpBtypeID,
        /// ErpBtypeNo and ErpBtypeName, because GetRaldalinCustomerRelations filters and pages on
        /// those names. The base property has no setter or override, so it yields null.
        /// </summary>
        protected virtual string _BtypeSql { get; }

        #endregion
    }
}
