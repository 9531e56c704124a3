/*
 * Supplies product and SKU listings for this variant from the shop's XML export instead of the
 * database. The product-type list is always an empty page. SKU pages are built by reading every
 * product row for the shop through HSYPTDataHelper, optionally narrowing them by keyword, and
 * mapping each row to one SKU unit entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.SDK.JalveVan.Model;
using System.Data;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.Model;




namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT
{
    public class ExtractProduct : Base.ExtractProduct
    {
        /// <summary>
        /// Returns an empty page with zero rows and zero pages, keeping only the requested page
        /// size; no product types are read.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            return new PageResult<List<PtypeInfo>>() { data = new List<PtypeInfo>(), pageCount = 0, rowCount = 0, pageSize = query.pageSize };
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            PageResult<List<ErpSkuUnitInfo>> result = new PageResult<List<ErpSkuUnitInfo>>();
            var productinfos = HSYPTDataHelper.GetProducts(query.shopId.ToString());

            // The name match is a case-sensitive substring test, while the code must equal the
            // keyword ignoring case; for keyword "ab1", code "AB1" matches but code "AB12" does
            // not.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                productinfos = productinfos.Where(n => n.PRODNAME.Contains(query.keyword) || n.PRODCODE.ToLower().Equals(query.keyword.ToLower())).ToList();
            }
            // The filtered list is returned whole as a single page.
            result.data = GetResultSkuUnit(productinfos);
            result.rowCount = productinfos.Count;
            // pageCount is 1 when any product remains and 0 for an empty list.
            result.pageCount = productinfos.Count > 0 ? 1 : 0;
            result.pageSize = query.pageSize;
            return result;
        }

        /// <summary>
        /// Each product becomes one SKU unit whose id and code are both the product code, with a
        /// unit rate of 1 and empty EC fields.
        /// </summary>
        private List<ErpSkuUnitInfo> GetResultSkuUnit(List<DmsDataProduct> productinfos)
        {
            List<ErpSkuUnitInfo> skulists = new List<ErpSkuUnitInfo>();
            foreach (var product in productinfos)
            {
                skulists.Add(new ErpSkuUnitInfo
                {
                    ecSkuCode = "",
                    ecSkuId = "",
                    ecSkuName = "",
                    barCode = product.PRODBARCODE,
                    skuCode = product.PRODCODE,
                    skuName = product.PRODNAME,
                    skuId = product.PRODCODE,
                    skuUnitName = product.PRODUNIT,
                    skuUnitRate = 1.00m
                });
            }

            return skulists;
        }
    }
}
