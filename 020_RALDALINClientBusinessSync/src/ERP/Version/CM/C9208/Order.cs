/*
 * Writes a shop order into the ERP database as one DlyNdx header row plus BakDly detail rows,
 * overriding the inherited CMSQIIV208.Order steps. addOrderIndex checks for an existing bill with
 * the same number and bill type, inserts the header, and returns its identity. addOrderDetail and
 * addOrderDetailDlyFee write their indexId into BakDly.vchcode, so their rows link to a header
 * only when given that identity. Both detail methods run the same detailSql insert and bind each
 * of its parameters for every row. They return an empty string on success and a message on the
 * first failure.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9208
{
    public class Order : CMSQIIV208.Order
    {

        /// <summary>
        /// Returns the new DlyNdx identity, -1 when a bill with this number and bill type already
        /// exists, or 0 when the identity query yields nothing convertible (0 is the fallback
        /// passed to ToInt32IfNull).
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, String ErpOrderNo = "")
        {
            // A caller-supplied ERP number takes precedence. Only a null or empty value makes the
            // method build one from the order ID and shop ID.
            var orderNo = ErpOrderNo;
            if (string.IsNullOrEmpty(orderNo))
            {
                orderNo = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);//获取订单编号
            }
            // The duplicate check runs before any parameter is bound. The -1 return therefore
            // leaves nothing half-added on db.
            DataTable dt = ExistsBill(db, orderNo, billtype);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }
            string sql = @"INSERT INTO [DlyNdx] 
	                                                                 (	 
	                                                                 [Date],
	                                                                 [number],
	                                                                 [VchType],
	                                                                 [summary], 
	                                                                 [btypeid],
	                                                                 [etypeid],
	                                                                 [ktypeid],
	                                                                 [ktypeid2],
	                                                                 [ifcheck],
	                                                                 [period],
	                                                                 [inputno],
	                                                                 [draft],
	                                                                 [redword],
                                                                     [redold],
	                                                                 [GatheringDate],
	                                                                 [projectid],
	                                                                 [ETypeID2],
	                                                                 [sourcevchcode],
	                                                                 [sourcevchtype],
	                                                                 [BillTotal],
	                                                                 [Total],
	                                                                 [Acc],
	                                                                 [UserDefined01],
	                                                                 [UserDefined02],
        															 [UserDefined03],
	                                                                 [AuditLeveal],
	                                                                 [BTypeID2],
                                                                     [DifAtype],
                                                                     [settlebtypeid],
                                                                     [ParVchtype],
                                                                     userDefined09,UserDefined10,compact,
                                                                     UserDefined06,UserDefined07
                                                                ) 
 
                                                                VALUES 
	                                                                (	 
	                                                                  @Date,
	                                                                 @number,
	                                                                 @VchType,
	                                                                 @summary,
        														   
	                                                                 @btypeid,
	                                                                 @etypeid,
	                                                                 @ktypeid,
	                                                                 @ktypeid2,
	                                                                 @ifcheck,
        														  
	                                                                 @Period,
        														  
	                                                                 @inputno,
	                                                                 @draft,
	                                                                 @redword,@redold,
        															  
	                                                                 @GatheringDate,
	                                                                 @projectid, @ETypeID2,
        															 
        															 
	                                                                 @SourceVchcode,
	                                                                 @SourceVchtype,
	                                                                 @BillTotal,
	                                                                 @Total,
	                                                                 @Acc,
	                                                                 @UserDefined01,
	                                                                 @UserDefined02,
	                                                                 @UserDefined03,
	                                                                 @AuditLeveal,
	                                                                 @BTypeID2,
                                                                     @DifAtype,
                                                                     @settlebtypeid,
                                                                     @ParVchtype,
                                                                     @userDefined09,@UserDefined10,@compact,
                                                                     @UserDefined06,@UserDefined07
                                                                );";
            // Appended to the same batch so the one ExecSQLReturnObj call both inserts the row and
            // returns the generated key.
            sql += "select @@IDENTITY;";
            string period = getPeriod();
            period = DateTime.Now.ToString("yyyyMM");

            // Both calls receive the same 255 limit, which bounds the text written to summary.
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            
            comment = OrderImportUtil.SubOrderCommentLength(comment, 255);  //截取订单备注

            // A missing createTime falls back to the current time. The yyyy-MM-dd format drops the
            // time of day.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", orderNo);
            db.AddInParam("VchType", billtype);
            db.AddInParam("Summary", comment);

            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Period", period);
            db.AddInParam("inputno", erpcfg.EtypeInfo?.EFullName);
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("RedOld", "F");

            decimal cDisCount = index.pmtFee.ToDecimalIfNull(0) + index.couponFaceValue.ToDecimalIfNull(0);
            decimal Total = index.finalFee.ToDecimalIfNull(0) + cDisCount;
            db.AddInParam("Total", Total);//优惠金额用整单折扣计算出来的优惠金额加上使用的优惠券的面值

            // Only a strictly positive discount sets the ifcheck and DifAtype values in this
            // branch. Zero or a negative sum takes the else branch, which writes an empty ifcheck
            // and "0".
            if (cDisCount > 0)
            {
                db.AddInParam("ifcheck", "0000400006");//付款标记为整单折扣
                db.AddInParam("DifAtype", "25");
            }
            else
            {
                db.AddInParam("ifcheck", "");
                db.AddInParam("DifAtype", "0");
            }

            db.AddInParam("GatheringDate", "");

            db.AddInParam("Projectid", "");
            db.AddInParam("ETypeID2", "");

            db.AddInParam("SourceVchcode", 0);
            db.AddInParam("SourceVchtype", 0);
            // BillTotal receives finalFee as it comes from the order, not the decimal-converted
            // value used for Total.
            db.AddInParam("BillTotal", index.finalFee);

            db.AddInParam("UserDefined01", index.dlyCorpName);
            db.AddInParam("UserDefined02", "");
            // UserDefined03 repeats the bill number, so the shop-side number is stored twice on
            // the header.
            db.AddInParam("UserDefined03", orderNo);
            db.AddInParam("AuditLeveal", 0);
            db.AddInParam("BTypeID2", "");

            db.AddInParam("Acc", 1);

            db.AddInParam("settlebtypeid", erpcfg.BTypeId2);
            db.AddInParam("ParVchtype", billtype);
            db.AddInParam("userDefined09", "人民币");
            db.AddInParam("UserDefined10", "1");
            db.AddInParam("compact", "0;0");
            // --直接截取
            var strAddr = "收货地址：" + index.addAddr;
            var strPayName = "支付方式：" + index.payName;
            db.AddInParam("UserDefined06", strAddr.Length > 50 ? strAddr.Substring(0, 50) : strAddr);
            // Unlike UserDefined06, the payment string is written without any length cap.
            db.AddInParam("UserDefined07", strPayName);
            // The identity comes back as an object from the trailing select. A null or non-numeric
            // result becomes 0.
            object obj = db.ExecSQLReturnObj(sql);
            return obj.ToInt32IfNull(0);

        }

        public override string detailSql
        {
            get { return @"insert into BakDly
                              (vchcode,atypeid,btypeid,etypeid,ktypeid,
                               ptypeId, Qty,discount,DiscountPrice,Discounttotal,
                               CostTotal,CostPrice,Blockno, goodsno,Price,total,
                               TaxPrice,TaxTotal,Comment,date,usedtype,period,
                               Tax_total,tax,vchtype,Projectid,Costmode,Redword,unit,DetailSign,
                                FreeDom01,FreeDom02,FreeDom03,FreeDom04,FreeDom05,FreeDom06,FreeDom07
                              )values(
                               @vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,
                               @ptypeId,@Qty,@discount,@DiscountPrice,@Discounttotal,
                               @CostTotal,@CostPrice,@Blockno,@goodsno,@Price,@total,
                               @TaxPrice,@TaxTotal,@Comment,@date,@usedtype,@period,
                               @Tax_total,@tax,@vchtype,@Projectid,@Costmode,@Redword,@unit,@DetailSign,
                               @FreeDom01,@FreeDom02,@FreeDom03,@FreeDom04,@FreeDom05,@FreeDom06,@FreeDom07)"; }
        }
        /// <summary>
        /// Inserts one BakDly row per detail, in list order. It stops at the first unmapped product
        /// or failed insert and returns a message naming that item. Rows already inserted earlier
        /// in the loop are not removed here. An empty list inserts nothing and returns "".
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details,
            DateTime BillDate)
        {
            string sql = detailSql;
            // The warehouse list and product mappings are loaded once for all details. Each line
            // is then matched in memory rather than queried per line.
            List<RaldalinStorageRelations> ktypeList = OrderImportUtil.GetKTypeList(db, cfg, details);

            List<RaldalinProductRelations> productList = SyncFactory.GetProduct(cfg.shopID.ToString())
                .GetProductByEcshopSkuIds(db, cfg.shopID, details)
                .ptype.ToEntitiyList<RaldalinProductRelations>();
            PtypeInfo productInfo = null;
            for (int i = 0; i < details.Count; i++)
            {
                // The match compares the mapped SKU ID's string form exactly with skuId. A SKU
                // with no mapping row, or a mapping with an empty ERPType, aborts the whole import
                // at that line.
                RaldalinProductRelations productRelations = productList.Find((RaldalinProductRelations x) => x.EcShopSkuID.ToString() == details[i].skuId);
                if (productRelations == null || string.IsNullOrEmpty(productRelations.ERPType))
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                // The unit ID depends on the line's maxUnit and maxUnitRate, with a missing rate
                // treated as 0.
                int unitID = GetUnitID(cfg, productRelations, details[i].maxUnit, details[i].maxUnitRate.ToDecimalIfNull(0));
                // One PtypeInfo is created on the first line that needs tax and reused, with its
                // tax overwritten for each product. When OrderTaxType is 0 or less it stays null,
                // and the helper receives null.
                if (cfg.OrderTaxType > 0 && productInfo == null)
                {
                    productInfo = new PtypeInfo();
                }
                if (cfg.OrderTaxType > 0)
                {
                    productInfo.tax = GetOrderTax(db, productRelations.ERPType);
                }
                // Any unit other than 1 counts as the small unit for the tax and price
                // calculation.
                bool isSmallUnit = !(unitID == 1);
                OrderTaxHelper orderTaxHelper = new OrderTaxHelper(details[i], productInfo, cfg.OrderTaxType, isSmallUnit);
                // The helper's tax rate is written to the tax column as a string. All other money
                // columns below come from the same helper instance, so they stay consistent for
                // this line.
                string str = orderTaxHelper.tax.ToString();
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                // The warehouse is chosen per line from the config, the product mapping, the
                // loaded warehouse list and the detail itself, not taken from erpcfg.KTypeId as
                // the header does.
                var matchWarehouse = CMOrderImportUtil.GetMatchWarehouse(cfg, erpcfg, productRelations, ktypeList,details[i]);
                db.AddInParam("ktypeid", matchWarehouse);
                db.AddInParam("ptypeId", productRelations.ERPType);
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", orderTaxHelper.disCount);
                db.AddInParam("DiscountPrice", orderTaxHelper.disPrice);
                db.AddInParam("Discounttotal", orderTaxHelper.disMoney);
                db.AddInParam("CostTotal", orderTaxHelper.Money);
                db.AddInParam("CostPrice", orderTaxHelper.Price);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", orderTaxHelper.Price);
                db.AddInParam("total", orderTaxHelper.Money);
                db.AddInParam("tax", str);
                db.AddInParam("TaxPrice", orderTaxHelper.TaxedPrice);
                db.AddInParam("TaxTotal", orderTaxHelper.TaxMoney);
                db.AddInParam("Tax_total", orderTaxHelper.TaxedMoney);
                db.AddInParam("Comment", details[i].buyerMemo);
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                // Detail rows take their period from getPeriod(), the inherited helper.
                db.AddInParam("period", getPeriod());
                db.AddInParam("vchtype", billtype);
                db.AddInParam("Projectid", "00001");
                db.AddInParam("Costmode", 0);
                db.AddInParam("Redword", "F");
                db.AddInParam("unit", unitID);
                // Only a productType that converts to 1 gives DetailSign 1. Null or any other
                // value gives 0.
                db.AddInParam("DetailSign", (details[i].productType.ToInt32IfNull(0) == 1) ? 1 : 0);
                // FreeDom01 to FreeDom07 repeat, as strings and in order, Price, Money, disPrice,
                // disMoney, TaxedPrice, TaxMoney and TaxedMoney.
                db.AddInParam("FreeDom01", orderTaxHelper.Price.ToString());
                db.AddInParam("FreeDom02", orderTaxHelper.Money.ToString());
                db.AddInParam("FreeDom03", orderTaxHelper.disPrice.ToString());
                db.AddInParam("FreeDom04", orderTaxHelper.disMoney.ToString());
                db.AddInParam("FreeDom05", orderTaxHelper.TaxedPrice.ToString());
                db.AddInParam("FreeDom06", orderTaxHelper.TaxMoney.ToString());
                db.AddInParam("FreeDom07", orderTaxHelper.TaxedMoney.ToString());

                // A false result from ExecSQL ends the loop. Later details are not attempted.
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }
        /// <summary>
        /// Adds the delivery fee as one extra BakDly row under the same header. It returns "" both
        /// when it inserts successfully and when it skips, so a skip is not reported as an error.
        /// </summary>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            // The row is written only when extended config exists, dlyFeePrec is non-empty, and
            // the fee converts to a value above 0. A missing fee converts to 0 and is skipped.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }
            db.AddInParam("vchcode", indexId);
            // Unlike product lines, the fee row uses a fixed atypeid, the configured warehouse
            // erpcfg.KTypeId, and the configured fee product erpcfg.DlyFeePTypeId.
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ptypeId", erpcfg.DlyFeePTypeId);
            // The fee is one unit at discount 1, so every price and total equals the fee. For
            // example, dlyFee 8 gives Price, total, DiscountPrice, CostPrice and Tax_total all 8.
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("DiscountPrice", dlyFee);
            db.AddInParam("Discounttotal", dlyFee);
            db.AddInParam("CostTotal", dlyFee);
            db.AddInParam("CostPrice", dlyFee);
            db.AddInParam("Blockno", "");
            db.AddInParam("goodsno", 0);
            db.AddInParam("Price", dlyFee);
            db.AddInParam("total", dlyFee);
            decimal TaxPrice;
            TaxPrice = 0;
            decimal TaxTotal;
            TaxTotal = 0;
            decimal Tax_total;
            Tax_total = 0;
            string tax = "0";
            // The fee row carries no tax. The taxed price and total equal the fee, while the tax
            // amount stays 0.
            TaxPrice = dlyFee;
            TaxTotal = 0;
            Tax_total = dlyFee;
            db.AddInParam("tax", tax);
            db.AddInParam("TaxPrice", TaxPrice);
            db.AddInParam("TaxTotal", TaxTotal);
            db.AddInParam("Tax_total", Tax_total);
            db.AddInParam("Comment", "");
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", getPeriod());
            db.AddInParam("vchtype", billtype);
            db.AddInParam("Projectid", "00001");
            db.AddInParam("Costmode", 0);
            db.AddInParam("Redword", "F");
            db.AddInParam("unit", 1);
            db.AddInParam("DetailSign", 0);
            // The FreeDom strings here are built from the local tax values, with FreeDom06 fixed
            // to "0".
            db.AddInParam("FreeDom01", TaxPrice.ToString());
            db.AddInParam("FreeDom02", TaxTotal.ToString());
            db.AddInParam("FreeDom03", TaxPrice.ToString());
            db.AddInParam("FreeDom04", TaxTotal.ToString());
            db.AddInParam("FreeDom05", TaxPrice.ToString());
            db.AddInParam("FreeDom06", "0");
            db.AddInParam("FreeDom07", TaxTotal.ToString());
            // detailSql is read again here, giving the same insert text as the product lines.
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }
    }
}
