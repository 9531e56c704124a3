/*
 * Records a warehouse sales-return callback as a return bill in the ERP database.
 * AddSalesReturnCallBack rejects a WMS number that already produced a bill, then loads the ERP
 * settings and the bill creator. Inside one transaction it writes the WslBillRet header through
 * AddWslBillRet and the detail rows through AddWslDetailRet. The header takes arrears and a
 * settlement tag read before the transaction starts, and the creator id it writes is filled in
 * earlier in the same call. Posting runs after commit, so a posting failure leaves the saved bill
 * in place; AddWslDetail is a separate writer that inserts WslDetail rows and rolls their totals
 * into the WslBill header.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{



    public partial class WMS : ERP.Interface.IWMS
    {

        /// <summary>
        /// Inserts one WslDetail row per callback detail, numbering rows from 1, then writes the
        /// summed quantity and amounts onto the WslBill row with the same billno.
        /// param.raldalinConfigErp must already be filled, because its warehouse cargo id becomes
        /// outbinid. For details with qty 2 and 3 and taxedMoney 20 and 30, BillQty becomes 5,
        /// BillTotal becomes 50 and estarrtotal grows by 50. The returned string is always empty.
        /// </summary>
        protected virtual string AddWslDetail(IDataBase db, int shopID, Int64 billno, string newBillcode, ParamAddCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList)
        {
            List<ParamCallBackDetail> details = param.detail;
            string sql = "Insert Into WslDetail (billno,goodsid,sku1id,sku2id,rowid,qty,vldqty,stopqty,ntfqty,execqty,tmpqty,tmpqty1,referprice,stdprice,discount,price,total,stoptotal,vldtotal,stdtotal,costprice,remark,adjbillno,inbinid,outbinid,pmbillno,saletage,billstate,batchno,productdate,expirydate,rfid,tax,taxtotal,taxnoprice,taxnototal)";
            sql = sql + " Values (@billno,@goodsid,@sku1id,@sku2id,@rowid,@qty,@vldqty,@stopqty,@ntfqty,@execqty,@tmpqty,@tmpqty1,@referprice,@stdprice,@discount,@price,@total,@stoptotal,@vldtotal,@stdtotal,@costprice,@remark,@adjbillno,@inbinid,@outbinid,@pmbillno,@saletage,@billstate,@batchno,@productdate,@expirydate,@rfid,@tax,@taxtotal,@taxnoprice,@taxnototal);";
            decimal billqty = 0,
                    billtaxtotal = 0,
                    billtaxnototal = 0,
                    billstdtotal = 0,
                    billtotal = 0;
            int rowid = 1;
            // Grouping by skuAttr only orders the work. The inner loop walks every detail of one
            // group, so each detail is inserted once and details sharing a skuAttr get consecutive
            // rowid values.
            foreach (var sku in from v in details
                                group v by v.skuAttr
                           into g
                                select g)
            {
                foreach (var item in details.Where(p => p.skuAttr == sku.Key))
                {
                    // A product must match on shop and product ID. skuNo, skuId and styleNo narrow
                    // the match only when the detail supplies them, since an empty or null detail
                    // value compares "" with "" and passes. For example, a detail with skuNo set
                    // but skuId empty matches the first row for that shop and product whose SkuNO
                    // equals it.
                    var productInfo = raldalinProductList.Where(o =>
                      (string.IsNullOrEmpty(item.skuNo) ? "" : o.SkuNO).Equals(item.skuNo ?? "")
                      && (string.IsNullOrEmpty(item.skuId) ? "" : o.SkuID).Equals(item.skuId ?? "")
                      && o.ShopId == shopID
                      && o.ID == item.productID
                      && ((string.IsNullOrEmpty(item.styleNo) ? "" : o.StyleNO).Equals(item.styleNo ?? ""))).FirstOrDefault();

                    // With no matching product row the method stops with code -2, naming the skuNo
                    // and skuId it could not resolve.
                    if (productInfo == null)
                    {
                        throw new WMSException(-2, "商品编号:" + item.skuNo + ",skuId:" + item.skuId + ",找不到对应规格");
                    }
                    db.AddInParam("billno", billno);
                    db.AddInParam("goodsid", productInfo.ERPType);
                    db.AddInParam("sku1id", productInfo.ErpColorId);
                    db.AddInParam("sku2id", productInfo.ErpSizeId);
                    db.AddInParam("rowid", rowid);
                    rowid++;
                    db.AddInParam("qty", item.qty);
                    db.AddInParam("vldqty", item.qty);
                    db.AddInParam("stopqty", 0);
                    db.AddInParam("ntfqty", 0);
                    db.AddInParam("execqty", 0);
                    db.AddInParam("tmpqty", 0);
                    db.AddInParam("tmpqty1", 0);
                    db.AddInParam("referprice", 0);
                    db.AddInParam("stdprice", 0);
                    db.AddInParam("discount", 0);
                    // price and total take the tax-inclusive values, while the tax columns on the
                    // row stay 0; the tax amounts reach only the header totals.
                    db.AddInParam("price", item.taxedPrice.ToDecimalIfNull());
                    db.AddInParam("total", item.taxedMoney.ToDecimalIfNull());
                    db.AddInParam("stoptotal", 0);
                    db.AddInParam("vldtotal", 0);
                    db.AddInParam("stdtotal", 0);
                    db.AddInParam("costprice", 0);
                    // The remark is cut by SubOrderCommentLength to 50, the width passed for the
                    // detail column.
                    db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength(item.remark, 50));
                    db.AddInParam("adjbillno", 0);
                    db.AddInParam("inbinid", 0);
                    // Goods leave from the cargo slot of the configured warehouse, so KtypeInfo
                    // must be loaded before this runs.
                    db.AddInParam("outbinid", param.raldalinConfigErp.KtypeInfo.CargoId);
                    db.AddInParam("pmbillno", "");
                    db.AddInParam("saletage", "P");
                    db.AddInParam("billstate", "");
                    db.AddInParam("batchno", "");
                    db.AddInParam("productdate", null);
                    db.AddInParam("expirydate", null);
                    db.AddInParam("rfid", "");
                    db.AddInParam("tax", 0);
                    db.AddInParam("taxtotal", 0);
                    db.AddInParam("taxnoprice", 0);
                    db.AddInParam("taxnototal", 0);
                    if (!db.ExecSQL(sql))
                    {
                        throw new WMSException(-2, "添加明细失败！");
                    }
                    // Totals grow only after a row inserts successfully. disMoney feeds
                    // billtaxnototal and total feeds billstdtotal.
                    billqty += item.qty.ToDecimalIfNull();
                    billtaxtotal += item.taxMoney.ToDecimalIfNull();
                    billtaxnototal += item.disMoney.ToDecimalIfNull();
                    billstdtotal += item.total.ToDecimalIfNull();
                    billtotal += item.taxedMoney.ToDecimalIfNull();
                }

            }
            db.AddInParam("billqty", billqty);
            db.AddInParam("billtaxtotal", billtaxtotal);
            db.AddInParam("billtaxnototal", billtaxnototal);
            db.AddInParam("billstdtotal", billstdtotal);
            db.AddInParam("billtotal", billtotal);
            db.AddInParam("billno", billno.ToString());
            // estarrtotal is increased rather than replaced, so running this again for the same
            // billno adds billtotal once more.
            db.ExecSQL("update WslBill set BillQty=@billqty,billtaxtotal=@billtaxtotal,billtaxnototal=@billtaxnototal,BillStdTotal=@billstdtotal,BillTotal=@billtotal,estarrtotal=estarrtotal+@billtotal where BillNo=@billno");
            return "";
        }

        /// <summary>
        /// Turns a WMS sales-return callback into a PFTHRKD bill, returns its new bill code and
        /// stores the WMS and ERP numbers on raldalinUpOrder. Errors surface as WMSException:
        /// StopCallBack, carrying the bill code, when the bill already exists or when posting
        /// failed after saving; otherwise -2 or the inner error code.
        /// </summary>
        public override string AddSalesReturnCallBack(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // 从新单据编码，然后返回
            string newBillcode = this.GetBillNumber(db, shopId, param.WMSBillNo);

            // 判断单据是否已经同步过了
            DataSet dsOrder = GetOrderInfo(db, newBillcode, PFTHRKD, true);
            // Any row found for the derived bill code means this WMS number was already processed,
            // so StopCallBack is raised with the existing code and nothing is written.
            if (dsOrder != null && dsOrder.Tables != null && dsOrder.Tables.Count > 0 && dsOrder.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, ("WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + newBillcode), newBillcode);
            }

            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.userNo = param.userNo;
            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);// 获取erp配置信息

            //获取制单人
            RaldalinExtConfig etypeerp = param.RaldalinConfig.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.EtypeInfo.ToString());
            // The default creator must be configured as JSON in the ExtInfo entry keyed by
            // EnumIdentification.EtypeInfo. A missing entry or an empty value aborts before
            // anything is written.
            if (etypeerp == null || etypeerp.KeyValue.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请先在全程通中设置默认制单人。");
            }
            if (etypeerp != null && !string.IsNullOrEmpty(etypeerp.KeyValue))
            {
                Config config = new Config();
                EtypeInfo etypeInfo = etypeerp.KeyValue.ParseFormJson<EtypeInfo>();
                // The Erec from the JSON is resolved to an operator, and that operator's EtypeID
                // becomes ETypeId, which AddWslBillRet writes as creator.
                param.raldalinConfigErp.EtypeInfo = config.GetOperatorInfoByErec(db, etypeInfo.Erec);
                if (param.raldalinConfigErp.EtypeInfo == null || param.raldalinConfigErp.EtypeInfo.Erec.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "请先在全程通中设置默认制单人。");
                }
                else
                {
                    param.raldalinConfigErp.ETypeId = param.raldalinConfigErp.EtypeInfo.EtypeID;
                }
            }


            SyncFactory.GetProduct(shopId.ToString());  // 递归获取商品信息

            // Passed to the detail writer, which uses it to match callback lines to ERP products.
            List<RaldalinProductRelationsDetail> raldalinProductList = GetRaldalinProductList(db, shopId, param);

            // The internal bill number is the current local time down to ten-thousandths of a
            // second, read as an 18-digit number that fits in Int64. The header, the details and
            // the posting step all use it.
            Int64 billno = DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong();

            // Arrears and stlTag are read for the customer's Brec before BeginTransaction, so
            // these reads are not part of the transaction.
            try
            {
                // 计算欠款
                decimal arrears = GetArrears(db, param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(), 0);
                // 获取stlTag
                int stlTag = GetStlTag(db, param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(), 2);

                // Header and details share one transaction, so a failing detail line leaves no
                // partial bill behind.
                db.BeginTransaction();

                // 添加销售单据主表
                AddWslBillRet(db, shopId, billno, newBillcode, param, arrears, stlTag);
                // 添加销售单据明细，内存中添加单据，保存到数据库中的单据一定要能通过系统验证才行
                AddWslDetailRet(db, shopId, billno, newBillcode, param, raldalinProductList);

                db.CommitTransaction();
            }
            catch (WMSException wmsEx)
            {
                // A WMSException keeps its error code and gains a failure prefix, while any other
                // exception is reported as -2.
                db.RollbackTransaction();
                throw new WMSException(wmsEx.ErrorCode, "单据添加失败。" + wmsEx.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据添加失败。" + ex.Message);
            }
            // Only WMSException is caught here, and other exception types pass through unchanged.
            try
            {
                // Posting runs only when isDraft is "2" and only after commit. If it fails, the
                // bill stays saved and StopCallBack carries its code back to the caller.
                if (param.isDraft == "2")//单据过账操作
                {
                    BackToPass(db, billno, newBillcode, PFTHRKD, shopId);
                }
            }
            catch (WMSException wmsEx)
            {
                //过账失败了 请求接口停止
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + wmsEx.Message, newBillcode);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = newBillcode;
            return newBillcode;
        }
        /// <summary>
        /// Inserts the return bill header into WslBillRet with type PFTHRKD. The audit, check,
        /// tally and stop columns are written as NULL or 0 directly in the SQL, and alterguid gets
        /// a fresh newid(). A failed insert throws -2, which makes the caller roll back.
        /// </summary>
        protected virtual string AddWslBillRet(IDataBase db, int shopID, Int64 billno, string newBillcode, ParamAddCallBack param, decimal arrears, int stlTag)
        {
            string sql = "Insert Into WslBillRet"
                + "(billno,billcode,typeno,billdate,ordbillno,ntfbillno,exebillno,dlvdate,incnlid,inctmid,inwhsid,outcnlid,outctmid,outwhsid,"
                + "elyid,discount,tradeid,ctrltypeid,stdprice,referprice,limitdays,stltag,ivctype,billsource,creator,createtime,editor,edittime,"
                + "auditor,audittime,checker,checktime,tallyman,tallytime,executor,exectime,stopman,stoptime,ifaudit,ifcheck,iftally,ifstl,ifexec,"
                + "ifstop,ifblc,printnum,crrnum,crrtime,imprest,impabate,impblc,imprate,impdate,stlid,remark,viewtype,paytotal,ogncode,"
                + "billntfqty,duetotal,firsttotal,firststlid,ordbillcode,ntfbillcode,alterguid,deptid,estarrtotal,billrebatetotal,ifrebate,linktypeno,linkbillno,billfulldis,ctmlinkman,ctmphone,ctmaddr,billtaxtotal,billtaxnototal,ifreverse,ifpay,ifrcp,rcptotal) "

                + "values(@billno,@billcode,@typeno,@billdate,@ordbillno,@ntfbillno,@exebillno,@dlvdate,@incnlid,@inctmid,@inwhsid,@outcnlid,@outctmid,@outwhsid,"
                + "@elyid,@discount,@tradeid,@ctrltypeid,@stdprice,@referprice,@limitdays,@stltag,@ivctype,@billsource,@creator,@createtime,null,null,"
                + "null,null,null,null,null,null,null,null,null,null,0,0,0,0,0,0,0,0,0,null,@imprest,@impabate,@impblc,@imprate,@impdate,@stlid,"
                + "@remark,@viewtype,@paytotal,'',@billntfqty,@duetotal,0,NULL,@ordbillcode,@ntfbillcode,newid(),@deptid,"
                + "@estarrtotal,0,0,null,null,0,@ctmlinkman,@ctmphone,@ctmaddr,0,0,0,0,0,0)";

            db.AddInParam("billno", billno);
            db.AddInParam("billcode", newBillcode);
            db.AddInParam("typeno", PFTHRKD);
            // The bill date comes from param.billDate, with DateTime.Now passed to ToDateStr.
            db.AddInParam("billdate", param.billDate.ToDateStr(DateTime.Now));
            db.AddInParam("ordbillno", "");
            db.AddInParam("ordbillcode", "");
            db.AddInParam("ntfbillno", "");
            db.AddInParam("ntfbillcode", "");
            db.AddInParam("exebillno", "");
            // The delivery date is fixed at ten days after the current time.
            db.AddInParam("dlvdate", DateTime.Now.AddDays(10).ToDateStr(default(DateTime)));
            db.AddInParam("incnlid", null);
            // On the customer side, inctmid takes BTypeId and elyid takes the customer's Erec,
            // while the out-channel and out-customer both take the warehouse's SId.
            db.AddInParam("inctmid", param.raldalinConfigErp.BTypeId);
            db.AddInParam("inwhsid", null);
            db.AddInParam("outcnlid", param.raldalinConfigErp.KtypeInfo.SId);//退货出库客户取仓库的客户ID
            db.AddInParam("outctmid", param.raldalinConfigErp.KtypeInfo.SId);//退货出库客户取仓库的客户ID
            db.AddInParam("outwhsid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("elyid", param.raldalinConfigErp.BtypeInfo.Erec);
            db.AddInParam("discount", 1);
            db.AddInParam("tradeid", 0);
            db.AddInParam("ctrltypeid", 0);
            db.AddInParam("stdprice", 0);
            db.AddInParam("referprice", 0);
            db.AddInParam("limitdays", 0);
            db.AddInParam("stltag", stlTag);
            db.AddInParam("ivctype", 0);
            db.AddInParam("billsource", strBackRemark);
            // ETypeId is set by AddSalesReturnCallBack from the creator lookup, which must run
            // before this method.
            db.AddInParam("creator", param.raldalinConfigErp.ETypeId);
            db.AddInParam("createtime", System.DateTime.Now);
            db.AddInParam("imprest", 0);
            db.AddInParam("impabate", 0);
            db.AddInParam("impblc", 0);
            db.AddInParam("imprate", 0);
            db.AddInParam("impdate", "");
            db.AddInParam("stlid", 2);
            // The remark joins the WMS number, the logistics and sales-outbound numbers when
            // present, and param.remark, then is cut to 255. With no TMS or ERP number it is the
            // prefix, the WMS number, a space and the remark.
            db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength("第三方回写生成 :" + param.WMSBillNo + (param.TMSBillNo.IsNullOrEmpty() ? "" : ",物流单号:" + param.TMSBillNo) + (param.ERPBillNo.IsNullOrEmpty() ? "" : ",销售出库单号:" + param.ERPBillNo) + " " + param.remark, 255));
            db.AddInParam("viewtype", 12);
            db.AddInParam("paytotal", 0);
            db.AddInParam("billntfqty", 0);
            db.AddInParam("deptid", 0);
            db.AddInParam("ctmlinkman", "");
            db.AddInParam("ctmphone", "");
            db.AddInParam("ctmaddr", "");
            // duetotal and estarrtotal both start at the arrears the caller computed.
            db.AddInParam("duetotal", arrears);
            db.AddInParam("estarrtotal", arrears);
            if (!db.ExecSQL(sql))
            {
                throw new WMSException(-2, "添加主表失败！");
            }
            return "";
        }
    }


}
