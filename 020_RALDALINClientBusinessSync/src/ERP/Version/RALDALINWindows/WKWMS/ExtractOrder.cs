/*
 * Copies recently checked sales records from the ERP tables takeout and takeoutdl into the staging
 * tables RaldalinExtractOrderOriginal and RaldalinExtractOrderItemsOriginal, one page at a time.
 * DoWhileOrder first checks the shop's bill sync state and empties both staging tables. It then
 * calls GetOriginalSaleOrder once per page until the page count that call reports is reached, and
 * records a start, finished or error status. Each page call reads headers with
 * GetSaleIndexOriginalSql, loads their lines through GetDetailOriginalSql, and writes both as
 * batched parameterized INSERT statements. getBillTypeCode maps the ERP sign value to the order
 * type that fills the header type fields and each line's UsedType.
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
using System.Web;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.WKWMS
{
    public class ExtractOrder : Base.ExtractOrder
    {
        /// <summary>
        /// Runs one full bill extraction for pageParam.shopId and advances pageParam.pageIndex
        /// itself, so the caller's object ends up pointing one page past the last page fetched.
        /// </summary>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Returns without changing the status or the tables when the helper reports that bill
            // extraction should not run for this shop.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill)) return;

            // An exception from the delete, from any page or from the queue clean-up is caught
            // here and stored as the error status with its message. It is not rethrown, and rows
            // already staged by earlier pages stay in the tables.
            try
            {
                //更新为开始同步
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                //清除所有ERP导出临时数据
                db.ExecSQL(@"delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                // The tables are cleared before paging because each page only appends, so after a
                // run the staging tables hold that run's rows alone.
                PageResult<object> res = new PageResult<object>();
                // The loop body always runs at least once, and pageCount comes from the latest
                // page call. Example: starting at pageIndex 1 with pageCount 3, pages 1, 2 and 3
                // are fetched, and the loop ends when pageIndex reaches 4.
                do
                {
                    //抽取销售原始单据
                    res = GetOriginalSaleOrder(db, pageParam);
                    pageParam.pageIndex++;

                    System.Threading.Thread.Sleep(10);
                } while (pageParam.pageIndex <= res.pageCount);

                //清除所有采集端下载队列
                clearBillChange(db);

                //更新为缓存同步完成
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception e)
            {
                //更新为缓存同步失败
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, e.Message);
            }
        }

        /// <summary>
        /// 获取销售单据主表抽离SQL
        /// </summary>
        /// <returns></returns>
        public string GetSaleIndexOriginalSql()
        {
            // The cutoff is 95 days before the current local time, formatted to the second and
            // wrapped in # delimiters as a date literal. Only headers with TypeId 1 or 5, a
            // non-null CheckTime and a bizDate after the cutoff are selected. SignId fills both
            // OrderTypeCode and OrderType, and the client Id fills both the user id and the user
            // code.
            var d = DateTime.Now.AddDays(-95);
            return @"
                 select 
                      a.Id as ErpOrderId,
                      a.Code as ErpOrderNo,
                      a.SignId as OrderTypeCode,
                       a.SignId as OrderType,
                      a.bizDate as BillDate,
                      a.BillTime as BillCreateTime,
                      a.CheckTime as BillUpdateTime,
                      b.NAME as ErpUserName,
                      b.Id AS ErpUserId,
                      b.Id AS ErpUserCode,
                      a.HouseId as WarehouseId

                      from takeout  a
                      left join client b on a.ClientId=b.Id
                      WHERE  a.TypeId IN (1,5) and a.CheckTime IS NOT NULL AND a.bizDate>#" 
                      + d.ToString("yyyy-MM-dd HH:mm:ss") 
                      + @"#
                      ";
        }
        /// <summary>
        /// 获取销售单据明细抽离SQL
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private string GetDetailOriginalSql(List<string> ids)
        {
            // The ids are joined straight into the IN list. An empty list would yield "IN ()", so
            // the caller skips this query when a page has no header rows.
            return @"
                   
                    SELECT 
                                a.MastId as ErpOrderId,
                                a.Price as Price,
                                a.QTY as qty,
                                a.qty as Saleqty,
                                a.WareId as  ErpProductId,
                                b.Code as ErpProductNo,
                                b.Name as ErpProductName,
	                            b.brand as ErpProductBrandName,
                                b.unit as UnitName,
                                b.unit as UnitId,
                                b.unit as SaleUnitId,
                                b.unit as SaleUnitName
            
                    from takeoutdl a
                    LEFT JOIN ware b ON a.WareId=b.Id
                  where  a.MastId IN (" + ids.ToJoinString(',') + ")";

        }

        /// <summary>
        /// Extracts one page and writes its rows to staging as a side effect. The returned result
        /// carries only pageSize and pageCount, which the caller's loop uses to decide whether to
        /// fetch another page.
        /// </summary>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);

            var result = new PageResult<object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The header query is wrapped as subquery y and paged by the DB helper, with
            // y.ErpOrderId passed as its key column and the PageSize set just above.
            db.MultiDb.DB.AddSelect("(" + GetSaleIndexOriginalSql() + ")y", "y.ErpOrderId");
            int totalCount;
            int totalPageCount;
            var dtIndex = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out totalCount, out totalPageCount);
            result.pageCount = totalPageCount;
            // The distinct ErpOrderId values of this page's headers scope the detail query, so
            // only lines that belong to these headers are read.
            var ids = dtIndex.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToList();

            var dtDetail = ids.Count == 0 ? new DataTable() : db.MultiDb.DB.GetDataTable(this.GetDetailOriginalSql(ids));
            // The whole warehouse table is read once per page and then searched in memory by Id
            // for each header and each line, which supplies WarehouseName.
            var dtWarehouse = db.MultiDb.DB.GetDataTable(" select * from warehouse");
            #region 入库上传销售单据主单
            string insertIndexSql = "";
            var oderType = EnumUpOrderType.OutBound;
            for (int i = 0; i < dtIndex.Rows.Count; i++)
            {
                // Each header row appends its own INSERT whose parameter names carry the row
                // index, so row 2 binds @ErpOrderId_2. This keeps the names distinct and lets
                // every header statement of the page run in one ExecSQL call.
                insertIndexSql += string.Format(@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});",
                        i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                string erpBillId = dtIndex.Rows[i]["ErpOrderId"].ToString();
                string erpBillNo = dtIndex.Rows[i]["ErpOrderNo"].ToString();
                db.AddInParam(string.Format("ErpOrderId_{0}", i), erpBillId);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), erpBillNo);
                oderType = getBillTypeCode(dtIndex.Rows[i]["OrderTypeCode"].ToString());
                db.AddInParam(string.Format("OrderTypeCode_{0}", i), (int)oderType);
                db.AddInParam(string.Format("OrderType_{0}", i), oderType.ToDescription());
                db.AddInParam(string.Format("ErpUserId_{0}", i), dtIndex.Rows[i]["ErpUserId"]);
                db.AddInParam(string.Format("ErpUserCode_{0}", i), dtIndex.Rows[i]["ErpUserCode"]);
                db.AddInParam(string.Format("ErpUserName_{0}", i), dtIndex.Rows[i]["ErpUserName"]);
                db.AddInParam(string.Format("BillDate_{0}", i), dtIndex.Rows[i]["BillDate"].ToDateTimeStr());
                db.AddInParam(string.Format("BillCreateTime_{0}", i), dtIndex.Rows[i]["BillCreateTime"].ToDateTimeStr());
                db.AddInParam(string.Format("BillUpdateTime_{0}", i), dtIndex.Rows[i]["BillUpdateTime"].ToString().ToDateTimeStrMiniseconds());
                // The red-word flag and the trade, order and tax totals are fixed values here;
                // none of them is read from the ERP.
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("OrderTradeTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTaxTotal_{0}", i), "0");

                string warehouseId = dtIndex.Rows[i]["WarehouseId"].ToString();
                var rows = dtWarehouse.Select(" Id='" + warehouseId + "' ");

                // WarehouseNo is filled with the warehouse id itself.
                string warehouseNo = warehouseId;

                DataRow[] rows2 = dtWarehouse.Select(" Id='" + warehouseId + "' ");
                db.AddInParam(string.Format("WarehouseId_{0}", i), warehouseId);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), warehouseNo);
                db.AddInParam(string.Format("WarehouseName_{0}", i), rows2[0]["name"]);

                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
            }

            // Nothing is executed when the page returned no header rows.
            if (!insertIndexSql.IsNullOrEmpty())
            {
                db.ExecSQL(insertIndexSql);
            }
            #endregion

            #region 入库上传销售单据明细
            // The same string is reused for the line statements. Parameters use the index of the
            // detail row, so their names stay unique within the page.
            insertIndexSql = "";
            for (int i = 0; i < dtDetail.Rows.Count; i++)
            {
                decimal? qty = dtDetail.Rows[i]["Qty"].ToString().ToDecimalIfNull();
                // Lines with a quantity of zero are skipped, but i still advances, so those
                // parameter suffixes are never bound.
                if (qty == 0) continue;

                insertIndexSql += string.Format(@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});",
                        i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                string erpBillId = dtDetail.Rows[i]["ErpOrderId"].ToString();
                // Each line finds its header in this page's dtIndex by ErpOrderId to take the
                // order number, sign value and warehouse. The detail query returns only lines of
                // those ids, so a header is there to find.
                var resultbill = dtIndex.Select("ErpOrderId='" + erpBillId + "'");
                string erpBillNo = resultbill[0]["ErpOrderNo"].ToString();
                db.AddInParam(string.Format("ErpOrderId_{0}", i), erpBillId);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), erpBillNo);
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
                oderType = getBillTypeCode(resultbill[0]["OrderTypeCode"].ToString());
                db.AddInParam(string.Format("Qty_{0}", i), qty);
                db.AddInParam(string.Format("SaleQty_{0}", i), dtDetail.Rows[i]["SaleQty"]);
                db.AddInParam(string.Format("UnitRate_{0}", i), 1);
                // Money is quantity times unit price, so qty 3 at price 2.50 gives 7.50. With
                // Discount 1 and TaxRate 0, the same price and amount also fill the discounted and
                // taxed fields.
                decimal price = dtDetail.Rows[i]["price"].ToString().ToDecimalIfNull();
                decimal amt = qty.Value * price;
                db.AddInParam(string.Format("Price_{0}", i), price);
                db.AddInParam(string.Format("Money_{0}", i), amt);
                db.AddInParam(string.Format("Discount_{0}", i), 1);
                db.AddInParam(string.Format("DisPrice_{0}", i), price);
                db.AddInParam(string.Format("DisMoney_{0}", i), amt);
                db.AddInParam(string.Format("TaxRate_{0}", i), 0);
                db.AddInParam(string.Format("Tax_{0}", i), 0);
                db.AddInParam(string.Format("TaxedPrice_{0}", i), price);
                db.AddInParam(string.Format("TaxMoney_{0}", i), amt);
                string warehouseId = resultbill[0]["WarehouseId"].ToString();
                string warehouseNo = warehouseId;
                DataRow[] warehouseName = dtWarehouse.Select(" Id='" + warehouseId + "' ");

                db.AddInParam(string.Format("WarehouseId_{0}", i), warehouseId);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), warehouseNo);
                db.AddInParam(string.Format("WarehouseName_{0}", i), warehouseName[0]["name"]);
                db.AddInParam(string.Format("ProductType_{0}", i), "");
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("Standard_{0}", i), "");
                db.AddInParam(string.Format("Model_{0}", i), "");
                db.AddInParam(string.Format("JobNumber_{0}", i), "");
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), "");
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), "");
                // UsedType is 1 for OutBound and 2 otherwise. getBillTypeCode returns InboundRed
                // only for sign "-1", so only those lines get 2.
                int usedType = oderType == EnumUpOrderType.OutBound ? 1 : 2;
                db.AddInParam(string.Format("UsedType_{0}", i), usedType);
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
                //每20个执行一次插入
                if (i > 0 && i % 20 == 0)
                {
                    // Statements are flushed when i is a positive multiple of 20. The first batch
                    // therefore holds rows 0 to 20 (21 statements), and later batches hold 20 rows
                    // each. If that index is a zero-quantity row, no flush happens there and the
                    // batch grows until the next multiple.
                    db.ExecSQL(insertIndexSql);
                    insertIndexSql = "";
                }
            }

            // Sends whatever line statements remain after the last flush.
            if (!insertIndexSql.IsNullOrEmpty())
            {
                db.ExecSQL(insertIndexSql);
            }
            #endregion

            return result;
        }

        /// <summary>
        /// ERP单据类型转换为系统的单据类型
        /// </summary>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // "1" and any other value, empty included, map to OutBound; only "-1" maps to
            // InboundRed.
            switch (erpBillType)
            {
                case "1":
                    return EnumUpOrderType.OutBound;
                case "-1":
                    return EnumUpOrderType.InboundRed;
                default:
                    return EnumUpOrderType.OutBound;
            }
        }

    }
}
