/*
 * Turns a WMS callback into ERP purchase documents. AddBuyBill and the four-argument
 * AddBuyBackBill only assemble the request objects, and neither saves anything. For each WMS line
 * they look up the ERP product and its units, fill a price helper, and copy its figures onto a
 * detail row, adding them into the header totals as they go. The AddBuyBackBill and AddOtherInBill
 * overrides first work out the ERP bill number and refuse to continue if a bill of that type
 * already exists. They then load the ERP configuration into param, build the bill and send it
 * through the matching ToS3API call. Failures are recorded on raldalinUpOrder, and the callback
 * numbers are stored only after the ERP returns a bill id.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// 创建采购入库请求对象
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="erpNumber"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual FxERPS3BuyIndex AddBuyBill(IDataBase db, int shopID, string erpNumber, ParamAddCallBack param)
        {
            // This method reads param.raldalinConfigErp throughout, so the caller must load it
            // first. With an empty detail list the result is a header with no lines and every
            // total still zero.
            var orderDetailList = param.detail;

            // Header fields come from the resolved configuration. EID and Maker both take the
            // employee record id, and BID and DealBID both take the supplier record id.
            FxERPS3BuyIndex rbReceive = new FxERPS3BuyIndex();
            rbReceive.BillCode = erpNumber;//   "1111111111",
            rbReceive.EID = param.raldalinConfigErp.EtypeInfo.Erec;//   1,
            rbReceive.EFullName = param.raldalinConfigErp.EtypeInfo.DFullName;//  "测试",
            rbReceive.BillType = BuyBilltype;//   "34",
            rbReceive.SID = param.raldalinConfigErp.KtypeInfo.SId;//     1,
            rbReceive.SFullName = param.raldalinConfigErp.KtypeInfo.StypeName;//   "测试",
            rbReceive.KInID = param.raldalinConfigErp.KtypeInfo.Krec;//   1,
            rbReceive.KInFullName = param.raldalinConfigErp.KtypeInfo.KFullName;//   "11111",
            rbReceive.BillDate = param.billDate;//   "2016-12-12 00:00:01",
            rbReceive.Maker = param.raldalinConfigErp.EtypeInfo.Erec;//   1,
            rbReceive.MakerName = param.raldalinConfigErp.EtypeInfo.DFullName;//  "测试",
            rbReceive.DID = param.raldalinConfigErp.EtypeInfo.Did;//   1,
            rbReceive.DFullName = param.raldalinConfigErp.EtypeInfo.DFullName;//   "测试",
            // The strBackRemark prefix is placed before the WMS remark. Explain then takes the
            // "Comment" entry and Comment takes the "Summary" entry of the returned lookup.
            var SummaryAndComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark);////   "测试采购入库",
            rbReceive.Explain = SummaryAndComment["Comment"];
            rbReceive.Comment = SummaryAndComment["Summary"];
            rbReceive.CheckIndex = "1";
            rbReceive.BID = param.raldalinConfigErp.BtypeInfo.Brec;//   1,
            rbReceive.BFullName = param.raldalinConfigErp.BtypeInfo.BFullName;//   "11111",
            rbReceive.DealBID = param.raldalinConfigErp.BtypeInfo.Brec;//   1,
            rbReceive.DealBName = param.raldalinConfigErp.BtypeInfo.BFullName;//   "11111",
            rbReceive.AID = "0";//   "0",
            rbReceive.CID = param.raldalinConfigErp.BtypeInfo.CID;

            rbReceive.CFullName = "";//   "",
            // The money and quantity totals start at zero and are built up only by the per-line
            // additions at the end of the loop.
            rbReceive.TotalInMoney = 0;//   "0",
            rbReceive.NTotalInMoney = 0;//   "0",
            rbReceive.TotalMoney = 0;//   "0",
            rbReceive.NTotalMoney = 0;//   "0",
            rbReceive.PreferenceMoney = 0;//   "0",
            rbReceive.NPreferenceMoney = 0;//   "0",
            rbReceive.Tax = "0";//   "0",
            rbReceive.Discount = "1";//   "1",
            rbReceive.Rate = "1";//   "1",

            rbReceive.TotalQty = 0;//   "0",
            rbReceive.MultAType = "";//   "",
            rbReceive.DiscountMoney = 0;//   "0",
            rbReceive.NDiscountMoney = 0;//  "0",
            rbReceive.ServiceDiscountMoney = 0;//   "0",
            rbReceive.NServiceDiscountMoney = 0;//   "0",
            rbReceive.TaxMoney = 0;//  "0",
            rbReceive.NTaxMoney = 0;//  "0",
            // This reads BID and BillDate from the header, so both must be set before this line.
            rbReceive.AlertDay = GetAlertday(db, rbReceive.BID, rbReceive.BillDate).ToString();//  "1",
            rbReceive.Details = new List<FxERPS3BuyDetail>();

            // Computed once per bill. It decides whether lines without batch tracking still carry
            // the WMS manufacture and validity dates.
            bool setDateFlag = IsSetDate(param.RaldalinConfig.ExtInfo);

            // The product service is resolved per shop, and every line below uses it for product
            // and unit lookups.
            var productBusi = SyncFactory.GetProduct(shopID.ToString());

            int orderDetailIndex = 1;
            foreach (var orderDetail in orderDetailList)
            {
                // Each SKU is looked up on its own. If any one is missing, the WMSException with
                // code -2 stops the whole bill, so no partial bill is returned.
                var eid = productBusi.GetErpProductByEcNo(db, shopID, new List<string> { orderDetail.skuNo })?.FirstOrDefault();
                if (eid == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + orderDetail.skuNo);
                }

                // The ERP product id is wrapped in single quotes before being passed. The rows
                // returned are used both to pick the line's unit and to find the secondary unit
                // below.
                var unitList = productBusi.GetProductUnitByPtypeId(db, "'" + eid.ERPType + "'");
                var unit = GetUnit(eid.ERPType, unitList, new List<ParamCallBackDetail> { orderDetail });


                // setHelper is given the WMS line and fills the helper. Every quantity, price,
                // discount and tax figure on the detail is then copied from the helper.
                IxsaVanS3PriceHelper helper = new IxsaVanS3PriceHelper();
                setHelper(orderDetail, helper);

                // The unit row picked by GetUnit supplies the unit id and unit rate the line is
                // priced in.
                helper.MUID = unit["UnitsId"].ToString();
                helper.MUnitRate = unit["UnitRate"].ToDecimalIfNull(1);

                // This takes the first unit row with RateType 1. If there is no such row, or its
                // rate is not above zero, nQty and nUnitID keep whatever setHelper gave them.
                var nUnit = unitList.Select("RateType=1").FirstOrDefault();
                if (nUnit != null)
                {
                    helper.nUnitRate = nUnit["UnitRate"].ToDecimalIfNull(0);
                    if (helper.nUnitRate > 0)
                    {
                        // Example: a Qty of 24 with a unit rate of 12 gives nQty = 2.
                        helper.nQty = helper.Qty / helper.nUnitRate;
                        helper.nUnitID = nUnit["UnitsId"].ToInt32IfNull(0);
                    }
                }

                FxERPS3BuyDetail rbReceiveDetail = new FxERPS3BuyDetail();
                // Row indexes start at "1" and go up by one for each line, so the second line gets
                // "2".
                rbReceiveDetail.__RowIndex = orderDetailIndex.ToString();
                orderDetailIndex++;
                rbReceiveDetail.SID = param.raldalinConfigErp.KtypeInfo.SId;//  1,
                rbReceiveDetail.KID = param.raldalinConfigErp.KtypeInfo.Krec;//   1,
                rbReceiveDetail.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;//   "测试仓库",
                // A null cargo id on the warehouse config becomes "0".
                rbReceiveDetail.CargoID = param.raldalinConfigErp.KtypeInfo.CargoId ?? "0";// "0",
                rbReceiveDetail.CargoFullName = "";//   "",
                rbReceiveDetail.PID = eid.ERPType;//   1,
                rbReceiveDetail.CostingMethod = "0";// "0",
                rbReceiveDetail.UserCode = eid.ErpProductNo;//   "1111",
                rbReceiveDetail.FullName = eid.ErpProductName;//   "营养多多1",
                rbReceiveDetail.IsService = eid.IsService;//   false,
                rbReceiveDetail.Qty = helper.Qty;
                rbReceiveDetail.MQty = helper.MQty;
                rbReceiveDetail.Tax = helper.Tax;
                rbReceiveDetail.Discount = helper.Discount;
                rbReceiveDetail.DiscountTotal = helper.DiscountTotal;
                rbReceiveDetail.NDiscountTotal = helper.NDiscountTotal;
                rbReceiveDetail.TaxTotal = helper.TaxTotal;
                rbReceiveDetail.NTaxTotal = helper.NTaxTotal;
                rbReceiveDetail.Total = helper.Total;
                rbReceiveDetail.NTotal = helper.NTotal;
                rbReceiveDetail.TaxMoney = helper.TaxMoney;
                rbReceiveDetail.NTaxMoney = helper.NTaxMoney;
                rbReceiveDetail.Price = helper.Price;
                rbReceiveDetail.NPrice = helper.NPrice;
                rbReceiveDetail.MPrice = helper.MPrice;
                rbReceiveDetail.NMPrice = helper.NMPrice;
                rbReceiveDetail.DiscountPrice = helper.DiscountPrice;
                rbReceiveDetail.MDiscountPrice = helper.MDiscountPrice;
                rbReceiveDetail.NDiscountPrice = helper.NDiscountPrice;
                rbReceiveDetail.NMDiscountPrice = helper.NMDiscountPrice;
                rbReceiveDetail.TaxPrice = helper.TaxPrice;
                rbReceiveDetail.MTaxPrice = helper.MTaxPrice;
                rbReceiveDetail.NTaxPrice = helper.NTaxPrice;
                rbReceiveDetail.NMTaxPrice = helper.NMTaxPrice;
                rbReceiveDetail.MUID = helper.MUID;
                rbReceiveDetail.MUnitRate = helper.MUnitRate;
                rbReceiveDetail.MUnitMsg = "";//   "",
                // Only batch-tracked products (IsJobNumber 1) carry the WMS batch number, and
                // their dates are always copied.
                if (eid.IsJobNumber == 1)
                {
                    rbReceiveDetail.GoodsNumber = orderDetail.batchNumber;//   "111",
                    rbReceiveDetail.ProduceDate = orderDetail.manufactureDate;//   "2018-10-11 15:07:04",
                    rbReceiveDetail.ValidDate = orderDetail.validityDate;//   "2018-10-11 15:07:04",
                }
                else
                {
                    rbReceiveDetail.GoodsNumber = "";
                    // For lines without batch tracking, the batch number stays empty and the dates
                    // are copied only when the shop's ExtInfo setting allows it. Otherwise they
                    // are empty strings.
                    rbReceiveDetail.ProduceDate = setDateFlag ? orderDetail.manufactureDate : "";//   "2018-10-11 15:07:04",
                    rbReceiveDetail.ValidDate = setDateFlag ? orderDetail.validityDate : "";//   "2018-10-11 15:07:04",
                }
                // The line remark goes through SubOrderCommentLength with 255 as the length.
                rbReceiveDetail.Remarks = OrderImportUtil.SubOrderCommentLength(orderDetail.remark, 255);//   "11",
                // UID is the product's own unit id. The Float fields carry the secondary unit
                // found above.
                rbReceiveDetail.UID = eid.unitId.ToString();//   1,
                rbReceiveDetail.FloatUID = helper.nUnitID.ToString();//   1,
                rbReceiveDetail.FloatUnitMsg = "";//   "",
                rbReceiveDetail.FloatUnit = "";//   "",
                rbReceiveDetail.FloatQty = helper.nQty.ToString();//   "1",
                rbReceiveDetail.FloatUnitRate = helper.nUnitRate.ToString();//   "1",
                rbReceiveDetail.IsInputCostPrice = "true";//   "true",
                rbReceiveDetail.InputCostPrice = "0";//   "0",
                rbReceiveDetail.GoodsCostPrice = "0";//   "0",
                // The gift flag is worked out from the WMS goods status by the interface's static
                // helper.
                rbReceiveDetail.IsGift = IWMS.GoodsIsGift(orderDetail.goodsStatus);
                rbReceiveDetail.PriceSource = "";//  "",
                // These three order-link fields are set only on purchase lines. The return builder
                // leaves them alone.
                rbReceiveDetail.OrderBillID = "-1";
                rbReceiveDetail.OrderBillNumberID = "-1";
                rbReceiveDetail.OrderBillType = "0";

                rbReceive.Details.Add(rbReceiveDetail);

                // Header totals are running sums of the line figures. Example: two lines with
                // TaxTotal 100 and 50 and Qty 3 and 2 give TotalMoney 150 and TotalQty 5.
                rbReceive.TotalMoney += rbReceiveDetail.TaxTotal;
                rbReceive.NTotalMoney += rbReceiveDetail.NTaxTotal;
                rbReceive.DiscountMoney += rbReceiveDetail.DiscountTotal;
                rbReceive.NDiscountMoney += rbReceiveDetail.NDiscountTotal;
                rbReceive.TaxMoney += rbReceiveDetail.TaxMoney;
                rbReceive.NTaxMoney += rbReceiveDetail.NTaxMoney;
                rbReceive.TotalQty += rbReceiveDetail.Qty;
            }

            return rbReceive;
        }

        /// <summary>
        /// 采购退货
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string AddBuyBackBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // A number supplied by the caller is kept. Otherwise one is derived from the WMS bill
            // number, so that repeated callbacks for the same WMS bill point at the same ERP
            // number.
            var ERPBillNo = param.ERPBillNo;
            if (ERPBillNo.IsNullOrEmpty())
            {
                ERPBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            }

            // "6" is the bill type the return builder writes. Any existing row means this WMS bill
            // was already posted. StopCallBack is then thrown with the existing number attached,
            // and nothing new is sent.
            var billDataSet = GetBillIndex(db, ERPBillNo, "6");
            if (billDataSet != null && billDataSet.Tables.Count > 0 && billDataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + ERPBillNo, ERPBillNo);
            }

            // These callback fields pick which warehouse, employee and user settings GetErpConfig
            // resolves.
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.empNo = param.empNo;
            paramConfig.userNo = param.userNo;
            paramConfig.userName = param.userName;
            // The ERP configuration must be resolved before the bill is built, because the builder
            // reads employee, warehouse, supplier and branch data from param.raldalinConfigErp and
            // would fail on a null reference without it.
            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);

            try
            {
                // This calls the four-argument overload, which only builds the request object.
                // Sending happens below.
                var fxs3BuyBackIndex = AddBuyBackBill(db, shopId, ERPBillNo, param);
                // An isDraft of "2" sets Draft to false on the header and on every detail, and the
                // same flag goes to the send call.
                var isDraft = param.isDraft == "2";
                if (isDraft)
                {
                    fxs3BuyBackIndex.Draft = false;
                    fxs3BuyBackIndex.Details.ForEach(p => p.Draft = false);
                }

                var rtn = ToS3APIBuyBackBill(db, raldalinUpOrder.ShopId, fxs3BuyBackIndex, isDraft);
                // The order record is updated before throwing, so the caller still sees the ERP's
                // first error message and IsSync 3 after catching the exception.
                if (rtn.Errors != null && rtn.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = rtn.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(rtn.Code, "单据回调失败。" + rtn.Errors[0].ErrorMessage);
                }
                // A response without errors but with BillNumberid 0 is also treated as failed, and
                // the ERP's message is recorded the same way.
                if (rtn.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = rtn.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(rtn.Code, "单据回调失败。" + rtn.Result.Message);
                }
            }
            catch (WMSException wex)
            {
                throw wex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // These are reached only after the ERP returns a non-zero bill id, so the callback
            // numbers are never stored for a failed send.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = ERPBillNo;

            return ERPBillNo;
        }

        /// <summary>
        /// 创建采购退货入库请求对象
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="erpNumber"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual FxERPS3BuyBackIndex AddBuyBackBill(IDataBase db, int shopID, string erpNumber, ParamAddCallBack param)
        {
            // This mirrors AddBuyBill but builds a return. It uses the fixed bill type "6", takes
            // goods out of the configured warehouse (KOutID), and stores several header and line
            // figures as strings.
            var orderDetailList = param.detail;

            FxERPS3BuyBackIndex rbReceive = new FxERPS3BuyBackIndex();
            rbReceive.BillCode = erpNumber;//   "1111111111",
            rbReceive.EID = param.raldalinConfigErp.EtypeInfo.Erec;//   1,
            rbReceive.EFullName = param.raldalinConfigErp.EtypeInfo.DFullName;//  "测试",
            rbReceive.BillType = "6";//   "6",
            rbReceive.SID = param.raldalinConfigErp.KtypeInfo.SId;//     1,
            rbReceive.SFullName = param.raldalinConfigErp.KtypeInfo.StypeName;//   "测试",
            rbReceive.KOutID = param.raldalinConfigErp.KtypeInfo.Krec;//   1,
            rbReceive.BillDate = param.billDate;//   "2016-12-12 00:00:01",
            rbReceive.Maker = param.raldalinConfigErp.EtypeInfo.Erec;//   1,
            rbReceive.MakerName = param.raldalinConfigErp.EtypeInfo.DFullName;//  "测试",
            rbReceive.DID = param.raldalinConfigErp.EtypeInfo.Did;//   1,
            rbReceive.DFullName = param.raldalinConfigErp.EtypeInfo.DFullName;//   "测试",
            // Explain and Comment are filled the same crossed way as on the purchase bill.
            var SummaryAndComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark);//   "测试采购退货入库",
            rbReceive.Explain = SummaryAndComment["Comment"];
            rbReceive.Comment = SummaryAndComment["Summary"];
            rbReceive.CheckIndex = 1;//   1,
            rbReceive.Draft = false;
            rbReceive.BID = param.raldalinConfigErp.BtypeInfo.Brec;//   1,
            rbReceive.BFullName = param.raldalinConfigErp.BtypeInfo.BFullName;//   "11111",
            rbReceive.DealBID = param.raldalinConfigErp.BtypeInfo.Brec;//   1,
            rbReceive.DealBName = param.raldalinConfigErp.BtypeInfo.BFullName;//   "11111",
            rbReceive.AID = "0";//   "0",
            rbReceive.CID = param.raldalinConfigErp.BtypeInfo.CID;

            rbReceive.CFullName = "";//   "",
            rbReceive.TotalInMoney = "0";//   "0",
            rbReceive.NTotalInMoney = "0";//   "0",
            rbReceive.TotalMoney = 0;//   "0",
            rbReceive.NTotalMoney = 0;//   "0",
            rbReceive.PreferenceMoney = 0;//   "0",
            rbReceive.NPreferenceMoney = 0;//   "0",
            rbReceive.Tax = "0";//   "0",
            rbReceive.Discount = "1";//   "1",
            rbReceive.Rate = "1";//   "1",

            rbReceive.TotalQty = 0;//   "0",
            rbReceive.MultAType = "";//   "",
            rbReceive.DiscountMoney = 0;//   "0",
            rbReceive.NDiscountMoney = 0;//  "0",
            rbReceive.ServiceDiscountMoney = "0";//   "0",
            rbReceive.NServiceDiscountMoney = "0";//   "0",
            rbReceive.TaxMoney = 0;//  "0",
            rbReceive.NTaxMoney = 0;//  "0",
            // As in the purchase builder, AlertDay depends on BID and BillDate having already been
            // set.
            rbReceive.AlertDay = GetAlertday(db, rbReceive.BID, rbReceive.BillDate).ToString();//  "1",
            rbReceive.Details = new List<FxERPS3BuyBackDetail>();

            bool setDateFlag = IsSetDate(param.RaldalinConfig.ExtInfo);

            var productBusi = SyncFactory.GetProduct(shopID.ToString());

            int orderDetailIndex = 1;
            foreach (var orderDetail in orderDetailList)
            {
                var eid = productBusi.GetErpProductByEcNo(db, shopID, new List<string> { orderDetail.skuNo })?.FirstOrDefault();
                if (eid == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + orderDetail.skuNo);
                }

                var unitList = productBusi.GetProductUnitByPtypeId(db, "'" + eid.ERPType + "'");
                var unit = GetUnit(eid.ERPType, unitList, new List<ParamCallBackDetail> { orderDetail });
                // Before the line is built, batch-tracked products are passed to CheckBatch along
                // with the ERP config, the WMS line, the product id as an int and bill type 6. If
                // it throws, the return is abandoned.
                if (eid.IsJobNumber == 1)
                {
                    CheckBatch(db, param.raldalinConfigErp, orderDetail, eid.ERPType.ToInt32IfNull(0), "6".ToInt32IfNull(0));
                }


                IxsaVanS3PriceHelper helper = new IxsaVanS3PriceHelper();
                setHelper(orderDetail, helper);

                helper.MUID = unit["UnitsId"].ToString();
                helper.MUnitRate = unit["UnitRate"].ToDecimalIfNull(1);

                var nUnit = unitList.Select("RateType=1").FirstOrDefault();
                if (nUnit != null)
                {
                    helper.nUnitRate = nUnit["UnitRate"].ToDecimalIfNull(0);
                    if (helper.nUnitRate > 0)
                    {
                        helper.nQty = helper.Qty / helper.nUnitRate;
                        helper.nUnitID = nUnit["UnitsId"].ToInt32IfNull(0);
                    }
                }

                FxERPS3BuyBackDetail rbReceiveDetail = new FxERPS3BuyBackDetail();
                rbReceiveDetail.__RowIndex = orderDetailIndex.ToString();
                orderDetailIndex++;
                rbReceiveDetail.SID = param.raldalinConfigErp.KtypeInfo.SId;//  1,
                rbReceiveDetail.KID = param.raldalinConfigErp.KtypeInfo.Krec;//   1,
                rbReceiveDetail.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;//   "测试仓库",
                rbReceiveDetail.CargoID = param.raldalinConfigErp.KtypeInfo.CargoId ?? "0";// "0",
                rbReceiveDetail.CargoFullName = "";//   "",
                rbReceiveDetail.PID = eid.ERPType;//   1,
                rbReceiveDetail.CostingMethod = "0";// "0",
                rbReceiveDetail.UserCode = eid.ErpProductNo;//   "1111",
                rbReceiveDetail.FullName = eid.ErpProductName;//   "营养多多1",
                rbReceiveDetail.IsService = eid.IsService;//   false,
                rbReceiveDetail.Qty = helper.Qty;
                rbReceiveDetail.MQty = helper.MQty;
                // On return lines, Tax, Discount, TaxTotal, NTaxTotal and the discount and tax
                // prices are stored as strings, while the remaining figures stay numeric.
                rbReceiveDetail.Tax = helper.Tax.ToString();
                rbReceiveDetail.Discount = helper.Discount.ToString();
                rbReceiveDetail.DiscountTotal = helper.DiscountTotal;
                rbReceiveDetail.NDiscountTotal = helper.NDiscountTotal;
                rbReceiveDetail.TaxTotal = helper.TaxTotal.ToString();
                rbReceiveDetail.NTaxTotal = helper.NTaxTotal.ToString();
                rbReceiveDetail.Total = helper.Total;
                rbReceiveDetail.NTotal = helper.NTotal;
                rbReceiveDetail.TaxMoney = helper.TaxMoney;
                rbReceiveDetail.NTaxMoney = helper.NTaxMoney;
                rbReceiveDetail.Price = helper.Price;
                rbReceiveDetail.NPrice = helper.NPrice;
                rbReceiveDetail.MPrice = helper.MPrice;
                rbReceiveDetail.NMPrice = helper.NMPrice;
                rbReceiveDetail.DiscountPrice = helper.DiscountPrice.ToString();
                rbReceiveDetail.MDiscountPrice = helper.MDiscountPrice;
                rbReceiveDetail.NDiscountPrice = helper.NDiscountPrice.ToString();
                rbReceiveDetail.NMDiscountPrice = helper.NMDiscountPrice;
                rbReceiveDetail.TaxPrice = helper.TaxPrice.ToString();
                rbReceiveDetail.MTaxPrice = helper.MTaxPrice;
                rbReceiveDetail.NTaxPrice = helper.NTaxPrice.ToString();
                rbReceiveDetail.NMTaxPrice = helper.NMTaxPrice;
                rbReceiveDetail.MUID = helper.MUID;
                rbReceiveDetail.MUnitRate = helper.MUnitRate;
                rbReceiveDetail.MUnitMsg = "";//   "",

                // Batch and date handling is the same as on purchase lines. The batch-tracked
                // branch always copies the WMS batch and dates.
                if (eid.IsJobNumber == 1)
                {
                    rbReceiveDetail.GoodsNumber = orderDetail.batchNumber;//   "111",
                    rbReceiveDetail.ProduceDate = orderDetail.manufactureDate;//   "2018-10-11 15:07:04",
                    rbReceiveDetail.ValidDate = orderDetail.validityDate;//   "2018-10-11 15:07:04",
                }
                else
                {
                    rbReceiveDetail.GoodsNumber = "";
                    rbReceiveDetail.ProduceDate = setDateFlag ? orderDetail.manufactureDate : "";//   "2018-10-11 15:07:04",
                    rbReceiveDetail.ValidDate = setDateFlag ? orderDetail.validityDate : "";//   "2018-10-11 15:07:04",
                }
                rbReceiveDetail.Remarks = OrderImportUtil.SubOrderCommentLength(orderDetail.remark, 255);//   "11",
                rbReceiveDetail.UID = eid.unitId.ToString();//   1,
                rbReceiveDetail.FloatUID = helper.nUnitID.ToString();//   1,
                rbReceiveDetail.FloatUnitMsg = "";//   "",
                rbReceiveDetail.FloatUnit = "";//   "",
                rbReceiveDetail.FloatQty = helper.nQty.ToString();//   "1",
                rbReceiveDetail.FloatUnitRate = helper.nUnitRate.ToString();//   "1",
                rbReceiveDetail.IsInputCostPrice = "true";//   "true",
                rbReceiveDetail.InputCostPrice = "0";//   "0",
                rbReceiveDetail.GoodsCostPrice = "0";//   "0",
                rbReceiveDetail.IsGift = IWMS.GoodsIsGift(orderDetail.goodsStatus);
                rbReceiveDetail.PriceSource = "";//  "",

                rbReceive.Details.Add(rbReceiveDetail);

                // The line's TaxTotal and NTaxTotal are strings here, so the money totals are
                // summed from the numeric helper values. The other totals still come from the
                // detail.
                rbReceive.TotalMoney += helper.TaxTotal;
                rbReceive.NTotalMoney += helper.NTaxTotal;
                rbReceive.DiscountMoney += rbReceiveDetail.DiscountTotal;
                rbReceive.NDiscountMoney += rbReceiveDetail.NDiscountTotal;
                rbReceive.TaxMoney += rbReceiveDetail.TaxMoney;
                rbReceive.NTaxMoney += rbReceiveDetail.NTaxMoney;
                rbReceive.TotalQty += rbReceiveDetail.Qty;
            }

            // With an empty detail list, the return header has no lines and all totals stay zero.
            return rbReceive;
        }


        /// <summary>
        /// 其他入库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string AddOtherInBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // This follows the same number, duplicate and config steps as the purchase return, but
            // checks against OtherInOrderVchtype instead of "6".
            var ERPBillNo = param.ERPBillNo;
            if (ERPBillNo.IsNullOrEmpty())
            {
                ERPBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            }

            // Any existing bill of this type for the number stops the callback, with that number
            // attached to the StopCallBack exception.
            var billDataSet = GetBillIndex(db, ERPBillNo, OtherInOrderVchtype);
            if (billDataSet != null && billDataSet.Tables.Count > 0 && billDataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + ERPBillNo, ERPBillNo);
            }

            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.empNo = param.empNo;
            paramConfig.userNo = param.userNo;
            paramConfig.userName = param.userName;
            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);


            try
            {
                // The four-argument overload builds the goods-receipt request from param, which
                // now holds the resolved ERP config.
                var fxERPS3Sale = AddOtherInBill(db, shopId, ERPBillNo, param);

                // An isDraft of "2" sets Draft to false on the header, and each detail copies the
                // header's value.
                bool isDraft = param.isDraft == "2";
                if (isDraft)
                {
                    fxERPS3Sale.Draft = false;
                    fxERPS3Sale.Details.ForEach(p => p.Draft = fxERPS3Sale.Draft);
                }

                // Errors and a zero bill id are handled as in the purchase return: the message and
                // IsSync 3 go on raldalinUpOrder, then a WMSException carrying the response code
                // is thrown.
                var rtn = ToS3APIOtherInBill(db, shopId, fxERPS3Sale, isDraft);
                if (rtn.Errors != null && rtn.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = rtn.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(rtn.Code, "单据回调失败。" + rtn.Errors[0].ErrorMessage);
                }
                if (rtn.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = rtn.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(rtn.Code, "单据回调失败。" + rtn.Result.Message);
                }
            }
            catch (WMSException wex)
            {
                throw wex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // The WMS and ERP numbers are stored only once the send has succeeded, and the ERP
            // number is returned to the caller.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = ERPBillNo;

            return ERPBillNo;
        }

    }
}
