/*
 * Reads the ERP goods catalogue together with the shop's mapping tables RaldalinProductRelations
 * and RaldalinProductRelationsDetail and the failure log RaldalinProductFail. It lists mappings,
 * finds products to add, update, delete or re-state, and resolves shop SKU codes to ERP colour and
 * size rows; the code treats GoodsSKU1/SKU1 as colours and GoodsSKU2/SKU2 as sizes. Most methods
 * build SQL text and put parameters, selects and filters on the passed IDataBase, then run one
 * query on that same object, so parameters must be added on the instance that will run the query.
 * Paged list methods fetch product rows first, join their ERP ids into one comma list, load all
 * detail rows in a single GetItems call and attach each product's matching rows to its items.
 * Where Goods.Stt is read into IsStop, the value is inverted before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// Overrides the base class product queries so that they run against the Goods-based schema
    /// these SQL strings read.
    /// </summary>
    public class Product : FZ.FZNET10.Product
    {
        /// <summary>
        /// Maps shop SKU ids to ERP colour and size ids for one shop, returned as skuId1 and skuId2
        /// together with the ERP product id.
        /// </summary>
        public virtual List<FZDRPPtypeInfo> GetFzDRPPtypeBySkuID(IDataBase db, int shopID, List<string> skuID)
        {
            // The shopID parameter is registered on db before the query runs, so the same db
            // instance must execute it.
            db.AddInParam("shopID", shopID);
            // The inner join with Goods drops mapping rows whose ERP product no longer exists in
            // Goods; ToJoinSqlString turns the id list into the IN list.
            string sql = @"select 
                    EcShopSkuID,ErpColorId as skuId1,ErpSizeId as skuId2,ErpProductID 
                from RaldalinProductRelationsDetail a
                inner join Goods b on a.ErpProductID=b.GoodsId
                where EcShopSkuID in (" + skuID.ToJoinSqlString() + @")  and shopID=@shopID";

            return db.GetEntityList<FZDRPPtypeInfo>(sql);
        }

        /// <summary>
        /// Returns one page of top-level goods, each with its shop mapping if one exists, and
        /// writes rowCount and pageCount back into query.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // Builds the extra " and ..." conditions from query.dicWhere; this can also register
            // the EcShopSkuNo parameter on db.
            string sWhere = GetProductWhereByDicWhere(db, query.dicWhere);

            // The LEFT JOIN keeps goods that have no mapping, leaving the qp columns null.
            // STUFF(... FOR XML PATH('')) joins a product's SKU ids into one string: ids 3 and 9
            // give ",3,9", and STUFF drops the first character to give "3,9".
            string sql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification, 
                                p.GoodsId as ErpProductID,
                                p.GoodsCode as ErpProductNo,
                                p.GoodsName as ErpProductName,
                               -- p.colorIdList as ErpColorIds, 
                               -- p.sizeIdList as ErpSizeIds,
                                STUFF((select ','+CONVERT(varchar(50),t.SKUId) FROM GoodsSKU1 t where t.GoodsId=p.goodsId FOR XML PATH('')),1,1,'') as colorIdList,
                                STUFF((select ','+CONVERT(varchar(50),t.SKUId) FROM GoodsSKU2 t where t.GoodsId=p.goodsId FOR XML PATH('')),1,1,'') as sizeIdList,
                                qp.CreateTime,
                                qp.OwnerName,
                                qp.OwnerNo,
                                qp.OwnerID
                            from Goods p 
                            LEFT JOIN RaldalinProductRelations qp on p.GoodsId=qp.ErpProductID and qp.shopID={0}
                            where p.sonnum=0 {1}", query.shopId, sWhere);

            // The query is wrapped as derived table y, and y.ErpProductID is handed to the paging
            // helper with it.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            List<RaldalinProductRelations> items = dt.ToEntitiyList<RaldalinProductRelations>();
            // Detail rows are only loaded when the page has products, which avoids an empty IN
            // list.
            if (items != null && items.Any())
            {
                // Builds a comma list of ids: for ids 5 and 7 the loop yields "5,7," and TrimEnd
                // gives "5,7".
                string erpIds = "";
                for (int i = 0; i < items.Count; i++)
                {
                    erpIds += items[i].ErpProductID + ",";
                }
                var list = GetItems(db, erpIds.TrimEnd(','), query.shopId);
                for (int i = 0; i < items.Count; i++)
                {
                    // Attaches to each product only the detail rows for its own ERP product id
                    // from the single batch query.
                    items[i].items = list.FindAll(x => x.ErpProductID == items[i].ErpProductID);
                    if (items[i].items != null)
                    {
                        // Counts this product's detail rows whose ERP product is also mapped to a
                        // different shop product in the same shop, as computed in GetItems.
                        items[i].HasNotEqualsECChildSPUId = items[i].items.FindAll(x => x.HasNotEqualsECMianSPUId > 0).Count;
                    }
                }
            }
            
            return items;
        }

        /// <summary>
        /// Lists the size options attached to one ERP product by joining GoodsSKU2 links to SKU2
        /// for name and code.
        /// </summary>
        public override List<BaseModel> GetSizeList(IDataBase db, string erpId)
        {
            string sql = @"
                    select a.SKUId as Id,b.SKUName as Name ,b.SKCode as Code from GoodsSKU2 a
                    inner join SKU2 b on a.SKUId=b.SKUId
                    where a.GoodsId=@GoodsId ";
            db.AddInParam("GoodsId", erpId);
            return db.GetEntityList<BaseModel>(sql);
        }
        /// <summary>
        /// Same as GetSizeList but reads GoodsSKU1 and SKU1, which this code treats as colours.
        /// </summary>
        public override List<BaseModel> GetColorList(IDataBase db, string erpId)
        {
            string sql = @"
                    select a.SKUId as Id,b.SKUName as Name ,b.SKCode as Code from GoodsSKU1 a
                    inner join SKU1 b on a.SKUId=b.SKUId
                    where a.GoodsId=@GoodsId ";
            db.AddInParam("GoodsId", erpId);
            return db.GetEntityList<BaseModel>(sql);
        }

        /// <summary>
        /// 根据erpProductID的多个查询关联的商品(是否ERP上线的款、是否款号知道的ERPColorID。ERPSizeID)
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelationsDetail> GetItems(IDataBase db, string erpIds, int shopId)
        {
            // An empty id list returns an empty list without querying, so callers can pass a page
            // with no products.
            if (string.IsNullOrEmpty(erpIds))
            {
                return new List<RaldalinProductRelationsDetail>();
            }
            // erpIds must already be a comma-separated list of ids, because it is inserted
            // straight into the IN clause. The subquery counts mappings in the same shop that use
            // the same ERP product under another shop product id; a count above zero marks a
            // shared ERP product.
            string sql = $@"
                            select ID,EcShopProductID,EcShopSkuID,EcShopSkuNo,EcShopSkuName,OwnerNo,OwnerName,ErpProductID,ErpProductName,ErpProductNo,
                            ErpColorCode,ErpColorId,ErpColorName,
                            ErpSizeCode,ErpSizeId,ErpSizeName,CreateTime,IsEcDelete,
                            (
                                select COUNT(0) from RaldalinProductRelations where 
                                ErpProductID=a.ErpProductID and EcShopProductID!=a.EcShopProductID
                                and shopId=a.shopId 
                            ) as HasNotEqualsECMianSPUId
                            from RaldalinProductRelationsDetail a
                            where ErpProductID in({erpIds}) and shopId={shopId}  ";
            return db.GetEntityList<RaldalinProductRelationsDetail>(sql);
        }

        /// <summary>
        /// Turns filter keys into SQL fragments that each start with " and", so they can be
        /// appended after an existing WHERE condition. Unknown keys and blank values add nothing,
        /// and a null or empty dictionary returns "".
        /// </summary>
        protected override string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string EcShopSkuNo = null;
            string RelationsType = null;
            string EcShopState = "";
            StringBuilder sb = new StringBuilder();
            // Only the exact value "IsStop" adds the Stt = 0 condition; any other EcShopState
            // value is ignored.
            if (dicWhere.TryGetValue("EcShopState", out EcShopState) && EcShopState == "IsStop")
            {
                sb.Append(" and p.Stt = 0 ");
            }
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                // The keyword is wrapped in % for a contains match, so "AB" becomes "%AB%" and is
                // tested against ERP code, ERP name, shop SKU number and shop SKU name.
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                sb.Append(" and (p.GoodsCode like @EcShopSkuNo or p.GoodsName like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps only products that have a mapping row and "2" keeps only those without
                // one; other values do not filter.
                switch (RelationsType)
                {
                    case "1": //关联
                        sb.Append(" and qp.ID is not null"); break;
                    case "2": //未关联
                        sb.Append(" and qp.ID is null"); break;
                    default: break;
                }

            }
            return sb.ToString();

        }
        #region 产品关联
        /// <summary>
        /// 获取产品对照表中的数据
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // shopID is put into the join condition rather than the WHERE clause, so goods without
            // a mapping for this shop still appear with null qp columns.
            db.AddSelect("Goods p LEFT JOIN RaldalinProductRelations qp on p.GoodsId=qp.ErpProductID and qp.shopID=" + shopID, "p.GoodsId");
            db.AddFilter("sonnum=0");
            // RelationsType "1" keeps mapped products and "2" keeps unmapped ones; any other value
            // adds no filter.
            if (RelationsType == "1")//关联
            {
                db.AddFilter("qp.ID is not null");
            }
            else if (RelationsType == "2")//未关联
            {
                db.AddFilter("qp.ID is null");
            }
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,qp.IsEcDelete,p.rec as ErpProductID,
                        p.usercode as ErpProductNo,p.fullname as ErpProductName,p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,
                        qp.CreateTime,qp.OwnerName,qp.OwnerNo,qp.OwnerID ";
            if (!string.IsNullOrEmpty(EcShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                db.AddFilter("(p.usercode like @EcShopSkuNo or p.fullname like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            int PageCounts;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out PageCounts);
            list = dt.ToEntitiyList<RaldalinProductRelations>();
            // The ERP ids of the returned page are joined with commas and the trailing comma is
            // trimmed before GetItems runs; an empty page gives "", and GetItems then returns an
            // empty list.
            string erpIds = "";
            foreach (var product in list)
            {
                erpIds += product.ErpProductID + ",";
            }
            var items = GetItems(db, erpIds.TrimEnd(','), shopID);
            for (int i = 0; i < list.Count; i++)
            {
                list[i].items = items.FindAll(x => x.ErpProductID == list[i].ErpProductID);
            }
            return list;
        }

        /// <summary>
        /// Looks up mappings for one exact shop SKU number or ERP code or name, reading the first
        /// page of at most ten rows from the ptype table.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int pageCounts = 0;
            int pageCurrent = 1;
            int rowCount = 0;
            db.PageSize = 10;
            // The join keeps ptype rows without a mapping for this shop, and these filters
            // restrict the result to non-deleted, top-level rows of typeflag 0 whose typeid is not
            // '00000'.
            db.AddSelect("ptype p LEFT JOIN RaldalinProductRelations qp on p.rec=qp.ErpProductID and qp.shopID=" + shopId, "p.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("p.typeid!='00000'");
            db.AddFilter("p.typeflag=0");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.rec as ErpProductID,
                        p.usercode as ErpProductNo,p.fullname as ErpProductName,p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,
                        qp.CreateTime,qp.OwnerName,qp.OwnerNo,qp.OwnerID ";
            // Unlike the paged overload, this match uses = instead of LIKE, so only exact values
            // are found.
            if (!string.IsNullOrEmpty(ecShopSkuNo))
            {
                db.AddInParam("ecShopSkuNo", ecShopSkuNo);
                db.AddFilter("(p.usercode = @ecShopSkuNo or p.fullname = @ecShopSkuNo or qp.EcShopSkuNo = @ecShopSkuNo or qp.EcShopSkuName = @ecShopSkuNo)");
            }
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCounts);
            var list = dt.ToEntitiyList<RaldalinProductRelations>();

            string erpIds = "";
            foreach (var product in list)
            {
                erpIds += product.ErpProductID + ",";
            }
            var items = GetItems(db, erpIds.TrimEnd(','), shopId);
            for (int i = 0; i < list.Count; i++)
            {
                list[i].items = items.FindAll(x => x.ErpProductID == list[i].ErpProductID);
            }
            return list;
        }
        #endregion

        #region 商品状态
        /// <summary>
        /// 获取可以关联的商品
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinProductRelations qp inner JOIN Goods p on p.GoodsId=qp.ErpProductID and qp.shopID=" + shopID, "qp.ErpProductID");
            db.ColumnNames = @"p.GoodsId as ErpProductID,p.GoodsCode as ErpProductNo,p.GoodsName as ErpProductName ";

            db.AddWhereByTextBox("p.GoodsCode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.GoodsName", ErpProductName, QueryOperator.Like);
            int PageCounts;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out PageCounts);
            list = dt.ToEntitiyList<RaldalinProductRelations>();
            return list;
        }

        /// <summary>
        /// Builds a UNION ALL of one subquery for each reason code selected in ReasonType and pages
        /// over the combined rows. Each subquery returns ErpProductID, ErpProductNo,
        /// ErpProductName, IsStop, Reason and message.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int PageCounts;
            // Extra condition for reasons 1 and 2 that leaves out a product when another Goods row
            // has the same GoodsCode or the same GoodsName.
            string where = "and NOT EXISTS(\r\n                select GoodsCode from Goods  where p.SonNum = 0 and p.Stt=1 and p.GoodsId<> GoodsId and GoodsCode = p.GoodsCode \r\n                )\r\n                and NOT EXISTS(\r\n                    select GoodsCode from Goods  where p.SonNum = 0 and p.Stt=1 and p.GoodsId<> GoodsId\r\n                    and p.GoodsName = GoodsName \r\n                )";
            string sql = "";
            // Each branch looks for its digit anywhere in ReasonType. For example "2,6" turns on
            // the updated-product and failed-upload parts.
            if (ReasonType.IndexOf('1') > -1)//上线未关联
            {
                // Active top-level goods with no mapping in this shop. Products that already have
                // a state-1 failure row for this shop are left out.
                sql += string.Format(@"
                            select p.GoodsId as ErpProductID,p.GoodsCode as ErpProductNo,p.GoodsName as ErpProductName,p.Stt as IsStop,1 as Reason,'新增' as message
                            from Goods p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsId and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsId and qpf.shopID={1} and qpf.state=1
                            where p.SonNum=0 and p.Stt=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            {2}", shopID, shopID, where);
            }
            if (ReasonType.IndexOf('2') > -1)//上线已关联的，但有更新的
            {
                // Every branch after the first puts " union ALL " in front of its subquery so the
                // parts can be joined.
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Mapped active goods whose Goods.UpdateTag no longer equals the ProductUpdateTime
                // stored on the mapping, excluding those with a state-2 failure row.
                sql += string.Format(@"
                           select p.GoodsId as ErpProductID,p.GoodsCode as ErpProductNo,p.GoodsName as ErpProductName,p.Stt as IsStop,2 as Reason,'修改' as message
                            from Goods p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsId and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsId and qpf.shopID={1} and qpf.state=2
                            where p.SonNum=0 and p.Stt=1 and qp.ErpProductID is not NULL and qpf.ErpProductID is null
                            and qpf.ErpProductID is null 
                            and p.UpdateTag!=qp.ProductUpdateTime
                           {2}", shopID, shopID, where);
            }
            if (ReasonType.IndexOf('3') > -1)//已关联但上线不存在的
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Mappings whose ERP product has no matching Goods row any more, excluding those
                // with a state-3 failure row.
                sql += string.Format(@"
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,p.Stt as IsStop,3 as Reason,'删除' as message
                            from RaldalinProductRelations qp 
                            LEFT JOIN Goods p on qp.ErpProductID=p.GoodsId
                            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=3
                            where p.GoodsId is NULL and qpf.ErpProductID is null and qp.shopID={1}", shopID, shopID);
            }
            if (ReasonType.IndexOf('4') > -1)//ecShopSkuNo重复
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // One row per GoodsCode shared by more than one active top-level product. The id
                // and name come from an arbitrary "top 1" match, and IsStop is fixed at 0.
                sql += @"
                            select (select top 1 p1.GoodsId from Goods p1 where p1.GoodsCode=p.GoodsCode) as ErpProductID,
                            p.GoodsCode as ErpProductNo,
                            (select top 1 p1.GoodsName from Goods p1 where p1.GoodsCode=p.GoodsCode) as ErpProductName,
                             0 as IsStop,
                            4 as Reason,'编号重复' as message
                             from Goods p 
                            where p.SonNum=0 and p.Stt=1  
                            GROUP BY p.GoodsCode HAVING count(1)>1
                              ";
            }
            if (ReasonType.IndexOf('6') > -1)//上传失败
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Products from this shop's state-1 failure rows, with the stored failure message.
                sql += string.Format(@"
                            select p.GoodsId as ErpProductID,p.GoodsCode as ErpProductNo, p.GoodsName as ErpProductName,p.Stt as IsStop,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN Goods p on p.GoodsId=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1 ", shopID);
            }
            if (ReasonType.IndexOf('7') > -1)//ERP上线，上传更新商品信息失败
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Products from this shop's state-2 failure rows, with the stored failure message.
                sql += string.Format(@"
                            select p.GoodsId as ErpProductID,p.GoodsCode as ErpProductNo, p.GoodsName as ErpProductName,p.Stt as IsStop,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN Goods p on p.GoodsId=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                            ", shopID);
            }
            if (ReasonType.IndexOf('8') > -1)//ERP已删除 删除商品失败
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // This shop's state-3 failure rows, with product data taken from the mapping
                // because the Goods row may be gone.
                sql += string.Format(@"
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,qp.IsStop,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={1} and qpf.state=3", shopID, shopID);
            }
            // Reasons 10 and 11 are checked with two-character Contains, since a single-digit test
            // could not tell them apart from 1.
            if (ReasonType.Contains("10"))//ERP商品已关联但状态不对
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Mappings whose stored IsStop does not agree with Goods.Stt. IsStop 0 expects Stt
                // 1, and any other IsStop expects Stt 0; if the Goods row is missing, the
                // comparison with null is not true and the row is left out.
                sql += string.Format(@"
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,p.Stt as IsStop,10 as Reason,'状态' as message
                            from RaldalinProductRelations qp 
                            LEFT JOIN Goods p on qp.ErpProductID=p.GoodsId
                            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=10
                            where  qpf.ErpProductID is null  and p.Stt<>(case  qp.IsStop when 0  then 1 else 0 end) and qp.shopID={1}", shopID, shopID);
            }
            if (ReasonType.Contains("11"))//修改状态失败
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // This shop's state-10 failure rows, with product data and IsStop taken from the
                // mapping.
                sql += string.Format(@"select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,qp.IsStop,11 as Reason ,qpf.message 
                                from RaldalinProductFail qpf
                                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                                where qpf.ShopID={1} and qpf.state=10", shopID, shopID);
            }
            // The combined query becomes derived table y. The reason list and the optional code
            // and name LIKE filters are then applied to y before paging.
            sql = "(" + sql + ")y";
            db.AddSelect(sql, "y.ErpProductID");
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out PageCounts);
            list = dt.ToEntitiyList<RaldalinProductRelations>();
            //商品状态number，与系统所有反
            foreach (var item in list)
            {
                // Inverts the status for every row: an IsStop of 1 becomes 0, and 0 or any other
                // value becomes 1. Rows from the mapping table's IsStop are flipped the same way
                // as rows from Goods.Stt.
                item.IsStop = item.IsStop == 1 ? 0 : 1;
            }
            return list;
        }

        #endregion

        #region 同步商品

        /// <summary>
        /// 获取未关联的上线商品,默认上限1000个
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            int topSize = top < 1 ? 1000 : top;
            return new ProductFZDRPHelper().GetAddProduct(db, raldalinConfig, 1, topSize, "").list;
        }

        /// <summary>
        /// 获取已关联且有更新的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Leaves out products whose GoodsCode is shared with another top-level Goods row.
            string whereCode = " and not EXISTS( select GoodsCode from Goods where  SonNum=0 and GoodsCode=p.GoodsCode and goodsId!=p.GoodsId )";
            var products = new List<RaldalinProductRelations>();

            // {0} is the shop id and {1} the optional "top n" clause. The price fields are
            // constant -1.00 values, and the brand is the trait whose trait type name matches the
            // given literal.
            string sql = @"select {1}  
                qp.EcShopProductID,qp.EcShopSkuID,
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
               '2' as Reason
            from Goods p 
            left join GoodsUnit pu on p.UnitNo=pu.UnitNo
            left join Supplier s on s.SplId=p.DftSplNo
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsId and qp.shopID={0}
            left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsId and qpf.shopID={0} and qpf.state=2
            where 
            p.sonnum=0 and p.GoodsId<>0  and p.stt = 1  and qp.ErpProductID is not NULL and qpf.ErpProductID is null
            and p.UpdateTag!=qp.ProductUpdateTime " + whereCode;

            string topStr = "";
            // top 0 leaves the clause empty, so every matching product is returned.
            if (top != 0)
            {
                topStr = "top " + top;
            }
            products = db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, topStr, PriceTypeTest[raldalinConfig.PriceType]));
            // With no products the method returns at once, before the SKU query, which would
            // otherwise get an empty IN list.
            if (products == null || products.Count<1)
            {
                return products;
            }
            string id = products.Select(x => x.ErpProductID).ToList().ToJoinSqlString();
            // Joining GoodsSKU1 and GoodsSKU2 on GoodsId gives every colour and size pair. A
            // product with 2 colours and 3 sizes yields 6 rows, each with EcShopSkuNo built as
            // code-colour-size, such as "G1-R-M". The LEFT JOIN with the detail table fills
            // EcShopSkuId only for pairs that are already mapped.
            string sqlSku = $@"
                            select 
                            qp.EcShopSkuId,qp.EcShopProductId,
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
                            left join RaldalinProductRelationsDetail qp on qp.ErpProductId=g.GoodsId and qp.ErpColorId=a.SKUId and qp.ErpSizeId=b.SKUID
                            where a.GoodsId in (" + id+") and b.GoodsId in ("+id+")\r\n                            ";
            var skus = db.GetEntityList<RaldalinProductRelationsDetail>(sqlSku);

            foreach (var product in products)
            {
                // Each product gets the SKU rows with its own ERP product id.
                product.items = skus.FindAll(x=>x.ErpProductID==product.ErpProductID);
            }
            return products;
        }

        /// <summary>
        /// 获取ERP已删除的关联商品
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            // In an interpolated string, doubled braces become single braces, so string.Format can
            // later fill {0} with the shop id and {1} with the optional top clause.
            string sql = $@"select {{1}}  qp.ErpProductID,qp.EcShopProductID,qpr.EcShopSkuID,'3' as Reason
            from RaldalinProductRelationsDetail qpr 
            LEFT JOIN RaldalinProductRelations qp on qpr.erpproductid=qp.ErpProductID and qpr.shopid=qp.shopID 
            LEFT JOIN Goods p on qp.ErpProductID=p.GoodsId and qp.shopID={{0}}
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={{0}} and qpf.state=3
            where p.GoodsId is NULL and p.GoodsId<>0  and qpf.ErpProductID is null and qp.shopID={{0}}";

            string topStr = "";
            if (top != 0)
            {
                topStr = "top " + top;
            }
            list = db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, topStr));
            return list;
        }

        #endregion


        #region 客户订单中商家自定义属性同步
        /// <summary>
        /// 客户订单中商家自定义属性同步
        /// </summary>
        /// <returns></returns>
        public override List<global::RALDALIN.Client.Model.CustomField.CustomFieldData> GetCustomFieldData(IDataBase db)
        {
            List<global::RALDALIN.Client.Model.CustomField.CustomFieldData> result = new List<global::RALDALIN.Client.Model.CustomField.CustomFieldData>();

            return result;
        }
        #endregion
        /// <summary>
        /// 根据商品SKU编码查询ERP商品
        /// </summary>
        /// <returns></returns>
        protected override List<RaldalinProductRelationsDetail> GetErpProductByEcShopSkuNo(IDataBase db, string ecShopSkuNo, int shopId)
        {
            string sql = @"
                        select 
                        a.GoodsId as ErpProductID,a.GoodsCode as ErpProductNo,a.GoodsName as ErpProductName,
                        c1.SKCode as ErpColorCode,c1.SKUId as ErpColorId,c1.SKUName as ErpColorName,
                        s1.SKCode as ErpSizeCode,s1.SKUId as ErpSizeId,s1.SKUName as ErpSizeName,
                        STUFF((select ','+CONVERT(varchar(50),t.SKUId) FROM GoodsSKU1 t where t.GoodsId=a.goodsId FOR XML PATH('')),1,1,'') as ErpColorIds,
                        STUFF((select ','+CONVERT(varchar(50),t.SKUId) FROM GoodsSKU2 t where t.GoodsId=a.goodsId FOR XML PATH('')),1,1,'') as ErpSizeIds
                        from Goods a
                        inner join GoodsSKU1 c on a.GoodsId=c.GoodsId
                        left join  SKU1 c1 on c.SKUId=c1.SKUId
                        inner join GoodsSKU2 s on a.GoodsId=s.GoodsId
                        left join  SKU2 s1 on s.SKUId=s1.SKUId
                        where  a.SonNum=0
                        and 
                        (
                        a.GoodsCode=@usercode
                        or a.GoodsCode+'-'+ISNULL(s1.SKCode,'')=@usercode
                        or a.GoodsCode+'_'+ISNULL(s1.SKCode,'')=@usercode

                        or a.GoodsCode+'-'+ISNULL(c1.SKCode,'')=@usercode
                        or a.GoodsCode+'_'+ISNULL(c1.SKCode,'')=@usercode

                        or a.GoodsCode+'-'+ISNULL(s1.SKCode,'')+'-'+ISNULL(c1.SKCode,'')=@usercode
                        or a.GoodsCode+'_'+ISNULL(s1.SKCode,'')+'_'+ISNULL(c1.SKCode,'')=@usercode

                        or a.GoodsCode+'-'+ISNULL(c1.SKCode,'')+'-'+ISNULL(s1.SKCode,'')=@usercode
                        or a.GoodsCode+'_'+ISNULL(c1.SKCode,'')+'_'+ISNULL(s1.SKCode,'')=@usercode
                        )";
            List<string> skc = new List<string>();
            string constr = "-";
            // '-' is checked first, so a value that has both separators is split on '-'. A value
            // with neither separator leaves skc empty and is used unchanged.
            if (ecShopSkuNo.Contains("-"))
            {
                skc = ecShopSkuNo.Split('-').ToList();
            }
            else if (ecShopSkuNo.Contains("_"))
            {
                constr = "_";
                skc = ecShopSkuNo.Split('_').ToList();
            }
            // Only the first three parts are kept, joined with the separator that was found:
            // "A-B-C-D" becomes "A-B-C", which can match a code-colour-size form.
            if (skc.Count > 3)
            {
                ecShopSkuNo = skc[0] + constr + skc[1] + constr + skc[2];
            }
            db.AddInParam("usercode", ecShopSkuNo);
            return db.GetEntityList<RaldalinProductRelationsDetail>(sql);


        }
        /// <summary>
        /// erp根据sku查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="skuIdList"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelationsDetail> GetErpProductByEcSkuId(IDataBase db, int shopId, List<string> skuIdList)
        {
            // Clears parameters left from earlier calls on this db before the IN list is added
            // through the table-parameter helper.
            db.ClearParam();
            string sql = string.Format(@"select a.*,p.GoodsId as ERPType from RaldalinProductRelationsDetail a inner join Goods p on p.GoodsId=a.ErpProductID
              where a.shopId={0} and a.EcShopSkuID in ({1})", shopId, Utils.RaldalinTableParamHelper.getDefaultInSql());
            Utils.RaldalinTableParamHelper.addRaldalinParamTable(db, skuIdList);
            DataTable dt = db.GetDataTable(sql);
            // Returns null, not an empty list, when the query gives no table.
            if (dt == null)
            {
                return null;
            }
            return dt.ToEntitiyList<RaldalinProductRelationsDetail>();
        }

        /// <summary>
        /// Lists mappings in this shop whose stored IsStop disagrees with Goods.Stt and that have
        /// no state-10 failure row, with the status inverted into IsStop.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductStatus(IDataBase db, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            // {{0}} and {{1}} stay as {0} and {1} in the interpolated string and are filled with
            // the shop id and the optional "top n" clause.
            string sql = $@"select {{1}} qp.Id,qp.shopId,qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,p.Stt as IsStop,'10' as Reason
            from RaldalinProductRelations qp LEFT JOIN goods p on qp.ErpProductID=p.GoodsId and qp.shopID={{0}}
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={{0}} and qpf.state=10
            where qpf.ErpProductID is null and qp.shopID={{0}} and p.Stt<>(case qp.IsStop when 0  then 1 else 0 end)";

            string topStr = "";
            if (top != 0)
            {
                topStr = "top " + top;
            }
            list = db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, topStr));
            foreach (var item in list)
            {
                // Goods.Stt 1 becomes IsStop 0, and any other Stt becomes IsStop 1.
                item.IsStop = item.IsStop == 1 ? 0 : 1;
            }
            return list;
        }

    }
}
