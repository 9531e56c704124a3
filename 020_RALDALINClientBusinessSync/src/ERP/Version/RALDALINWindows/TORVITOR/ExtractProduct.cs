/*
 * Supplies product data for this ERP variant. The plain product list is always an empty page. The
 * SKU-unit list reads every product from the ERP files and turns each one into one unit record,
 * all returned as a single page.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.TORVITOR
{
    public class ExtractProduct : Base.ExtractProduct
    {

        /// <summary>
        /// Always returns an empty page with zero counts and only echoes the requested pageSize.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            return new PageResult<List<PtypeInfo>>()
            {
                data = new List<PtypeInfo>(),
                pageCount = 0,
                rowCount = 0,
                pageSize = query.pageSize
            };

        }
        public override PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>> pageresult = new PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>>();

            // Locking on this instance makes concurrent calls on the same object read the files
            // one at a time.
            lock (this)
            {
                 
                var dbhelper = new TORVITORDataHelper(WebConfigHelper.GetappSettings(query.shopId.ToString(), "erpFilPath"));

                var productinfos = dbhelper.ClawsProduct();

               var data = GetResultSkuUnit( productinfos);
                pageresult.data = data;
                // pageSize and rowCount both equal the product count, so the whole list is one
                // page and the query's page index is not used.
                pageresult.pageSize = productinfos.Count;
                pageresult.rowCount = productinfos.Count;
            }
            return pageresult;

        }
        private List<Model.LANMENEX.ErpSkuUnitInfo> GetResultSkuUnit(List<TORVITORProduct> productinfos)
        {
            List<Model.LANMENEX.ErpSkuUnitInfo> skuunits = new List<Model.LANMENEX.ErpSkuUnitInfo>();
            foreach (var productinfo in productinfos)
            { 
                    // Each product maps to one record. Its code serves as both id and code, the
                    // rate is fixed at 1, and the ec fields are left blank.
                    skuunits.Add(new Model.LANMENEX.ErpSkuUnitInfo()
                    {
                        ecSkuCode = "",
                        ecSkuId = "",
                        ecSkuName = "",
                        skuCode = productinfo.PRODCODE,
                        skuName = productinfo.PRODNAME,
                        skuId =  productinfo.PRODCODE, 
                        skuUnitName =  productinfo.PRODUNIT,
                        skuUnitRate = 1 
                    }); 
            }
            return skuunits;
        }
         
    }
}
