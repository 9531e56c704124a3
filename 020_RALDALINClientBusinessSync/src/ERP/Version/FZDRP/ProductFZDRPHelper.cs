/*
 * Pages through ERP goods that have no product relation for the configured shop and no failure
 * record with state 1. It then attaches every color and size pair to each product on the page. The
 * first query is wrapped as a derived table and paged through the shared IDataBase. A second query
 * loads details only for the IDs on that page in a single call. Those details are then shared out
 * to their products in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;


namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP
{
    public class ProductFZDRPHelper
    {
        /// <summary>
        /// 获得未上传产品数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sqlPartWhere"></param>
        /// <returns></returns>
        public QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize, string sqlPartWhere = "")
        {
            // A goods row is skipped when another leaf goods row has the same GoodsCode. So
            // duplicated codes drop out entirely: goods 5 and 7 both coded A01 each find the
            // other, and neither is returned.
            string whereStr = @" and not EXISTS( select GoodsCode from Goods where  SonNum=0 and GoodsCode=p.GoodsCode and goodsId!=p.GoodsId )";

            // The text is appended directly after the built-in condition, so it must start with
            // its own connector such as "and".
            if (!string.IsNullOrWhiteSpace(sqlPartWhere))
            {
                whereStr += sqlPartWhere;
            }

            // shopID fills both {0} and {1}, and whereStr fills {2}. The prices are fixed at
            // -1.00. STUFF with FOR XML PATH joins the SKU IDs and strips the leading comma, so
            // IDs 3 and 8 become ",3,8" and then "3,8". With no SKU rows the column is NULL.
            // BrandName comes from the trait whose type is named '品牌'.
            string sql = string.Format(@"select
                p.GoodsId as ErpProductID,p.GoodsCode as ErpProductNo,p.GoodsName as ErpProductName,p.barCode as barCode,
                -1.00 as Price,
                -1.00 as CostPrice,
			    -1.00 as mktPrice,
			     pu.UnitName as unit,
                STUFF((select ','+CONVERT(varchar(50),t.SKUId) FROM GoodsSKU1 t where t.GoodsId=p.goodsId FOR XML PATH('')),1,1,'') as ErpColorIds,
                STUFF((select ','+CONVERT(varchar(50),t.SKUId) FROM GoodsSKU2 t where t.GoodsId=p.goodsId FOR XML PATH('')),1,1,'') as ErpSizeIds,
                s.SplCode as SupplierCode,s.SplName as SupplierName,p.validday as ValidityDay,
                (select c.Trait from GoodsTrait a inner join GoodsTraitType b on a.TraitTypeId=b.TraitTypeId and b.TraitTypeName='品牌' inner join GoodsTraitItem c on a.TraitId=c.TraitId and b.TraitTypeId=c.TraitTypeId where a.GoodsId=p.GoodsId) as BrandName,
                  CONVERT(int,p.IfBatch) as IsEnableBatch,CONVERT(int,IfSerial) as IsEnableSerial,p.spec as package,
                p.UpdateTag as ProductUpdateTime,p.Remark as remark,
                '1' as Reason
                from Goods p 
				left join GoodsUnit pu on p.UnitNo=pu.UnitNo
                left join Supplier s on s.SplId=p.DftSplNo
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsId and qp.shopID={0}
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsId and qpf.shopID={1} and qpf.state=1
                where 
				p.SonNum=0 and p.GoodsId<>0 
				and qp.ErpProductID is NULL  
				and qpf.ErpProductID is null
                and p.Stt=1
                {2} ", raldalinConfig.shopID, raldalinConfig.shopID, whereStr);

            int rowcount = 0;
            int pagecount = 0;
            db.PageSize = pageSize;

            // Wrapping the full query as derived table y lets the pager treat it as a single
            // source.
            db.AddSelect("(" + sql + ") y", "y.ErpProductID");

            DataTable dt = db.GetResultToTable(pageIndex, out rowcount, out pagecount);

            QueryListResult<RaldalinProductRelations> model = new QueryListResult<RaldalinProductRelations>();
            model.list = dt.ToEntitiyList<RaldalinProductRelations>();
            model.count = rowcount;
            model.pagecount = pagecount;
            model.pageindex = pageIndex;
            model.pagesize = pageSize;

            // The early return on an empty page keeps the IN lists below from being empty.
            if (model.list == null || !model.list.Any())
            {
                return model;
            }

            string erpProductIds = model.list.Select(x => x.ErpProductID).ToList().ToJoinSqlString();

            // Joining the color rows to the size rows of the same goods yields every pair. For
            // example, 2 colors and 3 sizes give 6 detail rows, each numbered
            // GoodsCode-colorCode-sizeCode. Because b.GoodsId is also filtered here, goods with
            // colors but no size rows get no details.
            string sql2 = @"
                            select 
                            a.Goodsid as ErpProductID,
                            (g.GoodsName+'['+a1.SKUName+','+b1.SKUName+']') as EcShopSkuName,
                            g.GoodsCode+'-'+a1.SKCode+'-'+b1.SKCode as EcShopSkuNo,
                            a1.SKUId as ErpColorId,
                            a1.SKCode as ErpColorCode,
                            a1.SKUName as ErpColorName,
                            b1.SKUId as ErpSizeId,
                             b1.SKCode as ErpSizeCode,
                            b1.SKUName as ErpSizeName
                            from GoodsSKU1 a
                            left join GoodsSKU2 b on a.GoodsId=b.GoodsId
                            left join SKU1 a1 on a.SKUId=a1.SKUId
                            LEFT join SKU2  b1 on b.SKUId=b1.SKUId
                            left join Goods g on a.GoodsId=g.GoodsId
                            where a.GoodsId in (" + erpProductIds + ") and b.GoodsId in (" + erpProductIds + ")\r\n                            ";
            List<RaldalinProductRelationsDetail> items = db.GetEntityList<RaldalinProductRelationsDetail>(sql2);

            foreach (RaldalinProductRelations product in model.list)
            {
                // FindAll gives each product its own list, which is empty when no pair matched its
                // ErpProductID.
                product.items = items.FindAll(x => x.ErpProductID == product.ErpProductID);
            }

            return model;
        }

    }
}
