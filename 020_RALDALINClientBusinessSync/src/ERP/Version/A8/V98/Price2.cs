/*
 * Maps the V98 Price queries onto the page-result signatures of the A8 base Price2. Both methods
 * read the ProductQuery_2 setting to choose between the branch and general queries of this
 * namespace's Price. Both also force default-unit pricing, one through dicWhere and the other
 * through QueryPreSalePriceParam.IsDefaultUnit.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{

    public class Price2 : ERP.Version.A8.Base.Price2
    {
        /// <summary>
        /// param.dicWhere must be non-null because IsDefaultUnit is written into the caller's
        /// dictionary, and cfg must be non-null because shopID is read from it unchecked. The
        /// source-specific query's page is returned after the optional cost-price pass.
        /// </summary>
        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            string PriceSourseEnumStr = cfg?.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ProductQuery_2.ToString())?.KeyValue;
            param.cfg = cfg;
            param.shopId = cfg.shopID;
            param.dicWhere["IsDefaultUnit"] = "1";
            PageResult<List<RaldalinProductRelations>> result;
            // One Price instance runs both the query and the cost-price pass over the same result
            // rows.
            Price price = new Price();
            var priceSourseEnum = PriceSourseEnumStr.ToEnum<PriceSourseEnum>();
            if (priceSourseEnum == PriceSourseEnum.FromBranch)
            {
                result = price.GetUnProductPriceByBranch(db, param);
            }
            else
            {
                result = price.GetUnProductPrice(db, param);
            }
            if (price.IsSelectAverageCostType(cfg))
            {
                price.SetProductCostPrice(db, cfg, result.data);
            }
            return result;
        }


        /// <summary>
        /// 获取预售的商品的价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryUnSyncPreSalePriceParam param)
        {
            // Returns null, not an empty page, when the shop has no price mappings; otherwise the
            // mappings go into the parameter object.
            RaldalinDal qdal = new RaldalinDal();
            List<RaldalinPriceRelations> raldalinPriceRelationsList = qdal.GetPriceRelations(db, cfg.shopID);
            if (raldalinPriceRelationsList == null || raldalinPriceRelationsList.Count <= 0)
                return null;
            string PriceSourseEnumStr = cfg?.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ProductQuery_2.ToString())?.KeyValue;
            PriceSourseEnum PriceSourseEnumV = PriceSourseEnumStr.ToEnum<PriceSourseEnum>();

            DataTable resultTable;
            QueryPreSalePriceParam preSalePriceParam = new QueryPreSalePriceParam
            {
                cfg = cfg,
                RaldalinPriceRelations = raldalinPriceRelationsList,
                ErpProductNo = param.ErpProductNo,
                ErpProductName = param.ErpProductName,
                PageIndex = param.pageIndex,
                PageSize = param.pageSize,
                shopId = cfg.shopID,
                IsDefaultUnit=1,
            };
            // rowCount is filled by the procedure call through the out parameter and copied into
            // the returned page.
            int rowCount = 0;
            if (PriceSourseEnumV == PriceSourseEnum.FromBranch)
            {
                resultTable = new Price().GetUnPreSalePriceByBranch(db, preSalePriceParam, out rowCount);
            }
            else
            {
                resultTable = new Price().GetUnPreSalePrice(db, preSalePriceParam, out rowCount);
            }
            return new PageResult<DataTable>
            {
                rowCount = rowCount,
                pageCount = preSalePriceParam.PageCount,
                data = resultTable
            };
        }
    }
}
