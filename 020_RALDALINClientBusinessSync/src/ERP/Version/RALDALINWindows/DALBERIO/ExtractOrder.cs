/*
 * Copies recent sales bills from the ERP source database into local staging tables and turns new
 * or changed ones into upload orders. DoWhileOrder empties RaldalinExtractOrderOriginal and
 * RaldalinExtractOrderItemsOriginal. It then walks each day from 45 days ago to today, and for
 * each day AddIndex stages that day's headers and AddDetail its lines. After that, clearBillChange
 * deletes extracted orders that no longer match staging. GetSaleOrderList pages through staged
 * headers that are new, changed or flagged for resync, loads their lines, and has GetOrderList
 * merge headers and lines into RaldalinExtractOrder objects.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.DALBERIO
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractOrder
    {
        /// <summary>
        /// Returns int.MaxValue, so no page-count cap is imposed from this class.
        /// </summary>
        public override int GetMaxPageIndex()
        {
            return int.MaxValue;
        }

        /// <summary>
        /// 清除被删是单据 90天前的不要了
        /// </summary>
        /// <param name="db"></param>
        public override void clearBillChange(IDataBase db)
        {
            // Both deletes below only touch orders dated within the last 90 days, counted back
            // from the current moment.
            DateTime beginTime = DateTime.Now.AddDays(-90);
            // Deletes an extracted order when its stored DetailQty or DetailRowCount differs from
            // the sum and count computed over its staged lines. For example, a stored DetailQty of
            // 10 against staged lines of 4 and 8 (sum 12) removes the order. Staged headers and
            // lines are paired through the integer OrderTypeCode that AddIndex and AddDetail both
            // write.
            var sql = " delete from  RALDALINExtractOrder " +
                            " where ErpOrderId IN(" +
                                " select a.ErpOrderId " +
                                " from RALDALINExtractOrder a " +
                                " inner join RaldalinExtractOrderOriginal c on a.ErpOrderId = c.ErpOrderId and a.OrderType  = c.OrderType " +
	                            " INNER JOIN (		" +
		                            " SELECT ErpOrderId,sum(qty) as DetailQty,count(*) as DetailRowCount,OrderTypeCode  from  RaldalinExtractOrderItemsOriginal                                        " +
		                            " GROUP BY ErpOrderId,OrderTypeCode " +
	                            " ) b on a.ErpOrderId=b.ErpOrderId and c.OrderTypeCode = b.OrderTypeCode " +
	                            " where (a.DetailQty!=b.DetailQty or a.DetailRowCount!=b.DetailRowCount) and DATETIME(A.BillCreateTime) >= DATETIME('" + beginTime.ToDateStr() + "') );";

            // Also deletes an extracted order when both its customer code and its customer name
            // differ from the staged header. Once an order is deleted, the left join in
            // GetSaleOrderList finds no match for it and offers it for extraction again.
            sql += "delete from RALDALINExtractOrder where ErpOrderId in (select a.ErpOrderId from RALDALINExtractOrder a INNER join RaldalinExtractOrderOriginal b on a.ErpOrderId = b.ErpOrderId and a.OrderType = b.OrderType where a.ErpUserCode <> b.ErpUserCode and a.ErpUserName <> b.ErpUserName) and DATETIME(BillDate) >= DATETIME('" + beginTime.ToDateStr() + "');";
            // Both statements are joined with semicolons and run in a single ExecSQL call.
            db.ExecSQL(sql);
        }

        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // When the helper reports that bill extraction should not run for this shop, the
            // method returns without touching staging.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
                return;
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);//开始
                // Staging is rebuilt from scratch on each run. Lines are removed before headers,
                // and only days inside the window loop below get reloaded.
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");
                PageResult<object> pageResult = new PageResult<object>();
                // The loop keeps the current time of day on curDate and compares it against a
                // fresh DateTime.Now each pass, so it normally runs 46 times (offsets -45 through
                // 0). The SQL builders keep only the date part of curDate.
                for (DateTime curDate = DateTime.Now.AddDays(-45); curDate <= DateTime.Now; curDate = curDate.AddDays(1))
                {
                    AddIndex(db, pageParam, curDate);
                }
                // This must run after every day is staged, because its deletes compare extracted
                // orders against the staging tables.
                clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);//成功
            }
            catch (Exception ex)
            {
                // The exception is not rethrown: its message is recorded as the error status and
                // the caller returns normally.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);//停止
            }
        }

        public override PageResult<List<RaldalinExtractOrder>> GetSaleOrderList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> pageResult = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            int rowCount = 0;
            int pageCount = 0;

            // By default this selects staged headers that have no extracted row with the same id,
            // number and type, or whose BillUpdateTime differs from the extracted one, or whose
            // extracted row has IsSync = -1.
            string strWhere = "select a.* from RaldalinExtractOrderOriginal a left join RALDALINExtractOrder b on a.ErpOrderId = b.ErpOrderId AND A.ErpOrderNo=B.ErpOrderNo AND a.OrderType=b.OrderType  where b.ID is null or  CAST(a.BillUpdateTime as datetime) <> CAST(b.BillUpdateTime as datetime) or b.IsSync = -1 ";
            // In redo mode the change filter is dropped: either every staged header is taken, or
            // only the one whose ErpOrderNo equals the "orderNo" entry in dicWhere.
            if (pageParam.isRedo)
            {
                string orderNo = null;
                pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
                strWhere = "select a.* from RaldalinExtractOrderOriginal a ";
                if (!orderNo.IsNullOrEmpty())
                {
                    // Single quotes in the order number are doubled so that the value stays inside
                    // the SQL string literal.
                    strWhere = "select a.* from RaldalinExtractOrderOriginal a " + " where a.ErpOrderNo = '" + orderNo.Replace("'", "''") + "'";
                }
            }

            // The chosen query is wrapped as subquery y and handed to the paging helper, together
            // with y.ErpOrderId, before the page is fetched.
            db.AddSelect("(" + strWhere + ")y", "y.ErpOrderId");
            db.PageSize = pageParam.pageSize;
            DataTable dt = db.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            // On an empty page the result keeps rowCount and pageCount at 0 and data is never
            // assigned.
            if (dt == null || dt.Rows.Count <= 0)
                return pageResult;
            pageResult.rowCount = rowCount;
            pageResult.pageCount = pageCount;

            //订单列表
            List<RaldalinUploadExtractOrder> tOrder = dt.ToEntitiyList<RaldalinUploadExtractOrder>();
            // Trimmed, de-duplicated ids of this page's headers form the IN list, so only this
            // page's lines are loaded.
            List<string> listID = tOrder.Select(p => p.ErpOrderId.Trim()).Distinct().ToList();
            strWhere = "select a.* from RaldalinExtractOrderItemsOriginal a inner join RaldalinExtractOrderOriginal b on a.ErpOrderId = b.ErpOrderId and a.OrderTypeCode = b.OrderTypeCode where a.ErpOrderId in (" + listID.ToJoinSqlString() + ");";
            DataTable dtDetail = db.GetDataTable(strWhere);
            // If no lines are found, the row and page counts are already set but data stays
            // unassigned.
            if (dtDetail == null || dtDetail.Rows.Count == 0)
                return pageResult;
            List<RaldalinUploadExtractOrderItem> tOrderDetail = dtDetail.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            List<RaldalinExtractOrder> orderList = GetOrderList(db, pageParam.shopId, tOrder, tOrderDetail);
            pageResult.data = orderList;
            return pageResult;
        }

        /// <summary>
        /// 转换一次处理的单据列表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="list"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        protected override List<RaldalinExtractOrder> GetOrderList(IDataBase db, int shopId, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> raldalinOrderList = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                // A line belongs to a header only when id, number and integer type code all match
                // exactly.
                var itemDetail = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderNo == item.ErpOrderNo && p.OrderTypeCode == item.OrderTypeCode)
                    .ToList();
                // OrderItems first holds the line count. It is replaced by the quantity sum
                // further down, before the header is serialized.
                item.OrderItems = itemDetail.Count;
                // Headers without any lines are skipped and produce no order.
                if (itemDetail != null && itemDetail.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(itemDetail);
                    // When the header's warehouse id converts to 0, the warehouse id, number and
                    // name are taken from the header's first line. AddIndex stages headers with
                    // empty warehouse fields.
                    if (item.WarehouseId.ToInt32IfNullOrEmpty() == 0)
                    {
                        var first = item.OrderDetail.First();
                        item.WarehouseId = first.WarehouseId;
                        item.WarehouseNo = first.WarehouseNo;
                        item.WarehouseName = first.WarehouseName;
                    }
                    RaldalinExtractOrder tOrder = item.Copy<RaldalinExtractOrder>();
                    tOrder.ShopId = shopId;
                    // OrderState takes the header's RedWord, which AddIndex always stages as "F".
                    tOrder.OrderState = item.RedWord;
                    // For example, lines with Qty 2 and 3 first give OrderItems 2 (the count),
                    // then 5 (the sum).
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    // OriginalInfo is the JSON of the header, taken after its lines, warehouse
                    // fallback and quantity sum have been applied.
                    tOrder.OriginalInfo = item.GetJsonByObj();
                    tOrder.UploadExtractOrder = item;
                    raldalinOrderList.Add(tOrder);
                }
            }
            return raldalinOrderList;
        }
        /// <summary>
        /// 获取查询时间
        /// </summary>
        /// <returns></returns>
        private DateTime getDate()
        {
            // Lower bound for the undated header query: 65 days before the current moment.
            return DateTime.Now.AddDays(-65);
        }

        public string GetSaleIndexOriginalSql()
        {
            DateTime saleDate = getDate();
            // NUM supplies both the order id and the order number, and DDATE supplies all three
            // dates. BillUpdateTime therefore changes only when DDATE changes, which limits what
            // the update-time test in GetSaleOrderList can detect.
            string strSQL =
                  @"
                  select DISTINCT
                    NUM  as ErpOrderId,
                    NUM  as ErpOrderNo,
                    CLS as OrderTypeCode,
                    STORECODE  as ErpUserId,
                    STORECODE  as ErpUserCode,
                    STORENAME  as ErpUserName,
                    DDATE  as BillDate,
                    DDATE  as BillCreateTime,
                    DDATE  as BillUpdateTime
                    from Sale_IxsaRix_New
                    where DDATE >='" + saleDate.ToString("yyyy-MM-dd") + @"'
                      ";
            return strSQL;
        }


        public string GetSaleIndexOriginalSql(DateTime curDate)
        {
            DateTime saleDate = getDate();
            // Same columns as the undated overload, but restricted to the single day in curDate.
            // Any literal brace added here must be doubled because of string.Format.
            string strSQL =
                  @"
                  select DISTINCT
                    NUM  as ErpOrderId,
                    NUM  as ErpOrderNo,
                    CLS as OrderTypeCode,
                    STORECODE  as ErpUserId,
                    STORECODE  as ErpUserCode,
                    STORENAME  as ErpUserName,
                    DDATE  as BillDate,
                    DDATE  as BillCreateTime,
                    DDATE  as BillUpdateTime
                    from Sale_IxsaRix_New
                    where DDATE ='{0:yyyy-MM-dd}'
                      ";
            return string.Format(strSQL, curDate);
        }

        /// <summary>
        ///获取单据明细信息 
        /// </summary>
        /// <returns></returns>
        private string GetDetailOriginalSql(DateTime curDate)
        {
            DateTime dtSaleDate = getDate();
            // Line rows come from the same source table as the headers. Price and Money are
            // constant '0' and UnitRate is '1', and WRH fills the warehouse id, number and name.
            // Braces need doubling for string.Format here too.
            string strSQL =
                @"
                    select 
			                    NUM as ErpOrderId,
			                    NUM as ErpOrderNo,
			                    CLS as OrderTypeCode,
			                    GOODSCODE  as  ErpProductId,
			                    GOODSCODE  as ErpProductNo,
			                    GOODSNAME  as ErpProductName,
			                    '' as ErpProductCategoryId,
			                    MUNIT  as UnitName,
			                    MUNIT  as UnitId,
			                    '' as SaleUnitBarCode,
			                    QTY as qty,
			                    QTY as Saleqty,
			                    '1' as UnitRate,
			                    MUNIT  as SaleUnitId,
			                    MUNIT  as SaleUnitName,
			                    '0' as Price,
			                    '0' as Money,
			                    WRH  as WarehouseId,
			                    WRH  as WarehouseNo,
			                    WRH  as WarehouseName,
			                    '1' as UsedType,
			                    '' as JobNumber,
			                    '' as OutFactoryDate,
			                    '' as UsefulEndDate
                    from  Sale_IxsaRix_New
                  where   DDATE ='{0:yyyy-MM-dd}' ";
            return string.Format(strSQL, curDate);
        }

        /// <summary>
        /// 添加销售单据 变动的所有主表信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="queryDate"></param>
        public virtual void AddIndex(IDataBase db, ExtractQueryPageParam pageParam, DateTime queryDate)
        {
            // Reads from the ERP source connection on db.MultiDb.DB, while the inserts below go
            // through db itself.
            DataTable dt =
                db.MultiDb.DB.GetDataTable(GetSaleIndexOriginalSql(queryDate));
            // There are 18 placeholders, matched by position to the 18 values in each object
            // array. The OrderTypeCode column receives the enum's integer and OrderType its
            // description, so the raw CLS text is not kept.
            string sql = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId,
                    ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal,
                        OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) 
                        VALUES (
                           ?,?,?,?,
                           ?,?,?,
                           ?,?,?,
                           ?,?,?,?,
                          ?,?,?,?);";
            EnumUpOrderType erpBill = EnumUpOrderType.SaleOrder;
            var list = new List<object[]>();
            List<string> indexList = new List<string>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string ErpOrderId = dt.Rows[i]["ErpOrderId"].ToString();//单据ID
                indexList.Add(ErpOrderId);
                // Warehouse id, number and name are staged empty. GetOrderList later fills them
                // from the first line when the id converts to 0.
                string town = "";
                // The type text is mapped per row. Only the two known texts in getBillTypeCode are
                // distinguished.
                erpBill = getBillTypeCode(dt.Rows[i]["OrderTypeCode"].ToString());
                //单据头部信息
                list.Add(new object[]{
                        ErpOrderId,//ERP的单据ID
                        dt.Rows[i]["ErpOrderNo"],//ERP单据单号
                        (int) erpBill ,//单据类型
                        erpBill.ToDescription(),//单据名称
                        dt.Rows[i]["ErpUserId"],
                        dt.Rows[i]["ErpUserCode"],//ERP客户代码
                        dt.Rows[i]["ErpUserName"],
                        dt.Rows[i]["BillDate"].ToDateTimeStr(),
                        dt.Rows[i]["BillCreateTime"].ToDateTimeStr(),
                        dt.Rows[i]["BillUpdateTime"].ToString().ToDateTimeStrMiniseconds(),
                        //是否红冲单据，求反用
                        "F",
                        0,0,0,//相关金额
                        town,
                        town,
                        town,
                       DateTime.Now.ToDateTimeStr()});

            }
            // Headers are inserted before the same day's lines are loaded, so both tables cover
            // the same date when AddDetail returns.
            db.SubmitListDataFast(sql, list);
            //取分仓下所有的单据详细信息
            AddDetail(db, pageParam, queryDate);
        }

        /// <summary>
        /// 添加销售单据 变动的所有明细信息
        /// </summary>
        /// <param name="db">对象</param>
        /// <param name="pageParam"></param>
        /// <param name="curDate">当前扫描的日期</param>
        public virtual void AddDetail(IDataBase db, ExtractQueryPageParam pageParam, DateTime curDate)
        {
            // Reads the day's lines from the ERP source connection, using the same date filter as
            // the headers.
            DataTable dt = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(curDate));
            // The 37 columns are filled by position from the object array below, so any change
            // must keep both lists in the same order.
            string strSql = @"INSERT INTO RaldalinExtractOrderItemsOriginal (OrderTypeCode,ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, 
                    ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty,
                    UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, 
                    ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (
                            ?,?,?,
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
            List<object[]> list = new List<object[]>();
            EnumUpOrderType erpBill = EnumUpOrderType.SaleOrder;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Price and Money parse to 0 when empty. With the current source query they are
                // always 0.
                decimal saleMoney = dt.Rows[i]["Price"].ToString().ToDecimalIfNull(0);
                decimal saleAccount = dt.Rows[i]["Money"].ToString().ToDecimalIfNull(0);
                erpBill = getBillTypeCode(dt.Rows[i]["OrderTypeCode"].ToString());
                var unitId = dt.Rows[i]["UnitId"].ToString();
                var unitName = dt.Rows[i]["UnitName"].ToString();
                // Reads UnitId for the sale unit as well. The source query fills UnitId and
                // SaleUnitId from the same MUNIT column, so both are the same anyway.
                var saleUnitId = dt.Rows[i]["UnitId"].ToString();
                var saleUnitName = dt.Rows[i]["SaleUnitName"].ToString();
                decimal qty = dt.Rows[i]["Qty"].ToDecimalIfNull(0);
                decimal saleQty = dt.Rows[i]["SaleQty"].ToDecimalIfNull(0);
                decimal unitRate = dt.Rows[i]["UnitRate"].ToDecimalIfNull(0);
                // A negative quantity gives 2 and any other gives 1. For example, Qty -3 gives 2
                // and Qty 0 gives 1. By position this value goes into the UsedType column, while
                // the RedWord column receives "F".
                int redWord = qty < 0 ? 2 : 1;
                // Discount is fixed at 1 and tax rate and tax at 0. Discounted and taxed price and
                // money repeat Price and Money.
                list.Add(new object[]{
                           (int) erpBill,//单据类型，用于同步
                           dt.Rows[i]["ErpOrderId"],//ERP的单据ID
                           dt.Rows[i]["ErpOrderNo"],//ERP单据单号
                           dt.Rows[i]["ErpProductId"],//ERP商品ID
                           dt.Rows[i]["ErpProductNo"],//ERP商品代码
                           dt.Rows[i]["ErpProductName"],//ERP商品名称
                           "",//ERP商品品牌
                           unitId,//ERP基本单位id
                           unitName,//ERP基本单位
                           "",
                           saleUnitId,//ERP销售单位id
                          saleUnitName,//ERP销售单位
                          "",
                           qty,//基本单位数量
                           saleQty,//销售数量
                           unitRate,//换算率
                           saleMoney,//单据金额  ERP销售价格Price字段
                           saleAccount,//销售金额      实际成交额Money字段
                           1,
                           saleMoney,//折后价格
                           saleAccount,//折后金额
                           0,
                           0,
                           saleMoney,
                           saleAccount,
                           dt.Rows[i]["WarehouseId"],//ERP仓库id
                           dt.Rows[i]["WarehouseNo"],//ERP仓库代码
                           dt.Rows[i]["WarehouseName"],//ERP仓库名称
                           "", //产品类型
                           "F",
                           "",
                           "",
                           dt.Rows[i]["JobNumber"],
                           dt.Rows[i]["OutFactoryDate"],
                           dt.Rows[i]["UsefulEndDate"],
                           redWord,
                           DateTime.Now.ToDateTimeStr()
                });
            }
            // All of the day's lines are submitted in one batch. An empty source result submits an
            // empty list.
            db.SubmitListDataFast(strSql, list);
        }

        /// <summary>
        /// 获取ERP单据类型对应本系统的类型
        /// </summary>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // "统配出" maps to SaleOrder and "统配出退" to SaleReturnGoodsOrder. Any other text,
            // including empty, also falls back to SaleOrder.
            switch (erpBillType)
            {
                case "统配出":
                    return EnumUpOrderType.SaleOrder;
                case "统配出退":
                    return EnumUpOrderType.SaleReturnGoodsOrder;
                default:
                    return EnumUpOrderType.SaleOrder;
            }
        }
    }
}
