/*
 * Part of the WMS class that saves an order into the ERP tables and tracks, per ERP detail line,
 * the quantity reported in callbacks. AddNewErpBill writes the header, reprices every detail row
 * through HHOrderTaxHelper, then writes the details, custom field values and the up-order record.
 * GetUpOrderItem builds the per-line records: on the first callback for a bill SetBackQty2 creates
 * them from the ERP detail rows, and on later callbacks SetBackQty works from the stored records
 * and their JSON snapshot of the original row. Both collect the still-open remainder of each line
 * into a cloned detail table, whose totals SetQtyAndPrice recomputes. RecalculateMoney and
 * SetAddAtypeBakdly reconcile line totals and atypeid rows against the stored bakDly lines.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Collections;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Extension;

using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.Transactions;
using RALDALIN.SDK.HH;
using System.Data.Entity;
using Newtonsoft.Json;
using RALDALIN.Msg.Push;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {

        //添加新单据
        public override void AddNewErpBill(IDataBase db, AddDataParam addDataParam, DataSet addDataSet)
        {
            string billNumber = SetBillNumber(addDataParam.ParamCallBack.ERPBillNo, addDataParam.ErpBillCount);
            // The header must be written first because its id, dlyNdx, is passed to the detail,
            // custom field and up-order writes below.
            int dlyNdx = AddDlyNdx(db, billNumber, addDataParam, addDataSet.Tables[indexTableName]);
            // A zero id is treated as a failed header insert and aborts with code -2 before any
            // detail is written.
            if (dlyNdx == 0)
            {
                throw new WMSException(-2, "添加主表错误");
            }

            foreach (DataRow row in addDataSet.Tables[detailTableName].Select())
            {
                // A fresh helper is made per row, so no quantities or totals carry over from the
                // previous line.
                var taxHelper = new HHOrderTaxHelper(db, addDataParam.ShopId);
                taxHelper.qty = row["qty"].ToDecimalIfNull(0);
                taxHelper.MQty = row["AssQty"].ToDecimalIfNull(0);
                taxHelper.tax = row["tax"].ToDecimalIfNull(0);
                taxHelper.disCount = row["disCount"].ToDecimalIfNull(0);
                // The tax-included total comes from the auxiliary unit: AssQty 3 at AssTaxPrice
                // 12.5 gives TaxedMoney 37.5. RecalculateHHOrderTaxHelper then fills the helper's
                // price and total fields read below.
                taxHelper.TaxedMoney = row["AssTaxPrice"].ToDecimalIfNull(0) * taxHelper.MQty;
                RecalculateHHOrderTaxHelper(taxHelper);

                //事务提交之前，把本地最新价格返回给订单
                row["price"] = taxHelper.Price;
                row["discountprice"] = taxHelper.disPrice;
                row["total"] = taxHelper.Money;
                row["TaxPrice"] = taxHelper.TaxedPrice;
                row["TaxTotal"] = taxHelper.TaxMoney;
                row["tax_total"] = taxHelper.TaxedMoney;
                row["discountTotal"] = taxHelper.disMoney;

                row["AssPrice"] = taxHelper.MPrice;
                row["AssDiscountPrice"] = taxHelper.MdisPrice;
                row["AssTaxPrice"] = taxHelper.MTaxedPrice;
                // Fctotal gets the same untaxed Money that is written to total.
                row["Fctotal"] = taxHelper.Money;
                // ErpVchType is a string here, so it is compared with BuyVchtype's text. Only that
                // voucher type gets InPrice and Intotal, taken from the discounted price and
                // money.
                if (addDataParam.ErpVchType == BuyVchtype.ToString())
                {
                    row["InPrice"] = taxHelper.disPrice;
                    row["Intotal"] = taxHelper.disMoney;
                }
            }
            // AddBakDly runs after the loop, so it is handed the repriced rows.
            AddBakDly(db, dlyNdx, addDataParam, addDataSet);

            // 商品自定义值的处理
            if (addDataSet.Tables[customFieldsTableName] != null && addDataSet.Tables[customFieldsTableName].Rows.Count > 0)
            {
                DataTable customFieldsTable = addDataSet.Tables[customFieldsTableName];
                UpdateXwNdxVsf(db, addDataParam.ParamCallBack, addDataParam.ShopId, customFieldsTable, dlyNdx, addDataParam.ErpVchType.ToInt(0)
                    , (int)addDataParam.OrderInOrOut);
            }
            // The header id goes to AddUpOrder as text, together with the same bill number used
            // for the header.
            AddUpOrder(db, addDataParam, addDataSet, billNumber, dlyNdx.ToString());
        }
        /// <summary>
        /// 获取到订单明细表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="erpDataSet"></param>
        /// <param name="addDataParam"></param>
        /// <returns></returns>
        public override List<RaldalinUpOrderItem> GetUpOrderItem(IDataBase db, int shopId, DataSet erpDataSet, AddDataParam addDataParam)
        {
            List<RaldalinUpOrderItem> RaldalinUpOrderItems = new List<RaldalinUpOrderItem>();
            DataTable tempTable = erpDataSet.Tables[indexTableName];
            // Both checks throw a WMSException with code -2 when the header or detail table is
            // missing or empty. The code below can therefore read Rows[0] without further checks.
            if (tempTable == null || tempTable.Rows.Count <= 0)
            {
                throw new WMSException(-2, "保存ERP单据时，单据主表信息获取错误");
            }
            DataTable detailTable = erpDataSet.Tables[detailTableName];
            if (detailTable == null || detailTable.Rows.Count <= 0)
            {
                throw new WMSException(-2, "保存ERP单据时，单据明细获取错误");
            }
            // Clone copies only the schema, so tampTable starts empty. It collects just the
            // remaining-quantity rows that SetBackQty or SetBackQty2 add.
            DataTable tampTable = detailTable.Clone();
            // Earlier records are looked up by shop, ERP bill number and the header's Vchtype.
            // Whether any are found decides which of the two builders runs.
            List<RaldalinUpOrderItem> oldOrderItems = new RaldalinDal().GetRaldalinUpOrderItem(db, shopId, addDataParam.ParamCallBack.ERPBillNo, tempTable.Rows[0]["Vchtype"].ToString());//获取出之前添加的详情
            //获取事物托管成功后返回EPR销售单的数量
            List<ParamCallBackDetail> detailList = addDataParam.ParamCallBack.detail;
            SyncFactory.GetProduct(shopId.ToString());
            if (oldOrderItems != null && oldOrderItems.Count > 0)
            {
                RaldalinUpOrderItems = SetBackQty(db, shopId, tampTable, oldOrderItems, detailList);
            }
            else
            {
                //第一次托管的时候
                RaldalinUpOrderItems = SetBackQty2(db, shopId, erpDataSet, tampTable, detailList, addDataParam.IsSyncWaveOrder);
            }
            // The original detail table is always removed. Only for wave-order sync with at least
            // one open row is the remainder table put back in its place, so otherwise the data set
            // leaves with no detail table.
            erpDataSet.Tables.Remove(detailTableName);
            //之前明细表有数据则更新订单表数据
            if (addDataParam.IsSyncWaveOrder && tampTable != null && tampTable.Rows.Count > 0)
            {
                // The rename lets later code find the remainder under the usual detail table name.
                tampTable.TableName = detailTableName;
                erpDataSet.Tables.Add(tampTable);
            }
            return RaldalinUpOrderItems;
        }
        /// <summary>
        /// 设置部分添加回数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="tempTable"></param>
        /// <param name="raldalinUpOrderItems"></param>
        /// <param name="paramDetail"></param>
        /// <returns></returns>
        public virtual List<RaldalinUpOrderItem> SetBackQty(IDataBase db, int shopId, DataTable tempTable, List<RaldalinUpOrderItem> raldalinUpOrderItems, List<ParamCallBackDetail> paramDetail)
        {
            decimal backQty = 0;
            foreach (var item in raldalinUpOrderItems)
            {
                backQty = 0;
                // Callback details are matched by ERP detail id and their qty summed. Two details
                // of 2 and 3 give backQty 5, and no match leaves 0.
                var details = paramDetail.Where(p => p.erpdetailId == item.ErpDetailId).ToList();
                if (details != null && details.Count > 0)
                    backQty = details.Sum(p => p.qty.ToDecimalIfNull(0));
                // OriginalInfo was written by SetBackQty2 from a clone of the detail table, so its
                // columns line up by position with tempTable. Rows.Add(row.ItemArray) below relies
                // on that order.
                var dataTable = item.OriginalInfo.JsonToDataTable();
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    var row = dataTable.Rows[0];
                    // A line stays open only when what was still outstanding exceeds this
                    // callback's quantity. With Qty 10, stored BackQty 3 and backQty 4, the row is
                    // re-added with qty 3; with backQty 7 or more it is dropped.
                    if (item.Qty - item.BackQty > backQty)
                    {
                        row["qty"] = item.Qty - item.BackQty - backQty;
                        // AssQty is first set to the base quantity. SetQtyAndPrice then divides it
                        // by UnitRate or resets the unit.
                        row["AssQty"] = row["qty"];
                        SetQtyAndPrice(db, shopId, row, item);
                        tempTable.Rows.Add(row.ItemArray);
                    }
                }
                // BackQty carries only this callback's sum, since saving the item adds it to the
                // stored BackQty. Items with no matching callback detail get 0.
                item.BackQty = backQty;
            }
            return raldalinUpOrderItems;
        }

        /// <summary>
        /// 设置其添加返回数量给ERP
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="erpDataSet"></param>
        /// <param name="tempTable"></param>
        /// <param name="paramDetail"></param>
        /// <param name="IsSyncWaveOrder"></param>
        /// <returns></returns>
        public virtual List<RaldalinUpOrderItem> SetBackQty2(IDataBase db, int shopId, DataSet erpDataSet, DataTable tempTable, List<ParamCallBackDetail> paramDetail, bool IsSyncWaveOrder)
        {
            var raldalinUpOrderItems = new List<RaldalinUpOrderItem>();
            DataTable headTable = erpDataSet.Tables[indexTableName];
            DataTable detailTable = erpDataSet.Tables[detailTableName];
            // When the data set has no serial-number table, snNoTable stays empty and the serial
            // step below is skipped.
            DataTable snNoTable = new DataTable();
            if (erpDataSet.Tables[snNoTableName] != null)
                snNoTable = erpDataSet.Tables[snNoTableName];
            IEnumerable<DataRow> detailRows = detailTable.Select();
            foreach (DataRow row in detailRows)
            {
                var raldalinUpOrderItem = new RaldalinUpOrderItem();
                // The snapshot is taken before the row is changed below, so OriginalInfo keeps the
                // original quantities that SetBackQty reads on later callbacks.
                DataTable OrindTable = detailTable.Clone();
                OrindTable.Rows.Add(row.ItemArray);
                raldalinUpOrderItem.OriginalInfo = OrindTable.GetJsonByObj();
                raldalinUpOrderItem.ShopId = shopId.ToString();
                raldalinUpOrderItem.ErpOrderId = row["vchcode"].ToString();
                // Number and VchType come from the first header row and are the same for every
                // item.
                raldalinUpOrderItem.ErpOrderNo = headTable.Rows[0]["Number"].ToString();
                raldalinUpOrderItem.ErpOrderType = headTable.Rows[0]["VchType"].ToString();
                raldalinUpOrderItem.ErpDetailId = row["dlyorder"].ToString();
                raldalinUpOrderItem.AtypeId = row["atypeId"].ToString();
                raldalinUpOrderItem.KtypeId = row["ktypeId"].ToString();
                raldalinUpOrderItem.PtypeId = row["ptypeId"].ToString();
                raldalinUpOrderItem.Qty = row["Qty"].ToDecimalIfNull(0);
                raldalinUpOrderItem.SaleQty = row["AssQty"].ToDecimalIfNull(0);
                // Without callback details, BackQty is not set here and no remainder row is
                // produced.
                if (paramDetail != null && paramDetail.Count > 0)
                {
                    var details = paramDetail.Where(p => p.erpdetailId == raldalinUpOrderItem.ErpDetailId).ToList();
                    if (details != null && details.Count > 0)
                        raldalinUpOrderItem.BackQty = details.Sum(p => p.qty.ToDecimalIfNull(0));
                    // A remainder is added only for wave-order sync and only when positive: Qty 10
                    // with a callback total of 4 adds a row of 6. This edits the detail row in
                    // place, after its snapshot was taken.
                    if (IsSyncWaveOrder && raldalinUpOrderItem.Qty - raldalinUpOrderItem.BackQty > 0)
                    {
                        row["Qty"] = raldalinUpOrderItem.Qty - raldalinUpOrderItem.BackQty;
                        row["AssQty"] = row["Qty"];
                        SetQtyAndPrice(db, shopId, row, raldalinUpOrderItem);
                        tempTable.Rows.Add(row.ItemArray);
                    }
                }
                raldalinUpOrderItem.Unit = "0";
                // SaleUnit and UnitRate are read after SetQtyAndPrice may have rewritten the row.
                // A line that fell back to the base unit therefore reports unit 0 and rate 1,
                // while SaleQty above holds the original AssQty.
                raldalinUpOrderItem.SaleUnit = row["unit"].ToString();
                raldalinUpOrderItem.UnitRate = row["UnitRate"].ToDecimalIfNull(0);
                raldalinUpOrderItem.ProductType = row["Pstutas"].ToString();
                raldalinUpOrderItem.BatchNumber = row["Blockno"].ToString();
                raldalinUpOrderItem.ManufactureDate = row["ProDate"].ToString();
                raldalinUpOrderItem.ValidityDate = row["UsefulEndDate"].ToString();
                //处理SN码
                if (snNoTable != null && snNoTable.Rows.Count > 0)
                {
                    // Serial rows are matched on vchcode, dlyorder, ptypeId and ktypeId.
                    // Duplicates are dropped and the rest joined with commas, giving an empty
                    // string when none match.
                    var snNoRows = snNoTable.Select("Vchcode=" + row["vchcode"].ToString() + " and DlyOrder=" + row["dlyorder"].ToString() + " and Ptypeid='" + row["ptypeId"].ToString() + "' and KtypeId='" + row["ktypeId"].ToString() + "'");
                    List<string> listStr = snNoRows.AsEnumerable().Select(p => p.Field<string>("snNo")).Distinct().ToList();
                    raldalinUpOrderItem.SerialNo = string.Join(",", listStr);
                }
                raldalinUpOrderItems.Add(raldalinUpOrderItem);
            }
            return raldalinUpOrderItems;
        }

        /// <summary>
        /// 设置数量和价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="item"></param>
        /// <param name="orderItem"></param>
        public virtual void SetQtyAndPrice(IDataBase db, int shopId, DataRow item, RaldalinUpOrderItem orderItem)
        {
            // The auxiliary unit is kept only if the remaining quantity divides evenly into it.
            if (item["UnitRate"].ToDecimalIfNull(0) != 1)
            {
                // For example, with UnitRate 12, a remaining Qty of 7 leaves a remainder, so the
                // line falls back to the base unit with rate 1 and the base tax price. A remaining
                // Qty of 36 keeps the unit and gives assQty 3.
                if (item["Qty"].ToDecimalIfNull(0) % item["UnitRate"].ToDecimalIfNull(0) != 0)
                {
                    item["unit"] = 0;
                    item["UnitRate"] = 1;
                    item["assTaxprice"] = item["TaxPrice"];
                }
                else
                {
                    item["assQty"] =
                        item["Qty"].ToDecimalIfNull(0) /
                        item["UnitRate"].ToDecimalIfNull(0);
                }
            }
            // Only the totals are recomputed here. TaxedMoney is assQty times assTaxprice, so
            // after a fallback it is base Qty times TaxPrice; the row's unit price columns are not
            // rewritten.
            var taxHelper = new HHOrderTaxHelper(db, shopId);
            taxHelper.qty = item["qty"].ToDecimalIfNull(0);
            taxHelper.MQty = item["AssQty"].ToDecimalIfNull(0);
            taxHelper.TaxedMoney = taxHelper.MQty * item["assTaxprice"].ToDecimalIfNull(0);
            taxHelper.tax = item["tax"].ToDecimalIfNull(0);
            taxHelper.disCount = item["discount"].ToDecimalIfNull(0);
            RecalculateHHOrderTaxHelper(taxHelper);
            item["total"] = taxHelper.Money;
            item["TaxTotal"] = taxHelper.TaxMoney;
            item["tax_total"] = taxHelper.TaxedMoney;
            item["discountTotal"] = taxHelper.disMoney;
        }
        /// <summary>
        /// 重新计算应收
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bakDly"></param>
        /// <param name="returnTable"></param>
        /// <param name="taxedMoney"></param>
        /// <param name="erpVchtype"></param>
        /// <param name="usedtype"></param>
        /// <returns></returns>
        public decimal RecalculateMoney(IDataBase db, int shopId,
            DataTable bakDly, DataTable returnTable, decimal taxedMoney, int erpVchtype, int usedtype = 0)
        {
            // Rows are grouped by PtypeId and unit. Each group keeps its largest ColRowNo, the row
            // that later absorbs any gap, plus the sums of qty and the three totals. ColRowNo must
            // be an int column and the summed columns decimal for Field<T> to read them.
            var diffTable = returnTable.AsEnumerable()
                .GroupBy(row => new { PtypeId = row["PtypeId"], UnitId = row["unit"] }) // 按 PtypeId 和单位分组
                .Select(g => new
                {
                    PtypeId = g.Key.PtypeId,
                    UnitId = g.Key.UnitId,
                    ColRowNo = g.Max(r => r.Field<int>("ColRowNo")), // 保留最大的 ColRowNo
                    sumQty = g.Sum(r => r.Field<decimal>("qty")),     // 计算 Qty 的总和
                    sumTaxtotal = g.Sum(r => r.Field<decimal>("tax_total")), // 计算 tax_total 的总和
                    DiscountTotal = g.Sum(r => r.Field<decimal>("discountTotal")), // 计算 discountTotal 的总和
                    Total = g.Sum(r => r.Field<decimal>("total")) // 计算 total 的总和
                });
            // With no rows there is nothing to reconcile, and taxedMoney is returned unchanged.
            if (diffTable == null || diffTable.Count() == 0)
                return taxedMoney;
            foreach (var item in diffTable)
            {
                // A stored line matches a group when PtypeId, unit and total quantity agree but at
                // least one total differs, its price is positive and PStutas is 0. The usedtype
                // condition is added only when usedtype is above 0, and only the first match is
                // used.
                var bakRow = bakDly.Select(string.Format("PtypeId='{0}' and unit={1} and Qty={2} and (Tax_total<>{3} or discounttotal<>{4} or total<>{5}) and price>0 and PStutas=0{6}",
                    item.PtypeId, item.UnitId, item.sumQty, item.sumTaxtotal, item.DiscountTotal, item.Total, usedtype > 0 ? " and usedtype=" + usedtype : "")).FirstOrDefault();
                if (bakRow != null)
                {
                    // The group's row with the largest ColRowNo is the one adjusted.
                    var orderRow = returnTable.Select("ColRowNo=" + item.ColRowNo).FirstOrDefault();
                    decimal diff = 0;
                    // The gap is measured on the first positive total of the stored line, in the
                    // order tax-included, discounted, plain. It is taken against the group's sum
                    // of the same total.
                    if ((bakRow["tax_total"].ToDecimalIfNull(0) > 0))
                        diff = bakRow["tax_total"].ToDecimalIfNull(0) - item.sumTaxtotal.ToDecimalIfNull(0);
                    else if ((bakRow["DiscountTotal"].ToDecimalIfNull(0) > 0))
                        diff = bakRow["DiscountTotal"].ToDecimalIfNull(0) - item.DiscountTotal.ToDecimalIfNull(0);
                    else if ((bakRow["total"].ToDecimalIfNull(0) > 0))
                        diff = bakRow["total"].ToDecimalIfNull(0) - item.Total.ToDecimalIfNull(0);
                    // Stored tax_total 100 against group rows of 50 and 49.97 gives diff 0.03, so
                    // taxedMoney rises by 0.03.
                    taxedMoney += diff;
                    var taxHelper = new HHOrderTaxHelper(db, shopId);
                    taxHelper.TaxedMoney = orderRow["tax_total"].ToDecimalIfNull(0);
                    taxHelper.disMoney = orderRow["DiscountTotal"].ToDecimalIfNull(0);
                    taxHelper.Money = orderRow["total"].ToDecimalIfNull(0);
                    taxHelper.qty = orderRow["qty"].ToDecimalIfNull(0);
                    taxHelper.MQty = orderRow["assqty"].ToDecimalIfNull(0);
                    taxHelper.tax = orderRow["tax"].ToDecimalIfNull(0);
                    taxHelper.disCount = orderRow["disCount"].ToDecimalIfNull(0);
                    // The diff goes onto that row's own first positive total, so 49.97 becomes 50.
                    // Math.Abs keeps the adjusted total non-negative.
                    if ((taxHelper.TaxedMoney > 0))
                        taxHelper.TaxedMoney = Math.Abs(taxHelper.TaxedMoney + diff);
                    else if ((taxHelper.disMoney > 0))
                        taxHelper.disMoney = Math.Abs(taxHelper.disMoney + diff);
                    else if ((taxHelper.Money > 0))
                        taxHelper.Money = Math.Abs(taxHelper.Money + diff);
                    // The helper rebuilds the prices from the adjusted total. The row then gets
                    // the same set of price and total columns that AddNewErpBill writes.
                    RecalculateHHOrderTaxHelper(taxHelper);
                    orderRow["price"] = taxHelper.Price;
                    orderRow["discountprice"] = taxHelper.disPrice;
                    orderRow["total"] = taxHelper.Money;
                    orderRow["TaxPrice"] = taxHelper.TaxedPrice;
                    orderRow["TaxTotal"] = taxHelper.TaxMoney;
                    orderRow["tax_total"] = taxHelper.TaxedMoney;
                    orderRow["discountTotal"] = taxHelper.disMoney;

                    orderRow["AssPrice"] = taxHelper.MPrice;
                    orderRow["AssDiscountPrice"] = taxHelper.MdisPrice;
                    orderRow["AssTaxPrice"] = taxHelper.MTaxedPrice;
                    orderRow["Fctotal"] = taxHelper.Money;
                    // erpVchtype is an int here, so it is compared with BuyVchtype directly.
                    if (erpVchtype == BuyVchtype)
                    {
                        orderRow["InPrice"] = taxHelper.disPrice;
                        orderRow["Intotal"] = taxHelper.disMoney;
                    }
                }
            }
            return taxedMoney;
        }
        /// <summary>
        /// 设置附件
        /// </summary>
        /// <param name="db"></param>
        /// <param name="bakDly"></param>
        /// <param name="returnTable"></param>
        /// <param name="erpVchType"></param>
        /// <param name="addDataParam"></param>
        /// <param name="taxedMoney"></param>
        public virtual void SetAddAtypeBakdly(IDataBase db, DataTable bakDly, DataTable returnTable, int erpVchType, AddDataParam addDataParam, decimal taxedMoney)
        {
            // This method works on the stored lines whose atypeid is not '0000100001'. Without any
            // such line it returns before touching anything.
            DataRow[] addBakDlyRows = bakDly.Select("atypeid<>'0000100001'");
            if (addBakDlyRows == null || addBakDlyRows.Count() == 0)
                return;
            string atypid = "";
            //抹账
            if (addDataParam.UpOderType == EnumUpOrderType.WxPayPartRefund ||
                addDataParam.UpOderType == EnumUpOrderType.AliPayPartRefund)
            {
                // The atypeId depends on the refund kind: WxPayPartRefund uses '0000100009' and
                // AliPayPartRefund uses '0000200005'.
                atypid = "0000200005";
                if (addDataParam.UpOderType == EnumUpOrderType.WxPayPartRefund)
                    atypid = "0000100009";
                // The first such line is changed in place, so bakDly itself changes. Its total
                // becomes the sum over all such lines, and CopyDataRow puts it into returnTable as
                // one combined row.
                var bakRow = addBakDlyRows[0];
                var bakDlyRow = returnTable.NewRow();
                bakRow["atypeId"] = atypid;
                bakRow["vchtype"] = erpVchType;
                bakRow["total"] = addBakDlyRows.Sum(p => p.Field<decimal>("total"));//取使用微信或者支付宝的总额
                CopyDataRow(bakRow, bakDlyRow);
                returnTable.Rows.Add(bakDlyRow);
            }
            // This check runs for every refund kind. The tax-included totals of the '0000100001'
            // lines are compared with taxedMoney; decimal Equals compares values, so 100.0 and
            // 100.00 count as equal.
            decimal taxTotal = bakDly.Select("atypeid='0000100001'")
                .Sum(p => p["Tax_total"].ToDecimalIfNull(0));
            if (!taxTotal.Equals(taxedMoney) && addBakDlyRows != null && addBakDlyRows.Count() > 0)
            {
                // Any difference sets IsUpdateProuct and puts the message on addDataParam.
                addDataParam.IsUpdateProuct = true;
                addDataParam.Message = "单据有收款信息且商品信息有修改";
            }
        }
    }
}
