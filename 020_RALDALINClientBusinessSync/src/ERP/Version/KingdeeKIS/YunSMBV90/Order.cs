/*
 * Writes shop orders into the ERP's stock-bill tables and reads them back for sync, cancel, repair
 * and counting. T_CC_StockBill holds the bill headers and T_CC_StockBillEntry holds the bill
 * lines. An import calls addOrderIndex first, which refuses a bill number that already exists and
 * draws a new FID from the GetICMaxNum procedure. It then calls addOrderDetail and
 * addOrderDetailDlyFee, which insert lines under that FID and lower t_cc_inventory one line at a
 * time. delErpOrder reverses a draft bill: it adds its line quantities back to inventory, then
 * deletes the lines and the header. The query methods join bills to the RaldalinNewOrder tables by
 * bill number and tell draft bills (FStatus 0) apart from audited ones (FStatus 1).
 */
using RALDALIN.Client.Infrastructure.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    /// <summary>
    /// 订单业务类
    /// </summary>
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70.Order
    {
        /// <summary>
        /// Stamped on every header addOrderIndex writes, and used as the class-type filter in
        /// ExistsBill (via addOrderIndex), delErpOrder, GetEshopOrderDetailItem and
        /// GetSyncOrderCancelAllList; GetExistsOrder, GetUnSyncList, GetCancelList and the repair
        /// queries match on bill number alone.
        /// </summary>
        public const string FClassTypeID = "1030002";
        /// <summary>
        /// Written unchanged into the header's FBillTypeID column of each new bill.
        /// </summary>
        public const int FBillTypeID = 3001;
        /// <summary>
        /// 按单据号和单据类型查询已存在的单据
        /// </summary>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public override DataTable ExistsBill(IDataBase db, string billCode, string billType = "")
        {
            // Both values are bound as parameters, so a row must match the bill number and the
            // class type exactly; addOrderIndex passes FClassTypeID as the type.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable(" select FID,FClassTypeID,FBillNo from T_CC_StockBill where FBillNo=@billcode and FClassTypeID=@BillType");

        }

        /// <summary>
        ///  插入订单主表
        /// </summary>
        /// <returns></returns>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {

            // A merged order arrives with the main order's bill number already set, so several
            // shop orders share one bill.
            var ErpOrderNumber = ErpOrderNo; //若为合并订单，使用主订单号
            if (string.IsNullOrEmpty(ErpOrderNo)) //若单个订单，拼接订单号
            {
                // A single order gets a bill number built from its shop order ID and the shop ID,
                // so re-importing the same order produces the same number and hits the duplicate
                // check below.
                ErpOrderNumber = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            // The duplicate check runs before GetPKeyNoByProc, so a rejected order never draws a
            // new FID from the ERP's counter.
            var eordertb = ExistsBill(db, ErpOrderNumber, FClassTypeID);
            if (eordertb != null && eordertb.Rows.Count != 0)
            {
                // -1 tells the caller that nothing was inserted; a valid FID from GetICMaxNum is
                // returned otherwise.
                return -1;
            }

            // This key becomes FID on the header and on every line, and it is returned as the
            // indexId that addOrderDetail and addOrderDetailDlyFee must receive.
            int pkey = GetPKeyNoByProc(db);

            string strIndex = @"INSERT INTO [T_CC_StockBill]
                                                       (
                                                       [FID]
                                                       ,[FClassTypeID]
                                                       ,[FDate]
                                                       ,[FBillNo]
                                                       ,[FDeptID]
                                                       ,[FEmpID]
                                                       ,[FSupplyID]
                                                       ,[FCustID]
                                                       ,[FBillerID]
                                                       ,[FBillTypeID]
                                                       ,[FStatus]
                                                       ,[FExplanation]
                                                       ,[FContact]
                                                       ,[FAddress]
                                                       ,[FPhone]
                                                       ,[FSaveDate]
                                                       ,[FSettleLimitDate]
                                                       ,[FAllAmount]
                                                ) VALUES  (	 
                                                       @FID
                                                       ,@FClassTypeID
                                                       ,@FDate
                                                       ,@FBillNo
                                                       ,@FDeptID
                                                       ,@FEmpID
                                                       ,@FSupplyID
                                                       ,@FCustID
                                                       ,@FBillerID
                                                       ,@FBillTypeID
                                                       ,@FStatus
                                                       ,@FExplanation
                                                       ,@FContact
                                                       ,@FAddress
                                                       ,@FPhone
                                                       ,@FSaveDate
                                                       ,@FSettleLimitDate
                                                       ,@FAllAmount
                                                    );";



            db.AddInParam("FID", pkey);
            db.AddInParam("FClassTypeID", FClassTypeID);   //订单类型
            // The order's creation time, cut to a yyyy-MM-dd string, is also used for FSaveDate
            // and FSettleLimitDate, so all three dates on the header are the same day.
            db.AddInParam("FDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));   //单据日期
            db.AddInParam("FBillNo", ErpOrderNumber);   //单据号
            // Department, salesman and customer all come from the shop's ERP settings, not from
            // the order, so every order of one shop lands on the same customer; FSupplyID is fixed
            // at 0.
            db.AddInParam("FDeptID",  erpcfg.DTypeId);   //部门
            db.AddInParam("FEmpID",  erpcfg.ETypeId);    //业务员
            db.AddInParam("FSupplyID", 0); //供应商
            db.AddInParam("FCustID", erpcfg.BTypeId);   //客户
            db.AddInParam("FBillerID", 16394);   //制单人
            db.AddInParam("FBillTypeID", FBillTypeID);  //订单类型,订单为3001

            // New bills start as drafts; delErpOrder and the draft queries only touch FStatus 0
            // bills, so a bill that has been audited is no longer removed by this class.
            db.AddInParam("FStatus", 0); //0为暂存状态，1为已审核状态
            var comment = OrderImportUtil.GetCommentStr(index, cfg, 255); //备注最大为255
            db.AddInParam("FExplanation", comment); //备注
            db.AddInParam("FContact", index.addName); //地址姓名

            db.AddInParam("FAddress", index.addAddr);
            db.AddInParam("FPhone", index.addMobile);
            db.AddInParam("FSaveDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("FSettleLimitDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));            //结算日期，使用下单日期
            // The header total is the order's finalFee as given, not a sum of the lines inserted
            // later.
            db.AddInParam("FAllAmount", index.finalFee);

            db.ExecSQL(strIndex);

            return pkey;
        }

        /// <summary>
        /// 获取生成订单编号
        /// </summary>
        /// <returns></returns>
        public override int GetPKeyNoByProc(IDataBase db)
        {
            // The procedure gets the table name and fills FInterID through an in/out string
            // parameter of size 1000, which is read back as an int key.
            db.AddInParam("TableName", "T_CC_StockBill");
            db.AddInOutParam("FInterID", System.Data.DbType.String, 1000, "");
            db.AddReturnParam();
            db.ExecProc("GetICMaxNum");
            int pkey = db.GetOutParamValue<int>("FInterID");
            // The parameters are cleared so TableName, FInterID and the return value are not still
            // bound when addOrderIndex adds the header parameters next.
            db.ClearParam();
            return pkey;
        }


        /// <summary>
        /// One statement serves both product lines and the freight line, so both callers must bind
        /// all 20 parameters listed here before executing it.
        /// </summary>
        protected override string GetOrderDetailSql()
        {
            string sqlDetail = @"INSERT INTO  [T_CC_StockBillEntry] (
                                                    [FID]
                                                    ,[FIndex]
                                                    ,[FItemID]
                                                    ,[FQty]
                                                    ,[FPrice]
                                                    ,[FBatchNo]
                                                    ,[FAmount]
                                                    ,[FDiscountRate]
                                                    ,[FDiscountAmount]
                                                    ,[FTaxRate]
                                                    ,[FTaxPrice]
                                                    ,[FTaxAmount]
                                                    ,[FShowQty]
                                                    ,[FShowUnitID]
                                                    ,[FNote]
                                                    ,[FUnitID]
                                                    ,[FCostPrice]
                                                    ,[FCostAmount]
                                                    ,[FDCStockID]
                                                    ,[FSCStockID]
                                            ) VALUES ( 
                                                    @FID
                                                    ,@FIndex
                                                    ,@FItemID
                                                    ,@FQty
                                                    ,@FPrice
                                                    ,@FBatchNo
                                                    ,@FAmount
                                                    ,@FDiscountRate
                                                    ,@FDiscountAmount
                                                    ,@FTaxRate
                                                    ,@FTaxPrice
                                                    ,@FTaxAmount
                                                    ,@FShowQty
                                                    ,@FShowUnitID
                                                    ,@FNote
                                                    ,@FUnitID
                                                    ,@FCostPrice
                                                    ,@FCostAmount
                                                    ,@FDCStockID
                                                    ,@FSCStockID
                                            )";
            return sqlDetail;
        }

        /// <summary>
        /// 插入已下单产品的详情
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // The insert text is fetched once and reused for every line in the loop.
            var goodsDetailSql = GetOrderDetailSql();

            // Warehouse data for all details is loaded once; GetKType later picks each line's
            // warehouse from this list.
            var storageList = OrderImportUtil.GetKTypeList(db, cfg, details);
     
                
            // All SKU-to-item mappings for the order are fetched in one call; ptypes.ptype maps
            // EcShopSkuID to the ERP item (column prec) and ptypes.ptypeUnits gives each item's
            // unit.
            var ptypes = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            for (int i = 0, end = details.Count; i < end; i++)
            {
                OrderDetailResult od = details[i];
   
                // Finds the mapping row for this detail's SKU; with no row the item ID becomes an
                // empty string.
                var ptype = ptypes.ptype.FilterDataTable("EcShopSkuID='" + od.skuId + "'");
                var ptypeid = (ptype == null || ptype.Rows.Count == 0) ? "" : ptype.Rows[0]["prec"].ToString();
                // An empty, -1 or -2 item ID means the SKU has no usable mapping; earlier loop
                // passes have already inserted their lines and subtracted stock, so undoing them
                // is left to the caller.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + od.skuName + "】未设置商品对应关系";
                }
                // The item's unit row, when found, supplies FUnitID; if the filter returns null,
                // both unit parameters are bound as null.
                var ptypeunit = ptypes.ptypeUnits.FilterDataTable("prec='" + ptypeid + "'")?.Rows?[0];
                db.AddInParam("FID", indexId);  //订单表主键
                // Line numbers start at 1 and follow detail order; with three details they are 1,
                // 2 and 3, and the freight line then takes 4.
                db.AddInParam("FIndex", i + 1); //序号
                db.AddInParam("FItemID", ptypeid); //产品
                // The cost fields carry the sale price and line total, the same values as FPrice
                // and FAmount.
                db.AddInParam("FCostPrice", od.price); //批发实际价格
                db.AddInParam("FCostAmount", od.total); //批发实际总价
                db.AddInParam("FQty", od.qty); 
                db.AddInParam("FPrice", od.price); 
                db.AddInParam("FAmount", od.total); 
                // No discount or tax is applied: the rate 100 with amount 0 keeps FAmount equal to
                // od.total, and FTaxPrice simply repeats the price.
                db.AddInParam("FDiscountRate", 100); 
                db.AddInParam("FDiscountAmount", 0);
                db.AddInParam("FTaxRate",0);
                db.AddInParam("FTaxPrice", od.price); 
                db.AddInParam("FTaxAmount", 0); 
                db.AddInParam("FShowQty", od.qty); 
                // Display unit and base unit are the same, which is why FShowQty equals FQty.
                db.AddInParam("FShowUnitID", ptypeunit?["FUnitID"]);
                db.AddInParam("FBatchNo", ""); 
                db.AddInParam("FNote", od.buyerMemo); 
                db.AddInParam("FUnitID", ptypeunit?["FUnitID"]);
                // Each line's warehouse comes from its own StorageId, resolved through the
                // settings and the preloaded list, and is used for both stock IDs and for the
                // stock subtraction below.
                var kType = OrderImportUtil.GetKType(cfg, erpcfg, storageList, details[i].StorageId);
                db.AddInParam("FDCStockID", kType); 
                db.AddInParam("FSCStockID", kType);
                // A failed insert stops the loop and returns a message naming the SKU; stock for
                // this line is not subtracted in that case.
                if (!db.ExecSQL(goodsDetailSql))
                    return "导入订单明细失败【" + details[i].skuName + "】";
              
              // The stock update runs after each inserted line and covers only that line.
              SubtractStockQty(db, kType.ToInt32IfNullOrEmpty(), ptypeid, od.qty);//扣减
            }

            // An empty string is the success result; any other value is an error message for the
            // caller to show.
            return "";
        }

        /// <summary>
        /// 导入订单的产品明细的运费费用
        /// </summary>
        /// <returns></returns>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // The order's delivery fee is converted to a decimal before the checks below.
            var dlyFee = index.dlyFee.ToDecimalIfNull();
            // Without extended settings, without a configured freight item, or with a fee of 0 or
            // less, no freight line is written and an empty (success) result is returned.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee<=0)
                return "";

            var ptypeId = cfg.extCfg.dlyFeePrec;
            // The freight item's unit is read from t_ICItem and used as both the display unit and
            // the base unit.
            var ptype = GetCurrentPtypeUnitID(db, ptypeId);
         

            db.AddInParam("FID", indexId);  //订单表主键
            // The freight line is numbered after the product lines: an order with 3 items gets
            // FIndex 4.
            db.AddInParam("FIndex", index.orderItems.Count + 1); //序号
            db.AddInParam("FItemID", ptypeId); //产品
            db.AddInParam("FCostPrice", dlyFee); //批发实际价格
            db.AddInParam("FCostAmount", dlyFee); //批发实际总价
            // The fee is booked as quantity 1 at the full fee; a fee of 12.50 gives FPrice,
            // FAmount, FTaxPrice and both cost fields of 12.50.
            db.AddInParam("FQty", 1); 
            db.AddInParam("FPrice", dlyFee); 
            db.AddInParam("FAmount", dlyFee); 
            db.AddInParam("FDiscountRate", 100); 
            db.AddInParam("FDiscountAmount", 0);
            db.AddInParam("FTaxRate", 0) ;
            db.AddInParam("FTaxPrice", dlyFee); 
            db.AddInParam("FTaxAmount", 0);
            db.AddInParam("FShowQty", 1) ;
            db.AddInParam("FShowUnitID", ptype); 
            db.AddInParam("FBatchNo", ""); 
            db.AddInParam("FNote", ""); 
            db.AddInParam("FUnitID", ptype); 
            // Freight uses the shop's default warehouse from the ERP settings rather than a
            // per-item warehouse.
            db.AddInParam("FDCStockID", erpcfg.KTypeId); 
            db.AddInParam("FSCStockID", erpcfg.KTypeId);  
            if (!db.ExecSQL(GetOrderDetailSql()))
                return "导入订单明细运费失败";
            
            // The stock update here covers only the fee line.
            SubtractStockQty(db, erpcfg.KTypeId.ToInt32IfNullOrEmpty(), ptypeId, 1);//扣减
            return "";
        }

        /// <summary>
        /// 删除老版本订单
        /// </summary>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db,RaldalinConfig cfg, OrderIndexResult order)
        {
            // Finds a draft bill (FStatus 0) of this class that belongs to the uncancelled order;
            // abs(FStatus-1) turns 0 into 1 and 1 into 0, so any row found here has draft = 1.
            string delSql = $@"select distinct a.orderID,a.erpOrderNo,a.issync,abs(b.FStatus-1) as draft,b.FID,c.FSCStockID
                            from {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinNewOrder a
                            inner join T_CC_StockBill b on a.erpOrderNo = b.FBillNo
                            inner join T_CC_StockBillEntry c on b.FID=c.FID
                            where a.shopId={cfg.shopID} and b.FClassTypeID={FClassTypeID} and a.isCancel=0 and b.FStatus=0 and a.orderID=@a_orderID";
            db.AddInParam("a_orderID", order.orderID);
            var oldOrder = db.GetDataRow(delSql);
            // No matching draft bill means there is nothing to remove, which still counts as
            // success.
            if (oldOrder == null)
                return true;

           //只有是暂存订单，才能给作废掉
            if(oldOrder["draft"].ToInt32IfNull() == 1)
            {
                // FID is interpolated into the SQL below as an int, since ToInt32IfNull converts
                // the value first.
                var FID = oldOrder["FID"].ToInt32IfNull();
                var FSCStockID= oldOrder["FSCStockID"].ToInt32IfNull();
                //恢复库存
                db.ExecSQL($@"update a set FQty=a.FQty+b.FQty
                        from t_cc_inventory a
                        inner join (select FItemID,FSCStockID,sum(FQty) as FQty from T_CC_StockBillEntry where FID={FID} group by FItemID,FSCStockID) b
                        on a.FItemID=b.FItemID and a.FStockID=b.FSCStockID");

                //删除订单
                delSql = $@"delete from T_CC_StockBillEntry where FID={FID};
                        delete from T_CC_StockBill where FID={FID};";
                // Stock is restored before the delete because the restore reads line quantities
                // from T_CC_StockBillEntry; lines are then removed before their header.
                db.ExecSQL(delSql);
            }

           

            // The result is true whether or not a bill was deleted.
            return true;
        }




        /// <summary>
        /// 获取商品的计量单位
        /// </summary>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public override string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            // Returns the unit ID stored on the item in t_ICItem, as text, for use as FUnitID and
            // FShowUnitID.
            db.AddInParam("ptypeid", ptypeid);
            var ptypeSql = $@"select 
                                p.FUnitID
                            from t_ICItem p
                            where p.FItemID=@ptypeid";
            return db.GetString(ptypeSql);
        }

        /// <summary>
        /// 更新库存
        /// </summary>
        /// <param name="indexId"></param>
        public override void UpdateStockQty(IDataBase db, int indexId, int stockID, bool isAdd)
        {
            // Adds or subtracts the quantity of each line of bill indexId on the inventory rows of
            // that item in the given warehouse; with isAdd true, stock 10 and a line of 3 becomes
            // 13, and with isAdd false it becomes 7.
            var updateSql = $@"update t_cc_inventory
                        set FQty=a.FQty{(isAdd ? "+" : "-")}b.FQty
                        from t_cc_inventory a
                        inner join T_CC_StockBillEntry b on a.FItemID=b.FItemID
                        where a.FStockID={stockID} and b.FID={indexId}";
            db.ExecSQL(updateSql);
        }

        /// <summary>
        /// Lowers the stock of one item in one warehouse by qty; only an existing inventory row is
        /// changed, and no row is created when the item has none there.
        /// </summary>
        private void SubtractStockQty(IDataBase db, int stockID, object itemID, object qty)
        {
            db.AddInParam("stk_item", itemID);
            db.AddInParam("stk_qty", qty);
            db.ExecSQL($"update t_cc_inventory set FQty=FQty-@stk_qty where FStockID={stockID} and FItemID=@stk_item");
        }

        /// <summary>
        /// 获取已取消的订单
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            // A missing query or a shop ID of 0 or less is rejected before any SQL is built.
            if (query == null || query.shopId <= 0)
                throw new ArgumentNullException("query");

            // The left join keeps cancelled orders that have no bill; their Erpdraft is then null,
            // otherwise it is 1 for a draft and 0 for an audited bill.
            db.AddSelect(CoreInit.RuntimeCfg.Base.ObnoTor_Database + "RaldalinNewOrder a \r\n                            left join T_CC_StockBill b on a.erpOrderNo = b.FBillNo","");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,abs(b.FStatus-1) as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");

            db.AddInWhere("a.shopId", query.shopId.ToString());

            // A keyword only narrows the list by order ID; a blank keyword lists all cancelled
            // orders of the shop.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                //关键字搜索，按订单编号
                db.AddInWhere("a.orderID", query.keyword);
            }
            // Paging uses the caller's page size and index, with the most recently updated orders
            // first; row and page totals come back through the out parameters.
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int rowCount, pageCount;
            var data = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>
            {
                data = data,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = rowCount
        };
        }

        /// <summary>
        /// 获取订单表的明细
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId,string erpOrder)
        {
            // The first result set lists lines of this order's audited bill (FStatus 1) whose item
            // maps to a shop SKU that still has order items with erpQty below qty; IsGift and
            // itemID are fixed at 0.
            var itemlist = $@"select 
                            a.FItemID as PtypeId,
                            a.FQty as Qty,
                            0 AS IsGift,
                            b.FItemID as Pid,
                            q.EcShopSkuID,
                            q.OwnerID,
                            0 as itemID
                        from T_CC_StockBillEntry a
                        left join t_ICItem b on a.FItemID=b.FItemID
                        left join {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinProductRelations q on b.FItemID=q.ErpProductID  and q.shopID=@shopID
                        where  b.FItemID=q.ErpProductID  and 
                        a.FID in(
                        select FID from T_CC_StockBill where FBillNo=@erpBillcode and FStatus=1 and FClassTypeID={FClassTypeID}
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";
            // The second result set lists those same unfinished order items, sorted by itemID then
            // goodsType, so both sets describe the same remaining quantities.
            itemlist += " select * from  " + CoreInit.RuntimeCfg.Base.ObnoTor_Database + "RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";


            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var ds = db.GetDataSet(itemlist);
            // Tables[0] goes in as the ERP lines and Tables[1] as the shop lines, matching the
            // order of the two statements above.
            return OrderCallBackUtil.GetOrderItems(new  OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            });
        }


        /// <summary>
        /// 获取多个订单中已导入单据的列表
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // The ID list is turned into an IN-list string; an order counts as imported when any
            // bill carries its erpOrderNo, whatever its status or class type.
            var strIds = orderIds.ToJoinSqlString();
            string existSql = $@"select a.orderID,a.erpOrderNo 
                            from {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinNewOrder a 
                            INNER JOIN T_CC_StockBill b on a.erpOrderNo=b.FBillNo
                            where a.orderID in ({strIds}) and a.shopID={shopId};";
            return db.GetDataTable(existSql).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// 获得订单物理删除的列表
        /// </summary>
        /// <returns></returns>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            //订单状态标识： 1: 表示已审核订单 0:表示暂存订单
            string sql = @"select a.orderID,a.erpOrderNo,issync,abs(b.FStatus-1) as draft,b.FID
                            from raldalin_sys_data..RaldalinNewOrder a
                            left join T_CC_StockBill b on a.erpOrderNo = b.FBillNo
                            where  a.isCancel = 0 and b.FStatus=0  and a.shopId = '" + cfg.shopID + @"'";
            db.AddInWhere("b.FClassTypeID", FClassTypeID);

            // The query lists uncancelled orders of the shop that have a draft bill; the
            // b.FStatus=0 condition drops orders whose left join found no bill.
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 获取未同步订单列表
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Lists unsynced, uncancelled orders whose bill is audited and whose lines name a
            // warehouse; distinct works per warehouse, so an order with lines in two warehouses
            // appears twice, newest id first.
            string sql= $@"select distinct id,orderID,erpOrderNo,issync,c.FSCStockID as storageID
                        from {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinNewOrder a 
                        inner join T_CC_StockBill b on a.erpOrderNo=b.FBillNo
                        inner join T_CC_StockBillEntry c on b.FID=c.FID
                        where a.shopId={shopId} and a.issync=0 and a.isCancel=0 and b.FStatus=1 and c.FSCStockID<>0
                        order by id desc";
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 获取修复订单列表
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The shop's import order state decides which original orders the first half of the
            // query picks up.
            var importOrderState = OrderImportUtil.GetImportOrderState(db, shopId);
            // The first half finds original orders in the import state with no bill yet; the
            // second finds closed-trade originals whose draft bill still exists for an
            // uncancelled, unsynced order; {0} inserts a literal 0.
            string sql = $@"
             select userCode,orderID,OriginalInfo from {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState='{ importOrderState}'
             and NOT exists(
             select a.orderID
             from {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinNewOrder a 
             left join T_CC_StockBill b on a.erpOrderNo=b.FBillno and  a.shopId={shopId} 
             where a.shopId={ shopId} and a.orderID=raldalin.orderID and a.erpOrderNo=b.FBillno
             )
             union all
             select userCode,orderID,OriginalInfo from {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinNewOrder a 
             left join T_CC_StockBill b on a.erpOrderNo=b.FBillno and a.shopId={shopId}
             where a.shopId={shopId} and b.FStatus={0}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.FBillno
             and a.isCancel=0 and a.issync=0
             )";
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 获取修复销售订单列表
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // The import state plays the same role here as in GetRepairList.
            var importOrderState = OrderImportUtil.GetImportOrderState(db, shopId);
            // Same two-part search as GetRepairList, but against sales orders in t_XS_Order and
            // with no status check in the second half, so any matching sales order counts.
            string sql = $@"
             select userCode,orderID,OriginalInfo from {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState='{ importOrderState}'
             and NOT exists(
             select a.orderID
             from  {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinNewOrder a 
             left join t_XS_Order b on (a.erpOrderNo=b.FBillNo) and a.shopId={shopId}
             where a.shopId={ shopId} and a.erpOrderNo=b.FBillNo and a.orderID=raldalin.orderID 
             )
             union all
             select userCode,orderID,OriginalInfo from {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinNewOrder a 
             left join t_XS_Order b on (a.erpOrderNo=b.FBillNo) and a.shopId={shopId}
             where a.shopId={shopId} and a.erpOrderNo=b.FBillNo and a.orderID=raldalin.orderID 
             and a.isCancel=0 and a.issync=0
             )";
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 统计订单日期区间下，每个月对应订单个数
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Style 23 gives yyyy-mm-dd, and varchar(7) keeps yyyy-mm, so a bill dated 2021-03-15
            // counts under 2021-03; bills whose number appears in RaldalinNewOrder are left out.
            var exist = $@"select CONVERT(varchar(7),FDate, 23) as [date],count(1) as [count] 
                            from T_CC_StockBill a
                            where FDate >= '{ start.ToString("yyyy-MM-dd")}' and FDate <= '{end.ToString("yyyy-MM-dd")}'
                            and not exists (select 1 from {CoreInit.RuntimeCfg.Base.ObnoTor_Database}RaldalinNewOrder where a.FBillNo=erpOrderNo)
                            group by CONVERT(varchar(7),FDate, 23);";
            // Each grouped row becomes a yyyy-MM key with its bill count; months without bills
            // have no key, and grouping keeps keys unique for ToDictionary.
            return db.GetDataTable(exist).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull());
        }
    }
}
