/*
 * Writes an order's product lines and its shipping fee as rows of a draft bill through the stored
 * procedure Ts_b_InsertBillDetailDraft, overriding the shared ZYJS order import for this version.
 * Every row follows the same cycle on the shared db object: add the out parameter nRET, the input
 * parameters and a return parameter, run the procedure, read nRET, then clear the parameters. A
 * nRET below 1 counts as a failed insert. Both methods report success with an empty string and
 * failure with a message, and both stop at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model.MethodResult;
 

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.V879
{
    /// <summary>
    /// 记录BillM2
    /// </summary>
    public class OrderM2 : ERP.Version.ZYJS.Base.OrderM2
    {
        /// <summary>
        /// Inserts one draft row per order detail into bill indexId. Product rows are fetched once
        /// for all details, and each detail is then matched by its platform SKU id. The first
        /// detail with no usable mapping or a failed insert ends the loop with a message, and rows
        /// already written for earlier details are not removed here.
        /// </summary>
        protected override string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, Int32 indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            string spName = "Ts_b_InsertBillDetailDraft";

            // dts carries two tables: ptype, the mapped products filtered by EcShopSkuID, and
            // ptypeUnits, their units filtered by prec.
            PtypeQuery dts = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            for (int i = 0, len = details.Count; i < len; i++)
            {
                // Only the first row found for the SKU is read.
                DataTable dtPtype = dts.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                string ptypeid = (dtPtype == null || dtPtype.Rows.Count == 0) ? "" : dtPtype.Rows[0]["ptypeid"].ToString();
                string prec = (dtPtype == null || dtPtype.Rows.Count == 0) ? "" : dtPtype.Rows[0]["prec"].ToString();
                // An empty id and the values -1 and -2 all count as no mapping; because this check
                // returns early, dtPtype is known to hold a row when TaxRate is read below.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                // Units are filtered by prec, which is also the value sent as p_id, not ptypeid.
                DataTable dtPUnit = dts.ptypeUnits.FilterDataTable("prec='" + prec + "'");


                // ext1 from the unit result becomes the retail unit price, and unitId is the unit
                // written to unitid.
                PtypeUnitAdpterResult ptypeUnit = new global::RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base.Order().GetPtypeUnit(db, cfg, dtPUnit, dtPtype, details[i]);
                decimal ext1 = Convert.ToDecimal(ptypeUnit.ext1);
                string ext2 = ptypeUnit.unitId;

                // The stored rate is a percentage, so 13 becomes 0.13.
                decimal TaxRate = dtPtype.Rows[0]["TaxRate"].ToDecimalIfNull(0) / 100;

                decimal Price = details[i].price.ToDecimal(0);
                decimal qty = details[i].qty.ToDecimal(0);
                decimal Money = details[i].total.ToDecimal(0);

                //售价    ptypecost
                if (ptypeUnit.Rate != 1)
                {

                    // When the matched unit is not the base unit, price and quantity switch to the
                    // detail's larger-unit values while the total stays the same; for example rate
                    // 12, maxQty 2, maxPrice 120 and total 240 send quantity 2, price 120 and
                    // total 240.
                    Price = details[i].maxPrice.ToDecimal(0);
                    qty =details[i].maxQty.ToDecimal(0);
                }


                // nRET is read after the call, and a value below 1 means the row was not inserted.
                db.AddOutParam("nRET", DbType.Int32, 10000);
                db.AddInParam("nTableTAG", 4);
                db.AddInParam("nID", 0);
                db.AddInParam("bill_id", indexId);
                db.AddInParam("a_id", 0);
                db.AddInParam("p_id", prec);
                 
                db.AddInParam("batchno", "");
                // The quantity sent is in the unit matched above, the same unit as the price.
                db.AddInParam("quantity", qty);
                // costprice is maxMktPrice, while costtotal multiplies mktPrice by the detail's
                // own qty, even when quantity was switched to maxQty above.
                db.AddInParam("costprice", details[i].maxMktPrice);
                db.AddInParam("costtotal", details[i].mktPrice.ToDecimalIfNull(0) * details[i].qty.ToDecimalIfNull(0));
                db.AddInParam("price", Price);
                db.AddInParam("total", Money);

                db.AddInParam("discount", 1);


                // TaxRate is the product's rate divided by 100, as on the shipping line below.
                decimal taxmoney = Math.Round(Money * TaxRate, 2);
                // taxprice is Price times (1 + TaxRate) with no rounding, while taxmoney is
                // rounded to two places; a total of 100 at 0.13 gives taxmoney 13 and taxtotal
                // 113.
                decimal taxprice = Price * TaxRate + Price;

                
                db.AddInParam("discountprice", Price);
                db.AddInParam("totalmoney", Money);
                db.AddInParam("taxprice", taxprice);
                db.AddInParam("taxtotal", Money + taxmoney);
                db.AddInParam("taxmoney", taxmoney);
                //零售单价
                db.AddInParam("retailprice", ext1);
                //零售金额
                db.AddInParam("retailtotal", qty * (ext1));
                //生产时间
                db.AddInParam("makedate", "1899-12-30 00:00:00");
                //失效日期
                db.AddInParam("validdate", "1899-12-30 00:00:00");
                //质检号
                db.AddInParam("qualitystatus", "");
                db.AddInParam("price_id", "");

                // ss_id takes KtypeInfo.Krec when KtypeInfo exists; a null KtypeInfo or a null
                // Krec falls back to KTypeId.
                db.AddInParam("ss_id", erpcfg.KtypeInfo?.Krec ?? erpcfg.KTypeId);

                db.AddInParam("sd_id", 0);
                db.AddInParam("order_id", 0);

                db.AddInParam("location_id", 0);
                db.AddInParam("b_id", 0);
                db.AddInParam("commissionflag", 0);
                db.AddInParam("comment", "");
                //解释单位
                db.AddInParam("unitid", ext2);
                db.AddInParam("taxrate", TaxRate);

                db.AddInParam("location_id2", 0);
                db.AddInParam("iotag", 0);
                db.AddInParam("invoiceno", "");
                db.AddInParam("invoice", 0);

                db.AddInParam("invoiceTotal", 0);

                db.AddInParam("OrgBillID", 0);
                db.AddInParam("ColorID", 0);
                db.AddInParam("SizeID", 0);

                db.AddInParam("Status", 0);
                int aoid = 0;
                // Details with productType 1 are sent with aoid 7; every other value, including a
                // missing one, sends 0.
                if (details[i].productType.ToInt32IfNull(0) == 1)
                {
                    aoid = 7;
                }
                //赠品判断
                db.AddInParam("aoid", aoid);
                //业务类型
                db.AddInParam("businessType", 0);
                //计算价
                db.AddInParam("jsPrice", 0);
                //该价格下已经发送数量
                db.AddInParam("ComeQty", 0);

                db.AddInParam("RowTag", 0);
                db.AddInParam("history", "");
                db.AddInParam("pricetype", "");
        
                db.AddInParam("field1", "");
                db.AddInParam("field2", "");
                db.AddInParam("field3", "");
                db.AddInParam("field4", "");
                
                db.AddReturnParam();

                // The procedure's scalar result is not used; only nRET decides success.
                db.ExecScalarByProc(spName);

                Int32 index = db.GetOutParamValue<Int32>("nRET");
                // Parameters are cleared before the failure check, so the next call starts with an
                // empty parameter list.
                db.ClearParam();

                if (index < 1)
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            // An empty string tells the caller every detail was inserted; with no details the loop
            // does nothing and this is returned.
            return "";
        }

        /// <summary>
        /// Adds the order's shipping fee as one extra draft row of quantity 1, written against the
        /// ERP product configured for shipping.
        /// </summary>
        protected override string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, Int32 indexId, OrderIndexResult index, DateTime BillDate)
        {
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            // Nothing is written, and success is reported, when there is no extended config or
            // shipping code, or when the fee is zero, negative or missing.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }

            string spName = "Ts_b_InsertBillDetailDraft";

            // The guard above checks cfg.extCfg.dlyFeePrec, but the row is written with
            // erpcfg.DlyFeePTypeId.
            string ptypeId = erpcfg.DlyFeePTypeId;

            string ext2 = GetCurrentPtypeUnitId(db, cfg, ptypeId, "", 1);

            decimal qty = 1;

            decimal Price = dlyFee;
            // With qty fixed at 1, Money equals the fee.
            decimal Money = qty * Price;

            DataTable dtpriceInfo = GetPtypePriceInfo(db, ptypeId);

            db.AddOutParam("nRET", DbType.Int32, 10000);
            db.AddInParam("nTableTAG", 4);
            db.AddInParam("nID", 0);
            db.AddInParam("bill_id", indexId);
            db.AddInParam("a_id", 0);
            db.AddInParam("p_id", ptypeId);

            db.AddInParam("batchno", "");
            db.AddInParam("quantity", 1);
            db.AddInParam("costprice", Price);
            db.AddInParam("costtotal", Money);
            db.AddInParam("price", Price);
            db.AddInParam("total", Money);

            db.AddInParam("discount", 1);

            ///默认零售单价
            decimal retailprice = Price;
            // Without a price row for the unit, the retail price stays the fee and TaxRate stays
            // 0, so the tax fields equal the untaxed ones; a row with TaxRate 6 turns a fee of 10
            // into taxmoney 0.6, taxprice 10.6 and taxtotal 10.6.
            decimal TaxRate = 0;
            if (dtpriceInfo != null)
            {
                // Only the price row whose u_id equals the unit picked above is used.
                DataRow row = dtpriceInfo.Select("u_id=" + ext2).FirstOrDefault();
                if (row != null)
                {
                    retailprice = row["retailprice"].ToDecimalIfNull(0);
                    TaxRate = row["TaxRate"].ToDecimalIfNull(0) / 100;
                }
            }
            decimal taxmoney = Math.Round(Money * TaxRate, 2);
            decimal taxprice = Price * TaxRate + Price;

            db.AddInParam("discountprice", Price);
            db.AddInParam("totalmoney", Money);
            db.AddInParam("taxprice", taxprice);
            db.AddInParam("taxtotal", Money + taxmoney);
            db.AddInParam("taxmoney", taxmoney);
            //零售单价
            db.AddInParam("retailprice", retailprice);
            // With a quantity of 1, the retail total equals the retail unit price.
            db.AddInParam("retailtotal", retailprice);
            //生产时间
            db.AddInParam("makedate", "1899-12-30 00:00:00");
            //失效日期
            db.AddInParam("validdate", "1899-12-30 00:00:00");
            //质检号
            db.AddInParam("qualitystatus", "");
            db.AddInParam("price_id", "");

            // Unlike product lines, the shipping row always uses KTypeId and ignores KtypeInfo.
            db.AddInParam("ss_id", erpcfg.KTypeId);

            db.AddInParam("sd_id", 0);
            db.AddInParam("order_id", 0);

            db.AddInParam("location_id", 0);
            db.AddInParam("b_id", 0);
            db.AddInParam("commissionflag", 0);
            db.AddInParam("comment", "");
            //解释单位
            db.AddInParam("unitid", ext2);
            db.AddInParam("taxrate", TaxRate);

            db.AddInParam("location_id2", 0);
            db.AddInParam("iotag", 0);
            db.AddInParam("invoiceno", "");
            db.AddInParam("invoice", 0);

            db.AddInParam("invoiceTotal", 0);

            db.AddInParam("OrgBillID", 0);
            db.AddInParam("ColorID", 0);
            db.AddInParam("SizeID", 0);

            db.AddInParam("Status", 0);
            //赠品判断
            db.AddInParam("aoid", 0);
            //业务类型
            db.AddInParam("businessType", 0);
            //计算价
            db.AddInParam("jsPrice", 0);
            //该价格下已经发送数量
            db.AddInParam("ComeQty", 0);

            db.AddInParam("RowTag", 0);
            db.AddInParam("history", "");
            db.AddInParam("pricetype", "");
 
            db.AddInParam("field1", "");
            db.AddInParam("field2", "");
            db.AddInParam("field3", "");
            db.AddInParam("field4", "");

            db.AddReturnParam();

            db.ExecScalarByProc(spName);

            Int32 dindex = db.GetOutParamValue<Int32>("nRET");
            db.ClearParam();

            if (dindex < 1)
            {
                return "导入订单明细运费失败";
            }
            return "";

        }
    }
}
