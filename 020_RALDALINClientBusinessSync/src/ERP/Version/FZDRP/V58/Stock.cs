/*
 * Reads stock and warehouse data from ERP tables (Goods, GoodsStock, Warehouse) and compares it
 * with a shop's relation tables, overriding the inherited Stock queries. Each method first loads
 * filters, parameters and a derived-table select onto the shared IDataBase object, then runs one
 * paged query or stored procedure, so that state must be in place before the call that executes.
 * The queries separate matched from unmatched stock and warehouses, sort warehouse sync problems
 * by reason, and page ERP stock mapped to shop SKUs and storages. Results become entity lists,
 * usually wrapped in PageResult with row and page counts.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// Stock类,用于库存及仓库相关查询
    /// </summary>
    public class Stock : FZ.FZNET10.Stock
    {
        /// <summary>
        /// 获取满足条件的实际库存列表
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            // Stays empty unless at least one id parses, so the procedure then receives an empty
            // id list.
            string ecshopSkuIds = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                // Parsing the ids and joining them back with commas means the procedure gets a
                // list built from the parsed values, not the raw caller text.
                var listeCIdS = param.EcshopSkuIds.ToInt32List(',');
                if (listeCIdS != null && listeCIdS.Any())
                {
                    ecshopSkuIds = listeCIdS.ToJoinString(',');
                }
            }

            // These parameter names must match the stored procedure's parameters. They are all
            // added before the call because it reads them from the db object.
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", ecshopSkuIds);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);

            // The procedure returns two result sets: the page of rows first, then a single cell
            // holding the total row count.
            var dataSet = db.GetDataSetByProc("Raldalin_GetUnSyncActualStock");
            var dt = dataSet.Tables[0];
            // The total comes from the first cell of the second table, and the page count is
            // worked out from it and the page size.
            var count = dataSet.Tables[1].Rows[0][0].ToString().ToInt32IfNull();

            var list = dt.ToEntitiyList<StockInfo>();
            return new PageResult<List<StockInfo>>()
            {
                data = list,
                pageSize = param.pageSize,
                rowCount = count,
                pageCount = pageHelper.getPageCount(count, param.pageSize)
            };
        }

        /// <summary>
        /// 获取没有匹配的实际库存
        /// </summary>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Collects optional 'and ... like' fragments, which are appended to the WHERE clause
            // through placeholder {2}.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            if (!string.IsNullOrWhiteSpace(ErpProductNo))
            {
                // The value is wrapped in wildcards for a contains match, so ErpProductNo "A1"
                // binds as "%A1%". The same pattern repeats for the next three filters.
                db.AddInParam("GoodsCode", "%" + ErpProductNo + "%");
                stringBuilder.Append(" and p.GoodsCode like @GoodsCode");
            }

            if (!string.IsNullOrWhiteSpace(ErpProductName))
            {
                db.AddInParam("GoodsName", "%" + ErpProductName + "%");
                stringBuilder.Append(" and p.GoodsName like @GoodsName");
            }

            if (!string.IsNullOrWhiteSpace(ErpStorageNo))
            {
                db.AddInParam("WhsCode", "%" + ErpStorageNo + "%");
                stringBuilder.Append(" and s.WhsCode like @WhsCode");
            }

            if (!string.IsNullOrWhiteSpace(ErpStorageName))
            {
                db.AddInParam("WhsName", "%" + ErpStorageName + "%");
                stringBuilder.Append(" and s.WhsName like @WhsName");
            }

            // Lists ERP stock with no shop mapping: rows with no product relation for this
            // SKU1/SKU2 pair, or no storage relation for the warehouse. Grouping by SKU1Id and
            // SKU2Id gives one row per color/size per warehouse with summed Qty. Each SKU name is
            // wrapped in isnull so a missing lookup adds '' and does not turn the whole name NULL.
            // For example, goods "Shirt" with size "M" and no color gives "Shirt M ".
            string sql = string.Format(@"select 
                                p.GoodsId as prec ,p.GoodsCode as ErpProductNo,
                                p.GoodsName+' '+isnull((select SKUName from SKU2 s where s.SKUId=gs.SKU2Id),'')+' '+
                                isnull((select SKUName from SKU1 c where c.SKUId=gs.SKU1Id),'') as ErpProductName,s.WhsId as Krec,
                                s.WhsCode  as ErpStorageNo,s.WhsName as ErpStorageName,sum(gs.Qty) as Qty
                            from GoodsStock gs
                            LEFT JOIN Goods p on p.GoodsId = gs.GoodsId
                            LEFT JOIN Warehouse s on s.WhsId = gs.WhsId
                            LEFT JOIN RaldalinProductRelationsDetail qpd on qpd.ErpProductID = p.GoodsId and qpd.ErpSizeId=gs.SKU2Id and qpd.ErpColorID=gs.SKU1Id and qpd.shopID={0}
                            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.WhsId and qs.shopID={1}
                            where (qpd.EcShopSkuID is NULL or qs.EcShopStorageID is NULL) {2}
                            group by p.GoodsId,p.GoodsCode,p.GoodsName,s.WhsId,s.WhsCode,s.WhsName,gs.SKU2Id,gs.SKU1Id
                    ", shopID, shopID, stringBuilder);
            // Page size and the derived-table select must both be set before GetResultToTable,
            // which pages the subquery keyed on y.prec.
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ") y", "y.prec");

            return db.GetResultToTable(pageCurrent, out rowCount, out int pageCount).ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// 获取已经匹配的实际库存
        /// </summary>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Builds the same wildcard filters as GetStockCanNot, appended here through
            // placeholder {1}.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            if (!string.IsNullOrWhiteSpace(ErpProductNo))
            {
                db.AddInParam("GoodsCode", "%" + ErpProductNo + "%");
                stringBuilder.Append(" and p.GoodsCode like @GoodsCode");
            }

            if (!string.IsNullOrWhiteSpace(ErpProductName))
            {
                db.AddInParam("GoodsName", "%" + ErpProductName + "%");
                stringBuilder.Append(" and p.GoodsName like @GoodsName");
            }

            if (!string.IsNullOrWhiteSpace(ErpStorageNo))
            {
                db.AddInParam("WhsCode", "%" + ErpStorageNo + "%");
                stringBuilder.Append(" and s.WhsCode like @WhsCode");
            }

            if (!string.IsNullOrWhiteSpace(ErpStorageName))
            {
                db.AddInParam("WhsName", "%" + ErpStorageName + "%");
                stringBuilder.Append(" and s.WhsName like @WhsName");
            }

            // Lists rows already stored in RaldalinStock for this shop, with product, storage and
            // timestamps. The name is built as goods-color,size, for example "Shirt-Red,M". Unlike
            // GetStockCanNot, the SKU names are not wrapped in isnull, so the full name relies on
            // both lookups finding a row.
            string sql = string.Format(@"select
                                qsk.id,p.GoodsId as prec ,p.GoodsCode as ErpProductNo,
                                p.GoodsName+'-'+(select SKUName from SKU1 c where c.SKUId=qsk.ErpColorID)+','+(select SKUName from SKU2 s where s.SKUId=qsk.ErpSizeID) as ErpProductName,
                                s.WhsId as krec,s.WhsCode as ErpStorageNo,s.WhsName as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime
                            from RaldalinStock qsk
                            LEFT JOIN RaldalinProductRelationsDetail qpd on qsk.ErpProductID=qpd.ErpProductID and qsk.ShopID=qpd.shopid and qpd.ErpSizeID=qsk.ErpSizeID and qpd.erpColorID=qsk.ErpColorId
                            LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
                            LEFT JOIN Goods p on p.GoodsId = qsk.ErpProductID
                            LEFT JOIN Warehouse s on s.WhsId = qsk.ErpStorageID
                            where qsk.shopid={0}
                            {1}
            ", shopID, stringBuilder);
            // Pages on y.id, the RaldalinStock row id.
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ") y", "y.id");

            return db.GetResultToTable(pageCurrent, out rowCount, out int pageCount).ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// check,获取ERP已经不存在的店铺仓库对应记录
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {

        }

        /// <summary>
        /// 获取店铺仓库对应列表
        /// </summary>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Starts from every warehouse and left-joins this shop's relations. Warehouses without
            // a relation still appear, with null qs columns.
            db.PageSize = pageSize;
            db.AddSelect("Warehouse s LEFT JOIN RaldalinStorageRelations qs on s.WhsId=qs.ErpStorageID and qs.shopID=" + shopID, "s.WhsId");
            //匹配状态


            db.AddFilter(@"s.sonnum<=0");
            // RelationsType "1" keeps only warehouses that have a relation and "2" only those
            // without one. Any other value, null included, adds no filter and returns both.
            if (RelationsType == "1")
            {
                db.AddFilter(@"qs.ID is not null");
            }  
            else if (RelationsType == "2")
            {
                db.AddFilter(@"qs.ID is null");
            }

            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.WhsId as ErpStorageID,
                                s.WhsCode as ErpStorageNo,s.WhsName as ErpStorageName,qs.CreateTime";
            // The values passed as EcShopStorageNo and EcShopStorageName are matched against the
            // ERP warehouse code and name columns.
            db.AddWhereByTextBox("s.WhsCode", EcShopStorageNo);
            db.AddWhereByTextBox("s.WhsName", EcShopStorageName);

            return db.GetResultToTable(pageCurrent, out rowCount, out int pageCount).ToEntitiyList<RaldalinStorageRelations>();
        }



        /// <summary>
        ///获取已经匹配的ERP仓库列表
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Because shopID sits in the join condition, relations belonging to other shops find
            // no warehouse. The not-null filter below then drops them, along with relations whose
            // warehouse no longer exists.
            db.AddSelect("RaldalinStorageRelations qs LEFT JOIN Warehouse s on s.WhsId=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");

            db.AddFilter(@"s.WhsId is not null");
            db.ColumnNames = @"s.WhsId as ErpStorageID,s.WhsCode  as ErpStorageNo,s.WhsName as ErpStorageName ";
            db.AddWhereByTextBox("s.WhsCode", ErpStorageNo);
            db.AddWhereByTextBox("s.WhsName", ErpStorageName);
            return db.GetResultToTable(pageCurrent, out rowCount, out int pageCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 获取因为特定原因没有匹配成功的仓库列表
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // String.Split never returns an empty array, so an empty ReasonType gives [""] and
            // counts as search-all, as does any "0" entry. For example, "2,3" builds only the
            // reason 2 and 3 queries, joined by union ALL.
            var reasons = ReasonType.Split(',');
            var isSearchAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");
            StringBuilder stringBuilder = new StringBuilder();
            // Reason 1, new: leaf warehouses with no relation and no fail record whose code and
            // name are each unique among all warehouses. The g1/g2 joins match only duplicated
            // codes or names, so requiring them null excludes duplicates.
            if (isSearchAll || reasons.Contains("1"))
            {
                stringBuilder.AppendFormat(@"
                  select s.WhsId as ErpStorageID,s.WhsCode  as ErpStorageNo,s.WhsName as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from Warehouse s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.WhsId and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.WhsId and qpf.shopID={0} 
                left join (select WhsCode,count(0) as num from Warehouse s  GROUP BY s.WhsCode) g1 on g1.WhsCode=s.WhsCode and g1.num>1
                left join (select WhsName,count(0) as num from Warehouse s GROUP BY s.WhsName) g2 on g2.WhsName=s.WhsName and g2.num>1
                where s.sonnum<=0  and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null 
                and g1.WhsCode is null and g2.WhsName is null
               ", shopID);
            }
            // Each branch adds union ALL only if an earlier branch wrote SQL. All branches return
            // the same six columns in the same order so the union lines up.
            if (isSearchAll || reasons.Contains("2"))
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.AppendLine(" union ALL ");
                }
                stringBuilder.AppendFormat(@" 
                --修改
                select s.WhsId as ErpStorageID,s.WhsCode  as ErpStorageNo,s.WhsName as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from Warehouse s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.WhsId and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.WhsId and qpf.shopID={0} 
                left join (select WhsCode,count(0) as num from Warehouse s  GROUP BY s.WhsCode) g1 on g1.WhsCode=s.WhsCode and g1.num>1
                left join (select WhsName,count(0) as num from Warehouse s  GROUP BY s.WhsName) g2 on g2.WhsName=s.WhsName and g2.num>1
                where s.sonnum<=0  and qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.WhsName!=qs.ErpStorageName or s.WhsCode!=qs.ErpStorageNo) 
                and g1.WhsCode is null and g2.WhsName is null
                ", shopID);
            }
            // Reason 3, deleted: relations for this shop whose ERP warehouse no longer exists and
            // that have no fail record.
            if (isSearchAll || reasons.Contains("3"))
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.AppendLine(" union ALL ");
                }
                stringBuilder.AppendFormat(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs 
                LEFT JOIN Warehouse s on qs.ErpStorageID=s.WhsId and qs.shopID={0} 
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={0} 
                where s.WhsId is NULL and qs.shopID={0}  and qpf.ErpStorageID is null
                ", shopID);
            }
            // Reason 4, duplicates: one row per leaf warehouse code shared by more than one
            // warehouse, and one per shared name. Id and the other field come from an arbitrary
            // top 1 match. Append is used because this SQL has no shop placeholder.
            if (isSearchAll || reasons.Contains("4"))
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.AppendLine(" union ALL ");
                }
                stringBuilder.Append(@" 
               --编号重复
                select (select top 1 s1.WhsId from Warehouse s1 where s1.WhsCode=s.WhsCode) as ErpStorageID,
                s.WhsCode  as ErpStorageNo,
                (select top 1 s1.WhsName from Warehouse s1 where s1.WhsCode=s.WhsCode) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from Warehouse s 
                where  s.sonnum=0 GROUP BY s.WhsCode HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.WhsId from Warehouse s1 where s1.WhsName=s.WhsName) as ErpStorageID,
                (select top 1 s1.WhsCode from Warehouse s1 where s1.WhsName=s.WhsName) as ErpStorageNo,
                s.WhsName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from Warehouse s 
                where  s.sonnum=0 GROUP BY s.WhsName HAVING count(1)>1 ");
            }
            // Reason 5, failures: this shop's fail records whose warehouse still exists, carrying
            // the stored failure message.
            if (isSearchAll || reasons.Contains("5"))
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.AppendLine(" union ALL ");
                }
                stringBuilder.AppendFormat(@"
                 ---失败列表
                select s.WhsId as ErpStorageID,s.WhsCode  as ErpStorageNo,s.WhsName as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN Warehouse s on qs.ErpStorageID=s.WhsId and qs.shopID={0}
                where s.WhsId is not NULL and qs.shopID={0}
                ", shopID);
            }

            // Reached when no listed reason is recognized, for example ReasonType "9". The method
            // then returns null with rowCount 0 rather than running an empty query.
            if (string.IsNullOrEmpty(stringBuilder.ToString()))
            {
                rowCount = 0;
                return null;
            }

            db.PageSize = pageSize;
            // The union is wrapped as derived table y keyed on ErpStorageID, so the code and name
            // text filters below apply to every reason alike.
            db.AddSelect($@"
                ({stringBuilder.ToString()}) y", "y.ErpStorageID");

            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName);

            return db.GetResultToTable(pageCurrent, out rowCount, out int pageCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// SKU:分页库位列表
        /// </summary>
        public override PageResult<List<KtypeInfo>> GetKtypePageList(IDataBase db, QueryKtypeInfoParam param)
        {
            // Lists leaf warehouses (SonNum = 0) under the ktype column names expected by
            // KtypeInfo.
            string sql = " \r\n                       select  WhsId as ktypeid,WhsCode as kusercode,WhsName as kfullname,SonNum as soncount,WhsId as Krec \r\n                        from Warehouse \r\n                        where SonNum=0 ";

            db.PageSize = param.pageSize;
            db.AddSelect($@"
                ({sql.ToString()}) y", "y.Krec");
            // excludeKIds chooses not in or in. If no id parses, "0" keeps the list syntactically
            // valid. For example, KIds "3,5" with excludeKIds true adds " y.krec  not in  (3,5) ".
            if (!string.IsNullOrEmpty(param.KIds))
            {
                string excludeKIdSql = param.excludeKIds ? " not in " : "in";
                var kIdList = param.KIds.ToInt32List(',');
                string kIds = kIdList != null && kIdList.Any() ? kIdList.ToJoinString(',') : "0";
                db.AddFilter(" y.krec " + excludeKIdSql + " (" + kIds + ") ");
            }
            // The keyword matches only the warehouse full name.
            if (!string.IsNullOrEmpty(param.keyword))
            {
                db.AddWhereByTextBox("y.kfullname", param.keyword);
            }
            int rowCount = 0;
            int pageCount = 0;
            // The page is taken at param.pageIndex, and the row and page counts come back from the
            // db object.
            var dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<KtypeInfo>>
            {
                data = dt.ToEntitiyList<KtypeInfo>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = param.pageSize
            };
        }

        /// <summary>
        /// Only shops whose ecshopType is 17 get stock data. Every other type gets an empty page
        /// with null data, zero counts and the requested page size.
        /// </summary>
        public override PageResult<List<ErpStockInfo>> GetStockPageList(IDataBase db, QueryPageParam query)
        {
            //店铺类型为17时查询库存
            if (query.RaldalinConfig.ecshopType == 17)
            {
                return GetStockPageListToKMC(db, query);
            }

            return new PageResult<List<ErpStockInfo>>()
            {
                data = null,
                pageCount = 0,
                rowCount = 0,
                pageSize = query.pageSize
            };
        }


        /// <summary>
        /// Pages ERP stock that is mapped to both a shop SKU and a shop storage for query.shopId.
        /// Optional comma-separated filters from dicWhere each become a table parameter joined
        /// inside the query.
        /// </summary>
        public virtual PageResult<List<ErpStockInfo>> GetStockPageListToKMC(IDataBase db, QueryPageParam query)
        {
            // This instance is replaced by the one built after the query runs.
            PageResult<List<ErpStockInfo>> pageResult = new PageResult<List<ErpStockInfo>>();

            int rowCount, pageCount;
            string skus, ecSkus, stockNo, ecSkNo;

            string strWhere = "";


            // Each filter gets its own table-parameter name and alias, so several can be combined.
            // Every inner join keeps only rows whose column matches one of the listed values.
            if (query.dicWhere.TryGetValue("ecSkus", out ecSkus) && !string.IsNullOrWhiteSpace(ecSkus))
            {
                string[] ids = ecSkus.Split(',');
                RaldalinTableParamHelper.addRaldalinParamTable(db, ids.ToList(), "ecId", "RaldalinTableParam_ecSkus");
                strWhere += @" inner join @RaldalinTableParam_ecSkus ecSkus on e.EcShopSkuNo=ecSkus.ecId";
            }

            if (query.dicWhere.TryGetValue("ecStockNo", out ecSkNo) && !string.IsNullOrWhiteSpace(ecSkNo))
            {
                string[] ids = ecSkNo.Split(',');
                RaldalinTableParamHelper.addRaldalinParamTable(db, ids.ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                strWhere += @" inner join @RaldalinTableParam_ecStockNo ecSkNo on d.EcShopStorageNo=ecSkNo.ecId";
            }

            if (query.dicWhere.TryGetValue("skus", out skus) && !string.IsNullOrWhiteSpace(skus))
            {
                string[] ids = skus.Split(',');
                RaldalinTableParamHelper.addRaldalinParamTable(db, ids.ToList(), "ecId", "RaldalinTableParam_skus");
                strWhere += @" inner join @RaldalinTableParam_skus skus on p.GoodsCode=skus.ecId";
            }

            // The stockNo filter compares against the ERP storage number stored on the relation
            // row, not the warehouse table's own code.
            if (query.dicWhere.TryGetValue("stockNo", out stockNo) && !string.IsNullOrWhiteSpace(stockNo))
            {
                string[] ids = stockNo.Split(',');
                RaldalinTableParamHelper.addRaldalinParamTable(db, ids.ToList(), "ecId", "RaldalinTableParam_stockNo");
                strWhere += @" inner join @RaldalinTableParam_stockNo stockNo on d.ErpStorageNo=stockNo.ecId";
            }

            // Inner joins keep only goods with a product relation for this shop, stock rows
            // matching that relation's color and size, and warehouses with a storage relation for
            // the shop. Grouping by shop storage sums quantities across all ERP warehouses mapped
            // to the same shop storage. stockId, stockNo and stockName are returned as empty
            // strings and Price as 0.
            string sql = $@"select p.goodsId skuid,p.GoodsCode skuCode,p.GoodsName skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                            '' stockId,'' stockNo,'' stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,
                              sum(isnull(a.Qty,0)) Qty,0 Price
                           from goods p 
                            inner join RaldalinProductRelationsDetail e on e.ErpProductID = p.goodsId  and e.shopID = {query.shopId}
						    inner join GoodsStock a on a.GoodsId=p.goodsId  and e.ErpColorId=a.sku1Id and e.ErpSizeId=a.sku2Id
			                inner join Warehouse k on k.WhsId=a.WhsId 
						    inner join RaldalinStorageRelations d on d.ErpStorageID = k.WhsId  and d.shopID = {query.shopId}  
                            {strWhere}
                             where p.sonnum= 0
							group by p.goodsId,p.GoodsCode,p.GoodsName,e.EcShopSkuID,e.EcShopSkuNo,e.EcShopSkuName,d.EcShopStorageID,d.EcShopStorageNo,d.EcShopStorageName";

            db.PageSize = query.pageSize;
            // The grouped query is paged as a derived table keyed on skuid, shop SKU and shop storage.
            db.AddSelect("(" + sql + ")y", "y.skuid,y.ecSkuId,y.ecStockId");

            #region 查询准备

            // Row and page counts come from the paging call and are copied into the result with
            // the mapped rows.
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            pageResult = new PageResult<List<ErpStockInfo>>
            {
                data = dt.ToEntitiyList<ErpStockInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };

            #endregion
            return pageResult;
        }
    }
}
