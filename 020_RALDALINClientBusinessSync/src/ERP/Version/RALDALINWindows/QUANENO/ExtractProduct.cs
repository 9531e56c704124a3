/*
 * Turns product rows from the shop's newest XML export into SKU-unit records for the sync layer,
 * and answers the type-list request with an empty page. GetPageUnitSkuList reads every product
 * through QUANENODataHelper.ClawsProduct, using only the query's shopId, and returns them all as a
 * single page. GetResultSkuUnit fills the ERP-side fields from each row and leaves the e-commerce
 * fields empty.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using System.Data.OleDb;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUANENO
{
    /// <summary>
    /// 商品信息
    /// </summary>
    public class ExtractProduct : Base.ExtractProduct
    {
        /// <summary>
        /// 获取类型列表分页
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="query">查询对象</param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // No type data is read, so the page is always empty; pageSize echoes the request so
            // callers still see the size they asked for.
            return new PageResult<List<PtypeInfo>>
            {
                data = new List<PtypeInfo>(),
                pageCount = 0,
                rowCount = 0,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// 商品分页获取
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="query">查询对象</param>
        /// <returns>返回商品分页列表</returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            PageResult<List<ErpSkuUnitInfo>> dataSource = new PageResult<List<ErpSkuUnitInfo>>();

            // Serializes calls on this instance; GetData inside the helper also takes its own
            // static lock.
            lock (this)
            {
                var list = QUANENODataHelper.ClawsProduct(query.shopId);

                dataSource.data = GetResultSkuUnit(list);
                // pageSize is set to the row count so the whole list reads as one page, e.g. 250
                // products give pageSize 250 and rowCount 250; pageCount keeps its default.
                dataSource.pageSize = list.Count;
                dataSource.rowCount = list.Count;
            }

            return dataSource;
        }

        /// <summary>
        /// 商品数据合并
        /// </summary>
        /// <param name="productinfos"></param>
        /// <returns></returns>
        private List<ErpSkuUnitInfo> GetResultSkuUnit(List<QUANENODataTableRow> productinfos)
        {
            List<ErpSkuUnitInfo> resultdata = new List<ErpSkuUnitInfo>();
            foreach (var temp in productinfos)
            {
                // skuId and skuCode both take PRODCODE, and skuUnitRate is fixed at 1, so each row
                // stands for one unit with no conversion.
                resultdata.Add(new ErpSkuUnitInfo()
                {
                    ecSkuCode = "",
                    ecSkuId = "",
                    ecSkuName = "",
                    barCode = temp.PRODBARCODE,
                    skuCode = temp.PRODCODE,
                    skuName = temp.PRODNAME,
                    skuId = temp.PRODCODE,
                    skuUnitName = temp.PRODUNIT,
                    skuUnitRate = 1
                });
            }
            return resultdata;
        }
    }
}
