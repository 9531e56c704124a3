/*
 * Loads a page of products not yet related to a shop, with prices, units and barcode, then
 * attaches sku attributes and sku details built from flavour data. The main query is paged through
 * IDataBase. Its ErpProductIDs then drive two unpaged follow-up queries, whose DataRows are
 * matched back to each product by prec. GetSkuAttrs builds the single 口味 attribute group from
 * those rows, and GetSkuInfo builds one detail per distinct flavour.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    class ProductSPHelper
    {
        /// <summary>
        /// 获取新增商品列表信息
        /// </summary>
        public static QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize, string sqlWhere)
        {
            // The Product instance is used only to translate MktPriceType and PriceType into the
            // PRTypeId values for the price subqueries.
            Product product = new Product { CurrentShopId = raldalinConfig.shopID };
            // CostPrice is fixed at -1.00 and Reason at '1'. Units come from Ordid 0, 1 and 2. The
            // anti-joins match Reason 1 in GetProductCanNot, and the caller's sqlWhere is appended
            // last.
            string sql = $@"select p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,[Standard] package,
                (SELECT top 1 BarCode FROM xw_PtypeBarCode where UnitID=0 and PTypeId=p.ptypeid) as barCode,-1.00 as CostPrice,
                (select top 1 price from xw_P_PtypePrice where PRTypeId='{product.PriceTypeTest[raldalinConfig.MktPriceType]}' AND UnitID=0 and Ptypeid=p.ptypeid) as mktPrice,
                (select top 1 price from xw_P_PtypePrice where PRTypeId='{product.PriceTypeTest[raldalinConfig.PriceType]}' AND UnitID=0 and Ptypeid=p.ptypeid) as Price,
                (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=0) as Unit,
                (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1) as bigunit1,
                (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1) as UnitRate1,
                (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2) as bigunit2,
                (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2) as UnitRate2,
                '1' as Reason
                from ptype p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.prec and qp.shopID={raldalinConfig.shopID}
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.prec and qpf.shopID={raldalinConfig.shopID} and qpf.state=1
                where p.deleted=0 and p.isStop=0 and p.psonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
               " + sqlWhere;
            int pagecount; int count = 0;
            db.PageSize = pageSize;
            db.AddSelect($"({ sql })y", "y.ErpProductID");
            var dt = db.GetResultToTable(pageIndex, out count, out pagecount);
            QueryListResult<RaldalinProductRelations> result = new QueryListResult<RaldalinProductRelations>
            {
                list = dt.ToEntitiyList<RaldalinProductRelations>(),
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
            // An empty page returns before the sku queries, so the `in (...)` lists below always
            // contain at least one id.
            if (result.list == null || !result.list.Any())
            {
                return result;
            }
            // Ids are joined unquoted. For example, 12 and 15 give "prec in (12,15)".
            List<string> erpProductIds = result.list.Select(i => i.ErpProductID).Distinct().ToList();
            // Products with KWManCode=0 get one placeholder flavour row: kwrec 0, kwusercode 0,
            // name '无口味'.
            string sqlKw = $@"select 
                                    prec,
                                    ptypeid,
                                    pusercode,
                                    pfullname,
                                    0 as kwtypeid,
                                    0 as kwusercode,
                                    '无口味' as kwfullname,
                                    0 as kwrec 
                                 from ptype 
                                 where KWManCode=0 and prec in ({string.Join(",", erpProductIds)})";
            DataTable dtKw = db.GetDataTable(sqlKw);
            if (dtKw != null && dtKw.Rows != null && dtKw.Rows.Count > 0)
            {
                #region 组装sku
                foreach (var pitem in result.list)
                {
                    // DataTable.Select filters the in-memory rows of this product only.
                    var rows = dtKw.Select($"prec='{pitem.ErpProductID}'");
                    if (rows != null && rows.Length > 0)
                    {
                        pitem.skuAttributes = GetSkuAttrs(rows);//商品sku
                        pitem.items = GetSkuInfo(pitem, rows);//商品sku详情
                    }
                }
                #endregion
            }
            // Real flavours come from kwdetail joined to kwtype. The left join attaches the
            // flavour's unit-0 barcode when one exists and keeps flavours that have none.
            string sqlWithKw = $@"select b.prec,b.ptypeid,b.pusercode,b.pfullname,c.kwtypeid,c.kwusercode,c.kwfullname,c.kwrec,d.BarCode as ErpKwBarCode
                        from kwdetail a
                        inner join ptype b  on a.Ptypeid = b.ptypeid
                        inner join kwtype c  on a.KWtypeid = c.kwtypeid
                        left join xw_PtypeBarCode d on d.PTypeId=b.ptypeid and d.kwtypeid=c.kwtypeid and d.UnitID=0
                        where b.prec in ({string.Join(",", erpProductIds)})";
            DataTable dtKwC = db.GetDataTable(sqlWithKw);
            if (dtKwC != null && dtKwC.Rows != null && dtKwC.Rows.Count > 0)
            {
                #region 组装sku
                // This pass runs after the placeholder pass. A product that has kwdetail rows ends
                // up with those flavours, which replace any placeholder sku set.
                foreach (var pitem in result.list)
                {
                    var rows = dtKwC.Select($"prec='{pitem.ErpProductID}'");
                    if (rows != null && rows.Length > 0)
                    {
                        pitem.skuAttributes = GetSkuAttrs(rows);//商品sku
                        pitem.items = GetSkuInfo(pitem, rows);//商品sku详情
                    }
                }
                #endregion
            }

            return result;
        }
        /// <summary>
        /// Returns one attribute group, 口味, whose values are deduplicated by kwrec, with the first
        /// row's name kept. For example, rows with kwrec 3, 3, 5 give two values. An empty or null
        /// array yields an empty list.
        /// </summary>
        public static List<RaldalinProductskuAttributes> GetSkuAttrs(DataRow[] rows)
        {
            var lstskuAttrs = new List<RaldalinProductskuAttributes>();
            if (rows == null || !rows.Any())
            {
                return lstskuAttrs;
            }
            //口味默认一组
            RaldalinProductskuAttributes skuAttr = new RaldalinProductskuAttributes
            {
                attrName = "口味",
                vals = new List<RaldalinProductskuAttributesVal>()
            };
            string kwrec = "";
            foreach (var row in rows)
            {
                kwrec = row["kwrec"].ToString();
                if (!skuAttr.vals.FindAll(x => x.valId == kwrec).Any())
                {
                    skuAttr.vals.Add(new RaldalinProductskuAttributesVal
                    {
                        valId = kwrec,
                        valName = row["kwfullname"].ToString(),
                    });
                }
            }
            lstskuAttrs.Add(skuAttr);
            return lstskuAttrs;
        }

        /// <summary>
        /// Builds one detail per flavour. The sku number is ErpProductNo + "-" + kwusercode and the
        /// name is ErpProductName + "[" + kwfullname + "]". For example, "A100" and "2" give
        /// "A100-2".
        /// </summary>
        public static List<RaldalinProductRelationsDetail> GetSkuInfo(RaldalinProductRelations pitem, DataRow[] rows)
        {
            var lstsku = new List<RaldalinProductRelationsDetail>();
            if (rows == null || !rows.Any())
            {
                return lstsku;
            }
            // Columns are checked because the row shapes differ. Only the kwdetail query supplies
            // ErpKwBarCode, and neither query in GetAddProduct selects EcShopSkuID, so from there
            // it stays null.
            var containsEcShopSkuID = rows[0].Table.Columns.Contains("EcShopSkuID");//是否包含菜品ID
            var containsErpKwBarCode = rows[0].Table.Columns.Contains("ErpKwBarCode");//是否包含口味条码
            foreach (var row in rows)
            {
                var kwtypeid = row["kwrec"].ToString();
                var kwcode = row["kwusercode"].ToString();
                var kwName = row["kwfullname"].ToString();
                var ecShopSkuID = containsEcShopSkuID ? row["EcShopSkuID"]?.ToString() : null;
                var sku = new RaldalinProductRelationsDetail
                {
                    ErpProductID = pitem.ErpProductID,
                    ErpProductNo = pitem.ErpProductNo,
                    ErpProductName = pitem.ErpProductName,
                    EcShopSkuNo = pitem.ErpProductNo + "-" + kwcode,
                    EcShopSkuName = pitem.ErpProductName + "[" + kwName + "]",
                    EcShopSkuID = ecShopSkuID,
                    ErpKwBarCode = containsErpKwBarCode ? row["ErpKwBarCode"].ToString() : null,
                    attr = new List<RaldalinProductDetailAttrs>()
                        {
                         new RaldalinProductDetailAttrs
                         {
                             attrName = "口味",
                             attrVal = kwName,
                             attrValCode = kwcode,
                             attrValId = kwtypeid,
                         }
                    }
                };
                // A detail is skipped when one with the same product and first attrValId is
                // already listed, so the first row for each flavour wins.
                if (!lstsku.Any() || !lstsku.FindAll(i => i.ErpProductID == sku.ErpProductID
                  && i.attr[0].attrValId == sku.attr[0].attrValId).Any())
                {
                    lstsku.Add(sku);
                }
            }
            return lstsku;
        }
    }
}
