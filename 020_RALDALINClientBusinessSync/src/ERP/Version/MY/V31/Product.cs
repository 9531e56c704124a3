/*
 * Reads a shop's product mappings and finds which stock records must be added, changed or deleted
 * on the shop side, overriding the inherited product sync queries. The two
 * GetRaldalinProductRelations overloads page through ptype with each record's mapping for the
 * shop. They then fetch SKU details for the whole page in one GetItems call and attach them by
 * ErpProductID. GetProductCanNot unions every pending reason into one filterable list, while
 * GetAddProduct and GetUpdateProduct repeat its add and change conditions to load the products to
 * upload and expand each into SKU details from its size and color id lists. The paged methods
 * build their query on the passed IDataBase through AddSelect, AddFilter and ColumnNames before
 * one GetResultToTable call; the upload methods format SQL text and run it through GetEntityList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MY.V31
{
    /// <summary>
    /// Stock records come from ptype, joined to RaldalinProductRelations per shop. Every query here
    /// keeps only rows with typeflag=0, and most also need deleted=0 and sonnum=0.
    /// </summary>
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10.Product
    {
        #region 商品对照与关联方法重写
        //商品对照
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType,
        int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> items = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // The shop condition sits in the join, not the filter, so stock records without a
            // mapping for shopID still appear, with null qp columns.
            db.AddSelect("ptype p LEFT JOIN RaldalinProductRelations qp on p.rec=qp.ErpProductID and qp.shopID=" + shopID, "p.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("p.typeid!='00000'");
            db.AddFilter("p.typeflag=0");

            // RelationsType "1" keeps only mapped records and "2" only unmapped ones; any other
            // value, including null, applies neither filter.
            if (RelationsType == "1")
            {
                db.AddFilter("qp.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qp.ID is null");
            }

            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,qp.IsEcDelete,p.rec as ErpProductID,
                        p.usercode as ErpProductNo,p.fullname as ErpProductName,p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,
                        qp.CreateTime,qp.OwnerName,qp.OwnerNo,qp.OwnerID ";



            // The keyword is matched as a substring of the ERP code and name and of the shop SKU
            // number and name; single quotes are doubled so the text stays inside the SQL
            // literals. A null or empty keyword adds no filter.
            if (!string.IsNullOrEmpty(EcShopSkuNo))
            {
                db.AddFilter(string.Format("(p.usercode like '%{0}%' or p.fullname like '%{0}%' or qp.EcShopSkuNo like '%{0}%' or qp.EcShopSkuName like '%{0}%')", EcShopSkuNo.Replace("'", "''")));
            }

            int intTotalPage;
            // rowCount receives the total across all pages; the page count is not used.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out intTotalPage);
            items = dt.ToEntitiyList<RaldalinProductRelations>();

            // Builds one comma list of the page's product ids so details come from a single
            // GetItems call, e.g. ids 5 and 9 give "5,9," and TrimEnd makes it "5,9"; an empty
            // page passes an empty string.
            string strErpProductIds = "";

            for (int i = 0, l = items.Count; i < l; i++)
            {
                strErpProductIds += items[i].ErpProductID + ",";
            }
            List<RaldalinProductRelationsDetail> itemsDetail = GetItems(db, strErpProductIds.TrimEnd(','), shopID);

            // Each mapping gets the details whose ErpProductID equals its own; a record with no
            // details gets an empty list from FindAll.
            for (int i = 0; i < items.Count; i++)
            {

                items[i].items = itemsDetail.FindAll(x => x.ErpProductID == items[i].ErpProductID);

            }
            return items;
        }
        /// <summary>
        /// 商品对照-筛选
        /// </summary>
        /// <param name="db">数据库操作接口</param>
        /// <param name="ecShopSkuNo">货品Id集合</param>
        /// <param name="shopId">店铺ID</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            // Fixed to the first page of 10 rows, so at most 10 matches come back and the total
            // count is dropped.
            int pageCurrent = 1;
            int rowCount;
            int pageSize = 10;
            db.PageSize = pageSize;
            db.AddSelect("ptype p LEFT JOIN RaldalinProductRelations qp on p.rec=qp.ErpProductID and qp.shopID=" + shopId, "p.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("p.typeid!='00000'");
            db.AddFilter("p.typeflag=0");

            // Same columns as the paged overload except IsEcDelete.
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.rec as ErpProductID,
                        p.usercode as ErpProductNo,p.fullname as ErpProductName,p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,
                        qp.CreateTime,qp.OwnerName,qp.OwnerNo,qp.OwnerID ";

            // Unlike the paged overload, the value must equal the code, name, shop SKU number or
            // shop SKU name exactly, and there is no RelationsType filter, so mapped and unmapped
            // records both qualify.
            if (!string.IsNullOrEmpty(ecShopSkuNo))
            {
                db.AddFilter(string.Format("(p.usercode = '{0}' or p.fullname = '{0}' or qp.EcShopSkuNo = '{0}' or qp.EcShopSkuName = '{0}')", ecShopSkuNo.Replace("'", "''")));
            }

            int intTotalPage;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out intTotalPage);
            var items = dt.ToEntitiyList<RaldalinProductRelations>();

            string strErpProductIds = "";

            for (int i = 0, l = items.Count; i < l; i++)
            {
                strErpProductIds += items[i].ErpProductID + ",";
            }
            // Details are loaded and attached the same way as in the paged overload.
            List<RaldalinProductRelationsDetail> itemsDetail = GetItems(db, strErpProductIds.TrimEnd(','), shopId);

            for (int i = 0; i < items.Count; i++)
            {

                items[i].items = itemsDetail.FindAll(x => x.ErpProductID == items[i].ErpProductID);

            }
            return items;
        }
        //商品对照-搜索商品资料有效果的商品
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName,
        int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> items = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // Starts from the mapping table. Mappings of other shops get null p columns through
            // the join condition, and the p.rec filter removes them together with mappings whose
            // stock record no longer exists. Deleted stock records are not excluded here.
            db.AddSelect("RaldalinProductRelations qp LEFT JOIN ptype p on p.rec=qp.ErpProductID and qp.shopID=" + shopID, "qp.ErpProductID");
            db.AddFilter("p.rec is not null");
            db.AddFilter("p.typeflag=0");

            db.ColumnNames = @"p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName ";

            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);

            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);

            int intTotalPage;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out intTotalPage);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        //商品对照-搜索商品资料无效果的商品
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName,
        string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> items = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
         
            // sql3 drops a stock record when another record with deleted=0 and sonnum=0 shares its
            // usercode under a different typeid; such shared codes are reported under reason 4
            // instead of 1 or 2.
            string sql3=@" and not EXISTS( select usercode  from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.usercode=p.usercode and p1.typeid!=p.typeid )
                                ";
            // Derived table y gives one row per pending issue: 1 unmapped, 2 mapped but changed, 3
            // mapped but deleted, 4 usercode used more than once, 6, 7 and 8 stored add, change
            // and delete failures from RaldalinProductFail states 1, 2 and 3. Reason 3 joins ptype
            // only with p.deleted=1, so a non-null p.rec means the record is deleted. Reasons 1 to
            // 3 skip records with a failure row of matching state, which appear under 6 to 8
            // instead. {0} is shopID, {1} the PriceTypeTest entry for raldalinConfig.PriceType,
            // {2} sql3.
            db.AddSelect(string.Format(@"
                            (--新增
                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=1
                            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null and p.typeflag=0
                            {2}
                            union ALL--修改
                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=2
                             
                            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL and qpf.ErpProductID is null and p.typeflag=0
                            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or p.barCode!=isnull(qp.barCode,'') 
                            or (select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{1}')!=qp.Price
                            or p.coloridList!=qp.ErpColorIds or p.sizeidList!=qp.ErpSizeIds)
                            {2}
                            union all--删除
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID=p.rec and qp.shopID={0} and p.deleted=1
                            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=3
                            where p.rec is not NULL and qpf.ErpProductID is null and qp.shopID={0}
                            UNION all--编号重复
                            select (select top 1 p1.rec from ptype p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from ptype p 
                            where p.deleted=0 and p.sonnum=0 GROUP BY p.UserCode HAVING count(1)>1
                           /* UNION all--名称重复
                            select (select top 1 p1.rec from ptype p1 where p1.FullName=p.FullName) as ErpProductID,
                            (select top 1 p1.UserCode from ptype p1 where p1.FullName=p.FullName) as ErpProductNo,
                            p.FullName as ErpProductName,
                            5 as Reason,'名称重复' as message
                             from ptype p 
                            where p.deleted=0 and p.sonnum=0 GROUP BY p.FullName HAVING count(1)>1
                            */
                            union all --新增失败
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                            union all --修改失败
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                            union all --删除失败
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={0} and qpf.state=3) y",
                            shopID, PriceTypeTest[raldalinConfig.PriceType], sql3), "y.ErpProductID");
            // ReasonType goes to AddInWhere on y.Reason, so the caller chooses which of the reason
            // codes above are listed.
            db.AddInWhere("y.Reason", ReasonType);
            // Code and name filters apply to the unioned rows, so for reason 4 the name matched is
            // the one taken from a single record with that code.
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            int intTotalPage;
            // rowCount counts the filtered union across all pages.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out intTotalPage);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        //上传商品---获取需要上传商品
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            // Same shared-usercode exclusion as in GetProductCanNot, so products listed under
            // reason 4 are not picked for upload.
            string sql3 = @" and not EXISTS( select usercode  from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.usercode=p.usercode and p1.typeid!=p.typeid )
                               ";
            // Same conditions as reason 1 of GetProductCanNot, plus upload columns: Price falls
            // back to 0 when the configured price type has no PtypePrice row, CostPrice and
            // mktPrice are fixed at -1.00, and unit1, unit2 and UnitRate1 fill unit, BigUnit1 and
            // UnitRate1. {0} is shopID, {1} the optional top clause, {2} the price type id.
            string sql = @"select {1}  p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.barCode as barCode,
                isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{2}'),0) as Price,
                -1.00 as CostPrice,-1.00 as mktPrice,p.unit1 as unit,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1,
                p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,'1' as Reason
                from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=1
                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null and p.typeflag=0
                 " + sql3;
            string top1 = "";
            // top 0 means no limit; top 50 inserts "top 50" after select, so one call returns at
            // most 50 products.
            if (top != 0)
            {
                top1 = "top " + top;
            }

            list = db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, top1, PriceTypeTest[raldalinConfig.PriceType]));
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    List<RaldalinProductRelationsDetail> items = new List<RaldalinProductRelationsDetail>();
                    // A product whose size and color id lists are both "1" becomes one detail with
                    // size and color id 1, its own code and name as SKU number and name, and an
                    // empty EcShopSkuID.
                    if (item.ErpColorIds == "1" && item.ErpSizeIds == "1")
                    {
                        RaldalinProductRelationsDetail p = new RaldalinProductRelationsDetail();
                        p.ErpProductID = item.ErpProductID;
                        p.EcShopSkuID = "";
                        p.EcShopSkuNo = item.ErpProductNo;
                        p.EcShopSkuName = item.ErpProductName;
                        p.ErpSizeId = 1;
                        p.ErpSizeCode = "";
                        p.ErpSizeName = "";
                        p.ErpColorId = 1;
                        p.ErpColorCode = "";
                        p.ErpColorName = "";
                        items.Add(p);
                    }
                    // The same test ends work on that single-detail product before any size or
                    // color query runs.
                    if (item.ErpSizeIds == "1" && item.ErpColorIds == "1")
                    {
                        item.items = items;
                        continue;
                    }

                    List<Color> listColor = new List<Color>();
                    List<Size> listSize = new List<Size>();
                    // The stored id lists are placed unchanged inside IN (...), so they must be
                    // valid SQL list text such as "3,7".
                    string sqlSizeIDList = @"select SizeID,barcode as SizeCode,name as SizeName from size where sizeid in ({0})";
                    string sqlColorIDList = @"select ColorID,barcode as ColorCode,name as ColorName from Color where ColorID in ({0})";
                    // Only "1" is treated as no list here; a "0" is queried like any other value.
                    if (item.ErpSizeIds != "1")
                    {
                        listSize = db.GetEntityList<Size>(string.Format(sqlSizeIDList, item.ErpSizeIds));

                    }
                    if (item.ErpColorIds != "1")
                    {
                        listColor = db.GetEntityList<Color>(string.Format(sqlColorIDList, item.ErpColorIds));
                    }
                    RaldalinProductRelationsDetail detail = new RaldalinProductRelationsDetail();
                    // skuID restarts at 1 for each product; it and detail go by ref to the
                    // inherited builders, together with items, the list later assigned to
                    // item.items.
                    int skuID = 1;
                    // Sizes drive the expansion when any were found; otherwise the color list
                    // alone is used, even if it is empty too.
                    if (listSize != null && listSize.Count > 0)
                    {
                        GetProductItemBySizeList(item, items, listColor, listSize, ref detail, ref skuID);
                    }
                    else
                    {
                        GetProductItemByColorList(item, items, listColor, ref detail, ref skuID);
                    }

                    item.items = items;
                }

            }

            return list;
        }

        //上传商品---更新商品
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Same shared-usercode exclusion as in GetAddProduct.
            string sql3 = @" and not EXISTS( select usercode  from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.usercode=p.usercode and p1.typeid!=p.typeid )
                               ";

            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();

            // A mapped record counts as changed when code, name, barcode, configured price, color
            // list or size list differs from the mapping. barCode is wrapped in isnull so a null
            // stored barcode equals an empty one; the other comparisons give unknown when either
            // side is null, so such a column never marks a change, and a product without a price
            // row never differs on price. EcShopProductID and EcShopSkuID of the mapping come
            // along.
            string sql = @"select {1}  qp.EcShopProductID,qp.EcShopSkuID,p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.barCode as barCode,
            isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{2}'),0) as Price,
            -1.00 as CostPrice,-1.00 as mktPrice,p.unit1 as unit,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1,
            p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,'2' as Reason
            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=2
            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL and qpf.ErpProductID is null
            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or p.barCode!=isnull(qp.barCode,'') 
            or (select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{2}')!=qp.Price
            or p.coloridList!=qp.ErpColorIds or p.sizeidList!=qp.ErpSizeIds)
            and p.typeflag=0 " + sql3;
            string top1 = "";
            // As in GetAddProduct, 0 returns every changed product and any other value adds a top
            // clause.
            if (top != 0)
            {
                top1 = "top " + top;
            }

            list = db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, top1, PriceTypeTest[raldalinConfig.PriceType]));
            // A null or empty result is returned unchanged.
            if (list == null || list.Count < 1)
            {
                return list;
            }

            // Finds this shop's saved detail for one product, color id and size id, so regenerated
            // details keep their existing ID and EcShopSkuID.
            string sqlD = @"select * from RaldalinProductRelationsDetail where erpProductID={0} and 
                                        erpColorID={1} and erpSizeID={2} and shopID={3}";

            foreach (var item in list)
            {
                List<RaldalinProductRelationsDetail> items = new List<RaldalinProductRelationsDetail>();

                // Lists that are both "1" or both "0" give one detail. The lookup uses the raw
                // list text as ids, e.g. "0" and "0" search erpColorID=0 and erpSizeID=0, while
                // the new detail gets ids 1. Without a saved row, ID is 0 and EcShopSkuID null.
                if ((item.ErpSizeIds == "1" && item.ErpColorIds == "1") || (item.ErpSizeIds == "0" && item.ErpColorIds == "0"))
                {
                    string search = string.Format(sqlD, item.ErpProductID, item.ErpColorIds,
                        item.ErpSizeIds, shopID);
                    var r = db.GetEntity<RaldalinProductRelationsDetail>(search);

                    RaldalinProductRelationsDetail p = new RaldalinProductRelationsDetail();
                    p.ID = r == null ? 0 : r.ID;
                    p.ErpProductID = item.ErpProductID;
                    p.EcShopSkuID = r == null ? null : r.EcShopSkuID;
                    p.EcShopSkuNo = item.ErpProductNo;
                    p.EcShopSkuName = item.ErpProductName;
                    p.ErpSizeId = 1;
                    p.ErpSizeCode = "";
                    p.ErpSizeName = "";
                    p.ErpColorId = 1;
                    p.ErpColorCode = "";
                    p.ErpColorName = "";
                    items.Add(p);
                }
                // Same test as above, so the single-detail product skips the size and color
                // queries.
                if ((item.ErpSizeIds == "1" && item.ErpColorIds == "1") || (item.ErpSizeIds == "0" && item.ErpColorIds == "0"))
                {
                    item.items = items;
                    continue;
                }
                List<Color> listColor = new List<Color>();
                List<Size> listSize = new List<Size>();
                string sqlSizeIDList = @"select SizeID,barcode as SizeCode,name as SizeName from size where sizeid in ({0})";
                string sqlColorIDList = @"select ColorID,barcode as ColorCode,name as ColorName from Color where ColorID in ({0})";
                // Here both "1" and "0" count as no list, while GetAddProduct treats only "1" that
                // way.
                if (item.ErpSizeIds != "1" && item.ErpSizeIds != "0")
                {
                    listSize = db.GetEntityList<Size>(string.Format(sqlSizeIDList, item.ErpSizeIds));

                }

                if (item.ErpColorIds != "1" && item.ErpColorIds != "0")
                {
                    listColor = db.GetEntityList<Color>(string.Format(sqlColorIDList, item.ErpColorIds));
                }
                RaldalinProductRelationsDetail detail = new RaldalinProductRelationsDetail();
                // skuID numbers each generated detail of this product from 1 in creation order,
                // whether or not a saved EcShopSkuID is reused; it supplies new EcShopSkuID values
                // and the suffix of EcShopSkuNo.
                int skuID = 1;
                if (listSize != null && listSize.Count > 0)
                {

                    foreach (var s in listSize)
                    {

                        // Sizes without colors: the lookup pairs the raw color list text with each
                        // size id. Product A100 with size code S as the second detail gets SKU
                        // number "A100-S-2" and name "<name>[<size name>]"; color code and name
                        // stay unset.
                        if (listColor == null || listColor.Count < 1)//颜色为空
                        {
                            detail = new RaldalinProductRelationsDetail();
                            string search = string.Format(sqlD, item.ErpProductID, item.ErpColorIds, s.SizeID, shopID);
                            var old = db.GetEntity<RaldalinProductRelationsDetail>(search);
                            if (old != null)
                            {
                                detail.EcShopSkuID = old.EcShopSkuID;
                            }
                            else
                            {
                                detail.EcShopSkuID = skuID.ToString();
                            }
                            detail.ID = old == null ? 0 : old.ID;
                            detail.ErpProductID = item.ErpProductID;
                            detail.EcShopSkuNo = item.ErpProductNo + "-" + s.SizeCode + "-" + skuID;
                            detail.EcShopSkuName = item.ErpProductName + "[" + s.SizeName + "]";
                            detail.ErpColorId = item.ErpColorIds.ToInt32IfNull(0);
                            detail.ErpSizeId = s.SizeID;
                            detail.ErpSizeCode = s.SizeCode;
                            detail.ErpSizeName = s.SizeName;
                            items.Add(detail);
                            skuID++;
                        }
                        else
                        {
                            // Sizes form the outer loop and colors the inner one, so 2 sizes and 3
                            // colors give 6 details numbered 1 to 6; the fourth is the second size
                            // with the first color, SKU number "<code>-<size code>-<color
                            // code>-4".
                            foreach (var c in listColor)
                            {
                                detail = new RaldalinProductRelationsDetail();
                                string search = string.Format(sqlD, item.ErpProductID, c.ColorID, s.SizeID, shopID);
                                var old = db.GetEntity<RaldalinProductRelationsDetail>(search);
                                if (old != null)
                                {
                                    detail.EcShopSkuID = old.EcShopSkuID;
                                }
                                else
                                {
                                    detail.EcShopSkuID = skuID.ToString();
                                }

                                detail.ID = old == null ? 0 : old.ID;
                                detail.ErpProductID = item.ErpProductID;
                                detail.EcShopSkuNo = item.ErpProductNo + "-" + s.SizeCode + "-" + c.ColorCode + "-" + skuID;
                                detail.EcShopSkuName = item.ErpProductName + "[" + s.SizeName + "," + c.ColorName + "]";
                                detail.ErpSizeId = s.SizeID;
                                detail.ErpSizeCode = s.SizeCode;
                                detail.ErpSizeName = s.SizeName;
                                detail.ErpColorId = c.ColorID;
                                detail.ErpColorCode = c.ColorCode;
                                detail.ErpColorName = c.ColorName;
                                items.Add(detail);
                                skuID++;
                            }


                        }
                    }

                }
                else
                {
                    // With neither sizes nor colors found, the product is skipped before
                    // item.items is assigned, so it keeps whatever items value the entity already
                    // had.
                    if (listColor == null || listColor.Count < 1)
                    {
                        continue;
                    }

                    // Colors without sizes: the lookup pairs the raw size list text with each
                    // color id, the SKU number is "<code>-<color code>-<skuID>", and size code and
                    // name stay unset.
                    foreach (var c in listColor)
                    {
                        detail = new RaldalinProductRelationsDetail();
                        string search = string.Format(sqlD, item.ErpProductID, c.ColorID, item.ErpSizeIds, shopID);
                        var old = db.GetEntity<RaldalinProductRelationsDetail>(search);
                        if (old != null)
                        {
                            detail.EcShopSkuID = old.EcShopSkuID;
                        }
                        else
                        {
                            detail.EcShopSkuID = skuID.ToString();
                        }
                        detail.ID = old == null ? 0 : old.ID;
                        detail.ErpProductID = item.ErpProductID;
                        detail.EcShopSkuNo = item.ErpProductNo + "-" + c.ColorCode + "-" + skuID;
                        detail.EcShopSkuName = item.ErpProductName + "[" + c.ColorName + "]";
                        detail.ErpSizeId = item.ErpSizeIds.ToInt32IfNull(0);
                        detail.ErpColorId = c.ColorID;
                        detail.ErpColorCode = c.ColorCode;
                        detail.ErpColorName = c.ColorName;
                        items.Add(detail);
                        skuID++;
                    }

                }
                item.items = items;
            }
            return list;
        }
        #endregion
    }
}
