/*
 * Provides two paged ERP product lookups. Both build a SQL Server query over the material tables
 * and wrap it as the derived table y for the paging helper on db.MultiDb.DB. That helper returns
 * one page plus row and page counts, which are copied into a PageResult. GetPtypeList also reads
 * the local RaldalinExtractProductSelect table first, to leave out materials the shop has already
 * chosen. GetPageUnitSkuList can narrow the result to one exact material number.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base
{
    public class ExtractProduct:IExtractProduct
    {
        /// <summary>
        /// Returns one page of ERP materials for a shop, leaving out materials already chosen for
        /// that shop in RaldalinExtractProductSelect.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // The filters below are appended after the fixed WHERE clause, so each must start with
            // " and ".
            string sqlWhere = " ";
            int IsIncludeReverse = global::RALDALIN.Client.Infrastructure.Extension.ObjectExtensions.ToInt32IfNull(query.dicWhere["IsIncludeReverse"], -1);
            var where = string.Format(" and b.IsIncludeReverse ={0}", IsIncludeReverse);
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                sqlWhere += string.Format(" and (b.FNAME like @ErpProductName)", query.keyword);
                // The keyword is wrapped in % on both sides, so "ab" matches any name containing
                // "ab".
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // GROUP_CONCAT collapses the shop's chosen ids into one comma-separated cell, for
            // example "12,15,40", or into an empty or null cell when nothing is chosen.
            var ids = db.GetDataTable(string.Format("SELECT GROUP_CONCAT(ERPPRODUCTID) FROM RaldalinExtractProductSelect where ShopId = {0}", query.shopId));
            // The exclusion is added only when that cell has text, so the query never gets an
            // empty "not in ()" list.
            if (ids != null && ids.Rows.Count > 0 && !ids.Rows[0][0].ToString().IsNullOrEmpty())
            {
                // The concatenated ids are pasted straight into the ERP query, so a shop with ids
                // 12 and 15 gets "and a.FMATERIALID not in (12,15)".
                sqlWhere += string.Format(" and a.FMATERIALID not in ({0}) ", ids.Rows[0][0]);
            }
            // Materials whose FNUMBER is one of the two bracketed codes are always excluded. Prec
            // and PtypeID both carry the material id, and every row is reported as a leaf with
            // Soncount 0 and IsGroup 0.
            string sql = "select a.FMATERIALID as Prec,a.FMATERIALID  as PtypeID,b.FNAME  as PFullName,0 Soncount,0 IsGroup, a.FNUMBER as PUserCode from T_BD_MATERIAL a  inner join t_bd_material_l b on a.FMATERIALID = b.FMATERIALID  WHERE a.FNUMBER NOT IN ('[抹零金额]','[折让金额]') " + sqlWhere + " ";
            db.MultiDb.DB.PageSize = query.pageSize;
            // The query is wrapped as derived table y, and y.PtypeID is handed to the paging
            // helper along with it.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.PtypeID");
            int rowCount, pageCount;
            // pageIndex selects the page, and the total row and page counts come back through the
            // out parameters.
            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// Returns one page of materials in the SKU shape, each with its base unit name and
        /// barcode.
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Because this starts as " 1=1 ", the optional filter below can always be joined with
            // " and ".
            string sqlWhere = " 1=1  ";
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                // This filter is added to sqlWhere, which is joined into the query below, so the
                // skus parameter narrows the result to the matching material code.
                sqlWhere += " and (a.FNUMBER = @skus)";
                db.MultiDb.DB.AddInParam("skus", skus);
            }
            db.MultiDb.DB.PageSize = query.pageSize;
            // Each material counts as a single SKU with unit rate 1, and the ec fields stay blank.
            // The unit table is left-joined, so a material without a base unit name still appears,
            // with a null skuUnitName.
            string sql = @"select 
                        a.FMATERIALID skuId,
                        a.FNUMBER skuCode,
                        b.FNAME skuName,
                        d.FNAME skuUnitName,
                        1       skuUnitRate,
                        ''      ecSkuId,
                        ''      ecSkuCode,
                        ''      ecSkuName,
                        c.FBARCODE AS barCode
                        from T_BD_MATERIAL a(NOLOCK) inner join t_bd_material_l b(NOLOCK) on a.FMATERIALID = b.FMATERIALID
                        inner join t_bd_materialbase c(NOLOCK) on a.FMATERIALID = c.FMATERIALID
                        left join t_BD_Unit_L d(NOLOCK) on c.FBASEUNITID = d.FUNITID where a.FNUMBER NOT IN('[抹零金额]', '[折让金额]') and " + sqlWhere;
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.SKUID");
            int rowCount, pageCount;
            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}
