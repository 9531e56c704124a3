/*
 * Reads a QF-based ERP database to sync stock with an online shop. It maps ERP warehouses (Stock)
 * to shop warehouses through RaldalinStorageRelations, lists stock that can or cannot be uploaded,
 * builds the quantities to push, and picks a GoodsStocks batch for a product and warehouse. The
 * paged list methods drive the passed IDataBase builder in one order: PageSize, AddSelect, filters
 * and ColumnNames, text-box Like conditions, then GetResultToTable, which also fills rowCount.
 * Other methods bind named parameters with AddInParam before running raw SQL or a stored
 * procedure. Rows are turned into model objects with ToEntitiyList or ToEntity, so the column
 * aliases in each SELECT are what the models receive.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    using global::RALDALIN.Client.Business.Sync.CustomEx;
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Business.Sync.RALDALIN;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.QueryParam;
    using global::RALDALIN.Client.Model.QueryResult;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// 基础资料
    /// </summary>
    public class Stock : IStock
    {
        #region 仓库
        /// <summary>
        /// 仓库关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopStorageNo"></param>
        /// <param name="EcShopStorageName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="stypeType">从数据里面查仓库类型，0：实体仓库 1：虚拟仓库 2：全部</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            int sortCount;
            // The join is a LEFT JOIN with shopID inside its ON clause, so every ERP warehouse is
            // kept and only this shop's relation, if any, is attached. Putting shopID in a WHERE
            // instead would drop warehouses that are unbound for this shop.
            db.AddSelect(@"Stock s LEFT JOIN RaldalinStorageRelations qs on s.rec=qs.ErpStorageID and qs.shopID=" + shopID, "s.rec");
            // Only rows with deleted=0 and sonnum=0 are listed; the same pair of conditions is
            // used for warehouses throughout this class.
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            // RelationsType "1" keeps only bound warehouses and "2" only unbound ones. Any other
            // value, including null, adds neither filter, so both kinds are listed.
            if (RelationsType == "1")
            {
                db.AddFilter("qs.ID is not null");
            }
            if (RelationsType == "2")
            {
                db.AddFilter("qs.ID is null");
            }
            // For an unbound warehouse the qs columns come back null, while the ERP id, code and
            // name always come from s.
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.rec as ErpStorageID,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qs.CreateTime";
            // The code and name boxes search the ERP side (s), not the stored relation values.
            db.AddWhereByTextBox("s.usercode", EcShopStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", EcShopStorageName, QueryOperator.Like);
            // rowCount receives the total number of matches across all pages, not just the rows of
            // pageCurrent.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out sortCount);
            list = dt.ToEntitiyList<RaldalinStorageRelations>();
            return list;
        }

        /// <summary>
        /// 获取需上传的商品库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="StorageTime"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            List<UpdateStockParam> list = new List<UpdateStockParam>();
            // The first half sends the summed quantity of every SKU and shop warehouse pair whose
            // GoodsStocks rows changed after StorageTime, as type 1. The second half sends
            // quantity 0 as type 3 for pairs held in RaldalinStock with a non-zero quantity but with
            // no GoodsStocks row left, so the shop can clear stock that the ERP no longer has.
            string sql = @"SELECT qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,sum(gs.Qty) as Qty,1 as type FROM GoodsStocks gs 
LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=gs.prec and qp.shopID={0}
LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=gs.krec and qs.shopID={0}
where qp.EcShopSkuID is not NULL
and qs.EcShopStorageID is not NULL
and gs.RaldalinUpdateTime>{2}
GROUP BY qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID
UNION ALL
SELECT {1} qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,0 as Qty,3 as type FROM RaldalinStock gsk 
LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=gsk.ErpProductID and qp.shopID={0}
LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=gsk.ErpStorageID and qs.shopID={0}
LEFT JOIN GoodsStocks gs on gs.PRec=gsk.ErpProductID and gs.KRec=gsk.ErpStorageID
where qp.EcShopSkuID is not NULL
and qs.EcShopStorageID is not NULL
and gs.PRec is NULL
and gsk.qty!=0
GROUP BY qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID";
            // topsql fills {1}, which sits only in the second SELECT, so top limits only the type
            // 3 zero-quantity rows. With top=500 that SELECT begins "SELECT top 500
            // qp.EcShopSkuID". top=0 leaves {1} empty and puts no limit on it.
            string topsql = "";
            if (top != 0)
            {
                topsql = "top " + top;
            }
            // StorageTime is written straight into the SQL text at {2}, so it has to pass
            // IsNumericLiteral first. Otherwise an ArgumentException is thrown before any query
            // runs.
            if (!IsNumericLiteral(StorageTime))
            {
                throw new ArgumentException("StorageTime", "StorageTime");
            }
            // The format arguments are {0} shopID in every relation join, {1} the optional top
            // clause and {2} the StorageTime literal compared with gs.RaldalinUpdateTime.
            list = db.GetEntityList<UpdateStockParam>(string.Format(sql, shopID, topsql, StorageTime));
            return list;
        }

        /// <summary>
        /// Returns false for null or empty text. A leading "0x" in any case is stripped; otherwise
        /// leading '-' signs are trimmed. What remains must be non-empty and made only of hex
        /// digits. "0x1A" gives "1A" and is true, "-42" gives "42" and is true, and "0x" or "-"
        /// leaves nothing and is false.
        /// </summary>
        private static bool IsNumericLiteral(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }
            var digits = value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? value.Substring(2) : value.TrimStart('-');
            return digits.Length > 0 && digits.All(Uri.IsHexDigit);
        }

        /// <summary>
        /// 上传库存 排除的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> list = new List<StockInfo>();
            db.PageSize = pageSize;
            int sortCount;
            // Starts from GoodsStocks and joins the product, the warehouse and this shop's two
            // relation tables. The filter below then keeps the stock that cannot be uploaded
            // because either its product or its warehouse is not mapped.
            db.AddSelect(@"GoodsStocks gs 
LEFT JOIN ptype p on p.rec = gs.prec
LEFT JOIN stock s on s.rec = gs.krec
LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = p.rec and qp.shopID=" + shopID + @"
LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.rec and qs.shopID=" + shopID, "p.rec");
            // The OR makes one missing mapping enough: a mapped product in an unmapped warehouse
            // is still listed.
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // Grouping by product and warehouse folds several batch rows into one line whose Qty
            // is their sum. Two GoodsStocks rows of 3 and 5 for the same pair show as one row with
            // Qty 8.
            db.Group = @"p.rec,p.usercode,p.fullname,s.rec,s.usercode,s.fullname";
            db.ColumnNames = @"p.rec as Prec ,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.rec as Krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,sum(gs.Qty) as Qty";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out sortCount);
            list = dt.ToEntitiyList<StockInfo>();
            return list;
        }

        /// <summary>
        /// 上传库存 已排除商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> list = new List<StockInfo>();
            db.PageSize = pageSize;
            int sortCount;
            // Starts from RaldalinStock, the per-shop quantity table that GetAllSkuStock compares
            // against. Relations are joined on the row's own ShopID, so a row only matches
            // mappings of its own shop.
            db.AddSelect(@"RaldalinStock qsk
LEFT JOIN RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
LEFT JOIN ptype p on p.rec = qsk.ErpProductID
LEFT JOIN stock s on s.rec = qsk.ErpStorageID ", "qsk.id");
            // Only rows whose product and warehouse are both still mapped are listed. Other rows
            // stay in RaldalinStock but are not shown here.
            db.AddFilter("qp.EcShopSkuID is not NULL");
            db.AddFilter("qs.EcShopStorageID is not NULL");
            // The shop is limited on qsk.shopid, and the relation joins already follow that shop
            // through their ON clauses.
            db.AddWhere("qsk.shopid", shopID);
            // Qty here is the value stored in RaldalinStock, not a fresh sum of GoodsStocks, so it
            // can differ from current ERP stock.
            db.ColumnNames = @"p.rec as prec,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.rec as krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out sortCount);
            list = dt.ToEntitiyList<StockInfo>();
            return list;
        }


        /// <summary>
        /// 获取待同步库存
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="param">查询参数</param>
        /// <returns>实际库存集合</returns>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            #region 参数处理

            // The comma-separated SKU ids are parsed to integers and joined again with commas, for
            // example "12,7" stays "12,7". When the text is empty or yields no ids, an empty
            // string is passed to the procedure.
            var skuIdString = String.Empty;
            if (!String.IsNullOrEmpty(param.EcshopSkuIds))
            {
                var skuIds = param.EcshopSkuIds.ToInt32List(',');
                if (skuIds != null && skuIds.Any())
                {
                    skuIdString = skuIds.ToJoinString(',');
                }
            }

            #endregion

            #region 参数配置

            // The parameter names must match those declared by Raldalin_GetUnSyncActualStock;
            // paging is done inside the procedure through pageIndex and pageSize.
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", skuIdString);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);


            // A null result or one with no tables is turned into a BusinessException with code -1,
            // and nothing is returned.
            var dataSet = db.GetDataSetByProc("Raldalin_GetUnSyncActualStock");
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
            {
                throw new BusinessException("存储过程Qct_GetUnSyncActualStock执行失败", -1);
            }

            #endregion

            // The procedure is expected to return two result sets: the page of rows first and a
            // one-cell total count second.
            var dt = dataSet.Tables[0];
            // The count cell is read as text and converted with ToInt32IfNull, with 0 as the
            // default. It feeds both rowCount and the page count worked out by
            // pageHelper.getPageCount.
            var count = dataSet.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);

            var data = dt.ToEntitiyList<StockInfo>();
            return new PageResult<List<StockInfo>>
            {
                data = data,
                pageSize = param.pageSize,
                rowCount = count,
                pageCount = pageHelper.getPageCount(count, param.pageSize),
            };
        }

        /// <summary>
        /// 获取当前电商仓库绑定的货主
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="EcShopStorageID">电商仓库ID</param>
        /// <param name="shopId">店铺Id</param>
        /// <returns>货主Id</returns>
        public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            // Returns a string code instead of throwing. "-1" means the shop warehouse has no ERP
            // warehouse for this shop, and "-2" means that ERP warehouse has an empty typeid. Any
            // other value is the stock's typeid, so callers must check for the two negative codes.
            RaldalinDal qctdal = new RaldalinDal();
            string result;
            string stockId = qctdal.GetErpStorageID(db, EcShopStorageID, shopId);
            if (String.IsNullOrEmpty(stockId))
            {
                result = "-1";
            }
            else
            {
                // The warehouse id is bound as @Krec rather than joined into the SQL text.
                db.AddInParam("Krec", stockId);
                var sql = "select typeid from stock where rec=@Krec";
                string typeID = db.GetString(sql);
                if (String.IsNullOrEmpty(typeID))
                {
                    result = "-2";
                }
                else
                {
                    result = typeID;
                }
            }

            return result;
        }

        /// <summary>
        /// 更新QctStorageRelations表 ERP中没有的仓库，移除仓库绑定的关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            // Removes this shop's relations whose ErpStorageID no longer matches any Stock row.
            // Warehouses that only carry deleted=1 still exist in Stock, so their relations are
            // kept.
            string sql = @"delete RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join Stock s on s.rec=qs.ErpStorageID
                                          where s.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 可以同步
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            int sortCount;
            // qs.shopID sits in the ON clause, so relations of other shops get null s columns and
            // the s.rec filter below removes them. The result is this shop's relations whose ERP
            // warehouse still exists.
            db.AddSelect(@"RaldalinStorageRelations qs LEFT JOIN stock s on s.rec=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.rec is not null");
            db.ColumnNames = @"s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName ";
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);
            // AddInWhere with "0" keeps only warehouses with deleted=0 and sonnum=0, the same rule
            // the unbound list uses.
            db.AddInWhere("s.deleted", "0");
            db.AddInWhere("s.sonnum", "0");
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out sortCount);
            list = dt.ToEntitiyList<RaldalinStorageRelations>();
            return list;
        }

        /// <summary>
        /// 不能同步
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma list of codes 1 to 5, and each code adds one SELECT to a UNION
            // ALL. An empty entry or "0" selects all five parts.
            var reason = ReasonType.Split(',');
            var notReason = reason.Length == 0 //判断是不是查询全部
                || reason.Contains("0") //查询全部
               || reason.Contains(""); //默认查询全部
            var strSql = new StringBuilder();
            // Reason 1, new: a live warehouse with no relation for this shop and no failure
            // record. Its code and its name must each be unique among live warehouses. The g1 and
            // g2 joins only match values that occur more than once, so null there means unique.
            if (notReason || reason.Contains("1"))
            {
                strSql.AppendFormat(@"
                   select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from stock s LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.rec and qpf.shopID={0}
                left join (select usercode,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and g1.usercode is null and g2.fullname is null 
               ", shopID);
            }
            // Reason 2, changed: a bound warehouse with no failure record whose current name or
            // code differs from the values stored in the relation. The same uniqueness checks as
            // reason 1 apply.
            if (notReason || reason.Contains("2"))
            {
                // " union ALL " is only written when an earlier part was added, so whichever part
                // comes first starts the text without it.
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.AppendFormat(@" 
                --修改
                 select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from stock s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.rec and qpf.shopID={0}
                left join (select usercode,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.FullName!=qs.ErpStorageName or s.UserCode!=qs.ErpStorageNo) 
                and g1.usercode is null and g2.fullname is null
                ", shopID);
            }
            
            // Reason 3, deleted: a relation of this shop whose ERP warehouse is missing or marked
            // deleted. Because s.deleted=0 is in the ON clause, a deleted warehouse yields null s
            // columns and passes the s.rec is NULL test.
            if (notReason || reason.Contains("3"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.AppendFormat(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs LEFT JOIN stock s on qs.ErpStorageID=s.rec and qs.shopID={0} and s.deleted=0 
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={0}
                where s.rec is NULL and qs.shopID={0}  and qpf.ErpStorageID is null
                ", shopID);
            }

            // Reason 4, duplicates: one row per code and one per name shared by more than one live
            // warehouse, with id and the other field taken from an arbitrary top 1 match. Two live
            // warehouses coded "A01" give a single row with message 编号重复. This part ignores shopID
            // and has no placeholder, so it uses Append.
            if (notReason || reason.Contains("4"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.Append(@" 
               --编号重复
                select (select top 1 s1.rec from stock s1 where s1.UserCode=s.UserCode) as ErpStorageID,
                s.UserCode as ErpStorageNo,
                (select top 1 s1.fullname from stock s1 where s1.UserCode=s.UserCode) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from stock s 
                where s.deleted=0 and s.sonnum=0 GROUP BY s.UserCode HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.rec from Stock s1 where s1.FullName=s.FullName) as ErpStorageID,
                (select top 1 s1.UserCode from stock s1 where s1.FullName=s.FullName) as ErpStorageNo,
                s.FullName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from stock s 
                where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName HAVING count(1)>1 ");
            }

            // Reason 5, failures: every RaldalinStorageFail row of this shop with its stored
            // message, joined to Stock only for current code and name.
            if (notReason || reason.Contains("5"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }
                strSql.AppendFormat(@"
                 ---失败列表
                 select qs.ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN stock s on qs.ErpStorageID=s.rec and qs.shopID={0}
                where   qs.shopID={0}
                ", shopID);
            }

            // When no code matches any part, for example ReasonType "6", no SQL is built. The
            // method then returns null, not an empty list, with rowCount 0.
            if (String.IsNullOrEmpty(strSql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            int sortCount;
            // The whole union is wrapped as derived table y, so paging, the sort on y.ErpStorageID
            // and the Like filters act on all parts together. Each part therefore has to return
            // the same six columns in the same order.
            db.AddSelect(string.Format(@"
                ({0}) y", strSql.ToString()), "y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.Like);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out sortCount);
            list = dt.ToEntitiyList<RaldalinStorageRelations>();
            return list;
        }

        #endregion



        /// <summary>
        /// 获取库存商品
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="ptypeCode">商品编码集合</param>
        /// <param name="stockCode">库存编码</param>
        /// <returns></returns>
        public override List<StockGoodsQuery> GetGoodsStocksBySkuNo(IDataBase db, List<String> ptypeCode, String stockCode)
        {
            #region 查询库存
            // Returns one row per product, or per product and warehouse when stockCode is given.
            // That row is the batch with the earliest OutFactoryDate, chosen by ROW_NUMBER = 1.
            // qty is the sum over all batches of that product, within the same warehouse when one
            // is given. Batches of 4 and 6 give batchQty from the earlier batch and qty 10.
            var sql = new StringBuilder();
            sql.Append(@"select 
             b.UserCode as skuCode,b.FullName as skuName,a.Qty as batchQty,JobNumber,OutFactoryDate as Med_ProductionDate,ValidityPeriod AS Med_EffectivePeriod,a.Price,
             ISNULL((select sum(qty) from GoodsStocks where prec=b.rec" + (String.IsNullOrWhiteSpace(stockCode) ? "" : " and KRec=a.KRec") + @"),0) as qty,a.CheckReportNo
             from 
            (select ROW_NUMBER() over(partition by PRec" + (String.IsNullOrWhiteSpace(stockCode) ? "" : ",KRec") + @" order by OutFactoryDate asc) RowNum,[GoodsStocks].* from [GoodsStocks]) a
             inner join ptype b on a.PRec=b.Rec ");
            // The Stock join is needed only to compare s.UserCode with @StockCode further down.
            if (!String.IsNullOrWhiteSpace(stockCode))
            {
                sql.Append(" inner join stock s on s.Rec=a.KRec");
            }
            // A null or empty code list becomes "where 1=0", which returns no rows. It also keeps
            // a WHERE in place, so the later " and ..." clauses still form valid SQL.
            if (ptypeCode == null || ptypeCode.Count == 0)
            {
                sql.Append(" where 1=0");
            }
            else
            {
                // Each code gets its own parameter, so ["A","B"] becomes "in
                // (@PtypeCode0,@PtypeCode1)" with both values bound.
                var codeParams = new List<string>();
                for (int i = 0; i < ptypeCode.Count; i++)
                {
                    codeParams.Add("@PtypeCode" + i);
                    db.AddInParam("PtypeCode" + i, ptypeCode[i]);
                }
                sql.Append(" where b.UserCode in (" + String.Join(",", codeParams.ToArray()) + ")");
            }

            if (!String.IsNullOrWhiteSpace(stockCode))
            {
                sql.Append(" and s.UserCode=@StockCode ");
                db.AddInParam("StockCode", stockCode);
            }
            // RowNum = 1 keeps only the first-ranked batch of each partition built in the
            // subquery.
            sql.Append(" and RowNum = 1");
            var qrLogs = db.GetEntityList<StockGoodsQuery>(sql.ToString());

            #endregion
            return qrLogs;
        }

        /// <summary>
        /// 获取库存批次信息
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {
            // Picks the one batch of this product in this warehouse with the earliest
            // ValidityPeriod, returning the batch id and provider id as text.
            var sql = @"select  top 1 JobNumber,OutFactoryDate,ValidityPeriod  AS UsefulEndDate,CONVERT(VARCHAR(100),StockUniqueid) AS GoodsBatchID,CONVERT(VARCHAR(50),ProviderId)  as GoodsOrderID,a.Price,a.GermJobNumber,a.CheckReportNo  
                             from [dbo].[GoodsStocks] a 
                             Where PRec=@PRec 
                             and  KRec=@KRec 
                             order by ValidityPeriod ASC ";
            db.AddInParam("PRec", param.ptypeId);
            db.AddInParam("KRec", param.ktypeId);
            return db.GetDataTable(sql).ToEntity<GoodsBatchQuery>();
        }

        /// <summary>
        /// 获取库存批次信息
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {
            // Same columns and filter as the end-date lookup, but takes the row with the lowest
            // GoodsId.
            var sql = new StringBuilder();
            sql.Append("select ");
            sql.Append("top 1 JobNumber,OutFactoryDate,ValidityPeriod  AS UsefulEndDate,CONVERT(VARCHAR(100),StockUniqueid) AS GoodsBatchID,CONVERT(VARCHAR(50),ProviderId) as GoodsOrderID,a.Price,a.GermJobNumber,a.CheckReportNo ");
            sql.Append("from ");
            sql.Append("[dbo].[GoodsStocks] a ");
            sql.Append("where PRec=@PRec ");
            sql.Append("and KRec=@KRec ");
            sql.Append("order by a.GoodsId asc");
            db.AddInParam("PRec", param.ptypeId);
            db.AddInParam("KRec", param.ktypeId);
            return db.GetDataTable(sql.ToString()).ToEntity<GoodsBatchQuery>();
        }

        /// <summary>
        /// 获取库存批次信息
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param)
        {
            // Takes the batch with the largest qty; rows with equal qty have no further ordering,
            // so any of them may come back.
            var sql = new StringBuilder();
            sql.Append("select ");
            sql.Append("top 1 JobNumber,OutFactoryDate,ValidityPeriod AS UsefulEndDate,CONVERT(VARCHAR(100),StockUniqueid) AS GoodsBatchID,CONVERT(VARCHAR(50),ProviderId)  as GoodsOrderID,a.Price,a.GermJobNumber,a.CheckReportNo ");
            sql.Append("from ");
            sql.Append("[dbo].[GoodsStocks] a ");
            sql.Append("Where PRec=@PRec ");
            sql.Append("and KRec=@KRec ");
            sql.Append("order by a.qty desc ");
            db.AddInParam("PRec", param.ptypeId);
            db.AddInParam("KRec", param.ktypeId);
            return db.GetDataTable(sql.ToString()).ToEntity<GoodsBatchQuery>();
        }

        /// <summary>
        /// 获取库存批次信息
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByPtype(IDataBase db, QueryGoodsBatchParam param)
        {
            // result starts as an empty object and is returned as is whenever nothing matches, so
            // callers get an empty batch rather than null.
            var result = new GoodsBatchQuery();
            DataRow dtr = null;

            DataTable dt = null;
            // QueryType 1 looks in ReplGoodsStocks for this product, job number and validity with
            // PosID=0. It does not filter by warehouse; ptypeId and ktypeId are copied from param
            // onto the result.
            if (param.QueryType == 1)//审核时使用 单据明细 js有数据
            {
                db.AddInParam("PRec", param.ptypeId);
                db.AddInParam("JobNumber", param.jobNumber);
                db.AddInParam("UsefulEndDate", param.usefulEndDate);
                dt = db.GetDataTable("select a.ProviderId as BRec,b.typeId as BtypeId,b.UserCode as BUserCode,b.FullName as BFullName,a.ID,a.Price,a.JobNumber,a.OutFactoryDate,dbo.FormatValidity(a.ValidityPeriod) UsefulEndDate,ProviderId as GoodsOrderID, a.PtypeSource,a.JobCode,a.GermJobNumber,a.CheckReportNo from ReplGoodsStocks a inner join btype b on b.Rec=a.ProviderId where a.PRec=@PRec  and a.JobNumber=@JobNumber and a.ValidityPeriod=@UsefulEndDate and a.PosID=0 ");

                if (dt == null || dt.Rows.Count == 0)
                {
                    return result;
                }
                dtr = dt.Rows[0];
                result = dtr.ToEntity<GoodsBatchQuery>();
                result.ptypeId = param.ptypeId;
                result.ktypeId = param.ktypeId;
                return result;
            }


            // Other query types call Gp_BillBatchOrder with fixed values for the bill, ordering
            // and location arguments, passing only product, warehouse, BillType and UserRec from
            // param.
            db.AddInParam("PRec", param.ptypeId);
            db.AddInParam("KRec", param.ktypeId);
            db.AddInParam("BillID", 0);
            db.AddInParam("RealTimeBillID", 0);
            db.AddInParam("Ord", 1);
            db.AddInParam("provideridStock", "");
            db.AddInParam("ShowAudit", 1);
            db.AddInParam("BillType", param.BillType);
            db.AddInParam("UserRec", param.UserRec);
            db.AddInParam("blocate", 0);
            dt = db.GetDataTableByProc("Gp_BillBatchOrder");
            if (dt == null || dt.Rows.Count == 0)
            {
                return result;
            }
            // Of the rows the procedure returns, the first one whose JobNumber equals
            // param.jobNumber and whose svp equals param.usefulEndDate is taken.
            dtr = dt.Select("JobNumber='" + param.jobNumber + "' and svp='" + param.usefulEndDate + "'").FirstOrDefault();

            if (dtr.IsNull())
            {
                return result;
            }
            result = dtr.ToEntity<GoodsBatchQuery>();
            result.ptypeId = param.ptypeId;
            result.ktypeId = param.ktypeId;
            // UsefulEndDate is taken from param, not from the row. The batch and order ids are
            // read from the StockUniqueid and ProviderId columns as text.
            result.UsefulEndDate = param.usefulEndDate;
            result.GoodsBatchID = dtr["StockUniqueid"].ToString();
            result.GoodsOrderID = dtr["ProviderId"].ToString();
            return result;
        }
    }
}
