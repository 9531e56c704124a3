/*
 * Copies recent sales bills for one shop from the ERP view invoicing.vdj_sales_<prefix> into the
 * local staging tables RaldalinExtractOrderOriginal (headers) and
 * RaldalinExtractOrderItemsOriginal (lines). DoWhileOrder checks whether the job may run, records
 * start, finished or error status through ETLSyncTimesHelper, and clears both staging tables once.
 * It then calls GetOriginalSaleOrder page by page. Each call reads one page of distinct bill
 * headers, loads all of their lines in a single query, and inserts both sets as batched
 * parameterised statements. viewNamePrefix is shared state: DoWhileOrder must set it before either
 * SQL builder runs.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL
{
    public class ExtractOrder : Base.ExtractOrder
    {
        /// <summary>
        /// Shop-specific suffix for the ERP view name, appended by both SQL builders; empty until
        /// DoWhileOrder resolves it for pageParam.shopId.
        /// </summary>
        private string viewNamePrefix = string.Empty;

        /// <summary>
        /// 同步单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {


            //判断当前正在执行的任务数
            if (ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill) == false)
            {
                // If the helper reports that bill extraction cannot start now, leave before any
                // status is written or any table is cleared.
                return;
            }
            try
            {

                // Must be resolved before the paging loop, because GetSaleIndexOriginalSql and
                // GetDetailOriginalSql read this field.
                this.viewNamePrefix = WELLEVANHelper.GetViewTableNamePrefix(pageParam.shopId);
                // 设置开始抽取订单的状态值
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                #region  清空原始表数据
                // Clears the staging tables once per run, lines before headers, so rows from every
                // page of this run accumulate and nothing from an earlier run remains.
                string delSql = "delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;";
                db.ExecSQL(delSql);
                #endregion
                PageResult<object> pageResult = new PageResult<object>();
                // Runs at least once. With pageIndex starting at 1 and a reported pageCount of 3,
                // pages 1, 2 and 3 are fetched and the loop stops when pageIndex reaches 4. Any
                // exception skips the finished status and is recorded as error with its message.
                do
                {
                    // 抽取，保存原始表
                    pageResult = GetOriginalSaleOrder(db, pageParam);
                    // Advances the shared pageParam, so the caller's object ends one past the last
                    // page read.
                    pageParam.pageIndex += 1;
                    System.Threading.Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= pageResult.pageCount);



                // 更新抽取订单的状态值
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);

            }
            catch (Exception e)
            {
                // 更新抽取订单的状态值
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, e.Message);
            }


        }

        /// <summary>
        /// 获取销售单表
        /// </summary>
        /// <returns></returns>
        public string GetSaleIndexOriginalSql()
        {
            // Keeps only bills whose business_date falls after the day 95 days before the current
            // local time. The date is formatted as yyyy-MM-dd and compared as a literal.
            DateTime limitDate = System.DateTime.Now.AddDays(-95);
            string sql = string.Empty;
            // The same view also serves the line query, where it yields one row per goods line, so
            // DISTINCT over the header columns collapses a bill to one row. The date column is
            // reused for bill date, create time and update time.
            sql = @"
                  select DISTINCT
                    id as ErpOrderId,
                    bill_no as ErpOrderNo,
                    billtype as OrderTypeCode,
                    billtype as OrderType,
                    customer_id as ErpUserId,
                    customer_code as ErpUserCode,
                    customer_name as ErpUserName,
                    business_date as BillDate,
                    business_date as BillCreateTime,
                    business_date as BillUpdateTime
                    from invoicing.vdj_sales_" + viewNamePrefix + @"
                    where business_date>'" + limitDate.ToString("yyyy-MM-dd") + @"'
                      ";

            return sql;
        }

        /// <summary>
        /// 获取销售单明细表
        /// </summary>
        /// <param name="ids">订单号列表</param>
        /// <returns></returns>
        private string GetDetailOriginalSql(List<string> ids)
        {
            // Reads every line of the given bills from the same view. Unit columns all come from
            // main_unit, warehouse id and number both come from storage_code, and UnitRate is
            // fixed at 1. The UsedType selected here is not read by the insert loop, which derives
            // it from the quantity instead.
            return @"
                    select 
			                    id as ErpOrderId,
			                    bill_no as ErpOrderNo,
			                    billtype as OrderTypeCode,
			                    goods_id as  ErpProductId,
			                    goods_code as ErpProductNo,
			                    goods_name as ErpProductName,
			                    goods_category_id as ErpProductCategoryId,
			                    main_unit as UnitName,
			                    main_unit as UnitId,
			                    '' as SaleUnitBarCode,
			                    unit_num as qty,
			                    unit_num as Saleqty,
			                    '1' as UnitRate,
			                    main_unit as SaleUnitId,
			                    main_unit as SaleUnitName,
			                    tax_price as Price,
			                    tax_amount as Money,
			                    storage_code as WarehouseId,
			                    storage_code as WarehouseNo,
			                    storage_name as WarehouseName,
			                    '1' as UsedType,
			                    batch_no as JobNumber,
			                    produced_date as OutFactoryDate,
			                    '' as UsefulEndDate
                    from  invoicing.vdj_sales_" + viewNamePrefix + @"
                  where  id IN ("

                    + ids.ToJoinSqlString() + ")";
        }


        /// <summary>
        /// 获取原始销售单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            //pageIndex
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);

            // 抽取订单的数量
            PageResult<object> pageResult = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };

            #region  处理销售单据表
            // The ERP page size comes from pageParam.pageSize. The header SQL is wrapped as
            // subquery y with y.ErpOrderId as the column handed to AddSelect, and GetResultToTable
            // returns the page plus total counts.
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            db.MultiDb.DB.AddSelect("(" + GetSaleIndexOriginalSql() + ")y", "y.ErpOrderId");
            int rowCount;
            int count;
            //抽取数据
            var dtIndex = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out count);
            // 抽取订单的数量
            pageResult.pageCount = count;
            // The entity list is used only to test for an empty page and to collect bill ids; the
            // inserts read dtIndex directly.
            List<RaldalinUploadExtractOrder> saleOrderList = dtIndex.ToEntitiyList<RaldalinUploadExtractOrder>();

            //如果没有搜索到相应的信息
            if (!saleOrderList.Any())
            {
                // An empty page returns without running the line query or any insert, and
                // pageCount still carries the count reported by the query.
                return pageResult;
            }
            #endregion

            #region  处理销售单据明细表


            // Distinct ids keep the IN list of the line query free of repeats.
            List<string> ids = saleOrderList.Select(p => p.ErpOrderId).Distinct().ToList(); ;
            DataTable dtDetail = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(ids));

            // Accumulates several INSERT statements so that they can be sent in one ExecSQL call.
            var sql = "";
            //设置单据的单据类型
            //单据类型(EnumUpOrderType： 11,//销售出库单（正单）
            //12 销售出库单(红冲)
            //20 销售退货单(正单)
            //21 销售退货单(红冲)
            //30 采购入库(正单)
            //31 采购入库(红冲)
            //40采购退货出库(正单)
            //41采购退货出库(红冲)
            //50 调拨出库 正单）
            var OrderTypeCode = EnumUpOrderType.SellOutbound;

            ///订单基础
            for (int i = 0; i < dtIndex.Rows.Count; i++)
            {
                // Each row gets its own numbered placeholders, such as @ErpOrderId_5 for row 5, so
                // the statements in a batch do not share parameter names.
                sql += string.Format(@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                var billId = dtIndex.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam(string.Format("ErpOrderId_{0}", i), billId);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), dtIndex.Rows[i]["ErpOrderNo"]);
                // Every header is stored as a sales outbound bill, with the enum's numeric value
                // as the code and its description as the type name, whatever billtype the view
                // returned.
                db.AddInParam(string.Format("OrderTypeCode_{0}", i), (int)OrderTypeCode);
                db.AddInParam(string.Format("OrderType_{0}", i), OrderTypeCode.ToDescription());
                db.AddInParam(string.Format("ErpUserId_{0}", i), dtIndex.Rows[i]["ErpUserId"]);
                db.AddInParam(string.Format("ErpUserCode_{0}", i), dtIndex.Rows[i]["ErpUserCode"]);
                db.AddInParam(string.Format("ErpUserName_{0}", i), dtIndex.Rows[i]["ErpUserName"]);
                db.AddInParam(string.Format("BillDate_{0}", i), dtIndex.Rows[i]["BillDate"]);
                db.AddInParam(string.Format("BillCreateTime_{0}", i), dtIndex.Rows[i]["BillCreateTime"].ToString().ToDateTimeStr());
                db.AddInParam(string.Format("BillUpdateTime_{0}", i), dtIndex.Rows[i]["BillUpdateTime"].ToString().ToDateTimeStr());
                // Headers are stored as not red-word, and the three totals are stored as "0".
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("OrderTradeTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTaxTotal_{0}", i), "0");
                // Finds this bill's lines in the already loaded detail table by exact string match
                // on ErpOrderId.
                DataRow[] drArr = dtDetail.Select(" ErpOrderId='" + billId + "' ");

                // The header warehouse is taken from the bill's first line, so every header needs
                // at least one line in dtDetail; otherwise indexing throws and DoWhileOrder
                // records an error.
                var WarehouseId = drArr[0]["WarehouseId"].ToString();
                var WarehouseNo = drArr[0]["WarehouseNo"].ToString();
                var WarehouseName = drArr[0]["WarehouseName"].ToString();
                db.AddInParam(string.Format("WarehouseId_{0}", i), WarehouseId);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), WarehouseNo);
                db.AddInParam(string.Format("WarehouseName_{0}", i), WarehouseName);
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
                // Flushes after row 20, then after rows 40, 60 and so on. The first batch
                // therefore holds rows 0 to 20 (21 statements) and later batches hold 20. For 45
                // rows, batches end at rows 20 and 40, and the final 4 rows are sent after the
                // loop.
                if (i > 0 && i % 20 == 0)
                {

                    db.ExecSQL(sql);
                    sql = "";
                }
            }
            // Sends any rows left over from the last partial batch. This is skipped when the last
            // row index was itself a multiple of 20.
            if (sql.IsNullOrEmpty() == false)
            {
                db.ExecSQL(sql);
            }


            sql = "";
            // Line inserts use the same numbered-placeholder scheme and the same 20-row flushing
            // as the headers.
            for (int i = 0; i < dtDetail.Rows.Count; i++)
            {

                sql += string.Format(@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam(string.Format("ErpOrderId_{0}", i), dtDetail.Rows[i]["ErpOrderId"]);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), dtDetail.Rows[i]["ErpOrderNo"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dtDetail.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dtDetail.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dtDetail.Rows[i]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), "");
                db.AddInParam(string.Format("UnitId_{0}", i), dtDetail.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dtDetail.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), "");
                db.AddInParam(string.Format("SaleUnitId_{0}", i), dtDetail.Rows[i]["SaleUnitId"]);
                db.AddInParam(string.Format("SaleUnitName_{0}", i), dtDetail.Rows[i]["SaleUnitName"]);
                db.AddInParam(string.Format("SaleUnitBarCode_{0}", i), "");
             
                //根据销量判断退款退货类型
                var qty = dtDetail.Rows[i]["Qty"].ToString().ToDecimal();
                // A positive quantity marks the line as type 1; zero or negative marks it as 2.
                // For example, a quantity of -3 gives 2.
                int UsedType = qty > Decimal.Zero ? 1 : 2;
                db.AddInParam(string.Format("Qty_{0}", i), dtDetail.Rows[i]["Qty"]);
                db.AddInParam(string.Format("SaleQty_{0}", i), dtDetail.Rows[i]["SaleQty"]);
                db.AddInParam(string.Format("UnitRate_{0}", i), dtDetail.Rows[i]["UnitRate"]);
                // A null or empty price or amount becomes zero before it is reused by the discount
                // and tax fields below.
                decimal Price = dtDetail.Rows[i]["Price"].ToString().ToDecimalIfNull(Decimal.Zero);
                decimal Money = dtDetail.Rows[i]["Money"].ToString().ToDecimalIfNull(Decimal.Zero);
                db.AddInParam(string.Format("Price_{0}", i), Price);
                db.AddInParam(string.Format("Money_{0}", i), Money);
                
                // No discount is applied: the discount factor is 1 and the discounted price and
                // amount equal the original ones.
                db.AddInParam(string.Format("Discount_{0}", i), 1);
                db.AddInParam(string.Format("DisPrice_{0}", i), Price);
                db.AddInParam(string.Format("DisMoney_{0}", i), Money);
                //非税
                db.AddInParam(string.Format("TaxRate_{0}", i), 0);
                db.AddInParam(string.Format("Tax_{0}", i), 0);
                // With a tax rate and tax of 0, the taxed price and amount equal the plain price
                // and amount.
                db.AddInParam(string.Format("TaxedPrice_{0}", i), Price);
                db.AddInParam(string.Format("TaxMoney_{0}", i), Money);

                var WarehouseId = dtDetail.Rows[i]["WarehouseId"];
                var WarehouseNo = dtDetail.Rows[i]["WarehouseNo"];
                var WarehouseName = dtDetail.Rows[i]["WarehouseName"];
                db.AddInParam(string.Format("WarehouseId_{0}", i), WarehouseId);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), WarehouseNo);
                db.AddInParam(string.Format("WarehouseName_{0}", i), WarehouseName);
                db.AddInParam(string.Format("ProductType_{0}", i), "");
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("Standard_{0}", i), "");
                db.AddInParam(string.Format("Model_{0}", i), "");
                db.AddInParam(string.Format("JobNumber_{0}", i), dtDetail.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dtDetail.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dtDetail.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("UsedType_{0}", i), UsedType);

                // AddTime records when the row was staged, not when the bill was created.
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
                if (i > 0 && i % 20 == 0)
                {

                    db.ExecSQL(sql);
                    sql = "";
                }
            }
            if (sql.IsNullOrEmpty() == false)
            {
                db.ExecSQL(sql);
            }

            #endregion


            // The caller's paging loop stops when pageIndex exceeds the pageCount returned here.
            return pageResult;
        }

    }
}
