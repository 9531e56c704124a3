/*
 * Writes a purchase bill into the ERP database as one header row in BillIndex plus one BuyBill
 * detail row per purchased item, and inherits everything else from the V97 purchase class.
 * addBuyIndex settles the bill code, stops early if a bill with that code and type already exists,
 * and otherwise inserts the header and returns the new identity together with the code.
 * addBuyDetail takes that identity as indexId and stores it in each detail row's BillNumberId. For
 * each item it resolves the ERP product and unit, gets the amounts from IxsaVanBuyTaxHelper, and
 * executes detailSql once. Every statement is built by adding parameters to the shared db object
 * and then executing it.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALINClientResult = RALDALIN.Client.Model.RALDALINClientResult;
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
    public class Buy : V97.Buy
    {

        /// <summary>
        /// Inserts the bill header and returns its identity in erpBillId and its code in erpBillNo.
        /// When the code is already in use, it returns "-1" in erpBillId and leaves erpBillNo
        /// unset.
        /// </summary>
        public override RALDALINClientResult.AddErpBuyBillResult addBuyIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index, string ErpOrderNo = "")
        {
            RALDALINClientResult.AddErpBuyBillResult result = new RALDALINClientResult.AddErpBuyBillResult();
            // A caller-supplied ErpOrderNo is used as the bill code as-is. Only an empty or null
            // value falls back to a number built from the buy ID and the shop ID.
            string BillCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                BillCode = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);
            }
            // Looks up the code for this bill type, so importing the same purchase again does not
            // create a second header. Callers must treat "-1" as the signal that the bill already
            // exists.
            var buyBill = new Base.Order().ExistsBill(db, BillCode, buyBillType);
            if ((buyBill != null) && (buyBill.Rows.Count > 0))
            {
                result.erpBillId = "-1";
                return result;
            }

            // Besides the bound parameters, the header gets the fixed values alertday = 9999 and
            // Rate = 1.
            string sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney )
                        VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                  @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID, @ifcheck,
                                  @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3, @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType,
                                  9999, @atypeid, @draft, @CID, @DealBTypeID, @Ntotalmoney, @atypeid1, 1,@preferencemoney,@NPreferenceMoney,@ntotalinmoney )";
            // Running the SELECT in the same batch as the INSERT makes ExecSQLReturnObj return the
            // identity generated for the new header row.
            sql += "select @@IDENTITY;";
            // Reads the accounting period from the database on every call, rather than caching it.
            string period = new Base.Order().GetPeriod(db);
            string explain = "";
            // Combines the supplier name and the memo into one comment, each behind a fixed
            // Chinese label.
            string Comment = "供应商信息：" + index.ownerName + "  备注：" + index.memo;
            // Resolves an account from the settlement type and the bill type. It is stored in
            // atypeid1, while atypeid itself is bound to an empty string.
            string Atypeid = new Base.Order().GetAtypeid(db, erpcfg.STypeId, buyBillType);
            string WPtypeId = erpcfg.CargoID;

            db.AddInParam("totalinmoney", 0);//入库总金额,本币
            db.AddInParam("ntotalinmoney", 0);//入库总金额,原币
            db.AddInParam("atypeid", "");//现金科目id（atypeid必须为启用的末级现金账户科目），为了金额balance=0 多币种支出
            db.AddInParam("BillCode", BillCode);
            // BillDate holds only today's date as text, while checkTime gets the full current date
            // and time.
            db.AddInParam("BillDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", buyBillType);
            db.AddInParam("Explain", explain);
            db.AddInParam("Comment", Comment);
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            // The checker is the same configured employee as EtypeId.
            db.AddInParam("Checke", erpcfg.ETypeId);
            db.AddInParam("Period", period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            // The header is inserted as a draft.
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", index.tax); //invdate-tax
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");
            // The taxed total fills both totalmoney and Ntotalmoney, and cutOffMoney fills both
            // preference fields. Both currency columns therefore always get identical amounts.
            db.AddInParam("totalmoney", index.taxedMoney); //InvDate-ModAmt
            db.AddInParam("preferencemoney", index.cutOffMoney);//InvDate-cutOffmoney
            db.AddInParam("NPreferenceMoney", index.cutOffMoney);//InvDate-cutOffmoney
            // Adds up the item quantities, with 0 as the fallback passed to ToDecimalIfNull. For
            // example, quantities 2, null and 3 give a total of 5. Throws if buyItems is null.
            db.AddInParam("totalqty", index.buyItems.Sum(x => x.qty.ToDecimalIfNull(0))); //InvDate-#
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            // Puts the bill code into the audit explanation as well.
            db.AddInParam("Audit_explain", BillCode);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);//ytypeid 对应的往来单位
            db.AddInParam("atypeid1", Atypeid); //InvDate-AcctName
            db.AddInParam("Ntotalmoney", index.taxedMoney); //InvDate-ModAmt
            object buyIndexId = db.ExecSQLReturnObj(sql);
            // Converts the identity object through ToInt32IfNull before turning it into the string
            // id.
            result.erpBillId = buyIndexId.ToInt32IfNull().ToString();
            result.erpBillNo = BillCode;
            return result;
        }

        /// <summary>
        /// The parameterised INSERT for one BuyBill detail row. Because it is overridable, later
        /// versions can change the column list. addBuyDetail must then bind every parameter it
        /// names.
        /// </summary>
        public override string detailSql
        {
            get
            {
                return @"INSERT  INTO BuyBill ( BillNumberId,PtypeId,Qty,SalePrice,discount,DiscountPrice,jobnumber,
                                               total,OutFactoryDate,TaxPrice,TaxTotal,comment,TeamNo1,TeamNo,orderid,
                                               IsUnit2,Serial,InputCostPrice,GoodsOrder,BackQty,GoodsNumber,ProduceDate,ValidDate,
                                               GoodsBTypeID,CompleteQTY,GoodsCostPrice,GoodsCostTotal,HandZeroCost,SaleTotal,Tax,KTypeID,Stypeid,
                                               FromBillNumberID,FromBillID,ShareFee,TaxMoney,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,
                                               NTaxMoney,UnitID,NUnitID,NQty,UnitRate,
                                               MUnitID,MQty,MUnitRate,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,CargoID,ItemID,
                                               IsCombined,entryCode,InvoiceQty,InvoiceMoney,NInvoiceMoney,IsGift,ShowOrder,LendBillNumberID,LendBillID,CompleteTotal,
                                               NCompleteTotal,AskBillNumberID,AskBillID
                                               )
                                      VALUES (@BillNumberId,@PtypeId,@Qty,@SalePrice,@discount,@DiscountPrice,@jobnumber,
                                               @total,@OutFactoryDate,@TaxPrice,@TaxTotal,@comment,@TeamNo1,@TeamNo,@orderid,
                                               @IsUnit2,@Serial,@InputCostPrice,@GoodsOrder,@BackQty,@GoodsNumber,@ProduceDate,@ValidDate,
                                               @GoodsBTypeID,@CompleteQTY,@GoodsCostPrice,@GoodsCostTotal,@HandZeroCost,@SaleTotal,@Tax,@KTypeID,@Stypeid,
                                               @FromBillNumberID,@FromBillID,@ShareFee,@TaxMoney,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,
                                               @NTaxMoney,@UnitID,@NUnitID,@NQty,@UnitRate,
                                               @MUnitID,@MQty,@MUnitRate,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@CargoID,@ItemID,
                                               @IsCombined,@entryCode,@InvoiceQty,@InvoiceMoney,@NInvoiceMoney,@IsGift,@ShowOrder,@LendBillNumberID,@LendBillID,@CompleteTotal,
                                               @NCompleteTotal,@AskBillNumberID,@AskBillID
                                               )";
            }
        }

        /// <summary>
        /// Inserts one detail row per item under header indexId. Returns an empty string on
        /// success, or a Chinese message naming the first item that failed. Rows inserted before a
        /// failure are not removed by this method.
        /// </summary>
        public override string addBuyDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, System.Collections.Generic.List<buyItemResult> details, DateTime BillDate)
        {

            int shopId = cfg.shopID;
            // Fetches product data for every SKU in a single query. The ptype table maps shop SKUs
            // to ERP products, and the Ext1 table holds the product units used further down.
            PtypeQuery ptypeData = SyncFactory.GetProduct(shopId.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var ptypeList = ptypeData.ptype.ToEntitiyList<global::RALDALIN.Client.Model.PtypeInfo>();

            for (int i = 0; i < details.Count; i++)
            {
                // Reads the property on every item, so an override of detailSql applies to each
                // row.
                var ExecSql = detailSql;

                // Matches on the shop SKU ID and takes the first mapped product. A SKU with no
                // mapping stops the whole import with a message.
                PtypeInfo ptypeInfo = ptypeList.Find(x => x.EcShopSkuID == details[i].skuId);
                if (ptypeInfo == null)
                {
                    return $"商品：【{details[i].skuName}】未设置商品对应关系";
                }
                string ptypeId = ptypeInfo.PtypeID;
                // A mapping without an ERP product ID counts as not found in the ERP.
                if (string.IsNullOrEmpty(ptypeId))
                {
                    return $"商品：【{details[i].skuName}】未在erp中查询到";
                }
                // Selects the unit rows for this product by embedding ptypeId in the filter
                // expression. The helper then uses the chosen unit ID.
                var rows = ptypeData.Ext1.FilterDataTable("ptypeid='" + ptypeId + "'");
                string PtypeUnitID = new Base.Order().GetCurrentPtypeUnitID(rows);
                // The helper derives this line's quantity, prices, discount, tax and the
                // second-unit values. Every amount bound below comes from it.
                var erpHelper = new IxsaVanBuyTaxHelper(details[i], ptypeData, ptypeInfo, cfg, PtypeUnitID);

                // Rejects a unit rate of 0 before any parameter is bound.
                if (erpHelper.unitRate == 0)
                {
                    return $"商品：【{details[i].skuName}】的单位换算关系为0";
                }
                // The M-prefixed columns carry the quantity and rate in the unit the helper
                // picked.
                db.AddInParam("MUnitID", erpHelper.MUnitID);
                db.AddInParam("MQty", erpHelper.MQty);
                db.AddInParam("MUnitRate", erpHelper.unitRate);

                db.AddInParam("BillNumberId", indexId);
                db.AddInParam("PtypeId", ptypeId);
                db.AddInParam("qty", erpHelper.qty);
                db.AddInParam("SalePrice", erpHelper.Price);
                db.AddInParam("discount", erpHelper.disCount);
                db.AddInParam("DiscountPrice", erpHelper.disPrice);
                db.AddInParam("jobnumber", "");
                db.AddInParam("total", erpHelper.disMoney);
                // The bill date passed in by the caller is used as the out-of-factory date.
                db.AddInParam("OutFactoryDate", BillDate);
                db.AddInParam("TaxPrice", erpHelper.TaxedPrice);
                db.AddInParam("TaxTotal", erpHelper.TaxedMoney);
                db.AddInParam("comment", "");
                // Binds null rather than an empty string for both team numbers.
                db.AddInParam("TeamNo1", null);
                db.AddInParam("TeamNo", null);
                db.AddInParam("orderid", "-1");
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("Serial", "");
                db.AddInParam("InputCostPrice", "0");
                db.AddInParam("GoodsOrder", "-1");
                db.AddInParam("BackQty", 0);
                db.AddInParam("GoodsNumber", "");
                db.AddInParam("ProduceDate", "");
                db.AddInParam("ValidDate", "");
                db.AddInParam("GoodsBTypeID", "");
                db.AddInParam("CompleteQTY", "0");
                // The goods cost price is the discounted price, while GoodsCostTotal is left at
                // "0".
                db.AddInParam("GoodsCostPrice", erpHelper.disPrice);
                db.AddInParam("GoodsCostTotal", "0");
                db.AddInParam("HandZeroCost", "1");

                db.AddInParam("SaleTotal", erpHelper.Money);
                db.AddInParam("Tax", erpHelper.tax);
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("FromBillNumberID", "0");
                db.AddInParam("FromBillID", "0");
                db.AddInParam("ShareFee", "0");

                db.AddInParam("TaxMoney", erpHelper.TaxMoney);
                // The N-prefixed original-currency columns repeat the same price, discount and tax
                // values as their unprefixed counterparts.
                db.AddInParam("NSalePrice", erpHelper.Price);
                db.AddInParam("NSaleTotal", erpHelper.Money);
                db.AddInParam("NDiscountPrice", erpHelper.disPrice);
                db.AddInParam("NTotal", erpHelper.disMoney);
                db.AddInParam("NTaxPrice", erpHelper.TaxedPrice);
                db.AddInParam("NTaxTotal", erpHelper.TaxedMoney);
                db.AddInParam("NTaxMoney", erpHelper.TaxMoney);
                // UnitID gets the helper's base unit, while NUnitID, NQty and UnitRate stay "0".
                // The unit conversion is recorded only in the M-prefixed columns.
                db.AddInParam("UnitID", erpHelper.baseUnitId);
                db.AddInParam("NUnitID", "0");
                db.AddInParam("NQty", "0");
                db.AddInParam("UnitRate", "0");
                // The current M prices repeat the M prices.
                db.AddInParam("MSalePrice", erpHelper.MPrice);
                db.AddInParam("MDiscountPrice", erpHelper.MdisPrice);
                db.AddInParam("MTaxPrice", erpHelper.MTaxedPrice);
                db.AddInParam("CurMSalePrice", erpHelper.MPrice);
                db.AddInParam("CurMDiscountPrice", erpHelper.MdisPrice);
                db.AddInParam("CurMTaxPrice", erpHelper.MTaxedPrice);

                // Every line is assigned to the configured CargoID.
                db.AddInParam("CargoID", erpcfg.CargoID);
                db.AddInParam("ItemID", "0");
                db.AddInParam("IsCombined", "0");
                db.AddInParam("entryCode", "");
                db.AddInParam("InvoiceQty", "0");
                db.AddInParam("InvoiceMoney", "0");
                db.AddInParam("NInvoiceMoney", "0");
                db.AddInParam("IsGift", "0");
                db.AddInParam("ShowOrder", "1");
                db.AddInParam("LendBillNumberID", "0");
                db.AddInParam("LendBillID", "0");
                db.AddInParam("CompleteTotal", "0");
                db.AddInParam("NCompleteTotal", "0");
                db.AddInParam("AskBillNumberID", "0");
                db.AddInParam("AskBillID", "0");

                // A failed insert stops the loop, so the items after it are never written.
                if (!db.ExecSQL(ExecSql))
                {
                    return "导入采购单明细失败【" + details[i].skuName + "】";
                }
            }

            // An empty string tells the caller that every item was inserted.
            return "";
        }

    }
}
