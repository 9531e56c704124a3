/*
 * Overrides the inherited stock queries to choose a goods batch for a product in a warehouse by
 * different rules: soonest validity date, lowest GoodsId, largest stock quantity, or a match on
 * batch number and validity date. Each method binds its parameters with db.AddInParam just before
 * the one query or procedure call that uses them, then maps the rows onto GoodsBatchQuery or
 * GoodsBatchInfo with ToEntity. The product-based lookup also spreads a requested quantity across
 * the batch rows that a procedure returns. The virtual stock method reads one page of unsynced
 * virtual stock from a procedure that returns a data table and a count table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    /// <summary>
    /// 库存相关操作类
    /// </summary>
    public class Stock : QF.QFIII92.Stock
    {
        /// <summary>
        /// 根据商品查询商品批次——先进先出
        /// </summary>
        /// <param name="param">查询条件</param>
        /// <returns>先进先出批号信息</returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {

            // Takes the single row with the smallest ValidityPeriod for the product (PRec) in the
            // warehouse (KRec), so the batch that expires soonest is chosen.
            string sql = @"select  top 1 JobNumber,OutFactoryDate,ValidityPeriod  AS UsefulEndDate,CONVERT(VARCHAR(100),StockUniqueid) AS GoodsBatchID,CONVERT(VARCHAR(50),ProviderId)  as GoodsOrderID,a.Price,a.GermJobNumber,a.Registration,a.JobCode 
                             from [dbo].[GoodsStocks] a 
                             Where PRec=@PRec 
                             and  KRec=@KRec 
                             order by ValidityPeriod ASC ";
            db.AddInParam("PRec", param.ptypeId);
            db.AddInParam("KRec", param.ktypeId);
            return db.GetDataTable(sql.ToString()).ToEntity<GoodsBatchQuery>();
        }

        /// <summary>
        /// 根据商品查询商品批次——先进先出
        /// </summary>
        /// <param name="param">查询条件</param>
        /// <returns>先进先出批号信息</returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByPtype(IDataBase db, QueryGoodsBatchParam param)
        {
            //增加了根据批号和效期查询药品批次
            GoodsBatchQuery gp = new GoodsBatchQuery();

            DataRow r = null;
            DataTable dt = null;
            // QueryType 1 reads one named batch from ReplGoodsStocks by product, batch number and
            // validity date, limited to PosID 0 and joined to btype for the provider fields; any
            // other QueryType goes through the Gp_BillBatchOrder procedure.
            if (param.QueryType == 1)// 根据批号和效期获取批次信息
            {
                db.AddInParam("PRec", param.ptypeId);
                db.AddInParam("JobNumber", param.jobNumber);
                db.AddInParam("UsefulEndDate", param.usefulEndDate);
                dt = db.GetDataTable("select a.ProviderId as BRec,b.typeId as BtypeId,b.UserCode as BUserCode,b.FullName as BFullName,a.ID,a.Price,a.JobNumber,a.OutFactoryDate,dbo.FormatValidity(a.ValidityPeriod) UsefulEndDate,ProviderId as GoodsOrderID, a.PtypeSource,a.JobCode,a.GermJobNumber,a.CheckReportNo,a.Registration from ReplGoodsStocks a inner join btype b on b.Rec=a.ProviderId where a.PRec=@PRec  and a.JobNumber=@JobNumber and a.ValidityPeriod=@UsefulEndDate and a.PosID=0 ");


                // With no matching row the caller gets the empty GoodsBatchQuery created above,
                // whose StockUniqueids is not set.
                if (dt == null || dt.Rows.Count == 0)
                {
                    return gp;
                }

                r = dt.Rows[0];

                // The first row fills both the summary and a single GoodsBatchInfo, and that entry
                // is given the whole requested quantity without comparing it to the row's stock.
                gp = r.ToEntity<GoodsBatchQuery>();
                gp.ptypeId = param.ptypeId;
                gp.ktypeId = param.ktypeId;
                gp.qty = param.Qty;
                gp.StockUniqueids = new List<GoodsBatchInfo>();
                GoodsBatchInfo gbi = r.ToEntity<GoodsBatchInfo>();
                gbi.Qty = param.Qty;
                gp.StockUniqueids.Add(gbi);
                return gp;
            }
            else
            {
                // BillType and UserRec come from the caller; the other procedure parameters are
                // fixed values.
                db.AddInParam("PRec", param.ptypeId);
                db.AddInParam("KRec", param.ktypeId);
                db.AddInParam("BillID", 0);
                db.AddInParam("RealTimeBillID", 0);
                db.AddInParam("Ord", 1);
                db.AddInParam("provideridStock", "");
                db.AddInParam("ShowAudit", 1);
                db.AddInParam("BillType", param.BillType);
                db.AddInParam("UserRec", param.UserRec);//登录账号
                db.AddInParam("blocate", 0);

                dt = db.GetDataTableByProc("Gp_BillBatchOrder");
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                return gp;
            }

            // Finds the row whose JobNumber and svp equal the requested batch number and validity
            // date; single quotes in the batch number are doubled so the DataTable.Select filter
            // still parses, and a null batch number is matched as an empty string.
            r = dt.Select("JobNumber='" + (param.jobNumber ?? "").Replace("'", "''") + "' and svp='" + param.usefulEndDate + "'").FirstOrDefault();

            // If the requested batch is not among the rows, nothing is returned even when other
            // batches exist.
            if (r.IsNull())
            {
                return gp;
            }

            // The summary takes its ids and stock quantity from the matched row, but its
            // UsefulEndDate from the request.
            gp = r.ToEntity<GoodsBatchQuery>();
            gp.ptypeId = param.ptypeId;
            gp.ktypeId = param.ktypeId;
            gp.UsefulEndDate = param.usefulEndDate;
            gp.GoodsBatchID = r["StockUniqueid"].ToString();
            gp.GoodsOrderID = r["ProviderId"].ToString();
            gp.qty = r["qty"].ToDecimalIfNull(0M);
            gp.StockUniqueids = new List<GoodsBatchInfo>();

            // Allocation walks every returned row in procedure order, not from the matched row,
            // and reduces param.Qty on the caller's object as it goes. Example: request 10 against
            // rows with qty 4 and 8: the first takes 4, leaving 6; the second has 8, which is at
            // least 6, so it takes 6, leaving 0, and the loop stops. If stock runs out first,
            // every row is added and param.Qty stays above 0.
            foreach (var item in dt.Select())
            {
                GoodsBatchInfo gbi = item.ToEntity<GoodsBatchInfo>();
                gbi.GoodsBatchID = item["StockUniqueid"].ToString();
                gbi.GoodsOrderID = item["ProviderId"].ToString();
                gbi.Qty = item["qty"].ToDecimalIfNull(0M);
                gbi.UsefulEndDate = item["svp"].ToString();
                //当库存大于数量时，读满足条件的第一条记录中库存
                if (param.Qty <= gbi.Qty)
                {
                    gbi.Qty = param.Qty;
                }
                // A request of 0 or less gives the first row that amount and drops param.Qty to 0,
                // so the loop ends after one entry.
                param.Qty = param.Qty - gbi.Qty;//级排后面的分散减去第一条批次的数量
                gp.StockUniqueids.Add(gbi);

                if (param.Qty <= 0)
                {
                    break;
                }
            }
            return gp;
        }

        /// <summary>
        /// 根据商品查询商品批次——先进先出
        /// </summary>
        /// <param name="param">查询条件</param>
        /// <returns>先进先出批号信息</returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("select ");
            // Same shape as the validity query, but it orders by GoodsId ascending and does not
            // return Registration.
            sql.Append("top 1 JobNumber,OutFactoryDate,ValidityPeriod  AS UsefulEndDate,CONVERT(VARCHAR(100),StockUniqueid) AS GoodsBatchID,CONVERT(VARCHAR(50),ProviderId) as GoodsOrderID,a.Price,a.GermJobNumber ,a.JobCode ");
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
        /// 根据商品查询商品批次——库存数量最多
        /// </summary>
        /// <param name="param">查询条件</param>
        /// <returns>库存数量最多的批号信息</returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param)
        {
            // Picks the row with the largest qty; unlike the other queries it also returns GRec as
            // CargoId and CheckReportNo.
            string sql = @"select  top 1 
                                a.GRec as CargoId,
	                            a.Price,
	                            JobNumber,
	                            OutFactoryDate,
	                            ValidityPeriod  AS UsefulEndDate,
	                            a.GermJobNumber,
	                            a.CheckReportNo,
	                            ProviderId  as GoodsOrderID,
	                            StockUniqueid AS GoodsBatchID,
                                a.JobCode
                             from [dbo].[GoodsStocks] a 
                             Where PRec=@PRec and KRec=@KRec 
                             order by a.qty desc ";

            db.AddInParam("PRec", param.ptypeId);
            db.AddInParam("KRec", param.ktypeId);
            return db.GetDataTable(sql.ToString()).ToEntity<GoodsBatchQuery>();

        }

        /// <summary>
        /// pageCount is computed from rowCount, and rowCount stays 0 unless the procedure returns a
        /// one-row count table.
        /// </summary>
        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            List<StockInfo> data = new List<StockInfo>();

            // This default, with no rows and zero counts, is what the caller gets when the
            // procedure returns no tables.
            PageResult<List<StockInfo>> result = new PageResult<List<StockInfo>>()
            {
                data = data,
                pageCount = 0,
                pageSize = param.pageSize,
                rowCount = 0
            };

            // Parid is always empty; the storage and product codes and names filter the stock, and
            // page and pageSize select the page.
            db.AddInParam("Parid", "");
            db.AddInParam("kusercode", param.ErpStorageNo);
            db.AddInParam("kfullname", param.ErpStorageName);
            db.AddInParam("usercode", param.ErpProductNo);
            db.AddInParam("fullname", param.ErpProductName);
            db.AddInParam("page", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("shopId", param.shopID);
            DataSet ds = db.GetDataSetByProc("Raldalin_GetUnSyncVirtualStock");
            if (ds == null || ds.Tables.Count == 0)
            {
                return result;
            }
            DataTable dt = ds.Tables[0];
            int Count = 0;
            DataTable dtCount = ds.Tables[1];
            if (dtCount != null && dtCount.Rows != null && dtCount.Rows.Count == 1)
            {
                // The total row count is the first cell of the count table, with null read as 0.
                Count = dtCount.Rows[0][0].ToInt32IfNull(0);
            }
            result.data = dt.ToEntitiyList<StockInfo>();
            result.rowCount = Count;
            result.pageCount = pageHelper.getPageCount(Count, param.pageSize);
            return result;

        }

    }
}
