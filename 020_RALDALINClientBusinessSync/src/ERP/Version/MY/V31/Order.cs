/*
 * Imports one returned order from the shop API into the ERP as a single sale-return bill, inside
 * one database transaction. addErpReturnedOrder opens the shop's database and resolves the ERP
 * settings and the buyer's customer mapping. It then builds the bill header with
 * GetAddReturnedOrderIndex, and the line and size/color tables with GetaddReturnedOrderDetail,
 * which calls GetaddReturnedOrderDetail2 once per item. All rows share one generated voucher code
 * and go to the SaveAllBill stored procedure as table-valued parameters. The returned order is
 * then recorded locally before commit, each outcome is logged with a numeric status, and the
 * caller gets "1" or "0".
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.MY.V31
{
    using global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10;
    using global::RALDALIN.Client.Business.Sync.MyDBHelper;
    using global::RALDALIN.Client.Business.Sync.RALDALIN;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIResult;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public class Order : FZ.FZNET10.Order
    {
        /// <summary>
        /// Returns "1" only when the procedure succeeds and the local record is written. Every
        /// other path, including exceptions, rolls back, logs a status and returns "0": 2 when ERP
        /// settings are missing, 3 for a duplicate bill number, 5 for an unmapped product, 4 for a
        /// negative procedure result, 6 when the local record fails, and 7 for an exception.
        /// </summary>
        public override string addErpReturnedOrder(global::RALDALIN.Client.Model.RaldalinConfig raldalinConfig, int JobbatchId, global::RALDALIN.Client.Model.APIResult.returnedOrderListResult returnedOrder)
        {
            string str2;
            // The connection is chosen by shop ID, and this one dataBase instance carries the
            // transaction, the parameters and the procedure call below.
            global::RALDALIN.Client.Infrastructure.DataBase.IDataBase dataBase = MyDBHelper.DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {
                dataBase.BeginTransaction();
                // ERP settings are read inside the transaction. A null result stops the import
                // before anything is written.
                global::RALDALIN.Client.Model.RaldalinConfigErp erpType = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(dataBase, raldalinConfig);
                if (erpType == null)
                {
                    dataBase.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "", null);
                    return "0";
                }
                global::RALDALIN.Client.Model.BtypeInfo erpBtypeByEcShopUserId = CustomerMemberRouter.GetErpBtypeByEcShopUserId(dataBase, raldalinConfig, returnedOrder.userID);
                // The buyer's mapped customer wins when it exists and has a non-empty BtypeID;
                // otherwise the configured default stays. Writing it back into erpType matters
                // because the header and line builders read BTypeId and VipCardID from that
                // object.
                string btypeID = ((erpBtypeByEcShopUserId != null) && !string.IsNullOrEmpty(erpBtypeByEcShopUserId.BtypeID)) ? erpBtypeByEcShopUserId.BtypeID : erpType.BTypeId;
                erpType.BTypeId = btypeID;
                erpType.VipCardID = (erpBtypeByEcShopUserId != null) ? erpBtypeByEcShopUserId.VipCardID.ToInt32IfNull(0) : 0;
                // The voucher code is the current local time as an 18-digit number (year down to
                // ten-thousandths of a second), which fits in a long. The same value links the
                // header, line and size/color rows.
                global::System.Nullable<long> vchcode = new global::System.Nullable<long>(DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong(0L));
                // A null header means a bill with the same derived number already exists, so the
                // import stops before any insert.
                DataTable addReturnedOrderIndex = this.GetAddReturnedOrderIndex(dataBase, vchcode.Value, raldalinConfig, erpType, returnedOrder);
                if (addReturnedOrderIndex == null)
                {
                    dataBase.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3, "", null);
                    return "0";
                }
                string str = "";
                // createTime becomes the line date, with default(DateTime) as the fallback
                // argument. When the result is null, str receives the message naming the first
                // unmapped product.
                List<DataTable> addReturnedOrderDetail = this.GetaddReturnedOrderDetail(dataBase, raldalinConfig, erpType, vchcode.Value, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull(default(DateTime)), out str);
                if (addReturnedOrderDetail == null)
                {
                    dataBase.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + str, 5, "", null);
                    return "0";
                }
                // No rows are added to the money, carriage or unique-code tables in this method;
                // they are passed exactly as their factory methods build them.
                DataTable tvpMoneyBillATable = OrderMYHelper.Instance.GetTvpMoneyBillATable();
                DataTable tvpCarriageBillTable = OrderMYHelper.Instance.GetTvpCarriageBillTable();
                DataTable tvpPtypeUniqueCode = this.GetTvpPtypeUniqueCode();
                // Index 0 of the detail list is the line table and index 1 the size/color table,
                // matching the order in which GetaddReturnedOrderDetail adds them.
                dataBase.AddInParam("tvpBill", SqlDbType.Structured, "tvpBill", addReturnedOrderIndex);
                dataBase.AddInParam("tvpBillData", SqlDbType.Structured, "tvpBillData", addReturnedOrderDetail[0]);
                dataBase.AddInParam("tvpBillDataDetail", SqlDbType.Structured, "tvpBillDataDetail", addReturnedOrderDetail[1]);
                dataBase.AddInParam("tvpMoneyBillA", SqlDbType.Structured, "tvpMoneyBillA", tvpMoneyBillATable);
                dataBase.AddInParam("tvpPtypeUniqueCode", SqlDbType.Structured, "tvpPtypeUniqueCode", tvpPtypeUniqueCode);
                dataBase.AddInParam("tvpCarriageBill", SqlDbType.Structured, "tvpCarriageBill", tvpCarriageBillTable);
                dataBase.AddInParam("Operator", "00000");
                dataBase.AddInParam("TbName", "SaleBill");
                dataBase.AddInParam("CheckNegative", "1");
                // The procedure's return value is the only success signal checked; any negative
                // value aborts the import.
                dataBase.AddReturnParam();
                dataBase.ExecProc("SaveAllBill");
                if (dataBase.GetReturnValue<int>() < 0)
                {
                    dataBase.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败", 4, "", null);
                    return "0";
                }
                // The local record call is given the same dataBase, and a false result rolls back
                // the ERP bill as well.
                if (!new RaldalinReturnedOrderDal().AddReturned(dataBase, raldalinConfig.shopID, returnedOrder, ""))
                {
                    dataBase.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, "", null);
                    return "0";
                }
                // The success log is written before the commit. If the commit throws, the catch
                // below also logs status 7.
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1, "", null);
                dataBase.CommitTransaction();
                str2 = "1";
            }
            catch (Exception exception)
            {
                dataBase.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + exception.Message, 7, "", null);
                return "0";
            }
            return str2;
        }

        /// <summary>
        /// Builds the one-row header table for the return bill. It returns null when ExistsBill
        /// finds rows for the bill number derived from the returned order ID and the shop, which is
        /// how duplicates are refused.
        /// </summary>
        public virtual DataTable GetAddReturnedOrderIndex(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, long vchcode, global::RALDALIN.Client.Model.RaldalinConfig cfg, global::RALDALIN.Client.Model.RaldalinConfigErp erpcfg, global::RALDALIN.Client.Model.APIResult.returnedOrderListResult index)
        {
            string tH_ErpNumber = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            DataTable table = this.ExistsBill(db, tH_ErpNumber, returnedBilltype);
            if ((table != null) && (table.Rows.Count > 0))
            {
                return null;
            }
            DataTable tvpBill = OrderMYHelper.Instance.GetTvpBill();
            DataRow row = tvpBill.NewRow();
            row["BillType"] = "0";
            row["VchType"] = returnedBilltype;
            row["VchCode"] = vchcode;
            row["Draft"] = "1";
            row["Redold"] = "F";
            // The bill date follows createTime, with DateTime.Now passed as the conversion
            // fallback.
            row["Date"] = index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
            row["Number"] = tH_ErpNumber;
            row["BtypeId"] = erpcfg.BTypeId;
            // This overwrites STypeId on the shared erpcfg object, so the caller's settings hold
            // this value afterwards. The detail builder sets it the same way.
            erpcfg.STypeId = "0000100001";
            row["BranchId"] = erpcfg.STypeId;
            row["BranchId2"] = "";
            row["EtypeId"] = erpcfg.ETypeId;
            row["KtypeId"] = erpcfg.KTypeId;
            row["KtypeId2"] = "";
            row["IfCheck"] = 0;
            row["Checke"] = "";
            row["Period"] = 0;
            row["RedWord"] = "F";
            row["Account"] = "";
            row["InputNo"] = "00000";
            // Header quantity is the sum of the item quantities, with null ones counted as 0;
            // items of 2, null and 3 give 5. Total takes returnedFee as given, not a sum of the
            // item totals.
            decimal num = 0M;
            foreach (global::RALDALIN.Client.Model.APIResult.returnedItemsResult result in index.returnedItems)
            {
                num += result.returnedQty.ToDecimalIfNull(0M);
            }
            row["Qty"] = num;
            row["Total"] = index.returnedFee;
            row["InvoiceTag"] = 0;
            row["InvoiceTotal"] = 0;
            row["DtypeId"] = erpcfg.DTypeId;
            row["VipCardID"] = erpcfg.VipCardID;
            row["VipDiscount"] = 100;
            row["BarterType"] = 0;
            row["InputNO1"] = "";
            row["InputNO2"] = "";
            row["InputNO3"] = "";
            row["InputNO4"] = "";
            row["InputNO5"] = "";
            row["CheckAndAccept"] = 0;
            row["IfTally"] = 0;
            // LimitTime, AccountTime, checkdate and CreateDate use the import time, unlike Date,
            // which follows the order's creation time.
            row["LimitTime"] = DateTime.Now.ToString("yyyy-MM-dd");
            row["DlyVchcode"] = 0;
            row["ZdDiscount"] = 0;
            row["ZdDiscountprice"] = 0;
            row["Preferential"] = 0;
            row["AcceptState"] = "";
            row["AtypeId"] = "";
            row["AtypeTotal"] = 0;
            row["ExpandId"] = "";
            row["BackMoney"] = 0;
            row["IsExported"] = 0;
            row["Flag"] = 0;
            row["YSYFTotal"] = 0;
            row["ForeignVchcode"] = 0;
            row["AccountTime"] = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
            row["SiteId"] = 0;
            row["RetailBackFlag"] = 0;
            row["CurrUnDoIntegral"] = 0;
            row["LastUnDoIntegral"] = 0;
            row["VerifyFlow"] = 0;
            row["LJYSYFTotal"] = 0;
            row["ForeVIPBalance"] = 0;
            row["OrderList"] = "";
            // Summary is the comment text from SaleReturnUtil, passed through
            // SubOrderCommentLength with a limit of 250.
            row["Summary"] = this.SubOrderCommentLength(SaleReturnUtil.GetCommentStr(index, cfg, 0xff), 250);
            row["SkipFlag"] = 0;
            row["Comment"] = "";
            row["Xw_Vsf1"] = "";
            row["Xw_Vsf2"] = "";
            row["Xw_Vsf3"] = "";
            row["Xw_Vsf4"] = "";
            row["Xw_Vsf5"] = "";
            row["Btypeid2"] = "";
            row["BranchId3"] = "";
            row["PHID"] = 0;
            row["PrintNum"] = 0;
            row["checkdate"] = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
            row["TypeItem"] = 0;
            row["SourceVchType"] = 0;
            row["BillSource"] = "";
            row["OgnVchCode"] = "0";
            row["NtfList"] = "";
            row["Transit"] = "";
            row["Address"] = "";
            row["LinkMan"] = "";
            row["LinkTel"] = "";
            row["CreateDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            row["Ems"] = "";
            row["EmsAddTel"] = "";
            tvpBill.Rows.Add(row);
            return tvpBill;
        }

        /// <summary>
        /// Builds the line table and the size/color table for every returned item and returns them
        /// as a two-element list. If any item's SKU has no product mapping, it returns null at once
        /// with msg naming that item, and the rows built so far are discarded.
        /// </summary>
        public virtual List<DataTable> GetaddReturnedOrderDetail(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, global::RALDALIN.Client.Model.RaldalinConfig cfg, global::RALDALIN.Client.Model.RaldalinConfigErp erpcfg, long indexId, List<global::RALDALIN.Client.Model.APIResult.returnedItemsResult> details, DateTime BillDate, out string msg)
        {
            msg = "";
            List<DataTable> list = new List<DataTable>();
            // The period is read once and stamped on every line.
            string period = this.GetPeriod(db);
            DataTable tvpBillDataTable = OrderMYHelper.Instance.GetTvpBillDataTable(db);
            DataTable tvpBillDataDetailTable = OrderMYHelper.Instance.GetTvpBillDataDetailTable();
            for (int i = 0; i < details.Count; i++)
            {
                // The mapped product row supplies the typeId, RetailPrice, ErpColorId and
                // ErpSizeId used below.
                DataRow ptypeBySkuID = new Product().GetPtypeBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (ptypeBySkuID == null)
                {
                    msg = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    return null;
                }
                DataRow row = tvpBillDataTable.NewRow();
                row["BillType"] = 0;
                row["vchcode"] = indexId;
                row["vchtype"] = returnedBilltype;
                row["Draft"] = 1;
                row["dlyorder"] = 0;
                row["RedOld"] = "F";
                row["RedWord"] = "F";
                row["AtypeId"] = "0000100001";
                row["BtypeId"] = erpcfg.BTypeId;
                erpcfg.STypeId = "0000100001";
                row["BranchId"] = erpcfg.STypeId;
                row["etypeid"] = erpcfg.ETypeId;
                row["ktypeid"] = erpcfg.KTypeId;
                row["PtypeId"] = ptypeBySkuID["typeId"].ToString();
                row["Qty"] = details[i].returnedQty.ToDecimalIfNull(0M);
                row["discount"] = 100;
                row["DiscountPrice"] = details[i].returnedPrice;
                row["CostPrice"] = "0";
                row["CostTotal"] = "0";
                string str5 = ptypeBySkuID["RetailPrice"].ToString();
                row["Retailprice"] = str5;
                row["Price"] = details[i].returnedPrice;
                row["total"] = details[i].returnedTotal;
                string str7 = "0";
                // With the tax str7 fixed at "0", num3 is just the return price. A non-zero rate r
                // would give price plus price*r/100, so a price of 100 at 13 gives 113.
                decimal num3 = ValidationHelper.IsNullOrEmpty(str7) || str7 == "0" || str7 == "0.00" ? details[i].returnedPrice.ToDecimalIfNull(0M) : (details[i].returnedPrice.ToDecimalIfNull(0M) + ((details[i].returnedPrice.ToDecimalIfNull(0M) * decimal.Parse(str7)) / 100M));
                decimal num5 = 0M;
                // num5 is 0, so num6 equals returnedTotal (for example 50.00). num7 takes num3,
                // the return price, because the num5 > 0 branch is not taken, and that branch's
                // division by returnedQty is never reached.
                decimal num6 = details[i].returnedTotal.ToDecimalIfNull(0M) - num5;
                decimal num7 = (num5 > 0M) ? (num6 / details[i].returnedQty.ToDecimalIfNull(0M)) : num3;
                row["TaxPrice"] = num7;
                row["TaxTotal"] = "0";
                row["Date"] = BillDate.ToString("yyyy-MM-dd");
                row["Usedtype"] = 1;
                row["Period"] = period;
                row["Tax_total"] = num6;
                row["tax"] = str7;
                row["discounttotal"] = details[i].returnedTotal.ToDecimal();
                row["CostMode"] = 0;
                row["unit"] = 0;
                row["WLDZGroup"] = 0;
                row["PDetail"] = 0;
                row["Dtypeid"] = erpcfg.DTypeId;
                row["InvoiceTag"] = 0;
                row["InvoiceTotal"] = 0;
                row["ZdDiscount"] = 0;
                row["ZdDiscountPrice"] = 0;
                string str8 = ptypeBySkuID["ErpColorId"].ToString();
                row["Colorid"] = str8;
                row["BargainTotal"] = num6;
                row["VipCardID"] = erpcfg.VipCardID;
                row["VipDiscount"] = 100;
                row["IfSupply"] = 0;
                row["Convert"] = num5;
                row["JoinCostPrice"] = 0;
                row["JoinCostTotal"] = 0;
                row["MarketDiscount"] = 0;
                row["MarketDiscount1"] = 0;
                row["SaleMoney"] = details[i].returnedTotal;
                row["PackCode"] = "";
                row["PackRate"] = 0;
                row["PackQty"] = 0;
                row["ForeignDlyOrder"] = 0;
                row["Comment"] = "";
                row["SiteId"] = 0;
                row["RowOrder"] = 0;
                row["SaleMode"] = 0;
                row["CustValue1"] = "";
                row["CustValue2"] = "";
                row["CustValue3"] = "";
                row["CustValue4"] = "";
                row["CustValue5"] = "";
                row["CustValue6"] = "";
                row["OpId"] = 7;
                // PHRows is the 1-based item position, so the first item gets "1". The matching
                // size/color row repeats it, which is how the two tables pair up.
                row["PHRows"] = (i + 1).ToString();
                row["UnitRate"] = 1;
                row["SingleUnit"] = 0;
                row["Tax_price"] = num7;
                row["OrdDlyOrder"] = 0;
                row["NtfDlyOrder"] = 0;
                row["OrdVchcode"] = 0;
                row["NtfVchcode"] = 0;
                row["DUQTY"] = 0;
                row["JCQTY"] = 0;
                string str9 = ptypeBySkuID["ErpSizeId"].ToString();
                // Items returned at price 0 get Ptypestate 1; all others get 0.
                row["Ptypestate"] = details[i].returnedPrice.ToDecimal(0M) == 0M ? 1 : 0;
                // iniprice is filled only when the table built for this database has that column,
                // because setting a missing column on a DataRow throws.
                if (OrderMYHelper.Instance.TvpBillDataColoumContains(db, "iniprice"))
                {
                    row["iniprice"] = 0;
                }
                // The size/color row is appended before the line row, and both carry the same
                // PHRows and voucher code.
                this.GetaddReturnedOrderDetail2(db, tvpBillDataDetailTable, i, indexId, details[i], str9, str8, details[i].returnedTotal, details[i].returnedPrice);
                tvpBillDataTable.Rows.Add(row);
            }
            list.Add(tvpBillDataTable);
            list.Add(tvpBillDataDetailTable);
            return list;
        }

        /// <summary>
        /// Appends one size/color row for a returned item, using the product's mapped size and
        /// color IDs. _total fills both Tax_Total and bargaintotal, while Total and DiscountTotal
        /// come from the item itself.
        /// </summary>
        public virtual void GetaddReturnedOrderDetail2(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, DataTable dt, int rowIndex, long billIndexId, global::RALDALIN.Client.Model.APIResult.returnedItemsResult details, string sizeid, string colorid, string _total, string _price)
        {
            DataRow row = dt.NewRow();
            row["DlyOrder"] = 0;
            row["Draft"] = 1;
            row["SizeId"] = sizeid;
            row["ColorID"] = colorid;
            row["Qty"] = details.returnedQty;
            row["Total"] = details.returnedTotal;
            row["TaxTotal"] = 0;
            row["Tax_Total"] = _total;
            row["bargaintotal"] = _total;
            row["Convert"] = 0;
            row["DiscountTotal"] = details.returnedTotal;
            row["CostTotal"] = 0;
            row["SaleMoney"] = 0;
            row["JoinCostTotal"] = 0;
            row["UsedType"] = 1;
            row["PHRows"] = (rowIndex + 1).ToString();
            row["VchCode"] = billIndexId;
            row["OrdDlyorder"] = 0;
            row["NtfDlyOrder"] = 0;
            row["GoodsNumber"] = "";
            row["ProduceDate"] = "";
            row["ValidDate"] = "";
            row["NumberOrder"] = 0;
            row["VchType"] = returnedBilltype;
            row["DUQTY"] = 0;
            row["JCQTY"] = 0;
            dt.Rows.Add(row);
        }

        /// <summary>
        /// Creates an empty table with the unique-code column layout. No rows are added to it, so
        /// SaveAllBill receives it with zero rows.
        /// </summary>
        public virtual DataTable GetTvpPtypeUniqueCode()
        {
            return new DataTable { Columns = { 
            { "VchCode", typeof(string) },
            { "PtypeID", typeof(string) },
            { "ColorID", typeof(int) },
            { "SizeID", typeof(string) },
            { "UniqueCode", typeof(string) },
            { "dlyorder", typeof(int) },
            { "TracePrice", typeof(decimal) },
            { "TraceDisCount", typeof(decimal) },
            { "Tax", typeof(decimal) },
            { "TaxPrice", typeof(int) },
            { "comment", typeof(decimal) },
            { "Usedtype", typeof(string) }
        } };
        }
    }
}
