/*
 * Copies audited sales bills and sales-return bills from the last 95 days out of DBF tables into
 * the RaldalinExtractOrderOriginal and RaldalinExtractOrderItemsOriginal staging tables.
 * DoWhileOrder checks and records the bill sync state and empties both staging tables. It then
 * calls GetOriginalSaleOrder once for the sale tables and once for the return tables. Each call
 * reads header rows with GetSaleIndexOriginalSql, writes them as batched parameterised INSERTs,
 * and then hands off to addBillDetail, which reads lines with GetDetailOriginalSql and inserts
 * them the same way. The dbMainPath field, set at the start of DoWhileOrder, is state that the
 * header query depends on.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.SQSMGLXT
{
    public class ExtractOrder : Base.ExtractOrder
    {
        /// <summary>
        /// GetSaleIndexOriginalSql builds the customer and warehouse DBF paths from this folder.
        /// DoWhileOrder must set it before that query is built; while it is still empty, those
        /// paths begin at \SysDATA with no folder in front.
        /// </summary>
        private string dbMainPath = "";
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            dbMainPath = SQSMGLXTConst.getMainPath(pageParam.shopId);//获取主数据库路径
            // When the helper reports that bill extraction is not allowed for this shop, the
            // method exits without touching the staging tables or the sync status.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // Items are deleted before headers, and both are deleted before any insert, so
                // each run replaces the previous staging data instead of appending to it.
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");
                PageResult<object> result = new PageResult<object>();
                // GetOriginalSaleOrder always reports pageCount 1, so each do-while body runs
                // once. For example, starting at pageIndex 1, the first loop moves it to 2 and
                // stops, and the second loop moves it from 2 to 3 and stops.
                do
                {
                    result = GetOriginalSaleOrder(db, pageParam, EnumUpOrderType.SaleOrder.ToDescription(), "SPPFK", "SPPFK_MX");//获取原始销售订单表
                    pageParam.pageIndex += 1;
                    System.Threading.Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= result.pageCount);
                do
                {
                    result = GetOriginalSaleOrder(db, pageParam, EnumUpOrderType.ReturnGoodsOrder.ToDescription(), "PFTHK", "PFTHK_MX");//获取原始销售退货订单表
                    pageParam.pageIndex += 1;
                    System.Threading.Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= result.pageCount);
                // This is reached only when both loads succeed. An exception in them or here jumps
                // to the error status and leaves whatever rows were already inserted in the
                // staging tables.
                clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // The exception is swallowed once its message is stored, so callers of
                // DoWhileOrder see no failure.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        /// <summary>
        /// Builds the header query for bills in tableName dated on or after 95 days before now
        /// whose shenhe column equals the .T. literal. It joins the customer and warehouse DBF
        /// files under dbMainPath to get their names.
        /// </summary>
        public string GetSaleIndexOriginalSql(string tableName,string billType)
        {
            // Only the date part is used. The doubled braces in the interpolated string emit the
            // single braces of the {d '...'} date literal that wraps it.
            var dayStr = DateTime.Now.AddDays(-95);
            string strSql = $@"
                 select 
                      a.djhm as ErpOrderId,
                      a.djhm as ErpOrderNo,
                      a.djrq as BillDate,
                      a.gzbm as WarehouseId,
                      b.khmc as ErpUserName,
                      b.khbm AS ErpUserId,
                      k.gzmc as WarehouseName
                      from {tableName}  a
                      inner join ""{dbMainPath}\SysDATA\KHBMK.DBF"" b on a.khbm=b.khbm
                      inner join ""{dbMainPath}\SysDATA\GZBMK.DBF"" k on a.gzbm=k.gzbm
                      WHERE   a.djrq>={{d '{dayStr.ToString("yyyy-MM-dd")}'}}
                      and a.shenhe=.T.
                      ";
            return strSql;
        }
        
        /// <summary>
        /// Builds the line query using the same 95-day window and shenhe filter, applied through an
        /// inner join on djhm to the header table mainTable. Quantity is selected twice, and the dw
        /// column fills all four unit fields.
        /// </summary>
        private string GetDetailOriginalSql(string tableName, string mainTable)
        {
            var dayStr = DateTime.Now.AddDays(-95);
            var str = $@"
                   
                    SELECT 
                                a.djhm as ErpOrderId,
                                a.sl as qty,
                                a.sl as Saleqty,
                                a.spbm as  ErpProductId,
                                a.spbm as ErpProductNo,
                                a.pmgg as ErpProductName,
                                a.dw as UnitName,
                                a.dw as UnitId,
                                a.dw as SaleUnitId,
                                a.dw as SaleUnitName,
                                a.o_price as price,
                                a.gzbm as WarehouseId,
                                a.gzmc as WarehouseName
            
                    from {tableName} a
                      inner join {mainTable} b on a.djhm=b.djhm
                      WHERE   b.djrq>={{d '{dayStr.ToString("yyyy-MM-dd")}'}}
                      and b.shenhe=.T.


";
            return str;
        }


        /// <summary>
        /// Writes the header rows for one bill kind, then its lines, and returns a result whose
        /// pageCount is fixed at 1 and whose pageSize is copied from pageParam. billName is passed
        /// through getBillTypeCode to pick the EnumUpOrderType, which sets OrderTypeCode here and
        /// the UsedType of the lines.
        /// </summary>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam, string billName, string tableName,string tableNameDetail)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);
            var result = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            //主单据 DataTable
            var dtOrderDt=db.MultiDb.DB.GetDataTable(GetSaleIndexOriginalSql(tableName, billName));
            result.pageCount = 1;
            var mainOrder = dtOrderDt.ToEntitiyList<RaldalinUploadExtractOrder>();
            string strSql = "";
            EnumUpOrderType billType = getBillTypeCode(billName);
            for (int i = 0; i < dtOrderDt.Rows.Count; i++)
            {
                // Each row appends one INSERT whose parameter names carry the row index i, so the
                // parameters of different rows within a batch never share a name.
                strSql += $@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{i},@ErpOrderNo_{i},@OrderTypeCode_{i},@OrderType_{i},@ErpUserId_{i},@ErpUserCode_{i},@ErpUserName_{i},@BillDate_{i},@BillCreateTime_{i},@BillUpdateTime_{i},@RedWord_{i},@OrderTradeTotal_{i},@OrderTotal_{i},@OrderTaxTotal_{i},@WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@AddTime_{i});";

                //创建要给SQL参数赋值。
                string erpOrderId = dtOrderDt.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam($"ErpOrderId_{i}", erpOrderId.Trim());
                db.AddInParam($"ErpOrderNo_{i}", dtOrderDt.Rows[i]["ErpOrderNo"].ToString().Trim());
                // OrderTypeCode stores the enum's integer value, and OrderType stores its
                // description text.
                db.AddInParam($"OrderTypeCode_{i}", (int)billType);
                db.AddInParam($"OrderType_{i}", billType.ToDescription());
                db.AddInParam($"ErpUserId_{i}", dtOrderDt.Rows[i]["ErpUserId"]);
                db.AddInParam($"ErpUserCode_{i}", dtOrderDt.Rows[i]["ErpUserId"]);
                db.AddInParam($"ErpUserName_{i}", dtOrderDt.Rows[i]["ErpUserName"]);
                string billDate = dtOrderDt.Rows[i]["BillDate"].ToDateTimeStr();
                db.AddInParam($"BillDate_{i}", billDate);
                // The bill date also fills the create and update times, because the query returns
                // no other timestamps.
                db.AddInParam($"BillCreateTime_{i}", billDate);
                db.AddInParam($"BillUpdateTime_{i}", billDate);
                db.AddInParam($"RedWord_{i}", "F");//是否红字（F:非红字交易，T:退货）
                db.AddInParam($"OrderTradeTotal_{i}", "0");//折扣总额
                db.AddInParam($"OrderTotal_{i}", "0");//过账总额
                db.AddInParam($"OrderTaxTotal_{i}", "0"); //订单价税合计
                string warehouseId = dtOrderDt.Rows[i]["WarehouseId"].ToString();//仓库编码
                string warehouseNo = warehouseId;//仓库编码
                string warehouseName = dtOrderDt.Rows[i]["WarehouseName"].ToString();//仓库名称
                db.AddInParam($"WarehouseId_{i}", warehouseId);
                db.AddInParam($"WarehouseNo_{i}", warehouseNo);
                db.AddInParam($"WarehouseName_{i}", warehouseName);
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToDateTimeStr());
                // Flushes at i = 0, 10, 20 and so on. With 25 rows, the batches hold row 0, rows
                // 1–10 and rows 11–20, and rows 21–24 are run by the check after the loop.
                if (i % 10 == 0)
                {
                    db.ExecSQL(strSql);
                    strSql = "";
                }
            }
            if (!strSql.IsNullOrEmpty())
            {
                db.ExecSQL(strSql);
            }
            //处理单据详情表
            strSql = addBillDetail(db, tableNameDetail, tableName, billType);
            return result;
        }

        /// <summary>
        /// Reads lines for every bill in the window, skips those whose quantity converts to zero,
        /// and inserts the rest in batches. It returns whatever text is left in strSql after the
        /// final flush.
        /// </summary>
        private string addBillDetail(IDataBase db, string tableNameDetail, string tableName, EnumUpOrderType billType)
        {
            var detailDt = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(tableNameDetail, tableName));
            string strSql = "";
            for (int i = 0; i < detailDt.Rows.Count; i++)
            {
                decimal qty = detailDt.Rows[i]["Qty"].ToString().ToDecimalIfNull();
                if (qty == decimal.Zero)
                {
                    // A skipped row still uses up its index i. If that index was due a flush, the
                    // flush is skipped too, and the batch keeps growing until the next multiple of
                    // 20 that has a non-zero quantity.
                    continue;
                }
                strSql += $@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{i},@ErpOrderNo_{i},@ErpProductId_{i},@ErpProductNo_{i},@ErpProductName_{i},@ErpProductBrandName_{i},@UnitId_{i},@UnitName_{i},@UnitBarCode_{i},@SaleUnitId_{i},@SaleUnitName_{i},@SaleUnitBarCode_{i},@Qty_{i},@SaleQty_{i},@UnitRate_{i},@Price_{i},@Money_{i},@Discount_{i},@DisPrice_{i},@DisMoney_{i},@TaxRate_{i},@Tax_{i},@TaxedPrice_{i},@TaxMoney_{i},@WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@ProductType_{i},@RedWord_{i},@Standard_{i},@Model_{i},@JobNumber_{i},@OutFactoryDate_{i},@UsefulEndDate_{i},@UsedType_{i},@AddTime_{i});";

                //创建要给SQL参数赋值。
                string erpOrderId = detailDt.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam($"ErpOrderId_{i}", erpOrderId.Trim());
                db.AddInParam($"ErpOrderNo_{i}", erpOrderId.Trim());
                db.AddInParam($"ErpProductId_{i}", detailDt.Rows[i]["ErpProductId"]);
                db.AddInParam($"ErpProductNo_{i}", detailDt.Rows[i]["ErpProductId"]);
                db.AddInParam($"ErpProductName_{i}", detailDt.Rows[i]["ErpProductName"]);
                db.AddInParam($"ErpProductBrandName_{i}", "");
                db.AddInParam($"UnitId_{i}", detailDt.Rows[i]["UnitId"]);
                db.AddInParam($"UnitName_{i}", detailDt.Rows[i]["UnitName"]);
                db.AddInParam($"UnitBarCode_{i}", "");
                db.AddInParam($"SaleUnitId_{i}", detailDt.Rows[i]["SaleUnitId"]);
                db.AddInParam($"SaleUnitName_{i}", detailDt.Rows[i]["SaleUnitName"]);
                db.AddInParam($"SaleUnitBarCode_{i}", "");
                db.AddInParam($"Qty_{i}", qty);
                db.AddInParam($"SaleQty_{i}", detailDt.Rows[i]["SaleQty"]);
                db.AddInParam($"UnitRate_{i}", 1);
                decimal price = detailDt.Rows[i]["price"].ToString().ToDecimalIfNull();
                // The line total is price times quantity; for example, price 2.5 and qty 4 give
                // Money 10. Because discount is 1 and tax is 0, DisMoney and TaxMoney equal Money,
                // and DisPrice and TaxedPrice equal price.
                decimal sPrice = price * qty;
                db.AddInParam($"Price_{i}", price);
                db.AddInParam($"Money_{i}", sPrice);
                db.AddInParam($"Discount_{i}", 1);//折扣率95折是0.95  80折是0.8 不打折是1
                db.AddInParam($"DisPrice_{i}", price);
                db.AddInParam($"DisMoney_{i}", sPrice);
                db.AddInParam($"TaxRate_{i}", 0);//税率
                db.AddInParam($"Tax_{i}", 0);//税额
                db.AddInParam($"TaxedPrice_{i}", price);
                db.AddInParam($"TaxMoney_{i}", sPrice);
                string warehouseId = detailDt.Rows[i]["WarehouseId"].ToString();
                string warehouseName = detailDt.Rows[i]["WarehouseName"].ToString();
                db.AddInParam($"WarehouseId_{i}", warehouseId);
                db.AddInParam($"WarehouseNo_{i}", warehouseId);
                db.AddInParam($"WarehouseName_{i}", warehouseName);
                db.AddInParam($"ProductType_{i}", "");
                db.AddInParam($"RedWord_{i}", "F");//是否红字（F:非红字交易，T:退货）
                db.AddInParam($"Standard_{i}", "");//规格
                db.AddInParam($"Model_{i}", "");//型号
                db.AddInParam($"JobNumber_{i}", "");//批号
                db.AddInParam($"OutFactoryDate_{i}", "");//出厂日期
                db.AddInParam($"UsefulEndDate_{i}", "");//有效期
                int usedType = billType == EnumUpOrderType.SaleOrder ? 1 : 2;//1销售出库单2销售退货入库单
                db.AddInParam($"UsedType_{i}", usedType);//UsedType
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToDateTimeStr());
                // The first flush comes at i = 20 and holds rows 0–20 (21 statements), then one
                // follows every 20 rows. Rows after the last multiple of 20 are run by the check
                // after the loop.
                if (i > 0 && i % 20 == 0)
                {
                    db.ExecSQL(strSql);
                    strSql = "";
                }
            }
            if (!strSql.IsNullOrEmpty())
            {
                db.ExecSQL(strSql);
            }
            return strSql;
        }
        /// <summary>
        /// Maps the two literal bill names back to the enum. Any other string falls back to
        /// SaleOrder.
        /// </summary>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {

            switch (erpBillType)
            {
                case "销售单":
                    return EnumUpOrderType.SaleOrder;
                case "销售退货单":
                    return EnumUpOrderType.ReturnGoodsOrder;
                default:
                    return EnumUpOrderType.SaleOrder;
            }
        }
    }
}
