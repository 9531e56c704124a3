/*
 * Supplies product data for this source. The product-type listing always comes back empty, while
 * the SKU-unit listing reads every product from the file at the shop's erpFilPath and maps each
 * row to one SKU with a unit rate of 1.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRALEVIA
{
    public class ExtractProduct : Base.ExtractProduct
    {
        /// <summary>
        /// Touches neither db nor any data source; the returned page keeps only the requested page
        /// size.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            PageResult<List<PtypeInfo>> page = new PageResult<List<PtypeInfo>>()
            {
                data = new List<PtypeInfo>(),
                pageCount = 0,
                rowCount = 0,
                pageSize = query.pageSize
            };

            return page;
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            PageResult<List<ErpSkuUnitInfo>> page = new PageResult<List<ErpSkuUnitInfo>>();
            // Locking the instance makes concurrent calls on the same object run one at a time
            // while the source is read.
            lock (this)
            {
                

                var sqlitepath = WebConfigHelper.GetappSettings(query.shopId.ToString(), "erpFilPath");
                //根据不通的对接来源做不同的业务梳理.
                BRALEVIADataHelper helper = new BRALEVIADataHelper(sqlitepath);
                // The whole product list is fetched and returned as one page. The query's page
                // index is not read, so page size and row count both equal the number of products.
                var productinfos= helper.ClawsProduct();
                page.data = GetResultSkuUnit(productinfos);
                page.pageSize = productinfos.Count;
                page.rowCount = productinfos.Count;
            }
            return page;
        }

        private List<ErpSkuUnitInfo> GetResultSkuUnit(    List<BRALEVIADataTableRow> productinfos)
        {

            var data = new List<ErpSkuUnitInfo>();
            foreach(var item in productinfos)
            {
                // The product code serves as both SKU id and SKU code, and the ec fields stay
                // empty.
                data.Add(new ErpSkuUnitInfo()
                {
                    
                     ecSkuCode ="",
                                ecSkuId = "",
                                ecSkuName = "",

                                barCode = item.PRODBARCODE,
                                skuCode = item.PRODCODE,
                                skuName = item.PRODNAME,
                                skuId = item.PRODCODE,
                                skuUnitName =item.PRODUNIT,
                                skuUnitRate = 1

                });
            }

            return data;
        }
    }
}
