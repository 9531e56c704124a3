/*
 * Handles a warehouse system's callback for a purchase notice by turning the notice into new ERP
 * bills. BuyNoticeOrderCallBack maps the WMS bill to an ERP bill number and rejects a repeat. It
 * then loads the notice (header in table 0, lines in table 1), resolves product mappings and the
 * warehouse config, and either creates a purchase inbound bill or updates the notice, depending on
 * the upload setup. AddBuyInOrder writes the header and lines in one transaction. AddWslBillRet
 * and AddWslDetailRet build a wholesale return bill from a similar dataset. Each insert binds its
 * named parameters with AddInParam and then runs ExecSQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public partial class WMS : Interface.IWMS
    {
        #region 公共处理函数
        /// <summary>
        /// Inserts one WslBillRet header of type PFTHRKD under the caller's billno and newBillcode.
        /// Audit, check, tally and stop fields are written as null or 0. Throws WMSException -2
        /// when ExecSQL reports failure and otherwise returns an empty string.
        /// </summary>
        protected virtual string AddWslBillRet(IDataBase db, int shopID, long billno, string newBillcode, ParamCallBack param, DataSet dataSet, decimal arrears, int stlTag)
        {
            string sqlAddWslBillRet = " Insert Into WslBillRet(billno,billcode,typeno,billdate,ordbillno,ntfbillno,exebillno,dlvdate,incnlid,inctmid,inwhsid,outcnlid,outctmid,outwhsid,elyid,discount,tradeid,ctrltypeid,stdprice,referprice,limitdays,stltag,ivctype,"
                + " billsource,creator,createtime,editor,edittime,auditor,audittime,checker,checktime,tallyman,tallytime,executor,exectime,stopman,"
                + " stoptime,ifaudit,ifcheck,iftally,ifstl,ifexec,ifstop,ifblc,printnum,crrnum,crrtime,imprest,impabate,impblc,imprate,impdate,stlid,remark,viewtype,paytotal,ogncode,billntfqty,duetotal,firsttotal,firststlid,ordbillcode,ntfbillcode,alterguid,deptid,estarrtotal,billrebatetotal,ifrebate,linktypeno,linkbillno, billfulldis, ctmlinkman, ctmphone, ctmaddr,billtaxtotal,billtaxnototal,ifreverse,ifpay, ifrcp, rcptotal) "
                + " values(@billno,@billcode,@typeno,@billdate,@ordbillno,@ntfbillno,@exebillno,@dlvdate,@incnlid,@inctmid,@inwhsid,@outcnlid,@outctmid,@outwhsid,@elyid,@discount,@tradeid,@ctrltypeid,@stdprice,@referprice,@limitdays,@stltag,@ivctype,"
                + " @billsource,@creator,@createtime,null,null,null,null,null,null,null,null,null,null,null,null,0,0,0,0,0,0,0,0,0,null,@imprest,@impabate,@impblc,@imprate,@impdate,@stlid,@remark,@viewtype,@paytotal,'',@billntfqty,@duetotal,0,NULL,@ordbillcode,@ntfbillcode,newid(),@deptid,@estarrtotal,0,0,null,null,0,@ctmlinkman, @ctmphone, @ctmaddr,0,0,0,0,0,0) ";

            // Only the first header row is used, and an empty table 0 throws here.
            DataRow dr = dataSet.Tables[0].Rows[0];

            db.AddInParam("billno", billno);
            db.AddInParam("billcode", newBillcode);
            db.AddInParam("typeno", PFTHRKD);
            // The resolved bill date is written back into the DataRow before it is bound, so
            // anything that reads dr["billdate"] later sees the callback date instead of the
            // notice's date.
            dr["billdate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dr["billdate"].ToString(), "yyyy-MM-dd");
            db.AddInParam("billdate", dr["billdate"]);
            db.AddInParam("ordbillno", dr["OrdBillNo"]);
            db.AddInParam("ordbillcode", dr["OrdBillCode"]);
            db.AddInParam("ntfbillno", dr["BillNo"]);
            db.AddInParam("ntfbillcode", dr["BillCode"]);
            db.AddInParam("exebillno", dr["ExeBillNo"]);
            db.AddInParam("dlvdate", dr["DlvDate"]);
            db.AddInParam("incnlid", dr["InCnlId"]);
            db.AddInParam("inctmid", dr["InCtmId"]);
            db.AddInParam("inwhsid", dr["InWhsId"]);
            db.AddInParam("outcnlid", dr["OutCnlId"]);
            db.AddInParam("outctmid", dr["OutCtmId"]);
            // The outgoing warehouse comes from param.raldalinConfigErp rather than from the
            // notice row, so that config must be filled before this call.
            db.AddInParam("outwhsid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("elyid", dr["ElyId"]);
            db.AddInParam("discount", dr["Discount"]);
            db.AddInParam("tradeid", dr["TradeId"]);
            db.AddInParam("ctrltypeid", dr["CtrlTypeId"]);
            db.AddInParam("stdprice", dr["StdPrice"]);
            db.AddInParam("referprice", dr["ReferPrice"]);
            db.AddInParam("limitdays", dr["LimitDays"]);
            db.AddInParam("stltag", stlTag);
            db.AddInParam("ivctype", dr["IvcType"]);

            db.AddInParam("billsource", strBackRemark);
            db.AddInParam("creator", dr["Creator"]);
            db.AddInParam("createtime", DateTime.Now);
            db.AddInParam("imprest", dr["Imprest"]);
            db.AddInParam("impabate", dr["ImpAbate"]);
            db.AddInParam("impblc", dr["ImpBlc"]);
            db.AddInParam("imprate", dr["ImpRate"]);
            db.AddInParam("impdate", dr["ImpDate"]);
            // A null or zero StlId falls back to 2. For example, DBNull gives ToInt32IfNull(0) = 0
            // and binds 2, while a StlId of 5 binds 5.
            db.AddInParam("stlid", dr["StlId"].ToInt32IfNull(0) == 0 ? 2 : dr["StlId"].ToInt32IfNull(0));
            // Builds the remark from the WMS bill number, the logistics number (only when
            // TMSBillNo is non-empty) and a space followed by param.remark, then cuts it to 255
            // characters.
            db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength("第三方回写生成 :" + param.WMSBillNo + (!param.TMSBillNo.IsNullOrEmpty() ? ",物流单号:" + param.TMSBillNo : "") + (" " + param.remark), 255));
            db.AddInParam("viewtype", dr["ViewType"]);
            db.AddInParam("paytotal", dr["PayTotal"]);

            db.AddInParam("billntfqty", dr["BillNtfQty"]);
            db.AddInParam("deptid", dr["DeptId"]);
            db.AddInParam("ctmlinkman", dr["ctmlinkman"]);
            db.AddInParam("ctmphone", dr["ctmphone"]);
            db.AddInParam("ctmaddr", dr["ctmaddr"]);
            // Both duetotal and estarrtotal start at the arrears value, and AddWslDetailRet later
            // adds the summed line total onto estarrtotal.
            db.AddInParam("duetotal", arrears);
            db.AddInParam("estarrtotal", arrears);

            if (!db.ExecSQL(sqlAddWslBillRet))
            {
                throw new WMSException(-2, "添加主表失败！");
            }
            return "";
        }
        /// <summary>
        /// For each callback line, finds its mapped ERP sku and matches a notice row in table 1. It
        /// inserts a WslDetailRet row priced by FZDRPOrderTaxHelper and adds to the running bill
        /// totals. It must run after AddWslBillRet so that the closing update finds the header with
        /// this billno.
        /// </summary>
        protected virtual string AddWslDetailRet(IDataBase db, int shopID, long billno, string newBillcode, ParamCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList, DataSet dataSet)
        {
            List<ParamCallBackDetail> detailList = param.detail;
            DataRow[] currDrs = null;
            DataRow drDetail = null;

            DataTable dtNotice = dataSet.Tables[1];
            // Starts one above the highest RowId already on the notice. Any row reused by the
            // goods/colour/size fallback below is given the next free RowId, so its RowId stays
            // unique. Throws if table 1 has no rows, and also if any RowId is DBNull.
            int newRowId = dtNotice.AsEnumerable().Max(p => Convert.ToInt32(p["RowId"])) + 1;

            string sqlNotice = " Insert Into WslDetailRet (billno,goodsid,sku1id,sku2id,rowid,qty,vldqty,stopqty,ntfqty,execqty,tmpqty,tmpqty1,referprice,stdprice,discount,price,total,stoptotal,vldtotal,stdtotal,costprice,remark,adjbillno,inbinid,outbinid,billstate,batchno,productdate,expirydate,rfid,tax,taxtotal,taxnoprice,taxnototal) Values (@billno,@goodsid,@sku1id,@sku2id,@rowid,@qty,@vldqty,@stopqty,@ntfqty,@execqty,@tmpqty,@tmpqty1,@referprice,@stdprice,@discount,@price,@total,@stoptotal,@vldtotal,@stdtotal,@costprice,@remark,@adjbillno,@inbinid,@outbinid,@billstate,@batchno,@productdate,@expirydate,@rfid,@tax,@taxtotal,@taxnoprice,@taxnototal);";

            decimal billQty = 0;
            decimal billTaxTotal = 0;
            decimal billTaxNoTotal = 0;
            decimal billTotal = 0;
            decimal billStdTotal = 0;
            foreach (ParamCallBackDetail detailModel in detailList)
            {
                //找到erp验货规格
                var skuOrder = raldalinProductList.Where(p => p.EcShopSkuID == detailModel.skuId).FirstOrDefault();
                if (skuOrder == null)
                {
                    throw new WMSException(-2, "商品编号:" + detailModel.skuNo + ",skuId:" + detailModel.skuId + ",找不到对应规格");
                }
                //匹配通知单详情
                currDrs = dtNotice.Select(string.Format("RowId='{0}' and GoodsId='{1}' and SKU1Id={2} and SKU2Id='{3}'",
                            detailModel.erpdetailId, skuOrder.ErpProductID, skuOrder.ErpColorId, skuOrder.ErpSizeId));
                if (currDrs == null || currDrs.Count() <= 0)
                {
                    // The fallback drops the RowId condition. Only the first matching row is used,
                    // and it is renumbered in the in-memory table with the next free RowId.
                    currDrs = dtNotice.Select(string.Format("GoodsId='{0}' and SKU1Id={1} and SKU2Id='{2}'",
                            skuOrder.ErpProductID, skuOrder.ErpColorId, skuOrder.ErpSizeId));
                    if (currDrs != null && currDrs.Count() > 0)
                    {
                        currDrs[0]["RowId"] = newRowId;
                        newRowId++;
                    }
                }
                // The check runs again so that a line matched by neither query throws WMSException
                // -2, naming the sku.
                if (currDrs == null || currDrs.Count() <= 0)
                {
                    throw new WMSException(-2, "商品编号:" + detailModel.skuNo + ",skuId:" + detailModel.skuId + ",在通知单中找不到");
                }
                drDetail = currDrs[0];

                // The helper derives quantity, price, totals and the tax split from the callback
                // line and the matched notice row. The same values feed both this insert and the
                // running sums below.
                FZDRPOrderTaxHelper taxHelper = FZDRPOrderTaxHelper.GetBackTaxHelper(db, shopID, detailModel, drDetail);

                db.AddInParam("billno", billno);
                db.AddInParam("goodsid", drDetail["GoodsId"]);
                db.AddInParam("sku1id", drDetail["SKU1Id"]);
                db.AddInParam("sku2id", drDetail["SKU2Id"]);
                db.AddInParam("rowid", drDetail["RowId"]);
                // Both qty and ntfqty take the callback quantity, execqty starts at 0, and
                // vldtotal repeats total.
                db.AddInParam("qty", taxHelper.Qty);
                db.AddInParam("vldqty", drDetail["VldQty"]);
                db.AddInParam("stopqty", drDetail["StopQty"]);
                db.AddInParam("ntfqty", taxHelper.Qty);
                db.AddInParam("execqty", 0);
                db.AddInParam("tmpqty", drDetail["TmpQty"]);
                db.AddInParam("tmpqty1", drDetail["TmpQty1"]);
                db.AddInParam("referprice", drDetail["ReferPrice"]);
                db.AddInParam("stdprice", drDetail["StdPrice"]);
                db.AddInParam("discount", drDetail["Discount"]);
                db.AddInParam("price", taxHelper.Price);
                db.AddInParam("total", taxHelper.Total);
                db.AddInParam("stoptotal", drDetail["StopTotal"]);
                db.AddInParam("vldtotal", taxHelper.Total);
                db.AddInParam("stdtotal", taxHelper.StdTotal);
                db.AddInParam("costprice", drDetail["CostPrice"]);
                //订单明细备注用明细备注
                db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength(detailModel.remark, 255)); ;

                db.AddInParam("adjbillno", drDetail["AdjBillNo"]);
                db.AddInParam("inbinid", drDetail["InBinID"]);
                db.AddInParam("outbinid", drDetail["OutBinID"]);
                db.AddInParam("billstate", drDetail["billstate"]);
                //订单中不传批次信息
                db.AddInParam("batchno", "");
                db.AddInParam("productdate", null);
                db.AddInParam("expirydate", null);
                db.AddInParam("rfid", "");

                db.AddInParam("tax", taxHelper.Tax);
                db.AddInParam("taxtotal", taxHelper.TaxTotal);
                db.AddInParam("taxnoprice", taxHelper.TaxNoPrice);
                db.AddInParam("taxnototal", taxHelper.TaxNoTotal);



                if (!db.ExecSQL(sqlNotice))
                {
                    throw new WMSException(-2, "添加明细失败！");
                }

                // The sums cover every inserted line. For example, lines with totals 100 and 50
                // set BillTotal to 150 and raise estarrtotal by 150 above its starting arrears.
                billQty += taxHelper.Qty;
                billTaxTotal += taxHelper.TaxTotal;
                billTaxNoTotal += taxHelper.TaxNoTotal;
                billStdTotal += taxHelper.StdTotal;
                billTotal += taxHelper.Total;
            }
            // The totals are formatted straight into the SQL text. billTotal is used twice: once
            // to set BillTotal and once to add onto estarrtotal.
            db.ExecSQL(string.Format("update WslBillRet set BillQty={0},billtaxtotal={1},billtaxnototal={2},BillStdTotal={3},BillTotal={4},estarrtotal=estarrtotal+{5} where BillNo='{6}'", billQty, billTaxTotal, billTaxNoTotal, billStdTotal, billTotal, billTotal, billno));
            return "";
        }
        //ERP进货通知单
        public override string BuyNoticeOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {

            //ERP单号 数据库BillNo
            string BillNo = GetBillNumber(db, shopID, param.WMSBillNo);
            // GetBillNumber gives the ERP number for the WMS bill, and looking up an SPJHRKD bill
            // under that number detects a callback that was already processed.
            DataSet dataSetIn = GetOrderInfo(db, BillNo, SPJHRKD, false);

            // Any existing row rejects the callback with code -5, so one WMS bill produces at most
            // one inbound bill.
            if (dataSetIn != null && dataSetIn.Tables.Count > 0 && dataSetIn.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(-5, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + BillNo);
            }

            // Loads the notice by the callback's ERP bill number with type SPJHTZD, and CheckBill
            // validates it before any of its rows are read.
            DataSet dataSet = GetOrderInfo(db, param.ERPBillNo, SPJHTZD, true);
            CheckBill(dataSet);

            //获取平台商品与ERP商品关系
            List<RaldalinProductRelationsDetail> raldalinProductList = GetRaldalinProductList(db, shopID, param);
            //通过通知单匹配的发货仓，进行替换
            ParamConfig parmModel = new ParamConfig();
            parmModel.shopId = shopID;
            parmModel.storageNo = param.storageNo;
            // The notice's own WhsId is passed with the WMS storage number to GetErpConfig. The
            // result is stored on param, and AddPchBill reads whsid from it.
            parmModel.erpBillKtypeId = dataSet.Tables[0].Rows[0]["WhsId"].ToString();
            //param中仓库操作
            param.raldalinConfigErp = GetErpConfig(db, parmModel, param.RaldalinConfig);
            RaldalinDal qdal = new RaldalinDal();
            UpOrderSetup setup = qdal.GetUpOrderSetupByOrderCode(db, shopID, SPJHTZD, ((int)UploadOrderType.ERP通知单).ToInt32());
            // An inbound bill is created only when a setup exists and its BackBillType equals the
            // enum name 生成相关入库单. A missing setup or any other value goes to the notice update
            // instead.
            if (setup != null && !setup.BackBillType.IsNullOrWhiteSpace() && setup.BackBillType == UploadBackBillTypeEnum.生成相关入库单.ToString())
            {
                // BillNo is passed as the new bill code, so the inbound bill gets the same number
                // the duplicate check looked up.
                return AddBuyInOrder(db, shopID, raldalinUpOrder, BillNo, param, raldalinProductList, dataSet);
            }
            else
            {
                return UppdateBuyNoticeOrder(db, shopID, raldalinUpOrder, param);
            }

        }

        protected virtual string AddBuyInOrder(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, string newBillcode, ParamCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList, DataSet dataSet)
        {

            // Formatting the time as yyyyMMddHHmmssffff gives an 18-digit number, which fits in a
            // long. Two calls within the same tenth of a millisecond would get the same key.
            long biller = DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong(0);
            try
            {
                // Supplier arrears and the settle tag are read before the transaction starts, and
                // the notice dataset is saved as JSON on the upload record.
                decimal arrears = GetSupplierArrears(db, dataSet.Tables[0].Rows[0]["SplId"].ToInt32IfNull(0), dataSet.Tables[0].Rows[0]["deptId"].ToInt32IfNull(0));
                int stlTag = GetStlTag(db, dataSet.Tables[0].Rows[0]["SplId"].ToInt32IfNull(0), (int)CodeMappingCodeType.供应商);
                raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();
                // The header insert, the detail insert and the callback numbers all commit
                // together. A failure rolls back and rethrows, keeping a WMSException's own code
                // or using -2 for any other exception.
                db.BeginTransaction();
                AddPchBill(db, shopID, biller, newBillcode, param, dataSet, arrears, stlTag);
                AddPchDetail(db, shopID, biller, newBillcode, param, raldalinProductList, dataSet);
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = newBillcode;
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            // The optional un-audit step runs only after the commit. Its failure is raised with
            // StopCallBack and a message saying the bill was saved, because the inserts cannot be
            // undone at that point.
            try
            {
                //生成单据后是否需要反审核通知单
                if (IsBackToPass(db, param.isDraft, shopID, SPJHTZD, ((int)UploadOrderType.ERP通知单).ToInt32()))
                {
                    BackToPass(db, biller, newBillcode, SPJHRKD, shopID);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            return newBillcode;
        }
        /// <summary>
        /// Inserts the PchBill header of type SPJHRKD from notice row 0, with channel, supplier and
        /// warehouse in single columns. Unlike AddWslBillRet, it writes no estarrtotal or contact
        /// fields.
        /// </summary>
        protected virtual string AddPchBill(IDataBase db, int shopID, long billno, string newBillcode, ParamCallBack param, DataSet dataSet, decimal arrears, int stlTag)
        {
            string sqlAddPchBill = " Insert Into PchBill(billno,billcode,typeno,billdate,ordbillno,ntfbillno,exebillno,dlvdate,cnlid,splid,whsid,elyid,discount,tradeid,ctrltypeid,stdprice,referprice,limitdays,stltag,ivctype,"
                + " billsource,creator,createtime,editor,edittime,auditor,audittime,checker,checktime,tallyman,tallytime,executor,exectime,stopman,"
                + " stoptime,ifaudit,ifcheck,iftally,ifstl,ifexec,ifstop,ifblc,printnum,crrnum,crrtime,imprest,impabate,impblc,imprate,impdate,stlid,remark,viewtype,paytotal,ogncode,billntfqty,duetotal,firststlid,firsttotal,ordbillcode,ntfbillcode,alterguid,deptid,billtaxtotal,billtaxnototal,ifreverse,ifpay, linktypeno, linkbillno, billfulldis, ifpm, ifrebate, billrebatetotal) "
                + " values(@billno,@billcode,@typeno,@billdate,@ordbillno,@ntfbillno,@exebillno,@dlvdate,@cnlid,@splid,@whsid,@elyid,@discount,@tradeid,@ctrltypeid,@stdprice,@referprice,@limitdays,@stltag,@ivctype,"
                + " @billsource,@creator,@createtime,null,null,null,null,null,null,null,null,null,null,null,null,0,0,0,0,0,0,0,0,0,null,@imprest,@impabate,@impblc,@imprate,@impdate,@stlid,@remark,@viewtype,@paytotal,'',@billntfqty,@duetotal,NULL,0,@ordbillcode,@ntfbillcode,newid(),@deptid,0,0,0,0,'', null, 0, 0, 0,0) ";

            DataRow dr = dataSet.Tables[0].Rows[0];

            db.AddInParam("billno", billno);
            db.AddInParam("billcode", newBillcode);
            db.AddInParam("typeno", SPJHRKD);
            // As in AddWslBillRet, the resolved date is written back into the row before binding.
            dr["billdate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dr["billdate"].ToString(), "yyyy-MM-dd");
            db.AddInParam("billdate", dr["billdate"]);
            db.AddInParam("ordbillno", dr["OrdBillNo"]);
            db.AddInParam("ordbillcode", dr["OrdBillCode"]);
            db.AddInParam("ntfbillno", dr["BillNo"]);
            db.AddInParam("ntfbillcode", dr["BillCode"]);
            db.AddInParam("exebillno", dr["ExeBillNo"]);
            db.AddInParam("dlvdate", dr["DlvDate"]);
            db.AddInParam("cnlid", dr["CnlId"]);
            db.AddInParam("splid", dr["SplId"]);
            db.AddInParam("whsid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("elyid", dr["ElyId"]);
            db.AddInParam("discount", dr["Discount"]);
            db.AddInParam("tradeid", dr["TradeId"]);
            db.AddInParam("ctrltypeid", dr["CtrlTypeId"]);
            db.AddInParam("stdprice", dr["StdPrice"]);
            db.AddInParam("referprice", dr["ReferPrice"]);
            db.AddInParam("limitdays", dr["LimitDays"]);
            db.AddInParam("stltag", stlTag);
            db.AddInParam("ivctype", dr["IvcType"]);
            db.AddInParam("billsource", strBackRemark);
            db.AddInParam("creator", dr["Creator"]);
            db.AddInParam("createtime", DateTime.Now);
            db.AddInParam("imprest", dr["Imprest"]);
            db.AddInParam("impabate", dr["ImpAbate"]);
            db.AddInParam("impblc", dr["ImpBlc"]);
            db.AddInParam("imprate", dr["ImpRate"]);
            db.AddInParam("impdate", dr["ImpDate"]);
            // Falls back to 2 the same way: a null or zero StlId binds 2, and any other value is
            // kept.
            db.AddInParam("stlid", dr["StlId"].ToInt32IfNull(0) == 0 ? 2 : dr["StlId"].ToInt32IfNull(0));
            db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength("第三方回写生成 :" + param.WMSBillNo + (!param.TMSBillNo.IsNullOrEmpty() ? ",物流单号:" + param.TMSBillNo : "") + (" " + param.remark), 255));
            db.AddInParam("viewtype", dr["ViewType"]);
            db.AddInParam("paytotal", dr["PayTotal"]);

            db.AddInParam("billntfqty", dr["BillNtfQty"]);
            db.AddInParam("deptid", dr["DeptId"]);
            // duetotal starts at the supplier arrears that AddBuyInOrder read before opening the
            // transaction.
            db.AddInParam("duetotal", arrears);

            // A failed insert throws WMSException -2, which AddBuyInOrder catches, rolls back and
            // rethrows with its own prefix.
            if (!db.ExecSQL(sqlAddPchBill))
            {
                throw new WMSException(-2, "添加主表失败！");
            }
            return "";
        }

        #endregion


    }
}
