/*
 * Compares storage rows in the Stock table and product rows in ptype with this shop's Raldalin
 * relation, failure and stock tables, overriding the HH.V133 stock queries. Most listing methods
 * build SQL text and register each LIKE filter as a named parameter with db.AddInParam. They then
 * wrap the text as derived table y through db.AddSelect, along with one column of y, and read a
 * single page with GetResultToTable. Parameters must therefore be added to the same db before that
 * read. The actual-stock list calls a stored procedure instead, and three batch lookups each
 * return one batch row chosen by a different sort order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class Stock : HH.V133.Stock
    {
        /// <summary>
        /// Deletes this shop's relations whose ErpStorageID no longer matches any Stock.krec; the
        /// left join combined with s.krec is null finds them. The subquery itself scans relations
        /// of every shop, and only the outer shopId condition limits the delete to this shop.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            string sql = string.Format(@"delete from RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join Stock s on s.krec=qs.ErpStorageID
                                          where s.krec is null) and shopId={0}", shopId);
            db.ExecSQL(sql);
        }

        #region sql库存接口
        /// <summary>
        /// Lists every Stock row with deleted=0 and ksonnum=0, together with this shop's relation
        /// where one exists. The EcShopStorageNo and EcShopStorageName filter values are matched
        /// against the ERP kusercode and kfullname columns.
        /// </summary>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName,
            string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The shopID test sits in the join rather than in the where clause. Storage rows
            // without a relation for this shop therefore still appear, with null qs columns,
            // instead of being dropped.
            string sql = string.Format(@"select qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.krec as ErpStorageID,
                            s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,qs.CreateTime
                            from Stock s LEFT JOIN RaldalinStorageRelations qs on s.krec=qs.ErpStorageID and qs.shopID={0}
                            where deleted=0 and ksonnum=0", shopID);
            // RelationsType "1" keeps only related rows and "2" only unrelated ones; any other
            // value, including null, keeps both.
            if (RelationsType == "1")
            {
                sql = sql + " and qs.ID is not null";
            }
            else if (RelationsType == "2")
            {
                sql = sql + " and qs.ID is null";
            }
            // Each filter is wrapped in % for a contains match; for example, "A1" becomes "%A1%"
            // and matches the code "WA1-2".
            if (!string.IsNullOrWhiteSpace(EcShopStorageNo))
            {
                db.AddInParam("EcShopStorageNo", "%" + EcShopStorageNo + "%");
                sql = sql + " and s.kusercode like @EcShopStorageNo";
            }
            if (!string.IsNullOrWhiteSpace(EcShopStorageName))
            {
                db.AddInParam("EcShopStorageName", "%" + EcShopStorageName + "%");
                sql = sql + " and s.kfullname like @EcShopStorageName";
            }
            db.AddSelect(@"(" + sql + ") y", "y.ErpStorageID");
            db.PageSize = pageSize;
            int count;
            // rowCount receives the total number of rows across all pages, and the second count
            // output is discarded.
            return db.GetResultToTable(pageCurrent, out rowCount, out count).ToEntitiyList<RaldalinStorageRelations>();
        }

        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
        {
            // The relation table drives the join, so shop filtering happens through it. A relation
            // from another shop fails the join, gets null s columns and is then removed by s.krec
            // is not null.
            string sql = string.Format(@"select s.krec as ErpStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName
                            from RaldalinStorageRelations qs LEFT JOIN stock s on s.krec=qs.ErpStorageID and qs.shopID={0}
                            where s.krec is not null and s.deleted=0 and s.ksonnum=0", shopID);
            if (!string.IsNullOrWhiteSpace(ErpStorageNo))
            {
                db.AddInParam("ErpStorageNo", "%" + ErpStorageNo + "%");
                sql = sql + " and s.kusercode like @ErpStorageNo";
            }
            if (!string.IsNullOrWhiteSpace(ErpStorageName))
            {
                db.AddInParam("ErpStorageName", "%" + ErpStorageName + "%");
                sql = sql + " and s.kfullname like @ErpStorageName";
            }
            db.AddSelect(@"(" + sql + ") y", "y.ErpStorageID");
            db.PageSize = pageSize;
            int count;
            return db.GetResultToTable(pageCurrent, out rowCount, out count).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// Unions one SQL block per requested reason code and pages the combined rows. Every block
        /// yields ErpStorageID, ErpStorageNo, ErpStorageName, Reason, EcShopStorageID and message
        /// in that order, so any new block must keep the same columns for the union to line up.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType must not be null, because Split is called on it directly.
            var reasonTypearr = ReasonType.Split(',');
            // An empty ReasonType splits into a single empty element and selects every block, as
            // does any "0" in the list. For example, "1,3" builds only the reason 1 and reason 3
            // blocks.
            bool isAll = !reasonTypearr.Any() || reasonTypearr.Contains("0") || reasonTypearr.Contains("");
            var sql = new StringBuilder();
            var sqlOnWhere = new StringBuilder();
            // The same code and name filters are appended to every reason block; reason 3 reads
            // them from the relation row instead of the s alias.
            if (!string.IsNullOrWhiteSpace(ErpStorageNo))
            {
                db.AddInParam("ErpStorageNo", "%" + ErpStorageNo + "%");
                sqlOnWhere.Append(" and s.kusercode like @ErpStorageNo");
            }
            if (!string.IsNullOrWhiteSpace(ErpStorageName))
            {
                db.AddInParam("ErpStorageName", "%" + ErpStorageName + "%");
                sqlOnWhere.Append(" and s.kfullname like @ErpStorageName");
            }

            //新增
            if (isAll || reasonTypearr.Contains("1"))
            {
                // Reason 1 covers live storage rows that have neither a relation nor a failure
                // record for this shop. It excludes any row whose code or full name is shared by
                // another live row, since the g1 and g2 joins only match groups with num>1.
                sql.Append($@"
                   select s.krec as ErpStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from stock s LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.krec and qs.shopID={shopID}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.krec and qpf.shopID={shopID} 
                left join (select kusercode,count(0) as num from stock s where s.deleted=0 and s.ksonnum=0 GROUP BY s.kusercode) g1 on g1.kusercode=s.kusercode and g1.num>1
                left join (select kFullName,count(0) as num from stock s where s.deleted=0 and s.ksonnum=0 GROUP BY s.kFullName) g2 on g2.kFullName=s.kFullName and g2.num>1
                where s.deleted=0 and s.ksonnum=0 and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and g1.kusercode is null and g2.kfullname is null
                {sqlOnWhere}
               ");
            }
            // Reason 2 covers related rows whose current code or full name differs from the values
            // stored on the relation. It applies the same failure and duplicate exclusions as
            // reason 1.
            if (isAll || reasonTypearr.Contains("2"))
            {
                // union ALL is written only after an earlier block, so the combined text never
                // starts with a union.
                if (sql.Length > 0)
                    sql.AppendLine(" union ALL ");
                sql.Append($@" 
                --修改
                 select s.krec as ErpStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from stock s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.krec and qs.shopID={shopID}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.krec and qpf.shopID={shopID} 
                left join (select kusercode,count(0) as num from stock s where s.deleted=0 and s.ksonnum=0 GROUP BY s.kusercode) g1 on g1.kusercode=s.kusercode and g1.num>1
                left join (select kFullName,count(0) as num from stock s where s.deleted=0 and s.ksonnum=0 GROUP BY s.kFullName) g2 on g2.kFullName=s.kFullName and g2.num>1
                where s.deleted=0 and s.ksonnum=0 and qs.ErpStorageID is not NULL and qpf.ErpStorageID is null
                and (s.kFullName!=qs.ErpStorageName or s.kUserCode!=qs.ErpStorageNo) 
                and g1.kusercode is null and g2.kfullname is null
                {sqlOnWhere}
                ");
            }
            if (isAll || reasonTypearr.Contains("3"))
            {
                if (sql.Length > 0)
                    sql.AppendLine(" union ALL ");
                // Reason 3 starts from the relation rows, where s is null for a removed storage
                // row. The filters are therefore rewritten to use the relation's stored code and
                // name.
                var sqlOnWhereRelation = sqlOnWhere.ToString().Replace("s.kusercode", "qs.ErpStorageNo").Replace("s.kfullname", "qs.ErpStorageName");
                // A relation counts as removed when no Stock row with deleted=0 joins to it.
                // Because the shopID test inside the join cannot drop relation rows, qs.shopID is
                // repeated in the where clause to keep only this shop's relations.
                sql.Append($@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs LEFT JOIN stock s on qs.ErpStorageID=s.krec and qs.shopID={shopID} and s.deleted=0 
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={shopID}
                where s.krec is NULL and qs.shopID={shopID}  and qpf.ErpStorageID is null
                {sqlOnWhereRelation}
                ");
            }
            if (isAll || reasonTypearr.Contains("4"))
            {
                if (sql.Length > 0)
                    sql.AppendLine(" union ALL ");
                // Reason 4 reports one row per duplicated code and one per duplicated full name
                // among live rows, and EcShopStorageID is the constant '0'. The id and the other
                // field come from one matching row picked with limit 1. Filters run before GROUP
                // BY, so they limit which rows are counted: two rows sharing a code, only one of
                // which matches the name filter, are not reported.
                sql.Append($@" 
               --编号重复
                select (select s1.krec from stock s1 where s1.kUserCode=s.kUserCode limit 1) as ErpStorageID,
                s.kUserCode as ErpStorageNo,
                (select s1.kfullname from stock s1 where s1.kUserCode=s.kUserCode limit 1) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from stock s 
                where s.deleted=0 and s.ksonnum=0 {sqlOnWhere} GROUP BY s.kUserCode HAVING count(1)>1
                UNION all--名称重复
                select (select s1.krec from Stock s1 where s1.kFullName=s.kFullName limit 1) as ErpStorageID,
                (select s1.kUserCode from stock s1 where s1.kFullName=s.kFullName limit 1) as ErpStorageNo,
                s.kFullName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from stock s 
                where s.deleted=0 and s.ksonnum=0 {sqlOnWhere} GROUP BY s.kFullName HAVING count(1)>1 ");
            }
            if (isAll || reasonTypearr.Contains("5"))
            {
                if (sql.Length > 0)
                    sql.AppendLine(" union ALL ");
                // Reason 5 lists this shop's failure records with their stored message. The Stock
                // join only supplies the current code and name; these stay null when no storage
                // row matches, and such rows drop out whenever a code or name filter is set.
                sql.Append($@"
                 ---失败列表
                 select qs.ErpStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,5 as Reason,'0' as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN stock s on qs.ErpStorageID=s.krec and qs.shopID={shopID}
                where qs.shopID={shopID} {sqlOnWhere}
                ");
            }
            // Reached only when the list names no known reason, such as "7" or "x". In that case
            // rowCount is set to 0 and the method returns null rather than an empty list.
            if (string.IsNullOrEmpty(sql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.AddSelect($@"({sql}) y", "y.ErpStorageID");

            db.PageSize = pageSize;
            int count;
            return db.GetResultToTable(pageCurrent, out rowCount, out count).ToEntitiyList<RaldalinStorageRelations>();
        }

        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists product and storage pairs that hold quantity in GoodsStocks but lack either a
            // product relation with a shop SKU or a storage relation with a shop storage id for
            // this shop. Quantities are first summed per ptypeid and KtypeId; for example, rows of
            // 3 and 4 for the same pair give Qty 7. The where clause repeats the join keys, so
            // pairs whose ptype or Stock row is missing drop out despite the left joins.
            var sql = string.Format(@"
            select p.prec ,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,s.krec,
                    s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,gs.Qty
            from (select ptypeid,KtypeId,SUM(qty) as qty from GoodsStocks  GROUP BY ptypeid,KtypeId) gs 
            LEFT JOIN ptype p on p.ptypeid = gs.ptypeid
            LEFT JOIN stock s on s.ktypeid = gs.ktypeid
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID::int = p.prec and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.krec and qs.shopID={1}
            where gs.ptypeid=p.ptypeid and gs.KtypeId=s.ktypeid and (qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)", shopID, shopID);
            if (!string.IsNullOrWhiteSpace(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", "%" + ErpProductNo + "%");
                sql = sql + " and p.pusercode like @ErpProductNo";
            }
            if (!string.IsNullOrWhiteSpace(ErpProductName))
            {
                db.AddInParam("ErpProductName", "%" + ErpProductName + "%");
                sql = sql + " and p.pfullname like @ErpProductName";
            }
            if (!string.IsNullOrWhiteSpace(ErpStorageNo))
            {
                db.AddInParam("ErpStorageNo", "%" + ErpStorageNo + "%");
                sql = sql + " and s.kusercode like @ErpStorageNo";
            }
            if (!string.IsNullOrWhiteSpace(ErpStorageName))
            {
                db.AddInParam("ErpStorageName", "%" + ErpStorageName + "%");
                sql = sql + " and s.kfullname like @ErpStorageName";
            }
            // Here the derived table is passed with y.prec, the product key, instead of a storage
            // column.
            db.AddSelect(@"(" + sql + ")y", "y.prec");
            db.PageSize = pageSize;
            int count;
            return db.GetResultToTable(pageCurrent, out rowCount, out count).ToEntitiyList<StockInfo>();
        }

        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists this shop's rows already written to RaldalinStock, adding ERP codes and names
            // and the shop SKU details from the product relation. Both relations are joined on the
            // stock row's own ShopID, and the result is paged with y.id.
            var sql = string.Format(@"
            select qsk.id,p.prec ,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,s.krec,
                    s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime,qsk.msg,qsk.State,qsk.ErpCostPrice,
                    qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification
            from RaldalinStock qsk
            LEFT JOIN RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
            LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
            LEFT JOIN ptype p on p.prec = qsk.ErpProductID::int
            LEFT JOIN stock s on s.krec = qsk.ErpStorageID
            where qsk.shopid={0}", shopID);
            if (!string.IsNullOrWhiteSpace(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", "%" + ErpProductNo + "%");
                sql = sql + " and p.pusercode like @ErpProductNo";
            }
            if (!string.IsNullOrWhiteSpace(ErpProductName))
            {
                db.AddInParam("ErpProductName", "%" + ErpProductName + "%");
                sql = sql + " and p.pfullname like @ErpProductName";
            }
            if (!string.IsNullOrWhiteSpace(ErpStorageNo))
            {
                db.AddInParam("ErpStorageNo", "%" + ErpStorageNo + "%");
                sql = sql + " and s.kusercode like @ErpStorageNo";
            }
            if (!string.IsNullOrWhiteSpace(ErpStorageName))
            {
                db.AddInParam("ErpStorageName", "%" + ErpStorageName + "%");
                sql = sql + " and s.kfullname like @ErpStorageName";
            }
            db.AddSelect(@"(" + sql + ") y", "y.id");
            db.PageSize = pageSize;
            int count;
            return db.GetResultToTable(pageCurrent, out rowCount, out count).ToEntitiyList<StockInfo>();
        }

        #endregion

        #region webapi库存接口
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            // p_EcShopSkuIDs defaults to an empty string. It receives the parsed ids joined by
            // ToJoinSqlString only when EcshopSkuIds is non-empty and yields at least one integer;
            // otherwise the procedure gets "".
            string ecshopSkuIds = "";
            if (!String.IsNullOrEmpty(param.EcshopSkuIds))
            {
                var ecshopSkuIdList = param.EcshopSkuIds.ToInt32List();
                if (ecshopSkuIdList != null && ecshopSkuIdList.Any())
                {
                    ecshopSkuIds = ecshopSkuIdList.ToJoinSqlString();
                }
            }
            // All eight parameters are added on every call, even when a filter value is null.
            // Paging is passed in as p_pageIndex and p_pageSize instead of going through
            // AddSelect.
            db.AddInParam("p_shopId", param.shopID);
            db.AddInParam("p_EcShopSkuIDs", ecshopSkuIds);
            db.AddInParam("p_ErpProductNo", param.ErpProductNo);
            db.AddInParam("p_ErpProductName", param.ErpProductName);
            db.AddInParam("p_ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("p_ErpStorageName", param.ErpStorageName);
            db.AddInParam("p_pageIndex", param.pageCurrent);
            db.AddInParam("p_pageSize", param.pageSize);
            int rowCount;
            // ToEntitiyListForPgSql returns the rows and the total row count, and pageHelper
            // derives the page count from that count and pageSize.
            var resultList = db.GetDataTableByProc("raldalin_get_un_sync_actual_stock").ToEntitiyListForPgSql<StockInfo>(out rowCount);
            return new PageResult<List<StockInfo>>()
            {
                data = resultList,
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = Client.Infrastructure.pageHelper.getPageCount(rowCount, param.pageSize)
            };
        }

        #endregion

        #region 根据订单排序获取出库批次号
        /// <summary>
        /// 获取最早订单码的批次
        /// </summary>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {
            // Takes fn_GoodsStocks rows for one product and storage and subtracts quantities
            // summed per goods order from draft vouchers of VchType 11 with the fixed atypeid,
            // giving a remaining quantity. This variant chooses the lowest GoodsOrderID and,
            // within it, the row with the most remaining quantity. For example, rows for order 5
            // with 2 and 9 remaining and order 6 pick order 5 with 9.
            var sql = @"select zg.ptypeid as ptypeId,zg.ktypeid,zg.JobNumber,zg.OutFactoryDate,zg.UsefulEndDate,zg.qty,zg.price,zg.total,zg.GoodsOrderID::varchar,zg.pgholInqty,zg.GoodsBatchID  
            from fn_GoodsStocks() as zg left join (
			select a.PtypeId,a.goodsorderID,COALESCE(SUM(a.Qty),0) Qty from bakdly a inner join Dlyndx b on a.Vchcode=b.Vchcode and b.VchType=11 and b.draft=1 and  a.atypeid='0000100001' and a.PtypeId=@ptypeid and a.ktypeid=@ktypeId
			group by a.PtypeId,a.goodsorderID
			) b on zg.ptypeid=b.PtypeId and zg.GoodsOrderID=b.goodsorderID
            where zg.ktypeid=@ktypeId and zg.ptypeid=@ptypeid
            order by zg.GoodsOrderID asc,(zg.qty-COALESCE(b.Qty,0)) desc limit 1";
            // These names must match @ptypeid and @ktypeId, each of which is used twice in the
            // query, once inside the voucher subquery and once in the outer filter.
            db.AddInParam("ptypeid", param.ptypeId);
            db.AddInParam("ktypeId", param.ktypeId);
            return db.GetEntity<GoodsBatchQuery>(sql);
        }

        /// <summary>
        /// 获取订单，储位库存最大的批次
        /// </summary>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param)
        {
            // Same query as the earliest-order lookup but ordered only by remaining quantity. For
            // example, 4 remaining in order 2 loses to 10 remaining in order 8.
            var sql = @"select zg.ptypeid as ptypeId,zg.ktypeid,zg.JobNumber,zg.OutFactoryDate,zg.UsefulEndDate,zg.qty,zg.price,zg.total,zg.GoodsOrderID::varchar,zg.pgholInqty,zg.GoodsBatchID  
            from fn_GoodsStocks() as zg left join (
			select a.PtypeId,a.goodsorderID,COALESCE(SUM(a.Qty),0) Qty from bakdly a inner join Dlyndx b on a.Vchcode=b.Vchcode and b.VchType=11 and b.draft=1 and  a.atypeid='0000100001' and a.PtypeId=@ptypeid and a.ktypeid=@ktypeId
			group by a.PtypeId,a.goodsorderID
			) b on zg.ptypeid=b.PtypeId and zg.GoodsOrderID=b.goodsorderID
            where zg.ktypeid=@ktypeId and zg.ptypeid=@ptypeid
            order by (zg.qty-COALESCE(b.Qty,0)) desc limit 1";
            db.AddInParam("ptypeid", param.ptypeId);
            db.AddInParam("ktypeId", param.ktypeId);
            return db.GetEntity<GoodsBatchQuery>(sql);
        }

        /// <summary>
        /// 获取最近效期批次
        /// </summary>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {
            // Same query ordered by the soonest UsefulEndDate, with remaining quantity breaking
            // ties between batches that share an end date. Under PostgreSQL's default ordering,
            // rows with a null end date sort last.
            var sql = @"select zg.ptypeid as ptypeId,zg.ktypeid,zg.JobNumber,zg.OutFactoryDate,zg.UsefulEndDate,zg.qty,zg.price,zg.total,zg.GoodsOrderID::varchar,zg.pgholInqty,zg.GoodsBatchID  
            from fn_GoodsStocks() as zg left join (
			select a.PtypeId,a.goodsorderID,COALESCE(SUM(a.Qty),0) Qty from bakdly a inner join Dlyndx b on a.Vchcode=b.Vchcode and b.VchType=11 and b.draft=1 and  a.atypeid='0000100001' and a.PtypeId=@ptypeid and a.ktypeid=@ktypeId
			group by a.PtypeId,a.goodsorderID
			) b on zg.ptypeid=b.PtypeId and zg.GoodsOrderID=b.goodsorderID
            where zg.ktypeid=@ktypeId and zg.ptypeid=@ptypeid
            order by UsefulEndDate asc,(zg.qty-COALESCE(COALESCE(b.Qty,0),0)) desc limit 1";
            db.AddInParam("ptypeid", param.ptypeId);
            db.AddInParam("ktypeId", param.ktypeId);
            return db.GetEntity<GoodsBatchQuery>(sql);
        }
        #endregion
    }
}
