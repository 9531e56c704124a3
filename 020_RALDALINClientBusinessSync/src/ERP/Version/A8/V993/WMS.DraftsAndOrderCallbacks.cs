/*
 * Turns WMS callbacks for sale and purchase orders into ERP bills. Each callback builds an ERP
 * bill number from the WMS number and stops if a bill with that number already exists. It then
 * loads the order's header, detail and multi-account tables through GetOrderInfo. Inside one
 * transaction it writes the bill header, the detail rows (as a table-valued parameter), the draft
 * quantities, the custom fields and the multi-account rows. After the commit, the bill is posted
 * only when IsBackToPass allows it and detail building left isCheckBatch true. Failures reach the
 * caller as WMSException, whose ErrorCode tells whether the callback should stop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : V992.WMS
    {

        /// <summary>
        /// Static, so every WMS instance in the process shares it. Because SaleOrderCallBack holds
        /// it around both the existence check and the insert, two sale callbacks in the same
        /// process run one after the other.
        /// </summary>
        private static object _lockSaleOrder = new object();
        /// <summary>
        /// 更新草稿单结存
        /// </summary>
        public virtual void DraftQTY(IDataBase db, int billNumberId, int billType)
        {
            // Runs on the caller's db, so when called from a callback it is part of the open
            // transaction and is rolled back with it.
            db.AddInParam("BillNumberID", billNumberId);
            db.AddInParam("BillType", billType);
            db.ExecProc("GP_CopyOrCreateBill_DraftQTY");
        }


        /// <summary>
        /// Always runs GP_Deal_DraftQTY with EffectFlag "+". For every bill type except
        /// CombinationProductSaleReturnType it then also runs GP_Deal_OrderReferQty with the same
        /// three parameters.
        /// </summary>
        public virtual void DraftCombinQTY(IDataBase db, int billNumberId, int billType)
        {

            db.AddInParam("BillNumberID", billNumberId);
            db.AddInParam("BillType", billType);
            db.AddInParam("EffectFlag", "+");
            db.ExecProc("GP_Deal_DraftQTY");
            // Empties the parameter list so the second procedure gets its own fresh copy of the
            // three parameters.
            db.ClearParam();

            // The constant is converted with a fallback of 0. When billType matches it, only the
            // draft quantities are updated and the order-reference procedure is skipped.
            if (billType == CombinationProductSaleReturnType.ToInt32IfNull(0))
            {
                return;
            }

            db.AddInParam("BillNumberID", billNumberId);
            db.AddInParam("BillType", billType);
            db.AddInParam("EffectFlag", "+");
            db.ExecProc("GP_Deal_OrderReferQty");
        }



        /// <summary>
        /// 销售订单黄页回写
        /// </summary>
        public override string SaleOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            lock (_lockSaleOrder)
            {
                // This single derived number is used for the duplicate check, as the new bill's
                // number and as the return value.
                string newBillNo = OrderImportUtil.getErpNumber(param.WMSBillNo, shopID);

                #region 验证单号是否已存在
                // A hit means this WMS document was already written back. StopCallBack is the
                // error code, and the existing number is passed along so the caller learns which
                // bill it matches.
                DataTable dtRes = this.ExistsBill(db, newBillNo, SaleBilltype);
                if (dtRes != null && dtRes.Rows.Count != 0)
                {
                    throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + newBillNo, newBillNo);
                }

                #endregion

                #region 查询订单基本信息
                // GetOrderInfo returns three result sets: header, details and multi-account rows.
                // At least two are required here, and the third is read later by AddMultAtype.
                DataSet dsSaleOrder = this.GetOrderInfo(db, param.ERPBillNo, SaleOrderBilltype.ToInt32IfNull(0));
                if (dsSaleOrder == null || dsSaleOrder.Tables.Count < 2)
                {
                    throw new WMSException(-2, "未找到销售订单相关信息！");
                }

                DataTable headOrder = dsSaleOrder.Tables[0];

                if (headOrder == null || headOrder.Rows.Count < 1)
                {
                    throw new WMSException(-2, "未找到销售订单相关信息！");
                }
                // An order whose BillOver flag is true gets StopCallBack instead of -2, so the
                // callback is not retried.
                if (headOrder.Rows[0]["BillOver"].ToBoolean(false))
                {
                    throw new WMSException(StopCallBack, "销售订单已终止执行，不能再次回写！");
                }

                string orderBillNumberId = headOrder.Rows[0]["billNumberId"].ToString();
                string orderBillStypeid = headOrder.Rows[0]["Stypeid"].ToString();

                DataTable detailOrder = dsSaleOrder.Tables[1];

                if (detailOrder == null || detailOrder.Rows.Count < 1)
                {
                    throw new WMSException(-2, "未找到销售订单明细相关信息！");
                }
                #endregion

                #region 验证并获取仓库信息
                RaldalinDal dalRaldalin = new RaldalinDal();
                // From here on db is a fresh connection for this shop. The config read, the
                // transaction and the posting all run on it, not on the connection passed in.
                db = DataBaseHelper.GetDB(shopID.ToString());
                RaldalinConfig raldalinConfig = dalRaldalin.GetRaldalinConfig(db, shopID.ToString());


                int billIndex = 0;
                // Starts true. AddSaleDetialParam2 sets it through its out parameter, and the
                // posting step reads it.
                bool isCheckBatch = true;//true批次未改变 false批次改变
                // The order data is serialized onto the upload record before anything is written,
                // so it is kept even if the transaction later rolls back.
                raldalinUpOrder.ErpBillOriginalInfo = dsSaleOrder.GetJsonByObj();

                try
                {
                    ParamConfig paramConfig = new ParamConfig();
                    paramConfig.shopId = shopID;
                    paramConfig.storageNo = param.storageNo;
                    paramConfig.erpBillKtypeId = headOrder.Rows[0]["KtypeId"].ToString();
                    // Resolves the ERP warehouse settings from the callback's storageNo and the
                    // order header's KtypeId, and stores the result on param.
                    param.raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);

                    Order op = new Order();
                    // Both the alert days (from the order's DealBTypeID and the callback date) and
                    // the order's custom fields are read before the transaction begins.
                    int alertDay = op.GetAlertday(db, headOrder.Rows[0]["DealBTypeID"].ToString(), param.billDate);
                    DataTable customTable = op.GetErpOrderCustomFields(db, new List<string>() { param.ERPBillNo });

                    // Every write from here to CommitTransaction is undone together if any step
                    // throws.
                    db.BeginTransaction();
                    billIndex = this.AddSaleBillIndex(db, raldalinConfig, headOrder, param, newBillNo, alertDay);

                    if (billIndex < 1)
                    {
                        throw new WMSException(-2, "销售出库单插入失败！");
                    }
                    // Returns an empty string on success or an error message otherwise. A message
                    // is turned into an exception so the header insert above is rolled back as
                    // well.
                    string errMsg = this.AddSaleDetialParam2(db, billIndex, dsSaleOrder, param, shopID, out isCheckBatch);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        throw new WMSException(-2, errMsg);
                    }


                    // billIndex is always at least 1 here, because smaller values threw above.
                    if (billIndex > 0)
                    {
                        this.DraftQTY(db, billIndex, SaleBilltype.ToInt32IfNull(0));
                        AddCustomField(db, shopID, customTable, billIndex, SaleBilltype, param);
                        // Tables[2] holds the BillMulAccount rows loaded by GetOrderInfo's third
                        // query.
                        AddMultAtype(db, dsSaleOrder.Tables[2]);
                    }
                    db.CommitTransaction();
                }
                catch (WMSException wmse)
                {
                    // A WMSException keeps its own ErrorCode. Any other exception becomes -2.
                    // Either way the transaction is rolled back and the message gets the same
                    // prefix.
                    db.RollbackTransaction();
                    throw new WMSException(wmse.ErrorCode, "单据回调失败。" + wmse.Message);
                }
                catch (Exception ex)
                {
                    db.RollbackTransaction();
                    throw new WMSException(-2, "单据回调失败。" + ex.Message);
                }


                // Set only after a successful commit, so a rolled-back callback leaves these
                // fields untouched.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = newBillNo;

                #endregion

                try
                {
                    // Posting runs after the commit, so the bill stays saved whatever happens
                    // here. If posting is allowed and a line was unmatched or a batch changed, the
                    // code refuses. If posting is allowed and nothing changed, it posts. If
                    // posting is not allowed, it does nothing.
                    bool IsBackPass = this.IsBackToPass(db, param.isDraft, shopID, StringExtension.ToInt(SaleOrderBilltype), 2);
                    if (IsBackPass && !isCheckBatch)
                    {
                        throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", newBillNo);
                    }
                    if (IsBackPass && isCheckBatch)
                    {
                        this.BackToPass(db, billIndex, SaleBilltype, shopID);
                    }
                }
                catch (WMSException wmse)
                {
                    // Any WMSException thrown during posting is re-raised with StopCallBack, a
                    // "saved successfully" prefix and the new bill number. Other exceptions pass
                    // through unchanged.
                    throw new WMSException(StopCallBack, "单据保存成功，" + wmse.Message, newBillNo);
                }

                return newBillNo;
            }
        }


        /// <summary>
        /// Builds every sale detail row in a table of the TBType_Sale layout, inserts them with one
        /// procedure call, then updates the header totals. Returns an empty string on success or a
        /// WMSException message. Other exceptions reach the caller.
        /// </summary>
        public virtual string AddSaleDetialParam2(IDataBase db, int billIndex, DataSet dsOrder, ParamCallBack param, int shopId, out bool isCheckBatch)
        {
            // Becomes false when a callback line has no matching order line, or when a batch
            // reports productIsUpdate. Once false it never turns true again.
            isCheckBatch = true;
            DataTable dtOrderDetail = dsOrder.Tables[1];
            DataTable dtOrderMaster = dsOrder.Tables[0];
            if (dtOrderDetail == null || dtOrderDetail.Rows.Count < 1)
            {
                return "销售订单无明细信息！";
            }

            try
            {
                List<string> ptypeids = new List<string>();

                foreach (DataRow dr in dtOrderDetail.Rows)
                {
                    // Removes duplicate product ids while keeping the order of first appearance,
                    // so each product's units are fetched only once.
                    if (!ptypeids.Contains(dr["ptypeid"].ToString()))
                    {
                        ptypeids.Add(dr["ptypeid"].ToString());
                    }
                }
                DataTable ptableUnit = new DataTable();

                //分页查询
                int pageIndex = 1;
                int pageSize = 30;
                DataTable dtGoodsUnit = new DataTable();
                while (true)
                {
                    // The ids are fetched in pages of 30. With 65 ids, pages 1 to 3 take 30, 30
                    // and 5; page 4 is empty, which ends the loop.
                    List<string> prodcutIds = ptypeids.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (prodcutIds == null || !prodcutIds.Any())
                    {
                        break;
                    }
                    else
                    {
                        dtGoodsUnit = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, prodcutIds.ToJoinSqlString());
                        if (dtGoodsUnit != null && dtGoodsUnit.Rows.Count > 0)
                            ptableUnit.Merge(dtGoodsUnit);
                    }
                    pageIndex++;
                }

                if (ptableUnit == null || ptableUnit.Rows.Count == 0)
                {
                    return "未找到商品的单位信息";
                }
                List<ParamCallBackDetail> details = param.detail;
                decimal qty = 0;
                decimal totalTaxedMoney = 0;
                // Declaring an empty variable of the table type and selecting from it returns no
                // rows but the exact column layout. This lets dt match what Gp_InsertSaleBillDT
                // expects.
                string linSQls = "declare @p1 dbo.TBType_Sale; select * from @p1";
                DataTable dt = db.GetDataTable(linSQls);

                string reMark = "";
                ParamConfig paramConfig = new ParamConfig();

                // When true, rows for products without batch tracking take their manufacture and
                // validity dates from the callback line. When false, those dates stay empty.
                bool hasGiftFlagDetail = IsSetDate(param.RaldalinConfig.ExtInfo);
                bool isGift = false;
                KtypeInfo _ktypeInfo = new KtypeInfo();

                for (int i = 0, count = details.Count; i < count; i++)
                {
                    // The gift status takes part in two of the matching fallbacks below and is
                    // written to the row's IsGift column.
                    isGift = GoodsIsGift(details[i].goodsStatus);
                    reMark = details[i].remark;

       

                    // An order line is found by trying three filters in turn: the ERP detail id (0
                    // if missing) together with the SKU; then the SKU, unit name and gift flag;
                    // then the SKU and gift flag. Only the first row of the first filter that
                    // matches is used.
                    DataRow[] outRow = dtOrderDetail.Select(string.Format("OrderId={0} and PUserCode='{1}'", details[i].erpdetailId.ToInt32IfNull(0), details[i].skuNo));
                    if (outRow == null || outRow.Count() <= 0)
                    {
                        outRow = dtOrderDetail.Select(string.Format("PUserCode='{0}' and SaleUnitName='{1}' and IsGift={2}", details[i].skuNo, details[i].assUnit, isGift ? 1 : 0));
                    }
                    if (outRow == null || outRow.Count() <= 0)
                    {
                        outRow = dtOrderDetail.Select(string.Format("PUserCode='{0}' and IsGift={1}", details[i].skuNo, isGift ? 1 : 0));
                    }
                    if (outRow == null || outRow.Count() <= 0)
                    {
                        // BTypeID is not part of the TBType_Sale layout. It is added only when an
                        // unmatched line is met and removed again before the insert.
                        if (!dt.Columns.Contains("BTypeID"))
                            dt.Columns.Add("BTypeID");

                        DataRow dr = dt.NewRow();
                        dr["STypeID"] = dtOrderMaster.Rows[0]["STypeID"];
                        dr["BillNumberId"] = billIndex.ToString();
                        dr["ETypeID"] = dtOrderDetail.Rows[0]["ETypeID"].ToString();
                        dr["BTypeID"] = dtOrderDetail.Rows[0]["BTypeID"].ToString();
                        // The quantity is read before AddNewSaleDetail, so the header total counts
                        // the callback quantity of this unmatched line. Its money is not added.
                        decimal newDetailQty = details[i].qty.ToDecimalIfNull(0);
                        AddNewSaleDetail(db, shopId, details[i], dr);

                        qty = qty + newDetailQty;
                        // An unmatched line blocks posting later, even when every other line
                        // matches.
                        isCheckBatch = false;
                    }
                    else
                    {

                        // Defaults to the warehouse and cargo of the matched order line.
                        _ktypeInfo.KtypeID = outRow[0]["KTypeID"].ToString();
                        _ktypeInfo.CargoId = outRow[0]["CargoId"].ToString();
                        // When the line's storageNo differs from the callback header's, or from
                        // the order line's warehouse code, the warehouse is resolved again through
                        // GetErpConfig. That replaces _ktypeInfo with the returned object.
                        if (details[i].storageNo != param.storageNo || details[i].storageNo != outRow[0]["kUserCode"].ToString())
                        {
                            paramConfig.shopId = shopId;
                            paramConfig.storageNo = details[i].storageNo;
                            paramConfig.erpBillKtypeId = _ktypeInfo.KtypeID;
                            _ktypeInfo = GetErpConfig(db, paramConfig, param.RaldalinConfig).KtypeInfo;

                        }

                        string _ptypeid = outRow[0]["ptypeid"].ToString();

                        // The unit row is looked up by the order line's product and the single
                        // callback detail. The lookup is repeated below if the detail gets
                        // rewritten.
                        DataRow unitrow = GetUnit(outRow[0]["ptypeid"].ToString(), ptableUnit, new List<ParamCallBackDetail>() { details[i] });
              

                        List<GoodsBatchQuery> goodBatchs = new List<GoodsBatchQuery>();

                        //使用批次号获取批次数据
                        if (outRow[0]["IfUseGoodsNum"].ToBoolean(false))
                        {
                            // Products with batch numbers get their batches from
                            // GetGoodsBatchInfoList. Other products get one synthetic batch
                            // carrying the callback quantity, the order's cost price and the
                            // resolved warehouse.
                            goodBatchs = GetGoodsBatchInfoList(db, shopId, outRow[0], param.orderTypeCode, SaleBilltype.ToInt32IfNull(0), details[i]);//获取销售批次数据
                        }
                        else
                        {//不使用的话默认拆单
                            goodBatchs.Add(new GoodsBatchQuery()
                            {
                                JobNumber = "",
                                OutFactoryDate = hasGiftFlagDetail ? details[i].manufactureDate : "",
                                UsefulEndDate = hasGiftFlagDetail ? details[i].validityDate : "",
                                ptypeId = outRow[0]["PtypeId"].ToString(),
                                ktypeId = _ktypeInfo.KtypeID,
                                qty = details[i].qty.ToDecimalIfNull(),
                                price = outRow[0]["GoodsCostPrice"].ToDecimalIfNull()
                            });

                        }

                        foreach (GoodsBatchQuery goodsbatch in goodBatchs)
                        {
                            if (outRow[0]["IfUseGoodsNum"].ToBoolean(false))
                            {
                                //判断查询的批次的数量与订单一致则不用拆批次、不一致则需要取消计算批次添加新批次成功后可直接重新取消计算批次获取新批次的批次信息                                
                                if (!goodsbatch.qty.Equals(details[i].qty.ToDecimalIfNull()))//订单上商品的批次和查询出来的批次应该配置完全一致
                                {
                                    // When a batch quantity differs from the callback quantity,
                                    // the detail itself is rewritten in the base unit at rate 1.
                                    // For example, callback qty 10 with a batch of 4 makes the
                                    // detail qty 4. The change stays in place, so the next batch
                                    // of this line is compared with 4.
                                    details[i].qty = goodsbatch.qty.ToString();
                                    details[i].assQty = goodsbatch.qty.ToString();
                                    details[i].assUnit = details[i].unit;
                                    details[i].unitRate = "1";
                                    //获取单位信息
                                    unitrow = GetUnit(outRow[0]["ptypeid"].ToString(), ptableUnit, new List<ParamCallBackDetail>() { details[i] });
                                }                                
                                // isCheckBatch becomes false once a batch reports a product update
                                // and stays false.
                                isCheckBatch = isCheckBatch && !goodsbatch.productIsUpdate;
                            }
                            


                            DataRow dr = dt.NewRow();
                            // Works out the quantities, prices, discount, tax and totals from the
                            // possibly rewritten detail, the order line and the unit row. Nearly
                            // every money column below comes from here.
                            IxsaVanOrderTaxHelper erphelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(details[i], outRow[0], unitrow);

                            dr["BillNumberId"] = billIndex;
                            dr["PtypeId"] = _ptypeid;
                            dr["Qty"] = erphelper.qty;
                            dr["SalePrice"] = erphelper.Price;
                            dr["Discount"] = erphelper.disCount;
                            dr["DiscountPrice"] = outRow[0]["DiscountPrice"];
                            dr["Jobnumber"] = "";
                            dr["Total"] = erphelper.disMoney;
                            // OutFactoryDate takes the callback bill date, while ProduceDate below
                            // takes the batch's factory date.
                            dr["OutFactoryDate"] = param.billDate;
                            dr["TaxPrice"] = erphelper.TaxedPrice;
                            dr["TaxTotal"] = erphelper.TaxedMoney;
                            // The WMS remark is limited to 255 before it is stored as the line
                            // comment.
                            dr["Comment"] = OrderImportUtil.SubOrderCommentLength(reMark, 255); ;
                            dr["OrderID"] = outRow[0]["OrderID"];
                            dr["intisUnitTow"] = "0";
                            if (outRow[0]["IfSerial"].ToBoolean(false))
                            {
                                // Serial-tracked products get their serial text from GetSerial. A
                                // batch reporting productIsUpdate also clears isCheckBatch here.
                                dr["Serial"] = GetSerial(db, 1, details[i].serialNo, goodsbatch, outRow[0]["STypeID"].ToString());
                                isCheckBatch = isCheckBatch && !goodsbatch.productIsUpdate;
                            }
                            else
                            {
                                dr["Serial"] = "";
                            }
                            dr["GoodsNumber"] = goodsbatch.JobNumber;
                            dr["ProduceDate"] = goodsbatch.OutFactoryDate;
                            dr["ValidDate"] = goodsbatch.UsefulEndDate;
                            dr["GoodsBTypeID"] = "";
                            dr["GoodsCostPrice"] = goodsbatch.price;
                            dr["HandZeroCost"] = "0";
                            dr["Tax"] = erphelper.tax;
                            dr["SaleTotal"] = erphelper.SaleTotal;
                            dr["KTypeID"] = _ktypeInfo.KtypeID;
                            dr["CargoId"] = _ktypeInfo.CargoId;
                            dr["STypeID"] = outRow[0]["STypeID"];
                            dr["TaxMoney"] = erphelper.TaxMoney;
                            dr["NSalePrice"] = erphelper.NSalePrice;
                            dr["NSaleTotal"] = erphelper.NSaleTotal;
                            dr["NDiscountPrice"] = erphelper.NDiscountPrice;
                            dr["NTotal"] = erphelper.NTotal;
                            dr["NTaxPrice"] = erphelper.NTaxPrice;
                            dr["NTaxTotal"] = erphelper.NTaxTotal;
                            dr["NTaxMoney"] = erphelper.NTaxMoney;
                            dr["UnitId"] = erphelper.baseUnitId;
                            dr["NUnitId"] = erphelper.nUnitID;
                            dr["NQty"] = erphelper.nQty;
                            dr["UnitRate"] = erphelper.unitRate;
                            dr["NUnitMsg"] = "";
                            dr["MUnitId"] = erphelper.MUnitID;
                            dr["MQty"] = erphelper.MQty;
                            dr["MUnitRate"] = erphelper.MUnitRate;
                            dr["MUnitMsg"] = "";
                            dr["MSalePrice"] = erphelper.MPrice;
                            dr["MDiscountPrice"] = erphelper.MdisPrice;
                            dr["MTaxPrice"] = erphelper.MTaxedPrice;
                            dr["CurMSalePrice"] = erphelper.CurMSalePrice;
                            dr["CurMDiscountPrice"] = erphelper.CurMDiscountPrice;
                            dr["CurMTaxPrice"] = erphelper.CurMTaxPrice;
                            dr["ItemId"] = outRow[0]["ItemId"];
                            dr["IsCombined"] = outRow[0]["IsCombined"];
                            dr["CompleteQTY"] = 0;
                            dr["CompleteTotal"] = 0;
                            dr["NCompleteTotal"] = 0;
                            dr["entryCode"] = outRow[0]["entryCode"];
                            dr["InvoiceQty"] = 0;
                            dr["InvoiceMoney"] = 0;
                            dr["NInvoiceMoney"] = 0;
                            dr["PriceSource"] = outRow[0]["PriceSource"];
                            dr["IsGift"] = isGift;
                            dr["BeforePromoID"] = "0";
                            dr["ReferPrice"] = "0";
                            dr["PriceStyle"] = "0";
                            dr["PromoType"] = outRow[0]["PromoType"];
                            dr["OMBillID"] = "0";
                            dr["LendBillID"] = "0";
                            dr["LendBillNumberID"] = "0";
                            // ShowOrder starts at 0 and is filled in for every row by
                            // SetTabelShowOrder after the loop.
                            dr["ID"] = 0;
                            dr["ShowOrder"] = 0;
                            dr["DiyID"] = "0";
                            dr["combinationptypeid"] = outRow[0]["combinationptypeid"];
                            dr["pindexid"] = outRow[0]["pindexid"];
                            dr["ETypeID"] = dtOrderMaster.Rows[0]["etypeid"];
                            dr["PriceDetailId"] = "0";
                            dr["PriceRuleId"] = "0";
                            dt.Rows.Add(dr);
                            //修改单据的总数量和总金额
                            qty += erphelper.qty;
                            // Only matched rows add taxed money. Both matched and unmatched lines
                            // add quantity to the header totals.
                            totalTaxedMoney += erphelper.TaxedMoney;
                        }
                    }


                }

                // Reaching this with no rows throws a WMSException, which the catch below turns
                // into the method's return message.
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new WMSException(-2, "组装明细错误");
                }
                SetTabelShowOrder(dt, "ShowOrder");
                if (dt.Columns.Contains("BTypeID"))
                {
                    dt.Columns.Remove("BTypeID");
                }
                // The whole detail table goes over as one structured parameter of type
                // TBType_Sale.
                db.AddInParam("details", SqlDbType.Structured, "TBType_Sale", dt);
                db.ExecProc("Gp_InsertSaleBillDT");
                // Sets the header's update time to local time and its totals. Total money is
                // formatted with two decimals, so 1234.567 is written as 1234.57 in both money
                // columns.
                db.ExecSQL(string.Format("update BillIndex set LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3} where BillNumberId = {4};", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), qty, totalTaxedMoney.ToString("0.00"), totalTaxedMoney.ToKeepDecimalPlaces(2), billIndex));
                return "";
            }
            catch (WMSException wmse)
            {
                // Only WMSException messages are returned as text. Other exceptions reach the
                // caller's catch, which rolls back the transaction.
                return wmse.Message;
            }
        }


        /// <summary>
        /// 销售单自定义项回写
        /// </summary>
        public virtual bool AddCustomField(IDataBase db, int shopId, DataTable customTable, int indexId, string billType, ParamCallBack param)
        {
            // The logistics column name is looked up with the sale order bill type for every
            // caller, purchase callbacks included.
            string logisticsColumnName = GetBillLogisticsNo(db, shopId, 2, SaleOrderBilltype);
            if (customTable != null && customTable.Rows.Count > 0)
            {
                // Only the first row is reassigned to the new bill. The logistics column gets the
                // TMS number, or the WMS number when the TMS number is empty.
                customTable.Rows[0]["BillId"] = indexId;
                customTable.Rows[0]["BillType"] = billType;
                if (!logisticsColumnName.IsNullOrEmpty())
                {
                    customTable.Rows[0][logisticsColumnName] = param.TMSBillNo.IsNullOrEmpty() ? param.WMSBillNo : param.TMSBillNo;
                }
            }
            else
            {
                // When the order has no custom-field row but a logistics column is configured, a
                // row is created just to carry the logistics number.
                if (!logisticsColumnName.IsNullOrEmpty())
                {
                    DataRow dr = customTable.NewRow();
                    dr["BillId"] = indexId;
                    dr["BillType"] = billType;
                    dr[logisticsColumnName] = param.TMSBillNo.IsNullOrEmpty() ? param.WMSBillNo : param.TMSBillNo;
                    customTable.Rows.Add(dr);
                }

            }
            // When there is nothing to write, it returns true without touching the database.
            return customTable != null && customTable.Rows.Count > 0 ? AddCustomFieldVsf(db, customTable) : true;
        }

        /// <summary>
        /// 回写自定义项到EK
        /// </summary>
        public virtual bool AddCustomFieldVsf(IDataBase db, DataTable customTable)
        {
            string sql = "GP_InsertCustom_BillIndex";

            // Only the first row is written. BillId and billtype always go as parameters.
            db.AddInParam("BillId", customTable.Rows[0]["BillId"]);
            db.AddInParam("billtype", customTable.Rows[0]["BillType"]);

            foreach (DataColumn dc in customTable.Columns)
            {
                // Every column whose name contains SysDiy and whose value is not null becomes a
                // parameter named after the text before its first underscore. For example,
                // SysDiy1_Value is sent as SysDiy1.
                if (dc.ColumnName.Contains("SysDiy") && customTable.Rows[0][dc.ColumnName].IsNotNull())
                {
                    db.AddInParam(dc.ColumnName.Split('_')[0], customTable.Rows[0][dc.ColumnName]);
                }
            }

            bool flag = db.ExecProc(sql);
            // Clearing the parameters afterwards keeps them from reaching the next procedure run
            // on this connection.
            db.ClearParam();
            return flag;
        }

        #region 采购

        /// <summary>
        /// 采购订单回写
        /// </summary>
        public override string BuyOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {

            // Works like SaleOrderCallBack but without the shared lock, so concurrent purchase
            // callbacks are not serialized by this class.
            string newBillNo = OrderImportUtil.getErpNumber(param.WMSBillNo, shopID);

            #region 验证单号是否已存在
            // A duplicate WMS document stops the callback with StopCallBack and reports the
            // existing ERP number.
            DataTable dtRes = this.ExistsBill(db, newBillNo, BuyBilltype);
            if (dtRes != null && dtRes.Rows.Count != 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + newBillNo, newBillNo);
            }

            #endregion

            #region 查询订单基本信息
            // At least the header and detail result sets are required. The third set is passed to
            // AddMultAtype later.
            DataSet dsOrder = GetOrderInfo(db, param.ERPBillNo, BuyOrderBilltype.ToInt32IfNull(0));
            if (dsOrder == null || dsOrder.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到采购订单相关信息！");
            }

            DataTable headOrder = dsOrder.Tables[0];

            if (headOrder == null || headOrder.Rows.Count < 1)
            {
                throw new WMSException(-2, "未找到采购订单相关信息！");
            }
            // A purchase order whose BillOver flag is true stops the callback instead of failing
            // with -2.
            if (headOrder.Rows[0]["BillOver"].ToBoolean(false))
            {
                throw new WMSException(StopCallBack, "采购订单已终止执行，不能再次回写！");
            }

            string orderBillNumberId = headOrder.Rows[0]["billNumberId"].ToString();
            string orderBillStypeid = headOrder.Rows[0]["Stypeid"].ToString();

            DataTable detailOrder = dsOrder.Tables[1];

            if (detailOrder == null || detailOrder.Rows.Count < 1)
            {
                throw new WMSException(-2, "未找到采购订单明细相关信息！");
            }
            #endregion

            #region 验证并获取仓库信息
            RaldalinDal dalRaldalin = new RaldalinDal();
            // The rest of the method uses a fresh connection for this shop instead of the db
            // passed in.
            db = DataBaseHelper.GetDB(shopID.ToString());
            RaldalinConfig raldalinConfig = dalRaldalin.GetRaldalinConfig(db, shopID.ToString());

            int billIndex = 0;
            bool isCheckBatch = true;//true批次未改变 false批次改变
            raldalinUpOrder.ErpBillOriginalInfo = dsOrder.GetJsonByObj();

            try
            {

                ParamConfig paramConfig = new ParamConfig();
                paramConfig.shopId = shopID;
                paramConfig.storageNo = param.storageNo;
                paramConfig.erpBillKtypeId = headOrder.Rows[0]["KtypeId"].ToString();
                param.raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);

                Order op = new Order();
                int alertDay = op.GetAlertday(db, headOrder.Rows[0]["DealBTypeID"].ToString(), param.billDate);




                // Unlike the sale path, the custom fields are read inside this transaction, after
                // the details are written.
                db.BeginTransaction();
                billIndex = this.AddBuyBillIndex(db, raldalinConfig, headOrder, param, newBillNo, alertDay);

                if (billIndex < 1)
                {
                    throw new WMSException(-2, "采购入库单插入失败！");
                }
                // A non-empty message turns into a WMSException so the header insert is rolled
                // back.
                string errMsg = this.AddBuyDetialParam(db, billIndex, dsOrder, param, shopID, out isCheckBatch);

                if (!string.IsNullOrEmpty(errMsg))
                {
                    throw new WMSException(-2, errMsg);
                }

                if (billIndex > 0)
                {
                    this.DraftQTY(db, billIndex, BuyBilltype.ToInt32IfNull(0));
                    DataTable customTable = op.GetErpOrderCustomFields(db, new List<string>() { param.ERPBillNo });
                    this.AddCustomField(db, shopID, customTable, billIndex, BuyBilltype, param);
                    AddMultAtype(db, dsOrder.Tables[2]);
                }

                // Set before the commit, so these fields are already filled if CommitTransaction
                // itself throws.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = newBillNo;
                db.CommitTransaction();
            }
            catch (WMSException wmse)
            {
                // Keeps a WMSException's ErrorCode and maps every other exception to -2. Both
                // paths roll back first.
                db.RollbackTransaction();
                throw new WMSException(wmse.ErrorCode, "单据回调失败。" + wmse.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }



            #endregion

            #region 过账

            try
            {
                // Posting happens outside the transaction, so the purchase bill stays saved if
                // posting is skipped or refused.
                bool IsBackPass = this.IsBackToPass(db, param.isDraft, shopID, StringExtension.ToInt(BuyOrderBilltype), 1);
                if (IsBackPass && !isCheckBatch)
                {
                    throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", newBillNo);
                }
                if (IsBackPass && isCheckBatch)
                {
                    this.BackToPass(db, billIndex, BuyBilltype, shopID);
                }
            }
            catch (WMSException wmse)
            {
                // Unlike the sale path, the re-raised exception carries the ERP order number
                // rather than the new bill number.
                throw new WMSException(StopCallBack, "单据保存成功，" + wmse.Message, param.ERPBillNo);
            }

            #endregion

            return newBillNo;
        }



        #endregion

        /// <summary>
        /// Loads, by bill code, a header row (top 1) with its warehouse and partner codes, the
        /// detail rows ordered by id with product fields, and the matching BillMulAccount rows. The
        /// three result sets come back in one DataSet.
        /// </summary>
        public virtual DataSet GetOrderInfo(IDataBase db, string ERPBillNo, int vchType)
        {
            string table1 = "OrderIndex";
            string table2 = "OrderBill";

            // The case labels are string constants, so the type number is compared as text. Types
            // with no matching case keep the OrderIndex and OrderBill defaults.
            switch (vchType.ToString())
            {
                case SaleOrderBilltype:
                case BuyOrderBilltype:
                    table1 = "OrderIndex";
                    table2 = "OrderBill";
                    break;
                // Type "9" and OverflowBillType both read from BillIndex. The detail table is
                // losebill for "9" and overflowbill for the other.
                case "9":
                case OverflowBillType:
                    table1 = "BillIndex";
                    if (vchType.ToString() == "9")
                    {
                        table2 = "losebill";
                    }
                    else
                    {
                        table2 = "overflowbill";
                    }
                    break;
            }

            // The table names are spliced into the SQL only from the fixed strings above. The bill
            // code travels as the @ERPBillNo parameter.
            string sql = @"select top 1 s.UserCode kUserCode,b.UserCode bUserCode,a.* from " + table1 + @" a 
                                    left join Stock s on s.typeId=a.ktypeid
                                    left join Btype b on b.typeId=a.btypeid
                                    where a.Billcode=@ERPBillNo ;

                                    SELECT p.usercode PUserCode,p.fullName PFullName,pu.FullName as SaleUnitName,s.usercode kUserCode,b.etypeid,b.btypeid,p.IfUseGoodsNum,p.IfSerial,a.* 
                                    FROM " + table2 + @" a 
	                                inner join " + table1 + @" b on a.billNumberId=b.billNumberId
                                    left join ptype p on a.ptypeid=p.typeid
                                    left join PType_Units pu ON a.MUnitID = pu.UnitsId 
                                    left join Stock s on s.typeid=a.ktypeid 
	                                where b.Billcode=@ERPBillNo 
	                                order by a.id asc;
                                    select a.* from BillMulAccount a inner join " + table1 + " b on a.billNumberId=b.billNumberId and a.Billtype=b.Billtype" + @"
                                    where b.Billcode=@ERPBillNo";
            // Clearing the parameters first keeps values left over from earlier calls on this
            // connection out of the query.
            db.ClearParam();
            db.AddInParam("ERPBillNo", ERPBillNo);
            return db.GetDataSet(sql);

        }

    }
}
