/*
 * Writes an order into the ERP as a draft bill through two stored procedures: one header row, then
 * one detail row per order line and, optionally, one delivery-fee row. AddOrderIndex returns the
 * new header id, or -1 when a bill with the same number and type already exists. That id is the
 * indexId the two detail methods write as bill_id, so their rows hang off that header. Every
 * procedure call adds its parameters to the shared db object, executes, reads the nRET output and
 * then clears the parameters, so two calls must not be built on one db at the same time. The
 * detail methods return an empty string on success and a message naming the problem on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    public class OrderM2 : Base.OrderM2
    {
        /// <summary>
        /// Sent as the table tag to the header procedure and to every detail insert in this class,
        /// so changing it moves header and details together.
        /// </summary>
        protected int nTableTAG = 4;
        /// <summary>
        /// Uses ErpOrderNo when one is given, otherwise derives the bill number from index.orderID,
        /// and returns the header id read back from the nRET output.
        /// </summary>
        protected override int AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, RaldalinConfigErp erpcfg, String ErpOrderNo = "")//回传订单新增;货主
        {
            string procName = "Ts_b_InsertBillIndexDraft";
            string erpNumber = ErpOrderNo;

            if (string.IsNullOrEmpty(ErpOrderNo))
                erpNumber = BillNumberHelper.GetErpNumber(index.orderID);

            // The duplicate check runs before any parameter is added, so a repeated import of the
            // same order returns -1 and leaves db untouched.
            DataTable dt = ExistsBillIndex(db, erpNumber, Billtype);
            if (dt != null && dt.Rows.Count > 0) return -1;

            // The customer id comes from BtypeInfo.Brec when BtypeInfo is set, and falls back to
            // BTypeId only when BtypeInfo is null.
            string c_id = erpcfg.BtypeInfo?.Brec.ToString() ?? erpcfg.BTypeId;

            // The helper derives the header totals (ysmoney, quantity, jsye) and the note from the
            // order index and both configs.
            var helper = new ZYJSOrderIndexHelper(cfg, erpcfg, index);


            // The string output nRET is what the method returns at the end, converted to an int,
            // as the new header id.
            db.AddOutParam("nRET", DbType.String, 1000);
            db.AddInParam("nVchCode", 0);
            db.AddInParam("nTableTag", nTableTAG);
            db.AddInParam("billid", 0);
            db.AddInParam("billdate", index.createTime);
            db.AddInParam("billnumber", erpNumber);
            db.AddInParam("billtype", Billtype);
            db.AddInParam("a_id", 0);
            db.AddInParam("c_id", c_id);
            db.AddInParam("e_id", erpcfg.ETypeId);
            db.AddInParam("sout_id", erpcfg.KTypeId);
            db.AddInParam("sin_id", erpcfg.KTypeId);
            db.AddInParam("auditman", 0);
            //录单员
            db.AddInParam("inputman", !string.IsNullOrEmpty(erpcfg.EtypeId2) ? erpcfg.EtypeId2 : erpcfg.ETypeId);
            db.AddInParam("ysmoney", helper.ysmoney);
            db.AddInParam("ssmoney", 0);
            db.AddInParam("quantity", helper.quantity);
            db.AddInParam("taxrate", 0);
            // The period comes from the local clock at import time, not from index.createTime, so
            // an order created at the end of one month and imported in the next is filed under the
            // later period.
            string period = System.DateTime.Now.ToString("yyyyMM");
            db.AddInParam("period", period);
            db.AddInParam("billstates", 2);
            db.AddInParam("order_id", 0);
            db.AddInParam("department_id", erpcfg.DTypeId);
            db.AddInParam("posid", "");
            db.AddInParam("region_id", "");
            db.AddInParam("auditdate", "1899-12-30 00:00:00");
            db.AddInParam("skdate", "1899-12-30 00:00:00");
            db.AddInParam("jsye", helper.jsye);//结算余额
            db.AddInParam("jsflag", "");
            db.AddInParam("note", helper.note);
            db.AddInParam("summary", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceNO", "");
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("businesstype", 0);
            db.AddInParam("m_id", 0);
            // The bill number is also copied into note1.
            db.AddInParam("note1", erpNumber);
            db.AddInParam("note2", "");
            db.AddInParam("note3", "");
            db.AddInParam("OldHisBill_ID", 0);
            db.AddInParam("Startdate", "1900-01-01 00:00:00");
            db.AddInParam("Enddate", "1900-01-01 00:00:00");
            db.AddInParam("BillKind", 0);
            db.AddInParam("IDXSubQty", 0);
            db.AddInParam("ComeIDXSub", 0);
            db.AddInParam("IDXBatchNoA", "0");
            db.AddInParam("IDXBatchNoB", "0");
            db.AddInParam("IDXBatchNoC", "0");
            db.AddInParam("SubClient_id", 0);
            db.AddReturnParam();

            // The scalar result is ignored; the header id is taken only from the nRET output.
            db.ExecScalarByProc(procName);
            string id = db.GetOutParamValue<string>("nRET");
            // Parameters build up on db, so they must be cleared before the next procedure call
            // reuses the same object.
            db.ClearParam();
            return id.ToInt32IfNull();
        }


        /// <summary>
        /// 获取商品成本价
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="kid"></param>
        /// <returns></returns>
        public virtual decimal getCostPrice(IDataBase db, string pid, string kid)
        {
            // Delegates to Order.getCostPrice and swallows any exception, returning 0, so a failed
            // cost lookup gives the row a zero cost instead of stopping the import.
            try
            {
                return new Order().getCostPrice(db, pid, kid);
            }
            catch
            {

            }
            return 0;
        }



        /// <summary>
        /// 订单明细新增
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="detail"></param>
        /// <returns></returns>
        protected override string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details,DateTime BillDate)
        {
            // Product data and storage relations are loaded once for all lines before the loop,
            // then filtered per line.
            string procName = "Ts_b_InsertBillDetailDraft";

            var Products = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            //查找对应的出库仓库
            List<RaldalinStorageRelations> ktypes = OrderImportUtil.GetKTypeList(db, cfg, details);

            // Lines are inserted in order, and the first failure returns its message at once; this
            // method does not remove the rows already inserted for earlier lines.
            for (int i = 0, len = details.Count; i < len; i++)
            {
                // Matches the product by EcShopSkuID, built into the filter text; when several
                // rows match, only the first is used.
                DataTable dr = Products.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                //获取商品ID
                string ptypeId = dr == null || dr.Rows.Count == 0 ? "" : dr.Rows[0]["ptypeid"].ToString();

                //获取奇门商品ID
                string pid = dr == null || dr.Rows.Count == 0 ? "" : dr.Rows[0]["prec"].ToString();

                // A missing ptypeid, or one of "-1" or "-2", counts as an unmapped product, and
                // the import stops with a message naming the sku.
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";

                //出库仓库
                string skId = OrderImportUtil.GetKType(cfg, erpcfg, ktypes, details[i].StorageId);

                //单位信息
                DataTable dPunits = Products.ptypeUnits.FilterDataTable("prec='" + pid + "'");

                // The helper computes quantity, unit, prices, discount, tax and retail values from
                // the matched product row, the order line, the config and the unit rows; its
                // costPrice is set on the next lines, before any value is sent.
                var helper = new ZYSJOrderTaxHelper(dr, details[i], cfg, dPunits);

                //商品成本价
                helper.costPrice = getCostPrice(db, pid, skId);

                // For detail rows nRET is an Int32 output holding the new detail id.
                db.AddOutParam("nRET", DbType.Int32, 10000);
                db.AddInParam("nTableTAG", nTableTAG);
                db.AddInParam("nID", 0);
                db.AddInParam("bill_id", indexId);
                db.AddInParam("a_id", 0);
                db.AddInParam("p_id", pid);
                db.AddInParam("batchno", "");
                db.AddInParam("quantity", helper.qty);
                db.AddInParam("costprice", helper.costPrice);
                db.AddInParam("costtotal", helper.costMoney);
                db.AddInParam("price", helper.MPrice);
                db.AddInParam("total", helper.Money);
                db.AddInParam("discount", helper.disCount);
                db.AddInParam("discountprice", helper.MdisPrice);
                db.AddInParam("totalmoney", helper.disMoney);
                db.AddInParam("taxprice", helper.MTaxedPrice);
                db.AddInParam("taxtotal", helper.TaxedMoney);
                db.AddInParam("taxmoney", helper.TaxMoney);
                db.AddInParam("retailprice", helper.RetailPrice);
                db.AddInParam("retailtotal", helper.RetailTotal);
                db.AddInParam("makedate", "1899-12-30 00:00:00");
                db.AddInParam("validdate", "1899-12-30 00:00:00");
                db.AddInParam("qualitystatus", "合格");
                db.AddInParam("price_id", "");
                db.AddInParam("ss_id", skId);
                db.AddInParam("sd_id", 0);
                db.AddInParam("order_id", 0);
                db.AddInParam("location_id", 0);
                db.AddInParam("b_id", 0);
                db.AddInParam("commissionflag", 0);
                db.AddInParam("comment", helper.unitNote);
                db.AddInParam("unitid", helper.unitId);
                db.AddInParam("taxrate", helper.tax);
                db.AddInParam("location_id2", 0);
                db.AddInParam("iotag", 0);
                db.AddInParam("invoiceno", "");
                db.AddInParam("invoice", 0);
                db.AddInParam("invoiceTotal", 0);
                db.AddInParam("OrgBillID", 0);
                db.AddInParam("ColorID", 0);
                db.AddInParam("SizeID", 0);
                db.AddInParam("Status", 0);
                db.AddInParam("aoid", helper.aoid);
                db.AddInParam("businessType", 0);
                db.AddInParam("jsPrice", 0);
                db.AddInParam("ComeQty", 0);
                db.AddInParam("RowTag", 0);
                db.AddInParam("Memo1", "");
                db.AddInParam("Memo2", "");
                db.AddInParam("Memo3", "");
                db.AddInParam("EditMode", 0);
                db.AddInParam("BatchNoA", "");
                db.AddInParam("BatchNoB", "");
                db.AddInParam("BatchNoC", "");
                db.AddInParam("Sub_Qty", 0);
                // Each detail row gets a fresh GUID as BillGUID.
                var guid = Guid.NewGuid().ToString();
                db.AddInParam("BillGUID", guid);
                db.AddInParam("SuiteFlag", 0);
                db.AddInParam("SuiteLevel", 0);
                db.AddInParam("SuiteParent", "");
                db.AddInParam("Memo4", "");
                db.AddInParam("Memo5", "");
                db.AddInParam("Memo6", "");
                db.AddInParam("Memo7", "");
                db.AddInParam("Memo8", "");
                db.AddInParam("Memo9", "");
                db.AddInParam("Memo10", "");
                db.AddReturnParam();

                db.ExecScalarByProc(procName);
                int detailId = db.GetOutParamValue<int>("nRET");
                db.ClearParam();

                // A detail id below 1 is treated as a failed insert for that line.
                if (detailId < 1)
                    return "导入订单明细失败【" + details[i].skuName + "】";
            }

            // An empty string tells the caller that every line was inserted.
            return "";

        }




        /// <summary>
        /// 订单运费新增,运费建议新增到明细表
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="detail"></param>
        /// <returns></returns>
        protected override string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // Returns success without inserting when extCfg is missing, dlyFeePrec is empty or the
            // fee is zero or negative; for example, a fee of 0 adds no row.
            var dlyFee = index.dlyFee.ToDecimalIfNull();
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
                return "";
            string procName = "Ts_b_InsertBillDetailDraft";
            string pid = erpcfg.DlyFeePTypeId;
            // The unit id is looked up for the fee product configured in DlyFeePTypeId.
            string unitId = new Base.Order().GetCurrentPtypeUnitId(db, cfg, pid, "", 1);

            //默认单价为 运费除于数量 的金额
            decimal dmPrice = dlyFee / 1;
            // Quantity is fixed at 1, so price and total both equal the fee; for example, a fee of
            // 12.50 gives price 12.50, total 12.50 and taxprice 12.50.
            decimal money = 1 * dmPrice;
            GetPtypePriceInfo(db, pid);

            //商品成本价
            decimal costPrice = getCostPrice(db, pid, erpcfg.KTypeId);
            // Tax rate and tax amount are zero, so the taxed and untaxed amounts sent for the fee
            // are the same.
            decimal taxRate = 0;
            decimal taxmoney = 0;
            decimal price = dlyFee;//订单【含税单价】

            db.AddOutParam("nRET", DbType.Int32, 10000);
            db.AddInParam("nTableTAG", nTableTAG);
            db.AddInParam("nID", 0);
            db.AddInParam("bill_id", indexId);
            db.AddInParam("a_id", 0);
            db.AddInParam("p_id", pid);
            db.AddInParam("batchno", "");
            db.AddInParam("quantity", 1);
            db.AddInParam("costprice", costPrice);
            // With quantity 1, the cost total equals the unit cost price.
            db.AddInParam("costtotal", costPrice);//成本价
            db.AddInParam("price", dmPrice);
            db.AddInParam("total", money);
            db.AddInParam("discount", 1);
            db.AddInParam("discountprice", dmPrice);
            db.AddInParam("totalmoney", money);
            db.AddInParam("taxprice", price);
            db.AddInParam("taxtotal", money);
            db.AddInParam("taxmoney", taxmoney);
            db.AddInParam("retailprice", 0);
            db.AddInParam("retailtotal", 0);

            db.AddInParam("makedate", "1899-12-30 00:00:00");
            db.AddInParam("validdate", "1899-12-30 00:00:00");
            db.AddInParam("qualitystatus", "合格");
            db.AddInParam("price_id", "0");
            // The fee row always uses the configured default warehouse, not a per-line storage
            // mapping.
            db.AddInParam("ss_id", erpcfg.KTypeId);
            db.AddInParam("sd_id", 0);
            db.AddInParam("order_id", 0);

            db.AddInParam("location_id", 0);
            db.AddInParam("b_id", 0);
            db.AddInParam("commissionflag", 0);
            db.AddInParam("comment", "");
            db.AddInParam("unitid", unitId);
            db.AddInParam("taxrate", taxRate);
            db.AddInParam("location_id2", 0);
            db.AddInParam("iotag", 0);
            db.AddInParam("invoiceno", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("OrgBillID", 0);
            db.AddInParam("ColorID", 0);
            db.AddInParam("SizeID", 0);
            db.AddInParam("Status", 0);
            db.AddInParam("aoid", 0);
            db.AddInParam("businessType", 0);
            db.AddInParam("jsPrice", 0);
            db.AddInParam("ComeQty", 0);
            db.AddInParam("RowTag", 0);
            db.AddInParam("Memo1", "");
            db.AddInParam("Memo2", "");
            db.AddInParam("Memo3", "");
            db.AddInParam("EditMode", 0);

            db.AddInParam("BatchNoA", "");
            db.AddInParam("BatchNoB", "");
            db.AddInParam("BatchNoC", "");

            db.AddInParam("Sub_Qty", 0);
            var guid = Guid.NewGuid().ToString();
            db.AddInParam("BillGUID", guid);
            db.AddInParam("SuiteFlag", 0);
            db.AddInParam("SuiteLevel", 0);
            db.AddInParam("SuiteParent", "");
            db.AddInParam("Memo4", "");
            db.AddInParam("Memo5", "");
            db.AddInParam("Memo6", "");
            db.AddInParam("Memo7", "");
            db.AddInParam("Memo8", "");
            db.AddInParam("Memo9", "");
            db.AddInParam("Memo10", "");
            db.AddReturnParam();

            db.ExecScalarByProc(procName);
            int detailId = db.GetOutParamValue<int>("nRET");
            db.ClearParam();

            // The fee insert fails when the returned detail id is below 1, in the same way as
            // product lines.
            if (detailId < 1)
                return "导入订单明细运费失败";
            return "";
        }


    }

}
