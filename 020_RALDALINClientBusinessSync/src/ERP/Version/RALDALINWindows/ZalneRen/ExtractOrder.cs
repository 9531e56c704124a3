/*
 * Downloads this ERP's sales and sales-return bills into the RaldalinExtractOrderOriginal and
 * RaldalinExtractOrderItemsOriginal tables. DoWhileOrder clears both tables, then pages through
 * bill headers from the ERP database reached through db.MultiDb.DB, first sales then returns. For
 * each page it fetches the matching line items in one query. SaveSaleBill writes headers and lines
 * through ETLSQLiteHelper. Headers come from bills whose shsj value lies within the last 95 days.
 * Lines are limited to a fixed set of warehouse codes. Sync status for the bill type is recorded
 * at start, finish or error.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Linq;
using System.Data.OleDb;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;


namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.ZalneRen
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractOrder
    {
        public override int GetMaxPageIndex()
        {
            // The override returns a fixed value of 100.
            return 100;
        }

        /// <summary>
        /// 下载订单信息
        /// </summary> 
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Returns without changing status or data when ETLSyncTimesHelper reports the bill
            // sync should not run for this shop.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
                return;
            // This size becomes db.MultiDb.DB.PageSize in both fetch methods, so each header page
            // holds up to 1000 bills.
            pageParam.pageSize = 1000;
            try
            {
                // 更新执行时间
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // 清空数据
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");
                // The initial PageResult is replaced by the first loop iteration before its
                // pageCount is read.
                PageResult<object> data = new PageResult<object>();
                
                // 获取正单
                do
                {
                    // Because this is a do-while loop, at least one page is fetched even when
                    // pageCount is 0. With pageCount 3 and a start index of 1, pages 1, 2 and 3
                    // are loaded, then index 4 ends the loop.
                    data = GetOriginalSaleOrder(db, pageParam);
                    pageParam.pageIndex += 1;
                    Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= data.pageCount);
                
                //获取负单
                pageParam.pageIndex = 1;
                // The index is reset to 1 before this loop, so return bills are paged from the
                // start regardless of where the sales loop stopped.
                do
                {
                    data = GetOriginalSaleBackOrder(db, pageParam);
                    pageParam.pageIndex += 1;
                    Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= data.pageCount);

                // clearBillChange runs only after both loops finish without an exception.
                clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // The error and its message are recorded and the exception is swallowed, so tables
                // may hold only the pages saved before the failure.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        /// <summary>
        /// 获取单据数据sql
        /// </summary>
        /// <returns></returns>
        public string GetSaleIndexOriginalSql()
        {
            // Date filter: the cutoff is 95 days before now. It is written into the SQL as
            // yyyy-MM-dd and compared with shsj. Bills are therefore chosen by that timestamp, not
            // by their bill date.
            DateTime date = DateTime.Now.AddDays(-95);
            // Headers come from ckd rows with zt above 0 and cklx 0, with customer fields
            // left-joined from kh so bills without a matching customer still appear.
            string view = @"
                 select  
                        a.ckdh  as ErpOrderId,
                        a.ckpz as ErpOrderNo,
                        '销售单' as OrderType,
                        b.khxxid  as ErpUserId,
                        b.khbh  as ErpUserCode,
                        b.dwmc  as ErpUserName,
                        a.ckrq  as BillDate,
                        a.jdsj  as BillCreateTime,
                        a.shsj  as BillUpdateTime
                        from ckd a 
                        left join kh b on a.wldw = b.khbh 
                        where a.zt > 0 and a.cklx = 0 and a.shsj >='" + date.ToString("yyyy-MM-dd") + "'";
            return view;
        }

        /// <summary>
        /// 获取订单明细sql
        /// </summary>
        /// <returns></returns>
        private string GetDetailOriginalSql(List<string> ids)
        {
            // Line items are filtered by warehouse: inner joins drop lines whose product or
            // warehouse has no match. Only lines from the four listed warehouse codes are kept.
            // Price and Money are the literal '0' and UsedType is '1'.
            string sql = @"
                     select 
                        a.ckdh as ErpOrderId,
                        a.ckpz as ErpOrderNo,
                        '销售单' as OrderType,
                        p.cpxxid  as  ErpProductId,
                        p.cpbh  as ErpProductNo,
                        p.cpmc  as ErpProductName,
                        '' as ErpProductCategoryId,
                        mx.jbjldw as UnitName,
                        0  as UnitId,
                        p.txm as SaleUnitBarCode,
                        mx.cksl as qty,
                        mx.cksl as Saleqty,
                        '1' as UnitRate,
                        0  as SaleUnitId,
                        mx.jbjldw  as SaleUnitName,
                        '0' as Price,
                        '0' as Money,
                        k.ckbh  as WarehouseId,
                        k.ckbh  as WarehouseNo,
                        k.ckmc  as WarehouseName,
                        '1' as UsedType,
                        '' as JobNumber,
                        '' as OutFactoryDate,
                        '' as UsefulEndDate
                        from  ckd a inner join ckdmx mx on a.ckdh = mx.ckdh  
                        inner join cp p on mx.cpbh = p.cpbh 
                        inner join ck k on mx.ckbh = k.ckbh                        
                        where  a.ckdh IN (" + ids.ToJoinSqlString()+ ") and mx.ckbh in ('0000000003','0000000004','0000000014','0000000069') ";
            return sql;
        }


        /// <summary>
        /// 获取退货单据数据sql
        /// </summary>
        /// <returns></returns>
        public string GetSaleBackIndexOriginalSql()
        {
            // The same 95-day cutoff on shsj is applied to return bills.
            DateTime date = DateTime.Now.AddDays(-95);
            // Return headers come from rkd rows with zt above 0 and rklx 1 or 2, labelled 销售退货单 so
            // getBillTypeCode maps them to the return type.
            string view = @"
                  select  
                        a.rkdh  as ErpOrderId,
                        a.rkpz as ErpOrderNo,
                        '销售退货单' as OrderType,
                        b.khxxid  as ErpUserId,
                        b.khbh  as ErpUserCode,
                        b.dwmc  as ErpUserName,
                        a.rkrq  as BillDate,
                        a.jdsj  as BillCreateTime,
                        a.shsj  as BillUpdateTime 
                        from rkd a 
                        left join kh b on a.wldw = b.khbh 
                        where a.zt > 0 and a.rklx in (1,2) and a.shsj >='" + date.ToString("yyyy-MM-dd") + "'";
            return view;
        }

        /// <summary>
        ///销售订单负数明细
        /// </summary>
        /// <returns></returns>
        private string GetBackDetailOriginalSql(List<string> ids)
        {
            // Mirrors the sales detail query over rkd and rkdmx, using rksl as quantity, with
            // UsedType '2' and the same warehouse code filter.
            string sql = @"
                     select 
                        a.rkdh as ErpOrderId,
                        a.rkpz as ErpOrderNo,
                        '销售退货单' as OrderType,
                        p.cpxxid  as  ErpProductId,
                        p.cpbh  as ErpProductNo,
                        p.cpmc  as ErpProductName,
                        '' as ErpProductCategoryId,
                        mx.jbjldw as UnitName,
                        0  as UnitId,
                        p.txm as SaleUnitBarCode,
                        mx.rksl as qty,
                        mx.rksl as Saleqty,
                        '1' as UnitRate,
                        0  as SaleUnitId,
                        mx.jbjldw  as SaleUnitName,
                        '0' as Price,
                        '0' as Money,
                        k.ckbh  as WarehouseId,
                        k.ckbh  as WarehouseNo,
                        k.ckmc  as WarehouseName,
                        '2' as UsedType,
                        '' as JobNumber,
                        '' as OutFactoryDate,
                        '' as UsefulEndDate
                        from  rkd a 
                        inner join rkdmx mx on a.rkdh = mx.rkdh 
                        inner join cp p on mx.cpbh = p.cpbh 
                        inner join ck k on mx.ckbh = k.ckbh  
                        where  a.rkdh IN (" + ids.ToJoinSqlString() + ") and mx.ckbh in ('0000000003','0000000004','0000000014','0000000069')  ";
            return sql;
        }

        /// <summary>
        /// 获取ERP订单数据 销售单
        /// </summary>
        /// <returns></returns>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Page size: the pageSize parameter is added as 50, but the PageSize property set
            // below is taken from pageParam.pageSize.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);
            PageResult<object> pageData = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            var indexSql = GetSaleIndexOriginalSql();
            // The header SQL is wrapped as derived table y, with y.ErpOrderId passed as the second
            // AddSelect argument for paging.
            db.MultiDb.DB.AddSelect("(" + indexSql + ")y", @"y.ErpOrderId");
            int rowCount;
            int pageCount;
            DataTable dtIndex = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            // Only pageCount is copied into the result; DoWhileOrder uses it to decide whether to
            // fetch another page.
            pageData.pageCount = pageCount;

            if (dtIndex.Rows.Count > 0)
            {
                // The distinct bill ids of this page become the IN list of the detail query, so
                // details are fetched once per page rather than per bill.
                List<string> orderIds = dtIndex.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToList();
                var dtDetail = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(orderIds));
                //保存单据
                SaveSaleBill(db, dtIndex, dtDetail, pageParam.shopId, EnumUpOrderType.客户销售单);
            }
            return pageData;
        }

        /// <summary>
        /// 获取ERP订单数据 退货单
        /// </summary>
        /// <returns></returns>
        public virtual PageResult<object> GetOriginalSaleBackOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Same flow as GetOriginalSaleOrder, using the return header and detail queries.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);
            PageResult<object> pageData = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            var indexSql = GetSaleBackIndexOriginalSql();
            db.MultiDb.DB.AddSelect("(" + indexSql + ")y", @"y.ErpOrderId");
            int rowCount;
            int pageCount;
            DataTable dtIndex = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            pageData.pageCount = pageCount;
            // The type passed to SaveSaleBill is overridden per row inside it, so the OrderType
            // label from the query decides the stored type.
            if (dtIndex.Rows.Count > 0)
            {
                List<string> orderIds = dtIndex.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToList();
                var dtDetail = db.MultiDb.DB.GetDataTable(GetBackDetailOriginalSql(orderIds));
                //保存单据
                SaveSaleBill(db, dtIndex, dtDetail, pageParam.shopId, EnumUpOrderType.客户销售单);
            }
            return pageData;
        }

        /// <summary>
        /// 保存出库和销售单
        /// </summary>
        public virtual void SaveSaleBill(IDataBase db, DataTable dt, DataTable dtDetail, int shopId, EnumUpOrderType billType)
        {
            // One positional placeholder is bound for each of the 18 columns, in the order of the
            // object arrays built below.
            var sqlMaster = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId,
                    ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal,
                        OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) 
                        VALUES (
                           ?,?,?,?,
                           ?,?,?,
                           ?,?,?,
                           ?,?,?,?,
                          ?,?,?,?);";

            // Headers and lines are both submitted through this ETLSQLiteHelper, which wraps the
            // same db.
            ETLSQLiteHelper slsqlDb = new ETLSQLiteHelper(db);
            List<object[]> orders = new List<object[]>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var erpBillId = dt.Rows[i]["ErpOrderId"].ToString();
                // The type is re-derived from each row's OrderType. Detail rows later reuse the
                // value left by the last header row; each query emits a single label, so it
                // matches all rows.
                billType = getBillTypeCode(dt.Rows[i]["OrderType"].ToString());
                // Single quotes in the id are doubled so the DataTable.Select filter expression
                // stays well formed.
                DataRow[] details = dtDetail.Select(@" ErpOrderId='" + erpBillId.Replace("'", "''") + @"' ");
                // A header with no lines in dtDetail is skipped. A bill whose lines all lie
                // outside the allowed warehouses therefore gets no header row.
                if (details.Length == 0)
                {
                    continue;
                }
                // Header warehouse fields come from the bill's first detail line.
                var wId = details[0]["WarehouseId"].ToString();
                var wNo = details[0]["WarehouseNo"].ToString();
                var wName = details[0]["WarehouseName"].ToString();
                // RedWord is fixed to "F" and the three totals to 0. BillUpdateTime is reformatted
                // with ToDateTimeStrMiniseconds, and AddTime is the current time.
                orders.Add(new object[]{
                                erpBillId,dt.Rows[i]["ErpOrderNo"],(int)billType,
                                billType.ToDescription(),dt.Rows[i]["ErpUserId"],
                                dt.Rows[i]["ErpUserCode"],dt.Rows[i]["ErpUserName"],
                                dt.Rows[i]["BillDate"],dt.Rows[i]["BillCreateTime"],
                                dt.Rows[i]["BillUpdateTime"].ToString().ToDateTimeStrMiniseconds(),
                                "F",0,0,0,//没有红冲等账务数据
                                wId,wNo,wName,
                                DateTime.Now.ToDateTimeStr()
                            });
            }
            // All headers of the page are submitted in one call with SubmitSqliteListDataFast.
            slsqlDb.SubmitSqliteListDataFast(sqlMaster, orders);


            //明细
            DataTable dtD = dtDetail;
            var sqlDetail = @"INSERT INTO RaldalinExtractOrderItemsOriginal (OrderTypeCode,ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, 
                    ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty,
                    UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, 
                    ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (
                            ?,
                            ?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,?,
                            ?,?,?,
                            ?,?,?,?,
                            ?,?,?,
                            ?,?);";
            // The list is replaced rather than cleared, so the header arrays already submitted are
            // not reused.
            orders = new List<object[]>();
            for (int i = 0; i < dtD.Rows.Count; i++)
            {
                // Price and money are parsed once and reused. Discount is 1, DisPrice and
                // TaxedPrice equal price, DisMoney and TaxMoney equal money, and the tax rate and
                // tax are 0. With the '0' literals from the detail queries, every money field is
                // 0.
                var price = dtD.Rows[i]["Price"].ToString().ToDecimalIfNull();
                var money = dtD.Rows[i]["Money"].ToString().ToDecimalIfNull();
                // Every detail row is written, including lines whose header was skipped; brand,
                // unit barcode and sale unit barcode are empty strings.
                orders.Add(new object[]{
                                (int)billType,
                                dtD.Rows[i]["ErpOrderId"],
                                dtD.Rows[i]["ErpOrderNo"],dtD.Rows[i]["ErpProductId"],
                                dtD.Rows[i]["ErpProductNo"],dtD.Rows[i]["ErpProductName"],
                                "",dtD.Rows[i]["UnitId"],
                                dtD.Rows[i]["UnitName"],"",dtD.Rows[i]["SaleUnitId"],
                                dtD.Rows[i]["SaleUnitName"],"",dtD.Rows[i]["Qty"],
                                dtD.Rows[i]["SaleQty"],dtD.Rows[i]["UnitRate"],
                                price,
                                money,
                                1,price,money,
                                0,0,price,money,

                                dtD.Rows[i]["WarehouseId"],
                                dtD.Rows[i]["WarehouseNo"],
                                dtD.Rows[i]["WarehouseName"],
                                "","F","","",
                                dtD.Rows[i]["JobNumber"],
                                dtD.Rows[i]["OutFactoryDate"],
                                dtD.Rows[i]["UsefulEndDate"],
                                dtD.Rows[i]["UsedType"].ToString(),
                                DateTime.Now.ToDateTimeStr()
                            });
            }
            // All detail rows of the page go in one submit.
            slsqlDb.SubmitSqliteListDataFast(sqlDetail, orders);
        }
        /// <summary>
        /// erp单据类型转对应单据类型
        /// </summary>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // Labels are trimmed first. Sales labels 销售单 and 销售出库单 map to 客户销售单, and return labels
            // 销售退货单 and 退货单 map to 客户销售退单. Any other label also falls back to 客户销售单.
            switch (erpBillType.Trim())
            {
                case "销售单":
                case "销售出库单":
                    return EnumUpOrderType.客户销售单;//客户销售单
                case "销售退货单":
                case "退货单":
                    {
                        return EnumUpOrderType.客户销售退单;
                    }
                default:
                    {
                        return EnumUpOrderType.客户销售单;
                    }
            }
        }
    }
}
