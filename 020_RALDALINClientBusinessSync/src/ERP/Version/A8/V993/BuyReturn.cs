/*
 * Imports purchase-return bills into the ERP database, one transaction per bill. ImportBuyReturn
 * walks the list and tallies each AddErpBuyReturn outcome. AddErpBuyReturn opens the shop's
 * database and resolves the ERP settings. It then writes the header with addBuyReturnIndex, writes
 * one row per item with addBuyReturnDetail, runs the draft quantity procedure through QtyCalc,
 * records a relation row, and only then commits. Every statement's parameters are added to the
 * same IDataBase object just before its SQL runs, so callers must keep this order on one db.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extends;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// Purchase-return importer built on IBuyReturn; it overrides the batch entry point and exposes
    /// virtual steps that can be replaced one at a time.
    /// </summary>
    public class BuyReturn : Interface.IBuyReturn
    {
        /// <summary>
        /// Bill type written into the header and used in the duplicate check; QtyCalc receives the
        /// same value as a literal "6".
        /// </summary>
        public const string billType = "6";

        /// <summary>
        /// Returns success, exist and fail counts for the batch; a null or empty list returns a
        /// result with both success and fail counts set to zero and no database work.
        /// </summary>
        public override ImportOrderResult ImportBuyReturn(RaldalinConfig cfg, int JobbatchId, List<BuyReturnIndexResult> bills)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (bills == null || bills.Count == 0)
            {
                return result;
            }
            AddErpBuyReturnResult addResult;
            for (int i = 0; i < bills.Count; i++)
            {
                addResult = AddErpBuyReturn(cfg, JobbatchId, bills[i]);
                // Code 1 counts as imported and 2 as already in the ERP; any other value counts as
                // a failure, including failure paths in AddErpBuyReturn that never assign a code.
                switch (addResult.code)
                {
                    case 1:
                        result.successCount++;
                        break;
                    case 2:
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }
                // 订单导入后单据状态处理
                callEvent(cfg, bills[i], addResult.success);
            }

            return result;
        }

        /// <summary>
        /// ERP检查退货订单是否存在接口
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billNo"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual System.Data.DataTable ExistsBill(IDataBase db, string billNo, string billType)
        {
            // The number is trimmed and matched against BillCode, explain or UF5, so a bill stored
            // under any of those columns counts as present; a null billNo throws before any query
            // runs.
            db.AddInParam("billcode", billNo.Trim());
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select billcode,BillNumberId,etypeId from BillIndex where (BillCode=@billcode or explain=@billcode or UF5=@billcode) and BillType=@BillType");
        }

        /// <summary>
        /// ERP 分销采购退货订单导入
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="bill"></param>
        /// <returns></returns>
        public virtual AddErpBuyReturnResult AddErpBuyReturn(RaldalinConfig cfg, int JobbatchId, BuyReturnIndexResult bill)
        {
            AddErpBuyReturnResult result = new AddErpBuyReturnResult();
            RaldalinOtherBillDal relDal = new RaldalinOtherBillDal();
            // Each bill gets a database handle chosen by the shop ID, and everything below runs on
            // that handle.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // Header, details, quantity procedure and relation row all share this transaction,
                // so a failure at any step leaves no partial bill.
                db.BeginTransaction();
                RaldalinConfigErp erpcfg = IxsaVanBuyImportUtil.GetErpConfig(db, cfg, bill);
                // Rewrites createTime in place as a date string with the time set to 00:00:00.000,
                // with new DateTime() passed as the fallback; the detail step parses this
                // rewritten value again.
                bill.createTime = bill.createTime.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd 00:00:00.000");
                AddErpBuyReturnResult idxresult = addBuyReturnIndex(db, cfg, erpcfg, bill);
                // The header step returns "-1" as a sentinel for an existing bill, or 0 when the
                // inserted ID can't be converted, so both cases are told apart here.
                int indexId = idxresult.erpBillId.ToInt32IfNull(0);
                // A duplicate is rolled back and given code 2 without writing a relation row,
                // which is why ImportBuyReturn counts it as existing rather than failed.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    result.message = "erp中已存在相同的订单号的订单";
                    result.code = 2;
                    return result;
                }
                if (indexId < 1)
                {
                    // The failure relation row, status 2, is written after the rollback, so the
                    // rollback doesn't undo it.
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    relDal.AddBuyReturnRelation(db, cfg.shopID, bill, 2, result.message, "0");
                    return result;
                }
                // Detail rows take the header's new ID and the normalized createTime. An empty
                // return string means every row was inserted.
                string addDetailMsg = addBuyReturnDetail(db, cfg, erpcfg, indexId, bill.buyItems, bill.createTime.ToDateTimeIfNull(new DateTime()));
                if (!string.IsNullOrEmpty(addDetailMsg))
                {
                    db.RollbackTransaction();
                    result.message = addDetailMsg;
                    relDal.AddBuyReturnRelation(db, cfg.shopID, bill, 2, addDetailMsg, "0");
                    return result;
                }

                // Runs after the details exist so the procedure can see them; any error it raises
                // is swallowed inside QtyCalc and doesn't stop the import.
                this.QtyCalc(db, indexId, "6", "+");
                // The success relation row, status 1, is written inside the transaction, so if it
                // fails the rollback also removes the header and detail rows.
                if (!relDal.AddBuyReturnRelation(db, cfg.shopID, bill, 1, ""))
                {
                    db.RollbackTransaction();
                    result.message = "添加关联关系失败";
                    return result;
                }

                // Only here does code become 1; the ERP ID and bill number are copied back for the
                // caller.
                db.CommitTransaction();
                result.code = 1;
                result.message = "导入订单成功";
                result.erpBillId = idxresult.erpBillId;
                result.erpBillNo = idxresult.erpBillNo;
                return result;
            }
            catch (CustomEx.BusinessException exb)
            {
                // Business exceptions keep their own message and are recorded as status 2, the
                // same status as ordinary validation failures.
                db.RollbackTransaction();
                result.message = exb.Message;
                relDal.AddBuyReturnRelation(db, cfg.shopID, bill, 2, exb.Message, "0");
            }
            catch (Exception ex)
            {
                // Any other exception is recorded as status 3 with a prefixed message; code stays
                // unassigned, so the batch counts it as a failure.
                db.RollbackTransaction();
                result.message = "导入订单引发异常:" + ex.Message;
                relDal.AddBuyReturnRelation(db, cfg.shopID, bill, 3, result.message, "0");
            }

            return result;
        }

        /// <summary>
        /// 订单表头处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public virtual AddErpBuyReturnResult addBuyReturnIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyReturnIndexResult index, string ErpOrderNo = "")
        {
            AddErpBuyReturnResult result = new AddErpBuyReturnResult();

            // An explicit ERP number is used as given; otherwise one is generated from the return
            // ID and the shop ID.
            string BillCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                BillCode = OrderImportUtil.getBuyReturnNumber(index.returnID, cfg.shopID);
            }
            // The duplicate check calls the A8 base Order's ExistsBill, not this class's virtual
            // ExistsBill, so overriding that method does not change this check.
            System.Data.DataTable existsDt = new global::RALDALIN.Client.Business.Sync.ERP.Version.A8.Base.Order().ExistsBill(db, BillCode, billType);
            if (existsDt != null && existsDt.Rows.Count != 0)
            {
                result.erpBillId = "-1";
                return result;
            }
            // Besides the bound parameters, the statement sets alertday to 9999 and Rate to 1 as
            // literals.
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
            // Appended so that the same call returns the identity of the new BillIndex row, which
            // becomes the bill's ID.
            sql += "select @@IDENTITY;";

            string period = new global::RALDALIN.Client.Business.Sync.ERP.Version.A8.Base.Order().GetPeriod(db);
            string explain = "";
            // Supplier name and memo are combined into the header comment, because the insert has
            // no separate supplier text column.
            string commnet = "供应商信息：" + index.ownerName + "  备注：" + index.memo;
            string atypeid = new global::RALDALIN.Client.Business.Sync.ERP.Version.A8.Base.Order().GetAtypeid(db, erpcfg.STypeId, billType);
            string currencyID = erpcfg.CargoID;//币种签单位
            db.AddInParam("totalinmoney", 0);  //入库金额  采购订单默认为0
            db.AddInParam("ntotalinmoney", 0);  //入库金额  采购订单默认为0
            // The atypeid column gets an empty string; the account type looked up above goes into
            // atypeid1 instead.
            db.AddInParam("atypeid", "");

            db.AddInParam("BillCode", BillCode);
            // The header date is today's date when the import runs, not the bill's createTime; the
            // detail rows get createTime.
            db.AddInParam("BillDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", billType);

            db.AddInParam("Explain", explain);
            db.AddInParam("Comment", commnet);
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            // Checke gets the same employee ID as EtypeId.
            db.AddInParam("Checke", erpcfg.ETypeId);
            db.AddInParam("Period", period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            // The header is stored as a draft; the detail rows match this with DraftFlag 1.
            db.AddInParam("draft", true);

            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", index.tax);
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");

            //金额信息
            db.AddInParam("totalmoney", index.taxedMoney);
            db.AddInParam("preferencemoney", index.cutOffMoney); //折让金额
            db.AddInParam("NPreferenceMoney", index.cutOffMoney); //折让金额
            // Total quantity sums the item quantities, counting a missing quantity as zero; items
            // of 2, null and 3 give 5.
            db.AddInParam("totalqty", index.buyItems.Sum<buyItemResult>(delegate(buyItemResult x)
            {
                return x.qty.ToDecimalIfNull(decimal.Zero);
            }));
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            // Audit_explain repeats the bill code.
            db.AddInParam("Audit_explain", BillCode);
            db.AddInParam("OtherInOutType", "-1");

            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);// erp中都写供应商
            db.AddInParam("atypeid1", atypeid);
            db.AddInParam("Ntotalmoney", index.taxedMoney);

            object obj = db.ExecSQLReturnObj(sql);
            // A result that can't be converted becomes "0", which AddErpBuyReturn treats as a
            // failed insert because it is below 1.
            result.erpBillId = obj.ToInt32IfNull(0).ToString();
            result.erpBillNo = BillCode;

            return result;
        }

        public virtual string detailSql
        {
            get
            {
                return @"INSERT  INTO BuyBackBill ( BillNumberId,PtypeId,Qty,SalePrice,discount,DiscountPrice,costprice,jobnumber,goodsno,
                                               total,OutFactoryDate,TaxPrice,TaxTotal,comment,TeamNo1,TeamNo,
                                               IsUnit2,Serial,OldID,OldBillNumberID,InputCostPrice,GoodsOrder,GoodsNumber,ProduceDate,ValidDate,
                                               GoodsBTypeID,CompleteQTY,GoodsCostPrice,GoodsCostTotal,HandZeroCost,SaleTotal,Tax,KTypeID,Stypeid,
                                               ShareFee,TaxMoney,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,
                                               NTaxMoney,UnitID,NUnitID,NQty,UnitRate,
                                               MUnitID,MQty,MUnitRate,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,CargoID,ItemID,
                                               IsCombined,InvoiceQty,InvoiceMoney,NInvoiceMoney,IsGift,PriceStyle,ShowOrder,SendedQty,PickedQty,OutFactQty,DraftFlag,IsIniFlag,PriceSource,CompleteTotal,
                                               NCompleteTotal,Reconciliation
                                               )
                                      VALUES (@BillNumberId,@PtypeId,@Qty,@SalePrice,@discount,@DiscountPrice,@costprice,@jobnumber,@goodsno,
                                               @total,@OutFactoryDate,@TaxPrice,@TaxTotal,@comment,@TeamNo1,@TeamNo,
                                               @IsUnit2,@Serial,@OldID,@OldBillNumberID,@InputCostPrice,@GoodsOrder,@GoodsNumber,@ProduceDate,@ValidDate,
                                               @GoodsBTypeID,@CompleteQTY,@GoodsCostPrice,@GoodsCostTotal,@HandZeroCost,@SaleTotal,@Tax,@KTypeID,@Stypeid,
                                               @ShareFee,@TaxMoney,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,
                                               @NTaxMoney,@UnitID,@NUnitID,@NQty,@UnitRate,
                                               @MUnitID,@MQty,@MUnitRate,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@CargoID,@ItemID,
                                               @IsCombined,@InvoiceQty,@InvoiceMoney,@NInvoiceMoney,@IsGift,@PriceStyle,@ShowOrder,@SendedQty,@PickedQty,@OutFactQty,@DraftFlag,@IsIniFlag,@PriceSource,@CompleteTotal,
                                               @NCompleteTotal,@Reconciliation
                                               )";
            }
        }

        /// <summary>
        /// Inserts one BuyBackBill row per item and returns "" on success. On the first bad item it
        /// returns a message and stops; rows already inserted stay until the caller rolls back.
        /// </summary>
        public virtual string addBuyReturnDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<buyItemResult> details, DateTime BillDate)
        {
            // Looks up products for every detail in one call; the returned ptype and Ext1 tables
            // serve all iterations.
            PtypeQuery pq = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            List<PtypeInfo> plist = pq.ptype.ToEntitiyList<PtypeInfo>();
            for (int i = 0; i < details.Count; i++)
            {
                string sql = detailSql;
                // Matches on the shop SKU ID and takes the first mapping found; no match means the
                // SKU has no product mapping.
                PtypeInfo pinfo = plist.Find(x => x.EcShopSkuID == details[i].skuId);
                if (pinfo == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                string ptypeid = pinfo.PtypeID;
                if (string.IsNullOrEmpty(ptypeid))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到";
                }
                // Narrows the Ext1 rows to this product so that the current unit can be picked
                // from them.
                DataTable ext1Dt = pq.Ext1.FilterDataTable("ptypeid='" + ptypeid + "'");
                string unitID = new global::RALDALIN.Client.Business.Sync.ERP.Version.A8.Base.Order().GetCurrentPtypeUnitID(ext1Dt);

                // The helper derives every quantity, price, discount and tax value bound below
                // from the item, its product and the chosen unit.
                IxsaVanBuyTaxHelper erpOrder = new IxsaVanBuyTaxHelper(details[i], pq, pinfo, cfg, unitID);

                // A unit rate of zero is rejected before any row for this item is written, so no
                // line with a zero conversion is stored.
                if (erpOrder.unitRate == 0)
                {
                    return "商品：【" + details[i].skuName + "】的单位换算关系为0";
                }

                // The M-prefixed columns hold quantity and prices in the chosen unit; the plain
                // columns use the base unit from erpOrder.baseUnitId.
                db.AddInParam("MUnitID", erpOrder.MUnitID);
                db.AddInParam("MQty", erpOrder.MQty);
                db.AddInParam("MUnitRate", erpOrder.unitRate);

                db.AddInParam("BillNumberId", indexId);
                db.AddInParam("PtypeId", ptypeid);
                db.AddInParam("qty", erpOrder.qty);
                db.AddInParam("SalePrice", erpOrder.Price);
                db.AddInParam("discount", erpOrder.disCount);
                db.AddInParam("DiscountPrice", erpOrder.disPrice);
                db.AddInParam("costprice", 0);
                db.AddInParam("jobnumber", 0);
                db.AddInParam("goodsno", "");
                // total gets the discounted amount, while SaleTotal gets the amount before
                // discount.
                db.AddInParam("total", erpOrder.disMoney);
                db.AddInParam("OutFactoryDate", BillDate);
                db.AddInParam("TaxPrice", erpOrder.TaxedPrice);
                db.AddInParam("TaxTotal", erpOrder.TaxedMoney);
                db.AddInParam("comment", "");
                db.AddInParam("TeamNo1", null);
                db.AddInParam("TeamNo", null);
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("Serial", "");

                db.AddInParam("OldID", "");
                db.AddInParam("OldBillNumberID", 0);
                db.AddInParam("InputCostPrice", "0");
                db.AddInParam("GoodsOrder", "-1");
                db.AddInParam("GoodsNumber", "");
                db.AddInParam("ProduceDate", "");
                db.AddInParam("ValidDate", "");
                db.AddInParam("GoodsBTypeID", "");
                db.AddInParam("CompleteQTY", "0");
                db.AddInParam("GoodsCostPrice", erpOrder.disPrice);
                db.AddInParam("GoodsCostTotal", "0");
                db.AddInParam("HandZeroCost", "1");
                db.AddInParam("SaleTotal", erpOrder.Money);
                db.AddInParam("Tax", erpOrder.tax);
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("ShareFee", 0);
                db.AddInParam("TaxMoney", erpOrder.TaxMoney);

                // The N-prefixed columns repeat the same price and amount values as their plain
                // counterparts.
                db.AddInParam("NSalePrice", erpOrder.Price);
                db.AddInParam("NSaleTotal", erpOrder.Money);
                db.AddInParam("NDiscountPrice", erpOrder.disPrice);
                db.AddInParam("NTotal", erpOrder.disMoney);
                db.AddInParam("NTaxPrice", erpOrder.TaxedPrice);
                db.AddInParam("NTaxTotal", erpOrder.TaxedMoney);
                db.AddInParam("NTaxMoney", erpOrder.TaxMoney);
                db.AddInParam("UnitID", erpOrder.baseUnitId);
                // The secondary-unit columns are fixed at zero.
                db.AddInParam("NUnitID", "0");
                db.AddInParam("NQty", "0");
                db.AddInParam("UnitRate", "0");

                db.AddInParam("MSalePrice", erpOrder.MPrice);
                db.AddInParam("MDiscountPrice", erpOrder.MdisPrice);
                db.AddInParam("MTaxPrice", erpOrder.MTaxedPrice);
                db.AddInParam("CurMSalePrice", erpOrder.MPrice);
                db.AddInParam("CurMDiscountPrice", erpOrder.MdisPrice);
                db.AddInParam("CurMTaxPrice", erpOrder.MTaxedPrice);

                db.AddInParam("CargoID", erpcfg.CargoID);
                db.AddInParam("ItemID", "0");
                db.AddInParam("IsCombined", "0");
                db.AddInParam("InvoiceQty", "0");
                db.AddInParam("InvoiceMoney", "0");
                db.AddInParam("NInvoiceMoney", "0");
                db.AddInParam("IsGift", "0");
                db.AddInParam("PriceStyle", "0");
                // Display order is 1-based, so the first item gets 1.
                db.AddInParam("ShowOrder", i + 1);
                db.AddInParam("SendedQty", "0");
                db.AddInParam("PickedQty", "0");

                db.AddInParam("OutFactQty", "0");
                db.AddInParam("DraftFlag", 1);
                db.AddInParam("IsIniFlag", 0);
                db.AddInParam("PriceSource", "手工输入");
                db.AddInParam("CompleteTotal", "0");
                db.AddInParam("NCompleteTotal", "0");
                db.AddInParam("Reconciliation", "f");

                // A false result from the insert stops the loop and names the item.
                if (!db.ExecSQL(sql))
                {
                    return "导入采购单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }

        /// <summary>
        /// Calls GP_Deal_DraftQTY with the bill ID, bill type and direction; defaults are "6" and
        /// "+".
        /// </summary>
        public virtual void QtyCalc(IDataBase db, int indexId, string billtype = "6", string way = "+")
        {
            try
            {
                // The qty prefix keeps these names apart from the header and detail parameters
                // added to the same db object.
                db.AddInParam("qtyIndexId", indexId.ToString());
                db.AddInParam("qtyBillType", billtype);
                db.AddInParam("qtyWay", way);
                string sql = "exec GP_Deal_DraftQTY @qtyIndexId,@qtyBillType,@qtyWay;";
                // Any exception here is swallowed, so the caller's transaction carries on without
                // knowing whether the procedure succeeded.
                db.ExecSQL(sql);
            }
            catch { }
        }
    }
}
