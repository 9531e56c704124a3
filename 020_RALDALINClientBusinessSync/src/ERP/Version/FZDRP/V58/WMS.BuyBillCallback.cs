/*
 * Writes WMS purchase-receipt callbacks into the ERP database. AddBuyBill resolves the bill code
 * and refuses a code already used for an SPJHRKD bill. It then loads the ERP config and the
 * required default operator, and inserts the PchBill header (AddPchBill) and its lines
 * (AddPchDetail) inside one transaction, optionally posting the bill afterwards. AddWslDetailRet
 * inserts return lines into WslDetailRet and then rewrites the WslBillRet header totals from their
 * sums. Each insert registers its parameters on the shared db object with AddInParam just before
 * its own ExecSQL call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// 58版本
    /// </summary>
    public partial class WMS : Interface.IWMS
    {
        /// <summary>
        /// Inserts one WslDetailRet row per callback detail, mapped to ERP goods, color and size
        /// ids, then updates the WslBillRet header keyed by billno; throws WMSException(-2) on an
        /// unmapped item or a failed insert, otherwise returns an empty string.
        /// </summary>
        protected virtual string AddWslDetailRet(IDataBase db, int shopID, long billno, string newBillcode, ParamAddCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList)
        {
            List<ParamCallBackDetail> detail = param.detail;
            const string strSql = @"Insert Into WslDetailRet (billno,goodsid,sku1id,sku2id,rowid,qty,vldqty,stopqty,ntfqty,execqty,tmpqty,tmpqty1,referprice,
                                                        stdprice,discount,price,total,stoptotal,vldtotal,stdtotal,costprice,remark,
                                                        adjbillno,inbinid,outbinid,billstate,batchno,productdate,expirydate,rfid,
                                                        tax,taxtotal,taxnoprice,taxnototal) 
                                                 Values (@billno,@goodsid,@sku1id,@sku2id,@rowid,@qty,@vldqty,@stopqty,@ntfqty,@execqty,@tmpqty,@tmpqty1,@referprice,
                                                        @stdprice,@discount,@price,@total,@stoptotal,@vldtotal,@stdtotal,@costprice,@remark,
                                                        @adjbillno,@inbinid,@outbinid,@billstate,@batchno,@productdate,@expirydate,@rfid,
                                                        @tax,@taxtotal,@taxnoprice,@taxnototal);";
            // Header totals are summed only from lines that were inserted; null amounts count as
            // zero.
            decimal billqty = 0;
            decimal billtaxtotal = 0;
            decimal billtaxnototal = 0;
            decimal billstdtotal = 0;
            decimal billtotal = 0;

            // Row numbers start at 1 and increase once per inserted row across all groups.
            int RowIndex = 1;
            // Grouping by skuNo and then re-filtering on each key visits every detail once but
            // orders rows by skuNo first appearance, e.g. skuNo A, B, A gives rowid 1 and 2 to the
            // two A lines and 3 to B.
            foreach (var sku in detail.GroupBy(p => p.skuNo))
            {
                foreach (var item in detail.Where(p => p.skuNo == sku.Key))
                {
                    // A mapping matches only when ErpType equals skuNo and goods, color and size
                    // ids are all equal; the first match is used.
                    RaldalinProductRelationsDetail prodleDetail = raldalinProductList.Where(
                        p =>
                        p.ErpType.Equals(item.skuNo) && p.GoodsId.Equals(item.goodsId) && p.ColorId.Equals(item.colorId) &&
                        p.SizeId.Equals(item.sizeId)).FirstOrDefault();

                    if (prodleDetail == null)
                    {
                        throw new WMSException(-2,
                                               "商品编号:" + item.skuNo + ",skuId:" + item.skuId + ",找不到对应规格");
                    }

                    db.AddInParam("billno", billno);
                    // The stored goods and sku ids come from the mapping's ERP-side fields, not
                    // from the callback ids.
                    db.AddInParam("goodsid", prodleDetail.ERPType);
                    db.AddInParam("sku1id", prodleDetail.ErpColorId);
                    db.AddInParam("sku2id", prodleDetail.ErpSizeId);
                    db.AddInParam("rowid", RowIndex);
                    RowIndex++;
                    // qty and vldqty both take the item quantity, while stop, notify, exec and
                    // temp quantities start at zero.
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
                    // Line price and total come from the taxed price and money (null becomes 0);
                    // the per-line tax columns below stay zero even though the header tax total is
                    // summed from taxMoney.
                    db.AddInParam("price", item.taxedPrice.ToDecimalIfNull(0));
                    db.AddInParam("total",item.taxedMoney.ToDecimalIfNull(0));
                    db.AddInParam("stoptotal", 0);
                    db.AddInParam("vldtotal", 0);
                    db.AddInParam("stdtotal", 0);
                    db.AddInParam("costprice", 0);
                    db.AddInParam("remark", item.remark.SubOrderCommentLength(50));
                    db.AddInParam("adjbillno", 0);
                    db.AddInParam("inbinid", 0);
                    // Requires param.raldalinConfigErp and its KtypeInfo to be set before this
                    // call.
                    db.AddInParam("outbinid", param.raldalinConfigErp.KtypeInfo.CargoId);
                    db.AddInParam("billstate", "");
                    db.AddInParam("batchno", "");
                    db.AddInParam("productdate", null);
                    db.AddInParam("expirydate", null);
                    db.AddInParam("rfid", "");
                    db.AddInParam("tax", 0);
                    db.AddInParam("taxtotal", 0);
                    db.AddInParam("taxnoprice", 0);
                    db.AddInParam("taxnototal", 0);
                    if (!db.ExecSQL(strSql))
                    {
                        throw new WMSException(-2, "添加明细失败！");
                    }

                    // billtaxnototal sums disMoney and billstdtotal sums total, while billtotal
                    // sums taxedMoney, the same value written to each line's total column.
                    billqty += item.qty.ToDecimalIfNull(decimal.Zero);
                    billtaxtotal += item.taxMoney.ToDecimalIfNull(decimal.Zero);
                    billtaxnototal += item.disMoney.ToDecimalIfNull(decimal.Zero);
                    billtotal += item.taxedMoney.ToDecimalIfNull(decimal.Zero);
                    billstdtotal += item.total.ToDecimalIfNull(decimal.Zero);

                }
            }

            // BillQty and the other totals are overwritten, but estarrtotal is incremented, so
            // rerunning for the same bill adds again; e.g. lines with taxedMoney 10 and 5 set
            // BillTotal to 15 and raise estarrtotal by 15.
            db.ExecSQL(string.Format("update WslBillRet set "
                               + "BillQty={0},"
                               + "billtaxtotal={1},"
                               + "billtaxnototal={2},"
                               + "BillStdTotal={3},"
                               + "BillTotal={4},"
                               + "estarrtotal=estarrtotal+{5} "
                               + "where BillNo='{6}'", billqty, billtaxtotal, billtaxnototal, billstdtotal, billtotal, billtotal, billno));
            // The result is an empty string on every path that does not throw.
            return "";
        }

        /// <summary>
        /// Creates the ERP purchase receipt for a WMS callback and returns its bill code. Throws
        /// WMSException with StopCallBack when the code already exists or posting fails after the
        /// save; otherwise uses the inner error code or -2.
        /// </summary>
        public override string AddBuyBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // billno here is the string bill code; the numeric key stored in PchBill.billno is
            // newBillno below.
            string billno = param.ERPBillNo;

            if (billno.IsNullOrEmpty())
            {
                // When the callback carries no ERP code, one is derived from the WMS bill number.
                billno = GetBillNumber(db, shopId, param.WMSBillNo);
            }

            //判断是否已生成相关单据
            DataSet ds = GetOrderInfo(db, billno, SPJHRKD, true);
            // Any row returned for this code and type SPJHRKD counts as already created; the
            // exception carries billno so the caller learns the existing code.
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + billno, billno);
            }

            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.userNo = param.userNo;
            // The returned config must supply KtypeInfo, BtypeInfo, BTypeId and KTypeId, which
            // AddPchBill and the arrears lookup read.
            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
            // The default operator is stored as JSON in the extended config under this keyword; a
            // missing or empty value stops with -2 before anything is written.
            RaldalinExtConfig extconfig = param.RaldalinConfig.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.FZDRP58PchUserConfilInfo.ToString());

            #region 定义采购部分用到的参数

            if (extconfig == null || extconfig.KeyValue.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请先在全程通中设置默认制单人。");
            }

            if (extconfig != null && !extconfig.KeyValue.IsNullOrEmpty())
            {
                Config bll = new Config();
                // Only Erec is taken from the JSON; the operator is re-read from the database, so
                // a stale Erec also stops with -2.
                EtypeInfo etypeInfo = extconfig.KeyValue.ParseFormJson<EtypeInfo>();
                param.raldalinConfigErp.EtypeInfo = bll.GetOperatorInfoByErec(db, etypeInfo.Erec);
                if (param.raldalinConfigErp.EtypeInfo == null || param.raldalinConfigErp.EtypeInfo.Erec.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "请先在全程通中设置默认制单人。");
                }
                // ETypeId becomes the creator column in AddPchBill.
                param.raldalinConfigErp.ETypeId = param.raldalinConfigErp.EtypeInfo.EtypeID;
            }
            //此处进行出库商品资料推送
            SyncFactory.GetProduct(shopId.ToString());
            List<RaldalinProductRelationsDetail> raldalinProductList = GetRaldalinProductList(db, shopId, param);

            #endregion


            // The numeric key is local time down to ten-thousandths of a second:
            // yyyyMMddHHmmssffff yields 18 digits, which fits in a long.
            long newBillno = DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong(0L);
            try
            {
                //供应商欠款金额
                decimal arrears = GetSupplierArrears(db, param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(0), 0);
                int stlTag = GetStlTag(db, param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(0), 2);

                //新增保存原始json
                raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

                // Header and lines share one transaction, so any exception from either rolls both
                // back.
                db.BeginTransaction();
                //添加主表
                AddPchBill(db, shopId, newBillno, billno, param, arrears, stlTag);

                //添加明细
                AddPchDetail(db, shopId, newBillno, billno, param, raldalinProductList);

                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // The original error code is kept and the message gains a failure prefix.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据添加失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                // Exceptions other than WMSException are reported with code -2.
                throw new WMSException(-2, "单据添加失败。" + ex.Message);
            }

            try
            {
                // Only isDraft "2" posts the bill immediately; any other value leaves it unposted.
                if (param.isDraft == "2")
                {
                    //入库新建的直接提交过账
                    BackToPass(db, newBillno, billno, SPJHRKD, shopId);
                }
            }
            catch (WMSException ex)
            {
                // The bill is already committed here, so StopCallBack with billno signals it
                // exists; only WMSException is converted, other exceptions propagate unchanged.
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message, billno);
            }

            // Callback identifiers are recorded only after the bill is saved and any requested
            // posting succeeded.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = billno;
            return billno;
        }
        /// <summary>
        /// 添加采购主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="billno"></param>
        /// <param name="newBillcode"></param>
        /// <param name="param"></param>
        /// <param name="arrears">供应商欠款金额</param>
        /// <param name="stlTag">是否结算(0、未结算 1、已结算 2、已付款)</param>
        protected virtual string AddPchBill(IDataBase db, int shopID, long billno, string newBillcode, ParamAddCallBack param, decimal arrears, int stlTag)
        {
            // Audit, check, tally, exec and stop fields are written as literal nulls or zeros,
            // alterguid gets newid(), and ogncode gets an empty string, so those columns never
            // take parameters.
            const string strSql = @"Insert Into PchBill(billno,billcode,typeno,billdate,ordbillno,ntfbillno,exebillno,dlvdate,cnlid,splid,whsid,
                                                        elyid,discount,tradeid,ctrltypeid,stdprice,referprice,limitdays,stltag,ivctype,billsource,
                                                        creator,createtime,editor,edittime,auditor,audittime,checker,checktime,tallyman,tallytime,
                                                        executor,exectime,stopman,stoptime,ifaudit,ifcheck,iftally,ifstl,ifexec,ifstop,ifblc,
                                                        printnum,crrnum,crrtime,imprest,impabate,impblc,imprate,impdate,stlid,remark,viewtype,
                                                        paytotal,ogncode,billntfqty,duetotal,firststlid,firsttotal,ordbillcode,ntfbillcode,alterguid,
                                                        deptid,billtaxtotal,billtaxnototal,ifreverse,ifpay,linktypeno,linkbillno,billfulldis,ifpm,ifrebate,billrebatetotal
                                                        ) 
                                                 values(@billno,@billcode,@typeno,@billdate,@ordbillno,@ntfbillno,@exebillno,@dlvdate,@cnlid,@splid,@whsid,
                                                        @elyid,@discount,@tradeid,@ctrltypeid,@stdprice,@referprice,@limitdays,@stltag,@ivctype,@billsource,
                                                        @creator,@createtime,null,null,null,null,null,null,null,null,null,null,null,null,0,0,0,0,0,0,0,0,0,null,@imprest,@impabate,
                                                        @impblc,@imprate,@impdate,@stlid,@remark,@viewtype,@paytotal,'',@billntfqty,@duetotal,NULL,0,@ordbillcode,@ntfbillcode,newid(),@deptid,0,0,0,0,'',null,0,0,0,0)";

            db.AddInParam("billno", billno);
            db.AddInParam("billcode", newBillcode);
            db.AddInParam("typeno", SPJHRKD);
            // A missing or unparsable billDate falls back to now; only the date part is sent, as a
            // yyyy-MM-dd string.
            db.AddInParam("billdate", param.billDate.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("ordbillno", "");
            db.AddInParam("ordbillcode", "");
            db.AddInParam("ntfbillno", "");
            db.AddInParam("ntfbillcode", "");
            db.AddInParam("exebillno", "");
            db.AddInParam("dlvdate", null);
            // cnlid comes from the warehouse info's SId, splid and elyid from the supplier config,
            // and whsid from KTypeId.
            db.AddInParam("cnlid", param.raldalinConfigErp.KtypeInfo.SId);
            db.AddInParam("splid", param.raldalinConfigErp.BTypeId);
            db.AddInParam("whsid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("elyid", param.raldalinConfigErp.BtypeInfo.Erec);
            db.AddInParam("discount", 1);
            db.AddInParam("tradeid", 0);
            db.AddInParam("ctrltypeid", 0);
            db.AddInParam("stdprice", 0);
            db.AddInParam("referprice", 0);
            db.AddInParam("limitdays", 0);
            db.AddInParam("stltag", stlTag);
            db.AddInParam("ivctype", 0);
            db.AddInParam("billsource", strBackAddRemark);
            db.AddInParam("creator", param.raldalinConfigErp.ETypeId);
            db.AddInParam("createtime", DateTime.Now);
            db.AddInParam("imprest", 0);
            db.AddInParam("impabate", 0);
            db.AddInParam("impblc", 0);
            db.AddInParam("imprate", 0);
            db.AddInParam("impdate", null);
            db.AddInParam("stlid", 2);
            // E.g. WMSBillNo "W1", no TMS number and remark "r" give "第三方添加 :W1 r" before the
            // length limit of 100 is applied.
            db.AddInParam("remark", (@"第三方添加 :" + param.WMSBillNo + (@param.TMSBillNo.IsNullOrEmpty()
                                                                              ? ""
                                                                              : @",物流单号:" + param.TMSBillNo) +
                                     @" " + param.remark).SubOrderCommentLength(100));
            db.AddInParam("viewtype", 11);
            db.AddInParam("paytotal", 0);
            db.AddInParam("billntfqty", 0);
            db.AddInParam("deptid", 0);
            db.AddInParam("duetotal", arrears); //供应商欠款金额
            // A failed insert throws -2, which makes AddBuyBill roll back the transaction.
            if (!db.ExecSQL(strSql))
            {
                throw new WMSException(-2, "添加主表失败！");
            }
            return "";
        }
    }
}
