/*
 * IConfig is an abstract base class that lists the lookups one ERP series must answer. These cover
 * account sets, trading units (Btype), products (Ptype), employees (Etype), warehouses (Ktype),
 * custom (Dtype) and category (Stype) records, and the relation tables that link mall shop records
 * to ERP records. Most members throw NotImplementedException or return null or empty values, so a
 * derived class for each ERP series supplies the real queries. The concrete members are adapters:
 * they unpack query objects, wrap lists as pages, or pick among lookups, and then call the
 * overridable primitives. Overriding a primitive therefore also changes every adapter built on it.
 * A few members do their own work: paged SQL over the customer relation table, remote custom-field
 * retrieval with AES-encrypted payloads, and decryption of database connection info.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary> 
    /// ERP系列配置
    /// </summary>
    public abstract class IConfig
    {
        /// <summary>
        /// 获取ERP账套列表
        /// </summary>
        public virtual List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Takes the server and credentials directly instead of an IDataBase. The base has no
            // implementation, so any series that lists account sets must override this.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取往来单位信息列表(按ParID)
        /// </summary>
        /// <returns></returns>
        public virtual List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // The three-argument overload and GetBtypeInfoPageListByParID both end up here in the
            // base. Overriding this one method is enough to make all three work.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取往来单位信息(按往来单位ID)
        /// </summary>
        public virtual BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            // No default lookup; a derived class must override it before single trading units can
            // be resolved by id.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取商品信息列表(按ParID)
        /// </summary>
        public virtual List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            // The (db, parid, onlyType) overload forwards here, and so does the
            // QueryPtypeInfoListParam overload, so this is the primitive that both rely on.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取商品信息(按商品ID)
        /// </summary>
        public virtual PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            // No default; product lookup by id exists only in derived classes.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取职员信息(按ParID)
        /// </summary>
        public virtual List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // No default employee listing by parent id.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取职员信息(按职员ID)
        /// </summary>
        public virtual EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string btypeid)
        {
            // The parameter named btypeid carries the employee id for this lookup.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取仓库信息列表(按ParID)
        /// </summary>
        public virtual List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // No default warehouse listing by parent id.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取仓库信息(按仓库ID)
        /// </summary>
        public virtual KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            // No default warehouse lookup by id.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取仓库信息(按mall对应的id)
        /// </summary>
        public virtual KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            // Resolves a warehouse from a mall storage id scoped to one shop. The base has no
            // mapping and throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取自定义信息列表(按ParID)
        /// </summary>
        public virtual List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            // No default custom-type listing.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取自定义信息(按自定义ID)
        /// </summary>
        public virtual DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            // No default custom-type lookup by id.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取职员信息(按ID)
        /// </summary>
        public virtual EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // GetEmployeeForReport and GetEmployeeListForReport try this lookup first whenever an
            // ERP employee id is supplied. Reports that pass ERP ids fail here unless it is
            // overridden.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取仓库信息(按ID)
        /// </summary>
        public virtual KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            // No default warehouse lookup by rec.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取往来单位信息(按ID)
        /// </summary>
        public virtual BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            // No default trading-unit lookup by rec.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取自定义信息(按ID)
        /// </summary>
        public virtual DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            // No default custom-type lookup by rec.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取类别信息列表(按ParID)
        /// </summary>
        public virtual List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            // No default category listing.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取类别信息(按TypeID)
        /// </summary>
        public virtual StypeInfo GetStypeInfoBySTypeID(IDataBase db, string parid)
        {
            // The parameter is named parid although the lookup is by category type id.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取类别信息(按rec)
        /// </summary>
        public virtual StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            // No default category lookup by rec.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取商品信息(按ID)
        /// </summary>
        public virtual PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            // A second overload below also takes a shopId; each must be overridden separately.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取ERP的帐套数据库类型等信息
        /// </summary>
        public virtual RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            // Derives the ERP database-type settings from the open database and the client config.
            // There is no default.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 根据商城ID获取ERP往来单位
        /// </summary>
        public virtual BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Looks up the trading unit linked to a mall user id within one shop.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 根据商城ID获取ERP往来单位 没有回去默认往来单位
        /// </summary>
        public virtual BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            // This overload also gets the config and the order, which allows a fallback to a
            // default trading unit when no link is found. The base throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 删除关联关系表里商城的指定店铺的记录
        /// </summary>
        public virtual void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            // Despite the Get prefix, this returns nothing. It stands for deleting one shop's
            // relation rows.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 已关联往来单位--ERP往来单位
        /// </summary>
        public virtual List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName
            , int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Paged query. The total number of matching rows comes back through rowCount rather
            // than in the returned list.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取供应商关联关系列表-关联方式:关联往来单位编码，passbyone独立账证使用
        /// </summary>
        public virtual List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType,
        int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // RelationsType selects the relation mode described in the summary. Paging works as in
            // the other relation queries.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 根据商城ID,ERP供应商ID得到ERP往来单位
        /// </summary>
        public virtual BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            // No default supplier-to-trading-unit mapping.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 删除指定商城的ERP往来单位
        /// </summary>
        public virtual void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            // No default deletion of supplier relations.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 已关联供应商--无效ERP供应商
        /// </summary>
        public virtual List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType filters which kind of invalid relation is listed. The total count is
            // returned through rowCount.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 已关联供应商--ERP供应商
        /// </summary>
        public virtual List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName
        , int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists supplier relations whose ERP side is valid. The total count is returned
            // through rowCount.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取职员关联关系列表-关联方式:关联往来单位编码，passbyone独立账证使用
        /// </summary>
        public virtual List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType,
        int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Same paging contract as the supplier relation query, applied to employee relations.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 根据商城ID,ERP职员ID得到ERP职员
        /// </summary>
        public virtual EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            // GetEmployeeForReport uses this as its third choice, when only a mall employee id is
            // given.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 删除指定商城的ERP往来单位
        /// </summary>
        public virtual void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            // No default deletion of employee relations.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 已关联职员--无效ERP职员
        /// </summary>
        public virtual List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists invalid employee relations, filtered by ReasonType, with the total count in
            // rowCount.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 已关联职员--ERP职员
        /// </summary>
        public virtual List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName
        , int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists valid employee relations, with the total count in rowCount.
            throw new NotImplementedException();
        }



        /// <summary>
        /// 获取职员关联关系列表-关联方式:关联往来单位编码，passbyone独立账证使用
        /// </summary>
        public virtual List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType,
        int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Salesman relation paging, with the same parameter shape as the employee relation
            // query.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 根据商城ID,得到N8职员
        /// </summary>
        public virtual EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            // Resolves a salesman id from the mall to an ERP employee within one shop.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取往来单位信息列表(按ParID)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid">根据客户的parId获取集合</param>
        /// <param name="onlyType">是否只获取type,供应链专用</param>
        /// <returns></returns>
        public virtual List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // The base ignores onlyType and forwards to the two-argument overload. A derived class
            // must override this overload to honour onlyType.
            return GetBtypeInfoListByParID(db, parid);
        }


        /// <summary>
        /// 获取往来单位信息(分页)
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual PageResult<List<BtypeInfo>> GetBtypeInfoPageListByParID(IDataBase db
            , QueryPageParam queryParam, string parid, bool onlyType)
        {
            // Wraps the full unpaged list as a single page. queryParam is not read here, so no
            // paging or filtering is applied.
            var result = new PageResult<List<BtypeInfo>>()
            {
                data = GetBtypeInfoListByParID(db, parid, onlyType),
                pageCount = 1,
            };
            // The list must not be null, because Count is read from it.
            result.rowCount = result.data.Count;
            // The page size is set equal to the row count so the whole list counts as one page.
            // Example: 37 rows gives rowCount 37, pageSize 37, pageCount 1.
            result.pageSize = result.rowCount;
            return result;
        }


        /// <summary>
        /// 获取商品信息列表(按ParID)
        /// </summary>
        /// <returns></returns>
        public virtual List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, QueryPtypeInfoListParam query)
        {
            // Rejects a null query or a ShopId of zero or less with BusinessException code -1.
            // ShopId is only checked here and is not passed on.
            if (query == null || query.ShopId <= 0)
            {
                throw new BusinessException("参数不能为空", -1);
            }
            // Only ParId and OnlyType reach the lookup; no other fields of the query are used by
            // the base.
            return GetPtypeInfoListByParID(db, query.ParId, query.OnlyType);
        }


        /// <summary>
        /// 获取商品信息列表(按ParID)
        /// </summary>
        /// <returns></returns>
        public virtual List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // As with trading units, onlyType is dropped here unless a derived class overrides
            // this overload.
            return GetPtypeInfoListByParID(db, parid);
        }

        /// <summary>
        /// 获取商品信息-一级分类列表(按ParID)
        /// </summary>
        /// <returns></returns>
        public virtual List<PTypeCategory> GetPTypeCategory(IDataBase db)
        {
            // No default first-level product category list.
            throw new NotImplementedException();
        }




        /// <summary>
        /// 获取仓库信息根据用户编码列表
        /// </summary>
        public virtual List<KtypeInfo> GetKtypeInfoByUserCode(IDataBase db, List<string> userCode)
        {
            // No default batch warehouse lookup by user codes.
            throw new NotImplementedException();
        }


        /// <summary>
        /// 获取职员信息(按职员编码)
        /// </summary>
        public virtual EtypeInfo GetEmployeeInfoByEUserCode(IDataBase db, string eusercode)
        {
            // Second choice in both report employee resolvers, used when only an ERP employee
            // number is given.
            throw new NotImplementedException();
        }



        #region 存储关联关系
        /// <summary>
        /// 返回仓库id和仓库名称
        /// </summary>
        public virtual List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            // Returns warehouse id and name relations for the given mall warehouse ids; the config
            // supplies context.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 返回仓库id和仓库名称
        /// </summary>
        public virtual List<RaldalinStorageRelations> GetStorageRelationsByEcStoragNo(IDataBase db, int shopId, List<string> storagNo)
        {
            // The same relation lookup, keyed by mall storage numbers within a shop.
            throw new NotImplementedException();
        }
        #endregion

        /// <summary>
        /// 获取商品信息(按ID)
        /// </summary>
        public virtual PtypeInfo GetPtypeInfoByPrec(IDataBase db, int shopId, string prec)
        {
            // Shop-scoped product lookup, separate from the overload without shopId.
            throw new NotImplementedException();
        }


        /// <summary>
        /// 根据商城ID获取ERP往来单位编码
        /// </summary>
        [Obsolete("请使用GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query) 方法 ")]
        public virtual List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName,
            string RelationsType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The paged QueryPageParam overload below calls this obsolete method. A series that
            // overrides only this still supports the newer entry point.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 根据商城ID获取ERP往来单位编码,分页
        /// </summary>
        public virtual List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // A null query gives null, not an empty list.
            if (query == null)
            {
                return null;
            }
            int shopID = query.shopId;
            int pageCurrent = query.pageIndex;
            int pageSize = query.pageSize;
            // Filled by the delegated call and then copied back onto the query.
            int rowCount;

            string ErpNo = null;
            string ErpName = null;
            string RelationsType = null;

            // Filters come from dicWhere by key name. Keys that are absent leave the filter null,
            // which means no filtering on that field.
            if (query.dicWhere != null && query.dicWhere.Any())
            {
                // TryGetValue sets the out value to null when the key is missing, so earlier
                // assignments are overwritten either way.
                query.dicWhere.TryGetValue("ErpNo", out ErpNo);
                query.dicWhere.TryGetValue("ErpName", out ErpName);
                query.dicWhere.TryGetValue("RelationsType", out RelationsType);
            }
            // Delegates to the obsolete overload, so the actual query logic stays in the derived
            // class.
            var result = GetRaldalinCustomerRelations(db, ErpNo, ErpName, RelationsType,
             shopID, pageCurrent, pageSize, out rowCount);
            // The total row count goes back to the caller through the query object rather than the
            // return value.
            query.rowCount = rowCount;
            return result;
        }


        /// <summary>
        /// 根据商城ID获取ERP往来单位编码,分页
        /// </summary>
        public virtual List<RaldalinCustomerRelations> GetRaldalinCustomerRelationsOnly(IDataBase db, QueryPageParam query)
        {
            // A null query gives null, not an empty list.
            if (query == null)
            {
                return null;
            }

            string ErpNo = null;
            string ErpName = null;
            string ecshopstoreno = null;
            string ecshopstorename = null;
            // Filters are read from dicWhere; the userCode and userName keys map to the mall store
            // number and name.
            if (query.dicWhere != null && query.dicWhere.Any())
            {
                query.dicWhere.TryGetValue("ErpNo", out ErpNo);
                query.dicWhere.TryGetValue("ErpName", out ErpName);
                query.dicWhere.TryGetValue("userCode", out ecshopstoreno);
                query.dicWhere.TryGetValue("userName", out ecshopstorename);
            }

            // Gets the per-shop database name prefix from FactoryQCTDB. It is placed directly in
            // front of the table name, so each shop's relation table lives in its own database
            // space.
            string shopName = FactoryQCTDB.GetDBSpaceName(query.shopId.ToString()).QCTDBFullName;
            // The placeholder prefix comes from the database provider, so parameter markers match
            // that provider's syntax.
            var paramFlg = db.GetParameterPrefix();
            // The base query always limits rows to the requested shop.
            string sql =
                $@"select id, ecshopstoreid, ecshopstoreno, ecshopstorename, erpbtypeid, erpbtypeno, erpbtypename, createtime, shopid
            from {shopName}RaldalinCustomerRelations where shopId= {query.shopId}";

            // Each non-empty filter registers a named parameter on db and appends a matching
            // clause. Null or empty filters add nothing.
            if (!string.IsNullOrEmpty(ecshopstoreno))
            {
                // Store number is an exact match.
                db.AddInParam("userCode", ecshopstoreno);
                sql += " and ecshopstoreno = " + paramFlg + "userCode";
            }
            if (!string.IsNullOrEmpty(ecshopstorename))
            {
                // Name filters are wrapped in % for a contains match. For example, "North" becomes
                // "%North%" and matches "East North Store".
                db.AddInParam("userName", "%" + ecshopstorename + "%");
                sql += " and ecshopstorename like " + paramFlg + "userName";
            }
            if (!string.IsNullOrEmpty(ErpNo))
            {
                // ERP trading-unit number is an exact match.
                db.AddInParam("ErpNo", ErpNo ?? "");
                sql += " and erpbtypeno = " + paramFlg + "ErpNo";
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                // ERP trading-unit name is a contains match, built the same way as the store name
                // filter.
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sql += " and erpbtypename like " + paramFlg + "ErpName";
            }


            // The composed SQL becomes a parenthesised subquery that db pages over, with the
            // column id passed along with it.
            db.AddSelect("(" + sql + ")", "id");
            // The page size must be set on db before GetResultToTable is called.
            db.PageSize = query.pageSize;
            // Fetches the page at pageIndex. The total rows and total pages come back through the
            // out parameters.
            var all = db.GetResultToTable(query.pageIndex, out int RowCount, out int PageCount);
            // The totals are written onto the query object so the caller can build its pager from
            // it.
            query.rowCount = RowCount;
            query.pageCount = PageCount;
            // Maps the DataTable rows to RaldalinCustomerRelations entities through the
            // ToEntitiyList extension.
            return all.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 根据商店ID、往来单位编码判断是否已关联
        /// </summary>
        [Obsolete("请使用GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query) 方法 ")]
        public virtual List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, int shopID)
        {
            // Obsolete lookup by ERP number within a shop; no default.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 根据商店ID、往来单位编码判断是否已关联
        /// </summary>
        public virtual RaldalinCustomerRelations GetRaldalinCustomerRelations(IDataBase db, int shopId, string userNo)
        {
            // The base returns null without querying; derived classes that store relations
            // override it.
            return null;
        }


        /// <summary>
        /// 根据商城ID获取ERP往来单位
        /// </summary>
        public virtual BtypeInfo GetErpBtypeByEcShopUserNo(IDataBase db, int shopID, string userNo)
        {
            // The base returns null without querying.
            return null;
        }
        /// <summary>
        /// 已关联往来单位--无效ERP往来单位
        /// </summary>
        public virtual List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType,
             int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The GetCustomerCanNotQuery overload below delegates here, so this is the method to
            // override.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 已关联往来单位--无效ERP往来单位
        /// </summary>
        public virtual QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query)
        {
            // The shop id comes from cfg.shopID, not from the query.
            int rowCount;
            var list = GetCustomerCanNot(db, query.ErpCustomerNo, query.ErpCustomerName, query.ReasonType,
                      cfg.shopID, query.pageIndex, query.pageSize, out rowCount);
            // Page index and size are echoed from the query. count is the total from the delegated
            // call, not the size of this page.
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = list,
                pageindex = query.pageIndex,
                pagesize = query.pageSize,
                count = rowCount
            };
        }


        /// <summary>
        /// 根据商城ID,ERP职员ID得到ERP职员列表
        /// </summary>
        public virtual List<EtypeInfo> GetErpEtypeByEcShopEmployeeIdList(IDataBase db, int shopID, List<string> EmployeeIdList)
        {
            // Batch version of the mall-employee-id lookup. GetEmployeeListForReport uses it for
            // ids that are not resolved as salesmen.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 根据商城ID,ERP职员编码得到ERP职员列表
        /// </summary>
        public virtual EtypeInfo GetErpEtypeByEcShopEmployeeNo(IDataBase db, int shopID, string ecEmpNo)
        {
            // Fourth choice in GetEmployeeForReport, used when only a mall employee number is
            // given.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resolves one employee in a fixed order: ERP id, ERP number, mall id, then mall number.
        /// The first non-empty input decides the lookup, even if that lookup then fails. Example:
        /// erpEmpId "" and erpEmpNo "E01" calls GetEmployeeInfoByEUserCode, and ecEmpId is ignored.
        /// With no inputs at all it returns null instead of throwing.
        /// </summary>
        public virtual EtypeInfo GetEmployeeForReport(IDataBase db, int shopID,
            string erpEmpId, string erpEmpNo, string ecEmpId, string ecEmpNo)
        {
            EtypeInfo emp = null;
            if (!string.IsNullOrWhiteSpace(erpEmpId))
                emp = GetEmployeeInfoByErec(db, erpEmpId);
            else if (!string.IsNullOrWhiteSpace(erpEmpNo))
                emp = GetEmployeeInfoByEUserCode(db, erpEmpNo);
            else if (ecEmpId.ToInt32IfNullOrEmpty() != 0)
                emp = GetErpEtypeByEcShopEmployeeId(db, shopID, ecEmpId);
            else if (!string.IsNullOrWhiteSpace(ecEmpNo))
                emp = GetErpEtypeByEcShopEmployeeNo(db, shopID, ecEmpNo);
            else
                return null;
            // A result with an empty EtypeID is treated the same as no result. Both raise
            // CustomReportException, so the caller never gets a partial employee.
            if (emp == null || string.IsNullOrEmpty(emp.EtypeID))
            {
                throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
            }
            return emp;
        }



        /// <summary>
        /// 通过不同的id，查询相应的职员列表
        /// </summary>
        /// <param name="erpEmpIds"></param>
        /// <param name="erpEmpNos"></param>
        /// <param name="ecEmpIds"></param>
        /// <returns></returns>
        public virtual List<EtypeInfo> GetEmployeeListForReport(IDataBase db, RaldalinConfig cfg, List<string> erpEmpIds, List<string> erpEmpNos, List<string> ecEmpIds)
        {
            // Returned empty when all three id lists are null or empty.
            List<EtypeInfo> empInfoList = new List<EtypeInfo>();


            // Only the first non-empty list is used, in the order ERP ids, ERP numbers, mall ids.
            // Ids that are not found are skipped without error, unlike the single-employee
            // version.
            if (erpEmpIds != null && erpEmpIds.Any())
            {
                // Duplicates are removed so each id is looked up once.
                erpEmpIds = erpEmpIds.Distinct().ToList();
                foreach (var item in erpEmpIds)
                {
                    var emp = GetEmployeeInfoByErec(db, item);
                    if (emp != null)
                    {
                        empInfoList.Add(emp);
                    }
                }
            }
            else if (erpEmpNos != null && erpEmpNos.Any())
            {
                // Duplicates are removed so each employee number is looked up once.
                erpEmpNos = erpEmpNos.Distinct().ToList();
                foreach (var item in erpEmpNos)
                {
                    var emp = GetEmployeeInfoByEUserCode(db, item);
                    if (emp != null)
                    {
                        empInfoList.Add(emp);
                    }
                }
            }
            else if (ecEmpIds != null && ecEmpIds.Any())
            {
                // Mall ids are first resolved as salesmen.
                var SalesManList = GetErpEtypeByEcShopSalesManIdList(db, cfg.shopID, ecEmpIds);
                if (SalesManList != null && SalesManList.Any())
                {
                    empInfoList.AddRange(SalesManList);
                }
                // The mall employee ids already resolved as salesmen are used to find the ids
                // still unresolved.
                var salesManIds = SalesManList?.Select(i => i.EcShopEmployeeID).ToList();
                // Example: ecEmpIds [1,2,3] with a salesman found for 1 gives restIds [2,3].
                // Except also removes duplicates.
                var restIds = salesManIds == null ? ecEmpIds : ecEmpIds.Except(salesManIds).ToList();
                // The employee relation lookup runs only when some mall ids were not matched as
                // salesmen.
                if (restIds != null && restIds.Any())
                {
                    var empByList = GetErpEtypeByEcShopEmployeeIdList(db, cfg.shopID, ecEmpIds);
                    if (empByList != null && empByList.Any())
                    {
                        empInfoList.AddRange(empByList);
                    }
                }
                // Salesman and employee lookups can return the same employee, so the merged list
                // is de-duplicated with EtypeInfoComparer. This step runs only in the mall-id
                // branch.
                empInfoList = empInfoList.Distinct(new EtypeInfoComparer()).ToList();
            }
            return empInfoList;
        }

        /// <summary>
        /// 根据商城ID,N8职员ID得到N8职员列表
        /// </summary>
        public virtual List<EtypeInfo> GetErpEtypeByEcShopSalesManIdList(IDataBase db, int shopID, List<string> SalesManIdList)
        {
            // No default batch salesman lookup. GetEmployeeListForReport calls it whenever mall
            // ids are given.
            throw new NotImplementedException();
        }


        /// <summary>
        /// 根据商城ID,ERP-销售员得到ERP-销售员
        /// </summary>
        public virtual KtypeInfo GetErpStypeByEcShopStorageId(IDataBase db, int shopID, string SalesManId)
        {
            // Returns a KtypeInfo and takes a parameter named SalesManId; the base throws.
            throw new NotImplementedException();
        }


        /// <summary>
        /// 获取ERP往来单位编码
        /// </summary>
        public virtual PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam param)
        {
            // No default paged salesman-relation upload log.
            throw new NotImplementedException();
        }

        /// <summary>
        ///  获取通过i9自定义字段
        /// </summary>
        public virtual List<CustomFieldData> GetCustomFieldDataHeader(IDataBase db, string billType)
        {
            // The base returns null, so callers must handle null rather than an empty list.
            return null;
        }

        /// <summary>
        ///  获取i9自定义字段
        /// </summary>
        public virtual List<CustomFieldData> GetCustomFieldDataBody(IDataBase db, string billType)
        {
            // Null by default, as with the header fields.
            return null;
        }
        /// <summary>
        ///  获取i9自定义字段
        /// </summary>
        public virtual List<CustomFieldData> GetCustomFieldDataHeader(IDataBase db, string billType, RaldalinConfig cfg)
        {
            // Overload that also takes the config; it returns null by default.
            return null;
        }

        /// <summary>
        ///  获取i9自定义字段
        /// </summary>
        public virtual List<CustomFieldData> GetCustomFieldDataBody(IDataBase db, string billType, RaldalinConfig cfg)
        {
            // Overload that also takes the config; it returns null by default.
            return null;
        }

        /// <summary>
        /// 获取自定义字段
        /// </summary>
        public virtual List<CustomFieldData> GetCustomFieldData(IDataBase db, string billType)
        {
            // Null by default.
            return null;
        }


        /// <summary>
        /// 通过OrderType获取自定义字段
        /// </summary>
        public virtual List<CustomFieldData> GetCustomFieldData(IDataBase db, int orderType, RaldalinConfig cfg)
        {
            // Unlike the other custom-field methods, this one calls the remote service instead of
            // the database; db is not used.
            List<CustomFieldData> cfdList = new List<CustomFieldData>();
            // The client is built from the config's appSecret, AccessToken and shopID.
            RaldalinServiceAPI RaldalinClient = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> dataRequest = new Dictionary<string, string>();
            dataRequest.Add("IsEncrypt", "1"); //是否加密 1加密/0不加密
            // The payload is the JSON form of an object carrying only orderType.
            object orderObj = new { orderType = orderType };
            //加密格式
            string sendData = orderObj.GetJsonByObj();
            dataRequest.Add("Data", sendData);

            // IsEncrypt was just set to "1", so Data is replaced by the AES ciphertext of the
            // JSON, made with appSecret and appKey. The plain JSON is never sent.
            if (dataRequest["IsEncrypt"] == "1")
            {
                dataRequest["Data"] = EncryptHelper.EncryptAES(sendData, cfg.appSecret, cfg.appKey);
            }

            CoreAPIResult<CustomFieldsResult> result = RaldalinClient.GetGetCustomFields(dataRequest);
            // A null response, a nonzero code, or missing extendFileds all produce an empty list
            // rather than null or an exception.
            if (result == null || result.code != 0
                || result.result == null || result.result.extendFileds == null)
            {
                return cfdList;
            }
            foreach (var item in result?.result?.extendFileds)
            {
                // Only enabled fields are returned. filedId becomes DataField and filedValue
                // becomes Label.
                if (item.isEnabled)
                {
                    CustomFieldData cfd = new CustomFieldData();
                    cfd.DataField = item.filedId;
                    cfd.Label = item.filedValue;
                    cfdList.Add(cfd);
                }
            }

            return cfdList;
        }

        /// <summary>
        /// 获取数量自定义字段
        /// </summary>
        public virtual List<CustomFieldData> GetQtyCustomFieldData(IDataBase db, string billType, int inOrOut)
        {
            // Null by default; inOrOut is unused in the base.
            return null;
        }

        /// <summary>
        /// 备份和新系列sql数据库--按老系列服务器地址加解密，返回数据库信息
        /// </summary>
        public virtual DBServerInfo GetDBInfoByEncodeStr(string encodeStr)
        {
            // Decrypts the encoded server string into connection details with YHHDBDeryptHelper.
            YHHDBDeryptHelper dberyptHelper = new YHHDBDeryptHelper();
            var dbInfo = dberyptHelper.HHComDecrypt(encodeStr);

            // The database type is always SQL Server and DBName is left empty. The inner address
            // and inner port are used as server and port.
            DBServerInfo dbServerInfo = new DBServerInfo()
            {
                DBType = FactoryDBType.SQLServer.ToString(),
                DBName = "",
                DBServer = dbInfo.InnerAddress,
                DBUser = dbInfo.DbUser,
                DBPsw = dbInfo.Password,
                Port = dbInfo.InnerPort,
            };
            return dbServerInfo;
        }


        /// <summary>
        /// 检查SDK是否支持
        /// </summary>
        public virtual bool CheckSDK(IDataBase db, List<RaldalinExtConfig> models, int shopId)
        {
            // Throws with a message saying this series does not implement the check, so callers
            // must catch it or use a series that overrides it.
            throw new NotImplementedException("该系列未实现该方法");
        }

        /// <summary>
        /// 是否支持修改门店分类
        /// </summary>
        public virtual bool IsSupportModifyEcShopStoreType(IDataBase db, int shopID)
        {
            // The base reports no support, so modifying store types is disabled unless a derived
            // class overrides this.
            return false;
        }


        /// <summary>
        /// 获取mall中门店的类型
        /// </summary>
        public virtual List<EcShopStoreTypeInfo> GetEcShopStoreTypeInfoList(IDataBase db, RaldalinConfig cfg,
            IEnumerable<int> storeIds)
        {
            // Returns an empty list rather than null; storeIds is not read.
            return new List<EcShopStoreTypeInfo>();
        }

        /// <summary>
        /// 获取单据自定义来源
        /// </summary>
        public virtual List<CustomFieldData> GetBillCustomBillTypes(IDataBase db)
        {
            // Returns an empty list rather than null.
            return new List<CustomFieldData>();
        }

        /// <summary>
        /// 获取erp备注和解释
        /// </summary>
        public virtual List<CustomFieldData> GetErpRemarkAndExplain(IDataBase db, string billType, RaldalinConfig cfg)
        {
            // Returns an empty list rather than null.
            return new List<CustomFieldData>();
        }


        /// <summary>
        /// 获取往来单位信息(分页)
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual PageResult<List<BtypeInfo>> GetAreaList(IDataBase db, QueryPageParam queryParam, string parid)
        {
            // Same single-page wrapping as GetBtypeInfoPageListByParID; queryParam is ignored, and
            // all rows are one page.
            var result = new PageResult<List<BtypeInfo>>()
            {
                data = GetAreaList(db, parid),
                pageCount = 1,
            };
            // rowCount and pageSize both equal the list size, so the list must not be null.
            result.rowCount = result.data.Count;
            result.pageSize = result.rowCount;
            return result;
        }
        /// <summary>
        /// 获取往来单位信息列表(按ParID)
        /// </summary>
        public virtual List<BtypeInfo> GetAreaList(IDataBase db, string parid)
        {
            // The paged GetAreaList above depends on this override; without one it throws.
            throw new NotImplementedException();
        }



        /// <summary>
        /// 获取ERP价格基准
        /// </summary>
        public virtual string GetErpPriceBenchmark(IDataBase db, int shopId)
        {
            // Returns an empty string, not null, when a series defines no price benchmark.
            return string.Empty;
        }

    }
}
