/*
 * Pulls bills from the last 95 days out of the ERP views under IdsInf and copies them, page by
 * page, into the local tables RaldalinExtractOrderOriginal (headers) and
 * RaldalinExtractOrderItemsOriginal (lines). DoWhileOrder checks the shop's bill sync state and
 * clears both tables. It then calls GetOriginalSaleOrder again and again, moving
 * pageParam.pageIndex forward until it passes the reported page count, and finally runs
 * clearBillChange. Each page call reads distinct bill headers and fetches all their lines in one
 * query. It maps ERP type codes through getBillTypeCode and writes the rows as batched,
 * parameterised INSERT statements. Progress is reported through ETLSyncTimesHelper as start,
 * finished or error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Infrastructure;
using System.Threading;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.SXIDS
{
    /// <summary>
    /// 上行订单增量抽取
    /// </summary>
    public class ExtractOrder : Base.ExtractOrder
    {
        /// <summary>
        /// 自己去定义首页进度，如果设置为false执行方法DoWhileOrder中的定义设置进度状态
        /// </summary>
        public override bool isDescExecDeleteTask
        {
            get
            {
                // The property has no setter, so this extractor always reports true.
                return true;
            }
        }
        #region 实现接口

        /// <summary>
        /// 执行循环订单
        /// </summary>
        /// <returns></returns>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // When extraction is not allowed, the method returns before any status is set and
            // before the tables are cleared.
            if (ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill) == false)  //重组中不允许抽取
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // Both tables are cleared before the first page is fetched. If a later step fails,
                // the tables keep whatever pages were already inserted.
                db.ExecSQL(@"delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");    //先清空表


                PageResult<object> pageResult = new PageResult<object>();
                // A do-while runs the body at least once, so one page is always read. For example,
                // with pageIndex 1 and a pageCount of 3, pages 1, 2 and 3 are fetched and the loop
                // ends at 4. If the first page reports a pageCount of 0, the loop stops after that
                // one call.
                do
                {
                    pageResult = this.GetOriginalSaleOrder(db, pageParam);
                    // This changes the caller's pageParam, so the caller sees the advanced
                    // pageIndex afterwards.
                    pageParam.pageIndex++;
                    Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= pageResult.pageCount);

                this.clearBillChange(db);     //采用一个订单号拆分多个单据进行盘点，拆分重复的订单号，因此需要去重操作
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);

            }
            catch (Exception ex)
            {
                // The exception is recorded as an error status with its message and is not
                // rethrown. The caller gets no exception, and the finished status is never set.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        #region 获取订单
        /// <summary>
        /// 获取原始订单sql
        /// </summary>
        /// <returns></returns>
        public string GetSaleIndexOriginalSql()
        {
            // The window is 95 days back from the current local time. It is turned into a date
            // string that TO_DATE reads with the yyyy-MM-dd pattern.
            DateTime saleBeginTime = DateTime.Now.AddDays(-95);
            return @"
                select DISTINCT
                jxc.TRANS_DATE as BillDate,
                jxc.TRANS_TYPE as OrderTypeCode,
                jxc.BILL_HEADER_ID as ErpOrderId,
                jxc.BILL_HEADER_NUM as ErpOrderNo,
                jxc.XTJ_UPDATE_TIME as BillUpdateTime,
                jxc.CUSTOMER_ID as ErpUserId,
                vm.CUSTOMER_NUM as ErpUserNo,
                vm.CUSTOMER_NAME as ErpUserName
                from 
                IdsInf.Vm_Trans_Jxc jxc 
                left join IdsInf.Vm_Ar_Customer_Mst vm on jxc.CUSTOMER_ID=vm.CUSTOMER_ID
                where jxc.TRANS_DATE>=TO_DATE('"+ saleBeginTime.ToDateStr() + @"', 'yyyy-MM-dd')
             ";
        }

        /// <summary>
        /// 获取订单详情sql
        /// </summary>
        private string GetDetailOriginalSql(List<string> ids)
        {
            // The lines are filtered by the given bill header ids and also by five fixed warehouse
            // numbers. Lines in other warehouses never reach the line table.
            return @"
                   select 
                        jxc.TRANS_DATE as BillDate,
                        jxc.QUANTITY as qty,
                        jxc.TRANS_TYPE as OrderTypeCode,
                        jxc.PIECE_PRICE_TI as price,
                        jxc.TA_TI as total,
                        jxc.XTJ_UPDATE_TIME as BillUpdateTime,
                        jxc.BILL_HEADER_ID as ErpOrderId,
                        jxc.BILL_HEADER_NUM as ErpOrderNo,
                        wt.warehouse_id as WarehouseId, 
                        wt.warehouse_num as WarehouseNo, 
                        wt.warehouse_name as WarehouseName,
                        tp.item_name as ErpProductName, 
                        tp.item_id as ErpProductId, 
                        tp.item_num as ErpProductNo,
                        tp.piece_bar_code as barCode, 
                        tp.piece_uom as  UnitName
                        from 

                        IdsInf.Vm_Trans_Jxc jxc 
                        left join IdsInf.Mv_Mtl_Item_Mst tp on jxc.item_id = tp.item_id 
                        left join IdsInf.Mv_Sa_Warehouse_Mst wt on jxc.warehouse_id = wt.warehouse_id 
                        where
                        jxc.BILL_HEADER_ID in (" + ids.ToJoinSqlString() + @")
                        and wt.WAREHOUSE_Num in('P0013A','P0013C','P0013','P0015','P0001C')";
        }

        /// <summary>
        /// 获取ERP对应的订单数据
        /// </summary>
        /// <returns></returns>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);
            // pageCount starts at 0 and is replaced by the paging helper's count. DoWhileOrder
            // uses this value to stop its loop.
            PageResult<object> result = new PageResult<object>() { pageSize = pageParam.pageSize, pageCount = 0 };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The header query is wrapped as a derived table named y, so the paging helper can
            // select from it using the y.ErpOrderId column.
            string strSql = "(" + GetSaleIndexOriginalSql() + ")y";
            db.MultiDb.DB.AddSelect(strSql, "y.ErpOrderId");
            int rowCount; int pageCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            result.pageCount = pageCount;
            // Header rows are mapped to read ErpOrderId, and duplicates are removed so each bill
            // appears once in the detail query's IN list.
            List<string> ids = dt.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToList();
            // An empty page returns early with the page count already set, so nothing is inserted.
            if (ids.Count == 0) { return result; }
            DataTable dtDetail = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(ids));
            string sql = "";
            EnumUpOrderType orderType = EnumUpOrderType.SALE;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each parameter name ends with the row index. This lets many INSERT statements
                // share one batch without their parameter names clashing.
                sql += string.Format(@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                string ErpOrderId = dt.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam(string.Format("ErpOrderId_{0}", i), ErpOrderId);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), dt.Rows[i]["ErpOrderNo"]);
                //出库-11  入库-45   复核入库-34  移出-2102  移入-2101 损溢收货-140 损溢发货-141
                orderType = this.getBillTypeCode(dt.Rows[i]["OrderTypeCode"].ToString());
                // The numeric enum value goes into OrderTypeCode and its description into
                // OrderType, replacing the ERP's text code.
                db.AddInParam(string.Format("OrderTypeCode_{0}", i), (int)orderType);
                db.AddInParam(string.Format("OrderType_{0}", i), orderType.ToDescription());
                db.AddInParam(string.Format("ErpUserId_{0}", i), dt.Rows[i]["ErpUserId"]);
                db.AddInParam(string.Format("ErpUserCode_{0}", i), dt.Rows[i]["ErpUserNo"]);
                db.AddInParam(string.Format("ErpUserName_{0}", i), dt.Rows[i]["ErpUserName"]);
                // BillDate also fills BillCreateTime, because the header query selects no separate
                // creation time. Only BillUpdateTime is converted with the millisecond-precision
                // helper.
                db.AddInParam(string.Format("BillDate_{0}", i), dt.Rows[i]["BillDate"].ToString().ToDateTimeStr(new DateTime()) );
                db.AddInParam(string.Format("BillCreateTime_{0}", i), dt.Rows[i]["BillDate"].ToString().ToDateTimeStr(new DateTime()));
                db.AddInParam(string.Format("BillUpdateTime_{0}", i), dt.Rows[i]["BillUpdateTime"].ToString().ToDateTimeStrMiniseconds(new DateTime()));
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                // Header totals are fixed at "0". The amounts are carried only on the line rows.
                db.AddInParam(string.Format("OrderTradeTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTaxTotal_{0}", i), "0");
                // Single quotes in the id are doubled so the DataTable.Select filter expression
                // stays valid.
                DataRow[] drs = dtDetail.Select(" ErpOrderId='" + ErpOrderId.Replace("'", "''") + "' ");
                // The header's warehouse is copied from its first matching line. If all of a
                // bill's lines were filtered out by warehouse, the three fields are stored as
                // empty strings.
                string WarehouseId = drs.Length > 0 ? drs[0]["WarehouseId"].ToString() : "";
                string WarehouseNo = drs.Length > 0 ? drs[0]["WarehouseNo"].ToString() : "";
                string WarehouseName = drs.Length > 0 ? drs[0]["WarehouseName"].ToString() : "";
                db.AddInParam(string.Format("WarehouseId_{0}", i), WarehouseId);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), WarehouseNo);
                db.AddInParam(string.Format("WarehouseName_{0}", i), WarehouseName);
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr(new DateTime()));
                // The SQL collected so far runs whenever i is a multiple of 20. Because 0
                // qualifies, the first batch holds row 0 alone, then rows 1–20, then 21–40, and so
                // on.
                if (i % 20 == 0)
                {
                    db.ExecSQL(sql);
                    sql = "";
                }
            }
            // Any INSERT statements left after the last full batch are run here.
            if (!sql.IsNullOrEmpty())
            {
                db.ExecSQL(sql);
            }
            sql = "";
            for (int i = 0; i < dtDetail.Rows.Count; i++)
            {
                // The detail query's column alias is qty; DataTable lookup by name falls back to a
                // case-insensitive match. A value that is null or cannot be parsed becomes 0.
                decimal qty = dtDetail.Rows[i]["Qty"].ToString().ToDecimalIfNull(0M);
                // Lines with a quantity of zero are skipped and never inserted.
                if (qty != 0)
                {
                    sql += string.Format(@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                    db.AddInParam(string.Format("ErpOrderId_{0}", i), dtDetail.Rows[i]["ErpOrderId"]);
                    db.AddInParam(string.Format("ErpOrderNo_{0}", i), dtDetail.Rows[i]["ErpOrderNo"]);
                    db.AddInParam(string.Format("ErpProductId_{0}", i), dtDetail.Rows[i]["ErpProductId"]);
                    db.AddInParam(string.Format("ErpProductNo_{0}", i), dtDetail.Rows[i]["ErpProductNo"]);
                    db.AddInParam(string.Format("ErpProductName_{0}", i), dtDetail.Rows[i]["ErpProductName"]);
                    db.AddInParam(string.Format("ErpProductBrandName_{0}", i), "");
                    // The ERP gives only a unit name, so that name is used as unit id, unit name,
                    // sale unit id and sale unit name.
                    string unitId = dtDetail.Rows[i]["UnitName"].ToString();
                    db.AddInParam(string.Format("UnitId_{0}", i), unitId);
                    db.AddInParam(string.Format("UnitName_{0}", i), unitId);
                    db.AddInParam(string.Format("UnitBarCode_{0}", i), "");
                    db.AddInParam(string.Format("SaleUnitId_{0}", i), unitId);
                    db.AddInParam(string.Format("SaleUnitName_{0}", i), unitId);
                    db.AddInParam(string.Format("SaleUnitBarCode_{0}", i), "");
                    //出库-11  入库-45   复核入库-34  移出-2102  移入-2101
                    EnumUpOrderType type = this.getBillTypeCode(dtDetail.Rows[i]["OrderTypeCode"].ToString());
                    db.AddInParam(string.Format("Qty_{0}", i), qty);
                    db.AddInParam(string.Format("SaleQty_{0}", i), qty);
                    // One unit is treated as one sale unit, so Qty and SaleQty are the same value.
                    db.AddInParam(string.Format("UnitRate_{0}", i), 1);
                    // Price and total are copied unchanged into the discounted and taxed columns,
                    // with discount 1 and tax 0, so every derived amount equals the ERP values.
                    decimal total = dtDetail.Rows[i]["total"].ToString().ToDecimalIfNull(0M);
                    decimal price = dtDetail.Rows[i]["price"].ToString().ToDecimalIfNull(0M);
                    db.AddInParam(string.Format("Price_{0}", i), price);
                    db.AddInParam(string.Format("Money_{0}", i), total);
                    db.AddInParam(string.Format("Discount_{0}", i), 1);
                    db.AddInParam(string.Format("DisPrice_{0}", i), price);
                    db.AddInParam(string.Format("DisMoney_{0}", i), total);
                    db.AddInParam(string.Format("TaxRate_{0}", i), 0);
                    db.AddInParam(string.Format("Tax_{0}", i), 0);
                    db.AddInParam(string.Format("TaxedPrice_{0}", i), price);
                    db.AddInParam(string.Format("TaxMoney_{0}", i), total);
                    db.AddInParam(string.Format("WarehouseId_{0}", i), dtDetail.Rows[i]["WarehouseId"]);
                    db.AddInParam(string.Format("WarehouseNo_{0}", i), dtDetail.Rows[i]["WarehouseNo"]);
                    db.AddInParam(string.Format("WarehouseName_{0}", i), dtDetail.Rows[i]["WarehouseName"]);
                    db.AddInParam(string.Format("ProductType_{0}", i), "");
                    db.AddInParam(string.Format("RedWord_{0}", i), "F");
                    db.AddInParam(string.Format("Standard_{0}", i), "");
                    db.AddInParam(string.Format("Model_{0}", i), "");
                    db.AddInParam(string.Format("JobNumber_{0}", i), "");
                    db.AddInParam(string.Format("OutFactoryDate_{0}", i), "");
                    db.AddInParam(string.Format("UsefulEndDate_{0}", i), "");
                    // Sale, transfer out and other outbound bills are counted as outgoing (1).
                    // Every other type is stored as 2.
                    int usedType = type == EnumUpOrderType.SALE || type == EnumUpOrderType.TransferOut || type == EnumUpOrderType.BillOut ? 1 : 2;
                    db.AddInParam(string.Format("UsedType_{0}", i), usedType);//使用类型：1=出，2=进
                    db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr(new DateTime()));
                    // Unlike the header loop, i > 0 prevents a flush after row 0. A flush happens
                    // only when a non-zero-quantity row falls on a multiple of 20. Skipped rows
                    // can therefore make a batch longer than 20; for example, if row 20 has zero
                    // quantity, nothing runs until row 40.
                    if (i > 0 && i % 20 == 0)
                    {
                        db.ExecSQL(sql);
                        sql = "";
                    }
                }
            }
            // The remaining line INSERT statements run here, including the whole page when fewer
            // than 21 rows were kept.
            if (!sql.IsNullOrEmpty())
            {
                db.ExecSQL(sql);
            }
            return result;
        }

        #endregion 获取订单

        /// <summary>
        /// 获取配送单单据类型
        /// </summary>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // The match is on the exact ERP text code and is case-sensitive. OUT and OUT_OTHER
            // both map to BillOut.
            switch (erpBillType)
            {
                case "SALE": return EnumUpOrderType.SALE;
                case "SALE_RETURN": return EnumUpOrderType.Rejected;
                case "RCV": return EnumUpOrderType.OutSource;//出库-11  入库-45   复核入库-34  移出-2102  移入-2101
                case "MOVE_OUT": return EnumUpOrderType.TransferOut;
                case "MOVE_IN": return EnumUpOrderType.TransferIn;
                case "RCV_OTHER": return EnumUpOrderType.BillIn;
                case "OUT":
                case "OUT_OTHER":
                    return EnumUpOrderType.BillOut;
                default:
                    // Unknown codes become BLANK. In the line loop, BLANK counts as incoming, so
                    // its UsedType is 2.
                    return EnumUpOrderType.BLANK;
            }
        }
        #endregion 实现接口
    }
}
