/*
 * Writes warehouse callbacks back into the ERP purchase tables. BuyReturnNoticeCallBack is the
 * entry point for a purchase-return notice. It derives the new bill code and refuses a second bill
 * with that code. It then loads the notice, resolves SKU mappings and the ERP config, and,
 * depending on the upload setup, either creates a return-out bill or updates the notice. Creation
 * runs AddPchBillRet and then AddPchDetailRet in one transaction, with an optional audit after
 * commit. Both detail methods match each callback line to a notice row in dataSet.Tables[1],
 * insert it, and then write the summed totals onto the header row sharing the same billno.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Msg.Push;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWMS
    {
        #region 采购进货回写--采购通知单-验退通知单对应入库单
        /// <summary>
        /// 添加明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billno"></param>
        /// <param name="param"></param>
        /// <param name="raldalinProductList"></param>
        /// <param name="dataSet"></param>
        /// <returns></returns>
        protected virtual string AddPchDetail(IDataBase db, int shopID, long billno, string newBillcode, ParamCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList, DataSet dataSet)
        {
            // Table 1 of the dataset holds the notice detail rows; Table 0, used elsewhere, holds
            // the single header row.
            List<ParamCallBackDetail> detailList = param.detail;
            DataRow dtNew = null;
            DataTable dtExecNew = dataSet.Tables[1];
            DataRow[] drsExecNew = null;
            //最大行号
            int maxRowId = dtExecNew.AsEnumerable().Max(p => Convert.ToInt32(p["RowId"]));
            string strSql = "Insert Into PchDetail (billno,goodsid,sku1id,sku2id,rowid,qty,vldqty,stopqty,ntfqty,execqty,referprice,stdprice,discount,price,total,stoptotal,vldtotal,stdtotal,remark,binid,batchno,productdate,expirydate,rfid,tax,taxtotal,taxnoprice,taxnototal,costprice) Values (@billno,@goodsid,@sku1id,@sku2id,@rowid,@qty,@vldqty,@stopqty,@ntfqty,@execqty,@referprice,@stdprice,@discount,@price,@total,@stoptotal,@vldtotal,@stdtotal,@remark,@binid,@batchno,@productdate,@expirydate,@rfid,@tax,@taxtotal,@taxnoprice,@taxnototal,@costprice);";
            // Running header totals, filled line by line and written to PchBill after the loop.
            decimal billQty = 0; decimal billTotal = 0; decimal billStdTotal = 0; decimal billTaxTotal = 0; decimal billTaxNoTotal = 0;
            foreach (ParamCallBackDetail callBackDetail in detailList)
            {
                // Maps the WMS skuId to ERP goods, colour and size IDs; if several relations share
                // the skuId, only the first is used.
                RaldalinProductRelationsDetail productRelation = raldalinProductList.Where(p => p.EcShopSkuID == callBackDetail.skuId).FirstOrDefault();
                if (productRelation == null)
                {
                    // An unmapped SKU stops the whole callback; lines inserted earlier in this
                    // loop are not undone here.
                    throw new WMSException(-2, "商品编号:" + callBackDetail.skuNo + ",skuId:" + callBackDetail.skuId + ",找不到对应规格");
                }
                else
                {
                    // First tries an exact match that includes the ERP detail row id the WMS
                    // echoed back in erpdetailId.
                    drsExecNew = dtExecNew.Select(string.Format("RowId='{0}' and GoodsId='{1}' and SKU1Id={2} and SKU2Id='{3}'", callBackDetail.erpdetailId, productRelation.ErpProductID, productRelation.ErpColorId, productRelation.ErpSizeId));
                    if (drsExecNew == null || drsExecNew.Count() <= 0)
                    {
                        //RowId不一定和vw_P_PchNtfBill_BY_WMS中的RowId相同，加这一句是为了防止出现这种情况
                        drsExecNew = dtExecNew.Select(string.Format("GoodsId='{0}' and SKU1Id={1} and SKU2Id='{2}'", productRelation.ErpProductID, productRelation.ErpColorId, productRelation.ErpSizeId));
                        // The fallback matches on goods, colour and size only, so RowId is
                        // ignored.
                        if (drsExecNew != null && drsExecNew.Count() > 0)
                        {
                            // A row found by the fallback gets a new RowId one above the current
                            // maximum, and the in-memory notice row is changed. For example, with
                            // max 5 the first fallback line gets 6 and the next gets 7. The
                            // inserted detail then carries that new RowId.
                            drsExecNew[0]["RowId"] = ++maxRowId;
                        }
                    }

                    // Reached when neither lookup found a row, meaning the SKU is not on the
                    // notice at all.
                    if (drsExecNew == null || drsExecNew.Count() <= 0)
                    {
                        throw new WMSException(-2, "商品编号:" + callBackDetail.skuNo + ",skuId:" + callBackDetail.skuId + ",在通知单中找不到");
                    }
                    // With several matching rows, only the first is used.
                    dtNew = drsExecNew[0];
                }
                // Supplies the quantity, price, totals and tax figures for this line, computed
                // from the callback line and the matched notice row.
                var helper = FZDRPOrderTaxHelper.GetBackTaxHelper(db, shopID, callBackDetail, dtNew);
                #region 回调主表参数
                db.AddInParam("billno", billno);
                db.AddInParam("goodsid", dtNew["GoodsId"]);
                db.AddInParam("sku1id", dtNew["SKU1Id"]);
                db.AddInParam("sku2id", dtNew["SKU2Id"]);
                db.AddInParam("rowid", dtNew["RowId"]);
                // qty, vldqty and ntfqty all take the callback quantity, and execqty starts at 0.
                db.AddInParam("qty", helper.Qty);
                db.AddInParam("vldqty", helper.Qty);
                db.AddInParam("stopqty", dtNew["StopQty"]);
                db.AddInParam("ntfqty", helper.Qty);
                db.AddInParam("execqty", 0);
                db.AddInParam("referprice", dtNew["ReferPrice"]);
                db.AddInParam("stdprice", dtNew["StdPrice"]);
                db.AddInParam("discount", dtNew["Discount"]);
                db.AddInParam("price", helper.Price);
                db.AddInParam("total", helper.Total);
                db.AddInParam("stoptotal", dtNew["StopTotal"]);
                db.AddInParam("vldtotal", helper.Total);
                db.AddInParam("stdtotal", helper.StdTotal);
                // Cost price is set equal to the computed unit price.
                db.AddInParam("costprice", helper.Price);
                // The line remark is passed through SubOrderCommentLength with a limit of 255.
                db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength(callBackDetail.remark, 255));
                db.AddInParam("binid", dtNew["BinID"]);
                db.AddInParam("batchno", "");
                // Batch, production and expiry dates are left empty or null for every line.
                db.AddInParam("productdate", null);
                db.AddInParam("expirydate", null);

                db.AddInParam("rfid", "");
                db.AddInParam("tax", helper.Tax);
                db.AddInParam("taxtotal", helper.TaxTotal);
                db.AddInParam("taxnoprice", helper.TaxNoPrice);
                db.AddInParam("taxnototal", helper.TaxNoTotal);
                #endregion
                // A failed insert throws, and the header totals are then never updated.
                if (!db.ExecSQL(strSql))
                {
                    throw new WMSException(-2, "添加明细失败！");
                }
                //汇总主表
                billQty += helper.Qty;
                // These sums add up exactly what was inserted, so the header matches its lines.
                billTaxTotal += helper.TaxTotal;
                billTaxNoTotal += helper.TaxNoTotal;
                billTotal += helper.Total;
                billStdTotal += helper.StdTotal;
            }
            //更新主表
            string strSqlUp = string.Format("update PchBill set BillQty={0},billtaxtotal={1},billtaxnototal={2},BillStdTotal={3},BillTotal={4} where BillNo='{5}'", new object[] { billQty, billTaxTotal, billTaxNoTotal, billStdTotal, billTotal, billno });
            // Runs even with an empty detail list, in which case all five totals are written as 0.
            // Its result is not tested.
            db.ExecSQL(strSqlUp);

            // The empty string is the only return value; errors come back as WMSException.
            return "";
        }
        #endregion

        #region 采购退货回写--采购退货通知单对应退货出库单
        /// <summary>
        /// 采购退货通知单回写
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string BuyReturnNoticeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // The new ERP bill code is derived from the WMS bill number, so the same WMS bill
            // always maps to the same code.
            string newBillcode = GetBillNumber(db, shopID, param.WMSBillNo);

            // Looks up an existing return-out bill (SPTHCKD) with that code. This makes a repeated
            // callback for the same WMS bill fail instead of creating a second bill.
            DataSet ds = GetOrderInfo(db, newBillcode, SPTHCKD, false);
            //添加采购进货退单，原表存在则不执行单据生成
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Carries error code -5, so a caller can tell this case apart from the -2 failures
                // raised elsewhere.
                throw new WMSException(-5, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + newBillcode);
            }

            #region 获取单据信息
            // The same variable is reused to hold the return notice (SPTHTZD), loaded by the ERP
            // bill number. Its header and detail tables feed every later step.
            ds = GetOrderInfo(db, param.ERPBillNo, SPTHTZD, true);
            CheckBill(ds);
            List<RaldalinProductRelationsDetail> raldalinProductList = GetRaldalinProductList(db, shopID, param);
            ParamConfig config = new ParamConfig();
            config.shopId = shopID;
            config.storageNo = param.storageNo;
            // The notice header's warehouse id is passed as the key for resolving the ERP-side
            // config.
            config.erpBillKtypeId = ds.Tables[0].Rows[0]["WhsId"].ToString();
            // The resolved config is stored on param; AddPchBillRet later reads its KTypeId as the
            // bill's warehouse.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
            #endregion
            #region
            RaldalinDal raldalinDal = new RaldalinDal();
            // Fetches this shop's callback setup for the notice type and the purchase-return
            // upload kind.
            UpOrderSetup upSetup = raldalinDal.GetUpOrderSetupByOrderCode(db, shopID, SPTHTZD, (int)UploadBackBillTypeEnum.采购进货退单);
            if (upSetup != null && !upSetup.BackBillType.IsNullOrWhiteSpace())
            {
                // Creates a return-out bill only when BackBillType equals that enum member's name
                // as text. No setup, a blank value or any other value falls through to updating
                // the notice.
                if (upSetup.BackBillType == UploadBackBillTypeEnum.采购退货出库单.ToString())
                {
                    return AddBuyReturnOrder(db, shopID, raldalinUpOrder, newBillcode, param, raldalinProductList, ds);
                }
            }
            return UppdateBuyReturnNotice(db, shopID, raldalinUpOrder, param);
            #endregion
        }

        /// <summary>
        /// 添加采购退货出库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        protected virtual string AddBuyReturnOrder(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, string newBillcode, ParamCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList, DataSet dataSet)
        {
            // The bill number is the current local time as digits, e.g. 2024-03-05 14:07:09.1234
            // becomes 202403051407091234. Eighteen digits fit in a long.
            long billno = DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong();
            try
            {
                // Missing supplier or department ids fall back to 0. The result becomes the
                // header's duetotal.
                decimal arrears = GetSupplierArrears(db, dataSet.Tables[0].Rows[0]["SplId"].ToInt32IfNull(0), dataSet.Tables[0].Rows[0]["deptId"].ToInt32IfNull(0));
                int stlTag = GetStlTag(db, dataSet.Tables[0].Rows[0]["SplId"].ToInt32IfNull(0), 2);
                // Snapshots the notice as JSON before the detail step, which can renumber RowIds
                // in this same dataset.
                raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();
                // The transaction covers the header insert, the detail inserts and the header
                // total update, so a failure in any of them leaves no partial bill.
                db.BeginTransaction();
                AddPchBillRet(db, shopID, billno, newBillcode, param, dataSet, arrears, stlTag);
                AddPchDetailRet(db, shopID, billno, newBillcode, param, raldalinProductList, dataSet);
                // The callback numbers are recorded on the upload order only after both inserts
                // have succeeded.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = newBillcode;
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // Rolls back and rethrows, keeping the original error code and prefixing the
                // message.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception, such as a database error or the empty-table Max, is rolled
                // back and reported with code -2.
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            //复核直接审核
            try
            {
                // Runs after commit and outside the transaction, so a failed audit leaves the
                // saved bill in place.
                if (IsBackToPass(db, param.isDraft, shopID, SPTHTZD, 2))
                {
                    BackToPass(db, billno, newBillcode, SPTHCKD, shopID);
                }
            }
            catch (WMSException ex)
            {
                // Reports that the save succeeded but the audit did not, using this class's
                // StopCallBack code and the ERP bill number. Non-WMS exceptions from the audit
                // propagate unwrapped.
                throw new WMSException(this.StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            // Returns the new bill code on success, including when no audit was done.
            return newBillcode;
        }
        /// <summary>
        /// 添加主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billno"></param>
        /// <param name="param"></param>
        /// <param name="dataSet"></param>
        protected virtual string AddPchBillRet(IDataBase db, int shopID, long billno, string newBillcode, ParamCallBack param, DataSet dataSet, decimal arrears, int stlTag)
        {
            // Only the values that vary are parameters. Audit, check, tally, execute and stop
            // fields are null, the status flags are 0, and alterguid gets a new id from the
            // database.
            string strSql = "Insert Into PchBillRet(billno,billcode,typeno,billdate,ordbillno,ntfbillno,exebillno,dlvdate,cnlid,splid,whsid,elyid,discount,tradeid,ctrltypeid,stdprice,referprice,limitdays,stltag,ivctype,billsource,creator,createtime,editor,edittime,auditor,audittime,checker,checktime,tallyman,tallytime,executor,exectime,stopman,stoptime,ifaudit,ifcheck,iftally,ifstl,ifexec,ifstop,ifblc,printnum,crrnum,crrtime,imprest,impabate,impblc,imprate,impdate,stlid,remark,viewtype,paytotal,ogncode,billntfqty,duetotal,firststlid,firsttotal,ordbillcode,ntfbillcode,alterguid,deptid,billtaxtotal,billtaxnototal,ifreverse,ifpay,linktypeno,linkbillno,billfulldis,ifpm,ifrebate,billrebatetotal) values(@billno,@billcode,@typeno,@billdate,@ordbillno,@ntfbillno,@exebillno,@dlvdate,@cnlid,@splid,@whsid,@elyid,@discount,@tradeid,@ctrltypeid,@stdprice,@referprice,@limitdays,@stltag,@ivctype,@billsource,@creator,@createtime,null,null,null,null,null,null,null,null,null,null,null,null,0,0,0,0,0,0,0,0,0,null,@imprest,@impabate,@impblc,@imprate,@impdate,@stlid,@remark,@viewtype,@paytotal,'',@billntfqty,@duetotal,NULL,0,@ordbillcode,@ntfbillcode,newid(),@deptid,0,0,0,0,'',null,0,0,0,0)";
            // The notice header row supplies most of the values copied into the return bill.
            DataRow dtExec = dataSet.Tables[0].Rows[0];
            #region 回调主表参数
            db.AddInParam("billno", billno);
            db.AddInParam("billcode", newBillcode);
            db.AddInParam("typeno", SPTHCKD);
            // Computes the bill date from the config's ExtInfo, the callback's date and the notice
            // date, formatted as yyyy-MM-dd. It is written back into the notice row, so later
            // readers of the dataset see the new date.
            dtExec["billdate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtExec["billdate"].ToString(), "yyyy-MM-dd");
            db.AddInParam("billdate", dtExec["billdate"]);
            db.AddInParam("ordbillno", dtExec["OrdBillNo"]);
            db.AddInParam("ordbillcode", dtExec["OrdBillCode"]);
            // The return bill links back to the notice through ntfbillno and ntfbillcode, taken
            // from the notice's own BillNo and BillCode.
            db.AddInParam("ntfbillno", dtExec["BillNo"]);
            db.AddInParam("ntfbillcode", dtExec["BillCode"]);
            db.AddInParam("exebillno", dtExec["ExeBillNo"]);
            db.AddInParam("dlvdate", dtExec["DlvDate"]);
            db.AddInParam("cnlid", dtExec["CnlId"]);
            db.AddInParam("splid", dtExec["SplId"]);
            // The warehouse comes from the resolved ERP config, not from the notice's WhsId.
            db.AddInParam("whsid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("elyid", dtExec["ElyId"]);
            db.AddInParam("discount", dtExec["Discount"]);
            db.AddInParam("tradeid", dtExec["TradeId"]);
            db.AddInParam("ctrltypeid", dtExec["CtrlTypeId"]);
            db.AddInParam("stdprice", dtExec["StdPrice"]);
            db.AddInParam("referprice", dtExec["ReferPrice"]);
            db.AddInParam("limitdays", dtExec["LimitDays"]);
            db.AddInParam("stltag", stlTag);
            db.AddInParam("ivctype", dtExec["IvcType"]);
            db.AddInParam("billsource", strBackRemark);
            db.AddInParam("creator", dtExec["Creator"]);
            db.AddInParam("createtime", DateTime.Now);
            db.AddInParam("imprest", dtExec["Imprest"]);
            db.AddInParam("impabate", dtExec["ImpAbate"]);
            db.AddInParam("impblc", dtExec["ImpBlc"]);
            db.AddInParam("imprate", dtExec["ImpRate"]);
            db.AddInParam("impdate", dtExec["ImpDate"]);
            // A null or 0 StlId becomes 2; for example, a null StlId writes 2 and a StlId of 7
            // writes 7.
            db.AddInParam("stlid", (dtExec["StlId"].ToInt32IfNull(0) == 0 ? 2 : dtExec["StlId"].ToInt32IfNull(0)));
            // Remark combines a prefix, the WMS bill number, the TMS bill number when present, and
            // the callback remark, then passes through SubOrderCommentLength with a limit of 255.
            db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength("第三方回写生成 :" + param.WMSBillNo + (param.TMSBillNo.IsNullOrEmpty() ? "" : ",物流单号:" + param.TMSBillNo) + " " + param.remark, 255));
            db.AddInParam("viewtype", dtExec["ViewType"]);
            db.AddInParam("paytotal", dtExec["PayTotal"]);
            db.AddInParam("billntfqty", dtExec["BillNtfQty"]);
            db.AddInParam("deptid", dtExec["DeptId"]);
            // duetotal carries the supplier arrears computed before the transaction started.
            db.AddInParam("duetotal", arrears);
            #endregion
            // Throwing here makes AddBuyReturnOrder roll back before any detail is written.
            if (!db.ExecSQL(strSql))
            {
                throw new WMSException(-2, "添加主表失败！");
            }
            return "";
        }

        /// <summary>
        /// 添加明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billno"></param>
        /// <param name="param"></param>
        /// <param name="raldalinProductList"></param>
        /// <param name="dataSet"></param>
        /// <returns></returns>
        protected virtual string AddPchDetailRet(IDataBase db, int shopID, long billno, string newBillcode, ParamCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList, DataSet dataSet)
        {
            // Same matching and insert logic as AddPchDetail, writing to PchDetailRet and
            // totalling onto PchBillRet.
            List<ParamCallBackDetail> detailList = param.detail;
            DataRow dtNew = null;
            DataTable dtExecNew = dataSet.Tables[1];
            DataRow[] drsExecNew = null;
            //最大行号
            int maxRowId = dtExecNew.AsEnumerable().Max(p => Convert.ToInt32(p["RowId"]));
            string strSql = "Insert Into PchDetailRet (billno,goodsid,sku1id,sku2id,rowid,qty,vldqty,stopqty,ntfqty,execqty,referprice,stdprice,discount,price,total,stoptotal,vldtotal,stdtotal,remark,binid,batchno,productdate,expirydate,rfid,tax,taxtotal,taxnoprice,taxnototal,costprice) Values (@billno,@goodsid,@sku1id,@sku2id,@rowid,@qty,@vldqty,@stopqty,@ntfqty,@execqty,@referprice,@stdprice,@discount,@price,@total,@stoptotal,@vldtotal,@stdtotal,@remark,@binid,@batchno,@productdate,@expirydate,@rfid,@tax,@taxtotal,@taxnoprice,@taxnototal,@costprice);";
            decimal billQty = 0; decimal billTotal = 0; decimal billStdTotal = 0; decimal billTaxTotal = 0; decimal billTaxNoTotal = 0;
            foreach (ParamCallBackDetail callBackDetail in detailList)
            {
                // Only the first relation with the callback's skuId is used.
                RaldalinProductRelationsDetail productRelation = raldalinProductList.Where(p => p.EcShopSkuID == callBackDetail.skuId).FirstOrDefault();
                if (productRelation == null)
                {
                    throw new WMSException(-2, "商品编号:" + callBackDetail.skuNo + ",skuId:" + callBackDetail.skuId + ",找不到对应规格");
                }
                else
                {
                    // Exact match first, using the ERP detail row id the WMS sent back.
                    drsExecNew = dtExecNew.Select(string.Format("RowId='{0}' and GoodsId='{1}' and SKU1Id={2} and SKU2Id='{3}'", callBackDetail.erpdetailId, productRelation.ErpProductID, productRelation.ErpColorId, productRelation.ErpSizeId));
                    if (drsExecNew == null || drsExecNew.Count() <= 0)
                    {
                        //RowId不一定和vw_P_PchNtfBill_BY_WMS中的RowId相同，加这一句是为了防止出现这种情况
                        drsExecNew = dtExecNew.Select(string.Format("GoodsId='{0}' and SKU1Id={1} and SKU2Id='{2}'", productRelation.ErpProductID, productRelation.ErpColorId, productRelation.ErpSizeId));
                        if (drsExecNew != null && drsExecNew.Count() > 0)
                        {
                            // A fallback-matched row is renumbered past the highest RowId, and the
                            // change is made in the shared dataset.
                            drsExecNew[0]["RowId"] = ++maxRowId;
                        }
                    }

                    // No matching row on the notice aborts the callback and rolls back the
                    // transaction.
                    if (drsExecNew == null || drsExecNew.Count() <= 0)
                    {
                        throw new WMSException(-2, "商品编号:" + callBackDetail.skuNo + ",skuId:" + callBackDetail.skuId + ",在通知单中找不到");
                    }
                    dtNew = drsExecNew[0];
                }
                // Quantities, prices and tax figures come from the helper; copied notice fields
                // such as StopQty and ReferPrice do not.
                var helper = FZDRPOrderTaxHelper.GetBackTaxHelper(db, shopID, callBackDetail, dtNew);
                #region 回调主表参数
                db.AddInParam("billno", billno);
                db.AddInParam("goodsid", dtNew["GoodsId"]);
                db.AddInParam("sku1id", dtNew["SKU1Id"]);
                db.AddInParam("sku2id", dtNew["SKU2Id"]);
                db.AddInParam("rowid", dtNew["RowId"]);
                db.AddInParam("qty", helper.Qty);
                db.AddInParam("vldqty", helper.Qty);
                db.AddInParam("stopqty", dtNew["StopQty"]);
                // The callback quantity also serves as valid and notified quantity; executed
                // quantity starts at 0.
                db.AddInParam("ntfqty", helper.Qty);
                db.AddInParam("execqty", 0);
                db.AddInParam("referprice", dtNew["ReferPrice"]);
                db.AddInParam("stdprice", dtNew["StdPrice"]);
                db.AddInParam("discount", dtNew["Discount"]);
                db.AddInParam("price", helper.Price);
                db.AddInParam("total", helper.Total);
                db.AddInParam("stoptotal", dtNew["StopTotal"]);
                db.AddInParam("vldtotal", helper.Total);
                db.AddInParam("stdtotal", helper.StdTotal);
                db.AddInParam("costprice", helper.Price);
                // The line remark goes through the same 255 limit as the header remark.
                db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength(callBackDetail.remark, 255));
                db.AddInParam("binid", dtNew["BinID"]);
                db.AddInParam("batchno", "");
                db.AddInParam("productdate", null);
                db.AddInParam("expirydate", null);

                db.AddInParam("rfid", "");
                db.AddInParam("tax", helper.Tax);
                db.AddInParam("taxtotal", helper.TaxTotal);
                db.AddInParam("taxnoprice", helper.TaxNoPrice);
                db.AddInParam("taxnototal", helper.TaxNoTotal);
                #endregion
                // A failed line insert throws inside the transaction, so the header and earlier
                // lines are rolled back too.
                if (!db.ExecSQL(strSql))
                {
                    throw new WMSException(-2, "添加明细失败！");
                }
                //汇总主表
                billQty += helper.Qty;
                // The totals sum only lines that were inserted.
                billTaxTotal += helper.TaxTotal;
                billTaxNoTotal += helper.TaxNoTotal;
                billTotal += helper.Total;
                billStdTotal += helper.StdTotal;
            }
            //更新主表
            string strSqlUp = string.Format("update PchBillRet set BillQty={0},billtaxtotal={1},billtaxnototal={2},BillStdTotal={3},BillTotal={4} where BillNo='{5}'", new object[] { billQty, billTaxTotal, billTaxNoTotal, billStdTotal, billTotal, billno });
            db.ExecSQL(strSqlUp);

            // Always returns an empty string; failures surface only as exceptions.
            return "";
        }
        #endregion
    }
}
