/*
 * Imports a shop order into the ERP as a shipping bill for the 9205 customer variant, replacing
 * the CMSQIIV205 versions of the import steps. addOrderIndex writes one DlyNdx header row and
 * returns its new identity, or -1 when a bill with the same number already exists. That identity
 * is the indexId that addOrderDetail and addOrderDetailDlyFee write as vchcode on each BakDly row,
 * which ties the lines to the header. Both detail methods run the shared detailSql insert, binding
 * parameters by name through db.AddInParam before each execution. They report failure as a
 * non-empty message string and success as "".
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9205
{
    /// <summary>
    /// 客户定制 9205 发货单/销售订单
    /// </summary>
    public class Order : CMSQIIV205.Order
    {


        #region 导入发货单


        /// <summary>
        /// 往ERP导入发货单主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // An ERP number supplied by the caller is used as is; the shop order's own number is
            // derived only when none is given.
            string orderNo = ErpOrderNo;
            if (string.IsNullOrEmpty(orderNo))
            {
                // The bill number is built from the shop order ID and shop ID, so importing the
                // same order twice yields the same number and the existence check below catches
                // it.
                orderNo = OrderImportUtil.getErpNumber(index.orderID,cfg.shopID);
            }
            //判断ERP发货单是否存在
            DataTable dtBill = ExistsBill(db, orderNo, billtype);
            // A bill with this number and billtype already exists, so nothing is inserted and -1
            // tells the caller the order is a duplicate rather than a new header id.
            if (dtBill != null && dtBill.Rows.Count > 0)
            {
                return -1;
            }


            // Each @name in the statement must have a matching db.AddInParam call before
            // ExecSQLReturnObj runs.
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
            // Appending select @@IDENTITY makes the batch return the identity of the inserted
            // DlyNdx row, which becomes this method's return value.
            sql += "select @@IDENTITY;";



            //开始构建ERP导入对象
            string period = getPeriod();
            // The header period is the current year and month as six digits in yyyyMM form, taken
            // from the clock; the detail rows call getPeriod() instead.
            period = System.DateTime.Now.ToString("yyyyMM");
            // The comment is built with a 255 limit and then trimmed to 255 again before it is
            // stored in summary.
            string Comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            Comment = OrderImportUtil.SubOrderCommentLength(Comment, 255);
            string ktypeid = erpcfg.CargoID;


            #region 参数赋值

            // The bill date is the order's creation date, or today when that is null, with the
            // time part dropped.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", orderNo);
            db.AddInParam("VchType", billtype);
            db.AddInParam("Summary", Comment);

            db.AddInParam("btypeid", erpcfg.BTypeId);//客商ID
            db.AddInParam("etypeid", erpcfg.ETypeId);
            // The header uses the single configured warehouse, while each product line picks its
            // own warehouse in addOrderDetail.
            db.AddInParam("ktypeid",  erpcfg.KTypeId);//仓库ID--指定单一的仓库
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Period", period);
            db.AddInParam("inputno", erpcfg.EtypeInfo?.EFullName);
            // The bill is written with draft set to 1 and is not red-worded (redword and redold
            // are "F").
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("RedOld", "F");

            // Discounts are promotion fee plus coupon face value, and Total adds them back to the
            // paid amount. Example: finalFee 90, pmtFee 5 and coupon 5 give total 10 and Total
            // 100, while BillTotal below stays 90.
            decimal total = index.pmtFee.ToDecimalIfNull(0) + index.couponFaceValue.ToDecimalIfNull(0);
            decimal Total = index.finalFee.ToDecimalIfNull() + total;
            db.AddInParam("Total", Total);
            // ifcheck and DifAtype get codes only when there is a positive discount; with none,
            // ifcheck is "" and DifAtype is "0".
            if (total > 0)
            {
                db.AddInParam("ifcheck", "0000400006");
                //优惠给 ERP定义的费用类型CODE  ： 25 
                db.AddInParam("DifAtype", "25");
            }
            else
            {
                db.AddInParam("ifcheck", "");
                db.AddInParam("DifAtype", "0");
            }

            db.AddInParam("GatheringDate", "");

            db.AddInParam("Projectid", "");
            db.AddInParam("ETypeID2", "");//ERP发货业务员-按部门及仓库 servicestaff
            db.AddInParam("SourceVchcode", 0);
            db.AddInParam("SourceVchtype", 0);

            // BillTotal is the amount actually paid, after discounts.
            db.AddInParam("BillTotal", index.finalFee.ToDecimalIfNull());
            db.AddInParam("UserDefined01", index.dlyCorpName);
            db.AddInParam("UserDefined02","");
            // UserDefined03 stores the bill number a second time.
            db.AddInParam("UserDefined03", orderNo);
            //优惠方式--0没有优惠--2是其它优惠方式了
            db.AddInParam("AuditLeveal", 0);
            db.AddInParam("BTypeID2", "");
            db.AddInParam("Acc", 1);
            db.AddInParam("settlebtypeid", erpcfg.BTypeId2);
            db.AddInParam("ParVchtype", billtype);

            db.AddInParam("userDefined09", "人民币");
            db.AddInParam("UserDefined10", "1");
            db.AddInParam("compact", "0;0");
            string address = "收货地址：" + index.addAddr;
            string payInfo = "支付方式：" + index.payName;
            // The 50-character cut applies to the prefixed string, so the 5-character label leaves
            // 45 characters for the address itself; payInfo is stored without a length limit.
            db.AddInParam("UserDefined06", address.Length > 50 ? address.Substring(0, 50) : address);
            db.AddInParam("UserDefined07", payInfo);

            #endregion

            //执行SQL语句
            int orderIndexId = db.ExecSQLReturnObj(sql).ToInt32IfNull();

            // The returned identity is the id that addOrderDetail and addOrderDetailDlyFee expect
            // as indexId.
            return orderIndexId;


        }


        #endregion

        #region 导入发货单明细

        /// <summary>
        /// One insert statement serves both the product lines and the freight line, so every
        /// parameter named here must be added by both methods before each ExecSQL.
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
        /// 导入发货单明细表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId">发货单主表关联Id</param>
        /// <param name="details">发货明细</param>
        /// <returns></returns>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Lines are inserted one at a time, and the method stops at the first line that fails.
            // Lines written before the failure are already in BakDly when the error message is
            // returned.
            string strSql = detailSql;


            //如果是二维码开启了，使用二维码的仓库关联关系
            List<RaldalinStorageRelations> ktypeIds = OrderImportUtil.GetKTypeList(db,cfg, details);

            //开始查询商品对应的ERP商品ID(ErpId)
            DataTable ptypeDt = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype;
            List<RaldalinProductRelations> ec_ptypeDt = ptypeDt.ToEntitiyList<RaldalinProductRelations>();
            PtypeInfo ptypeInfo = null;

            for (var i=0;i<details.Count;i++)
            {

                // Lines are matched by comparing the relation's EcShopSkuID as a string with the
                // line's skuId. A missing match or an empty ERPType stops the import, and the
                // returned message names the product.
                var relProduct = ec_ptypeDt.Find(x => (x.EcShopSkuID.ToString() == details[i].skuId));
                if (relProduct == null || string.IsNullOrEmpty(relProduct.ERPType))
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                // The ERP unit ID depends on the line's max unit and its conversion rate.
                int unit = GetUnitID(cfg, relProduct, details[i].maxUnit, details[i].maxUnitRate.ToDecimalIfNull());

                // One PtypeInfo is created lazily and reused for every line, with its tax
                // refreshed per product. When OrderTaxType is 0 it stays null, and the helper
                // receives null.
                if (cfg.OrderTaxType > 0 && ptypeInfo == null)
                {
                    ptypeInfo = new PtypeInfo();
                }
                if (cfg.OrderTaxType > 0)
                {
                    ptypeInfo.tax = GetOrderTax(db,relProduct.ERPType);
                }
                // isntZhi is true whenever the resolved unit is anything other than 1.
                bool isntZhi = unit != 1;
                // The helper computes every price, discount and tax amount written below from the
                // line, the tax info and the tax type.
                OrderTaxHelper taxHelper = new OrderTaxHelper(details[i], ptypeInfo, cfg.OrderTaxType,isntZhi);

                string UsrTax = taxHelper.tax.ToString();
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                // The warehouse is chosen for each line from the config, the product relation and
                // the warehouse relations, and it can differ from the header's KTypeId.
                string wareHouseId = CMOrderImportUtil.GetMatchWarehouse(cfg, erpcfg, relProduct, ktypeIds, details[i]);
                db.AddInParam("ktypeid", wareHouseId);
                db.AddInParam("ptypeId", relProduct.ERPType);
                db.AddInParam("Qty", details[i].qty);//string
                db.AddInParam("discount", taxHelper.disCount);
                db.AddInParam("DiscountPrice", taxHelper.disPrice);//decimal;--税额
                db.AddInParam("Discounttotal", taxHelper.disMoney);//单价；--税额
                db.AddInParam("CostTotal", taxHelper.Money);//decimal;--税额
                // Price and CostPrice both take the helper's Price, and total and CostTotal both
                // take its Money.
                db.AddInParam("CostPrice", taxHelper.Price);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", taxHelper.Price);//decimal;--税额
                db.AddInParam("total", taxHelper.Money);//decimal;--税额
                db.AddInParam("tax", UsrTax);
                db.AddInParam("TaxPrice",taxHelper.TaxedPrice);
                db.AddInParam("TaxTotal",taxHelper.TaxMoney);
                db.AddInParam("Tax_total",taxHelper.TaxedMoney);
                db.AddInParam("Comment", details[i].buyerMemo);
                // The line date comes from the BillDate argument, not from the order's creation
                // time.
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                // The line period comes from getPeriod(), unlike the header's clock-based period.
                db.AddInParam("period", getPeriod());
                db.AddInParam("vchtype", billtype);
                db.AddInParam("Projectid", "00001");
                db.AddInParam("Costmode", 0);
                db.AddInParam("Redword", "F");
                db.AddInParam("unit", unit);
                // DetailSign is 1 only when productType converts to the integer 1; every other
                // value, including ones that do not convert, gives 0.
                db.AddInParam("DetailSign", details[i].productType.ToInt32IfNull() == 1 ? 1 : 0);//转账发货要添加此标记

                //自由项--在1001中使用--加入金额与数量及税金的等额关系
                db.AddInParam("FreeDom01", taxHelper.Price.ToString());//decimal;--税额
                db.AddInParam("FreeDom02", taxHelper.Money.ToString());//decimal;--税额
                db.AddInParam("FreeDom03", taxHelper.disPrice.ToString());//decimal;--税额
                db.AddInParam("FreeDom04", taxHelper.disMoney.ToString());//单价；--税额
                db.AddInParam("FreeDom05", taxHelper.TaxedPrice.ToString());//
                db.AddInParam("FreeDom06", taxHelper.TaxMoney.ToString());//一般税金除了防伪版本用来存商品额外价格之外，不会其它用处了
                db.AddInParam("FreeDom07", taxHelper.TaxedMoney.ToString());//

                // A failed insert ends the loop and returns a message naming the SKU; the later
                // lines are not attempted.
                if (!db.ExecSQL(strSql))
                {
                    return "导入订单明细失败【"+ details[i].skuName+"】";
                }
            }
            // An empty string means every line was inserted.
            return "";
        }

        /// <summary>
        /// 导入订单运费单到发货单明细表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // Adds the order's freight as one extra BakDly line on the same bill, using the shared
            // detailSql.
            decimal dlyFee = index.dlyFee.ToDecimalIfNull();//获取订单运费
            // Freight is skipped when extCfg or its dlyFeePrec setting is missing or empty, or
            // when the freight is zero or negative. The skip also returns "", so the caller sees
            // it the same as a success.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                //如果配置中设置不填入，或者运费金额小于等于0，那么返回空
                return "";
            }

            db.AddInParam("vchcode", indexId);
            // The freight line uses a fixed atypeid, while product lines pass an empty one.
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            // The freight line goes to the configured header warehouse and uses the configured
            // freight product ID with quantity 1, discount 1 and unit 1.
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ptypeId", erpcfg.DlyFeePTypeId);
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("DiscountPrice", dlyFee);//decimal;--税额
            db.AddInParam("Discounttotal", dlyFee);//单价；--税额
            db.AddInParam("CostTotal", dlyFee);//decimal;--税额
            db.AddInParam("CostPrice", dlyFee);
            db.AddInParam("Blockno", "");
            db.AddInParam("goodsno", 0);
            db.AddInParam("Price", dlyFee);//decimal;--税额
            db.AddInParam("total", dlyFee);//decimal;--税额
            // Freight is written with no tax. Example: dlyFee 12 gives 12 for price, total,
            // TaxPrice and Tax_total, while TaxTotal is 0 and tax is "0".
            decimal outDlyFee1 = 0;
            decimal outDlyFee2 = 0;
            decimal outDlyFee3 = 0;
            string UsrTax = "0";
            outDlyFee1 = dlyFee;
            outDlyFee2 = 0;
            outDlyFee3 = dlyFee;
            db.AddInParam("tax", UsrTax);
            db.AddInParam("TaxPrice", outDlyFee1);
            db.AddInParam("TaxTotal", outDlyFee2);
            db.AddInParam("Tax_total", outDlyFee3);
            db.AddInParam("Comment", "");
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", getPeriod());
            db.AddInParam("vchtype", billtype);
            db.AddInParam("Projectid", "00001");
            db.AddInParam("Costmode", 0);
            db.AddInParam("Redword", "F");
            db.AddInParam("unit", 1);
            db.AddInParam("DetailSign", 0);

            //自由项--在1001中使用--加入金额与数量及税金的等额关系

            db.AddInParam("FreeDom01", outDlyFee1.ToString());//decimal;--税额
            db.AddInParam("FreeDom02", outDlyFee2.ToString());//decimal;--税额
            db.AddInParam("FreeDom03", outDlyFee1.ToString());//decimal;--税额
            db.AddInParam("FreeDom04", outDlyFee2.ToString());//单价；--税额
            db.AddInParam("FreeDom05", outDlyFee1.ToString());//
            // FreeDom06 is a literal "0", in line with the zero tax amount.
            db.AddInParam("FreeDom06", "0");//一般税金除了防伪版本用来存商品额外价格之外，不会其它用处了
            db.AddInParam("FreeDom07", outDlyFee2.ToString());//

            // The freight line goes through the same detailSql insert and therefore needs every
            // parameter bound above.
            if (db.ExecSQL(detailSql))
            {
                return "";
            }
            else
            {
                return "导入订单明细运费失败";
            }
        }



        #endregion





    }
}
