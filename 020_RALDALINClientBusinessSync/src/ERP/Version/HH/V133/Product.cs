/*
 * Product lookups for the V133 version, overriding three queries of the V132 Product. A SKU lookup
 * sends one batched SQL call that returns two tables: mapped products with their tax and base-unit
 * barcode, and the units of those products with retail price and per-unit barcode. Barcodes are
 * loaded 50 products at a time, and SetBarCodes copies the matching rows onto each item's unit
 * lists. ToQuotedSqlList builds every IN list, and the paged default-warehouse query depends on
 * the parameter, select and page size being set on db before it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V132;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V132.Product
    {
        /// <summary>
        /// 通过商品skuid查找商品信息
        /// </summary>
        /// <returns></returns>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            int shopId = queryParam.shopID;
            List<string> skuIds = queryParam.skuIds;

            // A null or empty SKU list returns null rather than an empty PtypeQuery, so callers
            // must check for null; this also keeps ToQuotedSqlList from ever producing an empty IN
            // ().
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            string skuId = ToQuotedSqlList(skuIds);
            //兼容3.4之前没有订货属性
            string pgManCode = " 0 as pgManCode,";
            // When ptype has no pgmancode column, the select uses a constant 0 instead, so both
            // schemas yield a pgManCode column and the first table keeps the same shape.
            bool nCanOrder = db.GetBoolean(@"SELECT 1 FROM sysCOLUMNs WHERE id =object_id('ptype') and name = 'pgmancode'");
            if (nCanOrder)
            {
                pgManCode = " a.pgManCode,";
            }
            // Placeholders {1}, {2}, {4} and {5} all take shopId, and {3} and {6} take the SKU
            // list. The WHERE repeats the join condition, so products with no mapping for this
            // shop drop out as they would with an inner join. tax is DefaultTax when it is above
            // 0; zero, null or negative falls back to the first non-empty SysDefTax, or 0 if there
            // is none. For example, DefaultTax 13 gives 13, and DefaultTax 0 with SysDefTax 9
            // gives 9.
            string sql1 = string.Format(@"
            select a.ptypeid,a.prec,a.pfullname,b.EcShopSkuID,b.EcShopProductID,a.PjobManCode,a.costMode,{0}
            (SELECT top 1 BarCode FROM xw_PtypeBarCode where UnitID=0 and PTypeId=a.ptypeid) as barCode,

            (case 
            when a.DefaultTax>0 then a.DefaultTax
            when a.DefaultTax=0 then ISNULL((select top 1 SubValue from sysdata where SubName='SysDefTax' and SubValue!=''),0)
            when a.DefaultTax IS NULL  then ISNULL((select top 1 SubValue from sysdata where SubName='SysDefTax' and SubValue!=''),0)
            else ISNULL((select top 1 SubValue from sysdata where SubName='SysDefTax' and SubValue!=''),0) end ) as tax

           from 
            ptype a
            left JOIN RaldalinProductRelations b on a.prec=b.ErpProductID and b.shopID='{1}'
            where a.prec=b.ErpProductID and b.shopID='{2}' and b.EcShopSkuID in ({3});
            
           SELECT xwp.Unit1, xwp.URate,xwp.Ordid,xwp.IsBase,xwp.PTypeId,isnull(b.price,0) as RetailPrice,
            (SELECT top 1 BarCode FROM xw_PtypeBarCode where UnitID=xwp.OrdId and PTypeId=xwp.ptypeid) as barCode
           FROM xw_PtypeUnit xwp
           left join  xw_P_PtypePrice b on xwp.ptypeid=b.ptypeid and xwp.OrdId=b.UnitId and b.PRtypeid='0001'
           where xwp.PTypeId in (
	            select a.ptypeid from ptype a
	            left JOIN RaldalinProductRelations b on a.prec=b.ErpProductID and b.shopID='{4}'
	            where a.prec=b.ErpProductID and b.shopID='{5}' and b.EcShopSkuID in ({6})
            );", pgManCode, shopId, shopId, skuId, shopId, shopId, skuId);


            // Table 0 holds the products, with the barcode of unit 0; table 1 holds the units,
            // each with its own barcode and the price row of type '0001' (0 when that row is
            // missing).
            DataSet ds = db.GetDataSet(sql1);


            DataTable ptype = ds.Tables[0];
            DataTable ptypeUnits = ds.Tables[1];       

            return new PtypeQuery { ptype = ptype,ptypeUnits= ptypeUnits };
        }
        /// <summary>
        /// 获取商品的多条码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetMultipleBarCodes(IDataBase db, List<RaldalinProductRelations> list)
        {
            // Null or empty input is returned as it is; otherwise the result is a new list holding
            // the same item objects.
            if (list == null || list.Count == 0)
            {
                return list;
            }

            var allData = new List<RaldalinProductRelations>();

            // skip is a 1-based batch number covering items (skip-1)*50 onward. For example, 120
            // items give batches of 50, 50 and 20, and the fourth pass gets nothing and ends the
            // loop.
            var skip = 1;
            const int take = 50;

            var barCodesTable = new DataTable();
            var table = new DataTable();

            var erpProductList = list;

            while (true)
            {
                var productList = erpProductList.Skip((skip - 1) * take).Take(take).ToList();

                if (productList == null || !productList.Any())
                {
                    break;
                }

                // ERPType is used as the PTypeId. The unit name Unit1 is joined in because
                // SetBarCodes matches units by name, not by ordinal.
                var cmd = "select a.*,b.Unit1 from xw_PtypeBarCode a inner join xw_PtypeUnit b on a.UnitID=b.Ordid and a.PTypeId=b.PTypeId where a.PTypeId in (" + ToQuotedSqlList(productList.Select(x => x.ERPType).ToList()) + ")";

                barCodesTable = db.GetDataTable(cmd);
                if (barCodesTable != null && barCodesTable.Rows.Count > 0)
                {
                    SetBarCodes(productList, barCodesTable);
                }

                // The same objects are added, so the caller's items are updated in place as well
                // as being returned.
                allData.AddRange(productList);

                skip++;
            }

            return allData;
        }

        /// <summary>
        /// Quotes each value, doubling embedded quotes and turning null into an empty string: A1,
        /// O'B and null give 'A1','O''B',''.
        /// </summary>
        private static string ToQuotedSqlList(IEnumerable<string> values)
        {
            return string.Join(",", values.Select(v => "'" + (v ?? string.Empty).Replace("'", "''") + "'").ToArray());
        }

        /// <summary>
        /// For each item, filters the batch's rows by product and unit name and copies the BarCode
        /// of every match: unit fills barCodeList, and bigUnit1 to bigUnit3 fill bigBarCode1List to
        /// bigBarCode3List. A list is replaced only when rows match, so an item with no match keeps
        /// its old list, and a null or empty big unit is not looked up at all.
        /// </summary>
        private static void SetBarCodes(List<RaldalinProductRelations> list, DataTable barCodesTable)
        {
            foreach(var item in list)
            {
                var barCodes = barCodesTable.Select("PTypeId='" + item.ERPType + "' and Unit1='" + item.unit + "'");
                if (barCodes != null && barCodes.Length > 0)
                {
                    item.barCodeList = new List<BarCodeList>();
                    foreach (var barCode in barCodes)
                    {
                        item.barCodeList.Add(new BarCodeList { barCode = barCode["BarCode"].ToString() });
                    }
                }
                if (!item.bigUnit1.IsNullOrEmpty())
                {
                    barCodes = barCodesTable.Select("PTypeId='" + item.ERPType + "' and Unit1='" + item.bigUnit1 + "'");
                    if (barCodes != null && barCodes.Length > 0)
                    {
                        item.bigBarCode1List = new List<BarCodeList>();
                        foreach (var barCode in barCodes)
                        {
                            item.bigBarCode1List.Add(new BarCodeList { barCode = barCode["BarCode"].ToString() });
                        }
                    }
                }
                if (!item.bigUnit2.IsNullOrEmpty())
                {
                    barCodes = barCodesTable.Select("PTypeId='" + item.ERPType + " ' and Unit1='" + item.bigUnit2 + "'");
                    if (barCodes != null && barCodes.Length > 0)
                    {
                        item.bigBarCode2List = new List<BarCodeList>();
                        foreach (var barCode in barCodes)
                        {
                            item.bigBarCode2List.Add(new BarCodeList {  barCode = barCode["BarCode"].ToString() });
                        }
                    }
                }
                if (!item.bigUnit3.IsNullOrEmpty())
                {
                    barCodes = barCodesTable.Select("PTypeId='" + item.ERPType + " ' and Unit1='" + item.bigUnit3 + "'");
                    if (barCodes != null && barCodes.Length > 0)
                    {
                        item.bigBarCode3List = new List<BarCodeList>();
                        foreach (var barCode in barCodes)
                        {
                            item.bigBarCode3List.Add(new BarCodeList { barCode = barCode["BarCode"].ToString() });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pages through products paired with their default warehouse, limited to those where both
        /// the product and that warehouse are mapped for the shop.
        /// </summary>
        public override PageResult<List<RaldalinProductDefDefStorageLog>> GetProductDefStorageID(IDataBase db, QueryPageParam param)
        {
            // Only a negative shopId is rejected; 0 passes.
            if (param == null || param.shopId < 0)
            {
                throw new BusinessException("参数不能为空", -1);
            }
            // The inner joins drop any product whose default warehouse is not in Stock, or that
            // lacks either mapping; @shopId is bound once and used by both relation joins.
            var sql = @"select 
	                            qp.shopID,
	                            qp.EcShopProductID,
	                            qp.EcShopSkuID,
	                            qp.EcShopSkuNo,
	                            qp.EcShopSkuName,
	                            qs.EcShopStorageID,
	                            qs.EcShopStorageNo,
	                            qs.EcShopStorageName,
	                            p.prec as ErpProductId,
	                            p.pusercode as ErpProductNo,
	                            p.pfullname as ErpProductName,
	                            s.krec as ErpStorageID,
	                            s.kusercode as ErpStorageNo,
	                            s.kfullname as ErpStorageName
                            from ptype p
                            inner join Stock s on p.DefKtypeID=s.ktypeid
                            inner join RaldalinProductRelations qp on p.prec=qp.ErpProductID and qp.shopID=@shopId
                            inner join RaldalinStorageRelations qs on s.krec=qs.ErpStorageID and qs.shopID=@shopId
                            ";
            // db keeps the parameter, the select and the page size between calls, so all three
            // must be set before GetResultToList reads the page.
            db.AddInParam("shopId", param.shopId);
            db.AddSelect("(" + sql + ") y","y.ErpProductId");
            db.PageSize = param.pageSize;
            int totalCount = 0;
            int pageCount = 0;
            List<RaldalinProductDefDefStorageLog> ptypeInfoList = db.GetResultToList<RaldalinProductDefDefStorageLog>(param.pageIndex, out totalCount, out pageCount);
            var p = new PageResult<List<RaldalinProductDefDefStorageLog>>();
            p.pageSize = param.pageSize;
            p.data = ptypeInfoList;
            p.pageCount = pageCount;
            p.rowCount = totalCount;
            return p;
        }
    }
}
