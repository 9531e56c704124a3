/*
 * Overrides the IConfig members for this ERP variant. Of those overrides, only the
 * customer-relation listing touches the database, and the others throw NotImplementedException.
 * The listing reads the ERP companies table and turns the caller's filter dictionary into SQL
 * conditions plus named parameters registered on the IDataBase object, which then pages the
 * result. Because the parameters live on db between the filter step and the paged read, both steps
 * must use one db instance, and the filter must be built before the page is fetched. Rows come
 * back as RaldalinCustomerRelations entities, and the paging totals are written onto the query
 * object.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeWisdom.Base
{
    /// <summary>
    /// Holds no fields, so each call depends only on its arguments. The overrides that throw
    /// NotImplementedException raise it on any call, whatever arguments are given.
    /// </summary>
    public class Config : IConfig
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

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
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

        /// <summary>
        /// Lists ERP companies as customer-relation rows for one page. query.dicWhere, pageIndex
        /// and pageSize drive the read, and query.rowCount and query.pageCount are overwritten with
        /// the totals. No shop id is applied anywhere in the SQL, so the rows are not limited to
        /// one shop.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // This runs before the SQL is assembled and the page is read because it registers the
            // @ErpNo and @ErpName parameters on db that the returned fragment refers to. The
            // fragment is empty when no filter applies.
            string strWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            // The shop-side columns are fixed literals (zeros, empty strings and IsEcDelete 0), so
            // every row reads as a company with no shop store linked, and only the b columns carry
            // data. The constant 1=1 lets the filter fragment, which always starts with " and", be
            // appended whether or not it is empty, giving for example "where 1=1  and b.name like
            // @ErpName".
            string selectSql = $@"
                            SELECT 
                           0 ID,
                           0  EcShopStoreID,
                           ''  EcShopStoreNo,
                           ''  EcShopStoreName,
                            0  IsEcDelete,
                            b.ID as ErpBtypeID,
                            b.pinyin as ErpBtypeNo,
                            b.name as ErpBtypeName,
                            b.addr AS address,
                            b.create_at CreateTime,
                            b.is_del Deleted									 
                            FROM companies b 
                            where 1=1 " + strWhere;
            // The whole query becomes derived table y, so AddSelect works with its aliased
            // columns, such as y.ErpBtypeID, rather than with companies directly.
            db.AddSelect($"({selectSql})y", "y.ErpBtypeID");
            // The page size has to be set on db before GetResultToTable, which takes only the page
            // index and hands back the totals through its out parameters.
            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // The totals go back on the query object, not in the returned list, so the caller
            // reads them from query after this returns.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            // Columns map to RaldalinCustomerRelations properties by alias, so renaming an alias
            // breaks that mapping.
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
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The value is wrapped in % on both sides, so it matches anywhere inside b.pinyin. A %
            // or _ inside the value is passed through and acts as a LIKE wildcard.
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                sb.Append(" and b.pinyin like @ErpNo");
            }
            // Same contains-match as above, applied to the company name.
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sb.Append(" and b.name like @ErpName");
            }
            return sb.ToString();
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
    }
}
