/*
 * Builds paged lists of ERP goods that a shop can still add, and expands each of them into per-SKU
 * detail rows. Each listing method formats a product query using price-type ids from the cached
 * PriceTypeTest map. It wraps that query as a derived table for the paged IDataBase fetch, copies
 * the paging figures into a QueryListResult, and returns early when the page is empty. Goods whose
 * size and colour id lists are both "1" or both "0" get a single detail row. Other goods load
 * their Size and Color rows and go through the size-led or colour-led builders, which share one
 * running SKU counter. The supermarket variant also adds brand, factory and per-SKU barcodes, read
 * in two batch queries for the whole page.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ
{
    /// <summary>
    /// Its only fields are the cached singleton and the cached price-type map, so calls keep no
    /// per-call state on the instance.
    /// </summary>
    public class ProductFZHelper
    {
        private static ProductFZHelper _instance;

        /// <summary>
        /// The instance is created on first read and the same object is returned on every later
        /// read.
        /// </summary>
        public static ProductFZHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProductFZHelper();
                }
                return _instance;
            }
        }
        private Dictionary<int, string> _PriceTypeTest;
        /// <summary>
        /// Maps a configured price type number to the PriceTypeid value that is written into the
        /// price subqueries. The map is built once from S_II_topPlus88.Product on first read and
        /// then cached on this instance.
        /// </summary>
        public Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest == null)
                {
                    _PriceTypeTest = new S_II_topPlus88.Product().PriceTypeTest;
                }
                return _PriceTypeTest;
            }
        }
        /// <summary>
        /// 获取可以添加商品的商品列表
        /// </summary>
        public QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize, string sqlWhere)
        {
            // Lists leaf goods (sonnum=0) that are not deleted, not stopped and have typeflag 0.
            // It leaves out goods already linked to the shop and goods recorded as failed for it
            // with state 1. Price and mktPrice come from PtypePrice for the two configured price
            // types and default to 0 when no row exists. The dictionary indexer throws
            // KeyNotFoundException if a configured type is missing from PriceTypeTest. sqlWhere is
            // appended as it stands after the other conditions, so a non-empty filter must begin
            // with a connector such as "and".
            string productSql = string.Format(@"select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.barCode as barCode,
                isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{0}'),0) as Price,
                isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{1}'),0) as mktPrice,
                -1.00 as CostPrice,p.unit1 as unit,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1,
                p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,'1' as Reason
                from ptype p 
                where p.deleted=0 and p.sonnum=0 and p.stop=0 and p.typeflag=0
                and NOT EXISTS(select ID from RaldalinProductFail qpf where qpf.ErpProductID=p.rec and qpf.shopID={2} and qpf.state=1)
                and NOT EXISTS(select ID from RaldalinProductRelations qp where qp.ErpProductID=p.rec and qp.shopID={3})
               {4}", PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType], raldalinConfig.shopID, raldalinConfig.shopID, sqlWhere);

            //查找出可以添加的商品
            int dataRowCount = 0;
            int pageCount = 0;

            db.PageSize = pageSize;
            // Wrapping the query as derived table y lets the paged select treat the whole filtered
            // list as one source, with y.ErpProductID handed to AddSelect alongside it.
            db.AddSelect("(" + productSql + ") y", "y.ErpProductID");

            //获取结果
            var result = db.GetResultToTable(pageIndex, out dataRowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();

            var response = new QueryListResult<RaldalinProductRelations>();
            response.list = result;
            response.count = dataRowCount;
            response.pagecount = pageCount;
            response.pageindex = pageIndex;
            response.pagesize = pageSize;

            // An empty page returns here with its paging figures and skips the colour and size
            // lookups.
            if (response.list == null || response.list.Any() != true) return response;


            //查询商品颜色级尺寸
            response.list = GetColorAndSize(db, response.list);
            return response;
        }

        /// <summary>
        /// 获取商品(颜色，尺寸)
        /// </summary>
        private List<RaldalinProductRelations> GetColorAndSize(IDataBase db, List<RaldalinProductRelations> productList)
        {
            // Products are filled in place and the same list is returned. A null or empty list
            // comes back unchanged.
            if (productList == null || productList.Count == 0) return productList;
            foreach (var product in productList)
            {
                // Both id lists equal to "1", or both equal to "0", mark goods with no colour or
                // size. These get one row that uses the product's own number and name, an empty
                // SKU id, and size and colour ids parsed from those lists.
                var items = new List<RaldalinProductRelationsDetail>();
                //无颜色无尺寸
                if ((product.ErpSizeIds == "1" && product.ErpColorIds == "1") || (product.ErpSizeIds == "0" && product.ErpColorIds == "0"))
                {
                    var item = new RaldalinProductRelationsDetail()
                    {
                        ErpProductID = product.ErpProductID,
                        EcShopSkuID = "",
                        EcShopSkuNo = product.ErpProductNo,
                        EcShopSkuName = product.ErpProductName,
                        ErpSizeId = product.ErpSizeIds.ToInt32IfNull(0),
                        ErpSizeCode = "",
                        ErpSizeName = "",
                        ErpColorId = product.ErpColorIds.ToInt32IfNull(0),
                        ErpColorCode = "",
                        ErpColorName = "",
                    };
                    items.Add(item);
                }

                //有尺寸或颜色
                if ((product.ErpSizeIds == "1" && product.ErpColorIds == "1") || (product.ErpSizeIds == "0" && product.ErpColorIds == "0"))
                {
                    // This repeats the check above, so only the simple goods take the single ready
                    // row. Every other product builds its rows from the sizes and colours it looks
                    // up.
                    product.items = items;
                }
                else
                {
                    var colorList = new List<Color>();
                    var SizeList = new List<Size>();
                    var sizesql = "select SizeID,barcode as SizeCode,name as SizeName from size where sizeid in ({0})";
                    var colorSql = "select ColorID,barcode as ColorCode,name as ColorName from Color where ColorID in ({0})";

                    // A list equal to "1" skips its lookup and leaves an empty list. Any other
                    // value, including "0" when the other list is not "0", is filtered and queried
                    // with IN. For example, sizes "3,5" with colours "1" load sizes 3 and 5 and no
                    // colours.
                    if (product.ErpSizeIds != "1") SizeList = db.GetEntityList<Size>(string.Format(sizesql, ToSafeIdList(product.ErpSizeIds)));
                    if (product.ErpColorIds != "1") colorList = db.GetEntityList<Color>(string.Format(colorSql, ToSafeIdList(product.ErpColorIds)));

                    //重组商品列表
                    var item = new RaldalinProductRelationsDetail();
                    // i numbers this product's SKUs from 1 and is passed by ref, so whichever
                    // builder runs carries one continuous sequence.
                    int i = 1;
                    //查询尺寸
                    if (SizeList != null && SizeList.Count > 0)
                    {
                        // When sizes are found they lead and colours multiply them. Otherwise
                        // colours alone are used, and a product with neither found ends up with an
                        // empty items list.
                        GetProductItemBySizeList(product, items, colorList, SizeList, ref item, ref i);
                    }
                    else
                    {
                        GetProductItemByColorList(product, items, colorList, ref item, ref i);
                    }
                    product.items = items;
                }
            }
            return productList;
        }

        /// <summary>
        /// 过滤ID列表，只保留数字、逗号、负号及空白
        /// </summary>
        private static string ToSafeIdList(string ids)
        {
            // Null or empty input passes through unchanged. Otherwise every character other than a
            // digit, comma, minus or whitespace is dropped before the list goes inside IN (...);
            // for example "3, 5);x" becomes "3, 5". Input with no allowed characters becomes an
            // empty string.
            if (string.IsNullOrEmpty(ids)) return ids;
            return new string(ids.Where(ch => (ch >= '0' && ch <= '9') || ch == ',' || ch == '-' || char.IsWhiteSpace(ch)).ToArray());
        }

        /// <summary>
        /// Appends rows to items rather than returning them. On return, item refers to the last row
        /// added and i holds the next unused number. With colours present it builds one row per
        /// size-colour pair, size-major: 2 sizes and 3 colours give 6 rows numbered 1 to 6. For
        /// product P1, size code 01 and colour code R, the first row's SKU number is "P1-01-R-1".
        /// Without colours it builds one row per size.
        /// </summary>
        public void GetProductItemBySizeList(RaldalinProductRelations product, List<RaldalinProductRelationsDetail> items, List<Color> colorList, List<Size> SizeList, ref RaldalinProductRelationsDetail item, ref int i)
        {
            foreach (var size in SizeList)
            {
                if (colorList != null && colorList.Count > 0)
                {
                    foreach (Color colorInfo in colorList)
                    {
                        item = new RaldalinProductRelationsDetail();
                        item.ErpProductID = product.ErpProductID;
                        item.EcShopSkuID = i.ToString();
                        // Ending with i keeps each SKU number unique within the product even when
                        // size or colour codes repeat.
                        item.EcShopSkuNo = product.ErpProductNo + "-" + size.SizeCode + "-" + colorInfo.ColorCode + "-" + i.ToString();
                        item.EcShopSkuName = product.ErpProductName + "[" + size.SizeName + "," + colorInfo.ColorName + "]";
                        item.ErpSizeId = size.SizeID;
                        item.ErpSizeCode = size.SizeCode;
                        item.ErpSizeName = size.SizeName;

                        item.ErpColorId = colorInfo.ColorID;
                        item.ErpColorCode = colorInfo.ColorCode;
                        item.ErpColorName = colorInfo.ColorName;
                        items.Add(item);
                        i++;
                    }
                }
                else
                {
                    item = new RaldalinProductRelationsDetail();
                    item.ErpProductID = product.ErpProductID;
                    item.EcShopSkuID = i.ToString();
                    item.EcShopSkuNo = product.ErpProductNo + "-" + size.SizeCode + "-" + i.ToString();
                    item.EcShopSkuName = product.ErpProductName + "[" + size.SizeName + "]";
                    item.ErpSizeId = size.SizeID;
                    item.ErpSizeCode = size.SizeCode;
                    item.ErpSizeName = size.SizeName;
                    // No colour row exists in this branch, so the colour id comes from the
                    // product's own colour list through ToInt32IfNull, with 0 as the fallback.
                    item.ErpColorId = product.ErpColorIds.ToInt32IfNull(0);
                    items.Add(item);
                    i++;
                }
            }
        }

        /// <summary>
        /// Called only when no sizes were found. It adds one row per colour and takes the size id
        /// from the product's size list. When the colour list is null or empty it adds nothing and
        /// leaves items unchanged.
        /// </summary>
        public void GetProductItemByColorList(RaldalinProductRelations product, List<RaldalinProductRelationsDetail> items, List<Color> colorList, ref RaldalinProductRelationsDetail item, ref int i)
        {
            if (colorList != null && colorList.Count > 0)
            {
                foreach (var color in colorList)
                {
                    item = new RaldalinProductRelationsDetail();
                    item.ErpProductID = product.ErpProductID;
                    item.EcShopSkuID = i.ToString();
                    item.EcShopSkuNo = product.ErpProductNo + "-" + color.ColorCode + "-" + i.ToString();
                    item.EcShopSkuName = product.ErpProductName + "[" + color.ColorName + "]";
                    item.ErpColorId = color.ColorID;
                    item.ErpColorCode = color.ColorCode;
                    item.ErpColorName = color.ColorName;
                    item.ErpSizeId = product.ErpSizeIds.ToInt32IfNull(0);
                    items.Add(item);
                    i++;
                }
            }
        }

        /// <summary>
        /// 获取可以添加商品的商品列表 福州超市
        /// </summary>
        public QueryListResult<RaldalinProductRelations> GetAddProductFzCS(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize, string sqlWhere)
        {
            // Uses the same exclusions as GetAddProduct but without the typeflag filter. It also
            // returns the type id as ERPType, the package and model fields, and the parent
            // category name (parent ptype with leveal above 0). It adds the update tag and the
            // supplier from Btype via btypeid1, and the left join keeps goods that have no
            // supplier. A price type missing from PriceTypeTest falls back to the entry for key 0.
            string productSql = string.Format(@"select p.TypeID as ERPType, p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.barCode as barCode,
                isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{0}'),0) as Price,
                isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{1}'),0) as mktPrice,
                -1.00 as CostPrice,p.unit1 as unit,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1,
                p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,Standard as package,Type as modelType,(select fullname from ptype where TypeID=p.ParId and leveal>0) as ErpCategoryName,p.UpdateTag as ProductUpdateTime,b.UserCode as SupplierCode,b.FullName as SupplierName,'1' as Reason
                from ptype p left join Btype b on b.TypeId=p.btypeid1
                where p.deleted=0 and p.sonnum=0 and p.Stop=0
                and NOT EXISTS(select ID from RaldalinProductFail qpf where qpf.ErpProductID=p.rec and qpf.shopID={2} and qpf.state=1)
                and NOT EXISTS(select ID from RaldalinProductRelations qp where qp.ErpProductID=p.rec and qp.shopID={3})
               {4}", PriceTypeTest.ContainsKey(raldalinConfig.PriceType) ? PriceTypeTest[raldalinConfig.PriceType] : PriceTypeTest[0],
                PriceTypeTest.ContainsKey(raldalinConfig.MktPriceType) ? PriceTypeTest[raldalinConfig.MktPriceType] : PriceTypeTest[0],
                raldalinConfig.shopID, raldalinConfig.shopID, sqlWhere);

            //查找出可以添加的商品
            int dataRowCount = 0;
            int pageCount = 0;

            db.PageSize = pageSize;
            db.AddSelect("(" + productSql + ") y", "y.ErpProductID");

            //获取结果
            var result = db.GetResultToTable(pageIndex, out dataRowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();

            var response = new QueryListResult<RaldalinProductRelations>();
            response.list = result;
            response.count = dataRowCount;
            response.pagecount = pageCount;
            response.pageindex = pageIndex;
            response.pagesize = pageSize;

            // Empty pages return here, before the attribute and barcode queries run.
            if (response.list == null || response.list.Any() != true) return response;

            var productList = response.list;
            if (productList != null && productList.Count > 0)
            {
                // Attributes and barcodes are each read in one query for the whole page, keyed by
                // ERPType. They are then matched to each product in memory with DataTable.Select
                // rather than queried per product.
                var productAttrList = db.GetDataTable("select a.PtypeId,b.TypeName,b.UserName from PtypeAttribute a  left join AssistAttribute b on a.AttributeID=b.AttributeId where a.PtypeId in (" + productList.Select(p => p.ERPType).ToJoinSqlString() + ")");
                var productBars = db.GetDataTable("select * from ptypebar where PtypeId in (" + productList.Select(p => p.ERPType).ToJoinSqlString() + ")");
                foreach (var product in productList)
                {
                    #region 赋值属性
                    if (productAttrList != null && productAttrList.Rows.Count > 0)
                    {
                        // The first attribute row of type 品牌 sets BrandName and the first of type
                        // 厂家 sets Factory, each from UserName. When no row matches, the field
                        // keeps its loaded value.
                        DataRow dr = productAttrList.Select("PtypeId='" + product.ERPType + "' and TypeName='品牌'").FirstOrDefault();
                        if (dr != null)
                        {
                            product.BrandName = dr["UserName"].ToString();
                        }
                        dr = productAttrList.Select("PtypeId='" + product.ERPType + "' and TypeName='厂家'").FirstOrDefault();
                        if (dr != null)
                        {
                            product.Factory = dr["UserName"].ToString();
                        }
                    }
                    #endregion
                    

                    // SKU expansion follows GetColorAndSize. The added barcode step applies only
                    // to goods with sizes or colours; simple goods get no per-row barcode.
                    var items = new List<RaldalinProductRelationsDetail>();

                    //无颜色无尺寸
                    if ((product.ErpSizeIds == "1" && product.ErpColorIds == "1") || (product.ErpSizeIds == "0" && product.ErpColorIds == "0"))
                    {
                        var item = new RaldalinProductRelationsDetail()
                        {
                            ErpProductID = product.ErpProductID,
                            EcShopSkuID = "",
                            EcShopSkuNo = product.ErpProductNo,
                            EcShopSkuName = product.ErpProductName,
                            ErpSizeId = product.ErpSizeIds.ToInt32IfNull(0),
                            ErpSizeCode = "",
                            ErpSizeName = "",
                            ErpColorId = product.ErpColorIds.ToInt32IfNull(0),
                            ErpColorCode = "",
                            ErpColorName = "",
                        };
                        items.Add(item);
                    }

                    //有尺寸或颜色
                    if ((product.ErpSizeIds == "1" && product.ErpColorIds == "1") || (product.ErpSizeIds == "0" && product.ErpColorIds == "0"))
                    {
                        product.items = items;
                    }
                    else
                    {
                        var colorList = new List<Color>();
                        var SizeList = new List<Size>();
                        var sizesql = "select SizeID,barcode as SizeCode,name as SizeName from size where sizeid in ({0})";
                        var colorSql = "select ColorID,barcode as ColorCode,name as ColorName from Color where ColorID in ({0})";

                        if (product.ErpSizeIds != "1") SizeList = db.GetEntityList<Size>(string.Format(sizesql, ToSafeIdList(product.ErpSizeIds)));
                        if (product.ErpColorIds != "1") colorList = db.GetEntityList<Color>(string.Format(colorSql, ToSafeIdList(product.ErpColorIds)));

                        //重组商品列表
                        var item = new RaldalinProductRelationsDetail();
                        int i = 1;
                        //查询尺寸
                        if (SizeList != null && SizeList.Count > 0)
                        {
                            GetProductItemBySizeList(product, items, colorList, SizeList, ref item, ref i);
                        }
                        else
                        {
                            GetProductItemByColorList(product, items, colorList, ref item, ref i);
                        }
                        #region 赋值barcode
                        // Each generated row takes FullBarCode from the first ptypebar row that
                        // matches its ERPType, colour id and size id. For example, a row with
                        // colour 5 and size 3 looks for ColorID='5' and SizeID='3'. Rows with no
                        // match keep barCode unset.
                        if (productBars != null && productBars.Rows.Count > 0)
                        {
                            foreach (var item1 in items)
                            {
                                DataRow dr = productBars.Select(string.Format("PtypeId='{0}' and ColorID='{1}' and SizeID='{2}'", product.ERPType, item1.ErpColorId, item1.ErpSizeId)).FirstOrDefault();
                                if (dr != null)
                                {
                                    item1.barCode = dr["FullBarCode"].ToString();
                                }
                            }
                        }
                        #endregion
                        product.items = items;
                    }
                }
            }

            // The list entries in this response were enriched in place by the loop above.
            return response;
        }
    }
}
