/*
 * Turns a warehouse (WMS) callback into an ERP bill: either a sales outbound bill (PF102) built
 * from a sales notice (PF101), or a sales return inbound bill (PF012) built from a return notice
 * (PF011). Each callback method first rejects a WMS bill whose derived bill code already exists
 * under the target type. It then loads and checks the notice, loads the product mapping and
 * resolves the ERP config into param.raldalinConfigErp, which the header insert reads later. If
 * the upload setup's BackBillType is ErpSale, the header, detail rows and header totals are
 * written in one transaction; otherwise the notice itself is updated. After commit the new bill
 * may be posted. A posting failure is reported with StopCallBack and leaves the saved bill in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.Data.Common;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// WMS(仓储管理)直联
    /// </summary>
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWMS
    {

        #region 分仲德RP 5.8版本 单据类型说明
        /**************************单据类型说明******************************* 
         *      通知单       流水号改变             凭证单            备注       回写     
         *【PF101】销售通知单          【PF102】销售发货单          calc_num          salebill_pic.export_iv_bill 
         *【PF011】销售退货通知单      【PF012】销售退货入库单       calc_rtn_num      salebill_pic.import_iv_bill
         *【PZ206】公司内部调拨申请    【PZ207】公司内部调拨通知单
         *【PZ208】内调出库通知单      【PZ209】内调出库单 
         *【PZ210】内调入库通知单      【PZ211】内调入库单
         *【DB301】绿点调拨通知单      【DB302】绿点调拨发货单      filear_num 
         *【JH001】商品进货通知单      【JH002】商品进货入库单       calc_defect_num   salebill_pic.import_iv_return
         *【JH111】商品进货退货通知单  【JH112】商品进货退货出库单   calc_num          salebill_pic.export_iv_return.
         *【PD024】商品库存盘点单      【YK025】商品库存盘盈单
         *【JC035】毁损入库通知单      【SS036】毁损入库单
         *【YC301】商品移仓通知单      【YC302】商品移仓单
         */
        /// <summary>
        /// 销售通知单
        /// </summary>
        public const string PFXSTZD = "PF101";
        /// <summary>
        /// 销售出库单
        /// </summary>
        public const string PFXSCKD = "PF102";
        /// <summary>
        /// 销售退货通知单
        /// </summary>
        public const string PFTHTZD = "PF011";
        /// <summary>
        /// 销售退货入库单
        /// </summary>
        public const string PFTHRKD = "PF012";
        /// <summary>
        /// 绿点调拨通知单
        /// </summary>
        public const string QDDBTZD = "DB301";
        /// <summary>
        /// 绿点调拨发货单
        /// </summary>
        public const string QDDBFHD = "DB302";
        /// <summary>
        /// 商品进货通知单
        /// </summary>
        public const string SPJHTZD = "JH001";
        /// <summary>
        /// 商品进货入库单
        /// </summary>
        public const string SPJHRKD = "JH002";
        /// <summary>
        /// 商品进货退货通知单
        /// </summary>
        public const string SPTHTZD = "JH111";
        /// <summary>
        /// 商品进货退货出库单
        /// </summary>
        public const string SPTHCKD = "JH112";
        /// <summary>
        /// 商品库存盘点单
        /// </summary>
        public const string KCPDD = "PD024";
        /// <summary>
        /// 商品库存盘盈单 
        /// </summary>
        public const string KCYKD = "YK025";
        /// <summary>
        /// 商品移仓通知单
        /// </summary>
        public const string SPYCTZD = "YC301";
        /// <summary>
        /// 商品移仓单
        /// </summary>
        public const string SPYCD = "YC302";
        #endregion

        #region 单据回写

        #region 销售出库单
        /// <summary>
        /// 销售单据通知回写
        /// </summary> 
        public override string SaleOrderNoticeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            #region 检查单据是否已回写
            // The new bill code is derived from the WMS bill number and looked up as a PF102 bill,
            // so a callback whose derived code already exists fails with OrderExists instead of
            // inserting a second outbound bill.
            var newBillcode = GetBillNumber(db, shopID, param.WMSBillNo);
            var dataSetNew = GetOrderInfo(db, newBillcode, PFXSCKD, false);
            if (dataSetNew != null && dataSetNew.Tables.Count > 0 && dataSetNew.Tables[0].Rows.Count > 0)
            {
                throw new WMSException((int)ErrorType.OrderExists, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + newBillcode);
            }
            // The source is the PF101 sales notice found by the ERP bill number. CheckBill runs on
            // it before any code below reads dataSet.Tables[0].Rows[0].
            var dataSet = GetOrderInfo(db, param.ERPBillNo, PFXSTZD, true);
            CheckBill(dataSet);
            // This mapping is what AddWslDetail uses to turn each WMS skuId into the ERP goods,
            // colour and size ids.
            var raldalinProductList = GetRaldalinProductList(db, shopID, param);
            //获取对接配置
            var paramConfig = new ParamConfig
            {
                shopId = shopID,
                storageNo = param.storageNo,
                erpBillKtypeId = dataSet.Tables[0].Rows[0]["OutWhsId"].ToString(),
            };
            // This must be set before AddSalesOutOrder runs, because AddWslBill takes the outbound
            // warehouse from param.raldalinConfigErp.KTypeId. The config is keyed by shop, the WMS
            // storage number and the notice's OutWhsId.
            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
            var raldalinDal = new RaldalinDal();
            // The upload setup registered for PF101 sales-order notices decides which of the two
            // paths below is taken.
            var upSetup = raldalinDal.GetUpOrderSetupByOrderCode(db, shopID, PFXSTZD, (int)OrderNoticeType.SalesOrder);
            if (upSetup != null && !upSetup.BackBillType.IsNullOrWhiteSpace())
            {

                // Only the ErpSale back bill type creates a new outbound bill. A missing setup, an
                // empty BackBillType or any other value falls through to updating the notice.
                if (upSetup.BackBillType == UploadBackBillTypeEnum.ErpSale.ToString())
                {
                    return AddSalesOutOrder(db, shopID, raldalinUpOrder, newBillcode, param, raldalinProductList, dataSet);
                }
            }
            #endregion
            // This is the path that updates the existing sales notice and creates no new bill.
            return UppdateSalesNoticeOrder(db, shopID, raldalinUpOrder, param);
        }
        /// <summary>
        /// 生成销售出库单
        /// <param name="shopID">店铺ID</param>
        /// <param name="RaldalinUpOrder">QCT订单</param>  
        /// <param name="newBillcode">生成的新单号</param>
        /// <param name="param">回写参数</param>
        /// <param name="raldalinProductList">QCT商品对应信息</param>
        /// </summary>
        protected virtual string AddSalesOutOrder(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, string newBillcode, ParamCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList, DataSet dataSet)
        {
            //生成单据编号
            var billno = DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong(0);
            // Arrears and the settlement tag are read before BeginTransaction, so these two
            // queries sit outside the transaction scope. Both are keyed by the notice's InCtmId
            // (null becomes 0), and arrears also by its deptId.
            try
            {
                //获取欠款
                var arrears = GetArrears(db, dataSet.Tables[0].Rows[0]["InCtmId"].ToInt32IfNull(0), dataSet.Tables[0].Rows[0]["deptId"].ToInt32IfNull(0));
                //获取付款方式
                int stlTag = GetStlTag(db, dataSet.Tables[0].Rows[0]["InCtmId"].ToInt32IfNull(0), 1);

                // The notice is serialized onto the upload order before AddWslBill overwrites
                // billdate on the same DataRow, so this JSON keeps the notice's original date.
                raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();
                // The header insert, every detail insert and the final header totals update share
                // this transaction. A failure on any detail line therefore also removes the header
                // row.
                db.BeginTransaction();

                //写入出库单
                AddWslBill(db, shopID, billno, newBillcode, param, dataSet, arrears, stlTag);
                //生成详细
                AddWslDetail(db, shopID, billno, newBillcode, param, raldalinProductList, dataSet);
                // The callback numbers are set on the upload order only after both inserts have
                // succeeded, just before commit.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;             //回写出订单号
                raldalinUpOrder.CallBackErpNewOrderNo = newBillcode;           //仓储回写单据号
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {

                // A WMSException keeps its own error code and gets a failure prefix on its
                // message.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is rethrown as UnkonwError with the same prefix.
                db.RollbackTransaction();
                throw new WMSException((int)ErrorType.UnkonwError, "单据回调失败。" + ex.Message);
            }
            // Posting runs after commit and outside the transaction, so if it fails the saved bill
            // stays.
            try
            {
                //是否 回写后是否立即过账
                if (IsBackToPass(db, param.isDraft, shopID, PFXSTZD, (int)OrderNoticeType.SalesOrder))
                {
                    //FZDrp5.8版本用 20150121
                    BackToPass(db, billno, newBillcode, PFXSCKD, shopID);
                }
            }
            catch (WMSException ex)
            {
                // Only a WMSException from posting is converted here. It gets the StopCallBack
                // code, a message saying the bill was saved, and the ERP bill number; other
                // exception types propagate unchanged.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            // The caller receives the new bill code, the same value stored in
            // CallBackErpNewOrderNo.
            return newBillcode;
        }
        /// <summary>
        /// 写入出库主表
        /// <param name="db">数据库</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="billno">数据库标识编号</param>
        /// <param name="newBillcode">生成单据编号</param>
        /// <param name="param">回写参数</param>
        /// <param name="dataSet">ERP单据内容</param>
        /// <param name="arrears">拖欠金额</param>
        /// <param name="stlTag">付款方式</param>
        /// </summary>
        protected virtual string AddWslBill(IDataBase db, int shopID, long billno, string newBillcode, ParamCallBack param, DataSet dataSet, decimal arrears, int stlTag)
        {
            // The values list is matched to the column list by position. The audit, check, tally,
            // exec and stop people and times are null, their flags are 0, ogncode is an empty
            // string and alterguid gets a fresh newid(). Adding or removing a column means editing
            // both lists in the same position.
            string sql = @"Insert Into WslBill(billno,billcode,typeno,billdate,ordbillno,ntfbillno,exebillno,dlvdate,incnlid,inctmid,inwhsid,outcnlid
,outctmid,outwhsid,elyid,discount,tradeid,ctrltypeid,stdprice,referprice,limitdays,stltag,ivctype,billsource,creator,createtime,editor,edittime
,auditor,audittime,checker,checktime,tallyman,tallytime,executor,exectime,stopman,stoptime,ifaudit,ifcheck,iftally,ifstl,ifexec,ifstop,ifblc,printnum
,crrnum,crrtime,imprest,impabate,impblc,imprate,impdate,stlid,remark,viewtype,paytotal,ogncode,billntfqty,duetotal,firsttotal,firststlid,ordbillcode
,ntfbillcode,alterguid,deptid,ifpm,estarrtotal,sendcompany,sendwayno,billrebatetotal,ifrebate,linktypeno,linkbillno,billfulldis,ctmlinkman,ctmphone
,ctmaddr,billtaxtotal,billtaxnototal,ifreverse,ifpay,ifrcp,rcptotal,senddriver,sendremark)		
values					
(@billno,@billcode,@typeno,@billdate,@ordbillno,@ntfbillno,@exebillno,@dlvdate,@incnlid,@inctmid,@inwhsid,@outcnlid
,@outctmid,@outwhsid,@elyid,@discount,@tradeid,@ctrltypeid,@stdprice,@referprice,@limitdays,@stltag
,@ivctype,@billsource,@creator,@createtime,null,null,null,null,null,null,null,null,null,null,null,null,
0,0,0,0,0,0,0,0,0,null,@imprest,@impabate,@impblc,@imprate,@impdate,@stlid,@remark,@viewtype,@paytotal,'',@billntfqty,@duetotal,
0,NULL,@ordbillcode,@ntfbillcode,newid(),@deptid,0,@estarrtotal,null,null,
0,0,null,null,0,@ctmlinkman,@ctmphone,@ctmaddr,0,0,0,
0,0,0,null,null)";

            // Every header value not supplied by the callback is copied from the first row of the
            // notice header table.
            var dr = dataSet.Tables[0].Rows[0];

            db.AddInParam("billno", billno);
            db.AddInParam("billcode", newBillcode);
            db.AddInParam("typeno", PFXSCKD);
            // The resolved bill date is written back into the notice DataRow before binding, so
            // later reads of dataSet see the adjusted date rather than the notice's own.
            dr["billdate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dr["billdate"].ToString(), "yyyy-MM-dd");
            db.AddInParam("billdate", dr["billdate"]);
            db.AddInParam("ordbillno", dr["OrdBillNo"]);
            db.AddInParam("ordbillcode", dr["OrdBillCode"]);
            db.AddInParam("ntfbillno", dr["BillNo"]);                   //通知单编号 
            db.AddInParam("ntfbillcode", dr["BillCode"]);               //通知单编号 
            db.AddInParam("exebillno", dr["ExeBillNo"]);                   //执行单据
            db.AddInParam("dlvdate", dr["DlvDate"]);                    //交货日期
            db.AddInParam("incnlid", dr["InCnlId"]);                    //收货渠道
            db.AddInParam("inctmid", dr["InCtmId"]);                    //收货往来单位
            db.AddInParam("inwhsid", dr["InWhsId"]);                    //收货仓库
            db.AddInParam("outcnlid", dr["OutCnlId"]);                  //发货渠道
            db.AddInParam("outctmid", dr["OutCtmId"]);                  //发货往来单位
            // The outbound warehouse comes from the resolved ERP config, not from the notice's
            // OutWhsId.
            db.AddInParam("outwhsid", param.raldalinConfigErp.KTypeId);                  //发货仓库
            db.AddInParam("elyid", dr["ElyId"]);                        //负责人
            db.AddInParam("discount", dr["Discount"]);                  //转换率
            db.AddInParam("tradeid", dr["TradeId"]);                    //交易类型
            db.AddInParam("ctrltypeid", dr["CtrlTypeId"]);              //促销政策
            db.AddInParam("stdprice", dr["StdPrice"]);                  //本位销售单价
            db.AddInParam("referprice", dr["ReferPrice"]);              //官方零售价
            db.AddInParam("limitdays", dr["LimitDays"]);                //账期
            db.AddInParam("stltag", stlTag);                              //部分结清
            db.AddInParam("ivctype", dr["IvcType"]);                    //发票类型
            db.AddInParam("billsource", strBackRemark);                   //单据来源
            db.AddInParam("creator", dr["Creator"]);                    //创建人
            db.AddInParam("createtime", DateTime.Now);                  //创建时间
            db.AddInParam("imprest", dr["Imprest"]);                    //实际收款
            db.AddInParam("impabate", dr["ImpAbate"]);                  //实际折扣额
            db.AddInParam("impblc", dr["ImpBlc"]);                      //实际两清轧差额
            db.AddInParam("imprate", dr["ImpRate"]);                    //实际两清轧差率
            db.AddInParam("impdate", dr["ImpDate"]);                    //实际两清时间
            // A StlId that is null or 0 becomes 2; any other value is kept. For example, DBNull
            // gives 2 and 5 gives 5.
            db.AddInParam("stlid", dr["StlId"].ToInt32IfNull(0) == 0 ? 2 : dr["StlId"].ToInt32IfNull(0));       //付款方式  
            // The remark is the fixed prefix, the WMS number, a logistics-number suffix only when
            // TMSBillNo is non-empty, a space and param.remark, cut to 255 characters. For
            // example, WMS "W1" with no TMS number and remark "r" gives the prefix followed by "W1
            // r".
            db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength("第三方回写生成 :" + param.WMSBillNo +
                (param.TMSBillNo.IsNullOrEmpty() ? "" : ",物流单号:" + param.TMSBillNo) + " " + param.remark, 255));       //备注
            db.AddInParam("viewtype", dr["ViewType"]);                  //不含税计算
            db.AddInParam("paytotal", dr["PayTotal"]);                  //单据销售金额
            db.AddInParam("billntfqty", dr["BillNtfQty"]);              //单据数量
            db.AddInParam("deptid", dr["DeptId"]);                      //销售部门 
            db.AddInParam("ctmlinkman", dr["ctmlinkman"]);              //往来单位联系人 
            db.AddInParam("ctmphone", dr["ctmphone"]);                        //往来单位电话 
            db.AddInParam("ctmaddr", dr["ctmaddr"]);                    //往来单位地址  
            // duetotal and estarrtotal both start at the arrears. AddWslDetail later adds the bill
            // total to estarrtotal only, so arrears 100 and lines totalling 30 end as duetotal 100
            // and estarrtotal 130.
            db.AddInParam("duetotal", arrears);
            db.AddInParam("estarrtotal", arrears);
            // A false result throws inside the caller's transaction, so AddSalesOutOrder rolls
            // back.
            if (!db.ExecSQL(sql))
            {
                throw new WMSException((int)ErrorType.UnkonwError, "添加主表失败！");
            }

            // The empty return value is not used by AddSalesOutOrder.
            return "";
        }
        /// <summary>
        /// 生成出库明细
        /// </summary>
        protected virtual string AddWslDetail(IDataBase db, int shopID, long billno, string newBillcode, ParamCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList, DataSet dataSet)
        {
            //定义局部变量
            var details = param.detail;
            // This holds the notice detail row matched for the current WMS line. Fixed values such
            // as prices, cost, bins and stop quantities are copied from it.
            DataRow drOne = null;
            // The second table of the notice dataset holds its detail lines, with RowId, GoodsId,
            // SKU1Id and SKU2Id.
            var dt = dataSet.Tables[1];
            DataRow[] rows = null;
            // One above the highest RowId already on the notice; a shipped SKU whose own RowId no
            // longer matches takes this value and the next.
            var max = dt.AsEnumerable().Max((p) => { return Convert.ToInt32(p["RowId"]); }) + 1;
            // The statement runs once per WMS detail line, with the parameters re-bound before
            // each execution.
            string sql = @"Insert Into WslDetail (billno,goodsid,sku1id,sku2id,rowid,qty,vldqty,stopqty,ntfqty,execqty,tmpqty,tmpqty1,referprice,stdprice
,discount,price,total,stoptotal,vldtotal,stdtotal,costprice,remark,adjbillno,inbinid,outbinid,pmbillno,saletage,billstate,batchno,productdate,expirydate,rfid,tax,taxtotal,taxnoprice,taxnototal) 
Values (@billno,@goodsid,@sku1id,@sku2id,@rowid,@qty,@vldqty,@stopqty,@ntfqty,@execqty,@tmpqty,@tmpqty1,@referprice,@stdprice
,@discount,@price,@total,@stoptotal,@vldtotal,@stdtotal,@costprice,@remark,@adjbillno,@inbinid,@outbinid,@pmbillno,@saletage,@billstate,@batchno,@productdate,@expirydate,@rfid,@tax,@taxtotal,@taxnoprice,@taxnototal);";

            // These running sums are written into the header after the loop, replacing the values
            // the header insert left for BillQty and the tax and standard totals.
            decimal qty = 0;
            decimal taxTotal = 0;
            decimal taxNoTotal = 0;
            decimal stdTotal = 0;
            decimal total = 0;
            // Each WMS detail line inserts exactly one WslDetail row, in the order given by
            // param.detail.
            foreach (var item in details)
            {
                // The first product relation whose EcShopSkuID equals the WMS skuId is used.
                // Without one the whole bill fails and rolls back.
                var raldalinProduct = raldalinProductList.Where(p => p.EcShopSkuID == item.skuId).FirstOrDefault();
                if (raldalinProduct == null)
                {
                    throw new WMSException((int)ErrorType.UnkonwError, "商品编号:" + item.skuNo + ",skuId:" + item.skuId + ",找不到对应规格");
                }
                // The first match tries the notice line named by erpdetailId together with the
                // mapped goods, colour and size.
                rows = dt.Select(string.Format("RowId='{0}' and GoodsId='{1}' and SKU1Id={2} and SKU2Id='{3}'", item.erpdetailId, raldalinProduct.ErpProductID, raldalinProduct.ErpColorId, raldalinProduct.ErpSizeId));
                if (rows == null || rows.Count() <= 0)
                {
                    // If that line is not found, the first notice line with the same goods, colour
                    // and size is taken and given a new RowId. With notice RowIds 1, 2 and 3, max
                    // is 4, so the first such line becomes 4 and the next 5. The change is made in
                    // the in-memory table, so if two WMS lines fall back to the same notice row,
                    // the second renumbers it again and each insert gets a distinct RowId.
                    rows = dt.Select(string.Format("GoodsId='{0}' and SKU1Id={1} and SKU2Id='{2}'", raldalinProduct.ErpProductID, raldalinProduct.ErpColorId, raldalinProduct.ErpSizeId));
                    if (rows != null && rows.Count() > 0)
                    {
                        rows[0]["RowId"] = max;
                        max++;
                    }
                }
                // The line is reached only when neither lookup found a notice line for the SKU,
                // which aborts the bill.
                if (rows == null || rows.Count() <= 0)
                {
                    throw new WMSException((int)ErrorType.UnkonwError, "商品编号:" + item.skuNo + ",skuId:" + item.skuId + ",在通知单中找不到");
                }
                drOne = rows[0];

                // The helper works out quantity, price, totals and tax from the WMS line and the
                // matched notice row. All quantity and amount columns below come from it rather
                // than from the notice.
                var taxHelper = FZDRPOrderTaxHelper.GetBackTaxHelper(db, shopID, item, drOne);

                db.AddInParam("billno", billno);
                db.AddInParam("goodsid", drOne["GoodsId"]);
                db.AddInParam("sku1id", drOne["SKU1Id"]);
                db.AddInParam("sku2id", drOne["SKU2Id"]);
                db.AddInParam("rowid", drOne["RowId"]);
                // Both the sale quantity and the notice quantity are set to the shipped quantity,
                // and the executed quantity starts at 0.
                db.AddInParam("qty", taxHelper.Qty);                       //销售数量
                db.AddInParam("vldqty", drOne["VldQty"]);                  //有效数量
                db.AddInParam("stopqty", drOne["StopQty"]);                //终止数量
                db.AddInParam("ntfqty", taxHelper.Qty);                    //通知数量
                db.AddInParam("execqty", 0);                    //执行数量
                db.AddInParam("tmpqty", drOne["TmpQty"]);                  //临时数量
                db.AddInParam("tmpqty1", drOne["TmpQty1"]);                //临时数量
                db.AddInParam("referprice", drOne["ReferPrice"]);          //官方零售价
                db.AddInParam("stdprice", drOne["StdPrice"]);              //官方零售价
                db.AddInParam("discount", drOne["Discount"]);              //折扣
                db.AddInParam("price", taxHelper.Price);               //比例价
                db.AddInParam("total", taxHelper.Total);                    //总计
                db.AddInParam("stoptotal", drOne["StopTotal"]);             //终止总计
                db.AddInParam("vldtotal", taxHelper.Total);                   //有效总计
                db.AddInParam("stdtotal", taxHelper.StdTotal);                   //本位总计(同为标准金额)             
                db.AddInParam("costprice", drOne["CostPrice"]);             //成本价
                db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength(item.remark, 255));               //备注
                db.AddInParam("adjbillno", drOne["AdjBillNo"]);                 //调拨单据
                db.AddInParam("inbinid", drOne["InBinID"]);                     //入库货位
                db.AddInParam("outbinid", drOne["OutBinID"]);                   //出库货位
                db.AddInParam("pmbillno", drOne["pmbillno"]);                   //外合作厂家
                db.AddInParam("saletage", drOne["saletage"]);                   //销售员
                db.AddInParam("billstate", drOne["billstate"]);                 //前端状态
                // Batch, production date, expiry date and RFID are left blank for every line.
                db.AddInParam("batchno", "");                 //批次
                db.AddInParam("productdate", null);          //批次
                db.AddInParam("expirydate", null);           //批次
                db.AddInParam("rfid", "");                     //RFID
                db.AddInParam("tax", taxHelper.Tax);                             //税点
                db.AddInParam("taxtotal", taxHelper.TaxTotal);                 //含税金额    
                db.AddInParam("taxnoprice", taxHelper.TaxNoPrice);             //不含税价    
                db.AddInParam("taxnototal", taxHelper.TaxNoTotal);                //不含税总额   
                // A failed detail insert throws, and AddSalesOutOrder rolls back the header along
                // with it.
                if (!db.ExecSQL(sql))
                {
                    throw new WMSException((int)ErrorType.UnkonwError, "添加明细失败！");
                }
                // The sums take the helper's values for the line just inserted, so they match the
                // detail rows exactly.
                qty += taxHelper.Qty;
                taxTotal += taxHelper.TaxTotal;
                taxNoTotal += taxHelper.TaxNoTotal;
                stdTotal += taxHelper.StdTotal;
                total += taxHelper.Total;
            }

            // The same summed total fills BillTotal and is also added to estarrtotal, which
            // already held the arrears from the header insert. BillNo is matched to the
            // timestamp-based billno used for the header.
            db.ExecSQL(string.Format("update WslBill set BillQty={0},billtaxtotal={1},billtaxnototal={2},BillStdTotal={3},BillTotal={4},estarrtotal=estarrtotal+{5} where BillNo='{6}'", qty, taxTotal, taxNoTotal, stdTotal, total, total, billno));
            return "";
        }
        #endregion
        #region 销售退货入库单

        /// <summary>
        /// 退货通知单回写
        /// </summary>
        public override string SaleReturnNoticeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            #region 检查单据是否已回写
            // As in the sales callback, the derived bill code is looked up, here as a PF012 return
            // inbound bill, and an existing one fails with OrderExists.
            var newBillcode = GetBillNumber(db, shopID, param.WMSBillNo);
            var dataSetNew = GetOrderInfo(db, newBillcode, PFTHRKD, false);
            if (dataSetNew != null && dataSetNew.Tables.Count > 0 && dataSetNew.Tables[0].Rows.Count > 0)
            {
                throw new WMSException((int)ErrorType.OrderExists, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + newBillcode);
            }
            // The source is the PF011 return notice, and CheckBill runs on it before its first
            // header row is read.
            var dataSet = GetOrderInfo(db, param.ERPBillNo, PFTHTZD, true);
            CheckBill(dataSet);
            var raldalinProductList = GetRaldalinProductList(db, shopID, param);
            //获取对接配置
            var paramConfig = new ParamConfig
            {
                shopId = shopID,
                storageNo = param.storageNo,
                erpBillKtypeId = dataSet.Tables[0].Rows[0]["OutWhsId"].ToString(),
            };
            // The config is keyed by the return notice's OutWhsId and stored on param before any
            // bill is written.
            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
            var raldalinDal = new RaldalinDal();
            // The setup is looked up under PF011 with the SaleReturnOrder notice type, not the
            // sales-order one.
            var upSetup = raldalinDal.GetUpOrderSetupByOrderCode(db, shopID, PFTHTZD, (int)OrderNoticeType.SaleReturnOrder);
            if (upSetup != null && !upSetup.BackBillType.IsNullOrWhiteSpace())
            {

                // ErpSale here also selects creating a new bill, in this case a return inbound
                // bill.
                if (upSetup.BackBillType == UploadBackBillTypeEnum.ErpSale.ToString())
                {
                    return AddSaleReturnOrder(db, shopID, raldalinUpOrder, newBillcode, param, raldalinProductList, dataSet);
                }
            }
            #endregion
            // Without an ErpSale setup the return notice is updated instead, and no inbound bill
            // is created.
            return UppdateSaleReturnNoticeOrder(db, shopID, raldalinUpOrder, param);
        }
        /// <summary>
        /// 生成销售退货入库单
        /// <param name="shopID">店铺ID</param>
        /// <param name="RaldalinUpOrder">QCT订单</param>  
        /// <param name="newBillcode">生成的新单号</param>
        /// <param name="param">回写参数</param>
        /// <param name="raldalinProductList">QCT商品对应信息</param>
        /// </summary>
        protected virtual string AddSaleReturnOrder(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, string newBillcode, ParamCallBack param, List<RaldalinProductRelationsDetail> raldalinProductList, DataSet dataSet)
        {
            //生成单据编号
            var billno = DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong(0);
            // Arrears and the settlement tag are read outside the transaction, from the same
            // InCtmId and deptId columns as the sales path.
            try
            {
                //反向获取 需要退货金额
                var arrears = GetArrears(db, dataSet.Tables[0].Rows[0]["InCtmId"].ToInt32IfNull(0), dataSet.Tables[0].Rows[0]["deptId"].ToInt32IfNull(0));
                //获取付款方式
                int stlTag = GetStlTag(db, dataSet.Tables[0].Rows[0]["InCtmId"].ToInt32IfNull(0), 1);

                // The return notice is serialized before any insert runs.
                raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();
                // The return header and return detail inserts share this transaction, so either
                // both are kept or both are rolled back.
                db.BeginTransaction();
                //写入入库单
                AddWslBillRet(db, shopID, billno, newBillcode, param, dataSet, arrears, stlTag);
                //生成详细
                AddWslDetailRet(db, shopID, billno, newBillcode, param, raldalinProductList, dataSet);
                // The callback numbers are set only after both return inserts succeed.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;             //回写出订单号
                raldalinUpOrder.CallBackErpNewOrderNo = newBillcode;           //仓储回写单据号
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {

                // The error code is kept, as in the sales path.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions become UnkonwError after rollback.
                db.RollbackTransaction();
                throw new WMSException((int)ErrorType.UnkonwError, "单据回调失败。" + ex.Message);
            }
            // Posting of the committed return bill is controlled by the PF011 setup and the draft
            // flag. A failure here does not undo the saved bill.
            try
            {
                //是否 回写后是否立即过账
                if (IsBackToPass(db, param.isDraft, shopID, PFTHTZD, (int)OrderNoticeType.SaleReturnOrder))
                {
                    //FZDrp5.8版本用 20150121
                    BackToPass(db, billno, newBillcode, PFTHRKD, shopID);
                }
            }
            catch (WMSException ex)
            {
                // The StopCallBack code tells the caller that the return bill was saved but not
                // posted.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            // The new return bill code is returned and matches CallBackErpNewOrderNo.
            return newBillcode;
        }




        #endregion

        #endregion

    }
}
