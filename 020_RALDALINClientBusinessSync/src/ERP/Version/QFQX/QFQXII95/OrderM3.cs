/*
 * Imports an online-shop order into the ERP as a sales bill in two steps. AddOrderIndex writes the
 * bill header through Gp_InsertBillIndex. AddOrderDetail writes one GP_InsertSaleBill row per
 * order item, and it writes its indexId argument as BillID on each row, so it expects the header's
 * id. Each item is matched to an ERP product through the shop's product mapping. It gets its
 * warehouse from the storage relations and its cargo, cost and lot fields from a stock batch
 * lookup. Both methods fill every procedure parameter through the shared db handle, add the return
 * parameter and then execute the procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version.QF.Common;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII95
{
    /// <summary>
    /// 起凡(百胜II单据接口)单据导入文档
    /// </summary>
    public class OrderM3 : Version.QFQX.QFQXII93.OrderM3
    {
   
        /// <summary>
        /// Returns the value from Gp_InsertBillIndex, or -1 without inserting anything when a bill
        /// with the same ERP number and Billtype already exists.
        /// </summary>
        protected override int AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, RaldalinConfigErp erpcfg, string ErpOrderNo = "")
        {
            string orderErpNo = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                // 若没有传入,则按订单号生成ERP单号
                orderErpNo = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            // Any existing row with this code and type makes the method return -1, so syncing the
            // same order again does not create a second header.
            DataTable dt = ExistsBill(db, orderErpNo, Billtype);
            if (dt != null && dt.Rows.Count > 0)
                return -1;


            // The employee number comes from EtypeInfo.Erec when EtypeInfo is set, otherwise from
            // the configured ETypeId. It fills ERec, BillE and LoginUserID, and also CheckE unless
            // bill audit is skipped.
            string employeeNumber = erpcfg.EtypeInfo?.Erec.ToString() ?? erpcfg.ETypeId;

            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillCode", orderErpNo);
            db.AddInParam("BillType", Billtype);//销售出库：8110   销售退货：8140
            db.AddInParam("Comment", OrderImportUtil.GetCommentStr(index, cfg, 255));
            db.AddInParam("ARec", 0);
            db.AddInParam("BREc", erpcfg.BTypeId);
            db.AddInParam("ERec", employeeNumber);
            db.AddInParam("KRec", erpcfg.KTypeId);
            db.AddInParam("KRec2", 0);
            // With IsSkipErpBillAudit the auditor is 0; otherwise it is the employee number
            // converted to an int.
            db.AddInParam("CheckE", cfg.IsSkipErpBillAudit ? 0 : employeeNumber.ToInt32IfNullOrEmpty());
            db.AddInParam("ifchecked", 0);//审核索引 int

            db.AddInParam("BillE", employeeNumber);
            // The bill amount is finalFee plus pmtFee, with dlyFee subtracted unless
            // extCfg.dlyFeePrec is set, and null fees count as 0. Example: finalFee 100, pmtFee 10
            // and dlyFee 8 give 102 without dlyFeePrec and 110 with it.
            var totalMoney = index.finalFee.ToDecimalIfNull(0) + index.pmtFee.ToDecimalIfNull(0);
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
                totalMoney -= index.dlyFee.ToDecimalIfNull(0);
            db.AddInParam("TotalMoney", totalMoney); //单据金额

            db.AddInParam("TotalQty", index.itemsQty);
            // BenefitMoney is pmtFee plus couponFaceValue; for example, 10 and 5 give 15.
            var totalBenefitMoney = index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0);
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("BenefitMoney", totalBenefitMoney); //优惠/优惠券金额
            db.AddInParam("jsyetotal", 0);//已结金额
            db.AddInParam("Tax", 0);//税额
            db.AddInParam("Explain", orderErpNo);

            db.AddInParam("OrderId", 0);
            db.AddInParam("posid", erpcfg.BTypeId3.ToInt32IfNullOrEmpty());  //销售员
            db.AddInParam("MoneyDate", index.createTime);
            db.AddInParam("QualityStatus", 0);
            db.AddInParam("GSPID", 0);
            // A fresh GUID on each call gives every inserted header its own UniqueBillid.
            db.AddInParam("UniqueBillid", Guid.NewGuid().ToString());
            db.AddInParam("BillStatus", 0); // 单据状态
            db.AddInParam("PrintTime", 0);  // 打印时间
            db.AddInParam("nSysFlag", 0);  // 记录类型      int    20150806
            db.AddInParam("NextBillId", null);    // 下个环节id  Int null  20150806
            db.AddInParam("OfficeId", 0);  // 轮流配置 int    20150806
            db.AddInParam("OutStockLaw", 0);// 出库方式   int     20150806
            db.AddInParam("SendWay", "");  // 发货方式    string  as空    20150806
            db.AddInParam("RedBillid", null);// 红冲单据号ID     Int null     20150806
            // BillDetailCount is the number of order items, which matches the one row per item
            // that AddOrderDetail inserts.
            db.AddInParam("BillDetailCount", index.orderItems.Count); // 明细总行数    20150806
            db.AddInParam("InvoiceID", null); //发票 id   Int null       20150806
            db.AddInParam("HandOverTime", null);// 交接时间 dateTime null        20150806
            db.AddInParam("invoice", "");  //发票  string   as’’     20150806
            db.AddInParam("JsFlag", "");  //结算标识 string  as ‘’   20150806
            db.AddInParam("BillID", 0);
            db.AddInParam("KeepBillID", 0);
            db.AddInParam("flag", 0);//（0：正常 3：历史数据） int 

            // DRec is passed only when a department is configured; otherwise the parameter is left
            // out of the call.
            if (!string.IsNullOrWhiteSpace(erpcfg.DTypeId))
            {   // 部门
                db.AddInParam("DRec", erpcfg.DTypeId);
            }
            db.AddInParam("VipCardID", 0);
            db.AddInParam("BTYPEAttorneyid", 0);  // 往来单位授权代表编号   20150806
            db.AddInParam("YS_Weway", "");	//计量方式        20150806
            db.AddInParam("YS_ADDR", "");	// 收货地址        20150806
            db.AddInParam("YS_DW", "");	// 承运商        20150806
            db.AddInParam("YS_Date", null);	// 送货到期日        20150806
            db.AddInParam("YS_WKFS", "");	// 物流方式        20150806
            db.AddInParam("YS_WKZT", "");	//物流状态        20150806
            db.AddInParam("YS_DHWD", "");	// YS_DHWD        20150806
            db.AddInParam("CGJLSinge", "");	//采购经理人     （我们应改采购为销售经理）    20150806
            db.AddInParam("ZGJLSinge", "");	//质管经理       （我们应改采购为销售经理）    20150806
            db.AddInParam("TSChecker", 0);	//送货员         20150806
            db.AddInParam("IPAddress", "");	//IP         20150806
            db.AddInParam("ComputerName", "");	//PC  名称         20150806
            db.AddInParam("LoginUserID", employeeNumber);	//当前登录用户     20150806
            db.AddInParam("Auditid", 0);	//审核人         20150806
            db.AddInParam("WTPosid", 0);	//委托销售员     20150806
            db.AddInParam("pricetype", 0);	//执行调价0   20150806
            db.AddInParam("costrate", 0);	//采购汇率       20150806
            db.AddInParam("JSBRec", erpcfg.BTypeId2);	//账户往来单位     20150806
            db.AddInParam("DealBlackJGM", 0);	// 是否处理假商品      20150806
            // The return parameter is added before ExecProc so that GetReturnValue can read the
            // procedure's result afterwards.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            return db.GetReturnValue<int>();
        }


        /// <summary>
        /// Returns an empty string on success, or a message naming the first item that fails. Items
        /// are handled in list order and the loop stops at the first failure. This method does not
        /// remove rows already written for earlier items.
        /// </summary>
        protected override string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index)
        {
            var billdate = index.createTime.ToDateTimeIfNull();
            List<OrderDetailResult> details = index.orderItems;
            // The storage relations, the product mapping and the stock helper are loaded once
            // before the loop and reused for every item.
            List<RaldalinStorageRelations> storageList = OrderImportUtil.GetKTypeList(db, cfg, details);
            RaldalinDal dal = new RaldalinDal();
            var data = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, index.orderItems);
            var productList = data.ptype.ToEntitiyList<QFPtypeInfo>();
            OrderDetailResult orderDetail;
            string taxRateStr;
            var shopID = cfg.shopID;
            var stockExpand = SyncFactory.GetStock(shopID.ToString());
            QueryGoodsBatchParam param ;
            GoodsBatchQuery batch = new GoodsBatchQuery();
            for (int i =0; i < details.Count; i++)
            {
                // Items are matched to ERP products by comparing EcShopSkuID with skuId. A missing
                // mapping and a mapping without a PtypeID give different messages.
                QFPtypeInfo ptypeInfo = productList.Find(x => x.EcShopSkuID == details[i].skuId);
                if (ptypeInfo == null)
                {
                    return $"商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                if (string.IsNullOrEmpty(ptypeInfo.PtypeID))
                { // 未在erp中查询到
                    return $"商品：【" + details[i].skuName + "】未在erp中查询到，请重新设置商品对应关系";
                }
                // The item's StorageId is resolved to a warehouse here, and that same value is
                // used for the batch lookup and as KRec.
                string orderItemKTypeId = OrderImportUtil.GetKType(cfg, erpcfg, storageList, details[i].StorageId);
                var prec = ptypeInfo.Prec.ToString();
                // 税率
                var loss = "0";

                // 将含税金额及税额变换为不含税的金额
                decimal strTaxprice;
                strTaxprice = 0;
                decimal strNottaxprice;
                strNottaxprice = 0;
                // 计算得到税金(按明细中的金额信息作为含税金额)
                decimal price = details[i].price.ToDecimalIfNull(0);  // 单位售价
                decimal total = details[i].total.ToDecimalIfNull(0);  // 合计售价

                // loss is fixed at "0", so only this branch runs. TaxPrice equals the item price
                // and TaxTotal equals the item total, unchanged, both as read above.
                if (ValidationHelper.IsNullOrEmpty(loss) || decimal.Parse(loss) == 0)
                {
                    strTaxprice = price;
                    strNottaxprice = total;
                }
                else
                {
                    // 若国家规定了固定税额 需要计算不含税价
                    strTaxprice = price / (1 + decimal.Parse(loss) / 100);  // 含税单价
                    strNottaxprice = total / (1 + decimal.Parse(loss) / 100); // 未含税金额
                }
                // The batch query gets the product's Prec as ptypeId, and the Stock queries bind
                // that value to PRec in GoodsStocks.
                param = new QueryGoodsBatchParam
                {
                    cfg = cfg,
                    ptypeId = ptypeInfo.Prec.ToString(),
                    ktypeId = orderItemKTypeId
                };
                batch = stockExpand.GetGoodsBatchInfo(db, param);
                // Without a batch, the cargo, cost and lot fields cannot be filled, so the whole
                // import stops with a message asking for stock.
                if (batch == null)
                    return $"商品：【" + details[i].skuName + "】未获取到库存批次信息请补足库存后在下载订单";

                string qty = details[i].qty;
                string unitId = "1";
                decimal unitRate = 1;
                // 计算商品对应的单位信息
                PtypeUnitAdpterResult UnitResult = GetPtypeUnit(db, cfg, ptypeInfo, details[i]);
                // When a unit mapping is found, the quantity and unit prices are restated in that
                // unit while total stays as it is. Example: price 5, Rate 12 and maxQty 2 give Qty
                // "2.00", SalePrice 60 and TaxPrice 60. A Rate of 0 is rejected before any
                // scaling. Without a mapping, unit "1", rate 1 and the item's own qty are used.
                if (UnitResult != null)
                {
                    if(UnitResult.Rate == 0)
                    {
                        return $"商品：【" + details[i].skuName + "】的单位换算关系为0";
                    }
                    qty = UnitResult.maxQty.ToString("0.00");
                    unitId = UnitResult.unitId;
                    unitRate = UnitResult.Rate;
                    strTaxprice *= unitRate;
                    price *= unitRate;
                }
                db.AddInParam("BillID", indexId);
                db.AddInParam("KRec", orderItemKTypeId);   // 仓库
                // GRec is the batch's CargoId converted to an int.
                db.AddInParam("GRec", batch.CargoId.ToInt32IfNullOrEmpty());   // 仓位ID
                db.AddInParam("PRec", ptypeInfo.Prec);   // 商品ID (条码SKU)
                db.AddInParam("Qty", qty);             // 商品数量
                db.AddInParam("AssQty", qty); // 折换数量
                db.AddInParam("SalePrice", price);     // 售价（未税）折换单价
                db.AddInParam("AssSalePrice", price);
                db.AddInParam("discount", "100");   // 折扣率（100.00）
                db.AddInParam("DiscountPrice", price); // 折扣售价（未税）
                db.AddInParam("AssDiscountPrice", price);
                db.AddInParam("total", total);   // 合计（未税）

                db.AddInParam("tax", loss);  // 税率
                db.AddInParam("TaxPrice", strTaxprice);   // 不含税售价 若没有传递过来的  需要计算
                db.AddInParam("AssTaxPrice", strTaxprice);   // 售价，折换单价 若没有传递过来的  需要计算

                db.AddInParam("CostPrice", batch.price);  //  成本价
                db.AddInParam("TaxTotal", strNottaxprice);  // 合计（含税）

                db.AddInParam("jobnumber", batch.JobNumber);    // 生产批号
                db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(batch.OutFactoryDate) ? null : batch.OutFactoryDate); //生产日期
                db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(batch.UsefulEndDate) ? null : batch.UsefulEndDate);  // 有效期/失效日期
                db.AddInParam("JobCode", (string.IsNullOrWhiteSpace(batch.JobCode) ? "" : batch.JobCode));  // 生产序列号
                
                db.AddInParam("GermJobNumber", (string.IsNullOrWhiteSpace(batch.GermJobNumber) ? "" : batch.GermJobNumber));   // 发芽批号
                db.AddInParam("CheckReportNo", (string.IsNullOrWhiteSpace(batch.CheckReportNo) ? "" : batch.CheckReportNo));   // 检验报告书号   
                // An empty GoodsOrderID becomes 0; a non-numeric value makes Convert.ToInt32
                // throw.
                var goodorderId = string.IsNullOrEmpty(batch.GoodsOrderID) ? 0 : Convert.ToInt32(batch.GoodsOrderID);
                db.AddInParam("ProviderId", goodorderId);     // 供应商Code
                db.AddInParam("PtypeSource", 0); // 商品来源类型(WMS） add at 2015/10/10
                db.AddInParam("comment", "");   // 备注
                db.AddInParam("Eligible", "合格");//质检标准, 下载和出入库单按2015.1.20此接口修改

                db.AddInParam("unit", unitId);  //查询条码所属的商品的单位信息
                db.AddInParam("UnitRate", unitRate);//单位系数
                db.AddInParam("retailprice", 0); // 屏蔽批发价
                // ord is 1-based, so the first item gets 1.
                db.AddInParam("ord", i + 1);     // 序号
                
                db.AddInParam("BackQty", 0);     // 待退数量

                // StockUniqueId reuses the batch's GoodsBatchID and falls back to a new GUID when
                // the batch has none.
                var stockUnitid=string.IsNullOrEmpty(batch.GoodsBatchID) ? Guid.NewGuid().ToString() : batch.GoodsBatchID;
                db.AddInParam("StockUniqueId", stockUnitid);
                db.AddInParam("SaleETypeID", 0);    // 单件提成员工ID      20150806
                db.AddInParam("PriceType", details[i].productType);  // 特价商品(SalePrice售价）      20150806
                db.AddInParam("invocetotal", 0);   // 合计（票折后）      20150806
                db.AddInParam("PromotionID", 0);     // 促销单明细ID(promotionbillDetailid)      20150806
                db.AddInParam("PromotionBillCode", "");    // 促销单号(promotionbillCode)      20150806
                db.AddInParam("PromotionComment", "");    // 促销备注注      20150806
                db.AddInParam("PromotionBillID", 0);     // 促销单ID（PromotionBillID）      20150806
                db.AddInParam("BackReason", "");    //整单退货原因      20150806
                db.AddInParam("OLDBILLCODE", "");    // 原销售单号      20150806
                db.AddInParam("SNTEXT", "");    // 是否上传原因      20150806
                db.AddInParam("JGMQty", 0);    // 假商品数量      20150806
                db.AddReturnParam();
                db.ExecProc("GP_InsertSaleBill");
                int returnVal = db.GetReturnValue<int>();
                // A negative return from the procedure counts as failure for this item and ends
                // the import with the item's name.
                if(returnVal < 0)
                {
                    return "导入订单明细失败【"+details[i].skuName+"】";
                }
            }
            // An empty string tells the caller that every item was inserted.
            return "";
        }
    }
}
