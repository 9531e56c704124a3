/*
 * Writes a sales bill into the ERP database for this version. addOrderIndex inserts one DlyNdx
 * header row and returns its identity, which is the indexId that addOrderDetail and
 * addOrderDetailDlyFee store as vchcode on each BakDly line row. Both line methods run the same
 * detailSql statement. Every insert binds its values through db.AddInParam before the matching
 * ExecSQL or ExecSQLReturnObj call, so all parameters of one statement must be added before it
 * runs. The line methods signal success with an empty string and failure with a message.
 * GetOrderTax reads a product's tax rate from the ptype table when the tax mode asks for it.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9210
{
    /// <summary>
    /// Takes the rest of the order import from CMSQIIV210.Order and replaces the header insert, the
    /// line inserts, the freight line and the tax lookup.
    /// </summary>
    public class Order : CMSQIIV210.Order
    {
        /// <summary>
        /// Returns the new DlyNdx identity. It returns -1 when a bill with this number and billtype
        /// already exists, and 0 when the identity query yields nothing convertible.
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // An explicit ErpOrderNo takes priority; otherwise the number is built from the
            // platform order ID and the shop ID.
            string ErpOrderNo1 = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo1))
            {
                ErpOrderNo1 = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            // Duplicate guard: when ExistsBill finds rows for this number, the method returns
            // before any parameter is bound or any row is inserted.
            DataTable dt = ExistsBill(db, ErpOrderNo1, billtype);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }

            string sql = @"INSERT INTO [DlyNdx] 
	                                                                 (	 
	                                                                 [Date],
	                                                                 [number],
	                                                                 [VchType],
	                                                                 [summary], 
	                                                                 [btypeid],
	                                                                 [etypeid],
	                                                                 [ktypeid],
	                                                                 [ktypeid2],
	                                                                 [ifcheck],
	                                                                 [period],
	                                                                 [inputno],
	                                                                 [draft],
	                                                                 [redword],
                                                                     [redold],
	                                                                 [GatheringDate],
	                                                                 [projectid],
	                                                                 [ETypeID2],
	                                                                 [sourcevchcode],
	                                                                 [sourcevchtype],
	                                                                 [BillTotal],
	                                                                 [Total],
	                                                                 [Acc],
	                                                                 [UserDefined01],
	                                                                 [UserDefined02],
	                                                                 [UserDefined03],
	                                                                 [AuditLeveal],
	                                                                 [BTypeID2],
                                                                     [DifAtype],
                                                                     [settlebtypeid],
                                                                     [ParVchtype],
                                                                     userDefined09,UserDefined10,compact,
                                                                     UserDefined06,UserDefined07
                                                                ) 
 
                                                                VALUES 
	                                                                (	 
	                                                                  @Date,
	                                                                 @number,
	                                                                 @VchType,
	                                                                 @summary,
	                                                           
	                                                                 @btypeid,
	                                                                 @etypeid,
	                                                                 @ktypeid,
	                                                                 @ktypeid2,
	                                                                 @ifcheck,
	                                                                 
	                                                                 @Period,
	                                                                 
	                                                                 @inputno,
	                                                                 @draft,
	                                                                 @redword,@redold,
	                                                                  
	                                                                 @GatheringDate,
	                                                                 @projectid, @ETypeID2,
	                                                                 
	                                                                 
	                                                                 @SourceVchcode,
	                                                                 @SourceVchtype,
	                                                                 @BillTotal,
	                                                                 @Total,
	                                                                 @Acc,
	                                                                 @UserDefined01,
	                                                                 @UserDefined02,
	                                                                 @UserDefined03,
	                                                                 @AuditLeveal,
	                                                                 @BTypeID2,
                                                                     @DifAtype,
                                                                     @settlebtypeid,
                                                                     @ParVchtype,
                                                                     @userDefined09,@UserDefined10,@compact,
                                                                     @UserDefined06,@UserDefined07
);";

            // Appending select @@IDENTITY to the same batch makes ExecSQLReturnObj return the
            // identity generated by this INSERT.
            sql += "select @@IDENTITY;";

            //订单年月
            string billPeriod = getPeriod();

            //取当前年月
            billPeriod = DateTime.Now.ToString("yyyyMM");

            // The comment text is built with a 255 limit and then cut to 255 again before it is
            // stored as summary.
            string comments = OrderImportUtil.GetCommentStr(index, cfg, 255);
            comments = OrderImportUtil.SubOrderCommentLength(comments, 255);

            string WarehouseCode = erpcfg.CargoID;

            // The bill date is the order's creation time, or now when createTime is missing,
            // formatted as yyyy-MM-dd.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", ErpOrderNo1);
            db.AddInParam("VchType", this.billtype);
            db.AddInParam("Summary", comments);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            // Period holds the current year and month as yyyyMM, taken at import time rather than
            // from the order date.
            db.AddInParam("Period", billPeriod);
            // inputno takes the employee's full name; the null-conditional passes null when
            // EtypeInfo is missing.
            db.AddInParam("inputno", erpcfg.EtypeInfo?.EFullName);
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("RedOld", "F");
            // Total adds the promotion and coupon discounts back onto the paid amount, while
            // BillTotal receives finalFee alone. For example, finalFee 90, pmtFee 6 and
            // couponFaceValue 4 give disMoney 10, Total 100 and BillTotal 90. Missing values count
            // as 0.
            decimal disMoney = index.pmtFee.ToDecimalIfNull(0) + index.couponFaceValue.ToDecimalIfNull(0);
            decimal total = index.finalFee.ToDecimalIfNull(0) + disMoney;

            db.AddInParam("Total", total);
            // ifcheck and DifAtype are filled with fixed codes only when some discount exists.
            // With no discount, ifcheck is empty and DifAtype is "0".
            if (disMoney > 0)
            {
                db.AddInParam("ifcheck", "0000400006");
                db.AddInParam("DifAtype", "25");
            }
            else
            {
                db.AddInParam("ifcheck", "");
                db.AddInParam("DifAtype", "0");
            }
            db.AddInParam("GatheringDate", "");
            db.AddInParam("Projectid", "");
            db.AddInParam("ETypeID2", "");
            db.AddInParam("SourceVchcode", 0);
            db.AddInParam("SourceVchtype", 0);
            db.AddInParam("BillTotal", index.finalFee);
            db.AddInParam("UserDefined01", index.dlyCorpName);
            db.AddInParam("UserDefined02", "");
            // UserDefined03 repeats the bill number that the duplicate check used.
            db.AddInParam("UserDefined03", ErpOrderNo1);
            db.AddInParam("AuditLeveal", 0);
            db.AddInParam("BTypeID2", "");
            db.AddInParam("Acc", 1);

            db.AddInParam("settlebtypeid", erpcfg.BTypeId2);

            db.AddInParam("ParVchtype", this.billtype);

            db.AddInParam("userDefined09", "人民币");
            db.AddInParam("UserDefined10", "1");
            db.AddInParam("compact", "0;0");

            string msgAddress = "收货地址：" + index.addAddr;
            string payment = "支付方式：" + index.payName;

            // The address text, including its five-character label, is cut to 50 characters. A
            // 60-character address gives 65 characters, so only its first 45 characters are kept.
            // The payment text is not shortened.
            db.AddInParam("UserDefined06", msgAddress.Length > 50 ? msgAddress.Substring(0, 50) : msgAddress);
            db.AddInParam("UserDefined07", payment);

            // A null or non-numeric result becomes 0.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);

        }

        /// <summary>
        /// This single parameterized insert into BakDly serves both addOrderDetail and
        /// addOrderDetailDlyFee, so each must bind every parameter listed, FreeDom01 to FreeDom07
        /// included.
        /// </summary>
        public override string detailSql
        {
            get
            {
                return @"insert into BakDly
                              (vchcode,atypeid,btypeid,etypeid,ktypeid,
                               ptypeId, Qty,discount,DiscountPrice,Discounttotal,
                               CostTotal,CostPrice,Blockno, goodsno,Price,total,
                               TaxPrice,TaxTotal,Comment,date,usedtype,period,
                               Tax_total,tax,vchtype,Projectid,Costmode,Redword,unit,DetailSign,
                                FreeDom01,FreeDom02,FreeDom03,FreeDom04,FreeDom05,FreeDom06,FreeDom07
                              )values(
                               @vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,
                               @ptypeId,@Qty,@discount,@DiscountPrice,@Discounttotal,
                               @CostTotal,@CostPrice,@Blockno,@goodsno,@Price,@total,
                               @TaxPrice,@TaxTotal,@Comment,@date,@usedtype,@period,
                               @Tax_total,@tax,@vchtype,@Projectid,@Costmode,@Redword,@unit,@DetailSign,
                               @FreeDom01,@FreeDom02,@FreeDom03,@FreeDom04,@FreeDom05,@FreeDom06,@FreeDom07)";
            }
        }

        /// <summary>
        /// Inserts one BakDly row per detail in list order and returns an empty string when all
        /// rows are written. On the first failure it stops and returns a message; it does not
        /// remove rows that earlier iterations already inserted.
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            var sql = detailSql;

            //提取仓库列表
            var wList = OrderImportUtil.GetKTypeList(db, cfg, details);

            // ERP product mappings for all SKUs of the order are fetched in one call through the
            // shop's product sync, and each detail is then matched in memory.
            List<RaldalinProductRelations> productRelations = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<RaldalinProductRelations>();

            PtypeInfo p = null;//商品对应的编码对象信息

            var rbmxtaxtype = cfg.OrderTaxType;//按教程商品档案，默认销项税使用订单明细税率:1订单指定，2明细指定，0按商品档案

            for (int i = 0, len = details.Count; i < len; i++)
            {
                // A match compares the mapped SKU ID, as a string, with the detail's skuId. A
                // missing mapping or an empty ERPType aborts the rest of the import.
                var r = productRelations.Find(x => x.EcShopSkuID.ToString() == details[i].skuId);
                if (r == null || string.IsNullOrEmpty(r.ERPType))
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                // GetUnitID chooses the ERP unit from the detail's maxUnit and maxUnitRate, with a
                // missing rate read as 0. Any unit other than 1 is treated below as the large
                // unit.
                int unitid = GetUnitID(cfg, r, details[i].maxUnit, details[i].maxUnitRate.ToDecimalIfNull(0));

                // One PtypeInfo is created on first use and reused for every detail. When the tax
                // mode is non-zero, its tax is overwritten per product from ptype; when the mode
                // is 0 it stays null.
                if (rbmxtaxtype > 0 && p == null)
                    p = new PtypeInfo();

                if (rbmxtaxtype > 0)
                    p.tax = GetOrderTax(db, r.ERPType);

                bool ismaxUnit = unitid != 1;

                //明细指定税率取值
                var helper = new OrderTaxHelper(details[i], p, rbmxtaxtype, ismaxUnit);

                // OrderTaxHelper derives the discount, prices, amounts and tax figures from the
                // detail, the optional product tax, the mode and the unit flag. The amount columns
                // below all come from it.
                string taxs = helper.tax.ToString();


                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                // The warehouse is chosen per detail from the mapping, the ERP config and the
                // warehouse list gathered above.
                var ktypeId = CMOrderImportUtil.GetMatchWarehouse(cfg, erpcfg, r, wList, details[i]);
                db.AddInParam("ktypeid", ktypeId);
                db.AddInParam("ptypeId", r.ERPType);
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", helper.disCount);
                db.AddInParam("DiscountPrice", helper.disPrice);
                db.AddInParam("Discounttotal", helper.disMoney);
                // The cost columns receive the same price and amount as the sale columns.
                db.AddInParam("CostTotal", helper.Money);
                db.AddInParam("CostPrice", helper.Price);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", helper.Price);
                db.AddInParam("total", helper.Money);
                db.AddInParam("tax", taxs);
                db.AddInParam("TaxPrice", helper.TaxedPrice);
                db.AddInParam("TaxTotal", helper.TaxMoney);
                db.AddInParam("Tax_total", helper.TaxedMoney);
                db.AddInParam("Comment", details[i].buyerMemo);
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);//库存资金扣减，默认为空置，可选择为1
                // Line rows use getPeriod() here, while the header row stores the current year and
                // month.
                db.AddInParam("period", getPeriod());
                db.AddInParam("vchtype", this.billtype);
                db.AddInParam("Projectid", "00001");
                db.AddInParam("Costmode", 0);
                db.AddInParam("Redword", "F");
                db.AddInParam("unit", unitid);
                db.AddInParam("DetailSign", details[i].productType.ToInt32IfNull(0) == 1 ? 1 : 0);//是否赠品

                // FreeDom01 to FreeDom07 repeat, as text, the helper's price, amount, discounted
                // price, discounted amount, taxed price, tax amount and taxed amount.
                db.AddInParam("FreeDom01", helper.Price.ToString());
                db.AddInParam("FreeDom02", helper.Money.ToString());
                db.AddInParam("FreeDom03", helper.disPrice.ToString());
                db.AddInParam("FreeDom04", helper.disMoney.ToString());
                db.AddInParam("FreeDom05", helper.TaxedPrice.ToString());
                db.AddInParam("FreeDom06", helper.TaxMoney.ToString());
                db.AddInParam("FreeDom07", helper.TaxedMoney.ToString());



                // 2.2第二步 商品明细导入
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }

            return "";
        }

        /// <summary>
        /// Adds freight as an extra BakDly row on the bill. It returns an empty string both when
        /// freight is skipped and when the insert succeeds, and a message only when the insert
        /// fails.
        /// </summary>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            var dlyFee = index.dlyFee.ToDecimalIfNull(0);

            // Freight is written only when an extended config exists, dlyFeePrec is non-empty and
            // the order's delivery fee is above 0. The value of dlyFeePrec is not used here.
            if (cfg.extCfg == null
                || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec)
                || dlyFee <= 0)
            {
                return "";
            }

            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            // The row uses the configured freight product, the default warehouse KTypeId and a
            // fixed atypeid code. Quantity is 1 and discount is 1, so every price and amount
            // equals the fee.
            db.AddInParam("ptypeId", erpcfg.DlyFeePTypeId);
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("DiscountPrice", dlyFee);
            db.AddInParam("Discounttotal", dlyFee);
            db.AddInParam("CostTotal", dlyFee);
            db.AddInParam("CostPrice", dlyFee);
            db.AddInParam("Blockno", "");
            db.AddInParam("goodsno", 0);
            db.AddInParam("Price", dlyFee);
            db.AddInParam("total", dlyFee);
            decimal taxdlyFee = 0.0M;
            decimal taxed_dlyFee = 0.0M;
            decimal wetdlyFee = 0.0M;
            string tax = "0";


            // Freight carries no tax. With dlyFee 12, TaxPrice and Tax_total are 12, TaxTotal is 0
            // and tax is "0", and FreeDom01 to FreeDom07 become 12, 0, 12, 0, 12, 0, 0.
            taxdlyFee = dlyFee;
            taxed_dlyFee = 0;
            wetdlyFee = dlyFee;

            db.AddInParam("tax", tax);
            db.AddInParam("TaxPrice", taxdlyFee);
            db.AddInParam("TaxTotal", taxed_dlyFee);
            db.AddInParam("Tax_total", wetdlyFee);
            db.AddInParam("Comment", "");
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);//库存资金扣减，默认为空置，可选择为1
            db.AddInParam("period", getPeriod());
            db.AddInParam("vchtype", this.billtype);
            db.AddInParam("Projectid", "00001");
            db.AddInParam("Costmode", 0);
            db.AddInParam("Redword", "F");
            // Unit 1 matches the non-large unit, and DetailSign 0 marks the row as not a gift.
            db.AddInParam("unit", 1);
            db.AddInParam("DetailSign", 0);

            db.AddInParam("FreeDom01", taxdlyFee.ToString());
            db.AddInParam("FreeDom02", taxed_dlyFee.ToString());
            db.AddInParam("FreeDom03", taxdlyFee.ToString());
            db.AddInParam("FreeDom04", taxed_dlyFee.ToString());
            db.AddInParam("FreeDom05", taxdlyFee.ToString());
            db.AddInParam("FreeDom06", "0");
            db.AddInParam("FreeDom07", taxed_dlyFee.ToString());


            // 2.2第二步 商品明细导入
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Reads the tax column of the ptype row with this typeid. A null typeId is sent as an
        /// empty id, and single quotes are doubled so the id stays inside the SQL literal.
        /// </summary>
        public override decimal GetOrderTax(IDataBase db, string typeId)
        {
            return db.GetDecimal("select tax from ptype where typeid='" + (typeId ?? "").Replace("'", "''") + "'");
        }

    }
}
