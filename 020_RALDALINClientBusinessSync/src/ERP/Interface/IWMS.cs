/*
 * Defines the abstract base that turns WMS requests into ERP bills and tracks each request in an
 * upload-status record. The stock-bill entry points (AddSaleBack, AddSale, AddSaleOrder, AddBuy,
 * AddBuyBack) share one flow. CheckBill validates the request and rejects repeats,
 * SetProcessUpOrder writes the record as in progress, and a virtual per-type method that an ERP
 * version overrides creates the bill. A WMSException from that method is stored through
 * SetExUpOrder and rethrown, while success stores the ERP number with sync state 8. AddPaymentBill
 * follows a lighter form of the same flow. Most virtual members here throw error -3 or
 * NotImplementedException, so real work happens only in subclasses; the remaining helpers build
 * marked summaries, write logs, raise the confirm-payment event and match units.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// WMS对外公共接口
    /// </summary>
    public abstract partial class IWMS
    {
        #region 文本描述
        /// <summary>
        ///     备注：存在【批号回填、库存调整 】不同于普通流程回写
        /// 单据回写 单头备注 【第三方添加  】
        /// </summary>
        public const string strBackAddRemark = "第三方添加 ";
        /// <summary>
        ///     备注：存在【批号回填、库存调整 】不同于普通流程回写
        /// 单据回写 单头备注 【第三方回写生成  】
        /// </summary>
        public const string strBackRemark = "第三方回写生成 ";
        public const string indexTableName = "indexTable";
        public const string detailTableName = "detailTable";
        public const string detailTableName2 = "detailTable2";
        public const string customFieldsTableName = "customFieldsTable";
        public const string detailCustomFieldsTableName = "detailCustomFieldsTableName";
        public const string snNoTableName = "SnNoTable";
        #endregion
        #region 事件
        /// <summary>
        /// 确认收款事件
        /// </summary>
        public event ConfirmPaymentAfterHandler confirmPaymentAfterHandler;

        #endregion
        #region 公共方法
        /// <summary>
        /// 是否由数据库作为自动回传开关
        /// </summary> 
        public virtual bool IsNewCallBack()
        {
            // Base default is false, so automatic callback is not switched by the database unless
            // an ERP version overrides this.
            return false;
        }
        /// <summary>
        /// 获取摘要或备注内容【加标识，判断是否导入过，防止导入重复】
        /// </summary>
        /// <param name="summaryOrComment">1-是摘要、2-备注</param>
        /// <param name="remark">标识</param>
        /// <param name="summary">摘要（原）</param>
        /// <param name="comment">备注（原）</param>
        public Dictionary<string, string> GetSummaryOrComment(int summaryOrComment, string remark, string summary,
            string comment)
        {
            // Both fields are always returned, under the keys "Summary" and "Comment", so the
            // caller can read either one whichever field carries the marker.
            var result = new Dictionary<string, string>();

            // Only the selected field gets the marker. If it is empty, it becomes the marker; if
            // it does not yet contain the marker, the marker is put in front of the original
            // text. The other field passes through unchanged.
            if (summaryOrComment == 2)
            {
                // Example: summaryOrComment 2, remark "M " and comment "urgent" give Comment "M
                // urgent". Feeding "M urgent" back in leaves it unchanged because it already
                // contains the marker, so marking the same text twice does not stack markers.
                comment = comment.IsNullOrEmpty()
                    ? remark
                    : (comment.Contains(remark) ? comment : remark + comment);
            }
            else
            {
                // Any value other than 2, including 1 and unexpected values such as 0, marks the
                // summary.
                summary = summary.IsNullOrEmpty()
                    ? remark
                    : (summary.Contains(remark) ? summary : remark + summary);
            }

            // The 255 limit is applied through SubOrderCommentLength only after the marker has
            // been added, so it applies to the marked text rather than the original.
            result.Add("Summary", OrderImportUtil.SubOrderCommentLength(summary, 255));
            result.Add("Comment", OrderImportUtil.SubOrderCommentLength(comment, 255));
            return result;
        }

        /// <summary>
        /// 获取摘要或备注内容, for a new bill: no original summary or comment.
        /// </summary>
        public Dictionary<string, string> GetSummaryOrComment(int summaryOrComment, string remark)
        {
            // Passes empty originals, so the chosen field becomes just the marker and the other
            // field is empty before the length step.
            return GetSummaryOrComment(summaryOrComment, remark, "", "");
        }

        /// <summary>
        /// 日志统一记录处理
        /// </summary>
        /// <param name="title"></param>
        /// <param name="ex"></param>
        public void writeLog(string title, Exception ex)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = title;
            // Inner exceptions are logged by a recursive call before this level is written, so the
            // innermost one is written first. Each level adds another "-内部异常" to the caption.
            // Example: an exception with two nested inner exceptions writes captions
            // title+suffix+suffix, then title+suffix, then title.
            if (ex.InnerException != null)
            {
                writeLog(title + "-内部异常", ex.InnerException);
            }
            log.WriteTraceLog(ex);
        }
        /// <summary>
        /// 日志统一记录处理
        /// </summary>
        /// <param name="title"></param>
        /// <param name="msg"></param>
        public void writeLog(string title, string msg)
        {
            // Message form: the text is appended as a new line of the log content and written with
            // WriteLog, not WriteTraceLog.
            ILog log = LogHelper.GetLogger();
            log.Caption = title;
            log.Content.AppendNewLine(msg);
            log.WriteLog();
        }
        protected void CallConfirmPaymentAfterEvent(int shopId, ParamConfirmPayment paramConfirmPayment)
        {
            // Protected so that subclasses can raise confirmPaymentAfterHandler. The null check
            // skips the call when no handler is attached, which avoids a NullReferenceException on
            // an empty event.
            if (confirmPaymentAfterHandler != null)
                confirmPaymentAfterHandler(shopId, paramConfirmPayment);
        }

        #endregion
        #region 入库回写
        /// <summary>采购入库回写</summary>
        public String BuyCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            return "";
        }
        #endregion
        #region 出库回写
        /// <summary>销售出库回写</summary>
        public String SaleCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            return "";
        }
        #endregion
        #region 单据订单生成
        /// <summary>
        /// 处理上传订单表数据
        /// </summary>
        private void SetProcessUpOrder(IDataBase db, int shopId, ParamAddCallBack param,
            RaldalinUpOrderBase raldalinUpOrder, EnumUpOrderType orderType, EnumUpInOrOut inOrOut)
        {
            raldalinUpOrder.ErpOrderNo = param.ERPBillNo;
            raldalinUpOrder.ShopId = shopId;
            raldalinUpOrder.ErpOrderNo = GetBillNumber(db, shopId, param.WMSBillNo);
            // IsSync 99 is the in-progress state. SetExUpOrder later sets 9 on failure, and the
            // Add* methods set 8 on success, all on this same object.
            raldalinUpOrder.IsSync = 99;
            raldalinUpOrder.BillCreateTime = DateTime.Now;//订单创建时间，预处理响应，降低订单的压力
            raldalinUpOrder.Message = "";
            // The bill type is stored twice: as its numeric enum value in text form and as the
            // enum member's description.
            raldalinUpOrder.ErpOrderType = ((int)orderType).ToString();
            raldalinUpOrder.ErpOrderTypeName = EnumHelper.GetMemberDescription<EnumUpOrderType>(orderType);
            // UpdateUpOrder runs here, before the ERP bill is attempted. SetExUpOrder or the
            // caller's success path calls it again with the same object and direction.
            UpdateUpOrder(db, raldalinUpOrder, (int)inOrOut);
        }

        /// <summary>
        /// 处理异常上传订单表数据
        /// </summary>
        private void SetExUpOrder(IDataBase db, ParamAddCallBack param,
             RaldalinUpOrderBase raldalinUpOrder, string erpBillNo, WMSException ex, EnumUpInOrOut inOrOut)
        {
            raldalinUpOrder.IsSync = 9;
            // Callers pass erpBillNo while it is still empty, because the override threw before
            // the assignment finished. The ErpOrderNo set by SetProcessUpOrder is therefore kept
            // unless the StopCallBack branch below replaces it.
            raldalinUpOrder.ErpOrderNo = erpBillNo.IsNullOrEmpty() ? raldalinUpOrder.ErpOrderNo : erpBillNo;
            // StopCallBack means the WMS number already has an ERP bill. The record then points at
            // that bill, taken from the exception's ErpBillCode, and links it to the WMS number in
            // the same three fields the success path fills.
            if (ex.ErrorCode == StopCallBack)
            {
                raldalinUpOrder.ErpOrderNo = ex.ErpBillCode;
                raldalinUpOrder.ThirdOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = raldalinUpOrder.ErpOrderNo;
            }

            // The exception text is kept on the record next to failure state 9.
            raldalinUpOrder.Message = ex.Message;
            UpdateUpOrder(db, raldalinUpOrder, (int)inOrOut);
        }
        /// <summary>
        /// 新增退货单-商城推送需求
        /// </summary>
        public String AddSaleBack(IDataBase db, int shopId, ParamAddCallBack param)
        {
            // CheckBill runs outside the try. Its validation and duplicate errors, including
            // StopCallBack, therefore reach the caller before any upload record is created.
            CheckBill(db, shopId, param, EnumUpInOrOut.In);
            RaldalinUpOrderBase up = new RaldalinUpOrderBase();
            SetProcessUpOrder(db, shopId, param, up, EnumUpOrderType.SalesReturn, EnumUpInOrOut.In); //处理上传订单表数据
            string erpBillNo = "";
            try
            {
                // Dispatches to the ERP version's override; the base method throws -3, which would
                // land in the WMSException branch below.
                erpBillNo = AddSalesReturnCallBack(db, shopId, param,up);
            }
            catch (WMSException ex)
            {
                SetExUpOrder(db, param, up, erpBillNo, ex, EnumUpInOrOut.In); //处理异常上传订单表数据
                // Throwing a fresh WMSException passes code, message and ERP bill code on to the
                // caller, but the original stack trace is not carried over.
                throw new WMSException(ex.ErrorCode, ex.Message, ex.ErpBillCode);
            }
            catch (Exception ex)
            {
                // Any other exception is reported as code -2 with its message. The upload record
                // is not updated on this path, so it keeps the state set by SetProcessUpOrder.
                throw new WMSException(-2, ex.Message);
            }
            // On success the record links the WMS number (ThirdOrderNo, CallBackOrderNo) to the
            // new ERP number (ErpOrderNo, CallBackErpNewOrderNo) and moves to IsSync 8.
            up.ErpOrderNo = erpBillNo;
            up.ThirdOrderNo = param.WMSBillNo;
            up.CallBackOrderNo = param.WMSBillNo;
            up.CallBackErpNewOrderNo = erpBillNo;
            up.IsSync = 8;
            UpdateUpOrder(db, up, (int)EnumUpInOrOut.In);//添加成功，更新响应信息
            return erpBillNo;
        }
        /// <summary>
        /// 新增出库(销售出单-成品) 
        /// </summary>
        public String AddSale(IDataBase db, int shopId, ParamAddCallBack param)
        {
            // Outbound sale bill: the duplicate check and the upload record both use
            // EnumUpInOrOut.Out.
            CheckBill(db, shopId, param, EnumUpInOrOut.Out);
            RaldalinUpOrderBase up = new RaldalinUpOrderBase();
            SetProcessUpOrder(db, shopId, param, up, EnumUpOrderType.SaleOrder, EnumUpInOrOut.Out); //处理上传订单表数据
            string erpBillNo = "";
            try
            {
                // AddSaleBill is the override point and receives the upload record already filled
                // by SetProcessUpOrder.
                erpBillNo = AddSaleBill(db, shopId, param, up);
            }
            catch (WMSException ex)
            {
                // A failure goes into the upload-status record for every shop type; the shop-order
                // link is written only once a bill exists.
                SetExUpOrder(db, param, up, erpBillNo, ex, EnumUpInOrOut.Out); //处理异常上传订单表数据
                throw new WMSException(ex.ErrorCode, ex.Message, ex.ErpBillCode);
            }
            catch (Exception ex)
            {
                throw new WMSException(-2, ex.Message);
            }
            // For ecshopType 17, the upload record is moved to success like in the inbound
            // methods. Any other shop type gets the shop-order relation and log from
            // AddRaldalinNewOrder instead, and the upload record is not updated again here.
            if (param.RaldalinConfig.ecshopType == 17) {
                up.ErpOrderNo = erpBillNo;
                up.ThirdOrderNo = param.WMSBillNo;
                up.CallBackOrderNo = param.WMSBillNo;
                up.CallBackErpNewOrderNo = erpBillNo;
                up.IsSync = 8;
                UpdateUpOrder(db, up, (int)EnumUpInOrOut.Out);//添加成功，更新响应信息
            }
            else {
                AddRaldalinNewOrder(db, shopId,param,erpBillNo);
            }
            return erpBillNo;
        }
        /// <summary>
        /// 新增出库(销售订单-产品)
        /// </summary>
        public String AddSaleOrder(IDataBase db, int shopId, ParamAddCallBack param)
        {
            // Same flow as AddSale, with type SalesProduct and AddSaleOrderBill as the override
            // point.
            CheckBill(db, shopId, param, EnumUpInOrOut.Out);
            RaldalinUpOrderBase up = new RaldalinUpOrderBase();
            SetProcessUpOrder(db, shopId, param, up, EnumUpOrderType.SalesProduct, EnumUpInOrOut.Out); //处理上传订单表数据
            string erpBillNo = "";
            try
            {
                erpBillNo = AddSaleOrderBill(db, shopId, param, up);
            }
            catch (WMSException ex)
            {
                SetExUpOrder(db, param, up, erpBillNo, ex, EnumUpInOrOut.Out); //处理异常上传订单表数据
                throw new WMSException(ex.ErrorCode, ex.Message, ex.ErpBillCode);
            }
            catch (Exception ex)
            {
                throw new WMSException(-2, ex.Message);
            }
            // The same ecshopType 17 split as in AddSale decides between updating the upload
            // record and writing the shop-order relation.
            if (param.RaldalinConfig.ecshopType == 17) {
                up.ErpOrderNo = erpBillNo;
                up.ThirdOrderNo = param.WMSBillNo;
                up.CallBackOrderNo = param.WMSBillNo;
                up.CallBackErpNewOrderNo = erpBillNo;
                up.IsSync = 8;
                UpdateUpOrder(db, up, (int)EnumUpInOrOut.Out);//添加成功，更新响应信息
            }
            else {
                AddRaldalinNewOrder(db, shopId, param, erpBillNo);
            }
            return erpBillNo;
        }

        /// <summary>
        /// Rebuilds the WMS request as a shop order keyed by the WMS bill number. It links that
        /// order to the given ERP bill through RaldalinOrderDal.addRelation and then stores a log
        /// row holding the order as JSON. Both steps use the same db passed in by the caller.
        /// </summary>
        public void AddRaldalinNewOrder(IDataBase db, int shopId, ParamAddCallBack param, string erpBillNo)
        {
            OrderIndexResult tRaldalinOrder = new OrderIndexResult();
            tRaldalinOrder.orderID = param.WMSBillNo;
            tRaldalinOrder.userID = param.userID;
            tRaldalinOrder.userName = param.userName;
            tRaldalinOrder.userCode = param.userNo;
            tRaldalinOrder.orderItems = new List<OrderDetailResult>();
            // Each detail line copies skuNo and skuName into both the product fields and the SKU
            // fields, and maxQty starts equal to qty. A null detail list throws here, because
            // foreach needs an instance.
            foreach (var item in param.detail)
            {
                OrderDetailResult tRaldalinOrderItem = new OrderDetailResult();
                tRaldalinOrderItem.orderID = tRaldalinOrder.orderID;
                tRaldalinOrderItem.productNo = item.skuNo;
                tRaldalinOrderItem.productName = item.skuName;
                tRaldalinOrderItem.skuNo = item.skuNo;
                tRaldalinOrderItem.skuName = item.skuName;
                tRaldalinOrderItem.price = item.price;
                tRaldalinOrderItem.unit = item.unit;
                tRaldalinOrderItem.qty = item.qty;
                tRaldalinOrderItem.maxQty = item.qty;
                tRaldalinOrder.orderItems.Add(tRaldalinOrderItem);
            }    //构造订单
            RaldalinOrderDal dal = new RaldalinOrderDal();
            dal.addRelation(db, param.RaldalinConfig, tRaldalinOrder, erpBillNo, false, 0, "-", 1);
            RALDALINOrderLogDal raldalinOrderLogDal = new RALDALINOrderLogDal();
            RALDALINOrderLog raldalinOrderLog = new RALDALINOrderLog();
            raldalinOrderLog.OrderId = tRaldalinOrder.orderID;
            raldalinOrderLog.ErpOrderId = erpBillNo;
            // The log content is the JSON of the rebuilt order, detail lines included, so the log
            // row shows what was linked to erpBillNo.
            raldalinOrderLog.content = tRaldalinOrder.GetJsonByObj();
            // It is called only after the bill was created, so the log records status 1 with a
            // success description.
            raldalinOrderLog.status = 1;
            raldalinOrderLog.desc = "商城预定单发货成功";
            raldalinOrderLog.shopID = shopId;
            // OrderId and ParentOrderId both hold the WMS bill number for this kind of order.
            raldalinOrderLog.ParentOrderId = param.WMSBillNo;
            raldalinOrderLogDal.Add(db, raldalinOrderLog);
        }

        /// <summary>
        /// 新增入库(采购入单)
        /// </summary>
        public String AddBuy(IDataBase db, int shopId, ParamAddCallBack param)
        {
            // Inbound purchase bill: CheckBill and the upload record both use EnumUpInOrOut.In.
            CheckBill(db, shopId, param, EnumUpInOrOut.In);
            RaldalinUpOrderBase up = new RaldalinUpOrderBase();
            SetProcessUpOrder(db, shopId, param, up, EnumUpOrderType.BuyOrder, EnumUpInOrOut.In); //处理上传订单表数据
            string erpBillNo = "";
            try
            {
                erpBillNo = AddBuyBill(db, shopId, param,up);
            }
            catch (WMSException ex)
            {
                SetExUpOrder(db, param, up, erpBillNo, ex, EnumUpInOrOut.In); //处理异常上传订单表数据
                throw new WMSException(ex.ErrorCode, ex.Message, ex.ErpBillCode);
            }
            catch (Exception ex)
            {
                throw new WMSException(-2, ex.Message);
            }
            up.ErpOrderNo = erpBillNo;
            up.ThirdOrderNo = param.WMSBillNo;
            up.CallBackOrderNo = param.WMSBillNo;
            up.CallBackErpNewOrderNo = erpBillNo;
            up.IsSync = 8;
            UpdateUpOrder(db, up, (int)EnumUpInOrOut.In);//添加成功，更新响应信息
            return erpBillNo;
        }
        /// <summary>
        /// 新增退货(采购退单)
        /// </summary>
        public String AddBuyBack(IDataBase db, int shopId, ParamAddCallBack param)
        {
            // A purchase return is checked and recorded as Out, so its duplicate lookup uses the
            // outbound direction even though it is a purchase-side bill.
            CheckBill(db, shopId, param, EnumUpInOrOut.Out);
            RaldalinUpOrderBase up = new RaldalinUpOrderBase();
            SetProcessUpOrder(db, shopId, param, up, EnumUpOrderType.BuyOrderReturn, EnumUpInOrOut.Out); //处理上传订单表数据
            string erpBillNo = "";
            try
            {
                erpBillNo = AddBuyBackBill(db, shopId, param,up);
            }
            catch (WMSException ex)
            {
                SetExUpOrder(db, param, up, erpBillNo, ex, EnumUpInOrOut.Out); //处理异常上传订单表数据
                throw new WMSException(ex.ErrorCode, ex.Message, ex.ErpBillCode);
            }
            catch (Exception ex)
            {
                throw new WMSException(-2, ex.Message);
            }
            up.ErpOrderNo = erpBillNo;
            up.ThirdOrderNo = param.WMSBillNo;
            up.CallBackOrderNo = param.WMSBillNo;
            up.CallBackErpNewOrderNo = erpBillNo;
            up.IsSync = 8;
            UpdateUpOrder(db, up, (int)EnumUpInOrOut.Out);//添加成功，更新响应信息
            return erpBillNo;
        }

        /// <summary>
        /// 新增收款单
        /// </summary>
        public String AddPaymentBill(IDataBase db, int shopId, ParamPayBill param)
        {
            // Payments skip CheckBill and validate inline. Only a total that is empty or equal to
            // zero after conversion is rejected, so a negative total passes this check.
            if (param.total.IsNullOrEmpty() || param.total.ToDecimalIfNull() == decimal.Zero)
            {
                throw new WMSException(-2, "请传入有效的实收金额");
            }
            if (param.userNo.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请传入用户编号");
            }
            if (param.empNo.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请传入职员编号");
            }
            // The duplicate lookup always uses In for payments. A match is reported as
            // StopCallBack with the existing bill code before any upload record is built, so
            // nothing is written for that case.
            var wmsBillItemExit = IsExitByWMSNumber(db, param.WMSBillNo, shopId, (int)EnumUpInOrOut.In);
            if (!wmsBillItemExit.IsNullOrWhiteSpace())
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + wmsBillItemExit, wmsBillItemExit);
            }
            // Unlike SetProcessUpOrder, no in-progress state, ERP number or UpdateUpOrder call
            // happens before the override runs.
            RaldalinUpOrderBase up = new RaldalinUpOrderBase();
            up.ShopId = shopId;
            up.BillCreateTime = DateTime.Now;
            up.Message = "";
            up.ErpOrderType = ((int)EnumUpOrderType.PaymentBill).ToString();
            up.ErpOrderTypeName = EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.PaymentBill);
            string erpBillNo = "";
            try
            {
                // Overload resolution selects the virtual four-argument AddPaymentBill, which an
                // ERP version overrides; the base version throws -3.
                erpBillNo = AddPaymentBill(db, shopId, param, up);
            }
            catch (WMSException mex)
            {
                // Only StopCallBack failures reach the upload record, with state 9 and the
                // existing bill linked. Other WMSException codes are rethrown without any record.
                if (mex.ErrorCode == StopCallBack)
                {
                    up.Message = mex.Message;
                    up.IsSync = 9;
                    up.ErpOrderNo = mex.ErpBillCode;
                    up.ThirdOrderNo = param.WMSBillNo;
                    up.CallBackOrderNo = param.WMSBillNo;
                    up.CallBackErpNewOrderNo = mex.ErpBillCode;
                    UpdateUpOrder(db, up, (int)EnumUpInOrOut.In);
                }
                throw new WMSException(mex.ErrorCode, mex.Message, mex.ErpBillCode);
            }
            catch (Exception ex)
            {
                throw new WMSException(-2, ex.Message);
            }
            // Success is recorded the same way as for stock bills: WMS number and new ERP number
            // are linked, and the state becomes 8.
            up.ErpOrderNo = erpBillNo;
            up.ThirdOrderNo = param.WMSBillNo;
            up.CallBackOrderNo = param.WMSBillNo;
            up.CallBackErpNewOrderNo = erpBillNo;
            up.IsSync = 8;
            UpdateUpOrder(db, up, (int)EnumUpInOrOut.In);//添加成功，更新响应信息
            return erpBillNo;
        }
        /// <summary>
        /// 请求参数验证：基础资料及参数验证
        /// </summary>
        private void CheckBill(IDataBase db, int shopId, ParamAddCallBack param, EnumUpInOrOut inOrOut)
        {
            // Header fields are checked in the order WMSBillNo, storageNo, empNo, userNo, and only
            // the first missing one is reported.
            if (param.WMSBillNo.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请传入WMS单号");
            }
            if (param.storageNo.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请传入仓库编号");
            }
            if (param.empNo.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请传入职员编号");
            }
            if (param.userNo.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请传入用户编号");
            }

            // An empty detail list passes this loop. Every line needs a SKU, a positive qty and
            // assQty, both unit names and a unit rate. Example: qty 5 with assQty 0 fails with the
            // quantity message naming that SKU.
            foreach (var itemDetail in param.detail)
            {
                if (itemDetail.skuNo.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "请传入商品编号");
                }
                if (itemDetail.qty.ToDecimalIfNull() <= decimal.Zero || itemDetail.assQty.ToDecimalIfNull() <= decimal.Zero)
                {
                    throw new WMSException(-2, "商品:" + itemDetail.skuNo + "，请传入数量");
                }
                if (itemDetail.unit.IsNullOrEmpty() || itemDetail.assUnit.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "商品:" + itemDetail.skuNo + "，请传入单位");
                }
                if (itemDetail.unitRate.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "商品:" + itemDetail.skuNo + "，请传入单位比率");
                }
            }
            // The duplicate lookup runs last, only after all field checks pass, and uses the
            // direction given by the caller. A hit throws StopCallBack carrying the existing ERP
            // bill code.
            var wmsBillItemExit = IsExitByWMSNumber(db, param.WMSBillNo, shopId, (int)inOrOut);
            if (!wmsBillItemExit.IsNullOrWhiteSpace())
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + wmsBillItemExit, wmsBillItemExit);
            }
        }
        #endregion

        #region 各版本实现的回写方法
        // 版本未实现的单据回写与新增：按单据类型错误处理，与回写分支的默认情况一致
        public virtual string BuyOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string SaleOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string OtherInOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BuyWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string ReceiveOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string TLDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string WGRKDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string StypeTransferInCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string EntrustOutBackBill(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BeEntrustInBill(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string CombinationProductSaleReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BuyNoticeOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string SaleReturnNoticeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BorrowOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string LoanOutInOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string WWJGDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string SaleOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string SaleWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BuyOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string OtherOutOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string GiveOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string LLDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string StypeTransferOutCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string EntrustOutBill(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BeEntrustInBackBill(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string CombinationProductSaleOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string CombinationProductSaleCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string SaleOrderNoticeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BuyReturnNoticeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string LoanOutOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BorrowOutOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        /// <summary>
        /// These variants take an extra numeric orderType besides the upload record and callback
        /// parameters; the base versions still throw -3.
        /// </summary>
        public virtual string TransferOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string DisAndAssOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string SaleGoodsExchangeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string DisAndAssNoticeOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string ProudctMoveWareHouseNoticeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BuyGoodsExchangeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        /// <summary>
        /// Override points for AddSaleBack, AddSale, AddSaleOrder, AddBuy and AddBuyBack. Each
        /// receives the upload record already filled by SetProcessUpOrder and must return the new
        /// ERP bill number.
        /// </summary>
        public virtual string AddSalesReturnCallBack(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string AddSaleBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string AddSaleOrderBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string AddBuyBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string AddBuyBackBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string AddOtherInBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string AddOtherOutBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string LossReportCallBack(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string ReportOverflowCallBack(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string AddPaymentBill(IDataBase db, int shopId, ParamPayBill param, RaldalinUpOrderBase raldalinUpOrder)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        /// <summary>
        /// 单据类型对应的ERP单据类型编号
        /// </summary>
        public abstract string GetErpBillType(EnumUpOrderType upOrderType);
        /// <summary>
        /// 获取回写对应的ERP单据；没有时返回null
        /// </summary>
        public virtual DataSet GetOrderInfo(IDataBase db, ParamCallBack param, out string vchType)
        {
            // The ERP bill type found is returned through vchType alongside the DataSet.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 回写单据备注
        /// </summary>
        public virtual string UpdateBillRemark(IDataBase db, int shopID, ParamCallBack param, DataSet dataSet, int orderType, EnumUpOrderType upOderType)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按ERP单号获取ERP单据；没有时返回null
        /// </summary>
        public virtual DataSet GetErpBillInfo(IDataBase db, string erpBillBumber, EnumUpOrderType upOderType, out string billType)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 填充新单据的表头(indexTable)与明细(detailTable)
        /// </summary>
        public virtual void SetAddData(IDataBase db, AddDataParam addDataParam, DataSet addDataSet)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 回写单据的明细记录
        /// </summary>
        public virtual List<RaldalinUpOrderItem> GetUpOrderItem(IDataBase db, int shopId, DataSet erpDataSet, AddDataParam addDataParam)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 保存回写生成的ERP单据
        /// </summary>
        public virtual void AddErpBill(IDataBase db, AddDataParam addDataParam, DataSet addDataSet, DataSet erpData)
        {
            // By default, saving a callback bill ignores erpData and goes straight to
            // AddNewErpBill. That method throws -3 unless overridden, so a version needs to
            // override one of the two.
            AddNewErpBill(db, addDataParam, addDataSet);
        }
        /// <summary>
        /// 添加新单据
        /// </summary>
        public virtual void AddNewErpBill(IDataBase db, AddDataParam addDataParam, DataSet addDataSet)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        /// <summary>
        /// 修改ERP单据状态
        /// </summary>
        public virtual bool SetOrderStatus(IDataBase db, string billNo, string erpOrderType, Dictionary<string, string> customerFields, string strRemark, int summaryOrComment)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 出库单仓储管理状态回写
        /// </summary>
        public virtual bool OutSetErpWarehouseManagementStatus(IDataBase db, int shopId, RaldalinConfig cfg, BillStatusParam param, int inOrOut, string erpOrderType)
        {
            // inOrOut arrives as an int here, in contrast to the enum used by the Add* entry
            // points.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 入库单仓储管理状态回写
        /// </summary>
        public virtual string InSetErpWarehouseManagementStatus(IDataBase db, int shopID, ParamCallBack param)
        {
            // Inbound status callback returns a string, while the outbound form above returns
            // bool; the base throws -3.
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BuyOrderCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // Shorter callback overloads without an upload record parameter; base versions throw
            // -3.
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BuyOrderReturnCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string BuyWarehouseCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string SaleOrderCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string SaleOrderReturnCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        public virtual string SaleWarehouseCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        /// <summary>
        /// 新增盘点单
        /// </summary>
        public virtual string AddInventoryBill(IDataBase db, int shopID, ParamInventoryBill param, RaldalinConfig cfg)
        {
            // Inventory bills take the RaldalinConfig directly, not through a callback parameter
            // object.
            throw new WMSException(-3, "单据类型编号错误");
        }
        /// <summary>
        /// 按单据日期与类型生成ERP单号
        /// </summary>
        public virtual string GetBillNumber(IDataBase db, int shopID, string billDate, int billType)
        {
            // This form takes a bill date and numeric bill type; SetProcessUpOrder calls a
            // three-argument GetBillNumber with the WMS number instead.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 进货单明细行
        /// </summary>
        public virtual void SetTbType_Buy(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail, DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            // Fills one detail row of a purchase bill from a callback detail, the product
            // relation, its unit table and batch list; the base throws -3.
            throw new WMSException(-3, "单据类型编号错误");
        }
        /// <summary>
        /// 进货退货单明细行
        /// </summary>
        public virtual void SetTbType_BuyBack(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail, DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            throw new WMSException(-3, "单据类型编号错误");
        }
        /// <summary>
        /// 单据类型编号对应的ERP表头表、明细表与关联列；未列出的类型各项为空
        /// </summary>
        public virtual ErpTableInfo GetErpTableNameInfo(string upOrderCode)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按回传明细的单位名称与单位比率找商品的单位行：先名称加比率，再只比率，再只名称；找不到时报错
        /// </summary>
        public virtual DataRow GetUnit(string ptypeid, DataTable unitTable, List<ParamCallBackDetail> listBackDetail)
        {
            // The row filter is built by concatenating ptypeid. A null unitTable gives null
            // through ?. and is handled the same as no matching rows.
            DataRow[] units = unitTable?.Select("ptypeid = '" + ptypeid + "'");
            if (units == null || units.Length == 0)
            {
                throw new WMSException(-2, "未找到商品[" + listBackDetail[0].skuName + "]相关单位信息！");
            }
            // The body returns or throws on its first pass, so only the first detail decides the
            // unit. Null comes back only when listBackDetail is empty and units were found.
            foreach (var item in listBackDetail)
            {
                // Rates are compared as decimals, with 0 as the ToDecimalIfNull fallback. Example:
                // rows (bottle, 1) and (box, 12) with assUnit box and unitRate 12 match here. With
                // unitRate 24, neither this test nor the rate-only test matches, and the name-only
                // test returns (box, 12).
                DataRow unitRow = units.FirstOrDefault(p => p["UnitName"].ToString() == item.assUnit && p["UnitRate"].ToDecimalIfNull(0) == item.unitRate.ToDecimalIfNull(0));
                // A row found but with a null UnitName counts as no match, so the next, looser
                // test runs.
                if (unitRow == null || unitRow["UnitName"].IsNull())
                {
                    unitRow = units.FirstOrDefault(p => p["UnitRate"].ToDecimalIfNull(0) == item.unitRate.ToDecimalIfNull(0));
                }
                if (unitRow == null || unitRow["UnitName"].IsNull())
                {
                    unitRow = units.FirstOrDefault(p => p["UnitName"].ToString() == item.assUnit);
                }
                if (unitRow == null || unitRow["UnitName"].IsNull())
                {
                    // Reached only when no test found a row with a UnitName. The message names the
                    // SKU and the unit that was asked for.
                    throw new WMSException(-2, "未找到商品[" + item.skuName + "]相关单位[" + item.assUnit + "]！");
                }
                return unitRow;
            }
            return null;
        }
        #endregion
    }
}
