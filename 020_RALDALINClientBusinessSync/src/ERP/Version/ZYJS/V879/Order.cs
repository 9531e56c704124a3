/*
 * Writes an online-store order into the ERP as a draft sales bill, using SQL Server stored
 * procedures. AddOrderIndex inserts the bill header and returns the number that the procedure puts
 * in its nRET output. AddOrderDetail and AddOrderDetailDlyFee take a bill id as indexId and write
 * it into the bill_id of every row they insert, which links the rows to a header. All three
 * methods build their parameters on the caller's shared IDataBase, run the procedure, read nRET
 * and then call ClearParam, so that the next procedure call starts with an empty parameter set.
 * The two detail methods return an empty string on success and a readable message on failure.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Msg;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.BelvaLix.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.V879
{
    /// <summary>
    /// 订单实现类
    /// </summary>
    public class Order : Base.Order
    {
        /// <summary>
        /// 添加订单头数据(销售单)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public override int AddOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            //如果参数没有带单据编码 则生成单据编码 否则使用传入的单据编码
            string erpOrderNo = ErpOrderNo;
            // An empty or null ErpOrderNo means a bill number is built from the order id. The
            // resulting number is written both as billnumber and as note1.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpOrderNo = BillNumberHelper.GetErpNumber(index.orderID);
            }
            //检查订单是否已导入  已导入则返回-1 不导入
            DataTable dt = ExistsBill(db, erpOrderNo, Billtype);
            // The duplicate check runs on the bill number and bill type. A match returns -1 before
            // any parameter is added, so nothing is written. This keeps -1 apart from the 0 that
            // the final conversion falls back to.
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }
            //SqlServer 存储过程名称
            string procName = "Ts_b_InsertBillIndexDraft";

            //获取往来单位brec
            string btypeId = erpcfg.BtypeInfo?.Brec.ToString() ?? erpcfg.BTypeId;
            //获取应付款科目代码（ArApTotal）
            BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetBtypeInfoByBrec(db, btypeId);
            //获取单据备注
            string strComment = OrderImportUtil.GetCommentStr(index, cfg, 100);

            //获取结算余额
            decimal jsye = index.finalFee.ToDecimalIfNull(0);
            // The settlement balance starts as finalFee. It is replaced by GetPtypeMoney only when
            // the order has at least one item, so a null or empty item list keeps finalFee.
            if (index.orderItems != null && index.orderItems.Count > 0)
            {
                //有明细时结算余额取明细中的商品金额
                jsye = GetPtypeMoney(db, cfg.shopID, index); 
            }
            // nRET is declared as a string output of size 1000. It is converted to an int only
            // after the procedure has run.
            db.AddOutParam("nRET", DbType.String, 1000);
            db.AddInParam("nVchCode", 0);
            db.AddInParam("nTableTag", 1);
            db.AddInParam("billid", 0);
            // The bill date is the order's creation time, not the time of import.
            db.AddInParam("billdate", index.createTime);
            db.AddInParam("billnumber", erpOrderNo);
            db.AddInParam("billtype", Billtype);
            db.AddInParam("a_id", 0);
            // c_id takes the Brec of the configured BtypeInfo when one is present, and otherwise
            // the configured BTypeId. The same value is used to look up btypeInfo.
            db.AddInParam("c_id", btypeId);
            db.AddInParam("e_id", erpcfg.ETypeId);
            // The configured warehouse is sent as both the outgoing and the incoming store of the
            // header.
            db.AddInParam("sout_id", erpcfg.KTypeId);
            db.AddInParam("sin_id", erpcfg.KTypeId);
            db.AddInParam("auditman", 0);
            // The input operator falls back to ETypeId when EtypeId2 is empty.
            db.AddInParam("inputman", string.IsNullOrEmpty(erpcfg.EtypeId2) ? erpcfg.ETypeId : erpcfg.EtypeId2);
            db.AddInParam("ysmoney", index.finalFee);
            db.AddInParam("ssmoney", 0);
            db.AddInParam("quantity", index.itemsQty);
            db.AddInParam("taxrate", 0);
            db.AddInParam("billstates", 2);//待提交
            db.AddInParam("order_id", 0);
            db.AddInParam("department_id", erpcfg.DTypeId);
            db.AddInParam("posid", "");
            db.AddInParam("region_id", "");
            // The same fixed date string is sent for auditdate and skdate. The detail rows send it
            // again for makedate.
            db.AddInParam("auditdate", "1899-12-30 00:00:00");
            db.AddInParam("skdate", "1899-12-30 00:00:00");
            db.AddInParam("jsye", jsye);
            db.AddInParam("jsflag", "");//此字段作暂存用
            db.AddInParam("note", strComment);
            db.AddInParam("summary", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceNO", "VIP");//此字段作暂存货号用
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("businesstype", 0);
            db.AddInParam("m_id", 0);
            //新加字段
            db.AddInParam("note1", erpOrderNo);//此字段用于订单号唯一标识做查询用
            db.AddInParam("note2", "");
            db.AddInParam("note3", "");
            db.AddInParam("OldHisBill_ID", 0);
            db.AddInParam("TranType", "");//审核使用
            db.AddInParam("GetProductType", "");//审核使用
            db.AddInParam("PayType", "无");
            db.AddInParam("PriceMode", btypeInfo?.PriceMode ?? 0);//默认值0 是根据商品简码价格表有打包价采用打包价 无则采用本店零售价
            // ApTotal is sent as a negated string by prefixing "-", so an ApTotal of "X" becomes
            // "-X". "0" is sent when btypeInfo is null or its ApTotal is empty.
            db.AddInParam("ArApTotal", string.IsNullOrEmpty(btypeInfo?.ApTotal) ? "0" : ("-" + btypeInfo.ApTotal));//应收款科目
            db.AddInParam("VIPCardID", 0);
            db.AddInParam("hyc_id", 0);//这几个字段 用于审核 销售出库单时 写入会员积分表 可忽略
            db.AddInParam("hya_id", 0);
            db.AddInParam("hytotal", 0);
            db.AddInParam("vipid", 0);
            db.AddInParam("vipnum", 0);
            db.AddInParam("printcount", 0);
            db.AddInParam("cc_id", 0);
            db.AddInParam("JFBeiShu", 1);//积分倍数
            // A new GUID is created on every call, so each insert attempt carries a different
            // value.
            db.AddInParam("GUID", Guid.NewGuid().ToString());
            db.AddInParam("dsc_id", 0);
            db.AddInParam("dstotal", 0);//特别折扣优惠金额
            db.AddInParam("workno", "0");
            db.AddInParam("fanli", 0);
            db.AddInParam("ddianmode", 0);
            db.AddInParam("preartotal", 0);
            db.AddInParam("preaptotal", 0);
            db.AddInParam("billsource", "");
            db.AddInParam("billdiscount", 1);
            // The return parameter is added last. nRET can only be read after ExecScalarByProc,
            // and ClearParam must follow so that no header parameters leak into the detail calls.
            db.AddReturnParam();
            db.ExecScalarByProc(procName);
            string nRET = db.GetOutParamValue<string>("nRET");
            db.ClearParam();
            // A null or non-numeric nRET converts to 0. A caller can therefore tell a missing id
            // (0) from an already imported bill (-1).
            return nRET.ToInt32IfNull(0);
        }

        /// <summary>
        /// 添加订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public override string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            //SqlServer 存储过程名称
            string procName = "Ts_b_InsertBillDetailDraft";
            //电商商品 与 商品表对应关系查询 
            PtypeQuery ptypeQuery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            // Rows are inserted one at a time, and the loop returns at the first failure. Rows
            // inserted before that point are not removed here.
            int count = details.Count;
            for (int i = 0; i < count; i++)
            {
                // The SKU-to-product mapping row is found by filtering on EcShopSkuID. The skuId
                // is put into the filter expression as a quoted string.
                DataTable ptypeTable = ptypeQuery.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                string ptypeId = ptypeTable == null || ptypeTable.Rows.Count == 0 ? "" : ptypeTable.Rows[0]["ptypeid"].ToString();
                string prec = ptypeTable == null || ptypeTable.Rows.Count == 0 ? "" : ptypeTable.Rows[0]["prec"].ToString();
                // An empty id, -1 or -2 counts as unmapped. The method returns before any
                // parameter is added for this row, so the shared parameter set stays clear.
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                // The unit rows of the product are filtered by prec. GetPtypeUnit then picks the
                // unit id, the conversion Rate, and the retail price, which it returns in ext1.
                DataTable dt = ptypeQuery.ptypeUnits.FilterDataTable("prec='" + prec + "'");
                PtypeUnitAdpterResult unitAdpterModel = new Base.Order().GetPtypeUnit(db, cfg, dt, ptypeTable, details[i]);
                var retailprice = Convert.ToDecimal(unitAdpterModel.ext1);
                var unitId = unitAdpterModel.unitId;
                // The TaxRate column holds a percentage. Dividing by 100 turns 13 into 0.13.
                decimal taxRate = ptypeTable.Rows[0]["TaxRate"].ToDecimalIfNull(0) / 100;
                decimal price = details[i].price.ToDecimal(0);
                decimal qty = details[i].qty.ToDecimal(0);
                decimal total = details[i].total.ToDecimal(0);
                // A rate other than 1 means a non-base unit, so price and quantity switch to the
                // maxPrice and maxQty fields. total keeps the item's own total, so the line amount
                // does not change with the unit.
                if (unitAdpterModel.Rate != 1)
                {
                    price = details[i].maxPrice.ToDecimal(0);
                    qty = details[i].maxQty.ToDecimal(0);
                }
                // This output is declared as Int32, unlike the string nRET of the header
                // procedure.
                db.AddOutParam("nRET", DbType.Int32, 10000);
                db.AddInParam("nTableTAG", 1);
                db.AddInParam("nID", 0);
                db.AddInParam("bill_id", indexId);
                db.AddInParam("a_id", 0);
                db.AddInParam("p_id", prec);
                db.AddInParam("batchno", "");
                // Quantity follows the chosen unit, so it is maxQty for a non-base unit.
                db.AddInParam("quantity", qty);
                decimal costPrice = details[i].mktPrice.ToDecimalIfNull(0);
                db.AddInParam("costprice", costPrice);
                // costtotal is mktPrice times the item's qty field. It does not use the quantity
                // chosen for the unit.
                db.AddInParam("costtotal", costPrice * details[i].qty.ToDecimalIfNull(0));
                db.AddInParam("price", price);
                db.AddInParam("total", total);
                db.AddInParam("discount", 1);
                // Worked example: total 100.00 and a TaxRate column value of 13 give taxMoney
                // 13.00 and taxtotal 113.00; the product's percentage rate is divided by 100.
                decimal taxMoney = Math.Round(total * taxRate, 2);
                // taxPrice is not rounded. A price of 10 with a rate of 0.13 gives 11.30, and
                // finer prices keep every decimal place.
                decimal taxPrice = price * taxRate + price;//价税合计
                db.AddInParam("discountprice", price);
                db.AddInParam("totalmoney", total);
                db.AddInParam("taxprice", taxPrice);
                db.AddInParam("taxtotal", total + taxMoney);//价税合计
                db.AddInParam("taxmoney", taxMoney);//税额
                db.AddInParam("retailprice", retailprice);
                // retailtotal multiplies the unit retail price from ext1 by the quantity chosen
                // for the unit. With Rate != 1 that quantity is maxQty.
                db.AddInParam("retailtotal", qty * retailprice);
                db.AddInParam("makedate", "1899-12-30 00:00:00");
                db.AddInParam("validdate", "");
                db.AddInParam("qualitystatus", "");
                db.AddInParam("price_id", "");
                // The warehouse uses the Krec of the configured KtypeInfo when present, and
                // otherwise KTypeId.
                db.AddInParam("ss_id", erpcfg.KtypeInfo?.Krec ?? erpcfg.KTypeId);//仓库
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
                int actioncode = 0;
                // Items whose productType is 1 are sent with aoid 7. All other items, including
                // those where productType cannot be read, get 0.
                if (details[i].productType.ToInt32IfNull(0) == 1)
                {
                    actioncode = 7;
                }
                db.AddInParam("aoid", actioncode);
                db.AddInParam("businessType", 0);
                db.AddInParam("jsPrice", 0);
                db.AddInParam("ComeQty", 0);
                db.AddInParam("RowTag", 0);
                db.AddInParam("history", "");
                db.AddInParam("pricetype", "");
                db.AddInParam("field1", "");
                db.AddInParam("field2", "");
                db.AddInParam("field3", "");
                db.AddInParam("field4", "");
                db.AddInParam("isdiscount", 1); //是否参与打折1参与
                db.AddInParam("yye_id", 0);
                db.AddInParam("field5", "");
                db.AddInParam("field6", "");
                db.AddInParam("field7", "");
                db.AddInParam("field8", "");
                db.AddInParam("cxStatus", "");
                db.AddInParam("cxLimitQty", 0);
                db.AddInParam("cxParentRow", "");
                db.AddInParam("cxChildRow", "");
                db.AddInParam("cxVchtype", 0);
                db.AddInParam("Pricetypeid", 1);
                db.AddInParam("OldPrice", 0);
                db.AddInParam("beiyong1", "");
                db.AddInParam("beiyong2", "");
                db.AddInParam("beiyong3", "");
                db.AddInParam("RootP_ID", 0);
                db.AddInParam("ParentP_ID", 0);
                db.AddInParam("beiyong4", "");
                db.AddInParam("beiyong5", "");
                db.AddInParam("newcxprice", 1);
                db.AddInParam("inputord", "");
                db.AddInParam("StockUP", 0);//是否为备货单
                db.AddInParam("adjustjsprice", 0);//核销状态：是
                db.AddInParam("so_smb_id", 0);
                db.AddReturnParam();
                db.ExecScalarByProc(procName);
                int nRET = db.GetOutParamValue<int>("nRET");
                db.ClearParam();
                // An nRET below 1 counts as failure. The message names the SKU, and the items that
                // follow are not attempted.
                if (nRET < 1)
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            // An empty string means every item was inserted. It is also returned when details is
            // empty.
            return "";
        }
        /// <summary>
        /// 添加运费明细行
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public override string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            //运费明细行
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            // Freight is skipped, with an empty string that reads as success, when there is no
            // extended config, dlyFeePrec is empty, or the fee is zero or negative. dlyFeePrec
            // only decides this; the row uses DlyFeePTypeId as p_id.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }

            //SqlServer 存储过程名称
            string procName = "Ts_b_InsertBillDetailDraft";

            string ptypeId = erpcfg.DlyFeePTypeId;
            // The unit id of the freight product is looked up with a rate of 1. It selects the
            // price row below and is sent as unitid.
            string unitId = GetCurrentPtypeUnitId(db, cfg, ptypeId , "", 1);
            // Freight is always one unit, so total equals dlyFee.
            var qty = 1;
            var price = dlyFee;
            var total = qty * price;
            // Price information is queried before this row's parameters are added to db.
            DataTable _ptypePriceDt = GetPtypePriceInfo(db, ptypeId);
            db.AddOutParam("nRET", DbType.Int32, 10000);
            db.AddInParam("nTableTAG", 1);
            db.AddInParam("nID", 0);
            db.AddInParam("bill_id", indexId);
            db.AddInParam("a_id", 0);
            db.AddInParam("p_id", ptypeId);
            db.AddInParam("batchno", "");
            db.AddInParam("quantity", 1);
            db.AddInParam("costprice", price);
            db.AddInParam("costtotal", total);
            db.AddInParam("price", price);
            db.AddInParam("total", total);
            db.AddInParam("discount", 1);
            decimal taxPrice = price;
            decimal taxRate=0;
            // With no price table, or no row for this unit, the retail price stays equal to dlyFee
            // and the tax rate stays 0.
            if (_ptypePriceDt != null)
            {
                DataRow dataRow = _ptypePriceDt.Select("u_id=" + unitId).FirstOrDefault();
                if (dataRow != null)
                {
                    taxPrice = dataRow["retailprice"].ToDecimalIfNull(0);
                    taxRate = dataRow["TaxRate"].ToDecimalIfNull(0) / 100;
                }
            }
            // A dlyFee of 10 with a TaxRate of 6 gives taxMoney 0.60, taxtotal 10.60 and taxprice
            // 10.60. With no price row, all three tax values collapse to 0, 10 and 10.
            decimal taxMoney = Math.Round(total * taxRate, 2);
            decimal taxPriceTmp = price * taxRate + price;//价税合计
            db.AddInParam("discountprice", price);
            db.AddInParam("totalmoney", total);
            db.AddInParam("taxprice", taxPriceTmp);
            db.AddInParam("taxtotal", total + taxMoney);//价税合计
            db.AddInParam("taxmoney", taxMoney);//税额
            // retailtotal equals the single retail price because the quantity is fixed at 1.
            db.AddInParam("retailprice", taxPrice);
            db.AddInParam("retailtotal", taxPrice);
            db.AddInParam("makedate", "1899-12-30 00:00:00");
            db.AddInParam("validdate", "1899-12-30 00:00:00");
            db.AddInParam("qualitystatus", "");
            db.AddInParam("price_id", "");
            // The freight row sends KTypeId directly. Item rows prefer Krec.
            db.AddInParam("ss_id", erpcfg.KTypeId);//仓库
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
            db.AddInParam("history", "");
            db.AddInParam("pricetype", "");
            db.AddInParam("field1", "");
            db.AddInParam("field2", "");
            db.AddInParam("field3", "");
            db.AddInParam("field4", "");
            db.AddInParam("isdiscount", 1); //是否参与打折1参与
            // The freight row sends yye_id 1, Pricetypeid 3 and newcxprice 2, where the item rows
            // send 0, 1 and 1.
            db.AddInParam("yye_id", 1);
            db.AddInParam("field5", "");
            db.AddInParam("field6", "");
            db.AddInParam("field7", "");
            db.AddInParam("field8", "");
            db.AddInParam("cxStatus", "");
            db.AddInParam("cxLimitQty", 0);
            db.AddInParam("cxParentRow", "");
            db.AddInParam("cxChildRow", "");
            db.AddInParam("cxVchtype", 0);
            db.AddInParam("Pricetypeid", 3);
            db.AddInParam("OldPrice", 0);
            db.AddInParam("beiyong1", "");
            db.AddInParam("beiyong2", "");
            db.AddInParam("beiyong3", "");
            db.AddInParam("RootP_ID", 0);
            db.AddInParam("ParentP_ID", 0);
            db.AddInParam("beiyong4", "");
            db.AddInParam("beiyong5", "");
            db.AddInParam("newcxprice", 2);
            db.AddInParam("inputord", "");
            db.AddInParam("StockUP", 0);//是否为备货单
            db.AddInParam("adjustjsprice", 0);//核销状态：是
            db.AddInParam("so_smb_id", 0);

            db.AddReturnParam();
            db.ExecScalarByProc(procName);
            int nRET = db.GetOutParamValue<int>("nRET");
            db.ClearParam();
            // An nRET below 1 returns a freight-specific message. Item rows inserted earlier for
            // the same bill are left in place.
            if (nRET < 1)
            {
                return "导入订单明细运费失败";
            }
            return "";
        }
    }
}
