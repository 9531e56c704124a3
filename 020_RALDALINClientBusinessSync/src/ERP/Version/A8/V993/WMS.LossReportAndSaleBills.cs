/*
 * Turns warehouse callback data into ERP loss, overflow and sales documents by calling stored
 * procedures. AddBillIndex inserts a bill header with zero totals and returns the new bill number
 * id. AddReportDetail then loads the lines into a table-valued parameter, inserts them, and writes
 * the summed quantity and amount back onto that header. AddSaleBill and AddSaleOrderBill reject
 * numbers that already exist and load the ERP config onto the callback parameter. They run the
 * header, detail and draft-quantity steps in one transaction that rolls back on any exception, and
 * a sales bill may then be posted outside it. Each query or procedure takes the parameters staged
 * just before it on the shared db object through AddInParam.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 接口最新版本  继承基础版本 和 原二次开发项目 
    /// </summary>
    public partial class WMS : A8.V992.WMS
    {
        /// <summary>
        /// Inserts a bill header through Gp_InsertBillIndex and returns the id the procedure
        /// reports. Any negative return value becomes an exception, so a caller only ever receives
        /// a non-negative id.
        /// </summary>
        public virtual int AddBillIndex(IDataBase db, ParamAddCallBack param, string erpNumber, int vchType,
            int alertDay = 9999, int otherinouttype = -1)
        {
            var period = GetPeriod(db);
            var atypeid = "";
            // Overflow bills and type 9 are written with empty counterparty ids, and their
            // atypeid1 stays empty.
            if (vchType == OverflowBillType.ToInt32IfNull(0) || vchType == "9".ToInt32IfNull(0))
            {
                db.AddInParam("BtypeId", "");
                db.AddInParam("DEALBTYPEID", "");
            }
            else
            {
                // Only types other than other-in and other-out look up an account id from the
                // header storage's StypeID. Other-in and other-out keep atypeid1 empty but still
                // take the configured counterparties.
                if (vchType != OtherInOrderVchtype.ToInt32IfNull(0) &&
                    vchType != OtherOutOrderVchtype.ToInt32IfNull(0))
                {
                    atypeid = GetAtypeid(db, param.raldalinConfigErp.KtypeInfo.StypeID, vchType.ToString());
                }

                db.AddInParam("BtypeId", param.raldalinConfigErp.BTypeId);
                db.AddInParam("DEALBTYPEID", param.raldalinConfigErp.BTypeId2);
            }

            // An empty or unparsable billDate falls back to the current date, and only the day
            // part is sent.
            db.AddInParam("BillDate", param.billDate.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", erpNumber);
            db.AddInParam("BillType", vchType);
            var orderRemark = "第三方添加 单号:" + param.WMSBillNo + " ";
            // The remark always starts with the WMS bill number. GetSummaryOrComment returns a
            // dictionary whose Summary and Comment entries fill the two text fields.
            var dic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, orderRemark + param.remark, "", "");
            db.AddInParam("Comment", dic["Summary"]);
            db.AddInParam("Explain", dic["Comment"]);
            db.AddInParam("ATypeID", "");
            db.AddInParam("PTypeID", "");
            db.AddInParam("ETypeID", param.raldalinConfigErp.ETypeId);
            db.AddInParam("KTypeID", param.raldalinConfigErp.KTypeId);
            db.AddInParam("KTypeID2", "");
            db.AddInParam("IfCheck", "f");
            db.AddInParam("CheckE", param.raldalinConfigErp.ETypeId);
            // Totals start at zero. AddReportDetail overwrites totalqty, totalmoney and
            // NTotalMoney after its lines are inserted.
            db.AddInParam("TotalMoney", 0);
            db.AddInParam("TotalQty", 0);
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("Tax", 0);
            db.AddInParam("szPeriod", period);
            db.AddInParam("Draft", 1);
            db.AddInParam("RedWord", 0);
            db.AddInParam("OrderID", -1);
            db.AddInParam("DtypeId", param.raldalinConfigErp.EtypeInfo.DtypeID);
            db.AddInParam("VipCardID", -1);
            db.AddInParam("JieJianBillNumberID", -1);
            db.AddInParam("JieJianID", -1);
            db.AddInParam("BaoXiuBillNumberID", -1);
            db.AddInParam("BaoXiuID", -1);
            db.AddInParam("STypeID", param.raldalinConfigErp.KtypeInfo.StypeID);
            db.AddInParam("completedate", "9999-12-31 23:59:59");
            db.AddInParam("billstate", 1);
            db.AddInParam("ifmulaccount", 0);
            db.AddInParam("vipczmoney", 0);
            db.AddInParam("otherinouttype", otherinouttype);
            db.AddInParam("czbeforetimes", 0);
            db.AddInParam("PosBillType", 0);
            db.AddInParam("sharemode", 0);
            db.AddInParam("TransportId", "");
            db.AddInParam("IsFreightMoney", 0);
            db.AddInParam("FreightAddr", null);
            db.AddInParam("freightperson", null);
            db.AddInParam("freighttel", null);
            db.AddInParam("cid", 1);
            db.AddInParam("rate", 1);
            db.AddInParam("ntotalmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            db.AddInParam("npreferencemoney", 0);
            db.AddInParam("nvipczmoney", 0);
            db.AddInParam("atypeid1", atypeid);
            db.AddInParam("billproperty", -1);
            db.AddInParam("ncompletetotal", 0);
            db.AddInParam("isini", 0);
            db.AddInParam("ATID", 0);
            db.AddInParam("completetotal", 0);
            db.AddInParam("IfCargo", 0);
            db.AddInParam("IfInvoice", 0);
            db.AddInParam("invoicemoney", 0);
            db.AddInParam("ninvoicemoney", 0);
            db.AddInParam("importtype", 0);
            db.AddInParam("AssetBusinessTypeId", 0);
            db.AddInParam("promoruleid", 0);
            db.AddInParam("beforepromobillnumberid", 0);
            db.AddInParam("AlertDay", alertDay);
            // The return parameter has to be registered before ExecProc, or GetReturnValue has
            // nothing to read.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            var result = db.GetReturnValue<int>();
            // The listed codes get specific messages, any other negative value such as -6 gets the
            // generic one, and zero or above passes through as the id.
            switch (result)
            {
                case -1:
                    throw new Exception("版本号为空或试用版已录入超过200条单据");
                case -2:
                    throw new Exception("录单日期小于本期开始日期");
                case -3:
                    throw new Exception("检查程序版本错误");
                case -4:
                    throw new Exception("录单日期必须与当前日期一致");
                case -5:
                    throw new Exception("更新单据发生错误");
                case -8:
                    throw new Exception("开单时间大于开账期初时间");
                default:
                    if (result < 0)
                    {
                        throw new Exception("存储过程未知错误");
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Inserts loss or overflow lines for header indexId and returns an empty string on
        /// success. It returns a message instead of throwing only when there are no lines. Each
        /// line overwrites param.raldalinConfigErp's warehouse, so after the call it holds the last
        /// line's warehouse.
        /// </summary>
        public virtual string AddReportDetail(IDataBase db, int indexId, int shopId, ParamAddCallBack param,
            int vchType)
        {
            #region//报表明细//

            var list = param.detail;
            if (list == null || list.Count < 1)
            {
                return "报损单无明细信息！";
            }

            // Selecting from an empty variable of the table type gives a DataTable with exactly
            // the columns the detail procedure expects, and no rows.
            const string tableSql = "declare @p1 dbo.TBType_LoseOverFlowBill; select * from @p1";
            var config = new ParamConfig {shopId = shopId};
            IProduct product = SyncFactory.GetProduct(shopId.ToString());
            var qty = 0.0m;
            var money = 0.0m;
            DataTable dt = db.GetDataTable(tableSql);
            var showOrder = 1;
            decimal price,
                assPrice,
                total;
            var isShowMDate = IsSetDate(param.RaldalinConfig.ExtInfo);
            var headKTypeId = param.raldalinConfigErp.KTypeId;
            var headKtypeInfo = param.raldalinConfigErp.KtypeInfo;
            foreach (var c in list)
            {
                // Each SKU is resolved on its own, and a SKU with no ERP product aborts the whole
                // method with code -2.
                var plist = product.GetErpProductByEcNo(db, shopId, new List<string> {c.skuNo});
                var pinfo = plist?.FirstOrDefault();
                if (pinfo == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + c.skuNo);
                }

                // The product id is wrapped in quotes because the lookup takes it as a SQL
                // literal.
                var units = product.GetProductUnitByPtypeId(db, "'" + pinfo.ERPType + "'");
                var detailParam = c.Copy<ParamCallBackDetail>();

                // GetUnit works on a copy of the line, so the line itself is not changed by the
                // unit lookup.
                var rowunit = GetUnit(pinfo.ERPType, units, new List<ParamCallBackDetail> {detailParam});
                // When a line names a different storage than the header, the ERP config is
                // reloaded and overwrites the warehouse on param. Lines using the header's storage
                // get the header's warehouse back.
                if (param.storageNo != c.storageNo)
                {
                    config.shopId = shopId;
                    config.storageNo = c.storageNo;
                    config.OwnerName = param.OwnerName;
                    var erpConfig = GetErpConfig(db, config, param.RaldalinConfig);
                    param.raldalinConfigErp.KTypeId = erpConfig.KTypeId;
                    param.raldalinConfigErp.KtypeInfo = erpConfig.KtypeInfo;
                }
                else
                {
                    param.raldalinConfigErp.KTypeId = headKTypeId;
                    param.raldalinConfigErp.KtypeInfo = headKtypeInfo;
                }

                #region 如果商品不启用 批号 日期

                // For products without batch tracking the batch number is always cleared. The
                // dates are kept only when the shop config asks for them.
                if (pinfo.IsJobNumber == 0)
                {
                    c.batchNumber = "";
                    c.manufactureDate = isShowMDate ? c.manufactureDate : "";
                    c.validityDate = isShowMDate ? c.validityDate : "";
                }

                #endregion

                #region
                var drNew = dt.NewRow();
                drNew["BillNumberID"] = indexId;
                drNew["PtypeID"] = pinfo.ERPType;
                drNew["Qty"] = c.qty;
                drNew["Comment"] = OrderImportUtil.SubOrderCommentLength(c.remark, 255); //限制长度
                drNew["IsUnit2"] = 0;
                // Serial numbers are checked against the quantity only when the product has
                // serials enabled. Otherwise zero is passed.
                drNew["Serial"] = GetSerial(pinfo.IsEnableSerial.ToBool() ? c.qty.ToDecimalIfNull() : 0,
                    c.serialNo);
                drNew["InputCostPrice"] = 0;
                drNew["GoodsNumber"] = c.batchNumber;
                drNew["ProduceDate"] = c.manufactureDate;
                drNew["ValidDate"] = c.validityDate;
                drNew["GoodsBTypeID"] = "";
                drNew["GoodsCostPrice"] = "-1";
                drNew["HandZeroCost"] = "0";
                drNew["STypeID"] = param.raldalinConfigErp.KtypeInfo.StypeID;
                // The base unit comes from the unit row flagged IsDefaultUnit=1. The M columns
                // come from the unit GetUnit chose for this line.
                drNew["UnitId"] = units.Select("IsDefaultUnit=1").First()?["UnitsId"];
                drNew["MUnitId"] = rowunit["UnitsId"];
                drNew["MQty"] = c.assQty;
                drNew["MUnitRate"] = rowunit["UnitRate"].ToDecimalIfNull(1);
                drNew["MUnitMsg"] = "";
                // rowunit is reused here for the unit with RateType=1, which drives the N columns.
                rowunit = units.Select("RateType=1").FirstOrDefault();
                if (rowunit != null)
                {
                    if (rowunit["UnitRate"].ToDecimalIfNull() > 0)
                    {
                        drNew["NUnitId"] = rowunit["UnitsId"];
                        // NQty converts the base quantity through the unit's rate. For example,
                        // qty 24 with UnitRate 12 gives NQty 2. A rate of zero or below skips this
                        // block.
                        drNew["NQty"] = c.qty.ToDecimalIfNull() / rowunit["UnitRate"].ToDecimalIfNull();
                        drNew["UnitRate"] = rowunit["UnitRate"];
                    }
                }
                else
                {
                    drNew["NUnitId"] = 0;
                    drNew["NQty"] = 0;
                    drNew["UnitRate"] = 0;
                }

                drNew["NUnitMsg"] = "";
                drNew["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                drNew["ItemId"] = 0;
                drNew["IsCombined"] = 0;
                drNew["ShowOrder"] = showOrder;
                showOrder++;
                drNew["KTypeID"] = param.raldalinConfigErp.KTypeId;
                drNew["ifWX"] = 0;
                price = c.price.ToDecimalIfNull();
                assPrice = c.assPrice.ToDecimalIfNull();
                total = c.total.ToDecimalIfNull();
                // If any of the three prices is missing or non-positive, all three are replaced
                // from the current cost, but only when that cost's Price is above zero.
                if (price <= 0 || assPrice <= 0 || total <= 0)
                {
                    var buyprice = GetPtypeBuyPrice(db, pinfo.ERPType, param.raldalinConfigErp.KTypeId,
                        c.qty.ToDecimalIfNull());
                    if (buyprice != null && buyprice["Price"].ToDecimalIfNull() > 0)
                    {
                        price = buyprice["Price"].ToDecimalIfNull();
                        if (c.assQty.ToDecimalIfNull() != 0)
                            assPrice = buyprice["Total"].ToDecimalIfNull() / c.assQty.ToDecimalIfNull();
                        total = buyprice["Total"].ToDecimalIfNull();
                    }
                }

                drNew["Price"] = price;
                drNew["MPrice"] = assPrice;
                drNew["Total"] = total;
                dt.Rows.Add(drNew);
                #endregion

                // The header totals are summed from the final per-line values, including any cost
                // fallback.
                qty += c.qty.ToDecimalIfNull();
                money += total;
            }

            db.AddInParam("details", SqlDbType.Structured, "TBType_LoseOverFlowBill", dt);
            // The same table type feeds both procedures. Only the overflow type selects the
            // overflow procedure, and every other type is inserted as a loss bill.
            db.ExecProc(vchType == OverflowBillType.ToInt32IfNull(0) ? "GP_InsertOverFlowBillDT" : "GP_InsertLoseBillDT");
            // This replaces the zero totals written by AddBillIndex. The money is passed through
            // ToKeepDecimalPlaces(2) for both money columns.
            db.ExecSQL($"update BillIndex set totalqty = {qty},totalmoney = {money.ToKeepDecimalPlaces(2)},NTotalMoney= {money.ToKeepDecimalPlaces(2)} where BillNumberId = {indexId};");
            #endregion
            return "";
        }

        #region private

        /// <summary>
        /// Reads the most recent sales price-track row for one storage, counterparty, product and
        /// currency id, with Cid defaulting to 1. An empty table means no row matched.
        /// </summary>
        public virtual DataTable GetPtypePriceTrack(IDataBase db, string stypeId, string btypeid, string ptypeId,
            int Cid = 1)
        {
            db.AddInParam("StypeId", stypeId);
            db.AddInParam("BtypeId", btypeid);
            db.AddInParam("PtypeId", ptypeId);
            db.AddInParam("CId", Cid);
            var sql = "select top 1 * from PriceTrack_Sale where StypeId=@StypeId and BtypeId=@BtypeId and PtypeId=@PtypeId and CId=@CId";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Runs Gp_GetNowCostPrice_out for a product, warehouse and quantity. AddReportDetail reads
        /// the Price and Total columns from the row it returns.
        /// </summary>
        public virtual DataRow GetPtypeBuyPrice(IDataBase db, string pTypeId, string kTypeId, decimal qty)
        {
            db.AddInParam("chvPTypeID", pTypeId);
            db.AddInParam("chvKTypeID", kTypeId);
            db.AddInParam("decQty", qty);
            return db.GetDataRowByProc("Gp_GetNowCostPrice_out");
        }

        #endregion

        /// <summary>
        /// Creates a sales bill from a WMS callback and optionally posts it. The ERP number is
        /// returned and recorded on raldalinUpOrder.
        /// </summary>
        public override string AddSaleBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            #region //单据//

            // A bill number supplied by the callback is used as is. Otherwise one is generated
            // from the shop and the WMS bill number.
            var erpNumber = param.ERPBillNo;
            if (erpNumber.IsNullOrEmpty())
            {
                erpNumber = GetBillNumber(db, shopId, param.WMSBillNo);
            }

            db.AddInParam("BillCode", erpNumber);
            // A sales bill (type 11) with the same code means this callback was already processed.
            // The stop exception carries the existing number back.
            var isha = db.GetDataTable("select * from BillIndex where BillCode = @BillCode and BillType=11");
            if (isha != null && isha.Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            }

            var config = new ParamConfig {shopId = shopId,
                storageNo = param.storageNo, empNo = param.empNo, userNo = param.userNo, userID = param.userID,
                userName = param.userName, OwnerName = param.OwnerName
            };
            // The ERP config is stored on param because AddBillIndex and the detail step read
            // warehouse, employee and counterparty ids from it.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
            var billNumberID = 0;
            var isNotPass = false;
            try
            {
                // The alert-day value is read before the transaction opens and is passed into the
                // header insert.
                var alertday = new Order().GetAlertday(db, param.raldalinConfigErp.BTypeId2, param.billDate);
                db.BeginTransaction();
                //添加最新数据           
                billNumberID = AddBillIndex(db, param, erpNumber, SaleBilltype.ToInt32IfNull(0), alertday);
                if (billNumberID == -1)
                    throw new WMSException(-2, "添加销售单信息失败！");

                //插入明细           
                var detailResult = AddBillDetail(db, billNumberID, shopId, param, SaleBilltype, out isNotPass);
                if (!string.IsNullOrEmpty(detailResult))
                    throw new WMSException(-2, detailResult);

                // DraftQTY runs inside the same transaction, so a failure there also removes the
                // header and lines.
                DraftQTY(db, billNumberID, SaleBilltype.ToInt32IfNull(0));
                db.CommitTransaction();
            }
            catch (WMSException wex)
            {
                // Every failure in the save phase rolls back before rethrowing, so no partial bill
                // is left behind.
                db.RollbackTransaction();
                throw wex;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }

            try
            {
                // Posting happens only when isDraft is "2". It runs after the commit, so the saved
                // bill survives a posting failure.
                var isPass = param.isDraft == "2";
                if (isPass)
                {
                    if (isNotPass)
                    {
                        throw new WMSException(StopCallBack, "未过账。单据存在商品的信息修改", erpNumber);
                    }

                    BackToPass(db, billNumberID, SaleBilltype, shopId);
                }
            }
            catch (WMSException pex)
            {
                // Posting errors of WMSException type are rethrown as a stop-callback error that
                // says the bill was saved and carries its number. Other exception types propagate
                // unchanged.
                throw new WMSException(StopCallBack, "单据保存成功，" + pex.Message, erpNumber);
            }

            #endregion      

            // The callback record gets the WMS and ERP numbers only when the save and any posting
            // have both succeeded.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = erpNumber;
            return erpNumber;
        }

        public override string AddSaleOrderBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            #region //单据//

            // The sales order path mirrors AddSaleBill but checks OrderIndex on type 300 and has
            // no alert day or posting step.
            var erpNumber = param.ERPBillNo;
            if (erpNumber.IsNullOrEmpty())
            {
                erpNumber = GetBillNumber(db, shopId, param.WMSBillNo);
            }

            db.AddInParam("OrderIndex", erpNumber);
            // Duplicates are detected by OrderIndex rather than BillCode for orders.
            var isha = db.GetDataTable("select * from BillIndex where OrderIndex = @OrderIndex and BillType=300");
            if (isha != null && isha.Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            }

            var config = new ParamConfig
            {
                shopId = shopId,
                storageNo = param.storageNo,
                empNo = param.empNo,
                userNo = param.userNo,
                userID = param.userID,
                userName = param.userName,
                OwnerName = param.OwnerName
            };
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
            var orderid = 0;
            var isNotPass = false;
            try
            {
                db.BeginTransaction();
                //添加最新数据           
                orderid = AddOrderIndex(db, param, erpNumber, SaleOrderBilltype.ToInt32IfNull(0));
                if (orderid == -1)
                    throw new WMSException(-2, "添加销售订单信息失败！");
                //插入明细            
                var addResult = AddBillDetail(db, orderid, shopId, param, SaleOrderBilltype, out isNotPass);
                if (!string.IsNullOrEmpty(addResult))
                    throw new WMSException(-2, addResult);

                DraftQTY(db, orderid, SaleOrderBilltype.ToInt32IfNull(0));

                db.CommitTransaction();
            }
            catch (WMSException wex)
            {
                db.RollbackTransaction();
                throw wex;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }

            #endregion         
            // As with sales bills, the numbers are recorded only after the commit succeeds.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = erpNumber;
            return erpNumber;
        }
    }
}
