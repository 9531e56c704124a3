/*
 * Reads stock and storage mapping data for one shop. It joins the ERP tables (ptype, stock,
 * GoodsStocks, GOODSSTOCKS_QTY) with the shop relation tables (RaldalinProductRelations,
 * RaldalinStorageRelations, RaldalinStock, RaldalinStorageFail). Most methods build SQL text and
 * hand it to the IDataBase paging builder in a fixed order: set PageSize, call AddSelect with a
 * FROM source and key columns, add filters, parameters and ColumnNames, then call GetResultToTable
 * with a page number and map the DataTable to entities. Filters and parameters are added to the
 * passed db object, so each method configures it and then runs exactly one paged query. The
 * remaining methods run a single statement, a stored procedure, or a lookup through RaldalinDal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System.Data;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// Members are marked override, so IStock acts as a base class here; the two virtual helpers
    /// can be replaced by subclasses to change the stock SQL or the paged list for one shop type.
    /// </summary>
    public class Stock : IStock
    {
      
        /// <summary>
        /// 获取所有的对照关系库存数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="storageTime"></param>
        /// <returns></returns>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string storageTime,int top=0)
        {
            List<UpdateStockParam> list = new List<UpdateStockParam>();
            // The SQL decides both kinds of rows returned: summed quantities changed since
            // storageTime (type 1) and pairs to be cleared (type 3); GetEntityList maps each row
            // by column alias.
            string sql = getTimeStampAllSkuStockSql(shopID, storageTime,top);
            list = db.GetEntityList<UpdateStockParam>(sql);
            return list;
        }

        /// <summary>
        /// Placeholders: {0} is the shop ID, used in every relation join of both branches; {1} is
        /// either empty or "top N" and appears only in the second SELECT, so top caps the clearing
        /// rows but never the changed rows; {2} is the numeric timestamp. For example, top 500
        /// produces "SELECT top 500 qp.EcShopSkuID..." in the second branch only.
        /// </summary>
        public virtual string getTimeStampAllSkuStockSql(int shopID, string storageTime, int top)
        {
            // First branch: summed quantities of linked product and storage pairs changed after
            // the timestamp, as type 1. Second branch: pairs kept in RaldalinStock with a nonzero
            // quantity that no longer have any GoodsStocks row, sent as Qty 0 with type 3 so the
            // shop stock is cleared.
            string sql = @"SELECT qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,sum(gs.Qty) as Qty,1 as type FROM GoodsStocks gs 
            LEFT JOIN ptype p on p.typeid=gs.ptypeid 
            LEFT JOIN stock s on s.typeid=gs.ktypeid
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.pid and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.kid and qs.shopID={0}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and RaldalinUpdateTime>{2}
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.usercode,p.fullname,qs.EcShopStorageID,s.usercode,s.fullname
            UNION ALL
            SELECT {1} qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,0 as Qty,3 as type FROM RaldalinStock gsk 
            LEFT JOIN ptype p on p.pid=gsk.ErpProductID 
            LEFT JOIN stock s on s.kid=gsk.ErpStorageID
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.pid and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.kid and qs.shopID={0}
            LEFT JOIN GoodsStocks gs on gs.PtypeId=p.typeId and gs.KtypeId=s.typeid
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.PtypeId is NULL
            and gsk.qty!=0
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.usercode,p.fullname,qs.EcShopStorageID,s.usercode,s.fullname";
            // A top of 0 leaves {1} empty, so the second branch is unlimited.
            string topSql = "";
            if (top != 0)
            {
                topSql = "top "+top;
            }
            // Parsing first means only a number is formatted into the SQL; a non-numeric
            // storageTime throws FormatException and a null one throws ArgumentNullException
            // before any query runs.
            long storageTimeValue = long.Parse(storageTime);
            // The SQL text contains no braces other than the three placeholders, which
            // string.Format requires or it throws.
            return string.Format(sql, shopID, topSql, storageTimeValue);
        }


        /// <summary>
        /// 获取奇门仓库对照信息
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string StypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // Starts from Stock with a left join, so every ERP storage is listed whether or not it
            // is mapped. The shop ID sits in the ON clause, so another shop's mapping leaves the
            // columns null instead of dropping the storage.
            db.AddSelect("Stock s LEFT JOIN RaldalinStorageRelations qs on s.kid=qs.ErpStorageID and qs.shopID=" + shopID, "s.kid");
            // Keeps only storage rows whose sonnum is 0.
            db.AddFilter("sonnum=0");
            // A StypeType of "0", null or empty applies no stype filter.
            if (StypeType!="0"&&!string.IsNullOrEmpty(StypeType))
            {
                db.AddWhere("s.stypeid",StypeType);
            }
           
            // RelationsType "1" keeps mapped storages, "2" keeps unmapped ones, and any other
            // value keeps both.
            if (RelationsType == "1")
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qs.ID is null");
            }
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.kid as ErpStorageID,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qs.CreateTime";
            // Despite their names, EcShopStorageNo and EcShopStorageName filter the ERP columns
            // s.usercode and s.fullname with a LIKE match.
            db.AddWhereByTextBox("s.usercode", EcShopStorageNo, QueryOperator.IsLikeString);
            db.AddWhereByTextBox("s.fullname", EcShopStorageName, QueryOperator.IsLikeString);
            int pageCount;
            // The page count is discarded; only rowCount reaches the caller.
            list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();
            return list;
        }

        /// <summary>
        /// 获取可对照库存列表
        /// </summary>
        /// <returns></returns>
        public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName,
            string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Wraps the arguments in a QueryStockCanParam and delegates to GetActualStockCan.
            // EcshopSkuIds is left unset, so that method adds no SKU ID filter.
            QueryStockCanParam param = new QueryStockCanParam() { 
                 shopID=shopID,
                 ErpProductNo = ErpProductNo,
                 ErpProductName = ErpProductName,
                 ErpStorageNo = ErpStorageNo,
                 ErpStorageName = ErpStorageName,
                 StorageTime = StorageTime,
                 pageCurrent = pageCurrent,
                 pageSize = pageSize
            };
            var result = GetActualStockCan(db, param);
            // Only the row count and data come back; the page count computed by GetActualStockCan
            // is not passed on.
            rowCount = result.rowCount;
            return result.data;
        }

        /// <summary>
        /// 获取可对照库存列表
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            int pageCount, rowCount;
            string sqlWhere = "";
            // The comma list is parsed to integers and joined again, so only parsed integers reach
            // the IN list. For example, "12,34" appends " and qp.EcShopSkuID in (12,34) ".
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                List<int> skuList = param.EcshopSkuIds.ToInt32List(',');
                if (skuList != null && skuList.Any())
                {
                    sqlWhere += " and qp.EcShopSkuID in (" + skuList.ToJoinString(',') + ") ";
                }
            }
            // Each text filter is bound as a parameter wrapped in % for a contains match, so "AB"
            // becomes "%AB%". The condition text references the parameter name, and both are
            // appended together.
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddInParam("ErpProductNo", "%" + param.ErpProductNo + "%");
                sqlWhere += " and p.usercode like @ErpProductNo";
            }
            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddInParam("ErpProductName", "%" + param.ErpProductName + "%");
                sqlWhere += " and p.fullname like @ErpProductName";
            }
            if (!string.IsNullOrEmpty(param.ErpStorageNo))
            {
                db.AddInParam("ErpStorageNo", "%" + param.ErpStorageNo + "%");
                sqlWhere += " and s.usercode like @ErpStorageNo";
            }
            if (!string.IsNullOrEmpty(param.ErpStorageName))
            {
                db.AddInParam("ErpStorageName", "%" + param.ErpStorageName + "%");
                sqlWhere += " and s.fullname like @ErpStorageName";
            }

            // Pairs every product mapping with every storage mapping of the same shop. GoodsStocks
            // is summed per product and storage type, with its latest RaldalinUpdateTime. The
            // query keeps pairs whose last sent RaldalinStock quantity differs from the current
            // sum, or that were never sent. For example, sent 5 and current 5 is excluded, sent 5
            // and current 3 returns Qty 3, and sent 5 with no GoodsStocks rows returns Qty 0
            // through isnull.
            string mySql = $@"
            SELECT 
                qp.EcShopSkuID,
                p.usercode as ErpProductNo,
                p.fullname as ErpProductName,
                qp.OwnerID,
                qs.EcShopStorageID,
                s.usercode as ErpStorageNo,
                s.fullname as ErpStorageName,
                isnull(gs.Qty,0) as Qty,
				 isnull(gs.RaldalinUpdateTime,0) as RaldalinUpdateTime,
                1 as type 
            FROM RaldalinProductRelations qp
            inner join RaldalinStorageRelations qs on qp.shopId=qs.shopId
            inner JOIN ptype p on qp.ErpProductID=p.pid
            inner JOIN stock s on qs.ErpStorageID=s.kid
            left join
            (
              select ptypeid,ktypeid,SUM(qty) as qty,convert(bigint,MAX(RaldalinUpdateTime)) as RaldalinUpdateTime  
			  from GoodsStocks group by ptypeid,ktypeid
			) gs on gs.PtypeId=p.typeId and gs.KtypeId=s.typeId
            left join RaldalinStock gsk on gsk.ErpProductID=p.pid and gsk.ErpStorageID=s.kid and gsk.ShopID={param.shopID}
            where qp.shopID={param.shopID} and qs.shopID={param.shopID}
            and (gsk.qty!=isnull(gs.qty,0)  or gsk.qty is null )
            {sqlWhere}
            ";

            // Wrapped as derived table y so the paging builder can select from it with
            // y.EcShopSkuID as its key column.
            mySql = string.Format("({0}) y", mySql);
            db.PageSize = param.pageSize;
            db.AddSelect(mySql, "y.EcShopSkuID");

            // The builder's pageCount is not used; the result's page count is recomputed from
            // rowCount and pageSize.
            DataTable dt = db.GetResultToTable(param.pageCurrent, out rowCount, out pageCount);
            PageResult<List<StockInfo>> result = new PageResult<List<StockInfo>>()
            {
                data = dt.ToEntitiyList<StockInfo>(),
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = rowCount.getPageCount(param.pageSize)
            };
            return result;
        }

        /// <summary>
        /// 获取不可对照库存列表
        /// </summary>
        /// <returns></returns>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName,
            string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> list = new List<StockInfo>();
            db.PageSize = pageSize;
            // Starts from GoodsStocks and groups stock by ERP product and storage, summing Qty per
            // pair, to list stock that cannot be sent to the shop.
            db.AddSelect(@"GoodsStocks gs 
LEFT JOIN ptype p on p.typeid = gs.ptypeid
LEFT JOIN stock s on s.typeid = gs.ktypeid
LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = p.pid and qp.shopID=" + shopID + @"
LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.kid and qs.shopID=" + shopID, "p.pid");
            // The OR lists a pair when either the product or the storage lacks a mapping for this
            // shop, so a mapped product in an unmapped storage still appears.
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            db.Group = "p.pid,p.usercode,p.fullname,s.kid,s.usercode,s.fullname";
            db.ColumnNames = @"p.Pid as Prec ,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.kid as Krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,sum(gs.Qty) as Qty";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.IsLikeString);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.IsLikeString);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.IsLikeString);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.IsLikeString);
            int pageCount;
            list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();
            return list;
        }

        /// <summary>
        /// 获取异常库存列表
        /// </summary>
        /// <returns></returns>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName,
            string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> list = new List<StockInfo>();
            db.PageSize = pageSize;
            // Lists what was last stored in RaldalinStock for the shop, with its state, message,
            // timestamps and cost price. ERP names and shop SKU details are attached through left
            // joins, so rows whose product or storage is gone still appear with null names.
            db.AddSelect(@"RaldalinStock qsk
LEFT JOIN RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
LEFT JOIN ptype p on p.pid = qsk.ErpProductID
LEFT JOIN stock s on s.kid = qsk.ErpStorageID ", "qsk.id");
            // The relation joins already match qsk.ShopID; this WHERE restricts the base rows
            // themselves to the shop.
            db.AddWhere("qsk.shopid", shopID);
            db.ColumnNames = @"p.Pid as prec ,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.kid as krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime,qsk.msg,qsk.State,qsk.ErpCostPrice,
qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.IsLikeString);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.IsLikeString);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.IsLikeString);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.IsLikeString);
            int pageCount;
            list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();
            return list;
        }

        /// <summary>
        /// 获取仓库列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();

            db.PageSize = pageSize;
            // The shop ID is in the ON clause of the left join to stock, so relation rows of other
            // shops get a null s.kid. The s.kid filter then drops them, along with relations whose
            // ERP storage no longer exists.
            db.AddSelect("RaldalinStorageRelations qs LEFT JOIN stock s on s.kid=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.kid is not null");
            db.ColumnNames = "s.kid as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName ";
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.IsLikeString);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.IsLikeString);
            int pageCount;
            list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();


            return list;
        }

        /// <summary>
        /// 获取不可对照仓库列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName,
            string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma list of reason codes 1 to 5, and "0" or an empty entry means
            // all. An empty string splits into one empty entry, which selects every branch. For
            // example, "1,3" builds only the new and deleted branches. A null ReasonType throws at
            // Split.
            string[] types = ReasonType.Split(',');
            bool flag_all = (types.Length == 0 || types.Contains("0") || types.Contains(""));
            StringBuilder queryAll = new StringBuilder();
            #region 库存新增列表
            //库存新增列表
            if (flag_all || types.Contains("1"))
            {
                // Reason 1 covers undeleted storages with sonnum 0 that have no relation and no
                // fail record for the shop. The g1 and g2 joins find codes and names used by more
                // than one such storage; requiring them to be null excludes duplicates, which
                // reason 4 reports instead.
                queryAll.AppendFormat(@"
                  select s.kid as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from stock s LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.kid and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.kid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and g1.usercode is null and g2.fullname is null
               ", shopID);
            }
            #endregion

            #region 库存修改列表
            //库存修改列表
            if (flag_all || types.Contains("2"))
            {
                // The union keyword is inserted only when an earlier branch exists, so the first
                // chosen branch never starts with it.
                if (queryAll.Length > 0)
                    queryAll.AppendLine(" union ALL ");
                // Reason 2 covers mapped storages whose current full name or user code differs
                // from the name or number saved on the relation row, with the same fail-record and
                // duplicate exclusions as reason 1.
                queryAll.AppendFormat(@" 
                --修改
                select s.kid as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from stock s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.kid and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.kid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.FullName!=qs.ErpStorageName or s.UserCode!=qs.ErpStorageNo) 
                and g1.usercode is null and g2.fullname is null
                ", shopID);
            }
            #endregion

            #region 库存删除列表
            //库存删除列表
            if (flag_all || types.Contains("3"))
            {
                if (queryAll.Length > 0)
                    queryAll.AppendLine(" union ALL ");
                // Reason 3 covers relation rows of the shop whose ERP storage no longer exists.
                // The number and name come from the relation row because no stock row is left to
                // read them from.
                queryAll.AppendFormat(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs LEFT JOIN stock s on qs.ErpStorageID=s.kid and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={0} 
                where s.kid is NULL and qs.shopID={0}  and qpf.ErpStorageID is null
                ", shopID);
            }
            #endregion

            #region 重复列表
            //重复列表
            if (flag_all || types.Contains("4"))
            {
                if (queryAll.Length > 0)
                    queryAll.AppendLine(" union ALL ");
                // Reason 4 is not limited to the shop: it reports each duplicated user code and
                // each duplicated full name among undeleted storages with sonnum 0. A top 1
                // subquery picks one representative kid and the other column. EcShopStorageID is
                // the literal '0'. Append is used because this text has no placeholder.
                queryAll.Append(@" 
               --编号重复
                select (select top 1 s1.kid from stock s1 where s1.UserCode=s.UserCode) as ErpStorageID,
                s.UserCode as ErpStorageNo,
                (select top 1 s1.fullname from stock s1 where s1.UserCode=s.UserCode) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from stock s 
                where s.deleted=0 and s.sonnum=0 GROUP BY s.UserCode HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.kid from Stock s1 where s1.FullName=s.FullName) as ErpStorageID,
                (select top 1 s1.UserCode from stock s1 where s1.FullName=s.FullName) as ErpStorageNo,
                s.FullName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from stock s 
                where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName HAVING count(1)>1 ");
            }
            #endregion

            #region 失败列表
            //失败列表
            if (flag_all || types.Contains("5"))
            {
                if (queryAll.Length > 0)
                    queryAll.AppendLine(" union ALL ");
                // Reason 5 returns every fail record of the shop with its stored message; names
                // come from stock and are null if the storage was removed.
                queryAll.AppendFormat(@"
                 ---失败列表
                select qs.ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN stock s on qs.ErpStorageID=s.kid and qs.shopID={0}
                where qs.shopID={0}
                ", shopID);
            }
            #endregion
            // When no branch was selected, for example ReasonType "7", the method returns null
            // with rowCount 0 instead of an empty list, and no query runs.
            if (string.IsNullOrEmpty(queryAll.ToString()))
            {
                rowCount = 0;
                return null;
            }

            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();

            db.PageSize = pageSize;
            // The union is wrapped as y, so the number and name text filters apply to every
            // branch's output columns alike.
            db.AddSelect(string.Format(@"
                ({0}) y", queryAll.ToString()), "y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.IsLikeString);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.IsLikeString);
            int pageCount;
            list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();
            return list;
        }

        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            // Deletes relation rows of the given shop whose ERP storage no longer exists in Stock.
            // The subquery is not limited by shop; the outer shopId condition restricts the
            // delete.
            string sql = @"delete RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join Stock s on s.kid=qs.ErpStorageID
                                          where s.kid is null) and shopId=" + shopId;

            db.ExecSQL(sql);
        }

        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            return new PageResult<List<StockInfo>>();
        }

        public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            // Translates a shop storage ID to an ERP storage type ID in two steps: the relation
            // gives the ERP kid, then stock gives its typeid. Sentinels separate the failures:
            // "-1" means no relation was found and "-2" means the relation points at a missing
            // stock row.
            RaldalinDal raldalinDal = new RaldalinDal();
            string ktypeId;
            string kId =
                raldalinDal.GetErpStorageID(db, EcShopStorageID, shopId);
            if (string.IsNullOrEmpty(kId))
            {
                ktypeId = "-1";
            }
            else
            {
                // The kid is bound as parameter Krec rather than formatted into the SQL.
                db.AddInParam("Krec",kId);
                string sql = @"select typeid from stock where kid=@Krec";
                string temp = db.GetString(sql);
                if (string.IsNullOrEmpty(temp))
                {
                    ktypeId = "-2";
                }
                else
                {
                    ktypeId = temp;
                }
            }
            return ktypeId;
        }

        

        public override List<StockInfo> GetErpCostPrice(IDataBase db, List<StockInfo> list)
        {

            // A null or empty list is returned as is without calling the procedure.
            if (list==null|| !list.Any())
            {
                return list;
            }
            // Fixed argument set for the Web_Stock_Line stored procedure; only the first result
            // table is read.
            db.AddInParam("OperatorId","00001");
            db.AddInParam("Parid","");
            db.AddInParam("StypeIds","");
            db.AddInParam("KtypeIds","");
            db.AddInParam("DisplayActual",0);
            db.AddInParam("DisplayStop",0);
            db.AddInParam("PriceType","0");
            db.AddInParam("Date",null);
            db.AddInParam("DisplayZero",0);
            db.AddInParam("UserCode","");
            db.AddInParam("FullName", "");
            db.AddInParam("EntryCode", "");
            db.AddInParam("Standard", "");
            db.AddInParam("Type", "");
            db.AddInParam("Area","");
            db.AddInParam("vpathVisible",0);
            db.AddInParam("showstockstop",0);
            db.AddInParam("ptypeCategoryid","");
            db.AddInParam("CKtypeIds","");
            db.AddInParam("IsShowStopIn",1);
            db.AddInParam("intItypeId","0");
            DataSet ds = db.GetDataSetByProc("Web_Stock_Line");
            // If the procedure returns no table or no rows, the list comes back with ErpCostPrice
            // unchanged on every item.
            if (ds==null||ds.Tables==null||ds.Tables.Count==0)
            {
                return list;
            }
            DataTable dt = ds.Tables[0];
            if (dt==null ||dt.Rows==null ||dt.Rows.Count==0)
            {
                return list;
            }
            list.ForEach(i => { 
                // Matches by UserCode equal to the item's ErpProductNo. A null number is treated
                // as empty and single quotes are doubled for the DataTable.Select expression, so
                // O'B becomes UserCode='O''B'.
                DataRow[] rows=  dt.Select("UserCode='"+(i.ErpProductNo ?? "").Replace("'", "''")+"'");
                // "-1" marks a product missing from the procedure result; only the first matching
                // row is read.
                if (rows==null|| rows.Count()==0)
                {
                    i.ErpCostPrice = "-1";
                }
                else
                {
                    // A null Qty counts as 0 through ToDecimalIfNull(0), so zero or missing stock
                    // also yields "-1" rather than a price.
                    if (rows[0]["Qty"].ToDecimalIfNull(0) == 0)
                    {
                        i.ErpCostPrice = "-1";
                    }
                    else
                    {
                        // The price is passed through ToKeepDecimalPlaces(4) and stored as a
                        // string; a null price becomes 0.
                        i.ErpCostPrice = rows[0]["price"].ToDecimalIfNull(0).ToKeepDecimalPlaces(4).ToString();
                    }
                }

            });
        
            return list;
        }



        /// <summary>
        /// 误差程序先不做异常库存；0预留
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpStockInfo>> GetStockPageList(IDataBase db, QueryPageParam query)
        {
            int totalpage;
            int rowscount;

            //Where条件
            string sqlWhere = "1=1";

            string ecSkus = null;
            string ecStockNo = null;
            string skus = null;
            string stockNo = null;
            string sqlSkuStockWhere = "";

            // Shop type KMWMS branches off before any filter or table parameter is added, so
            // GetStockPageListToKMC sets up its own.
            if (query.RaldalinConfig.ecshopType == (int)global::RALDALIN.Client.Model.Enum.EnumShopType.KMWMS)
            {
                //科牧存特殊处理
               return GetStockPageListToKMC(db,query);
            }

            
            // Each filter is loaded into a table parameter whose name is then referenced in the
            // SQL. ecSkus and ecStockNo test relation columns in the outer WHERE, so unmapped rows
            // drop out when they are used. skus and stockNo narrow the product and storage pairs
            // inside p.
            if (query.dicWhere.TryGetValue("ecSkus", out ecSkus) && !string.IsNullOrWhiteSpace(ecSkus))
            {
                db.addRaldalinParamTable(ecSkus.Split(',').ToList(), "ecId", "RaldalinTableParam_ecSkus");
                sqlWhere += " and e.EcShopSkuNo in (select ecId from @RaldalinTableParam_ecSkus) ";
            }

            if (query.dicWhere.TryGetValue("ecStockNo", out ecStockNo) && !string.IsNullOrWhiteSpace(ecStockNo))
            {
                db.addRaldalinParamTable(ecStockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                sqlWhere += " and d.EcShopStorageNo in (select ecId from @RaldalinTableParam_ecStockNo) ";
            }

            if (query.dicWhere.TryGetValue("skus", out skus)  && !string.IsNullOrWhiteSpace(skus))
            {
                db.addRaldalinParamTable(skus.Split(',').ToList(), "ecId", "RaldalinTableParam_skus");
                sqlSkuStockWhere += " and a.UserCode in (select ecId from @RaldalinTableParam_skus) ";
            }
            if (query.dicWhere.TryGetValue("stockNo", out stockNo) && !string.IsNullOrWhiteSpace(stockNo))
            {
                db.addRaldalinParamTable(stockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_stockNo");
                 sqlSkuStockWhere += " and b.UserCode in (select ecId from @RaldalinTableParam_stockNo) ";
            }


            // p pairs every product with soncount 0 with every undeleted storage with soncount 0,
            // so each combination is listed even without stock; Qty and Price fall back to 0 when
            // GOODSSTOCKS_QTY has no row. Batch number and dates come per GOODSSTOCKS_QTY row, so
            // one pair can give several rows.
            string mySql = $@"select p.typeId skuid,p.UserCode skuCode,p.FullName skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                                p.ktypeid stockId,p.kUserCode stockNo,p.kFullName stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,
                                a.GoodsNumber as JobNumber,isnull(a.Qty,0) Qty,isnull(a.GoodsCostPrice,0) Price,a.ProduceDate as productionDate,a.ValidDate effectivePeriod,st.FullName as RaldalinOFullName  
                                from (select b.Kid,b.typeId ktypeid,b.UserCode kusercode,b.FullName kfullname,b.stypeid,a.* from ptype a,Stock b where a.soncount = 0 and b.soncount = 0 and b.deleted=0 {sqlSkuStockWhere}) p 
								left join GOODSSTOCKS_QTY a on a.KtypeId = p.ktypeid and a.PtypeId = p.typeId 
                                left join RaldalinStorageRelations d on d.ErpStorageID = p.Kid  and d.shopID = {query.shopId} 
                                left join RaldalinProductRelations e on e.ErpProductID = p.Pid  and e.shopID = {query.shopId}
                                left join SType st on st.TypeId=p.STypeID
                                where {sqlWhere} ";



            // With ecStockNo given but no stockNo, rows are regrouped per SKU, shop storage and
            // batch fields. ERP storage columns are blank and Price is 0, so several ERP storages
            // mapped to one shop storage add into one Qty.
            if (string.IsNullOrWhiteSpace(stockNo) && !string.IsNullOrWhiteSpace(ecStockNo))//当库存编号没有值时，将按SKU汇总（有可能有多个交易平台仓库对应一个ERP仓库的情况，需要过滤）
            {
                mySql = $@"select p.typeId skuid,p.UserCode skuCode,p.FullName skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                            '' stockId,'' stockNo,'' stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,
                            isnull(a.GoodsNumber,'') JobNumber,sum(isnull(a.Qty,0)) Qty,0 Price,isnull(a.ProduceDate,'') productionDate,isnull(a.ValidDate,'') effectivePeriod,st.FullName as RaldalinOFullName  
                            from (select b.Kid,b.typeId ktypeid,b.UserCode kusercode,b.FullName kfullname,b.stypeid ,a.* from ptype a,Stock b where a.soncount = 0 and b.soncount = 0 {sqlSkuStockWhere} ) p 
                            left join GOODSSTOCKS_QTY a on a.KtypeId = p.ktypeid and a.PtypeId = p.typeId 
                            left join RaldalinStorageRelations d on d.ErpStorageID = p.Kid  and d.shopID = {query.shopId}  
                            left join RaldalinProductRelations e on e.ErpProductID = p.Pid  and e.shopID = {query.shopId}  
                            left join SType st on st.TypeId=p.STypeID
                            where {sqlWhere} 
                            group by p.typeId,p.UserCode,p.FullName,e.EcShopSkuID,e.EcShopSkuNo,e.EcShopSkuName,d.EcShopStorageID,d.EcShopStorageNo,d.EcShopStorageName,st.FullName,
                            isnull(a.GoodsNumber,''),isnull(a.ProduceDate,''),isnull(a.ValidDate,'') ";
            }

            db.PageSize = query.pageSize;
            // The key list spans every column that separates rows in both variants; in the grouped
            // variant stockId is always empty.
            db.AddSelect("(" + mySql + ")y", "y.skuid,y.stockId,y.ecSkuId,y.ecStockId,y.JobNumber,y.productionDate,y.effectivePeriod");
            DataTable PageRowcount = db.GetResultToTable(query.pageIndex, out rowscount, out totalpage);
           return  new PageResult<List<ErpStockInfo>>() {
                 data= PageRowcount.ToEntitiyList<ErpStockInfo>(),
                    pageCount = totalpage,rowCount = rowscount,pageSize = query.pageSize
            };
        }
        /// <summary>
        /// Same four filters, but as inner joins onto the table parameters placed before the WHERE.
        /// stockNo matches the relation's ErpStorageNo rather than the stock user code. Every join
        /// is inner, so only products that have stock rows in a storage mapped for the shop and a
        /// product mapping appear. Qty is summed per shop storage and batch fields, and skuid is
        /// the product Pid rather than typeId.
        /// </summary>
        public virtual PageResult<List<ErpStockInfo>> GetStockPageListToKMC(IDataBase db, QueryPageParam query)
        {
            int totalpage;
            int rowscount;

            string ecSkus = null;
            string ecStockNo = null;
            string skus = null;
            string stockNo = null;
            string sqlSkuStockWhere = "";

            if (query.dicWhere.TryGetValue("ecSkus", out ecSkus) && !string.IsNullOrWhiteSpace(ecSkus))
            {
                db.addRaldalinParamTable(ecSkus.Split(',').ToList(), "ecId", "RaldalinTableParam_ecSkus");
                sqlSkuStockWhere += " inner join @RaldalinTableParam_ecSkus ecSkus on e.EcShopSkuNo=ecSkus.ecId";
            }

            if (query.dicWhere.TryGetValue("ecStockNo", out ecStockNo) && !string.IsNullOrWhiteSpace(ecStockNo))
            {
                db.addRaldalinParamTable(ecStockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                sqlSkuStockWhere += " inner join @RaldalinTableParam_ecStockNo ecSkNo on d.EcShopStorageNo=ecSkNo.ecId";
            }

            if (query.dicWhere.TryGetValue("skus", out skus) && !string.IsNullOrWhiteSpace(skus))
            {
                db.addRaldalinParamTable(skus.Split(',').ToList(), "ecId", "RaldalinTableParam_skus");
                sqlSkuStockWhere += " inner join @RaldalinTableParam_skus skus on p.UserCode=skus.ecId";
            }
            if (query.dicWhere.TryGetValue("stockNo", out stockNo) && !string.IsNullOrWhiteSpace(stockNo))
            {
                db.addRaldalinParamTable(stockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_stockNo");
                sqlSkuStockWhere += " inner join @RaldalinTableParam_stockNo stockNo on d.ErpStorageNo=stockNo.ecId";
            }

            string mySql = $@"select p.Pid skuid,p.UserCode skuCode,p.FullName skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                            '' stockId,'' stockNo,'' stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,
                            isnull(a.GoodsNumber,'') JobNumber,sum(isnull(a.Qty,0)) Qty,0 Price,isnull(a.ProduceDate,'') productionDate,isnull(a.ValidDate,'') effectivePeriod,st.FullName as RaldalinOFullName  
                           from ptype p  
						    inner join GOODSSTOCKS_QTY a on a.PtypeId = p.typeId 
			                inner join Stock k on k.typeId=a.KtypeId
						    inner join RaldalinStorageRelations d on d.ErpStorageID = k.Kid  and d.shopID = {query.shopId}  
                            inner join RaldalinProductRelations e on e.ErpProductID = p.Pid  and e.shopID = {query.shopId}  
                            inner join SType st on st.TypeId=k.STypeID
                            {sqlSkuStockWhere}
                             where p.soncount= 0
							group by p.Pid,p.UserCode,p.FullName,e.EcShopSkuID,e.EcShopSkuNo,e.EcShopSkuName,d.EcShopStorageID,d.EcShopStorageNo,d.EcShopStorageName,st.FullName,
                            isnull(a.GoodsNumber,''),isnull(a.ProduceDate,''),isnull(a.ValidDate,'')";


            db.PageSize = query.pageSize;
            // stockId is always empty here, so it is left out of the key list.
            db.AddSelect("(" + mySql + ")y", "y.skuid,y.ecSkuId,y.ecStockId,y.JobNumber,y.productionDate,y.effectivePeriod");
            DataTable PageRowcount = db.GetResultToTable(query.pageIndex, out rowscount, out totalpage);
            return new PageResult<List<ErpStockInfo>>()
            {
                data = PageRowcount.ToEntitiyList<ErpStockInfo>(),
                pageCount = totalpage,
                rowCount = rowscount,
                pageSize = query.pageSize
            };
        }
    }
}
