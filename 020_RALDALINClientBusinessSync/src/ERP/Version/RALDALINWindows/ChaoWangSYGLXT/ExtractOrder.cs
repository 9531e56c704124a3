/*
 * Pulls approved orders from the last 95 days out of the remote ERP and stages them, with their
 * line items, into two local tables. DoWhileOrder checks and records the shop's bill sync state,
 * empties both staging tables and calls GetOriginalSaleOrder until the reported page count is
 * reached; it then runs clearBillChange. GetOriginalSaleOrder reads order headers with
 * GetSaleIndexOriginalSql and collects their distinct order ids. It then reads the lines for those
 * ids with GetDetailOriginalSql and writes headers and lines in two batches through
 * ETLSQLiteHelper. getBillType turns each header's type code into the order-type enum stored in
 * the header rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.ChaoWangSYGLXT
{
    public class ExtractOrder : Base.ExtractOrder
    {
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // When the helper reports that bill extraction is not due for this shop, nothing is
            // deleted and no status is recorded.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                // The start status is recorded before any data changes, so it reflects a run in
                // progress.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // Both staging tables are emptied before any fetch, so a run that fails part way
                // leaves only rows inserted during that run.
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                PageResult<object> result = new PageResult<object>();
                // GetOriginalSaleOrder reports pageCount 1. With pageIndex starting at 1, the body
                // runs once: afterwards pageIndex is 2, and 2 <= 1 ends the loop.
                do
                {
                    result = GetOriginalSaleOrder(db, pageParam);
                    pageParam.pageIndex++;
                    // Pauses 10 ms between page requests.
                    System.Threading.Thread.Sleep(10);
                } while (pageParam.pageIndex <= result.pageCount);
                // Runs only after all pages are staged and before the finished status, so an
                // exception here is still recorded as an error.
                clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; the error and its message are recorded as the
                // shop's bill status instead.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        /// <summary>
        /// 拉取单据索引原始数据
        /// </summary>
        /// <returns></returns>
        public string GetSaleIndexOriginalSql()
        {
            // The cutoff is the current local date minus 95 days. It is formatted as yyyy-MM-dd
            // with no time part and compared with a strict greater-than.
            var saleOrderDate = DateTime.Now.AddDays(-95);
            // Only headers marked '已审核' with Action_Flag 0, 2, 3 or 4 are read; these are the
            // codes getBillType handles. The left join keeps orders with no matching supplier,
            // which then have a null ErpUserName. OrderType is the first Dm_Action name for the
            // code. The # marks delimit the date literal in the remote SQL.
            return @"
                 select DISTINCT a.Action_Flag,
                    a.No_Prescrip as ErpOrderId,
                    a.No_Prescrip as ErpOrderNo,
                    a.Action_Flag as OrderTypeCode,
                    a.Trade_no as ErpUserId,
                    a.Trade_no as ErpUserCode,
                    b.Trader as ErpUserName,
                    (select top 1 Action_name from Dm_Action c where c.Action_Flag=a.Action_Flag) As OrderType,
                    a.Oper_Date as BillDate,
                    a.Oper_Date as BillCreateTime,
                    a.Oper_Time as BillUpdateTime,
                    'F' As RedWord,
                    ABS(a.Amount) As OrderTradeTotal,
                    ABS(a.Amount) AS  OrderTotal,
                    0 As OrderPreferentialTotal,
                    0 As OrderFreight,
                    ABS(a.Amount) As OrderTaxTotal	
                from mzcfjl AS a
                left join Dm_Gys AS b on (a.Trade_no=b.Trade_no)
                where a.Type_State='已审核' and a.Action_Flag in ('0','2','3','4') and  a.Oper_Date > #" + saleOrderDate.ToString("yyyy-MM-dd") + "# ";
        }

        /// <summary>
        /// 单据明细索引原始sql
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private string GetDetailOriginalSql(List<string> ids, string InitialWhere)
        {
            // There are three nested layers. The innermost reads the lines for the listed order
            // numbers and joins their header for id and type code. The middle layer inner-joins
            // the product master, so lines whose Code_Drug is missing there are dropped.
            // InitialWhere is pasted right after that join, so it must be valid SQL at that
            // position. The outer layer left-joins Dm_ks to supply the warehouse from the line's
            // department.
            return @"select d.*,
                          w.Code_dep as WarehouseId,
                          w.Code_dep as WarehouseNo,
                          w.C_brif as WarehouseName from (
            select d.*,	  p.Code_Drug as  ErpProductId,
                          p.Code_Drug as ErpProductNo,
                          p.Name as ErpProductName 
            from (select  d.unit_flag as UnitName,
                          '' as UnitId,
                          '' as SaleUnitBarCode,
                          d.Num_f as qty,
                          d.Num_f as Saleqty,
                          '1' as UnitRate,
                          '' as SaleUnitId,
                          d.unit_flag as SaleUnitName,
                          d.Price as Price,
                          d.Price as [Money],
			              '1' as UsedType,
                          '' as JobNumber,
                          '' as OutFactoryDate,
                          '' as UsefulEndDate,
			            i.No_Prescrip as ErpOrderId,
			            i.No_Prescrip as ErpOrderNo,
			            i.Action_Flag as OrderTypeCode,
                        d.Code_Dept,
                        d.Code_Drug
	            from  mzypxm d
              left join mzcfjl i on i.No_Prescrip=d.No_Prescrip
		            where  d.No_Prescrip in (" + ids.ToJoinSqlString() + @")
	            ) as d 	inner join dm_ypjbxx p on d.Code_Drug=p.Code_Drug " + InitialWhere + @" ) as d left join  Dm_ks w on d.Code_Dept=w.Code_dep ";

        }
        /// <summary>
        /// 拉取原始单带明细记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<object> result = new PageResult<object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            // The header query runs on the remote connection in a single call, so every header in
            // the window is read at once and pageParam's index and size are not used.
            DataTable dtremote = db.MultiDb.DB.GetDataTable(GetSaleIndexOriginalSql());
            // pageSize and rowCount both become the header count, and pageCount is fixed at 1, so
            // the caller's loop ends after this call.
            result.pageSize = result.rowCount = dtremote.Rows.Count;
            result.pageCount = 1;


            var tempOrderList = dtremote.ToEntitiyList<RaldalinUploadExtractOrder>();
            // Distinct keeps each order id only once in the IN list, even when the header query
            // returns it on more than one row.
            List<string> ids = tempOrderList.Select(p => p.ErpOrderId).Distinct().ToList();
            // With no headers, the method returns rowCount 0 and pageCount 1 and inserts nothing.
            if (ids.Count == 0)
            {
                return result;
            }
            string InitialWhere = "";
            List<RaldalinExtConfig> config = pageParam.cfg.ExtInfo.Where(x => x.KeyWord == "OrderWhere").ToList();
            // config[0] is read only when there are orders and an ExtInfo entry with KeyWord
            // "OrderWhere" exists; otherwise no extra filter is applied.
            if (tempOrderList.Count() > 0 && config.Count > 0)
            {
                InitialWhere = config[0].KeyValue;
            }
            // When no line survives the product join and InitialWhere, the headers are not written
            // either.
            DataTable dtdataremote = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(ids, InitialWhere));
            if (dtdataremote.Rows.Count == 0) { return result; }

            ETLSQLiteHelper provider = new ETLSQLiteHelper(db);
            // The 18 placeholders match the 18 listed columns, so each object array must follow
            // the same column order.
            string txt = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";

            List<object[]> paramList = new List<object[]>();
            //单据
            for (int i = 0; i < dtremote.Rows.Count; i++)
            {
                var erpOrderId = dtremote.Rows[i]["ErpOrderId"].ToString();

                var billType = getBillType(dtremote.Rows[i]);


                // DataTable.Select takes a filter expression, and single quotes in the id are
                // doubled so the expression still parses.
                DataRow[] drs = dtdataremote.Select(" ErpOrderId='" + erpOrderId.Replace("'", "''") + "' ");
                // Headers with no matching line are skipped, so every staged header has at least
                // one staged line.
                if (drs.Length > 0)
                {
                    // A header takes its warehouse from its first line. When its lines span
                    // several departments, only the first is recorded.
                    var warehouseid = drs[0]["WarehouseId"].ToString();
                    var warehouseno = drs[0]["WarehouseNo"].ToString();
                    var warehousename = drs[0]["WarehouseName"].ToString();

                    // The type is stored both as the enum's integer value and as its description
                    // text. RedWord is "F", the three totals are "0", and AddTime uses the
                    // sortable "s" format.
                    paramList.Add(new object[]{
                                                erpOrderId,
                                                dtremote.Rows[i]["ErpOrderNo"],
                                                (int)billType,
                                                billType.ToDescription(),
                                                dtremote.Rows[i]["ErpUserId"],
                                                dtremote.Rows[i]["ErpUserCode"],
                                                dtremote.Rows[i]["ErpUserName"],
                                                dtremote.Rows[i]["BillDate"],
                                                dtremote.Rows[i]["BillCreateTime"],
				                                dtremote.Rows[i]["BillUpdateTime"].ToString().ToDateTimeStrMiniseconds(),
                                                "F",
                                                "0",
                                                "0",
                                                "0",
                                                warehouseid,
                                                warehouseno,
                                                warehousename,
                                                DateTime.Now.ToString("s")
                                               }
                    );
                }
            }
            //提交单据
            provider.SubmitSqliteListDataFast(txt, paramList);
            // A fresh list is needed so that line rows are not mixed with header rows already
            // submitted.
            paramList = new List<object[]>();

            //单据明细

            var txt2 = @"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime,DisMoney) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            // Each detail line gives one row of 36 values for the 36 placeholders.
            for (int i = 0; i < dtdataremote.Rows.Count; i++)
            {
                // A positive Qty gives UsedType 1. Zero or negative gives 2; for example, Qty -3
                // gives 2.
                int usedtype = dtdataremote.Rows[i]["Qty"].ToString().ToDecimal() > 0 ? 1 : 2;
                // Price is reused as DisPrice and TaxedPrice, and money as TaxMoney and DisMoney.
                // Discount is 1 and tax rate and tax are 0, so no discount or tax changes the
                // amounts.
                decimal price = dtdataremote.Rows[i]["Price"].ToString().ToDecimalIfNull();
                decimal money = dtdataremote.Rows[i]["Money"].ToString().ToDecimalIfNull();
                paramList.Add(new object[]{
                                            dtdataremote.Rows[i]["ErpOrderId"],
                                            dtdataremote.Rows[i]["ErpOrderNo"],
                                            dtdataremote.Rows[i]["ErpProductId"],
                                            dtdataremote.Rows[i]["ErpProductNo"],
                                            dtdataremote.Rows[i]["ErpProductName"],
                                            "",
                                            dtdataremote.Rows[i]["UnitId"],
                                            dtdataremote.Rows[i]["UnitName"],
                                            "",
                                            dtdataremote.Rows[i]["SaleUnitId"],
                                            dtdataremote.Rows[i]["SaleUnitName"],
                                            "",
                                            dtdataremote.Rows[i]["Qty"],
                                            dtdataremote.Rows[i]["SaleQty"],
                                            dtdataremote.Rows[i]["UnitRate"],
                                            price,
                                            money,
                                            1,
                                            price,
                                            0,
                                            0,
                                            price,
                                            money,
                                            dtdataremote.Rows[i]["WarehouseId"],
                                            dtdataremote.Rows[i]["WarehouseNo"],
                                            dtdataremote.Rows[i]["WarehouseName"],
                                            "",
                                            "F",
                                            "",
                                            "",
			                                dtdataremote.Rows[i]["JobNumber"],
			                                dtdataremote.Rows[i]["OutFactoryDate"],
			                                dtdataremote.Rows[i]["UsefulEndDate"],
			                                usedtype,
			                                DateTime.Now.ToString("s"),
                                            money
                           }
                );
            }
            //提交单据明细
            provider.SubmitSqliteListDataFast(txt2, paramList);

            // The counts describe headers only, not lines.
            return result;
        }

        /// <summary>
        /// 获取销售单类型
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private EnumUpOrderType getBillType(DataRow dr)
        {
            var OrderTypeCode = dr["OrderTypeCode"].ToString();
            var OrderType = dr["OrderType"].ToString();
            // Any code other than 2, 3 or 4 stays a sales order. The header query only returns
            // codes 0, 2, 3 and 4.
            EnumUpOrderType orderType = EnumUpOrderType.销售单;

            switch (OrderTypeCode)
            {
                case "2": orderType = EnumUpOrderType.退货单; break;
                case "3": orderType = EnumUpOrderType.报溢单; break;
                case "4": orderType = EnumUpOrderType.无条件调价; break;
                case "0": orderType = EnumUpOrderType.销售单; break;
            }
            return orderType;
        }
    }
}
