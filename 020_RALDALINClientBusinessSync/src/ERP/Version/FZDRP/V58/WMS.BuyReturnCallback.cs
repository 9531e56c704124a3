/*
 * Writes a purchase-return bill received from a WMS callback into the ERP tables. AddBuyBackBill
 * picks the bill code and refuses to continue if a bill with that code already exists. It then
 * loads the operator and warehouse settings and the product relations, and inside one transaction
 * calls AddPchBillRet for the header and AddPchDetailRet for the rows. AddPchDetailRet also writes
 * the summed quantities and amounts back onto the header. Both helpers read
 * param.raldalinConfigErp, which AddBuyBackBill fills first, and each insert binds its parameters
 * with db.AddInParam just before db.ExecSQL. AddPchDetail follows the same row-writing steps for
 * the PchDetail and PchBill tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// 出仓单相关
    /// </summary>
    public partial class WMS : IWMS
    {
        #region 进货开单
 
        /// <summary>
        /// 添加进货单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="raldalinProductList"></param>
        protected virtual string AddPchDetail(IDataBase db, int shopID, long billno, string newBillcode, ParamAddCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList)
        {
            // GroupBy below throws if param.detail is null, so callers must supply a list; an
            // empty list inserts no rows and sets the header totals to zero.
            List<ParamCallBackDetail> detailList = param.detail;

            // One parameterized insert is reused for every row; each row binds its own values
            // through AddInParam before ExecSQL runs.
            string strSQL = @"Insert Into PchDetail (billno,goodsid,sku1id,sku2id,rowid,qty,vldqty,stopqty,ntfqty,execqty,referprice,stdprice,discount,price,total,stoptotal,vldtotal,stdtotal,remark,binid,batchno,productdate,expirydate,rfid,tax,taxtotal,taxnoprice,taxnototal,costprice) Values (@billno,@goodsid,@sku1id,@sku2id,@rowid,@qty,@vldqty,@stopqty,@ntfqty,@execqty,@referprice,@stdprice,@discount,@price,@total,@stoptotal,@vldtotal,@stdtotal,@remark,@binid,@batchno,@productdate,@expirydate,@rfid,@tax,@taxtotal,@taxnoprice,@taxnototal,@costprice);";

            // These running totals are written onto the PchBill header after the last row. rowIdx
            // numbers rows from 1 across all sku groups, not per group.
            decimal billQty = 0;
            decimal billTaxTotal = 0;
            decimal billTaxNoTotal = 0;
            decimal billStdTotal = 0;
            decimal billTotal = 0;
            int rowIdx = 1;
            // Grouping by skuNo and then re-filtering emits rows grouped by sku, in order of each
            // sku's first appearance. Details A, B, A become rows A(1), A(2), B(3).
            foreach (var sku in detailList.GroupBy(n => n.skuNo))
            {
                foreach (var item in detailList.Where(t => t.skuNo == sku.Key))
                {
                    // A relation must match both the ERP sku number and the shop sku id; the first
                    // match is used. With no match the whole write stops with an ERP write error
                    // that names both values.
                    var raldalinProduct = raldalinProductList.Where(p => p.erpSkuNo == sku.Key && p.shopskuid == item.skuId).FirstOrDefault();
                    if (raldalinProduct == null)
                    {
                        throw new WMSException((int)raldalin_msg_sync_result.Result_ERPWriteError, "商品编号:" + item.skuNo + ",skuId:" + item.skuId + ",找不到对应规格");
                    }

                    db.AddInParam("billno", billno);
                    // The ERP goods, colour and size ids come from the relation record, not from
                    // the callback line.
                    db.AddInParam("goodsid", raldalinProduct.ERPType);
                    db.AddInParam("sku1id", raldalinProduct.ErpColorId);
                    db.AddInParam("sku2id", raldalinProduct.ErpSizeId);
                    db.AddInParam("rowid", rowIdx);
                    rowIdx++;

                    // The callback quantity fills both qty and vldqty, while the stop, notify and
                    // executed quantities start at zero.
                    db.AddInParam("qty", item.qty);
                    db.AddInParam("vldqty", item.qty); //oms无核销，核销数量默认订单数量
                    db.AddInParam("stopqty", 0);
                    db.AddInParam("ntfqty", 0);
                    db.AddInParam("execqty", 0);
                    db.AddInParam("referprice", 0); //参考价
                    db.AddInParam("stdprice", 0);  //未还价
                    db.AddInParam("discount", 0); //折扣
                    // Row price and total are the taxed price and taxed money from the callback,
                    // so no price is recomputed from qty here.
                    db.AddInParam("price", item.taxedPrice.ToDecimalIfNull()); //含税实际价
                    db.AddInParam("total", item.taxedMoney.ToDecimalIfNull()); //含税实际价 多线程里此值未知
                    db.AddInParam("stoptotal", 0);
                    db.AddInParam("vldtotal", 0);
                    db.AddInParam("stdtotal", 0);
                    db.AddInParam("costprice", 0);
                    // The row remark is passed through SubOrderCommentLength with a limit of 50.
                    db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength(item.remark, 50));
                    // Every row uses the same bin, the CargoId of the configured warehouse.
                    db.AddInParam("binid", param.raldalinConfigErp.KtypeInfo.CargoId);
                    db.AddInParam("batchno", "");
                    db.AddInParam("productdate", null);
                    db.AddInParam("expirydate", null);
                    db.AddInParam("rfid", "");
                    // Row-level tax columns stay zero; the header tax totals come from the sums
                    // below.
                    db.AddInParam("tax", 0);
                    db.AddInParam("taxtotal", 0);
                    db.AddInParam("taxnoprice", 0);
                    db.AddInParam("taxnototal", 0);

                    // A failed row insert throws, so no header update happens for a partly written
                    // bill.
                    if (!db.ExecSQL(strSQL))
                    {
                        throw new WMSException((int)raldalin_msg_sync_result.Result_ERPWriteError, "添加明细失败！");
                    }

                    // Header sums: BillQty from qty, billtaxtotal from taxMoney, billtaxnototal
                    // from disMoney, BillTotal from taxedMoney, BillStdTotal from total. Two rows
                    // with qty 2 and 3 and taxedMoney 20 and 30 give BillQty 5 and BillTotal 50.
                    billQty += item.qty.ToDecimalIfNull();
                    billTaxTotal += item.taxMoney.ToDecimalIfNull();//多线程不去更新金额结果时，直接读取前台传过来的值
                    billTaxNoTotal += item.disMoney.ToDecimalIfNull();//未税金额=含税金额-税金额
                    billTotal += item.taxedMoney.ToDecimalIfNull(); //多线程不去更新金额结果时，直接读取前台传过来的值
                    billStdTotal += item.total.ToDecimalIfNull();
                }
            }

            //更新单据头数量与金额
            db.ExecSQL(string.Format(@"update PchBill set BillQty={0},billtaxtotal={1},billtaxnototal={2},BillStdTotal={3},BillTotal={4} where BillNo='{5}'",
                    billQty, billTaxTotal, billTaxNoTotal, billStdTotal, billTotal, billno));
            // Returns an empty string; the header totals were written by the update just above,
            // matched on the same billno as the rows.
            return "";
        }
        #endregion

        #region 采购退货回写 20190624

        /// <summary>
        /// Returns the code of the written bill. It fails with StopCallBack when the code is
        /// already used or when posting fails after commit, and with the wrapped error code for any
        /// failure during the insert.
        /// </summary>
        public override string AddBuyBackBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            //默认取WMS传来的订单号为新单号
            string newBillCode = param.ERPBillNo;
            // When the callback brings no ERP bill number, a code is obtained from GetBillNumber
            // using the WMS bill number.
            if (newBillCode.IsNullOrEmpty())
            {
                newBillCode = GetBillNumber(db, shopId, param.WMSBillNo);
            }

            // If any SPTHCKD bill with this code exists, it throws StopCallBack carrying that
            // code, so a repeated callback does not create a second bill.
            DataSet dsReturnInfo = GetOrderInfo(db, newBillCode, SPTHCKD, true);
            if (dsReturnInfo != null && dsReturnInfo.Tables != null && dsReturnInfo.Tables.Count > 0 && dsReturnInfo.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + newBillCode, newBillCode);
            }

            //开单配置
            ParamConfig pc = new ParamConfig();
            // GetErpConfig's result is stored in param.raldalinConfigErp. AddPchBillRet and
            // AddPchDetailRet later read its warehouse, supplier and operator fields from there.
            pc.shopId = shopId;
            pc.storageNo = param.storageNo;
            pc.userNo = param.userNo;
            param.raldalinConfigErp = GetErpConfig(db, pc, param.RaldalinConfig);

            //读取公司设置参数里的默认经手人
            RaldalinExtConfig raldalinCompanyConfig = param.RaldalinConfig.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.RALDALINExtConfTenantERPETypeIdField.ToString());
            // A missing or empty operator setting stops the call before anything is written.
            if (raldalinCompanyConfig == null || raldalinCompanyConfig.KeyValue.IsNullOrEmpty())
            {
                throw new WMSException((int)raldalin_msg_sync_result.Result_ERPWriteError, "请先在全程通中设置默认制单人。");
            }

            if (raldalinCompanyConfig != null && !raldalinCompanyConfig.KeyValue.IsNullOrEmpty())
            {
                var configServer = new Config();
                // The stored JSON is read as EtypeInfo, but only its Erec is used, to look up the
                // operator in the database. The EtypeID that is found becomes ETypeId, written as
                // the header's creator.
                var optInfo = raldalinCompanyConfig.KeyValue.ParseFormJson<EtypeInfo>();
                param.raldalinConfigErp.EtypeInfo = configServer.GetOperatorInfoByErec(db, optInfo.Erec);
                if (param.raldalinConfigErp.EtypeInfo == null || param.raldalinConfigErp.EtypeInfo.Erec.IsNullOrEmpty())
                {
                    throw new WMSException((int)raldalin_msg_sync_result.Result_ERPWriteError, "请先在全程通中设置默认制单人。");
                }
                param.raldalinConfigErp.ETypeId = param.raldalinConfigErp.EtypeInfo.EtypeID;
            }


            List<ParamCallBackDetail> detaiList = param.detail;
            DataTable dtPriceOrder = new DataTable();
            //读取商品信息
            DataTable dtProduct = SyncFactory.GetProduct(shopId.ToString());

            //读取关系表
            List<RaldalinProductRelationsDetail> raldalinProductList = GetRaldalinProductList(db, shopId, param);

            // The internal billno is the current local time as yyyyMMddHHmmssffff, an 18-digit
            // number that fits in a long; it is shared by the header and every row.
            long erpNewBillNo = StringExtension.ToLong(DateTime.Now.ToString("yyyyMMddHHmmssffff"), 0);

            try
            {
                //取供应商期初欠款 20192016
                decimal arrears = GetSupplierArrears(db, (param.raldalinConfigErp.BtypeInfo.Brec).ToInt32IfNull(), 0);

                //取供应商结算方式 20192016
                int stlTag = GetStlTag(db, (param.raldalinConfigErp.BtypeInfo.Brec).ToInt32IfNull(), (int)SUPPLIER_SETTLEMENT_METHOD.门店结算);

                //10. 记录微盟原始单据数据
                raldalinUpOrder.ErpBillOriginalInfo = dsReturnInfo.GetJsonByObj();

                #region 4.生成采购退货单

                // Header and rows share one transaction, so a failure in either discards both;
                // commit happens only after both succeed.
                db.BeginTransaction();

                //添加单据头
                AddPchBillRet(db, shopId, erpNewBillNo, newBillCode, param, arrears, stlTag);

                //添加单据体
                AddPchDetailRet(db, shopId, erpNewBillNo, newBillCode, param, raldalinProductList);

                db.CommitTransaction();

                #endregion
            }
            catch (WMSException wex)
            {
                // A WMSException keeps its own error code when rethrown; any other exception is
                // reported as an ERP write error. Both get the same message prefix.
                db.RollbackTransaction();

                throw new WMSException(wex.ErrorCode, "单据添加失败。" + wex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();

                throw new WMSException((int)raldalin_msg_sync_result.Result_ERPWriteError, "单据添加失败。" + ex.Message);
            }

            #region 未整单过账时，手工过账单据 20190809

            try
            {
                // Posting runs only when isDraft is "2", and only after commit. A posting failure
                // is reported as StopCallBack with the bill code, because the bill itself is
                // already saved. Only WMSException is wrapped here; other exceptions pass through
                // unchanged.
                if (param.isDraft == "2")
                {
                    BackToPass(db, erpNewBillNo, newBillCode, SPTHCKD, shopId);
                }
            }
            catch (WMSException wex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + wex.Message, newBillCode);
            }

            #endregion

            // The caller reads the WMS number and the new bill code from raldalinUpOrder.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = newBillCode;//返回单据编号

            return newBillCode;
        }

        /// <summary>
        /// 添加新单据头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="arrears">供应商期初欠款金额</param>
        /// <param name="stlTag">供应商结算方式0/1</param>
        protected virtual string AddPchBillRet(IDataBase db, int shopID, long billno, string newBillcode, ParamAddCallBack param, decimal arrears, int stlTag)
        {
            #region 插入SQL语句

            // Audit, tally and execution fields are inserted as literal nulls, the status flags as
            // 0, and alterguid gets newid(). The tax totals start at 0 and BillQty is not set;
            // AddPchDetailRet fills these after the rows are inserted.
            string strSQL = @"Insert Into PchBillRet(billno,billcode,typeno,billdate,ordbillno,ntfbillno,exebillno,dlvdate,cnlid,splid,whsid,elyid,discount,tradeid,ctrltypeid,stdprice,referprice,limitdays,stltag,ivctype,billsource,creator,createtime,editor,edittime,auditor,audittime,checker,checktime,tallyman,tallytime,executor,exectime,stopman,stoptime,ifaudit,ifcheck,iftally,ifstl,ifexec,ifstop,ifblc,printnum,crrnum,crrtime,imprest,impabate,impblc,imprate,impdate,stlid,remark,viewtype,paytotal,ogncode,billntfqty,duetotal,firststlid,firsttotal,ordbillcode,ntfbillcode,alterguid,deptid,billtaxtotal,billtaxnototal,ifreverse,ifpay,linktypeno,linkbillno,billfulldis,ifpm,ifrebate,billrebatetotal) values(@billno,@billcode,@typeno,@billdate,@ordbillno,@ntfbillno,@exebillno,@dlvdate,@cnlid,@splid,@whsid,@elyid,@discount,@tradeid,@ctrltypeid,@stdprice,@referprice,@limitdays,@stltag,@ivctype,@billsource,@creator,@createtime,null,null,null,null,null,null,null,null,null,null,null,null,0,0,0,0,0,0,0,0,0,null,@imprest,@impabate,@impblc,@imprate,@impdate,@stlid,@remark,@viewtype,@paytotal,'',@billntfqty,@duetotal,NULL,0,@ordbillcode,@ntfbillcode,newid(),@deptid,0,0,0,0,'',null,0,0,0,0)";

            #endregion

            #region SQL参数
            db.AddInParam("billno", billno);
            db.AddInParam("billcode", newBillcode);
            db.AddInParam("typeno", SPTHCKD);
            // An empty or unparsable billDate falls back to now, and only the date part is stored.
            db.AddInParam("billdate", param.billDate.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));
            
            //销售订单号重新生成了，这里也不填写，不然微盟会查询不到库存
            db.AddInParam("ordbillno", "");
            db.AddInParam("ordbillcode", "");
            
            db.AddInParam("ntfbillno", "");
            db.AddInParam("ntfbillcode", "");
            db.AddInParam("exebillno", "");
            db.AddInParam("dlvdate", null);
            // The store id comes from the warehouse settings loaded into raldalinConfigErp.
            db.AddInParam("cnlid", param.raldalinConfigErp.KtypeInfo.SId); //字段不存在于进货开单
            // The supplier id, warehouse id and elyid all come from the config that AddBuyBackBill
            // loaded. elyid is the supplier info's Erec, not the operator.
            db.AddInParam("splid", param.raldalinConfigErp.BTypeId);
            db.AddInParam("whsid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("elyid", param.raldalinConfigErp.BtypeInfo.Erec);
            // The header discount is 1, while every row's discount is 0.
            db.AddInParam("discount", 1);
            db.AddInParam("tradeid", 0);
            db.AddInParam("ctrltypeid", 0);
            db.AddInParam("stdprice", 0);
            db.AddInParam("referprice", 0);
            db.AddInParam("limitdays", 0);
            db.AddInParam("stltag", stlTag); //供应商结算 20192016
            db.AddInParam("ivctype", 0);
            // billsource is the class's strBackAddRemark value, and creator is the operator id set
            // in AddBuyBackBill.
            db.AddInParam("billsource", strBackAddRemark);
            db.AddInParam("creator", param.raldalinConfigErp.ETypeId);
            db.AddInParam("createtime", DateTime.Now);
            db.AddInParam("imprest", 0);
            db.AddInParam("impabate", 0);
            db.AddInParam("impblc", 0);
            db.AddInParam("imprate", 0);
            db.AddInParam("impdate", null);
            db.AddInParam("stlid", (int)BILLSTLID.未结算); ;
            // The remark is the fixed prefix plus the WMS number, the logistics part only when
            // TMSBillNo is non-empty, then a space and the callback remark, cut to 100. With
            // WMSBillNo "W1", no TMS number and remark "r" this gives "第三方添加 :W1 r".
            db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength("第三方添加 :" + param.WMSBillNo + (param.TMSBillNo.IsNullOrEmpty() ? "" : ",物流单号:" + param.TMSBillNo) + " " + param.remark, 100));
            db.AddInParam("viewtype", 11);
            db.AddInParam("paytotal", 0); //微盟无付款选项，默认为零
            db.AddInParam("billntfqty", 0);
            db.AddInParam("deptid", 0);

            //采购单有，销售单没有
            db.AddInParam("duetotal", arrears); //供应商设置期初欠款 20192016
            #endregion

            // A failed header insert throws; AddBuyBackBill then rolls back and AddPchDetailRet
            // never runs.
            if (!db.ExecSQL(strSQL))
            {
                throw new WMSException((int)raldalin_msg_sync_result.Result_ERPWriteError, "添加主表失败！");
            }

            return "";
        }

        #endregion

        #region 采购退货添加明细回写 20190624

        /// <summary>
        /// Same row logic as AddPchDetail, but it writes PchDetailRet and updates PchBillRet. It
        /// must run after AddPchBillRet in the same transaction, because its final update targets
        /// the header row that call created.
        /// </summary>
        protected virtual string AddPchDetailRet(IDataBase db, int shopID, long billno, string newBillcode, ParamAddCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList)
        {
            List<ParamCallBackDetail> detailList = param.detail;

            string strSQL = @"Insert Into PchDetailRet (billno,goodsid,sku1id,sku2id,rowid,qty,vldqty,stopqty,ntfqty,execqty,referprice,stdprice,discount,price,total,stoptotal,vldtotal,stdtotal,remark,binid,batchno,productdate,expirydate,rfid,tax,taxtotal,taxnoprice,taxnototal,costprice) Values (@billno,@goodsid,@sku1id,@sku2id,@rowid,@qty,@vldqty,@stopqty,@ntfqty,@execqty,@referprice,@stdprice,@discount,@price,@total,@stoptotal,@vldtotal,@stdtotal,@remark,@binid,@batchno,@productdate,@expirydate,@rfid,@tax,@taxtotal,@taxnoprice,@taxnototal,@costprice);";

            decimal billQty = 0;
            decimal billTaxTotal = 0;
            decimal billTaxNoTotal = 0;
            decimal billStdTotal = 0;
            decimal billTotal = 0;
            int rowIdx = 1;
            // Rows come out grouped by skuNo in order of first appearance, with rowid counting 1,
            // 2, 3 across groups.
            foreach (var sku in detailList.GroupBy(n => n.skuNo))
            {
                foreach (var item in detailList.Where(t => t.skuNo == sku.Key))
                {
                    // The relation must match both skuNo and skuId. A missing one throws, and the
                    // caller rolls back the header as well.
                    var raldalinProduct = raldalinProductList.Where(p => p.erpSkuNo == sku.Key && p.shopskuid == item.skuId).FirstOrDefault();
                    if (raldalinProduct == null)
                    {
                        throw new WMSException((int)raldalin_msg_sync_result.Result_ERPWriteError, "商品编号:" + item.skuNo + ",skuId:" + item.skuId + ",找不到对应规格");
                    }

                    db.AddInParam("billno", billno);
                    db.AddInParam("goodsid", raldalinProduct.ERPType);
                    db.AddInParam("sku1id", raldalinProduct.ErpColorId);
                    db.AddInParam("sku2id", raldalinProduct.ErpSizeId);
                    db.AddInParam("rowid", rowIdx);
                    rowIdx++;

                    db.AddInParam("qty", item.qty);
                    // vldqty repeats the callback quantity; stop, notify and executed quantities
                    // start at zero.
                    db.AddInParam("vldqty", item.qty); //oms无核销，核销数量默认订单数量
                    db.AddInParam("stopqty", 0);
                    db.AddInParam("ntfqty", 0);
                    db.AddInParam("execqty", 0);
                    db.AddInParam("referprice", 0); //参考价
                    db.AddInParam("stdprice", 0);  //未还价
                    db.AddInParam("discount", 0); //折扣
                    // The row price and total are the callback's taxed price and taxed money.
                    db.AddInParam("price", item.taxedPrice.ToDecimalIfNull()); //含税实际价
                    db.AddInParam("total", item.taxedMoney.ToDecimalIfNull()); //含税实际价 多线程里此值未知
                    db.AddInParam("stoptotal", 0);
                    db.AddInParam("vldtotal", 0);
                    db.AddInParam("stdtotal", 0);
                    db.AddInParam("costprice", 0);
                    db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength(item.remark, 50));
                    // All rows go to the warehouse's CargoId bin.
                    db.AddInParam("binid", param.raldalinConfigErp.KtypeInfo.CargoId);
                    db.AddInParam("batchno", "");
                    db.AddInParam("productdate", null);
                    db.AddInParam("expirydate", null);
                    db.AddInParam("rfid", "");
                    db.AddInParam("tax", 0);
                    db.AddInParam("taxtotal", 0);
                    db.AddInParam("taxnoprice", 0);
                    db.AddInParam("taxnototal", 0);

                    // A failed row insert throws before the header update, and the caller's
                    // rollback removes the rows already written.
                    if (!db.ExecSQL(strSQL))
                    {
                        throw new WMSException((int)raldalin_msg_sync_result.Result_ERPWriteError, "添加明细失败！");
                    }

                    // These sums become the header's BillQty, tax, untaxed, standard and final
                    // totals, replacing the zeros AddPchBillRet inserted.
                    billQty += item.qty.ToDecimalIfNull();
                    billTaxTotal += item.taxMoney.ToDecimalIfNull();//多线程不去更新金额结果时，直接读取前台传过来的值
                    billTaxNoTotal += item.disMoney.ToDecimalIfNull();//未税金额=含税金额-税金额
                    billTotal += item.taxedMoney.ToDecimalIfNull(); //多线程不去更新金额结果时，直接读取前台传过来的值
                    billStdTotal += item.total.ToDecimalIfNull();
                }
            }

            //更新单据头数量与金额
            db.ExecSQL(string.Format(@"update PchBillRet set BillQty={0},billtaxtotal={1},billtaxnototal={2},BillStdTotal={3},BillTotal={4} where BillNo='{5}'",
                    billQty, billTaxTotal, billTaxNoTotal, billStdTotal, billTotal, billno));


            // Returns an empty string; AddBuyBackBill does not use the return value.
            return "";
        }

        #endregion
    }
}
