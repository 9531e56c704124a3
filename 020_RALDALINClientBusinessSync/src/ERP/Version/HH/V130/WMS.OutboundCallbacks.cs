/*
 * Turns WMS outbound callbacks into ERP bills: sales, purchase returns, other outbound, loss
 * reports, material requisitions and transfers. The Add* methods and LossReportCallBack do the
 * work themselves. Each resolves an ERP bill number and refuses one that already exists, then
 * loads ERP config and inserts a header plus detail lines in chunks of 50 inside one transaction.
 * The other *CallBack methods hand creation to helpers such as AddErpOtherOutOrder inside a
 * transaction. On success every method may post the bill with Order.BackToPass, after the commit
 * and outside the transaction. Failures surface as WMSException, and the StopCallBack code carries
 * the ERP number when a bill already exists or was kept but not posted.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWMS
    {
        #region 销售出库单

        /// <summary>
        /// 添加销售单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string AddSaleBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // The ERP number supplied by the caller is used when present; only when it is empty is
            // one obtained from GetBillNumber, using the WMS number.
            string billNumber = param.ERPBillNo;
            if (billNumber.IsNullOrEmpty())
                billNumber = GetBillNumber(db, shopId, param.WMSBillNo);

            // Duplicate guard: if a bill with this number and type already has a row, the method
            // stops with StopCallBack and returns the existing number instead of inserting a
            // second bill. It runs before any transaction is opened.
            DataSet ds = GetOrderInfo(db, billNumber, SalenVchtype);
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + billNumber, billNumber);

            // ERP settings are resolved from shop, storage, employee and user and stored on param.
            // AddInfo and AddDetail receive param, and the gathering date below reads its BTypeId,
            // so this lookup must come first.
            ParamConfig ppc = new ParamConfig();
            ppc.shopId = shopId;
            ppc.storageNo = param.storageNo;
            ppc.empNo = param.empNo;
            ppc.userNo = param.userNo;
            param.raldalinConfigErp = GetErpConfig(db, ppc, param.RaldalinConfig);
            try
            {
                //按单据类型配置判断是否配置账期                
                string GatheringDate = HHOrderIndexHelper.GetGatheringDate(db, param.raldalinConfigErp.BTypeId, param.billDate);

                // The gathering date is computed before BeginTransaction; from here on any failure
                // rolls back the header and details together.
                db.BeginTransaction();
                // AddInfo inserts the header and returns its id, with -1 meaning failure; every
                // detail chunk is written against this id.
                int orderId = AddInfo(db, param, billNumber, SalenVchtype, GatheringDate);
                if (orderId == -1)
                    throw new WMSException(-2, "添加销售单信息失败！");

                string msg = "";
                // More than 50 lines are inserted in chunks of 50. For 120 lines, skip 0 takes 50
                // and the loop continues since 50<120; skip 50 takes 50 and it continues since
                // 100<120; skip 100 takes 20 and it stops since 150<120 is false. Exactly 50 lines
                // take the single-call branch.
                int detail_Count = param.detail.Count;
                if (detail_Count > 50)
                {
                    int pageIndex = 1;
                    int pageSize = 50;
                    var detailList = param.detail;
                    do
                    {
                        var tempList = detailList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                        if (tempList == null || tempList.Any() == false)
                        {
                            break;
                        }
                        else
                        {
                            // param.detail is overwritten with the current chunk because AddDetail
                            // reads the lines from param; after the loop it still holds only the
                            // last chunk, not the full list.
                            param.detail = tempList;
                            // A non-blank message from AddDetail counts as failure, and throwing
                            // lets the catch roll back the chunks already inserted.
                            msg = AddDetail(db, orderId, shopId, param, SalenVchtype);
                            if (!string.IsNullOrWhiteSpace(msg))
                            {                               
                                throw new WMSException(-2, msg);//抛出异常后不再添加之后的明细，返回Fail
                            }
                            pageIndex++;
                        }
                    } while ((pageIndex - 1) * pageSize < detail_Count);
                }
                else
                {
                    msg = AddDetail(db, orderId, shopId, param, SalenVchtype);
                }
                // This covers the single-call branch; in the chunked branch msg is already blank
                // here because any failure has thrown.
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    throw new WMSException(-2, msg);
                }

                // The commit comes before posting, so a posting failure below cannot undo the
                // inserted bill.
                db.CommitTransaction();
            }
            catch (WMSException wmsEx)
            {
                // Both catch branches roll back the header and any inserted chunks before
                // rethrowing the error to the caller.
                db.RollbackTransaction();
                throw wmsEx;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }

            // Posting happens only when isDraft equals "2". A not-found message from posting maps
            // to code -1 with a request to push again. Any other posting error maps to
            // StopCallBack with the bill number, because the bill is already committed.
            try
            {
                //过账
                if (param.isDraft == "2")
                    new Order().BackToPass(db, billNumber, SalenVchtype, param.RaldalinConfig.NotVerifyCode);
            }
            catch (WMSException wmsEx)
            {
                if (wmsEx.Message.Contains("未找到单据"))
                    throw new WMSException(-1, "过账时未找到单据，请重新推送。");
                else
                    throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + wmsEx.Message, billNumber);//已处理单据，过账失败
            }
            // The WMS and ERP numbers are recorded on the up-order object only after insert and
            // posting have both succeeded.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = billNumber;
            return billNumber;
        }

        #endregion

        #region 采购退货出库单

        /// <summary>
        /// 记录采购退货回写
        /// </summary>
        /// <returns></returns>
        public override string BuyOrderReturnCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // Both numbers are required here because the WMS number drives the duplicate lookup
            // and the ERP number is the bill that gets posted.
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
                throw new WMSException(-2, "请传入单号信息");

            //记录过账采购退货单回调            
            RaldalinUpOrderBase model = CallBackGetRaldalinUpOrder(shopID, param, EnumUpOrderType.BuyOrderRetunDelivery, EnumUpOrderStatus.HandInSuccess);

            // A duplicate found by WMS number is written to the up-order record through
            // UpdateUpOrder, then raised as StopCallBack with the existing ERP number. The model
            // comes from CallBackGetRaldalinUpOrder with a success status.
            string erp_newOrderNo = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 2);
            if (!erp_newOrderNo.IsNullOrWhiteSpace())
            {
                model.Message = "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erp_newOrderNo;
                UpdateUpOrder(db, model, 2);
                throw new WMSException(StopCallBack, model.Message, erp_newOrderNo);
            }
            try
            {
                // AddErpBuyOrderReturn creates the return bill inside this transaction and reports
                // failure by returning false, which becomes code -2.
                db.BeginTransaction();
                if (!AddErpBuyOrderReturn(db, param, model, shopID))
                {
                    throw new WMSException(-2, "生成采购退货单错误");
                }

                db.CommitTransaction();
            }
            catch (WMSException wmsEx)
            {
                // StopCallBack raised inside the helper is treated as done. The transaction is
                // committed, not rolled back, and the model gets both numbers and IsSync 1. Other
                // WMS errors roll back and store a failure message. In both cases the record is
                // saved and the error is raised again with the same code.
                if (wmsEx.ErrorCode == StopCallBack)
                {
                    db.CommitTransaction();
                    model.CallBackOrderNo = param.WMSBillNo;
                    model.CallBackErpNewOrderNo = param.ERPBillNo;
                    model.IsSync = 1;
                    model.Message = wmsEx.Message;
                }
                else
                {
                    db.RollbackTransaction();
                    model.Message = "单据回调失败。" + wmsEx.Message;
                }

                UpdateUpOrder(db, model, 2);
                throw new WMSException(wmsEx.ErrorCode, model.Message);
            }
            catch (Exception)
            {
                // Non-WMS exceptions roll back and are rethrown unchanged, without updating the
                // up-order record.
                db.RollbackTransaction();
                throw;
            }

            // The numbers are set before posting, so the record saved after a posting failure
            // already links both bills.
            model.CallBackOrderNo = param.WMSBillNo;
            model.CallBackErpNewOrderNo = param.ERPBillNo;
            // Posting is decided by IsBackToPass with bill type 6, not by isDraft alone. A posting
            // failure is saved on the record and raised as StopCallBack with the ERP number, since
            // the return bill is already committed.
            try
            {
                //过账
                if (IsBackToPass(db, param.isDraft, shopID, 6, 2))
                    new Order().BackToPass(db, param.ERPBillNo, 6, param.RaldalinConfig.NotVerifyCode);
            }
            catch (WMSException wmsEx)
            {
                string message = "已处理单据,但过账失败。" + wmsEx.Message;
                model.Message = message;
                UpdateUpOrder(db, model, 2);
                throw new WMSException(StopCallBack, message, param.ERPBillNo);//已处理单据，过账失败
            }
            // IsSync becomes 1 and is saved only when creation and any posting both succeeded.
            model.IsSync = 1;
            UpdateUpOrder(db, model, 2);
            return param.ERPBillNo;
        }

        /// <summary>
        /// 采购退货回写
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder">中间表</param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string BuyOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // This overload takes an up-order the caller already holds. It has no argument check
            // or duplicate lookup and never calls UpdateUpOrder; it only sets fields on
            // raldalinUpOrder.
            try
            {
                db.BeginTransaction();
                if (!AddErpBuyOrderReturn(db, param, raldalinUpOrder, shopID))
                {
                    throw new WMSException(-2, "生成采购退货单错误");
                }

                db.CommitTransaction();
            }
            catch (WMSException wmsEx)
            {
                // StopCallBack commits whatever the helper wrote and marks the up-order synced.
                // Other WMS errors roll back and are raised again with their code and message.
                if (wmsEx.ErrorCode == StopCallBack)
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.IsSync = 1;
                    throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                }
                else
                {
                    db.RollbackTransaction();
                    throw new WMSException(wmsEx.ErrorCode, wmsEx.Message);
                }
            }
            catch (Exception ex)
            {
                // Any other exception rolls back and is wrapped as code -2, keeping only its
                // message.
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }

            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            // Posting uses the same test as the other overload, but a failure is only raised as
            // StopCallBack and not saved anywhere.
            try
            {
                //过账
                if (IsBackToPass(db, param.isDraft, shopID, 6, 2))
                    new Order().BackToPass(db, param.ERPBillNo, 6, param.RaldalinConfig.NotVerifyCode);
            }
            catch (WMSException wmsEx)
            {
                string message = "已处理单据,但过账失败。" + wmsEx.Message;
                throw new WMSException(StopCallBack, message, param.ERPBillNo);//已处理单据，过账失败
            }
            return param.ERPBillNo;
        }

        #endregion

        #region 采购退货入库单

        /// <summary>
        /// 添加采购退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string AddBuyBackBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            string billNumber = param.ERPBillNo;
            if (billNumber.IsNullOrEmpty())
                billNumber = GetBillNumber(db, shopId, param.WMSBillNo);

            // Bill type 6 is used for this lookup and for the insert and posting below, so the
            // check matches what this method writes.
            DataSet ds = GetOrderInfo(db, billNumber, 6);
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + billNumber, billNumber);

            ParamConfig ppc = new ParamConfig();
            ppc.shopId = shopId;
            ppc.storageNo = param.storageNo;
            ppc.empNo = param.empNo;
            ppc.userNo = param.userNo;
            param.raldalinConfigErp = GetErpConfig(db, ppc, param.RaldalinConfig);
            try
            {
                db.BeginTransaction();
                // The header receives today's date as yyyy-MM-dd in the argument where AddSaleBill
                // passes the gathering date, so no gathering-date lookup happens here.
                int orderId = AddInfo(db, param, billNumber, 6, DateTime.Now.ToString("yyyy-MM-dd"));
                if (orderId == -1)
                    throw new WMSException(-2, "添加采购退货单信息失败！");

                int detail_Count = param.detail.Count;
                // Chunking works as in AddSaleBill, but each branch checks its own message. With
                // 51 lines the loop runs twice, 50 then 1.
                if (detail_Count > 50)
                {
                    int pageIndex = 1;
                    int pageSize = 50;
                    var detailList = param.detail;
                    do
                    {
                        var tempList = detailList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                        if (tempList == null || tempList.Any() == false)
                        {
                            break;
                        }
                        else
                        {
                            param.detail = tempList;
                            string msg = AddDetail(db, orderId, shopId, param, 6);
                            if (!string.IsNullOrWhiteSpace(msg))
                            {
                                throw new WMSException(-2, msg);
                            }
                            pageIndex++;
                        }
                    } while ((pageIndex - 1) * pageSize < detail_Count);
                }
                else
                {
                    string msg = AddDetail(db, orderId, shopId, param, 6);
                    if (!string.IsNullOrWhiteSpace(msg))
                    {
                        throw new WMSException(-2, msg);
                    }
                }

                db.CommitTransaction();
            }
            catch (WMSException wmsEx)
            {
                db.RollbackTransaction();
                throw wmsEx;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }

            // Same posting rule and error mapping as the sales bill, with type 6: isDraft "2"
            // posts, not-found maps to -1, and other errors map to StopCallBack.
            try
            {
                //过账
                if (param.isDraft == "2")
                    new Order().BackToPass(db, billNumber, 6, param.RaldalinConfig.NotVerifyCode);
            }
            catch (WMSException wmsEx)
            {
                if (wmsEx.Message.Contains("未找到单据"))
                    throw new WMSException(-1, "过账时未找到单据，请重新推送。");
                else
                    throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + wmsEx.Message, billNumber);//已处理单据，过账失败
            }

            // The callback numbers are written only after insert and posting have both succeeded.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = billNumber;
            return billNumber;
        }
        #endregion

        #region 创建其它出库单 

        /// <summary>
        /// 其它出库单回写
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string OtherOutOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // AddErpOtherOutOrder creates the bill inside this transaction; a false result becomes
            // code -1.
            try
            {
                db.BeginTransaction();
                if (!AddErpOtherOutOrder(db, param, raldalinUpOrder, shopID))
                {
                    throw new WMSException(-1, "生成其他出库单错误");
                }
                db.CommitTransaction();
            }
            catch (WMSException wmsEx)
            {
                // StopCallBack commits the helper's writes, copies both numbers and the message
                // onto the up-order, marks it synced and raises it again with the ERP number.
                if (wmsEx.ErrorCode == StopCallBack)
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = wmsEx.Message;
                    raldalinUpOrder.IsSync = 1;
                    throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                }
                else
                {
                    db.RollbackTransaction();
                    throw new WMSException(wmsEx.ErrorCode, wmsEx.Message);
                }
            }
            catch (Exception ex)
            {
                // Non-WMS exceptions roll back and are wrapped as code -2.
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }

            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            // Whether to post is decided by IsBackToPass with OtherOutOrderVchtype. A posting
            // failure becomes StopCallBack because the bill is committed.
            try
            {
                //过账
                if (IsBackToPass(db, param.isDraft, shopID, OtherOutOrderVchtype, 2))
                    new Order().BackToPass(db, param.ERPBillNo, OtherOutOrderVchtype, param.RaldalinConfig.NotVerifyCode);
            }
            catch (WMSException wmsEx)
            {
                string message = "已处理单据,但过账失败。" + wmsEx.Message;
                throw new WMSException(StopCallBack, message, param.ERPBillNo);//已处理单据，过账失败
            }
            return param.ERPBillNo;
        }
        #endregion

        #region 报损回写

        /// <summary>
        /// 报损，生成手工单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string LossReportCallBack(IDataBase db, int shopID, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            string billNumber = param.ERPBillNo;
            if (billNumber.IsNullOrEmpty())
                billNumber = GetBillNumber(db, shopID, param.WMSBillNo);

            // Type 9 is used for this duplicate lookup and for the header, details and posting
            // below.
            DataSet ds = GetOrderInfo(db, billNumber, 9);
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + billNumber, billNumber);

            // userNo is not set on this config request, unlike the other Add methods; only shop,
            // storage and employee are passed.
            ParamConfig ppc = new ParamConfig();
            ppc.shopId = shopID;
            ppc.storageNo = param.storageNo;
            ppc.empNo = param.empNo;
            param.raldalinConfigErp = GetErpConfig(db, ppc, param.RaldalinConfig);

            #region 获取储存的产品历史成本价
            List<RaldalinProductRelations> productRelationList;
            Dictionary<string, decimal> productCostPriceDic;
            // Cost prices are loaded once, before the transaction, into a relation list and a
            // string-keyed price dictionary. Every AddReportDetail call reuses them, so all chunks
            // see the same prices.
            GetProductCostPrice(db, shopID, param, out productRelationList, out productCostPriceDic);
            #endregion

            try
            {
                db.BeginTransaction();
                // AddReportInfo inserts the header with type 9 instead of AddInfo and takes no
                // gathering date.
                int orderId = AddReportInfo(db, param, billNumber, 9);//报损
                if (orderId == -1)
                    throw new WMSException(-2, "添加报损单信息失败！");

                string msg = "";
                int detail_Count = param.detail.Count;
                if (detail_Count > 50)
                {
                    int pageIndex = 1;
                    int pageSize = 50;
                    var detailList = param.detail;
                    do
                    {
                        var tempList = detailList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                        if (tempList == null || tempList.Any() == false)
                        {
                            break;
                        }
                        else
                        {
                            param.detail = tempList;
                            msg = AddReportDetail(db, orderId, shopID, param, 9, productRelationList, productCostPriceDic);
                            if (!string.IsNullOrWhiteSpace(msg))
                            {
                                // Here a failing chunk breaks out of the loop, and the shared
                                // check below throws. The result is the same as elsewhere: no
                                // further chunks and a rollback.
                                break;
                            }
                            pageIndex++;
                        }
                    } while ((pageIndex - 1) * pageSize < detail_Count);
                }
                else
                {
                    msg = AddReportDetail(db, orderId, shopID, param, 9, productRelationList, productCostPriceDic);
                }
                // This single test covers both the chunked and the single-call branch.
                if (!string.IsNullOrEmpty(msg))
                {
                    throw new WMSException(-2, msg);//抛出异常后不再添加之后的明细，返回Fail
                }
                db.CommitTransaction();
            }
            catch (WMSException wmsEx)
            {
                db.RollbackTransaction();
                throw wmsEx;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }

            // Posting follows the same isDraft "2" rule and error mapping as the other Add
            // methods.
            try
            {
                //过账
                if (param.isDraft == "2")
                    new Order().BackToPass(db, billNumber, 9, param.RaldalinConfig.NotVerifyCode);
            }
            catch (WMSException wmsEx)
            {
                if (wmsEx.Message.Contains("未找到单据"))
                    throw new WMSException(-1, "过账时未找到单据，请重新推送。");
                else
                    throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + wmsEx.Message, billNumber);//已处理单据，过账失败
            }
            // The number is returned without writing the callback numbers onto raldalinUpOrder.
            return billNumber;
        }
        #endregion

        #region 领料单
        /// <summary>
        /// 领料单回写
        /// </summary>
        /// <returns></returns>
        public override string LLDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // AddLLD creates the requisition bill inside this transaction; a false result becomes
            // code -1.
            try
            {
                db.BeginTransaction();
                if (!AddLLD(db, param, raldalinUpOrder, shopID))
                {
                    throw new WMSException(-1, "生成领料单错误");
                }
                db.CommitTransaction();
            }
            catch (WMSException wmsEx)
            {
                // StopCallBack commits, copies both numbers and the message onto the up-order, and
                // marks it synced; other WMS errors roll back and are raised again.
                if (wmsEx.ErrorCode == StopCallBack)
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = wmsEx.Message;
                    raldalinUpOrder.IsSync = 1;
                    throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                }
                else
                {
                    db.RollbackTransaction();
                    throw new WMSException(wmsEx.ErrorCode, wmsEx.Message);
                }
            }
            catch (Exception ex)
            {
                // Any other exception rolls back and is wrapped as code -2 with its message.
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }

            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            // Posting is decided by IsBackToPass with LLDBillType. A posting failure becomes
            // StopCallBack with the ERP number, since the bill is committed.
            try
            {
                //过账
                if (IsBackToPass(db, param.isDraft, shopID, LLDBillType, 2))
                    new Order().BackToPass(db, param.ERPBillNo, LLDBillType, param.RaldalinConfig.NotVerifyCode);
            }
            catch (WMSException wmsEx)
            {
                string message = "已处理单据,但过账失败。" + wmsEx.Message;
                throw new WMSException(StopCallBack, message, param.ERPBillNo);//已处理单据，过账失败
            }
            return param.ERPBillNo;
        }
        #endregion

        #region 添加其它出库单(窗口销售退货到门店)

        /// <summary>
        /// 生成其他出库单       
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string AddOtherOutBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            string billNumber = param.ERPBillNo;//退货的单据号，数据库中销售单据号
            if (billNumber.IsNullOrEmpty())
                billNumber = GetBillNumber(db, shopId, param.WMSBillNo);

            // The lookup uses OtherOutOrderVchtype, the same type used for the header, details and
            // posting, so a resend finds the bill this method wrote.
            DataSet ds = GetOrderInfo(db, billNumber, OtherOutOrderVchtype);
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + billNumber, billNumber);

            ParamConfig ppc = new ParamConfig();
            ppc.shopId = shopId;
            ppc.storageNo = param.storageNo;
            ppc.empNo = param.empNo;
            ppc.userNo = param.userNo;
            param.raldalinConfigErp = GetErpConfig(db, ppc, param.RaldalinConfig);
            try
            {
                //按单据类型配置判断是否配置账期                
                string GatheringDate = HHOrderIndexHelper.GetGatheringDate(db, param.raldalinConfigErp.BTypeId, param.billDate);

                // The gathering date, derived from the config's BTypeId and the bill date, is
                // computed before the transaction and stored in the header by AddInfo.
                db.BeginTransaction();
                int orderId = AddInfo(db, param, billNumber, OtherOutOrderVchtype, GatheringDate);
                if (orderId == -1)
                    throw new WMSException(-2, "添加其他出库单失败！");

                // Same chunking of 50 as the other Add methods. Each AddDetail failure throws at
                // once, so the catch rolls back every chunk.
                int detail_Count = param.detail.Count;
                if (detail_Count > 50)
                {
                    int pageIndex = 1;
                    int pageSize = 50;
                    var detailList = param.detail;
                    do
                    {
                        var tempList = detailList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                        if (tempList == null || tempList.Any() == false)
                        {
                            break;
                        }
                        else
                        {
                            param.detail = tempList;
                            string msg = AddDetail(db, orderId, shopId, param, OtherOutOrderVchtype);
                            if (!string.IsNullOrWhiteSpace(msg))
                            {
                                throw new WMSException(-2, msg);
                            }
                            pageIndex++;
                        }
                    } while ((pageIndex - 1) * pageSize < detail_Count);
                }
                else
                {
                    string msg = AddDetail(db, orderId, shopId, param, OtherOutOrderVchtype);
                    if (!string.IsNullOrWhiteSpace(msg))
                    {
                        throw new WMSException(-2, msg);
                    }
                }
                // The commit comes before posting, so a posting failure leaves this bill in place.
                db.CommitTransaction();
            }
            catch (WMSException wmsEx)
            {
                db.RollbackTransaction();
                throw wmsEx;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }

            // Posting only when isDraft equals "2". Not-found maps to -1; any other posting error
            // maps to StopCallBack with the bill number.
            try
            {
                //过账
                if (param.isDraft == "2")
                    new Order().BackToPass(db, billNumber, OtherOutOrderVchtype, param.RaldalinConfig.NotVerifyCode);
            }
            catch (WMSException wmsEx)
            {
                if (wmsEx.Message.Contains("未找到单据"))
                    throw new WMSException(-1, "过账时未找到单据，请重新推送。");
                else
                    throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + wmsEx.Message, billNumber);
            }

            // The callback numbers are recorded only on full success.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = billNumber;
            return billNumber;
        }
        #endregion

        #region 调拨单回写

        /// <summary>
        /// 调拨单回写
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <param name="orderType">1:仓库调门店 2：门店调仓库</param>
        /// <returns></returns>
        public override string TransferOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            // orderId starts at 0 and is filled by AddTransferOrder through its out parameter. It
            // is read only after the transaction has committed.
            int orderId = 0;
            try
            {
                db.BeginTransaction();
                // orderType is passed to AddTransferOrder and again to both posting checks. Per
                // the parameter doc, 1 means warehouse to store and 2 means store to warehouse.
                if (!AddTransferOrder(db, param, raldalinUpOrder, shopID, orderType, out orderId))
                {
                    throw new WMSException(-1, "生成调拨单错误");
                }
                db.CommitTransaction();
            }
            catch (WMSException wmsEx)
            {
                // StopCallBack keeps the helper's writes by committing, fills the up-order and
                // marks it synced; other WMS errors roll back.
                if (wmsEx.ErrorCode == StopCallBack)
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = wmsEx.Message;
                    raldalinUpOrder.IsSync = 1;
                    throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                }
                else
                {
                    db.RollbackTransaction();
                    throw new WMSException(wmsEx.ErrorCode, wmsEx.Message);
                }
            }
            catch (Exception ex)
            {
                // Non-WMS exceptions roll back and are wrapped as code -2.
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }
            // Both numbers are set before posting, so they are on the up-order whether or not
            // posting succeeds.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                // Posting needs two checks. IsBackToPass receives orderId where other methods pass
                // a bill type, and orderType as its last argument. CheckTransferOrderToPass runs
                // only when that returns true. orderId also goes to BackToPass in the bill-type
                // argument.
                bool isAutoPass = IsBackToPass(db, param.isDraft, shopID, orderId, orderType);
                if (isAutoPass)
                {
                    isAutoPass = CheckTransferOrderToPass(db, shopID, param.ERPBillNo, orderId.ToString(), orderType);
                }
                //过账
                if (isAutoPass)
                    new Order().BackToPass(db, param.ERPBillNo, orderId, param.RaldalinConfig.NotVerifyCode);
            }
            catch (WMSException wmsEx)
            {
                // A posting failure becomes StopCallBack with the ERP number, because the transfer
                // bill is already committed.
                string message = "已处理单据,但过账失败。" + wmsEx.Message;
                throw new WMSException(StopCallBack, message, param.ERPBillNo);//已处理单据，过账失败
            }
            return param.ERPBillNo;
        }
        #endregion
    }
}
