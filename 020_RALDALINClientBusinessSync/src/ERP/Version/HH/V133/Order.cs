/*
 * Imports sales orders and sales returns from an online shop into ERP voucher tables, and reads
 * issued sales-delivery and return vouchers back as paged lists. For an order, addOrderIndex
 * writes the header through Z_Insertdlyndx and returns its voucher id. addOrderDetail,
 * addOrderDetailDlyFee and addOrderFee then attach goods lines, a freight line and a discount line
 * to that id, and addFcBakdly copies the goods lines into the foreign-currency table. Goods lines
 * go to Z_InsertBakdly as one call per batch: each column is built as a single string holding one
 * detailSplitCode-led segment per line. All methods share the caller's db object and bind their
 * parameters on it just before the statement or procedure call that uses them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    /// <summary>
    /// Order importer and query layer for this ERP version. It inherits the V132 implementation,
    /// overrides the import and list methods, and adds hooks for user-defined header and detail
    /// fields.
    /// </summary>
    public class Order : V132.Order
    {
        /// <summary>
        /// Separator placed in front of every per-line segment in the batched detail strings. Each
        /// literal "ǒǜ0" or "ǒǜ0000100001" elsewhere in this class is this separator followed by a
        /// fixed value, so changing it means changing those literals as well.
        /// </summary>
        protected const string detailSplitCode = "ǒǜ";
      
        /// <summary>
        /// Duplicate check by bill number and voucher type. Rows with draft equal to 3 are ignored,
        /// so a bill in that state does not block a re-import under the same number. A non-empty
        /// result makes addOrderIndex and addReturnedOrderIndex return -1.
        /// </summary>
        public override DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select Vchcode,VchType,number,btypeid,ktypeid,ktypeid2,etypeid,fctypeid,Total,fctotal from Dlyndx where number=@billcode and VchType=@BillType and draft<>3");
        }
        /// <summary>
        /// Looks up a voucher by its numeric id and type. Unlike the number-based overload, it
        /// applies no draft filter.
        /// </summary>
        public override DataTable ExistsBill(IDataBase db, int billId, string billType)
        {
            db.AddInParam("Vchcode", billId);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select  Vchcode,VchType,number,btypeid,ktypeid,etypeid,fctypeid,Total,fctotal from Dlyndx where Vchcode=@Vchcode and VchType=@BillType");
        }

        /// <summary>
        /// Creates the voucher header for a shop order and returns the new voucher id, or -1 if a
        /// bill with the same number and VchType already exists. The returned id is the indexId
        /// that the detail, freight, discount and foreign-currency methods need, so this call must
        /// come first.
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            string ErpOrderCode = ErpOrderNo;
            // When the caller passes no number, one is generated from the shop's order id and the
            // shop id. Re-importing the same order then yields the same number and is caught by
            // the duplicate check below.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                ErpOrderCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            // The duplicate check runs before any parameter is bound for the insert, so an early
            // return of -1 leaves nothing half-bound for this header.
            var hasDt = ExistsBill(db, ErpOrderCode, VchType);
            if (hasDt != null && hasDt.Rows.Count > 0)
            {
                return -1;
            }

            // The summary is built from the order and config and capped at 255 characters. The
            // buyer memo goes separately into Comment below, with the same cap.
            string erpComment = OrderImportUtil.GetCommentStr(index, cfg, 255);
           
            // The voucher date is the order creation time formatted as yyyy-MM-dd, so any
            // time-of-day part is dropped.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("Number", ErpOrderCode);
            db.AddInParam("VchType", VchType);
            db.AddInParam("Summary", erpComment);
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));
            db.AddInParam("btypeid", erpcfg.BTypeId);
            // The gathering customer comes from BTypeId2, while the sales customer comes from
            // BTypeId. The return header uses BTypeId for both.
            db.AddInParam("gatherbtypeid", erpcfg.BTypeId2);
            var zctypeid = "";
            db.AddInParam("zctypeid", zctypeid);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Atypeid", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            var Period = "0";
            db.AddInParam("Period", Period);
            var accounte = "";
            db.AddInParam("accounte", accounte);
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("inputno1", "");
            db.AddInParam("szPostNo", "00000");
            // The draft state comes from saleDraft on the base class. The list queries in this
            // class read draft 1 as a draft and draft 2 as a posted bill.
            db.AddInParam("draft", saleDraft);
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", 0);
            db.AddInParam("nBillType", 0);
            // The gathering date is the order's delivery time, or the current time when
            // DeliveryTime is null or empty.
            db.AddInParam("szGatheringDate", index.DeliveryTime.ToDateTimeIfNullOrEmpty(System.DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("szProjectid", erpcfg.DTypeId);
            db.AddInParam("PRTypeid", "");
            db.AddInParam("VchtypeState", 2);

            db.AddInParam("VIPCardID", erpcfg.VipCardID);
            // The VIP discount is sent as 100 for sales. The return header sends 0 here.
            db.AddInParam("VIPDisCount", 100);
            db.AddInParam("DefDiscount", 0);

            // The header total is taken from HHOrderIndexHelper, which works from the config, the
            // ERP config and the order, rather than being summed from the lines in this method.
            var curHelper = new HHOrderIndexHelper(cfg, erpcfg, index);
            var total = curHelper.total;

            db.AddInParam("nTotal", total);
            db.AddInParam("nInvoceTag", 0);
            db.AddInParam("nlsRetail", 0);
            db.AddInParam("nlsfull", 0);
            db.AddInParam("nFromOrderCode", 0);
            db.AddInParam("FeeType", 0);
            db.AddInParam("nFeeTotal", 0);
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", erpcfg.VipCardID);
            db.AddInParam("guid", Guid.NewGuid().ToString());
            db.AddInParam("IsPOS", 0);
            db.AddInParam("savemenid", 0);
            db.AddInParam("mdtypeid", 0);
            db.AddInParam("isAccept", 0);
            db.AddInParam("DataSource", "");
            db.AddInParam("MenID", "0");
            db.AddInParam("noinvoice", 0);
            db.AddInParam("fctypeid", "00001");
            db.AddInParam("fcrate", 1);
            db.AddInParam("isFcAuto", 0);
            db.AddInParam("wtypeid", "");
            db.AddInParam("wgtypeid", "");
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("bomptypeid", "");

            //地址信息
            string Province = index.addProvince ?? "";
            string City = index.addCity ?? "";
            string Region = index.addDistrict ?? "";
            string addStreet = index.addStreet ?? "";
            string addAddr = index.addAddr ?? "";
            db.AddInParam("province", Province);
            db.AddInParam("city", City);
            // The region is cut to 50 characters on its own. The full address is cut to 255
            // characters after joining.
            db.AddInParam("region", OrderImportUtil.SubOrderCommentLength(Region, 50));
            // The parts are joined with two spaces. For example, province P, city C, district D,
            // street S and address A give "P  C  D  S  A". Missing parts still leave their spaces,
            // so an order with only a city gives "  C      ".
            string fullAddress = Province + "  " + City + "  " + Region + "  " + addStreet + "  " + addAddr;
            db.AddInParam("address", OrderImportUtil.SubOrderCommentLength(fullAddress, 255));
            db.AddInParam("btypeholder", index.addName ?? "");
            db.AddInParam("btypetel", index.addMobile ?? "");
            // The procedure's return value carries the new voucher id. It is read as a string and
            // converted to int.
            db.AddReturnParam();
            db.ExecProc("Z_Insertdlyndx");
            int indexInt = db.GetReturnValue<string>().ToInt32IfNull();
            // The custom header fields are written right after the insert, using the id just
            // returned. The method skips itself when the hook procedure is not installed.
            Xw_UpdateXwVsf(db, indexInt, index, cfg, erpcfg);//更新自定义头
            return indexInt;
        }

        public virtual void Xw_UpdateXwVsf(IDataBase db, int indexId, OrderIndexResult index, RaldalinConfig cfg, RaldalinConfigErp erpcfg)
        {
            // Checks that the object exists and is a stored procedure. If it does not, nothing is
            // bound or executed and the header stays as inserted.
            if (!db.GetBoolean("select 1 from dbo.sysobjects where id =object_id('Xw_UpdateXwVsf') and OBJECTPROPERTY(id,'IsProcedure')=1"))
            {
                return;
            }

            // Reads the procedure's own parameter names from syscolumns, limited to names starting
            // with @Xw_Vsf. These names decide which dictionary keys may be sent.
            DataTable dtCur = db.GetDataTable(@" select  name   from   dbo.syscolumns 
								where   id=object_id('Xw_UpdateXwVsf') and name like '@Xw_Vsf%'
								order by name ");
            // The helper builds the key/value map of custom header fields for this order and
            // voucher type. An empty or null map ends the method before any parameter is bound.
            HHOrderIndexUserdefinedHelper curHelper = new HHOrderIndexUserdefinedHelper(db, index, cfg, erpcfg, VchType);
            if (curHelper.DicData == null || curHelper.DicData.Count == 0)
            {
                return;
            }

            String proceName = "Xw_UpdateXwVsf";
            // nModi 0, the voucher id and the voucher type are always sent, whatever custom keys
            // follow.
            db.AddInParam("nModi", 0);
            db.AddInParam("nvchcode", indexId);
            db.AddInParam("nvchtype", VchType);

            if (curHelper.DicData != null && curHelper.DicData.Count > 0)
            {
                foreach (String parmName in curHelper.DicData.Keys)
                {
                    // Exact match on "@" plus the key. For example, key Xw_Vsf01 is sent only if
                    // the procedure declares @Xw_Vsf01.
                    DataTable dtCur_ = dtCur.FilterDataTable(" name ='@" + parmName + "' ");
                    if (dtCur_ != null && dtCur_.Rows.Count > 0)
                    {
                        db.AddInParam(parmName, curHelper.DicData[parmName]);
                        // Each accepted key is also bound a second time under key + "_name",
                        // carrying the same value.
                        db.AddInParam(parmName + "_name", curHelper.DicData[parmName]);
                    }
                }
            }

            db.ExecProc(proceName);

        }

        public virtual void XW_BS_UpdateXwDsf(IDataBase db, int indexId, Dictionary<string, string> dicDetailsUserdefined, RaldalinConfig cfg, RaldalinConfigErp erpcfg)
        {
            // If the procedure does not exist, the method returns before reading Bakdly or
            // touching the dictionary.
            if (!db.GetBoolean("select 1 from dbo.sysobjects where id =object_id('XW_BS_UpdateXwDsf') and OBJECTPROPERTY(id,'IsProcedure')=1"))
            {
                return;
            }

            // The allowed parameter names: every @xwDsf… parameter plus the two row-identifying
            // ones.
            DataTable dtCustRt = db.GetDataTable(@"select  name   from   syscolumns 
								where   id=object_id('XW_BS_UpdateXwDsf') and (name like '@xwDsf%' or name in ('@ndlyorder','@szRowId'))
								order by name");

            // Reads the detail rows already stored for this voucher. Their DlyOrder values are
            // used to build the row-identifying strings sent to the procedure.
            DataTable bakDt = db.GetDataTable("select DlyOrder,ColRowNo from Bakdly where vchcode=" + indexId);

            // Both keys are reset to empty first, so any value the caller left under these keys
            // does not prefix the built string.
            dicDetailsUserdefined["ndlyorder"] = "";
            dicDetailsUserdefined["szRowId"] = "";

            // One separator-led segment is appended per stored row. For example, rows with
            // DlyOrder 7 and 8 give the separator, 7, the separator, 8. The query has no ORDER BY,
            // so segment order follows whatever order the database returns.
            foreach (DataRow row in bakDt.Rows)
            {
                dicDetailsUserdefined["ndlyorder"] += detailSplitCode + row["DlyOrder"]?.ToString();
                dicDetailsUserdefined["szRowId"] += detailSplitCode + row["DlyOrder"]?.ToString();
            }


            string proceName = "XW_BS_UpdateXwDsf";

            // nmodi 0, the voucher id and the voucher type are always bound, followed by the
            // matching dictionary entries.
            db.AddInParam("nmodi", 0);
            db.AddInParam("nvchcode", indexId);
            db.AddInParam("nvchtype", VchType);

            foreach (KeyValuePair<string, string> item in dicDetailsUserdefined)
            {
                DataTable dtCustRt_ = dtCustRt.FilterDataTable(" name ='@" + item.Key + "' ");
                if (dtCustRt_ != null && dtCustRt_.Rows.Count > 0)
                {
                    db.AddInParam(item.Key, item.Value);
                }
            }

            db.ExecProc(proceName);

        }

        /// <summary>
        /// Writes all goods lines of an order in one Z_InsertBakdly call and returns "" on success
        /// or an error text. For each detail it maps the SKU to an ERP product, computes prices and
        /// tax through HHOrderTaxHelper, fetches batch info and, for passed bills, a cost price. It
        /// appends one separator-led segment per line to every column string. lastTimeColRowNum
        /// shifts the ColRowNo numbering so lines added in a later call can continue an earlier
        /// numbering.
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            #region

            // isPassBill decides whether a real cost price is looked up per line. When it is
            // false, every cost price and cost total is 0.
            bool passBill = isPassBill(cfg);
            string szRowId = "";
            string ColRowNo = "";
            string atypeid = "";
            string btypeid = "";
            string etypeid = "";
            string ktypeids = "";
            var ktypeid2 = "";
            var kwtypeid = "";
            string ptypeids = "";
            string quantity = "";
            var discounts = "";
            string discountprices = "";
            string costtotal = "";
            string costprice = "";
            string blockno = "";
            var goodsorderid = "";
            string price = "";
            string total = "";
            string prodate = "";
            string taxprice = "";
            string taxtotal = "";
            string comment = "";
            string date = "";
            string usedtype = "";
            string period = "";
            string tax_total = "";
            string tax = "";
            string discounttotal = "";
            string dAssQty = "";
            string dAssPrice = "";
            string dAssDiscountPrice = "";
            string dAssTaxPrice = "";
            string dUnitRate = "";
            string nCostMode = "";
            string unit = "";
            string nOrderCode = "";
            string nOrderDlyCode = "";
            string nOrderVchtype = "";
            string dInvoceTotal = "";
            string szProjectid = "";
            string retailPrice = "";
            string nHandInputZero = "";
            string nPstatus = "";
            string nVipCardID = "";
            string nPromoVchCode = "";
            string dFeeTotal = "";
            string dstuffTotal = "";
            string dMenTotal = "";
            string dProdureTotal = "";
            string dInPrice = "";
            string dInTotal = "";
            string sideQty = "";
            string pgManCode = "";
            string snManCode = "";
            string kwManCode = "";
            string pjobManCode = "";
            string pgHolQty = "";
            string dpgHolInQty = "";
            var ndlyorder = "";
            string orderUniqueID = "";
            string usefulEndDate = "";
            string upNumber = "";
            string goodsBatchID = "";
            string szUbarcode = "";
            var szUBarCode = "";
            string acceptQty = "";//辅仓库
            string acceptPgHolQty = "";
            string acceptPhHolInQty = "";
            string acceptSideQty = "";
            string uniqueID = "";
            string assAcceptQty = "";
            string sltypeid = "";//业务子仓库
            string sltypeid2 = "";//业务2仓库
            string prodPrice = "";
            string otherTotal = "";
            string backQty = "";

            string fctypeid = "";
            string fcrate = "";
            string fctotal = "";
            string ProTaxRate = "";
            string ProTaxAmount = "";
            string ProInTaxPrice = "";
            string ProInTaxTotal = "";

            #endregion
            // The warehouse list is fetched once for all details. GetKType then picks each line's
            // warehouse from it by the detail's StorageId.
            var dtKType = OrderImportUtil.GetKTypeList(db, cfg, details);

            // All SKUs are resolved to ERP products in one query. The result holds the product
            // table (filtered per line below) and ptypeUnits, which the tax helper uses for unit
            // conversion.
            var ptypeInfo = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var stockSync = SyncFactory.GetStock(cfg.shopID.ToString());
            // Collects user-defined detail values across lines, keyed by field name. Each value is
            // a separator-joined string with one segment per line that supplied the key.
            var fcDef = new Dictionary<string, string>();
            //订单明细循环开始
            for (var i = 0; i < details.Count; i++)
            {
                var curDetail = details[i];
                // Finds the product mapped to this line's SKU. An unmapped SKU gives an empty
                // ptypeId.
                var dr = ptypeInfo.ptype.FilterDataTable("EcShopSkuID='" + curDetail.skuId + "'");
                var ptypeId = dr == null || dr.Rows.Count == 0 ? "" : dr.Rows[0]["ptypeid"].ToString();
                // An empty id, -1 or -2 all count as "no mapping". The whole import stops with a
                // message naming the SKU. Because the Z_InsertBakdly parameters are bound only
                // after the loop, none of them are bound when this return happens.
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
                {
                    return "商品：【" + curDetail.skuName + "】未设置商品对应关系";
                }
                #region 输出值
                // costMode and tax come from the mapped product row. costMode feeds the cost
                // lookup and tax feeds the price helper.
                var costModel = dr.Rows[0]["costMode"].ToString().ToInt32IfNull(0);
                var ptypeTax = dr.Rows[0]["tax"].ToString().ToDecimalIfNull();
                // The helper derives quantity, discount, untaxed and taxed prices and amounts,
                // assist-unit values, unit rate, retail price and nPstatus for this line. All of
                // the price columns below are read from it.
                var curHelper = new HHOrderTaxHelper(ptypeId, curDetail, ptypeTax, cfg, ptypeInfo.ptypeUnits);
                // szRowId numbers the lines from 0 within this call, while ColRowNo adds
                // lastTimeColRowNum. With lastTimeColRowNum 3 and two lines, szRowId gets 0 and 1
                // and ColRowNo gets 3 and 4.
                szRowId += detailSplitCode + i.ToString();
                ColRowNo += detailSplitCode + (lastTimeColRowNum + i).ToString();
                atypeid += "ǒǜ0000100001";
                btypeid += detailSplitCode + erpcfg.BTypeId;
                etypeid += detailSplitCode + erpcfg.ETypeId;
                // The warehouse resolved here is used both for the ktypeid column and for the cost
                // and batch lookups, so all three agree on the same warehouse.
                string ktypeid = OrderImportUtil.GetKType(cfg, erpcfg, dtKType, curDetail.StorageId);
                ktypeids += detailSplitCode + ktypeid;
                ktypeid2 += detailSplitCode;
                kwtypeid += detailSplitCode;
                ptypeids += detailSplitCode + ptypeId;
                quantity += detailSplitCode + curHelper.qty.ToString();

                discounts += detailSplitCode + curHelper.disCount.ToString();
                discountprices += detailSplitCode + curHelper.disPrice.ToString();
                decimal curQty = curHelper.qty.ToDecimalIfNull();
                // The cost price is looked up per line with the line quantity and warehouse. The
                // line cost total is price times quantity, kept to 2 decimal places. For example,
                // 2.5 × 4 gives 10.00.
                decimal ptypeCostPrice = passBill ? GetPtypeCostPrice(db, ptypeId, curQty, ktypeid, costModel) : 0;
                decimal ptypeCostTotal = (ptypeCostPrice * curQty).ToKeepDecimalPlaces(2);
                costtotal += detailSplitCode + ptypeCostTotal.ToString();
                costprice += detailSplitCode + ptypeCostPrice.ToString();
                var queryGoodsBatch = new QueryGoodsBatchParam();
                queryGoodsBatch.cfg = cfg;
                queryGoodsBatch.ptypeId = ptypeId;
                queryGoodsBatch.ktypeId = ktypeid;
                 // Batch information (job number, goods order id, production date, expiry date,
                 // batch id) is fetched per line from the stock sync for the product and
                 // warehouse.
                 var goodInfo = stockSync.GetGoodsBatchInfo(db, queryGoodsBatch);
                blockno += detailSplitCode + goodInfo.JobNumber;
                // An empty GoodsOrderID is sent as "0" so the segment is never blank.
                goodsorderid += detailSplitCode + (string.IsNullOrEmpty(goodInfo.GoodsOrderID) ? "0" : goodInfo.GoodsOrderID);
                price += detailSplitCode + curHelper.Price.ToString();
                total += detailSplitCode + curHelper.Money.ToString();
                prodate += detailSplitCode + goodInfo.OutFactoryDate;
                taxprice += detailSplitCode + curHelper.TaxedPrice.ToString();
                taxtotal += detailSplitCode + curHelper.TaxMoney.ToString();
                // The tax segment is the helper's tax value as is. The freight and return methods
                // instead write a rate divided by 100 and formatted to two decimals.
                tax = tax + detailSplitCode + curHelper.tax.ToString();
                date += detailSplitCode + BillDate.ToString("yyyy-MM-dd");
                usedtype += detailSplitCode + 1;
                period += detailSplitCode + 0;
                tax_total += detailSplitCode + curHelper.TaxedMoney.ToString();
                discounttotal += detailSplitCode + curHelper.disMoney.ToString();
                dAssQty += detailSplitCode + curHelper.MQty.ToString();
                dAssPrice += detailSplitCode + curHelper.MPrice.ToString();
                dAssDiscountPrice += detailSplitCode + curHelper.MdisPrice.ToString();
                dAssTaxPrice += detailSplitCode + curHelper.MTaxedPrice.ToString();
                dUnitRate += detailSplitCode + curHelper.unitRate.ToString();
                nCostMode += "ǒǜ0";
                unit += detailSplitCode + curHelper.unitId;
                nOrderCode += detailSplitCode;
                nOrderVchtype += "ǒǜ0";
                dInvoceTotal += "ǒǜ0";
                szProjectid += detailSplitCode + erpcfg.DTypeId;
                retailPrice += detailSplitCode + curHelper.RetailPrice.ToString();//（0：允许修改零售价；1：不允许修改零售价，取商品档案当中的零售价；）
                nHandInputZero += "ǒǜ0";
                nPstatus += detailSplitCode + curHelper.nPstatus;//用于WMS是否允许编辑 (0,运行编辑，1不允许编辑)
                nVipCardID += "ǒǜ0";
                nPromoVchCode += "ǒǜ0";
                dFeeTotal += detailSplitCode + 0;
                dstuffTotal += detailSplitCode + 0;
                dMenTotal += detailSplitCode + 0;
                dProdureTotal += detailSplitCode + 0;
                dInPrice += detailSplitCode + 0;
                dInTotal += detailSplitCode + 0;
                sideQty += detailSplitCode + 0;
                // pgManCode and PjobManCode are copied from the product row, so they follow each
                // product's own setting.
                pgManCode += detailSplitCode + dr.Rows[0]["pgManCode"].ToString();
                snManCode += detailSplitCode + 0;
                kwManCode += detailSplitCode + 0;
                pjobManCode += detailSplitCode + dr.Rows[0]["PjobManCode"].ToString();
                pgHolQty += detailSplitCode + 0;
                dpgHolInQty += detailSplitCode + 0;
                ndlyorder += detailSplitCode + i;
                orderUniqueID += detailSplitCode;
                usefulEndDate += detailSplitCode + goodInfo.UsefulEndDate;
                upNumber += detailSplitCode;
                goodsBatchID += detailSplitCode + goodInfo.GoodsBatchID;

                // The barcode comes from the helper, with the product's barCode column passed as
                // the fallback value.
                szUBarCode = curHelper.UBarCode.ToStringIfNull(dr.Rows[0]["barCode"].ToString());
                szUbarcode += detailSplitCode + szUBarCode;
                acceptQty += "ǒǜ0";
                acceptPgHolQty += "ǒǜ0";
                acceptPhHolInQty += "ǒǜ0";
                acceptSideQty += "ǒǜ0";
                uniqueID += detailSplitCode;
                assAcceptQty += "ǒǜ0";
                sltypeid += detailSplitCode;
                sltypeid2 += detailSplitCode;
                prodPrice += "ǒǜ0";
                otherTotal += detailSplitCode + 0;
                backQty += "ǒǜ0";

                // Every goods line is sent in currency "00001" at rate 1, with fctotal equal to
                // the untaxed Money. The header uses the same currency and rate.
                fctypeid += detailSplitCode + "00001";
                fcrate += detailSplitCode + 1;
                fctotal += detailSplitCode + curHelper.Money.ToString();

                ProTaxRate += "ǒǜ0";
                ProTaxAmount += "ǒǜ0";
                ProInTaxPrice += "ǒǜ0";
                ProInTaxTotal += "ǒǜ0";



                // Each line comment is capped at 255 characters before it is joined. The joined
                // Comment column as a whole is not capped.
                comment += detailSplitCode + OrderImportUtil.SubOrderCommentLength(curHelper.comment, 255);

                // Per-line user-defined values are merged into fcDef. A key's string gains a
                // segment only on lines that supply the key, so its segments match line positions
                // only when every line's helper yields that key.
                HHOrderDetailsUserdefinedHelper curDetailHelper = new HHOrderDetailsUserdefinedHelper(db, curDetail, cfg, VchType);
                foreach (string key_ in curDetailHelper.DicData.Keys)
                {
                    if (fcDef.ContainsKey(key_))
                    {
                        fcDef[key_] = fcDef[key_] + detailSplitCode + curDetailHelper.DicData[key_];
                    }
                    else
                    {
                        fcDef[key_] = detailSplitCode + curDetailHelper.DicData[key_];
                    }
                }
                #endregion
            }

            #region



            db.AddInParam("szRowId", szRowId);

            db.AddInParam("vchcode", indexId);
            db.AddInParam("ColRowNo", ColRowNo);
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeids);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            // The joined product-id column is limited to 7500 characters. Each segment is the
            // two-character separator plus an id, so with 10-character ids about 625 lines fit
            // (7500 / 12).
            if (ptypeids.Length > 7500)
            {
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", ptypeids.Length);
            }

            db.AddInParam("PtypeId", ptypeids);
            db.AddInParam("Qty", quantity);
            db.AddInParam("discount", discounts);
            db.AddInParam("DiscountPrice", discountprices);
            db.AddInParam("CostTotal", costtotal);
            db.AddInParam("CostPrice", costprice);
            db.AddInParam("Blockno", blockno);
            db.AddInParam("goodsorderID", goodsorderid);
            db.AddInParam("Price", price);
            db.AddInParam("total", total);
            db.AddInParam("Prodate", prodate);
            db.AddInParam("TaxPrice", taxprice);
            db.AddInParam("TaxTotal", taxtotal);
            db.AddInParam("Comment", comment);
            db.AddInParam("date", date);
            db.AddInParam("usedtype", usedtype);
            db.AddInParam("period", period);
            db.AddInParam("Tax_total", tax_total);
            db.AddInParam("tax", tax);
            db.AddInParam("discounttotal", discounttotal);
            db.AddInParam("dAssQty", dAssQty);
            db.AddInParam("dAssPrice", dAssPrice);
            db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);
            db.AddInParam("dAssTaxPrice", dAssTaxPrice);
            db.AddInParam("dUnitRate", dUnitRate);
            db.AddInParam("vchtype", VchType);
            db.AddInParam("nCostMode", nCostMode);
            db.AddInParam("unit", unit);
            db.AddInParam("nOrderCode", nOrderCode);
            db.AddInParam("nOrderDlyCode", nOrderDlyCode);
            db.AddInParam("nOrderVchtype", nOrderVchtype);
            db.AddInParam("dInvoceTotal", dInvoceTotal);
            db.AddInParam("szProjectid", szProjectid);
            db.AddInParam("RetailPrice", retailPrice);
            db.AddInParam("nHandInputZero", nHandInputZero);
            db.AddInParam("nPstatus", nPstatus);
            db.AddInParam("nVipCardID", nVipCardID);
            db.AddInParam("nPromoVchCode", nPromoVchCode);
            db.AddInParam("dFeeTotal", dFeeTotal);
            db.AddInParam("dstuffTotal", dstuffTotal);
            db.AddInParam("dMenTotal", dMenTotal);
            db.AddInParam("dProdureTotal", dProdureTotal);
            db.AddInParam("dInPrice", dInPrice);
            db.AddInParam("dInTotal", dInTotal);
            db.AddInParam("SideQty", sideQty);
            db.AddInParam("pgManCode", pgManCode);
            db.AddInParam("SnManCode", snManCode);
            db.AddInParam("KwManCode", kwManCode);
            db.AddInParam("PjobManCode", pjobManCode);
            db.AddInParam("pgholqty", pgHolQty);
            db.AddInParam("dpgholInqty", dpgHolInQty);
            db.AddInParam("ndlyorder", ndlyorder);
            db.AddInParam("OrderuniqueID", orderUniqueID);
            db.AddInParam("UsefulEndDate", usefulEndDate);
            db.AddInParam("upNumber", upNumber);
            db.AddInParam("GoodsBatchID", goodsBatchID);
            db.AddInParam("szUbarcode", szUbarcode);
            db.AddInParam("AcceptQty", acceptQty);
            db.AddInParam("AcceptPgHolQty", acceptPgHolQty);
            db.AddInParam("AcceptPhHolInQty", acceptPhHolInQty);
            db.AddInParam("AcceptSideQty", acceptSideQty);
            db.AddInParam("uniqueID", uniqueID);
            db.AddInParam("AssAcceptQty", assAcceptQty);
            db.AddInParam("sltypeid", sltypeid);
            db.AddInParam("sltypeid2", sltypeid2);
            db.AddInParam("prodPrice", prodPrice);
            db.AddInParam("otherTotal", otherTotal);
            db.AddInParam("backqty", backQty);

            db.AddInParam("fctypeid", fctypeid);
            db.AddInParam("fcrate", fcrate);
            db.AddInParam("fctotal", fctotal);
            db.AddInParam("ProTaxRate", ProTaxRate);
            db.AddInParam("ProTaxAmount", ProTaxAmount);
            db.AddInParam("ProInTaxPrice", ProInTaxPrice);
            db.AddInParam("ProInTaxTotal", ProInTaxTotal);

            #endregion
            db.AddReturnParam();
            // The procedure's return value decides the outcome: null or negative means failure.
            db.GetDataTableByProc("Z_InsertBakdly");
            var r = db.GetReturnValue<int?>();
            // The custom detail hook runs after the insert, so the Bakdly rows it reads already
            // include this batch. It runs whether or not the insert succeeded. fcDef gains
            // ndlyorder and szRowId entries here.
            XW_BS_UpdateXwDsf(db, indexId, fcDef, cfg, erpcfg);
            return r.HasValue && r.Value >= 0 ? "" : "明细保存失败";

        }
        /// <summary>
        /// Asks Z_GetOnePCostTotal for a product's cost in a warehouse for a given quantity and
        /// cost mode, with no batch filter (empty job number, production date and batch id, goods
        /// order 0). The dCostTotal output is returned, and addOrderDetail uses it as the unit cost
        /// price.
        /// </summary>
        protected virtual decimal GetPtypeCostPrice(IDataBase db, string ptypeId, decimal qty, string ktypeId, int costModel)
        {
            try
            {
                db.AddInParam("szPtypeid", ptypeId);
                db.AddInParam("szKtypeid", ktypeId);
                db.AddInParam("nUcode", 0);
                db.AddInParam("dQty", qty);
                db.AddInParam("Jobnumber", string.Empty);
                db.AddInParam("prodate", string.Empty);
                db.AddInParam("costmode", costModel);//此参数修改为，仓库档案中的核算方式
                db.AddInParam("goodsorderID", 0);
                db.AddInParam("szGoodsBatchID", string.Empty);
                // The output is declared as Double with size 22 and read back as decimal.
                db.AddOutParam("dCostTotal", System.Data.DbType.Double, 22);
                db.AddReturnParam();
                db.ExecProc("Z_GetOnePCostTotal");
                var outParam = db.GetOutParamValue<decimal>("dCostTotal");
                // A negative procedure return value means no usable cost, and the method reports 0
                // instead of the output value.
                if (db.GetReturnValue<int>() < 0)
                {
                    return 0;
                }

                return outParam;
            }
            catch (Exception ex)
            {
                // On any exception the stack trace is logged, ClearParam is called on db, and the
                // cost is reported as 0. The line is still imported, with zero cost.
                LogHelper.WriteLog("获取辉煌商品成本异常" + ex.StackTrace);
                db.ClearParam();
                return 0;
            }


        }

        /// <summary>
        /// Adds one freight line to an order voucher as a goods line for the configured freight
        /// product, and returns "" on success or an error text. It does nothing, and returns "",
        /// when ext config is missing, dlyFeePrec is empty, or the freight amount is zero or
        /// negative.
        /// </summary>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            var dlyFeeTotal = index.dlyFee.ToDecimalIfNull();
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFeeTotal <= 0)
            {
                return "";
            }

            #region 输出值

            string szRowId = "";
            var ColRowNo = "";
            var atypeid = "";
            var btypeid = "";
            var etypeid = "";
            var ktypeids = "";
            string ktypeid2 = "";
            string kwtypeid = "";
            string ptypeids = "";
            string quantity = "";
            var discounts = "";
            string discountprices = "";
            string costtotal = "";
            string costprice = "";
            string blockno = "";
            var goodsorderid = "";
            string price = "";
            string total = "";
            string prodate = "";
            string taxprice = "";
            string taxtotal = "";
            string comment = "";
            string date = "";
            string usedtype = "";
            string period = "";
            string tax_total = "";
            string tax = "";
            string discounttotal = "";
            string dAssQty = "";
            string dAssPrice = "";
            string dAssDiscountPrice = "";
            string dAssTaxPrice = "";
            string dUnitRate = "";
            string nCostMode = "";
            string unit = "";
            string nOrderCode = "";
            string nOrderDlyCode = "";
            string nOrderVchtype = "";
            string dInvoceTotal = "";
            string szProjectid = "";
            string retailPrice = "";
            string nHandInputZero = "";
            string nPstatus = "";
            string nVipCardID = "";
            string nPromoVchCode = "";
            string dFeeTotal = "";
            string dstuffTotal = "";
            string dMenTotal = "";
            string dProdureTotal = "";
            string dInPrice = "";
            string dInTotal = "";
            string sideQty = "";
            string pgManCode = "";
            string snManCode = "";
            string kwManCode = "";
            string pjobManCode = "";
            string pgHolQty = "";
            string dpgHolInQty = "";
            var ndlyorder = "";
            string orderUniqueID = "";
            string usefulEndDate = "";
            string upNumber = "";
            string goodsBatchID = "";
            string szUbarcode = "";
            string acceptQty = "";//辅仓库
            string acceptPgHolQty = "";
            string acceptPhHolInQty = "";
            string acceptSideQty = "";
            string uniqueID = "";
            string assAcceptQty = "";
            string sltypeid = "";//业务子仓库
            string sltypeid2 = "";//业务2仓库
            string prodPrice = "";
            string otherTotal = "";
            string backQty = "";
            string fctypeid = "";
            string fcrate = "";
            string fctotal = "";
            string ProTaxRate = "";
            string ProTaxAmount = "";
            string ProInTaxPrice = "";
            string ProInTaxTotal = "";
            #endregion
            var stockSync = SyncFactory.GetStock(cfg.shopID.ToString());
            QueryGoodsBatchParam queryGoodsBatch = new QueryGoodsBatchParam();
            queryGoodsBatch.cfg = cfg;
            queryGoodsBatch.ptypeId = erpcfg.DlyFeePTypeId;
            queryGoodsBatch.ktypeId = erpcfg.KTypeId;
            // The freight product's tax rate is a percentage (see GetDlyFeePTypeInfo). It is
            // divided by 100 just below, so 9 becomes 0.09.
            var dlyFeePTypeTax = GetDlyFeePTypeInfo(db, erpcfg.DlyFeePTypeId);
            decimal dlyFeeTaxPrice = 0.00M;
            var taxRate = dlyFeePTypeTax / 100;//税率
            var priceMoney = dlyFeeTotal;//总运费 未税金额
            // OrderTaxType decides how the freight amount is split. With 2 the amount already
            // includes tax: 10.90 at 9% gives an untaxed 10.00 (rounded to 2 places) and tax 0.90.
            // With 1 the amount is untaxed: 10.00 gives tax 0.90 and a taxed total of 10.90. With
            // any other value the amount is used as is and the tax is 0.
            switch (cfg.OrderTaxType)//价税费 总运费金额
            {
                case 2://含税价
                    var noTaxPrice = (dlyFeeTotal / (1 + taxRate));
                    noTaxPrice = noTaxPrice.ToKeepDecimalPlaces(2);
                    priceMoney = noTaxPrice;
                    dlyFeeTaxPrice = dlyFeeTotal - noTaxPrice;
                    break;
                case 1://无税价
                    //总运费的商品明细总金额 为原始无税价
                    priceMoney = dlyFeeTotal;
                    dlyFeeTaxPrice = dlyFeeTotal * taxRate; //总运费的商品明细税额 = 总运费金额 X 税率
                    dlyFeeTotal = dlyFeeTotal + (dlyFeeTotal * taxRate);
                    break;
            }
            // Batch info is looked up for the freight product in the default warehouse, as for
            // goods lines.
            var goodInfo = stockSync.GetGoodsBatchInfo(db, queryGoodsBatch);

            //总金额
            decimal total1 = dlyFeeTotal;

            // The freight line's row number equals the count of order items, so it follows goods
            // lines numbered 0 to n−1. Three items give row 3. lastTimeColRowNum is not applied
            // here.
            szRowId = szRowId + detailSplitCode + index.orderItems.Count().ToString();
            ColRowNo = ColRowNo + detailSplitCode + index.orderItems.Count().ToString();
            atypeid += "ǒǜ0000100001";
            btypeid += detailSplitCode + erpcfg.BTypeId;
            etypeid += detailSplitCode + erpcfg.ETypeId;
            string ktypeid = erpcfg.KTypeId;
            ktypeids += detailSplitCode + ktypeid;
            ktypeid2 += detailSplitCode;
            kwtypeid += detailSplitCode;
            ptypeids += detailSplitCode + erpcfg.DlyFeePTypeId;
            // Quantity 1 and discount 1, so the unit price, discounted price and line total all
            // equal the untaxed freight amount.
            quantity += detailSplitCode + 1;
            discounts += detailSplitCode + 1;
            discountprices += detailSplitCode + priceMoney;
            // The freight line carries no cost.
            costtotal += "ǒǜ0";
            costprice += "ǒǜ0";
            blockno += detailSplitCode + goodInfo.JobNumber;
            goodsorderid += detailSplitCode + (string.IsNullOrEmpty(goodInfo.GoodsOrderID) ? "0" : goodInfo.GoodsOrderID);
            price += detailSplitCode + priceMoney;
            total += detailSplitCode + priceMoney;
            prodate += detailSplitCode + goodInfo.OutFactoryDate;
            // The taxed price and taxed total are both the tax-inclusive freight amount, and the
            // tax amount is the computed freight tax.
            taxprice += detailSplitCode + dlyFeeTotal;
            taxtotal += detailSplitCode + dlyFeeTaxPrice;
            comment += detailSplitCode;
            date += detailSplitCode + BillDate.ToString("yyyy-MM-dd");
            usedtype += detailSplitCode + 1;
            period += detailSplitCode + 0;
            tax_total += detailSplitCode + dlyFeeTotal;
            // The tax column carries the rate, not the percentage: 9% is written as "0.09".
            tax += detailSplitCode + taxRate.ToString("0.00");
            discounttotal += detailSplitCode + priceMoney;
            dAssQty += detailSplitCode + 1;
            dAssPrice += detailSplitCode + priceMoney;
            dAssDiscountPrice += detailSplitCode + priceMoney;
            dAssTaxPrice += detailSplitCode + total1;
            dUnitRate += detailSplitCode + 1;
            nCostMode += "ǒǜ0";
            // The unit segment is 0, with unit rate 1.
            unit += detailSplitCode + 0;
            nOrderCode += detailSplitCode;
            nOrderVchtype += "ǒǜ0";
            dInvoceTotal += "ǒǜ0";
            szProjectid += detailSplitCode + erpcfg.DTypeId;
            retailPrice += detailSplitCode + 0;
            nHandInputZero += "ǒǜ0";
            // The freight row's status is always 0, led by the separator like the other columns.
            nPstatus += "ǒǜ0";
            nVipCardID += "ǒǜ0";
            nPromoVchCode += "ǒǜ0";
            dFeeTotal += detailSplitCode + 0;
            dstuffTotal += detailSplitCode + 0;
            dMenTotal += detailSplitCode + 0;
            dProdureTotal += detailSplitCode + 0;
            dInPrice += detailSplitCode + 0;
            dInTotal += detailSplitCode + 0;
            sideQty += detailSplitCode + 0;
            pgManCode += detailSplitCode + 0;
            snManCode += detailSplitCode + 0;
            kwManCode += detailSplitCode + 0;
            pjobManCode += detailSplitCode + 0;
            pgHolQty += detailSplitCode + 0;
            dpgHolInQty += detailSplitCode + 0;
            // ndlyorder is 0 for the freight line rather than its row position.
            ndlyorder += detailSplitCode + 0;
            orderUniqueID += detailSplitCode;
            usefulEndDate += detailSplitCode + goodInfo.UsefulEndDate;
            upNumber += detailSplitCode;
            goodsBatchID += detailSplitCode + goodInfo.GoodsBatchID;
            var szUBarCode = "";
            szUbarcode += detailSplitCode + szUBarCode;
            acceptQty += "ǒǜ0";
            acceptPgHolQty += "ǒǜ0";
            acceptPhHolInQty += "ǒǜ0";
            acceptSideQty += "ǒǜ0";
            uniqueID += detailSplitCode;
            assAcceptQty += "ǒǜ0";
            sltypeid += detailSplitCode;
            sltypeid2 += detailSplitCode;
            prodPrice += "ǒǜ0";
            otherTotal += detailSplitCode + 0;
            backQty += "ǒǜ0";

            fctypeid += detailSplitCode + "00001";
            fcrate += detailSplitCode + 1;
            // The foreign-currency total is the untaxed freight amount, matching goods lines that
            // use untaxed Money.
            fctotal += detailSplitCode + priceMoney;
            ProTaxRate += "ǒǜ0";
            ProTaxAmount += "ǒǜ0";
            ProInTaxPrice += "ǒǜ0";
            ProInTaxTotal += "ǒǜ0";
            #region

            db.AddInParam("szRowId", szRowId);

            db.AddInParam("vchcode", indexId);
            db.AddInParam("ColRowNo", ColRowNo);
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeids);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);

            db.AddInParam("PtypeId", ptypeids);
            db.AddInParam("Qty", quantity);
            db.AddInParam("discount", discounts);
            db.AddInParam("DiscountPrice", discountprices);
            db.AddInParam("CostTotal", costtotal);
            db.AddInParam("CostPrice", costprice);
            db.AddInParam("Blockno", blockno);
            db.AddInParam("goodsorderID", goodsorderid);
            db.AddInParam("Price", price);
            db.AddInParam("total", total);
            db.AddInParam("Prodate", prodate);
            db.AddInParam("TaxPrice", taxprice);
            db.AddInParam("TaxTotal", taxtotal);
            db.AddInParam("Comment", comment);
            db.AddInParam("date", date);
            db.AddInParam("usedtype", usedtype);
            db.AddInParam("period", period);
            db.AddInParam("Tax_total", tax_total);
            db.AddInParam("tax", tax);
            db.AddInParam("discounttotal", discounttotal);
            db.AddInParam("dAssQty", dAssQty);
            db.AddInParam("dAssPrice", dAssPrice);
            db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);
            db.AddInParam("dAssTaxPrice", dAssTaxPrice);
            db.AddInParam("dUnitRate", dUnitRate);
            db.AddInParam("vchtype", VchType);
            db.AddInParam("nCostMode", nCostMode);
            db.AddInParam("unit", unit);
            db.AddInParam("nOrderCode", nOrderCode);
            db.AddInParam("nOrderDlyCode", nOrderDlyCode);
            db.AddInParam("nOrderVchtype", nOrderVchtype);
            db.AddInParam("dInvoceTotal", dInvoceTotal);
            db.AddInParam("szProjectid", szProjectid);
            db.AddInParam("RetailPrice", retailPrice);
            db.AddInParam("nHandInputZero", nHandInputZero);
            db.AddInParam("nPstatus", nPstatus);
            db.AddInParam("nVipCardID", nVipCardID);
            db.AddInParam("nPromoVchCode", nPromoVchCode);
            db.AddInParam("dFeeTotal", dFeeTotal);
            db.AddInParam("dstuffTotal", dstuffTotal);
            db.AddInParam("dMenTotal", dMenTotal);
            db.AddInParam("dProdureTotal", dProdureTotal);
            db.AddInParam("dInPrice", dInPrice);
            db.AddInParam("dInTotal", dInTotal);
            db.AddInParam("SideQty", sideQty);
            db.AddInParam("pgManCode", pgManCode);
            db.AddInParam("SnManCode", snManCode);
            db.AddInParam("KwManCode", kwManCode);
            db.AddInParam("PjobManCode", pjobManCode);
            db.AddInParam("pgholqty", pgHolQty);
            db.AddInParam("dpgholInqty", dpgHolInQty);
            db.AddInParam("ndlyorder", ndlyorder);
            db.AddInParam("OrderuniqueID", orderUniqueID);
            db.AddInParam("UsefulEndDate", usefulEndDate);
            db.AddInParam("upNumber", upNumber);
            db.AddInParam("GoodsBatchID", goodsBatchID);
            db.AddInParam("szUbarcode", szUbarcode);
            db.AddInParam("AcceptQty", acceptQty);
            db.AddInParam("AcceptPgHolQty", acceptPgHolQty);
            db.AddInParam("AcceptPhHolInQty", acceptPhHolInQty);
            db.AddInParam("AcceptSideQty", acceptSideQty);
            db.AddInParam("uniqueID", uniqueID);
            db.AddInParam("AssAcceptQty", assAcceptQty);
            db.AddInParam("sltypeid", sltypeid);
            db.AddInParam("sltypeid2", sltypeid2);
            db.AddInParam("prodPrice", prodPrice);
            db.AddInParam("otherTotal", otherTotal);
            db.AddInParam("backqty", backQty);

            db.AddInParam("fctypeid", fctypeid);
            db.AddInParam("fcrate", fcrate);
            db.AddInParam("fctotal", fctotal);
            db.AddInParam("ProTaxRate", ProTaxRate);
            db.AddInParam("ProTaxAmount", ProTaxAmount);
            db.AddInParam("ProInTaxPrice", ProInTaxPrice);
            db.AddInParam("ProInTaxTotal", ProInTaxTotal);
            db.AddReturnParam();
            db.GetDataTableByProc("Z_InsertBakdly");
            var r = db.GetReturnValue<int?>();
            #endregion
            // Success is a non-null, non-negative procedure return value, the same rule as for
            // goods lines.
            return (r.HasValue && r.Value >= 0 ? "" : "运费导入失败");
        }
        /// <summary>
        /// Writes the order's total discount as one extra bakdly line on account "000040000390000"
        /// with usedtype 2. The list queries below sum dlya rows on the same account as pmtFee.
        /// Returns null when there is nothing to write or the insert succeeds, "" when the V004
        /// switch disables this step, and an error text when the insert fails.
        /// </summary>
        public override string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {

            // The V004 entry in ExtInfo, when present and true, disables this discount line
            // entirely.
            var extInfo = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.V004.ToString());
            if (extInfo != null && extInfo.KeyValue.ToBoolean())
            {
                //如果参照美团销售部导入活动金额到b2b模块预收款，勾里此设置，则触发美团专享逻辑
                return "";

            }
            //不选择此设置，就走以下逻辑
            //导入订单优惠行
            var amount = (order.pmtFee.ToDecimal(0M) + order.couponFaceValue.ToDecimal(0M));
            // A zero or negative total writes nothing.
            if (amount <= 0)
            {
                return null;
            }
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "000040000390000");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("total", amount);
            db.AddInParam("date", order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 2);
            db.AddInParam("vchtype", VchType);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("discount", 0);
            db.AddInParam("unit", 0);
            db.AddInParam("fctypeid", "00001");
            db.AddInParam("fcrate", 1);
            db.AddInParam("fctotal", amount);

            // Inserted with plain SQL rather than Z_InsertBakdly, so only the listed columns are
            // set and the row has no product.
            var sql = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [total],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [vchtype],
                                                                             [UnitRate],
                                                                            discount,
                                                                            unit,
                                                                            fctypeid,
                                                                            fcrate,
                                                                            fctotal
                                                                        ) 
                                                                        VALUES(@vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,@total,@date,@usedtype,@vchtype,@dUnitRate,@discount,@unit,@fctypeid,@fcrate,@fctotal)";

            if (!db.ExecSQL(sql))
            {
                return "导入订单优惠金额出错!";
            }
            return null;
        }

        /// <summary>
        /// Creates the header of a sales-return voucher and returns its id, or -1 when a bill with
        /// the same return number and type already exists. Unlike the order header, it does not
        /// call the custom-header hook.
        /// </summary>
        public override int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {

            // The return number is generated from the shop's return id and the shop id, so
            // re-importing the same return hits the duplicate check.
            var ErpOrderCode = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            var hasDt = ExistsBill(db, ErpOrderCode, returnedBilltype);
            if (hasDt != null && hasDt.Rows.Count > 0)
            {
                return -1;
            }

            db.AddInParam("Date", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("Number", ErpOrderCode);
            db.AddInParam("VchType", returnedBilltype);

            db.AddInParam("Summary", SaleReturnUtil.GetSummaryByConfig(index, cfg, 255));
            var Comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Comment", Comment);


            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("gatherbtypeid", erpcfg.BTypeId);

            var zctypeid = "";
            db.AddInParam("zctypeid", zctypeid);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Atypeid", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            var Period = "0";
            db.AddInParam("Period", Period);
            var accounte = "";
            db.AddInParam("accounte", accounte);
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("inputno1", "");
            db.AddInParam("szPostNo", "00000");
            // Returns are always created with draft 1, which the list query treats as a draft.
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", 0);
            db.AddInParam("nBillType", 0);
            // The gathering date is the import day, not a date from the return.
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("szProjectid", erpcfg.DTypeId);
            db.AddInParam("PRTypeid", "");
            db.AddInParam("VchtypeState", 2);

            db.AddInParam("VIPCardID", erpcfg.VipCardID);
            db.AddInParam("VIPDisCount", 0);
            db.AddInParam("DefDiscount", 0);

            // The header total is the sum of the items' returnedTotal, with 0 sent when the sum
            // has no value.
            var total = index.returnedItems.Sum(e => e.returnedTotal.ToDecimal());
            db.AddInParam("nTotal", total.HasValue ? total.Value : 0);
            db.AddInParam("nInvoceTag", 0);
            db.AddInParam("nlsRetail", 0);
            db.AddInParam("nlsfull", 0);

            db.AddInParam("nFromOrderCode", 0);
            // FeeType is -1 here, where the order header sends 0.
            db.AddInParam("FeeType", -1);
            db.AddInParam("nFeeTotal", 0);
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", 0);
            db.AddInParam("guid", Guid.NewGuid().ToString());
            db.AddInParam("IsPOS", 0);
            db.AddInParam("savemenid", 0);
            db.AddInParam("mdtypeid", 0);
            db.AddInParam("isAccept", 0);
            db.AddInParam("DataSource", "");
            db.AddInParam("MenID", "0");
            db.AddInParam("noinvoice", 0);
            db.AddInParam("fctypeid", "00001");
            db.AddInParam("fcrate", 1);
            db.AddInParam("isFcAuto", 0);
            db.AddInParam("wtypeid", "");
            db.AddInParam("wgtypeid", "");
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("bomptypeid", "");

            db.AddReturnParam();
            db.ExecProc("Z_Insertdlyndx");
            // The return value of Z_Insertdlyndx is the new voucher id, converted from string to
            // int.
            return db.GetReturnValue<string>().ToInt32IfNull();

        }
        /// <summary>
        /// Writes all lines of a sales return in one Z_InsertBakdly call with the return voucher
        /// type. HHSaleBackDetailHelper supplies product id, quantity and prices per item. Cost is
        /// always 0 and every line uses the configured default warehouse.
        /// </summary>
        public override string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            #region 赋值

            string szRowId = "";
            string ColRowNo = "";
            string atypeid = "";
            string btypeid = "";
            string etypeid = "";
            string ktypeids = "";
            var ktypeid2 = "";
            var kwtypeid = "";
            string ptypeids = "";
            string quantity = "";
            var discounts = "";
            string discountprices = "";
            string costtotal = "";
            string costprice = "";
            string blockno = "";
            var goodsorderid = "";
            string price = "";
            string total = "";
            string prodate = "";
            string taxprice = "";
            string taxtotal = "";
            string comment = "";
            string date = "";
            string usedtype = "";
            string period = "";
            string tax_total = "";
            string tax = "";
            string discounttotal = "";
            string dAssQty = "";
            string dAssPrice = "";
            string dAssDiscountPrice = "";
            string dAssTaxPrice = "";
            string dUnitRate = "";
            string nCostMode = "";
            string unit = "";
            string nOrderCode = "";
            string nOrderDlyCode = "";
            string nOrderVchtype = "";
            string dInvoceTotal = "";
            string szProjectid = "";
            string retailPrice = "";
            string nHandInputZero = "";
            string nPstatus = "";
            string nVipCardID = "";
            string nPromoVchCode = "";
            string dFeeTotal = "";
            string dstuffTotal = "";
            string dMenTotal = "";
            string dProdureTotal = "";
            string dInPrice = "";
            string dInTotal = "";
            string sideQty = "";
            string pgManCode = "";
            string snManCode = "";
            string kwManCode = "";
            string pjobManCode = "";
            string pgHolQty = "";
            string dpgHolInQty = "";
            var ndlyorder = "";
            string orderUniqueID = "";
            string usefulEndDate = "";
            string upNumber = "";
            string goodsBatchID = "";
            string szUbarcode = "";
            string acceptQty = "";//辅仓库
            string acceptPgHolQty = "";
            string acceptPhHolInQty = "";
            string acceptSideQty = "";
            string uniqueID = "";
            string assAcceptQty = "";
            string sltypeid = "";//业务子仓库
            string sltypeid2 = "";//业务2仓库
            string prodPrice = "";
            string otherTotal = "";
            string backQty = "";
            string fctypeid = "";
            string fcrate = "";
            string fctotal = "";
            string ProTaxRate = "";
            string ProTaxAmount = "";
            string ProInTaxPrice = "";
            string ProInTaxTotal = "";
            #endregion
            var stockSync = SyncFactory.GetStock(cfg.shopID.ToString());
            // All returned SKUs are resolved in one query. The result is handed to each line
            // helper, which picks the product id.
            var ptypeInfo = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, new QueryPtypeParam() { shopID = cfg.shopID, skuIds = details.Select(i => i.skuId).ToList() });
            //订单明细循环开始
            for (var i = 0; i < details.Count; i++)
            {
                //商品ID 商品数量 优惠金额 单价 单价优惠后
                var curHelper = new HHSaleBackDetailHelper(cfg, erpcfg, details[i], ptypeInfo);
                // Row numbers start at 0 with no offset, so szRowId and ColRowNo match.
                szRowId = szRowId + detailSplitCode + i.ToString();
                ColRowNo = ColRowNo + detailSplitCode + i.ToString();
                atypeid += "ǒǜ0000100001";
                btypeid += detailSplitCode + erpcfg.BTypeId;
                etypeid += detailSplitCode + erpcfg.ETypeId;

                // The warehouse is always erpcfg.KTypeId, used for the ktypeid column and the
                // batch lookup.
                string ktypeid = erpcfg.KTypeId;
                ktypeids += detailSplitCode + erpcfg.KTypeId;
                ktypeid2 += detailSplitCode;
                kwtypeid += detailSplitCode;
                ptypeids += detailSplitCode + curHelper.ptypeId;
                quantity += detailSplitCode + curHelper.qty.ToString();

                discounts += detailSplitCode + curHelper.disCount.ToString();
                discountprices += detailSplitCode + curHelper.disPrice.ToString();
                costtotal += "ǒǜ0";
                costprice += "ǒǜ0";
                var queryGoodsBatch = new QueryGoodsBatchParam();
                queryGoodsBatch.cfg = cfg;
                queryGoodsBatch.ptypeId = curHelper.ptypeId;
                queryGoodsBatch.ktypeId = ktypeid;
                var goodInfo = stockSync.GetGoodsBatchInfo(db, queryGoodsBatch); 
                blockno += detailSplitCode + goodInfo.JobNumber;
                goodsorderid += detailSplitCode + (string.IsNullOrEmpty(goodInfo.GoodsOrderID) ? "0" : goodInfo.GoodsOrderID);
                price += detailSplitCode + curHelper.Price.ToString();
                total += detailSplitCode + curHelper.Money.ToString();
                prodate += detailSplitCode + goodInfo.OutFactoryDate;
                taxprice += detailSplitCode + curHelper.TaxedPrice.ToString();
                // The tax amount column is 0 for every return line. The tax rate is written in the
                // tax column.
                taxtotal += "ǒǜ0";
                comment = comment + detailSplitCode + curHelper.comment;
                date += detailSplitCode + BillDate.ToString("yyyy-MM-dd");
                usedtype += detailSplitCode + 1;
                period += detailSplitCode + 0;
                tax_total += detailSplitCode + curHelper.TaxedMoney.ToString();
                // The helper's tax is a percentage and is written as a fraction with two decimals:
                // 13 becomes "0.13".
                tax += detailSplitCode + (curHelper.tax / 100).ToString("0.00");
                discounttotal += detailSplitCode + curHelper.disMoney.ToString();
                dAssQty += detailSplitCode + curHelper.MQty.ToString();
                dAssPrice += detailSplitCode + curHelper.MPrice.ToString();
                dAssDiscountPrice += detailSplitCode + curHelper.MdisPrice.ToString();
                dAssTaxPrice += detailSplitCode + curHelper.MTaxedPrice.ToString();
                dUnitRate += detailSplitCode + curHelper.unitRate.ToString();
                nCostMode += "ǒǜ0";
                unit += detailSplitCode + curHelper.unitId;
                nOrderCode += detailSplitCode;
                nOrderVchtype += "ǒǜ0";
                dInvoceTotal += "ǒǜ0";
                szProjectid += detailSplitCode + erpcfg.DTypeId;
                // The retail price is 0 on returns, where sales send the helper's RetailPrice.
                retailPrice += detailSplitCode + 0;             //（0：允许修改零售价；1：不允许修改零售价，取商品档案当中的零售价；）
                nHandInputZero += "ǒǜ0";
                nPstatus += detailSplitCode + curHelper.nPstatus;  //用于WMS是否允许编辑 (0,运行编辑，1不允许编辑)
                nVipCardID += "ǒǜ0";
                nPromoVchCode += "ǒǜ0";
                dFeeTotal += detailSplitCode + 0;
                dstuffTotal += detailSplitCode + 0;
                dMenTotal += detailSplitCode + 0;
                dProdureTotal += detailSplitCode + 0;
                dInPrice += detailSplitCode + 0;
                dInTotal += detailSplitCode + 0;
                sideQty += detailSplitCode + 0;
                pgManCode += detailSplitCode + 0;
                snManCode += detailSplitCode + 0;
                kwManCode += detailSplitCode + 0;
                pjobManCode += detailSplitCode + curHelper.PjobManCode;
                pgHolQty += detailSplitCode + 0;
                dpgHolInQty += detailSplitCode + 0;
                ndlyorder += "ǒǜ0";
                orderUniqueID += detailSplitCode;
                usefulEndDate += detailSplitCode + goodInfo.UsefulEndDate;
                upNumber += detailSplitCode;
                goodsBatchID += detailSplitCode + goodInfo.GoodsBatchID;
                var szUBarCode = "";
                szUbarcode += detailSplitCode + szUBarCode;
                acceptQty += "ǒǜ0";
                acceptPgHolQty += "ǒǜ0";
                acceptPhHolInQty += "ǒǜ0";
                acceptSideQty += "ǒǜ0";
                uniqueID += detailSplitCode;
                assAcceptQty += "ǒǜ0";
                sltypeid += detailSplitCode;
                sltypeid2 += detailSplitCode;
                prodPrice += "ǒǜ0";
                otherTotal += detailSplitCode + 0;
                backQty += "ǒǜ0";
                fctypeid += detailSplitCode + "00001";
                fcrate += detailSplitCode + 1;
                // The foreign-currency total for returns is the taxed amount, where sales use the
                // untaxed Money.
                fctotal += detailSplitCode + curHelper.TaxedMoney.ToString();
                ProTaxRate += "ǒǜ0";
                ProTaxAmount += "ǒǜ0";
                ProInTaxPrice += "ǒǜ0";
                ProInTaxTotal += "ǒǜ0";
            }


            #region

            db.AddInParam("szRowId", szRowId);

            db.AddInParam("vchcode", indexId);
            db.AddInParam("ColRowNo", ColRowNo);
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeids);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            // Same 7500-character limit on the joined product ids as for sales lines.
            if (ptypeids.Length > 7500)
            {
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", ptypeids.Length);
            }

            db.AddInParam("PtypeId", ptypeids);
            db.AddInParam("Qty", quantity);
            db.AddInParam("discount", discounts);
            db.AddInParam("DiscountPrice", discountprices);
            db.AddInParam("CostTotal", costtotal);
            db.AddInParam("CostPrice", costprice);
            db.AddInParam("Blockno", blockno);
            db.AddInParam("goodsorderID", goodsorderid);
            db.AddInParam("Price", price);
            db.AddInParam("total", total);
            db.AddInParam("Prodate", prodate);
            db.AddInParam("TaxPrice", taxprice);
            db.AddInParam("TaxTotal", taxtotal);
            db.AddInParam("Comment", comment);
            db.AddInParam("date", date);
            db.AddInParam("usedtype", usedtype);
            db.AddInParam("period", period);
            db.AddInParam("Tax_total", tax_total);
            db.AddInParam("tax", tax);
            db.AddInParam("discounttotal", discounttotal);
            db.AddInParam("dAssQty", dAssQty);
            db.AddInParam("dAssPrice", dAssPrice);
            db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);
            db.AddInParam("dAssTaxPrice", dAssTaxPrice);
            db.AddInParam("dUnitRate", dUnitRate);
            // The batch is saved under the return voucher type, not VchType.
            db.AddInParam("vchtype", returnedBilltype);
            db.AddInParam("nCostMode", nCostMode);
            db.AddInParam("unit", unit);
            db.AddInParam("nOrderCode", nOrderCode);
            db.AddInParam("nOrderDlyCode", nOrderDlyCode);
            db.AddInParam("nOrderVchtype", nOrderVchtype);
            db.AddInParam("dInvoceTotal", dInvoceTotal);
            db.AddInParam("szProjectid", szProjectid);
            db.AddInParam("RetailPrice", retailPrice);
            db.AddInParam("nHandInputZero", nHandInputZero);
            db.AddInParam("nPstatus", nPstatus);
            db.AddInParam("nVipCardID", nVipCardID);
            db.AddInParam("nPromoVchCode", nPromoVchCode);
            db.AddInParam("dFeeTotal", dFeeTotal);
            db.AddInParam("dstuffTotal", dstuffTotal);
            db.AddInParam("dMenTotal", dMenTotal);
            db.AddInParam("dProdureTotal", dProdureTotal);
            db.AddInParam("dInPrice", dInPrice);
            db.AddInParam("dInTotal", dInTotal);
            db.AddInParam("SideQty", sideQty);
            db.AddInParam("pgManCode", pgManCode);
            db.AddInParam("SnManCode", snManCode);
            db.AddInParam("KwManCode", kwManCode);
            db.AddInParam("PjobManCode", pjobManCode);
            db.AddInParam("pgholqty", pgHolQty);
            db.AddInParam("dpgholInqty", dpgHolInQty);
            db.AddInParam("ndlyorder", ndlyorder);
            db.AddInParam("OrderuniqueID", orderUniqueID);
            db.AddInParam("UsefulEndDate", usefulEndDate);
            db.AddInParam("upNumber", upNumber);
            db.AddInParam("GoodsBatchID", goodsBatchID);
            db.AddInParam("szUbarcode", szUbarcode);
            db.AddInParam("AcceptQty", acceptQty);
            db.AddInParam("AcceptPgHolQty", acceptPgHolQty);
            db.AddInParam("AcceptPhHolInQty", acceptPhHolInQty);
            db.AddInParam("AcceptSideQty", acceptSideQty);
            db.AddInParam("uniqueID", uniqueID);
            db.AddInParam("AssAcceptQty", assAcceptQty);
            db.AddInParam("sltypeid", sltypeid);
            db.AddInParam("sltypeid2", sltypeid2);
            db.AddInParam("prodPrice", prodPrice);
            db.AddInParam("otherTotal", otherTotal);
            db.AddInParam("backqty", backQty);
            db.AddInParam("fctypeid", fctypeid);
            db.AddInParam("fcrate", fcrate);
            db.AddInParam("fctotal", fctotal);
            db.AddInParam("ProTaxRate", ProTaxRate);
            db.AddInParam("ProTaxAmount", ProTaxAmount);
            db.AddInParam("ProInTaxPrice", ProInTaxPrice);
            db.AddInParam("ProInTaxTotal", ProInTaxTotal);
            db.AddReturnParam();
            db.GetDataTableByProc("Z_InsertBakdly");
            var r = db.GetReturnValue<int?>();
            #endregion
            return r.HasValue && r.Value >= 0 ? "" : "明细保存失败";

        }


        /// <summary>
        /// When foreign-currency accounting is switched on, copies a voucher's detail rows from
        /// BakDly into FcBakdly. Returns "" when the feature is off or the copy succeeds, and an
        /// error text otherwise.
        /// </summary>
        public override string addFcBakdly(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string vchType)
        {

            // The switch is a syscon row matched by its exact name with stats 1. No such row means
            // the feature is off.
            string sql = "select* from syscon where NAME = '启用外币核算' and[stats] = 1";
            var row = db.GetDataRow(sql);
            if (row == null)
            {
                return ""; //不开启外币
            }
            db.AddInParam("FcVchcode", indexId);
            db.AddInParam("FcVchtype", vchType);
            // Only rows with atypeid '0000100001' are copied. That is the account given to every
            // goods and freight line built above, so the discount line from addOrderFee is not
            // copied.
            sql = @"
                    insert into FcBakdly (
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder,asstaxprice
                    )
                    select 
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder,AssTaxPrice
                    from BakDly  where Vchcode=@FcVchcode and Vchtype=@FcVchtype  and atypeid='0000100001'";
            if (!db.ExecSQL(sql))
            {
                return "插入外币失败";
            }
            return "";
        }

        /// <summary>
        /// Pages through sales-delivery vouchers (VchType 11) that match the filter, then attaches
        /// each voucher's lines and the order code of the bill it came from. TotalMoney is reduced
        /// by the discount found on account 000040000390000.
        /// </summary>
        public override PageResult<List<OrderPageResult>> GetSaleDeliveryList(IDataBase db, QueryOrderParam param)
        {

            // GetQueryWhere binds its own parameters on db as it builds the clause. ShopId is
            // bound afterwards, and all are in place before the paged query runs.
            var queryWhere = GetQueryWhere(db, param);
            // RedWord is mapped to 1 for RedOld T with RedWord F, 2 for RedOld T with RedWord T,
            // and 0 otherwise. GetQueryWhere uses the same mapping for filtering. pmtFee is the
            // absolute sum of the voucher's discount-account rows.
            string strSq = $@"SELECT bi.Vchcode AS OrderId,bi.Date AS OrderDate,bi.Number AS OrderCode,b.brec AS CustomerId,b.busercode AS CustomerNo,b.bfullname AS CustomerName,
                                        e.erec AS EmployeeId,e.eusercode AS EmployeeNo,e.efullname AS EmployeeName,s.krec AS WarehouseId,s.kusercode AS WarehouseNo,s.kfullname AS WarehouseName,
                                        bi.[Comment] AS Comment,'' AS Waybillcode,'' AS DlyCorpCode,'' AS DlyCorpName,
                                        case 
                                            when bi.RedOld='T' and bi.RedWord='F' then 1
                                            when bi.RedOld='T' and bi.RedWord='T' then 2
                                            else 0
                                        end as RedWord,                                        
                                        bi.Total AS Totalmoney,'' AS DlyFee,
                                        bi.Total AS ItemsMoney,
                                        (select ABS(SUM(qty)) from dlysale where vchcode=bi.vchcode and vchtype=bi.VchType) AS ItemsQty,
                                        (select ABS(SUM(total)) from dlya where atypeid='000040000390000' and vchtype=bi.vchtype and vchcode=bi.vchcode) as pmtFee,
                                        '' AS AddName,'' AS AddProvince,'' AS AddCity,'' AS AddDistrict,'' AS AddAddr
                                     FROM dlyndx bi 
                                     LEFT JOIN btype b ON b.btypeid=bi.btypeid
                                     LEFT JOIN employee e ON e.etypeid=bi.etypeid
                                     LEFT JOIN Stock s ON s.ktypeid=bi.ktypeid 
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.brec and qr.ShopId=@ShopId
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.erec and qer.ShopId=@ShopId
                                     WHERE 1=1 and bi.VchType='11' {queryWhere}
                                ";
            db.AddInParam("ShopId", param.ShopId);
            db.PageSize = param.PageSize;
            // The query is wrapped as a derived table y so paging can sort on OrderDate, newest
            // first.
            db.AddSelect("(" + strSq + ") y ", "y.OrderDate desc");
            var dPages = db.GetResultToList<OrderPageResult>(param.PageIndex, out int dRowCount, out int dPageCount);

            if (dPages != null && dPages.Count > 0)
            {
                var ids = dPages.Select(s => s.OrderId).ToList();
                // The lines of all vouchers on the page are loaded in one query, then split per
                // voucher in memory.
                var dts = GetSaleDeliveryOrderItems(db, ids);
                var allDetail = dts.ToList<OrderItems>();
                foreach (var item in dPages)
                {
                    // The discount is subtracted from the voucher total. For example, a total of
                    // 100 with pmtFee 5 gives 95, and a missing pmtFee counts as 0.
                    item.TotalMoney = (item.TotalMoney.ToDecimalIfNull() - item.PmtFee.ToDecimalIfNull()).ToString();
                    // A bill with no detail rows gets an empty code.
                    item.ErpOrderCode = dts.Select("OrderId=" + item.OrderId).Select(r => r["BillOrderCode"].ToString()).FirstOrDefault() ?? "";
                    // Lines are matched to their voucher by OrderId.
                    item.OrderItems = allDetail.Where(p => p.OrderId == item.OrderId).ToList();
                }
            }

            // The page result is returned even when the page is empty, with the row and page
            // counts from the paged query.
            var rpage = new PageResult<List<OrderPageResult>>()
            {
                data = dPages,
                rowCount = dRowCount,
                pageCount = dPageCount,
                pageSize = param.PageSize
            };
            return rpage;
        }
        /// <summary>
        /// 获取销售发货单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public virtual DataTable GetSaleDeliveryOrderItems(IDataBase db, List<string> ids)
        {
            // No ids means an empty table without querying.
            if (ids == null || ids.Count < 1)
            {
                return new DataTable();
            }

            var idsStr = ids.ToJoinSqlString();
            // Reads posted sales lines from dlysale with the product's base unit. BillOrderCode is
            // the number of the order voucher the line came from, or '' when there is none.
            // Quantities and discounted totals use ABS(Qty).
            string sql = $@"SELECT s.Vchcode AS OrderId,s.DlyOrder AS ItemId,p.prec AS ProductId,p.pusercode AS ProductNo,p.pfullname AS ProductName,
                                      s.costprice AS CostPrice,s.total AS CostTotal,s.TaxPrice AS TaxPrice,s.TaxTotal AS TaxTotal,s.discount AS Discount,s.DiscountPrice AS DiscountPrice,
                                      (ABS(s.Qty) * s.DiscountPrice) AS DiscountTotal,pu.Unit1 AS Unit,ABS(s.Qty) AS Qty,'' AS MUnit,'' AS MQty,'' AS MPrice,isnull(do.Number,'') as BillOrderCode
                                    FROM dlysale s
                                    LEFT JOIN ptype p ON p.ptypeid=s.PtypeId
                                    LEFT JOIN xw_PtypeUnit pu ON pu.PTypeId=p.ptypeid AND pu.IsBase=1
                                    LEFT JOIN DlyNdxOrder do on do.Vchcode=s.OrderCode and do.VchType=s.orderVchType
                                WHERE s.Vchcode in({idsStr})";
            return db.GetDataTable(sql);

        }
        /// <summary>
        /// Builds the extra WHERE text for both list queries and binds its parameters on db along
        /// the way. The SQL then depends on these parameters being bound on the same db before it
        /// runs.
        /// </summary>
        private string GetQueryWhere(IDataBase db, QueryOrderParam param)
        {
            System.Text.StringBuilder builder = new StringBuilder();
            // An ERP customer id takes precedence, and the customer number is used only when no id
            // is given. Employees follow the same rule further down.
            if (!string.IsNullOrEmpty(param.ErpCustomerId))
            {
                db.AddInParam("Bid", param.ErpCustomerId);
                builder.Append(" and b.brec=@Bid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpCustomerNo))//客户编号
            {
                db.AddInParam("UserCode", param.ErpCustomerNo);
                builder.Append(" and b.bUserCode=@UserCode ");
            }
            if (!string.IsNullOrEmpty(param.EcCustomerId))
            {
                db.AddInParam("EcShopStoreID", param.EcCustomerId);
                builder.Append(" and qr.EcShopStoreID=@EcShopStoreID ");
            }
            if (!string.IsNullOrEmpty(param.ErpEmployeeId))
            {
                db.AddInParam("Eid", param.ErpEmployeeId);
                builder.Append("and e.erec=@Eid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpEmployeeNo))
            {
                db.AddInParam("EUserCode", param.ErpEmployeeNo);
                builder.Append("and e.eUserCode=@EUserCode ");
            }
            if (!string.IsNullOrEmpty(param.EcEmployeeId))
            {
                db.AddInParam("EcShopEmployeeID", param.EcEmployeeId);
                builder.Append("and qer.EcShopEmployeeID=@EcShopEmployeeID ");
            }
            // Start and end dates are written into the SQL as yyyy-MM-dd literals and both bounds
            // are inclusive. For example, StartDate 2 May and EndDate 5 May include both days.
            if (param.StartDate != null)
            {
                builder.Append(" and bi.Date>='" + ((DateTime)param.StartDate).ToString("yyyy-MM-dd") + "'");
            }
            if (param.EndDate != null)
            {
                builder.Append(" and bi.Date<='" + ((DateTime)param.EndDate).ToString("yyyy-MM-dd") + "'");
            }
            if (!string.IsNullOrEmpty(param.ErpBillNo))
            {
                db.AddInParam("ErpBillNo", param.ErpBillNo);
                // Search type 1 means an exact bill-number match. Any other value means a contains
                // match.
                if (param.ErpBillNoSearchType == 1)
                {
                    builder.Append(" and bi.Number=@ErpBillNo ");
                }
                else
                {
                    builder.Append(" and bi.Number like '%'+@ErpBillNo+'%' ");
                }
            }
            // IsDraft selects draft 1. Otherwise only draft 2 is listed, so other draft states
            // never appear.
            if (param.IsDraft)
            {
                builder.Append(" and bi.draft=1");
            }
            else
            {
                builder.Append(" and bi.draft=2 ");
            }
            // RedWord 1 and 2 add the matching red-word condition. Zero, negative or other values
            // add no condition.
            if (param.RedWord > 0)
            {
                if (param.RedWord == 1)
                {
                    builder.Append(" and bi.RedOld='T' and bi.RedWord='F'");
                }
                else if (param.RedWord == 2)
                {
                    builder.Append(" and bi.RedOld='T' and bi.RedWord='T'");
                }
            }
            return builder.ToString();
        }
        /// <summary>
        /// 退货订单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<OrderPageResult>> GetReturnedList(IDataBase db, QueryOrderParam param)
        {
            var queryWhere = GetQueryWhere(db, param);
            string strSql = $@"SELECT bi.Vchcode AS OrderId,bi.Date AS OrderDate,bi.Number AS OrderCode,b.brec AS CustomerId,b.busercode AS CustomerNo,b.bfullname AS CustomerName,
                                        e.erec AS EmployeeId,e.eusercode AS EmployeeNo,e.efullname AS EmployeeName,s.krec AS WarehouseId,s.kusercode AS WarehouseNo,s.kfullname AS WarehouseName,
                                        bi.[Comment] AS Comment,'' AS Waybillcode,'' AS DlyCorpCode,'' AS DlyCorpName,
                                        bi.Total AS Totalmoney,'' AS DlyFee,
                                        bi.Total AS ItemsMoney,
                                        (select ABS(SUM(qty)) from dlysale where vchcode=bi.vchcode and vchtype=bi.VchType) AS ItemsQty,
                                        (select ABS(SUM(total)) from dlya where atypeid='000040000390000' and vchtype=bi.vchtype and vchcode=bi.vchcode) as pmtFee,
                                        '' AS AddName,'' AS AddProvince,'' AS AddCity,'' AS AddDistrict,'' AS AddAddr 
                                     FROM dlyndx bi 
                                     LEFT JOIN btype b ON b.btypeid=bi.btypeid
                                     LEFT JOIN employee e ON e.etypeid=bi.etypeid
                                     LEFT JOIN Stock s ON s.ktypeid=bi.ktypeid 
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.brec and qr.ShopId=@ShopId
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.erec and qer.ShopId=@ShopId
                                     WHERE 1=1 and bi.VchType='45' {queryWhere}
                                ";
            db.AddInParam("ShopId", param.ShopId);
            db.PageSize = param.PageSize;
            db.AddSelect("(" + strSql + ") y ", "y.OrderDate desc");
            var dPages = db.GetResultToList<OrderPageResult>(param.PageIndex, out int dRowCount, out int dPageCount);
            if (dPages != null && dPages.Count > 0)
            {
                var ids = dPages.Select(s => s.OrderId).ToList();
                // The line source follows IsDraft, matching the draft state GetQueryWhere filters
                // on.
                var orderItems = param.IsDraft ? GetDraftReturnedOrderItems(db, ids) : GetReturnedOrderItems(db, ids);
                foreach (var item in dPages)
                {
                    item.TotalMoney = (item.TotalMoney.ToDecimalIfNull() - item.PmtFee.ToDecimalIfNull()).ToString();
                    // FindAll gives each voucher its own lines, or an empty list when there are
                    // none.
                    item.OrderItems = orderItems.FindAll(f => f.OrderId == item.OrderId);
                }
            }

            var rpage = new PageResult<List<OrderPageResult>>()
            {
                data = dPages,
                rowCount = dRowCount,
                pageCount = dPageCount,
                pageSize = param.PageSize
            };
            return rpage;
        }
        /// <summary>
        /// 获取销售退货单草稿明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public virtual List<OrderItems> GetDraftReturnedOrderItems(IDataBase db, List<string> ids)
        {
            var rtList = new List<OrderItems>();
            if (ids == null || ids.Count < 1)
            {
                return rtList;
            }

            var idsStr = ids.ToJoinSqlString();
            string sql = $@"SELECT s.Vchcode AS OrderId,s.DlyOrder AS ItemId,p.prec AS ProductId,p.pusercode AS ProductNo,p.pfullname AS ProductName,
                                      s.costprice AS CostPrice,s.total AS CostTotal,s.TaxPrice AS TaxPrice,s.TaxTotal AS TaxTotal,s.discount AS Discount,s.DiscountPrice AS DiscountPrice,
                                      (ABS(s.Qty) * s.DiscountPrice) AS DiscountTotal,pu.Unit1 AS Unit,ABS(s.Qty) AS Qty,'' AS MUnit,'' AS MQty,'' AS MPrice
                                    FROM bakdly s
                                    LEFT JOIN ptype p ON p.ptypeid=s.PtypeId
                                    LEFT JOIN xw_PtypeUnit pu ON pu.PTypeId=p.ptypeid AND pu.IsBase=1
                                WHERE s.Vchcode in({idsStr})";

            var dt = db.GetEntityList<OrderItems>(sql);
            return dt ?? rtList;
        }
        /// <summary>
        /// Reads the lines of posted return vouchers from dlysale, with the same columns as the
        /// draft query. No ids, or a null query result, gives an empty list.
        /// </summary>
        public virtual List<OrderItems> GetReturnedOrderItems(IDataBase db, List<string> ids)
        {
            var rtList = new List<OrderItems>();
            if (ids == null || ids.Count < 1)
            {
                return rtList;
            }

            var idsStr = ids.ToJoinSqlString();
            string sql = $@"SELECT s.Vchcode AS OrderId,s.DlyOrder AS ItemId,p.prec AS ProductId,p.pusercode AS ProductNo,p.pfullname AS ProductName,
                                      s.costprice AS CostPrice,s.total AS CostTotal,s.TaxPrice AS TaxPrice,s.TaxTotal AS TaxTotal,s.discount AS Discount,s.DiscountPrice AS DiscountPrice,
                                      (ABS(s.Qty) * s.DiscountPrice) AS DiscountTotal,pu.Unit1 AS Unit,ABS(s.Qty) AS Qty,'' AS MUnit,'' AS MQty,'' AS MPrice
                                    FROM dlysale s
                                    LEFT JOIN ptype p ON p.ptypeid=s.PtypeId
                                    LEFT JOIN xw_PtypeUnit pu ON pu.PTypeId=p.ptypeid AND pu.IsBase=1
                                WHERE s.Vchcode in({idsStr})";

            var dt = db.GetEntityList<OrderItems>(sql);
            return dt ?? rtList;
        }
        /// <summary>
        /// 获取ERP运费商品的税率
        /// </summary> 
        /// <param name="db"></param>
        /// <param name="dlyFeePTypeId"></param>
        /// <returns></returns>
        protected decimal GetDlyFeePTypeInfo(IDataBase db, string dlyFeePTypeId)
        {
            db.AddInParam("DlyFeePTypeId", dlyFeePTypeId);
            // A product DefaultTax above 0 is used directly. A zero, null or negative value falls
            // back to the first non-empty SysDefTax in sysdata, or 0 if there is none.
            var sql = @"select 
            (case 
            when a.DefaultTax>0 then a.DefaultTax
            when a.DefaultTax=0 then ISNULL((select top 1 SubValue from sysdata where SubName='SysDefTax' and SubValue!=''),0)
            when a.DefaultTax IS NULL  then ISNULL((select top 1 SubValue from sysdata where SubName='SysDefTax' and SubValue!=''),0)
            else ISNULL((select top 1 SubValue from sysdata where SubName='SysDefTax' and SubValue!=''),0) end ) as tax 
           from 
            ptype a where a.ptypeid = @DlyFeePTypeId;";
            // The result is read as a string and converted to decimal, so an unknown product id
            // also ends up as 0.
            return db.GetString(sql).ToDecimalIfNull();
        }

    }

}
