/*
 * Pages through items in GD_ITEMS for extraction, leaving out items a shop has already selected,
 * and lists each item's sale units as SKU-unit rows. Both methods follow the same sequence. They
 * build SQL text, register ":"-prefixed named parameters on the shared db object and set its
 * PageSize. They then pass the SQL to AddSelect as a subquery aliased y, together with the
 * ordering columns, and only after that call GetResultToTable for query.pageIndex. The returned
 * table and its out counts are copied into a PageResult whose pageSize echoes the request.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CALDERIX.Base
{
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// Returns one page of items that have no row in QCTEXTRACTPRODUCTSELECT for query.shopId
        /// with a matching IsIncludeReverse. The optional keyword narrows the list further.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int totalRecords;
            int totalPages;
            string whereSql = "";
            // The IsIncludeReverse value, converted by ToInt32IfNull with -1 as its argument, is
            // formatted into the NOT EXISTS subquery. A selection made under a different
            // IsIncludeReverse value therefore does not hide the item.
            var skuFiter = string.Format(" and B.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword matches a name by substring or an item number exactly. For example,
                // "abc" binds ErpProductName to "%abc%" and productCode to "abc".
                whereSql += string.Format(" and (a.ITEM_NAME like :ErpProductName or  A.ITEM_NUM = :productCode)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("productCode", query.keyword ?? "");
            }

            // {0} and {2} sit inside the NOT EXISTS subquery, while {1} is appended to the outer
            // WHERE. ITEM_ID fills both PREC and PTYPEID. SONCOUNT and ISGROUP are fixed at 0, so
            // every row reads as a single item and not as a group.
            string sql = string.Format(@"SELECT A.ITEM_ID AS PREC, A.ITEM_ID AS PTYPEID,A.ITEM_NAME AS PFULLNAME,0 SONCOUNT,0 ISGROUP,A.ITEM_NUM  PUSERCODE ,A.SINGLE_BAR_CODE  BARCODE
			                FROM  GD_ITEMS A			
                            WHERE NOT EXISTS(SELECT B.ERPPRODUCTID FROM QCTEXTRACTPRODUCTSELECT B WHERE A.ITEM_ID = B.ERPPRODUCTID AND B.SHOPID = {0} {2}) {1} ",
                                        query.shopId,
                                        whereSql, skuFiter);

            db.PageSize = query.pageSize;
            // y.Prec, which is ITEM_ID, orders the rows for paging.
            db.AddSelect("(" + sql + ")y", "y.Prec");

            DataTable dt = db.GetResultToTable(query.pageIndex, out totalRecords, out totalPages);

            var result = new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = totalPages,
                rowCount = totalRecords,
                pageSize = query.pageSize
            };
            return result;
        }



        /// <summary>
        /// Lists every unit an item is sold in, one row per unit, optionally limited to one item
        /// number. SKUID and SKUCODE repeat across an item's units.
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Starting from "1=1" lets the optional filter be appended with a leading "and".
            string whereSql = " " + " 1=1 ";
            string skuStr = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skuStr))
            {
                whereSql += " and (a.SKUCODE = :skus)";
                // The skus value is bound as a single parameter and compared with "=", so it
                // matches exactly one SKUCODE and is not treated as a list.
                db.AddInParam("skus", skuStr);
            }
            db.PageSize = query.pageSize;
            // The single unit always appears with rate 1. Inner and outer units appear only when
            // their unit name is not null, take their CONTENTS column as the rate, and fall back
            // to the single barcode through NVL. An item with only OUTER_UOM set therefore yields
            // two rows. UNION also drops exact duplicate rows.
            string sql = string.Format(@"        
                            SELECT A.* FROM (
                                SELECT  
                                A.ITEM_ID SKUID,
                                A.ITEM_NUM SKUCODE,
                                A.ITEM_NAME SKUNAME,
                                A.SINGLE_UOM SKUUNITNAME,
                                1 SKUUNITRATE,
                                A.SINGLE_BAR_CODE BARCODE
                                FROM GD_ITEMS A
                                UNION 
                                SELECT  
                                A.ITEM_ID SKUID,
                                A.ITEM_NUM SKUCODE,
                                A.ITEM_NAME SKUNAME,
                                A.INNER_UOM SKUUNITNAME,
                                A.INNER_CONTENTS SKUUNITRATE,
                                NVL(A.INNER_BAR_CODE,  A.SINGLE_BAR_CODE) BARCODE
                                FROM GD_ITEMS A  WHERE A.INNER_UOM  IS NOT NULL
                                UNION
                                SELECT  
                                A.ITEM_ID SKUID,
                                A.ITEM_NUM SKUCODE,
                                A.ITEM_NAME SKUNAME,
                                A.OUTER_UOM SKUUNITNAME,
                                A.OUTER_CONTENTS SKUUNITRATE,
                                NVL(A.OUTER_BAR_CODE,  A.SINGLE_BAR_CODE) BARCODE
                                FROM GD_ITEMS A  WHERE A.OUTER_UOM  IS NOT NULL
                            ) A
                          WHERE {0}  
                    ", whereSql);
            // One item can give up to three rows with the same SKUID, so the rows are also ordered
            // by rate, unit name and barcode to keep page contents fixed.
            db.AddSelect("(" + sql + ")y", "y.SKUID, y.SKUUNITRATE, y.SKUUNITNAME, y.BARCODE");

            int totalRecords;
            int totalPages;
            DataTable dt = db.GetResultToTable(query.pageIndex, out totalRecords, out totalPages);

            var result = new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = totalPages,
                rowCount = totalRecords,
                pageSize = query.pageSize
            };
            return result;
        }
    }
}
