/*
 * Pages ERP products and SKU units for one shop by wrapping SQL that subclasses supply in a
 * derived table, adding filters, and paging the result through IDataBase. Products that already
 * appear in RaldalinExtractProductSelect for the shop are left out of the product list. The two
 * Genner methods are hooks that let a subclass vary the SQL per shop; in the base they return the
 * fixed SQL fields.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base
{
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// Prefix for the RaldalinExtractProductSelect table. It is empty in the base.
        /// </summary>
        protected virtual string _dbFullName { get; private set; } = "";

        /// <summary>
        /// Product SQL used as derived table A. It must expose PFullName, PUserCode, Prec and
        /// PtypeID, because the filters and paging column below refer to them. It is empty in the
        /// base.
        /// </summary>
        protected virtual string _getProductSql { get; private set; } = "";


        /// <summary>
        /// SKU SQL. It is empty in the base.
        /// </summary>
        protected virtual string _getProductSkuSql { get; private set; } = "";

        #region 固定方式实现
        /// <summary>
        /// A null value means not yet read. After the first read, the cached value is reused on
        /// later calls whatever shopId they pass.
        /// </summary>
        private string _querySpecialKeyWords = null;
        protected virtual string GetQuerySpecialKeyWords(string shopId)
        {
            if (_querySpecialKeyWords != null)
                return _querySpecialKeyWords;

            string str = WebConfigHelper.GetShopAppSettings(shopId, "querySpecialKeyWords");
            _querySpecialKeyWords = "";
            if (str == "")
                return _querySpecialKeyWords;

            _querySpecialKeyWords = str.Split(',').ToJoinSqlString();
            return _querySpecialKeyWords;
        }

        /// <summary>
        /// The base ignores shopId and returns _getProductSql unchanged.
        /// </summary>
        protected virtual string GennerSqlWithSpecialFilter(string shopId)
        {
            return _getProductSql;
        }


        protected virtual string GennerSKUSqlWithSpecialFilter(string shopId)
        {
            return _getProductSkuSql;
        }

        #endregion

        #region 商品列表
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {

            // Applied outside the not-exists check, so products with an empty PFullName never
            // appear.
            string whereSql = " and a.PFullName<>'' ";
            // The value goes into the not-exists subquery, so only selection records with the same
            // IsIncludeReverse flag hide a product. -1 is the fallback given to ToInt32IfNull.
            string baseWhereSql = $" and b.IsIncludeReverse ={query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1)}";

            //erp产品名称 、产品编码

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereSql += string.Format(" and (a.PFullName like @ErpProductName or a.PUserCode = @erpNo )", query.keyword);
                // The keyword is bound as parameters: the name must contain it, or the code must
                // equal it. For example, "A01" matches PFullName like "%A01%" or PUserCode "A01".
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("erpNo", query.keyword == null ? "" : query.keyword);
            }

            string factSql = GennerSqlWithSpecialFilter(query.shopId.ToString());
            // Products already recorded in RaldalinExtractProductSelect for this shop and
            // IsIncludeReverse are left out.
            string allPtypesql = $@"  
                             SELECT A.* FROM ({factSql}) A
                            where not exists(select b.erpproductid from {_dbFullName}RaldalinExtractProductSelect b where a.Prec = b.erpProductId and b.shopId = {query.shopId} {baseWhereSql}) {whereSql} ";
            db.PageSize = query.pageSize;
            // The wrapped query and PtypeID are handed to AddSelect. GetResultToTable then returns
            // the page at query.pageIndex along with the total row and page counts.
            db.AddSelect("(" + allPtypesql + ")y", "y.PtypeID");
            int rowcount;
            int pagecount;
            DataTable resultDataTable = db.GetResultToTable(query.pageIndex, out rowcount, out pagecount);
            var result = new PageResult<List<PtypeInfo>>()
            {
                data = resultDataTable.ToEntitiyList<PtypeInfo>(),
                pageCount = pagecount,
                rowCount = rowcount,
                pageSize = query.pageSize
            };
            return result;
        }


        public override PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {

            // With no skus value, every row of the SKU query is returned. Otherwise skuCode must
            // match it exactly.
            string whereSql = " 1=1  ";
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                whereSql += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            string wareDataSql = GennerSKUSqlWithSpecialFilter(query.shopId.ToString());
            string wareHouseSql = $@"
                          
                           SELECT A.* FROM (
                                   { wareDataSql}
                            )      A
                          WHERE {whereSql}  
                    ";
            // The subclass SKU SQL must expose skuCode, SKUID, skuUnitName and skuUnitRate columns.
            db.AddSelect("(" + wareHouseSql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate");
            int rowcount;
            int pagecount;
            DataTable resultDataTable = db.GetResultToTable(query.pageIndex, out rowcount, out pagecount);
            var result = new PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>>()
            {
                data = resultDataTable.ToEntitiyList<Model.LANMENEX.ErpSkuUnitInfo>(),
                pageCount = pagecount,
                rowCount = rowcount,
                pageSize = query.pageSize
            };
            return result;
        }
        #endregion

    }
}
