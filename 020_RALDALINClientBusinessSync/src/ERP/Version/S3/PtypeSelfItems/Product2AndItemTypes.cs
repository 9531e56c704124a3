/*
 * Pages through ERP products that a shop has selected and, for each product on the page, builds
 * its SKU rows and attribute lists from the ERP item-type and item tables. GetAddProduct and
 * GetProductCanNot build an exists-filter against qctproductSelect and pass it to ProductS3Helper
 * SQL builders. They set paging on the shared db object, map the page to RaldalinProductRelations
 * and hand it to SetProductDetails. SetProductDetails loads both item tables once and, per
 * product, calls GetItems, then GetSkuAttrs and GetSkuInfo. A combined item type stores its
 * component ids, names and codes as 'я'-separated strings whose pieces line up by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using QueryOperator= RALDALIN.Client.Infrastructure.QueryOperator;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    /// <summary>
    /// 基础类型
    /// </summary>
    public class PtypeItemType
    {
        public string ItemTypeID { get; set; }
        public string fullname { get; set; }
        public int iscombined { get; set; }
        /// <summary>
        /// Empty or whitespace marks a single (non-combined) type; otherwise a 'я'-separated list
        /// of component ItemTypeIDs that GetSkuAttrs and GetSkuInfo split and read in order.
        /// </summary>
        public string ReferenceItemTypeID { get; set; }
    }
    /// <summary>
    /// 基础类型明细
    /// </summary>
    public class PtypeItem
    {
        public string ItemID { get; set; }
        public string ItemTypeID { get; set; }
        /// <summary>
        /// For an item of a combined type, a 'я'-separated list of component item ids, aligned by
        /// position with the pieces of FullName and UserCode.
        /// </summary>
        public string ReferenceItemID { get; set; }
        public string FullName { get; set; }
        public string UserCode { get; set; }
    }

    /// <summary>
    /// 商品业务
    /// </summary>
    public class Product2 : V50.Product2
    {
        /// <summary>
        /// 商品下载
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex,
            int pageSize)
        {
            //商品查询
            new Product().CurrentShopId = raldalinConfig.shopID;

            // A product qualifies when the shop selected its own typeId or a prefix of its ParId
            // of the same length as the selected id, so a selected parent id "0001" also admits a
            // product whose ParId is "000100002".
            var keywords = string.Format(@"
                                 and exists(
                                 select ID from qctproductSelect where ( erpProductId=p.typeId or erpProductId=LEFT(p.ParId,len(erpProductId)) ) and shopId={0}
                                )", raldalinConfig.shopID);
            var result = new List<RaldalinProductRelations>();
            var queryitem = ProductS3Helper.GetAddProductSql_PtypeItems(raldalinConfig, keywords, raldalinConfig.shopID, 0);
            int pagecount = 0;
            int recordCount = 0;
            db.PageSize = pageSize;
            // The helper SQL becomes derived table y so paging runs over its rows, keyed on
            // y.ErpProductID.
            db.AddSelect("(" + queryitem + ")y", "y.ErpProductID");
            var dt = db.GetResultToTable(pageIndex, out pagecount, out recordCount);
            var queryFail = new QueryListResult<RaldalinProductRelations>();
            result = dt.ToEntitiyList<RaldalinProductRelations>();
            // Details are filled after paging, so only the products of the requested page get
            // their per-product item queries.
            SetProductDetails(db, raldalinConfig, result, true);
            queryFail.list = result;
            queryFail.count = pagecount;
            queryFail.pagecount = recordCount;
            queryFail.pageindex = pageIndex;
            queryFail.pagesize = pageSize;
            return queryFail;
        }

        /// <summary>
        /// Lists products for the shop's selection with the helper's "cannot" query for the given
        /// ReasonType, optionally narrowed by number and name, then fills SKU details the same way
        /// as GetAddProduct.
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName,
            string ReasonType, int pageCurrent, int pageSize)
        {
            var keywords = string.Format(@"and exists(
                                 select ID from qctproductSelect where (erpProductId = p.typeid or erpProductId = LEFT(p.ParId, len(erpProductId)) ) and shopId ={0}
                                )", raldalinConfig.shopID);
            string sqlSelect = ProductS3Helper.GetProductCanNotSql_V50(raldalinConfig, ReasonType, keywords);
            var recordCount = 0;
            var pagecount = 0;
            var result = new List<RaldalinProductRelations>();

            // PageSize must be set on the shared db object before the query runs, because
            // GetResultToTable reads it when cutting the page.
            db.PageSize = pageSize;
            db.AddSelect(sqlSelect, "y.ErpProductID");

            // Each text filter is added only when a value is given; an empty box leaves that
            // column unfiltered.
            if (!string.IsNullOrEmpty(ErpProductNo))
                db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            if (!string.IsNullOrEmpty(ErpProductName))
                db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);


            result = db.GetResultToTable(pageCurrent, out pagecount, out recordCount)
                           .ToEntitiyList<RaldalinProductRelations>();



            var queryFail = new QueryListResult<RaldalinProductRelations>();

            SetProductDetails(db, raldalinConfig, result, false);

            queryFail.list = result;
            queryFail.pagecount = recordCount;
            queryFail.count = pagecount;
            queryFail.pageindex = pageCurrent;
            queryFail.pagesize = pageSize;
            return queryFail;
        }


        /// <summary>
        /// 设置商品详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="productList"></param>
        /// <param name="add"></param>
        private void SetProductDetails(IDataBase db, RaldalinConfig raldalinConfig, List<RaldalinProductRelations> productList, bool add)
        {
            // Returning here on an empty page skips loading the two full item tables.
            if (productList == null || !productList.Any())
            { return; }
            // Both tables are read in full once per call and shared by every product on the page,
            // so the per-row lookups below run in memory.
            var ptypeItemTypes= db.GetDataTable("select ItemTypeID,fullname,iscombined,ReferenceItemTypeID from Bas_PType_ItemType(nolock)").ToEntitiyList<PtypeItemType>();
            var ptypeItems = db.GetDataTable("select ItemID,ItemTypeID,ReferenceItemID,FullName,UserCode from Bas_PType_Item(nolock)").ToEntitiyList<PtypeItem>();
            foreach (var pitem in productList)
            {
                // One query per product, so the number of round trips grows with the page size.
                var rows = this.GetItems(db, pitem.ErpProductID, raldalinConfig.shopID);
                //sku颜色
                pitem.itemFullName = rows.FirstOrDefault(i => i.ErpColorIds == pitem.ErpColorIds)?.ErpColorName;
                //规则编码
                pitem.itemUserCode = rows.FirstOrDefault(i => i.ErpColorIds == pitem.ErpColorIds)?.ErpColorCode;

                //sku属性条件
                pitem.skuAttributes = GetSkuAttrs(db, rows,ptypeItemTypes,ptypeItems);
                //sku表
                pitem.items = GetSkuInfo(db, pitem, rows, ptypeItemTypes, ptypeItems);
            }
        }
        /// <summary>
        /// 获取商品SKU信息
        /// </summary>
        /// <returns></returns>
        public virtual List<RaldalinProductRelationsDetail> GetItems(IDataBase db, string erpProductIds, int shopId)
        {
            // The id string is placed verbatim inside in(...), so an empty value returns an empty
            // list instead of producing invalid SQL.
            if (string.IsNullOrEmpty(erpProductIds))
            {
                return new List<RaldalinProductRelationsDetail>();
            }
            // Joins each product to every item of its item type, giving one row per item. The left
            // join to RaldalinProductRelations for this shop supplies an existing mapping, with id
            // 0 when none exists. Codes and names have 'я' replaced by '-', and ErpSizeIds carries
            // the item's ItemTypeID.
            var sql = $@"
select isnull(a.ID,0) id,EcShopProductID,EcShopSkuID,item.UserCode EcShopSkuNo,item.FullName EcShopSkuName,OwnerNo,OwnerName,p.PID ErpProductID,
p.FullName ErpProductName,p.usercode  ErpProductNo,
    REPLACE(item.UserCode,'я','-') ErpColorCode,item.ItemID ErpColorIds,REPLACE(item.FullName,'я','-') ErpColorName,CreateTime,IsEcDelete,item.ItemTypeID ErpSizeIds
    from  Bas_PType p with(nolock)
	left join Bas_PType_Item item with(nolock) on p.ItemTypeid=item.ItemTypeID 
	left join RaldalinProductRelations a with(nolock)  on a.ErpProductID=p.PID  and a.shopID={shopId} and a.ErpColorIds= item.ItemID
                            where p.pid in({erpProductIds})  ";
            return db.GetEntityList<RaldalinProductRelationsDetail>(sql);
        }


        /// <summary>
        /// sku属性
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rows"></param>
        /// <param name="ptypeItemTypes"></param>
        /// <param name="ptypeItems"></param>
        /// <returns></returns>
        public virtual List<RaldalinProductskuAttributes> GetSkuAttrs(IDataBase db, List<RaldalinProductRelationsDetail> rows
            , List<PtypeItemType> ptypeItemTypes, List<PtypeItem> ptypeItems)
        {
            var skuAttrs = new List<RaldalinProductskuAttributes>();
            if (rows == null || !rows.Any())
            {
                return skuAttrs;
            }
            if (rows.All(r => string.IsNullOrEmpty(r.ErpColorIds)))
            {
                //一条都没有
                return skuAttrs;
            }
            if (rows.All(r => r.ErpColorIds=="-1"))
            {
                //表示无颜色，无尺码
                return skuAttrs;
            }
            // All rows come from one product and so share one item type, so the first row's type
            // describes every row.
            var ptypeItemSize = ptypeItemTypes.FirstOrDefault(p => p.ItemTypeID == rows[0].ErpSizeIds);
            // A single type yields one attribute named after the type itself.
            if (ptypeItemSize.ReferenceItemTypeID.IsNullOrWhiteSpace())
            {
                skuAttrs.Add(new RaldalinProductskuAttributes()
                {
                    attrName = ptypeItemSize.fullname,
                    vals = new List<RaldalinProductskuAttributesVal>()
                });
            }
            else
            {
                // A combined type lists its component type ids separated by 'я'. The attributes
                // are added in the order of that list.
                var typeids = ptypeItemSize.ReferenceItemTypeID.Split('я');
                ptypeItemTypes.Where(p => typeids.Contains(p.ItemTypeID)).OrderBy(p => Array.IndexOf(typeids, p.ItemTypeID)).ToList().ForEach(x =>
                   {
                       skuAttrs.Add(new RaldalinProductskuAttributes()
                       {
                           attrName = x.fullname,
                           vals = new List<RaldalinProductskuAttributesVal>()
                       });
                   }); ;
            }
            // Each row adds one value to every attribute. Example: type list "1я2", item FullName
            // "RedяL" and ReferenceItemID "11я22" give (11, Red) to the first attribute and (22,
            // L) to the second. Each item therefore needs at least as many pieces as there are
            // attributes.
            foreach (var row in rows)
            {
                var erp_detail = ptypeItems.FirstOrDefault(p => p.ItemID == row.ErpColorIds);
                var valNames = erp_detail.FullName.Split('я');
                // For a single type, the item's own id is the value id; for a combined type, the
                // component item ids are.
                var valIds = ptypeItemSize.ReferenceItemTypeID.IsNullOrWhiteSpace() ? new[] { erp_detail.ItemID } : erp_detail.ReferenceItemID.Split('я');
                for (int i = 0; i < skuAttrs.Count; i++)
                {
                    skuAttrs[i].vals.Add(new RaldalinProductskuAttributesVal()
                    {
                        valId = valIds[i],
                        valName = valNames[i]
                    });
                }
             
            }
            return skuAttrs;
        }
        /// <summary>
        /// sku信息
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="pitem"></param>
        /// <returns></returns>
        public virtual List<RaldalinProductRelationsDetail> GetSkuInfo(IDataBase db, RaldalinProductRelations pitem
            , List<RaldalinProductRelationsDetail> rows, List<PtypeItemType> ptypeItemTypes, List<PtypeItem> ptypeItems)
        {
            var result = new List<RaldalinProductRelationsDetail>();
            if (rows == null || !rows.Any())
            {
                return result;
            }
            if (rows.All(r => string.IsNullOrEmpty(r.ErpColorIds)))
            {
                //一条都没有
                return result;
          
            }
            // As in GetSkuAttrs, the first row's item type stands for all rows of the product.
            var ptypeItemSize = ptypeItemTypes.FirstOrDefault(p => p.ItemTypeID == rows[0].ErpSizeIds);
            foreach (var row in rows)
            {
                var attrs = new List<RaldalinProductDetailAttrs>();
                // For a single type, the row's already '-'-joined code and name and its item id
                // form the only attribute.
                if (ptypeItemSize.ReferenceItemTypeID.IsNullOrWhiteSpace())
                {
                    //默认是颜色
                    attrs.Add(new RaldalinProductDetailAttrs()
                    {
                        attrName = ptypeItemSize.fullname,
                        attrVal = row.ErpColorName,
                        attrValCode = row.ErpColorCode,
                        attrValId = row.ErpColorIds
                    });

                }
                else
                {
                    // The component types, and the item's codes, names and ids, are split on 'я'
                    // and read at the same index, so position i of each describes the same
                    // component.
                    var typeids = ptypeItemSize.ReferenceItemTypeID.Split('я').ToList();
                    var itemcode = ptypeItems.FirstOrDefault(p => p.ItemID == row.ErpColorIds)?.UserCode.Split('я').ToList();
                    var fullname = ptypeItems.FirstOrDefault(p => p.ItemID == row.ErpColorIds)?.FullName.Split('я').ToList();
                    var itemids = ptypeItems.FirstOrDefault(p => p.ItemID == row.ErpColorIds)?.ReferenceItemID.Split('я').ToList();

                    // The attribute name is looked up per component type and stays null if that
                    // type id is not in the loaded table.
                    for (int i = 0; i < typeids.Count; i++)
                    {
                        attrs.Add(new RaldalinProductDetailAttrs()
                        {
                            attrName = ptypeItemTypes.FirstOrDefault(it => it.ItemTypeID == typeids[i])?.fullname,
                            attrVal = fullname[i],
                            attrValCode = itemcode[i],
                            attrValId = itemids[i]
                        });
                    }
                }


                var detail = new RaldalinProductRelationsDetail()
                {
                    ErpProductID = row.ErpProductID,
                    ErpProductNo = row.ErpProductNo,
                    ErpProductName = row.ErpProductName,
                    EcShopSkuNo = row.EcShopSkuNo.IsNullOrWhiteSpace() ? row.ErpProductNo : (row.ErpProductNo + "-" + row.EcShopSkuNo.Replace('я', '-')),
                    EcShopSkuName = row.EcShopSkuName.IsNullOrWhiteSpace() ? row.ErpProductName : (row.ErpProductName + "[" + row.EcShopSkuName.Replace('я', '-') + "]"),
                    EcShopSpecification = "(" + string.Join(";", attrs.Select(a => a.attrName + ":" + a.attrVal)) + ")",
                    EcShopSkuID = row.EcShopSkuID ?? "",
                    ErpColorIds = row.ErpColorIds,
                    ErpSizeIds = row.ErpSizeIds,
                    ErpColorCode=row.ErpColorCode,
                    ErpColorName = row.ErpColorName,
                    ErpKwBarCode = null,
                    attr = attrs
                };

                result.Add(detail);
            }

            return result;
        }

    }

    /// <summary>
    /// 报表业务
    /// </summary>
    public class Report : V50.Report
    {

    }


}
