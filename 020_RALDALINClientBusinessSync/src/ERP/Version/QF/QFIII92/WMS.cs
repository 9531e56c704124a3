/*
 * Records warehouse (WMS) callback results in a QF accounting database as bills. A bill is made in
 * one of two ways: copied from an existing ERP order or draft bill, or built only from the
 * callback lines mapped to ERP products. Each public entry point does the same steps inside one
 * database transaction: it resolves configuration, inserts a header through Gp_InsertBillIndex,
 * inserts one detail row per callback line through a type-specific procedure, then rewrites the
 * header totals. Posting through Gp_Auditing runs only after the commit, so a posting failure
 * leaves a saved bill and is reported with the StopCallBack code and the bill number. Values reach
 * SQL through the IDataBase parameter list, filled by AddInParam just before each ExecProc or
 * query.
 */
using System;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    /// <summary>
    /// The vchtype constants below are the BillType codes written into new headers and used to
    /// filter source headers. They also choose the source tables in GetOrderInfo, the batch lookup
    /// mode in GetGoodsBatchInfo and the validity branch in CheckOverValid. Changing one value
    /// changes all of these at once.
    /// </summary>
    public class WMS : IWMS
    {
        #region 参数

        /// <summary>
        /// 采购订单
        /// </summary>
        public const int BuyOrderVchtype = 301;

        /// <summary>
        /// 采购入库
        /// </summary>
        public const int BuyVchtype = 34;

        /// <summary>
        /// 采购退货
        /// </summary>
        public const int BuyReturnVchtype = 6;

        /// <summary>
        /// 销售出库
        /// </summary>
        public const int SalenVchtype = 11;

        /// <summary>
        /// 销售订单
        /// </summary>
        public const int SaleVchtype = 300;

        /// <summary>
        /// 销售退单
        /// </summary>
        public const int SaleReturnVchtype = 45;

        /// <summary>
        /// 其他入库
        /// </summary>
        public const int OtherInOrderVchtype = 91;

        /// <summary>
        /// 其他出库
        /// </summary>
        public const int OtherOutOrderVchtype = 92;

        /// <summary>
        /// 内部要货单
        /// </summary>
        public const int TransferOrderBilltype = 17;

        /// <summary>
        /// Second transfer bill type. GetOrderInfo reads transfer headers by code with no type
        /// filter, so a header of this type is reached through TransferOrderBilltype. AddOrderIndex
        /// and the overriding GetOrderInfo handle it the same way as TransferOrderBilltype.
        /// </summary>
        public const int TransferOrderBilltype2 = 21;
        #endregion

        /// <summary>
        /// The field is static, so every WMS instance in the process shares it. BuyOrderCallBack
        /// holds it from bill-number generation through insert and posting, so two buy-order
        /// callbacks in one process never interleave those steps.
        /// </summary>
        private static object _lockBuyOrder = new object();
        /// <summary>
        /// Static and shared like _lockBuyOrder, but used only by SaleOrderCallBack. Buy-order and
        /// sale-order callbacks therefore do not block each other.
        /// </summary>
        private static object _lockSaleOrder = new object();

        public override string IsErpVchType()
        {
            return "1";
        }

        #region 入库
        /// <summary>
        /// 添加采购入库回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string BuyOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            lock (_lockBuyOrder)
            {
                #region 参数初始化
                // The new bill number is derived from the WMS bill number by GetBillNumber inside
                // the lock. AddErpBuyOrder then rejects it if a purchase receipt with that code
                // already exists, so a repeated callback ends in a StopCallBack error and no
                // second bill is made.
                string resBillNo = GetBillNumber(db, shopID, param.WMSBillNo);

                // ERec is filled by AddErpBuyOrder from the source order header. It is then passed
                // to BackToPass as the auditor of the posting.
                int ERec = 0;

                int billIndex = 0;
                #endregion

                #region 采购订单生成入库单
                try
                {
                    // The header insert, every detail insert, the payment and link moves and the
                    // total update all run in this one transaction. Any exception thrown below
                    // rolls all of them back together.
                    db.BeginTransaction();

                    billIndex = AddErpBuyOrder(db, param, raldalinUpOrder, resBillNo, shopID, out ERec);
                    // A zero or negative value means no header id came back. It is turned into an
                    // exception so that the catch blocks roll back.
                    if (billIndex <= 0)
                    {
                        throw new WMSException(-1, "生成采购单错误");
                    }

                    db.CommitTransaction();
                }
                catch (WMSException ex)
                {
                    db.RollbackTransaction();
                    // After rollback, WMSException codes such as StopCallBack from the duplicate
                    // check are rethrown with their own code and message. The caller still sees
                    // StopCallBack when the bill was already imported.
                    throw new WMSException(ex.ErrorCode, ex.Message);
                }
                catch (Exception ex)
                {
                    db.RollbackTransaction();
                    // Any other failure, for example a database error inside a procedure call,
                    // becomes code -2 with the original message appended.
                    throw new WMSException(-2, "单据回调失败。" + ex.Message);
                }
                #endregion

                #region 过账
                // The callback object gets both numbers only after the commit. Even if posting
                // below fails, they name a bill that was really saved.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = resBillNo;
                try
                {
                    // IsBackToPass decides from the draft flag, the purchase order type and
                    // direction 1 whether to post. The posting itself names BuyVchtype, because
                    // the bill just inserted by AddErpBuyOrder is a purchase receipt.
                    if (IsBackToPass(db, param.isDraft, shopID, BuyOrderVchtype, 1))
                    {
                        BackToPass(db, resBillNo, billIndex, ERec, BuyVchtype);
                    }
                }
                catch (WMSException ex)
                {
                    // The bill is already committed at this point. The message names it, and the
                    // exception carries resBillNo with StopCallBack, the same code used for a
                    // duplicate import.
                    var msg = "已生成单据:" + resBillNo + ",但过账失败。" + ex.Message;
                    throw new WMSException(StopCallBack, msg, resBillNo);
                }
                #endregion

                return resBillNo;
            }
        }


        /// <summary>
        /// 添加入库单回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string BuyWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // This path takes no lock and generates no number. AddErpBuy inserts a new receipt
            // under the same code as the existing draft named by param.ERPBillNo, so that ERP
            // number is also the value returned.
            int ERec = 0;
            int billIndex = 0;

            try
            {
                db.BeginTransaction();

                // AddErpBuy refuses a receipt that is already posted. After the insert it also
                // moves payment rows and links from the draft's BillID to the new one.
                billIndex = AddErpBuy(db, param, raldalinUpOrder, shopID, out ERec);
                if (billIndex <= 0)
                {
                    throw new WMSException(-2, "生成采购单错误");
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                // On this path a WMSException message gets the same failure prefix as the generic
                // catch. The order callbacks pass such messages through unchanged.
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            // The callback numbers are set after the commit and before posting. A posting failure
            // below therefore still leaves them on the callback object.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                // Both the posting check and the posting use BuyVchtype with direction 1. A
                // failure is reported with StopCallBack and the existing ERP number.
                if (IsBackToPass(db, param.isDraft, shopID, BuyVchtype, 1))
                {
                    BackToPass(db, param.ERPBillNo, billIndex, ERec, BuyVchtype);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }

        /// <summary>
        /// 添加销售退单回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string SaleOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // This completes an existing draft sales return named by param.ERPBillNo. The header
            // and lines are copied into a new bill under the same code, and no number is
            // generated.
            int ERec = 0;
            int billIndex = 0;

            try
            {
                db.BeginTransaction();

                // AddErpSaleOrderReturnOrder runs the sales-return validity check and relinks the
                // old bill, all inside the transaction opened just above.
                billIndex = AddErpSaleOrderReturnOrder(db, param, raldalinUpOrder, shopID, out ERec);
                if (billIndex <= 0)
                {
                    throw new WMSException(-2, "修改单据失败");
                }

                db.CommitTransaction();


            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                // Direction 1 is the inbound value; TransferOrderCallBack's parameter uses 1 for
                // inbound and 2 for outbound. The sales return type is passed both to the check
                // and to the posting.
                if (IsBackToPass(db, param.isDraft, shopID, SaleReturnVchtype, 1))
                {
                    BackToPass(db, param.ERPBillNo, billIndex, ERec, SaleReturnVchtype);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }


        /// <summary>
        /// 添加其他入库回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string OtherInOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // AddOtherOrder is shared with OtherOutOrderCallBack and only the vchtype argument
            // differs. That argument decides the source query, whether validity is checked and
            // whether the batch comes from the callback or from stock.
            int ERec = 0;
            int billIndex = 0;

            try
            {
                db.BeginTransaction();

                billIndex = AddOtherOrder(db, param, raldalinUpOrder, shopID, OtherInOrderVchtype, out ERec);
                if (billIndex <= 0)
                {
                    throw new WMSException(-2, "修改单据失败");
                }

                db.CommitTransaction();


            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                // OtherInOrderVchtype with direction 1 decides posting. The bill keeps the ERP
                // number it already had.
                if (IsBackToPass(db, param.isDraft, shopID, OtherInOrderVchtype, 1))
                {
                    BackToPass(db, param.ERPBillNo, billIndex, ERec, OtherInOrderVchtype);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message, param.ERPBillNo);
            }
            catch (Exception ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }

        #endregion

        #region 出库
        /// <summary>
        /// 添加销售出库回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string SaleOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            lock (_lockSaleOrder)
            {
                #region 参数初始化
                int ERec = 0;
                int billIndex = 0;

                // The number is generated inside the sale lock, just as in BuyOrderCallBack.
                // AddErpSalesOrder then rejects it when a sales out bill with that code exists.
                string resBillNo = GetBillNumber(db, shopID, param.WMSBillNo);
                #endregion
                

                #region 生成出库单
                try
                {
                    db.BeginTransaction();

                    // The sales order named by param.ERPBillNo is copied into a new sales out bill
                    // coded resBillNo. Its lines are replaced by the callback lines.
                    billIndex = AddErpSalesOrder(db, param, raldalinUpOrder, resBillNo, shopID, out ERec);
                    if (billIndex <= 0)
                    {
                        throw new WMSException(-1, "生成销售单错误");
                    }
                    db.CommitTransaction();
                }
                catch (WMSException ex)
                {
                    db.RollbackTransaction();
                    throw new WMSException(ex.ErrorCode, ex.Message);
                }
                catch (Exception ex)
                {
                    db.RollbackTransaction();
                    throw new WMSException(-2, "单据回调失败。" + ex.Message);
                }
                #endregion

                #region 过账
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = resBillNo;
                try
                {
                    // Posting is decided with the sales order type and direction 2 (outbound). It
                    // is then carried out with SalenVchtype, the type of the bill just created.
                    if (IsBackToPass(db, param.isDraft, shopID, SaleVchtype, 2))
                    {
                        Order order = new Order();
                        BackToPass(db, resBillNo, billIndex, ERec, SalenVchtype);
                    }
                }
                catch (WMSException ex)
                {
                    var msg = "已生成单据:" + resBillNo + ",但过账失败。" + ex.Message;
                    throw new WMSException(StopCallBack, msg, param.ERPBillNo);
                }
                #endregion

                // The returned number is the generated one, not the sales order's ERP number.
                return resBillNo;
            }
        }



        /// <summary>
        /// 添加出库单回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string SaleWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // This completes an existing draft sales out bill under its own ERP number. No lock is
            // taken because no number is generated.
            int ERec = 0;
            int billIndex = 0;

            try
            {
                db.BeginTransaction();

                // AddErpSale rejects a posted bill with StopCallBack. It runs no validity check,
                // because the sales out type does not enable sysdata in GetOrderInfo.
                billIndex = AddErpSale(db, param, raldalinUpOrder, shopID, out ERec);
                if (billIndex <= 0)
                {
                    throw new WMSException(-2, "生成销售单错误");
                }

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
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                // Both the check and the posting use the sales out type with direction 2.
                if (IsBackToPass(db, param.isDraft, shopID, SalenVchtype, 2))
                {
                    BackToPass(db, param.ERPBillNo, billIndex, ERec, SalenVchtype);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }

        #region 采购退红单入库
        /// <summary>
        /// 添加采购退红单入库回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string BuyOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // The existing draft purchase return under param.ERPBillNo is rebuilt from the
            // callback lines. No lock is taken and the ERP number is kept.
            int ERec = 0;
            int billIndex = 0;

            try
            {
                db.BeginTransaction();

                billIndex = AddErpBuyOrderReturn(db, param, raldalinUpOrder, shopID, out ERec);
                if (billIndex <= 0)
                {
                    throw new WMSException(-2, "生成采购退货单错误");
                }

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
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                // Direction 2 treats the purchase return as an outbound movement in the posting
                // check.
                if (IsBackToPass(db, param.isDraft, shopID, BuyReturnVchtype, 2))
                {
                    BackToPass(db, param.ERPBillNo, billIndex, ERec, BuyReturnVchtype);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }
        #endregion

        #region 其他出库
        /// <summary>
        /// 其他出库回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string OtherOutOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // This shares AddOtherOrder with the other-in callback. With the other-out type,
            // GetOrderInfo loads no sysdata and each line's batch is looked up from stock.
            int ERec = 0;
            int billIndex = 0;

            try
            {
                db.BeginTransaction();

                billIndex = AddOtherOrder(db, param, raldalinUpOrder, shopID, OtherOutOrderVchtype, out ERec);
                if (billIndex <= 0)
                {
                    throw new WMSException(-2, "修改单据失败");
                }

                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                // The other-out type with direction 2 decides posting. Failures after the commit
                // surface as StopCallBack with the ERP number.
                if (IsBackToPass(db, param.isDraft, shopID, OtherOutOrderVchtype, 2))
                {
                    BackToPass(db, param.ERPBillNo, billIndex, ERec, OtherOutOrderVchtype);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }
        #endregion

        /// <summary>
        /// 添加调拨单回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="orderType">1入库 2出库</param>
        /// <returns></returns>
        public override string TransferOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            // The transfer callback reports the actual bill type through vchtype. The caller
            // passes orderType, 1 for inbound and 2 for outbound, and it decides which warehouse
            // side the WMS warehouse replaces.
            int ERec = 0;
            int billIndex = 0;
            int vchtype = 0;

            try
            {
                db.BeginTransaction();

                // AddTransferOrder fills vchtype from the source header's BillType. The value is
                // therefore known only after this call and is one of the two transfer types.
                billIndex = AddTransferOrder(db, param, raldalinUpOrder, shopID, orderType, out vchtype, out ERec);
                if (billIndex <= 0)
                {
                    throw new WMSException(-1, "生成销售单错误");
                }

                db.CommitTransaction();


            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                // IsBackToPass receives the header's own type and the caller's direction. Only
                // when it agrees is CheckTransferOrderToPass asked as well.
                bool flag = IsBackToPass(db, param.isDraft, shopID, vchtype, orderType);
                if (flag)
                {
                    // 过账前判断要货单是否已审核
                    flag = CheckTransferOrderToPass(db, shopID, param.ERPBillNo, vchtype.ToString(), orderType);
                }

                // Posting happens only when both checks pass. If either is false, the bill stays
                // unposted and the ERP number is still returned as success.
                if (flag)
                {
                    Order order = new Order();
                    BackToPass(db, param.ERPBillNo, billIndex, ERec, vchtype);
                }
            }
            catch (WMSException ex)
            {
                var msg = "已生成单据:" + param.ERPBillNo + ",但过账失败。" + ex.Message;
                throw new WMSException(StopCallBack, msg, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }

        #endregion

        /// <summary>
        /// 添加采购订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="erpNumber"></param>
        public virtual int AddErpBuyOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, string erpNumber, int shopId, out int ERec)
        {
            #region 单据检验
            //检查单据是否已导入
            DataSet dataSet = GetOrderInfo(db, erpNumber, BuyVchtype);
            // The header table comes first in GetOrderInfo's result. A header row for erpNumber as
            // a purchase receipt means this WMS bill was already imported, and the error carries
            // that number with StopCallBack.
            if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            }

            //生成
            dataSet = GetOrderInfo(db, param.ERPBillNo, BuyOrderVchtype);
            // The purchase order must return at least the header and detail tables. The
            // custom-field table comes third, and the sysdata table, added for order types, comes
            // fourth.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到采购订单相关信息！");
            }
            DataTable indexTable = dataSet.Tables[0];
            // A returned header table with no rows means the order code does not exist under the
            // purchase order type.
            if (indexTable == null || indexTable.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到采购订单明细相关信息！");
            }

            DataTable detailTable = dataSet.Tables[1];

            //检验有效期的天数
            if (dataSet.Tables.Count > 3)
            {
                // Tables[3] exists only when GetOrderInfo appended the sysdata query. The check
                // uses BuyVchtype because the lines will land on a receipt, and only that type's
                // branch in CheckOverValid acts for purchases.
                DataTable sysdata = dataSet.Tables[3];
                CheckOverValid(sysdata, param.detail, detailTable, BuyVchtype);
            }

            //获取
            raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();

            // Configuration is resolved from the order's warehouse KRec together with the
            // callback's storage number. The result is stored on param, and AddOrderIndex reads
            // its warehouse for the new header.
            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.erpBillKtypeId = indexTable.Rows[0]["KRec"].ToString();
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            #endregion

            #region 添加CallBack  

            // BillIndex添加数据
            int billIndex = AddOrderIndex(db, indexTable, param, erpNumber, BuyVchtype, shopId);
            // AddOrderIndex returns the procedure's value directly. Anything below 1 is treated as
            // a failed header insert and rolls back.
            if (billIndex <= 0)
            {
                throw new WMSException(-2, "添加采购主表失败");
            }

            // BillDetail添加数据
            string result = AddOrderBuyDetail(db, indexTable, detailTable, param, billIndex, BuyVchtype, shopId);
            // The detail helpers report failure by returning a message instead of throwing. A
            // non-empty string is turned into an exception so that the caller's transaction rolls
            // back.
            if (!string.IsNullOrEmpty(result))
            {
                throw new WMSException(-2, result);
            }

            // ERec is taken from the source order header, so the order's employee becomes the
            // posting auditor.
            ERec = indexTable.Rows[0]["ERec"].ToInt32IfNull(0);

            #endregion

            return billIndex;
        }
        /// <summary>
        /// Rebuilds an existing draft purchase receipt from the callback. A new header and lines
        /// are inserted under the same code, then DeleteBillUpdate moves payment rows and links
        /// from the old BillID to the new one. Returns the new BillID and outputs the source
        /// header's ERec.
        /// </summary>
        public virtual int AddErpBuy(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, out int ERec)
        {
            #region 单据检验
            DataSet ds = GetOrderInfo(db, param.ERPBillNo, BuyVchtype);
            // The purchase receipt is read by its own code and type. Header and detail tables are
            // both required.
            if (ds == null || ds.Tables == null || ds.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到采购单相关信息！");
            }
            DataTable indexTable = ds.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到采购单明细相关信息！");
            }
            // A draft value that prints as "False" marks a posted receipt. Such a receipt is
            // refused with StopCallBack instead of being rebuilt.
            if (indexTable.Rows[0]["draft"].ToString() == "False")
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }

            DataTable detailTable = ds.Tables[1];

            //检验有效期的天数
            if (ds.Tables.Count > 3)
            {
                DataTable sysdata = ds.Tables[3];
                // Receipts enable the sysdata query in GetOrderInfo, so the purchase validity
                // flags apply to the callback's expiry dates here.
                CheckOverValid(sysdata, param.detail, detailTable, BuyVchtype);
            }

            // 获取原单据信息
            raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.erpBillKtypeId = indexTable.Rows[0]["KRec"].ToString();
            // The resolved configuration overwrites any earlier value on param. The detail and
            // header helpers called next read it from there.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
            #endregion

            #region 添加CallBack  

            // BillIndex添加数据
            int billIndex = AddOrderIndex(db, indexTable, param, param.ERPBillNo, BuyVchtype, shopId);
            // Header ids below 1 fail the call before any line is written.
            if (billIndex <= 0)
            {
                throw new WMSException(-2, "添加采购主表失败");
            }

            // BillDetail添加数据
            string result = AddOrderBuyDetail(db, indexTable, detailTable, param, billIndex, BuyVchtype, shopId);
            if (!string.IsNullOrEmpty(result))
            {
                throw new WMSException(-2, result);
            }

            // ERec comes from the old draft header. DeleteBillUpdate, run just after, uses that
            // header's BillID as the old id and the new header's id as the new one.
            ERec = indexTable.Rows[0]["ERec"].ToInt32IfNull(0);

            // BillUpdate数据从旧单据添加到新单据
            DeleteBillUpdate(db, indexTable.Rows[0]["BillID"].ToInt32IfNull(0), billIndex, BuyVchtype);

            #endregion

            return billIndex;
        }
        /// <summary> 
        /// 添加销售退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        public virtual int AddErpSaleOrderReturnOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, out int ERec)
        {
            #region 单据检验
            // Mirrors AddErpBuy for a draft sales return: the same draft test, the same copy and
            // relink steps. The validity check uses the sales-return branch of CheckOverValid, and
            // the lines go through AddOrderSaleDetail.
            DataSet ds = GetOrderInfo(db, param.ERPBillNo, SaleReturnVchtype);
            if (ds == null || ds.Tables == null || ds.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到销售退货单相关信息！");
            }
            DataTable indexTable = ds.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到销售退货单明细相关信息！");
            }
            // A posted sales return is refused with StopCallBack, which the callback rethrows with
            // the same code.
            if (indexTable.Rows[0]["draft"].ToString() == "False")
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }

            DataTable detailTable = ds.Tables[1];

            //检验有效期的天数
            if (ds.Tables.Count > 3)
            {
                DataTable sysdata = ds.Tables[3];
                // The sales-return flags in sysdata decide whether expired or near-expiry batches
                // may come back in.
                CheckOverValid(sysdata, param.detail, detailTable, SaleReturnVchtype);
            }

            // 获取原单据信息
            raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.erpBillKtypeId = indexTable.Rows[0]["KRec"].ToString();
            // The warehouse comes from the return header's KRec, combined with the callback's
            // storage number.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
            #endregion

            #region 添加CallBack  

            // BillIndex添加数据
            int billIndex = AddOrderIndex(db, indexTable, param, param.ERPBillNo, SaleReturnVchtype, shopId);
            if (billIndex <= 0)
            {
                throw new WMSException(-2, "添加销售退货单主表失败");
            }

            // BillDetail添加数据
            string result = AddOrderSaleDetail(db, indexTable, detailTable, param, billIndex, SaleReturnVchtype, shopId);
            // Any line error message, such as an unknown SKU or a missing batch, aborts the insert
            // through the caller's rollback.
            if (!string.IsNullOrEmpty(result))
            {
                throw new WMSException(-2, result);
            }

            // ERec is read from the return header and later used as the posting auditor.
            ERec = indexTable.Rows[0]["ERec"].ToInt32IfNull(0);

            // BillUpdate数据从旧单据添加到新单据
            DeleteBillUpdate(db, indexTable.Rows[0]["BillID"].ToInt32IfNull(0), billIndex, SaleReturnVchtype);

            #endregion

            return billIndex;
        }
        /// <summary>
        /// 添加销售出库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="erpNumber"></param>
        public virtual int AddErpSalesOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, string erpNumber, int shopId, out int ERec)
        {
            #region 单据检验
            //检查单据是否已导入
            DataSet dataSet = GetOrderInfo(db, erpNumber, SalenVchtype);
            // An existing sales out bill with the new number means the WMS bill was already
            // imported. The error carries that number.
            if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            }

            //生成
            dataSet = GetOrderInfo(db, param.ERPBillNo, SaleVchtype);
            // The sales order must have header and detail tables. Only the header table's row
            // count is tested afterwards.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到销售订单相关信息！");
            }
            DataTable indexTable = dataSet.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到销售订单明细相关信息！");
            }

            // 获取原单据信息
            raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();
            // No validity check runs here, so the sysdata table that the order query appends is
            // not read.
            DataTable detailTable = dataSet.Tables[1];

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.erpBillKtypeId = indexTable.Rows[0]["KRec"].ToString();
            // The resolved configuration, with the order's warehouse as a hint, goes onto param
            // for the header insert.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            #endregion

            #region 添加CallBack  

            // BillIndex添加数据
            int billIndex = AddOrderIndex(db, indexTable, param, erpNumber, SalenVchtype, shopId);
            // The new header is coded with the generated number, and AddOrderIndex links it to the
            // sales order through OrderId.
            if (billIndex <= 0)
            {
                throw new WMSException(-2, "添加销售单主表失败");
            }

            // BillDetail添加数据
            string result = AddOrderSaleDetail(db, indexTable, detailTable, param, billIndex, SalenVchtype, shopId);
            if (!string.IsNullOrEmpty(result))
            {
                throw new WMSException(-2, result);
            }

            // The sales order's employee becomes the auditor passed to BackToPass.
            ERec = indexTable.Rows[0]["ERec"].ToInt32IfNull(0);

            #endregion

            return billIndex;
        }
        /// <summary>
        /// Rebuilds an existing draft sales out bill from the callback under the same code. It then
        /// moves payment rows and links from the old BillID to the new one. Returns the new BillID
        /// and outputs the old header's ERec.
        /// </summary>
        public virtual int AddErpSale(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, out int ERec)
        {
            #region 单据检验
            DataSet ds = GetOrderInfo(db, param.ERPBillNo, SalenVchtype);
            if (ds == null || ds.Tables == null || ds.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到销售单相关信息！");
            }
            DataTable indexTable = ds.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到销售单明细相关信息！");
            }
            // A posted sales out bill is refused with StopCallBack.
            if (indexTable.Rows[0]["draft"].ToString() == "False")
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }

            DataTable detailTable = ds.Tables[1];

            // 获取原单据信息
            raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.erpBillKtypeId = indexTable.Rows[0]["KRec"].ToString();
            // Configuration is resolved from the bill's own warehouse and the callback storage
            // number.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            #endregion

            #region 添加CallBack  

            // BillIndex添加数据
            int billIndex = AddOrderIndex(db, indexTable, param, param.ERPBillNo, SalenVchtype, shopId);
            if (billIndex <= 0)
            {
                throw new WMSException(-2, "添加销售单主表失败");
            }

            // BillDetail添加数据
            string result = AddOrderSaleDetail(db, indexTable, detailTable, param, billIndex, SalenVchtype, shopId);
            if (!string.IsNullOrEmpty(result))
            {
                throw new WMSException(-2, result);
            }

            // The same ERec and relink steps as AddErpBuy follow, here with SalenVchtype.
            ERec = indexTable.Rows[0]["ERec"].ToInt32IfNull(0);

            // BillUpdate数据从旧单据添加到新单据
            DeleteBillUpdate(db, indexTable.Rows[0]["BillID"].ToInt32IfNull(0), billIndex, SalenVchtype);

            #endregion
            return billIndex;
        }

        /// <summary>
        /// 采购退红单入库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="shopId"></param>
        /// <param name="ERec"></param>
        /// <returns></returns>
        public virtual int AddErpBuyOrderReturn(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, out int ERec)
        {
            #region 单据检验
            // This handles the purchase return type. Its lines use the purchase detail path, and
            // batches are looked up from stock with QueryType 2.
            DataSet ds = GetOrderInfo(db, param.ERPBillNo, BuyReturnVchtype);
            if (ds == null || ds.Tables == null || ds.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到采购退货单相关信息！");
            }
            DataTable indexTable = ds.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到采购退货单明细相关信息！");
            }
            // A posted purchase return is refused with StopCallBack.
            if (indexTable.Rows[0]["draft"].ToString() == "False")
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }

            DataTable detailTable = ds.Tables[1];

            // 获取原单据信息
            raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.erpBillKtypeId = indexTable.Rows[0]["KRec"].ToString();
            // No validity check runs, because GetOrderInfo adds no sysdata for this type.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            #endregion

            #region 添加CallBack  

            // BillIndex添加数据
            int billIndex = AddOrderIndex(db, indexTable, param, param.ERPBillNo, BuyReturnVchtype, shopId);
            if (billIndex <= 0)
            {
                throw new WMSException(-2, "添加采购退货单主表失败");
            }

            // BillDetail添加数据
            string result = AddOrderBuyDetail(db, indexTable, detailTable, param, billIndex, BuyReturnVchtype, shopId);
            if (!string.IsNullOrEmpty(result))
            {
                throw new WMSException(-2, result);
            }

            ERec = indexTable.Rows[0]["ERec"].ToInt32IfNull(0);

            // BillUpdate数据从旧单据添加到新单据
            db.AddInParam("OldBillID", indexTable.Rows[0]["BillID"]);
            // The link procedure is called directly here. Unlike DeleteBillUpdate, no BillPayInfo
            // rows are moved to the new BillID for purchase returns.
            db.AddInParam("NewBillID", billIndex);
            db.AddInParam("BillType", BuyReturnVchtype);
            db.ExecProc("gp_DeleteBillUpdateLink");

            #endregion

            return billIndex;
        }

        /// <summary>
        /// 其他单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="shopId"></param>
        /// <param name="vchtype"></param>
        /// <param name="ERec"></param>
        /// <returns></returns>
        public virtual int AddOtherOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, int vchtype, out int ERec)
        {
            #region 单据检验
            // vchtype selects both the source views and the batch lookup mode. With
            // OtherInOrderVchtype the sysdata table is present and batches come from the callback;
            // with OtherOutOrderVchtype no sysdata is loaded and batches are looked up from stock.
            DataSet ds = GetOrderInfo(db, param.ERPBillNo, vchtype);
            if (ds == null || ds.Tables == null || ds.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到单据相关信息！");
            }
            DataTable indexTable = ds.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到单据明细相关信息！");
            }
            // A posted bill of either other type is refused with StopCallBack.
            if (indexTable.Rows[0]["draft"].ToString() == "False")
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }

            DataTable detailTable = ds.Tables[1];

            //检验有效期的天数
            if (ds.Tables.Count > 3)
            {
                DataTable sysdata = ds.Tables[3];
                // For the other-in type the check runs, but CheckOverValid acts only on the
                // purchase and sales-return types, so no line is rejected by it here.
                CheckOverValid(sysdata, param.detail, detailTable, vchtype);
            }

            // 获取原单据信息
            raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.erpBillKtypeId = indexTable.Rows[0]["KRec"].ToString();
            // The source header's warehouse is combined with the callback storage number. The
            // result goes onto param for AddOrderIndex.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            #endregion

            #region 添加CallBack  

            // BillIndex添加数据
            int billIndex = AddOrderIndex(db, indexTable, param, param.ERPBillNo, vchtype, shopId);
            if (billIndex <= 0)
            {
                throw new WMSException(-2, "添加单据主表失败");
            }

            // BillDetail添加数据
            string result = AddOtherOrderDetail(db, indexTable, detailTable, param, billIndex, vchtype, shopId);
            if (!string.IsNullOrEmpty(result))
            {
                throw new WMSException(-2, result);
            }

            ERec = indexTable.Rows[0]["ERec"].ToInt32IfNull(0);


            // BillUpdate数据从旧单据添加到新单据
            DeleteBillUpdate(db, indexTable.Rows[0]["BillID"].ToInt32IfNull(0), billIndex, vchtype);

            #endregion

            return billIndex;
        }

        /// <summary>
        /// Moves every BillPayInfo row of the old bill to the new one by rewriting BillID. Both ids
        /// are integers formatted straight into the SQL text.
        /// </summary>
        private static void updatePayInfo(IDataBase db, int oldBillId, int newBillId)
        {
            db.ExecSQL($"update BillPayInfo set BillID={newBillId} where BillID={oldBillId}");
        }

        /// <summary>
        /// 其他单据明细处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexTable"></param>
        /// <param name="detailTable"></param>
        /// <param name="param"></param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual string AddOtherOrderDetail(IDataBase db, DataTable indexTable, DataTable detailTable, ParamCallBack param, int indexId, int vchType, int shopId)
        {
            // An empty callback line list is reported as a message, not an exception. The caller
            // turns any message into a rollback.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            // The source bill must have lines, because every callback line is matched against them
            // by SKU.
            if (detailTable == null || detailTable.Rows.Count < 1)
            {
                return "未找到单据明细";
            }
            #region 处理订单数据
            //订单数量
            List<ParamCallBackDetail> detailList = param.detail;

            DataRow row = null;

            #region 获取单位信息


            // Collects the PRec of the source lines so that unit rows for all of them are fetched
            // in one call.
            List<string> ids = new List<string>();
            foreach (DataRow item in detailTable.Select())
            {
                if (!ids.Contains(item["PRec"]))
                {
                    ids.Add(item["PRec"].ToString());
                }
            }

            //获取商品单位
            DataTable tmpDtUnit = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ids.ToJoinSqlString());
            // With no unit rows at all, no line can pass GetUnit, so the method stops before
            // writing anything.
            if (tmpDtUnit == null || tmpDtUnit.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }
            #endregion 单位

            #region 写入单据明细
            // raldalin only holds the current line's warehouse id. config is created once and
            // overwritten for each line that needs a fresh warehouse lookup.
            RaldalinStorageRelations raldalin = new RaldalinStorageRelations();
            ParamConfig config = new ParamConfig();
            config.shopId = shopId;
            IStock stock = SyncFactory.GetStock(shopId.ToString());
            // Both totals are summed in the loop and written to the header after the last line.
            // The quantity is in assist units (MQty), and the money includes tax (TaxedMoney).
            decimal indexTotal = 0;
            decimal totalQty = 0;
            DataRow[] rows = null;
            // New lines are numbered from 1 in callback order, independent of the source bill's
            // ord values.
            int ord = 1;
            foreach (ParamCallBackDetail backDetail in detailList)
            {
                rows = null;
                if (!backDetail.erpdetailId.IsNullOrWhiteSpace())
                {
                    // A line that carries erpdetailId is first matched on source ord plus SKU. If
                    // nothing matches, or no ord was given, every source line with that SKU is
                    // taken. Example: erpdetailId "3" with SKU A finds the source line with ord 3
                    // when it is SKU A, otherwise all SKU A lines.
                    rows = detailTable.Select("ord='" + backDetail.erpdetailId + "' and PUserCode='" + backDetail.skuNo + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    rows = detailTable.Select("PUserCode='" + backDetail.skuNo + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    return "明细中找不到商品编号:" + backDetail.skuNo;
                }
                // GetUnit picks the unit row from the callback's assist unit and rate. Among the
                // matched source lines, the one whose SaleUnitName equals that unit name is
                // preferred; otherwise the first is used.
                DataRow unitRow = GetUnit(rows[0]["PRec"].ToString(), tmpDtUnit, new List<ParamCallBackDetail>() { backDetail });
                row = rows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (row == null)
                {
                    row = rows[0];
                }
                
                // A line without its own storage number inherits the callback's. The value is
                // written back onto the callback detail object.
                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
                raldalin.ERPType = row["KRec"].ToString();

                // The warehouse is looked up again when the line's storage differs from the
                // callback's storage or from the source line's warehouse code. Otherwise the
                // source line's KRec is kept. When the lookup has no KtypeInfo, the warehouse
                // becomes null.
                if (backDetail.storageNo != param.storageNo || backDetail.storageNo != row["KUserCode"].ToString())
                {
                    config.shopId = shopId;
                    config.storageNo = backDetail.storageNo;
                    config.erpBillKtypeId = row["KRec"].ToString();
                    RaldalinConfigErp raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
                    raldalin.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }
                
                //转成主单位
                QFOrderTaxHelper helper = QFOrderTaxHelper.GetBackTaxHelper(backDetail, row, unitRow);

                //查找批次信息
                GoodsBatchQuery goodsBatch = GetGoodsBatchInfo(db, stock, row, param.orderTypeCode, vchType, backDetail);
               

                // An empty JobNumber means no usable batch. For other-in lines it means the
                // callback sent no batch number; for other-out lines it means the stock lookup
                // found none.
                if (goodsBatch == null || goodsBatch.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + backDetail.skuNo + " 批号信息错误";
                }

                //批处理模式 sql语句参数
                db.AddInParam("BillID", indexId);
                // Each line's parameters are added in full and consumed by the ExecProc call that
                // follows. The procedure's return code is read right after.
                db.AddInParam("ord", ord);
                ord++;
                db.AddInParam("PRec", row["PRec"]);
                db.AddInParam("KRec", raldalin.ERPType);
                db.AddInParam("GRec", 0);
                db.AddInParam("Qty", helper.qty);
                db.AddInParam("AssQty", helper.MQty);
                totalQty += helper.MQty;
                db.AddInParam("price", helper.Price);
                db.AddInParam("AssPrice", helper.MPrice);
                db.AddInParam("Total", helper.Money);
                indexTotal += helper.TaxedMoney;

                db.AddInParam("JobNumber", goodsBatch.JobNumber);
                db.AddInParam("OutFactoryDate", goodsBatch.OutFactoryDate.IsNullOrWhiteSpace() ? null : goodsBatch.OutFactoryDate);
                db.AddInParam("ValidityPeriod", goodsBatch.UsefulEndDate.IsNullOrWhiteSpace() ? null : goodsBatch.UsefulEndDate);
                db.AddInParam("comment", OrderImportUtil.SubOrderCommentLength(backDetail.remark, 255));
                // Cost comes from the batch when its price is positive, otherwise from the line
                // price. For other-in lines the batch price is always 0, so the line price is
                // used.
                db.AddInParam("CostPrice", goodsBatch.price <= 0 ? helper.Price : goodsBatch.price);
                db.AddInParam("Eligible", "");
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                // The provider falls back to the source header's BRec when the batch carries no
                // order id.
                db.AddInParam("ProviderId", goodsBatch.GoodsOrderID.ToInt32IfNull(0) == 0 ? indexTable.Rows[0]["BRec"].ToInt32IfNull(0) : goodsBatch.GoodsOrderID.ToInt32IfNull(0));
                db.AddInParam("ptypeSource", 0);
                //唯一序列号
                string sc = goodsBatch.GoodsBatchID.IsNullOrEmpty() ? Guid.NewGuid().ToString() : goodsBatch.GoodsBatchID;
                // A batch without its own id gets a fresh GUID, so every such line gets a distinct
                // stock id.
                db.AddInParam("StockUniqueId", sc);
                #region 三期存储过程新增参数
                db.AddInParam("JobCode", goodsBatch.JobCode.IsNullOrWhiteSpace() ? "" : goodsBatch.JobCode);
                db.AddInParam("StopUse", helper.RetailPrice);
                db.AddInParam("GermJobnumber", goodsBatch.GermJobNumber.IsNullOrWhiteSpace() ? "" : goodsBatch.GermJobNumber);
                db.AddInParam("CheckReportNo", goodsBatch.CheckReportNo.IsNullOrWhiteSpace() ? "" : goodsBatch.CheckReportNo);
                db.AddInParam("RetailPrice", helper.RetailPrice);
                db.AddInParam("PromotionID", 0);
                db.AddInParam("PromotionBillCode", "");
                db.AddInParam("PromotionComment", "");
                db.AddInParam("PromotionBillID", 0);
                db.AddInParam("SNTEXT","");
                db.AddInParam("GJobID","0");
                #endregion
                db.AddReturnParam();
                db.ExecProc("GP_InsertStockBill");
                // A negative return code stops the loop. Lines already inserted remain only until
                // the caller rolls back.
                if (db.GetReturnValue<int>() < 0)
                {
                    return "导入单据明细失败【" + backDetail.skuName + "】";
                }
            }

            // The header totals are written by one UPDATE after all lines. The decimals are
            // formatted into the SQL text.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={indexTotal} where billID={indexId} and billtype={vchType};");
            #endregion 单据明细
            #endregion
            return "";
        }


        /// <summary>
        /// 调拨单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="shopId"></param>
        /// <param name="vchtype"></param>
        /// <param name="ERec"></param>
        /// <returns></returns>
        public virtual int AddTransferOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, int orderType, out int vchtype, out int ERec)
        {
            #region 单据检验
            // Transfers are always queried with TransferOrderBilltype. GetOrderInfo drops the type
            // filter for the header, so a bill of TransferOrderBilltype2 with this code is found
            // as well.
            DataSet ds = GetOrderInfo(db, param.ERPBillNo, TransferOrderBilltype);
            if (ds == null || ds.Tables == null || ds.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到单据相关信息！");
            }
            DataTable indexTable = ds.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到单据明细相关信息！");
            }
            // A posted transfer is refused with StopCallBack.
            if (indexTable.Rows[0]["draft"].ToString() == "False")
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }

            // The actual type comes from the header. It is passed back so the caller can decide on
            // posting and post with it.
            vchtype = indexTable.Rows[0]["BillType"].ToInt32IfNull(0);
            DataTable detailTable = ds.Tables[1];
            //检验有效期的天数
            if (ds.Tables.Count > 3 && orderType == 1)
            {
                DataTable sysdata = ds.Tables[3];
                // Validity is checked only for inbound transfers. With a transfer type none of
                // CheckOverValid's branches match, so no line is rejected.
                CheckOverValid(sysdata, param.detail, detailTable, vchtype);
            }

            // 获取原单据信息
            raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            // Inbound transfers resolve configuration from the receiving warehouse KRec2, outbound
            // ones from the sending warehouse KRec.
            config.erpBillKtypeId = orderType == 1 ? indexTable.Rows[0]["KRec2"].ToString() : indexTable.Rows[0]["KRec"].ToString();
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
            #endregion

            #region 添加CallBack  

            // BillIndex添加数据
            int billIndex = AddOrderIndex(db, indexTable, param, param.ERPBillNo, vchtype, shopId, orderType);
            // AddOrderIndex receives orderType so that it places the resolved warehouse on the
            // same side as the lines do.
            if (billIndex <= 0)
            {
                throw new WMSException(-2, "添加单据主表失败");
            }

            // BillDetail添加数据
            string result = AddTransferOrderDetail(db, indexTable, detailTable, param, billIndex, vchtype, shopId, orderType);
            if (!string.IsNullOrEmpty(result))
            {
                throw new WMSException(-2, result);
            }

            // The transfer header's employee becomes the auditor used for posting.
            ERec = indexTable.Rows[0]["ERec"].ToInt32IfNull(0);

            // BillUpdate数据从旧单据添加到新单据
            DeleteBillUpdate(db, indexTable.Rows[0]["BillID"].ToInt32IfNull(0), billIndex, vchtype);

            #endregion

            // Payment rows and links have already moved to the returned BillID by this point.
            return billIndex;
        }

        /// <summary>
        /// 调拨单/调拨申请单单据明细处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexTable"></param>
        /// <param name="detailTable"></param>
        /// <param name="param"></param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual string AddTransferOrderDetail(IDataBase db, DataTable indexTable, DataTable detailTable, ParamCallBack param, int indexId, int vchType, int shopId, int orderType)
        {
            // An empty callback line list is reported as a message, so the caller rolls back.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            if (detailTable == null || detailTable.Rows.Count < 1)
            {
                return "未找到单据明细";
            }
            #region 处理订单数据
            //订单数量
            List<ParamCallBackDetail> detailList = param.detail;

            DataRow row = null;

            #region 获取单位信息


            // Collects the source lines' product ids so that units are fetched once.
            List<string> ids = new List<string>();
            foreach (DataRow item in detailTable.Select())
            {
                if (!ids.Contains(item["PRec"]))
                {
                    ids.Add(item["PRec"].ToString());
                }
            }

            //获取商品单位
            DataTable tmpDtUnit = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ids.ToJoinSqlString());
            if (tmpDtUnit == null || tmpDtUnit.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }
            #endregion 单位

            #region 写入单据明细
            RaldalinStorageRelations raldalin = new RaldalinStorageRelations();
            ParamConfig config = new ParamConfig();
            config.shopId = shopId;
            IStock stock = SyncFactory.GetStock(shopId.ToString());
            decimal indexTotal = 0;
            decimal totalQty = 0;
            DataRow[] rows = null;
            int ord = 1;
            foreach (ParamCallBackDetail backDetail in detailList)
            {
                rows = null;
                if (!backDetail.erpdetailId.IsNullOrWhiteSpace())
                {
                    // The line is matched on ord plus SKU when the WMS sent the source ord, then
                    // on SKU alone, the same way as in the other detail methods.
                    rows = detailTable.Select("ord='" + backDetail.erpdetailId + "' and PUserCode='" + backDetail.skuNo + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    rows = detailTable.Select("PUserCode='" + backDetail.skuNo + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    return "明细中找不到商品编号:" + backDetail.skuNo;
                }
                DataRow unitRow = GetUnit(rows[0]["PRec"].ToString(), tmpDtUnit, new List<ParamCallBackDetail>() { backDetail });
                // The source line whose unit name equals the chosen unit is preferred; otherwise
                // the first match is used.
                row = rows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (row == null)
                {
                    row = rows[0];
                }
                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
                raldalin.ERPType = row["KRec"].ToString();
                
                // The warehouse is looked up again when the line storage differs from the callback
                // storage or from the source line's warehouse code.
                if (backDetail.storageNo != param.storageNo || backDetail.storageNo != row["KUserCode"].ToString())
                {
                    config.shopId = shopId;
                    config.storageNo = backDetail.storageNo;
                    config.erpBillKtypeId = row["KRec"].ToString();
                    RaldalinConfigErp raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
                    raldalin.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }

                //转成主单位
                QFOrderTaxHelper helper = QFOrderTaxHelper.GetBackTaxHelper(backDetail, row, unitRow);

                //查找批次信息
                GoodsBatchQuery goodsBatch = GetGoodsBatchInfo(db, stock, row, param.orderTypeCode, vchType, backDetail);


                // An empty batch number stops the bill with a message naming the SKU.
                if (goodsBatch == null || goodsBatch.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + backDetail.skuNo + " 批号信息错误";
                }

                //批处理模式 sql语句参数
                db.AddInParam("BillID", indexId);
                db.AddInParam("ord", ord);
                ord++;
                db.AddInParam("PRec", row["PRec"]);

                // Inbound keeps the source's sending warehouse and replaces the receiving one with
                // the resolved warehouse. Outbound replaces the sending warehouse and keeps the
                // source's receiving one.
                if (orderType == 1)
                {
                    db.AddInParam("KRec", row["KRec"]);
                    db.AddInParam("KRec2", raldalin.ERPType);
                }
                else
                {
                    db.AddInParam("KRec", raldalin.ERPType);
                    db.AddInParam("KRec2", row["KRec2"]);
                }
                db.AddInParam("GRec", 0);
                db.AddInParam("GRec2", 0);
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);

                db.AddInParam("Qty", helper.qty);
                db.AddInParam("AssQty", helper.MQty);
                totalQty += helper.MQty;
                db.AddInParam("price", helper.Price);
                db.AddInParam("AssPrice", helper.MPrice);
                db.AddInParam("Total", helper.Money);
                indexTotal += helper.TaxedMoney;

                db.AddInParam("JobNumber", goodsBatch.JobNumber);
                db.AddInParam("OutFactoryDate", goodsBatch.OutFactoryDate.IsNullOrWhiteSpace() ? null : goodsBatch.OutFactoryDate);
                db.AddInParam("ValidityPeriod", goodsBatch.UsefulEndDate.IsNullOrWhiteSpace() ? null : goodsBatch.UsefulEndDate);
                // 三期存储过程新增参数
                db.AddInParam("JobCode", goodsBatch.JobCode.IsNullOrWhiteSpace() ? "" : goodsBatch.JobCode);
                db.AddInParam("GermJobnumber", goodsBatch.GermJobNumber.IsNullOrWhiteSpace() ? "" : goodsBatch.GermJobNumber);
                db.AddInParam("CheckReportNo", goodsBatch.CheckReportNo.IsNullOrWhiteSpace() ? "" : goodsBatch.CheckReportNo);

                db.AddInParam("CostPrice", goodsBatch.price <= 0 ? helper.Price : goodsBatch.price);

                // The provider falls back to the transfer header's BRec when the batch has no
                // order id.
                db.AddInParam("ProviderId", goodsBatch.GoodsOrderID.ToInt32IfNull(0) == 0 ? indexTable.Rows[0]["BRec"].ToInt32IfNull(0) : goodsBatch.GoodsOrderID.ToInt32IfNull(0));
                db.AddInParam("ptypeSource", 0);

                //唯一序列号
                string sc = goodsBatch.GoodsBatchID.IsNullOrEmpty() ? Guid.NewGuid().ToString() : goodsBatch.GoodsBatchID;
                db.AddInParam("StockUniqueId", sc);
                // Both sides of the move share one stock id.
                db.AddInParam("StockUniqueId2", sc);

                db.AddInParam("StopUse", helper.RetailPrice);
                db.AddInParam("RetailPrice", helper.RetailPrice);
                
                db.AddInParam("comment", OrderImportUtil.SubOrderCommentLength(backDetail.remark, 255));

                //全新的出库单增加参数
                db.AddInParam("SNTEXT", "");
                db.AddInParam("movetax", 0);
                db.AddInParam("mtaxPrice", 0);
                db.AddInParam("mtaxTotal", 0);
                db.AddInParam("GJobID", "0");
                // 调拨单调拨增加参数
                db.AddInParam("Rate", row["Rate"]);
                db.AddReturnParam();
                db.ExecProc("GP_InsertMoveBill");
                // A negative return from GP_InsertMoveBill stops the loop, and the caller rolls
                // back.
                if (db.GetReturnValue<int>() < 0)
                {
                    return "导入单据明细失败【" + backDetail.skuName + "】";
                }
            }

            // The header totals are written once after all lines, using the header type passed in.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={indexTotal} where billID={indexId} and billtype={vchType};");
            #endregion 单据明细
            #endregion
            return "";
        }

        /// <summary>
        /// Inserts a bill header built only from the callback and the resolved configuration, with
        /// no source bill. Returns whatever Gp_InsertBillIndex returns; callers treat only -1 as
        /// failure.
        /// </summary>
        public virtual int AddBillIndex(IDataBase db, ParamCallBack param, string biiNumber, int vchType, int shopId, int inOrOut = 0)
        {
            // A missing bill date becomes the current time, and a given one is reformatted. The
            // result is written back to param, so MoneyDate and YS_Date below get the same text.
            param.billDate = (param.billDate.IsNullOrWhiteSpace() ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : param.billDate.ToString("yyyy-MM-dd  HH:mm:ss"));
            var config = SyncFactory.GetConfig(shopId.ToString());
            db.AddInParam("BillDate", param.billDate);

            db.AddInParam("BillCode", biiNumber);
            db.AddInParam("BillType", vchType);
            // Summary and comment are split by GetSummaryOrComment according to the configured
            // SummaryOrComment rule, from strBackAddRemark followed by the callback remark.
            var dic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackAddRemark + param.remark, "", "");
            db.AddInParam("Comment", dic["Summary"]);
            db.AddInParam("explain", dic["Comment"]);
            db.AddInParam("ARec", 0);
            db.AddInParam("BREc", param.raldalinConfigErp.BtypeInfo.Brec);
            db.AddInParam("ERec", param.raldalinConfigErp.EtypeInfo.Erec);

            // The warehouse is the resolved one; a null KtypeInfo writes null.
            db.AddInParam("KRec", param.raldalinConfigErp.KtypeInfo?.Krec);
            
            db.AddInParam("KRec2", 0);

            // isDraft "2" writes the header as already checked by the configured employee. Any
            // other value leaves it unchecked with an empty checker.
            if (param.isDraft == "2")//直接审核
            {
                db.AddInParam("CheckE", param.raldalinConfigErp.EtypeInfo.Erec);
                db.AddInParam("ifchecked", 1);
            }
            else
            {
                db.AddInParam("CheckE", "");
                db.AddInParam("ifchecked", 0);
            }
            db.AddInParam("BillE", param.raldalinConfigErp.EtypeInfo.Erec);
            //表头合计数量金额赋值为0,由过账处理
            db.AddInParam("TotalMoney", 0);
            db.AddInParam("TotalQty", 0);

            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("BenefitMoney", 0);
            db.AddInParam("jsyetotal", 0);
            db.AddInParam("Tax", 0);
            db.AddInParam("OrderId", 0);
            db.AddInParam("posid", 0);
            db.AddInParam("MoneyDate", param.billDate);
            db.AddInParam("QualityStatus", 0);
            db.AddInParam("GSPID", 0);
            db.AddInParam("UniqueBillid", Guid.NewGuid().ToString());
            db.AddInParam("BillStatus", 0);
            db.AddInParam("PrintTime", 0);
            db.AddInParam("nSysFlag", 0);
            db.AddInParam("NextBillId", null);
            db.AddInParam("OfficeId", 0);
            db.AddInParam("OutStockLaw", 0);
            db.AddInParam("SendWay", param.raldalinConfigErp.BtypeInfo.SendWay);
            db.AddInParam("RedBillid", null);
            // BillDetailCount is the callback line count. It equals the inserted row count only
            // when every line is inserted.
            db.AddInParam("BillDetailCount", param.detail.Count);
            db.AddInParam("InvoiceID", null);
            db.AddInParam("HandOverTime", null);
            db.AddInParam("invoice", "");
            db.AddInParam("JsFlag", "");
            db.AddInParam("BillID", 0);
            db.AddInParam("KeepBillID", 0);
            db.AddInParam("flag", 0);
            // Department, settlement unit and login user all come from the resolved employee and
            // business-unit configuration.
            db.AddInParam("DRec", param.raldalinConfigErp.EtypeInfo.DtypeID);
            db.AddInParam("VipCardID", 0);
            db.AddInParam("BTYPEAttorneyid", 0);
            db.AddInParam("YS_Weway", "");
            db.AddInParam("YS_ADDR", "");
            db.AddInParam("YS_DW", "");
            db.AddInParam("YS_Date", param.billDate);
            db.AddInParam("YS_WKFS", "");
            db.AddInParam("YS_WKZT", "");
            db.AddInParam("YS_DHWD", "");
            db.AddInParam("CGJLSinge", "");
            db.AddInParam("ZGJLSinge", "");
            db.AddInParam("TSChecker", 0);
            db.AddInParam("IPAddress", "");
            db.AddInParam("ComputerName", "");
            db.AddInParam("LoginUserID", param.raldalinConfigErp.EtypeInfo.Erec);
            db.AddInParam("Auditid", 0);
            db.AddInParam("WTPosid", 0);
            db.AddInParam("pricetype", 0);
            db.AddInParam("costrate", 0);

            db.AddInParam("JSBRec", param.raldalinConfigErp.BtypeInfo.BtypeID2);
            db.AddInParam("DealBlackJGM", 0);
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");

            // The return value is read after the procedure call, and the caller checks it before
            // inserting lines.
            return db.GetReturnValue<int>();
        }

        /// <summary>
        /// 生成 销售出库、销售退货 单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <param name="productRelations"></param>
        /// <param name="unitTable"></param>
        /// <param name="oldbillcode"></param>
        /// <returns></returns>
        public virtual string AddSaleBillDetail(IDataBase db, ParamCallBack param, int indexId, int vchType, int shopId, List<RaldalinProductRelations> productRelations, DataTable unitTable, string oldbillcode = "")
        {
            // Used by AddSaleBill and AddSalesReturnCallBack. Lines are mapped by SKU to ERP
            // products through productRelations, so no source bill lines are needed.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            //订单数量
            List<ParamCallBackDetail> detailList = param.detail;
            RaldalinStorageRelations raldalin = new RaldalinStorageRelations();

            ParamConfig config = new ParamConfig();
            config.shopId = shopId;
            IStock stock = SyncFactory.GetStock(shopId.ToString());
            decimal indexTotal = 0;
            decimal totalQty = 0;

            GoodsBatchQuery goodsBatch;

            DataTable dt = new DataTable();
            dt.Columns.Add("PRec");
            dt.Columns.Add("KRec");
            dt.Columns.Add("BRec");
            dt.Columns.Add("ERec");
            int ord = 1;
            #region 写入单据明细
            foreach (ParamCallBackDetail backDetail in detailList)
            {
                // The first relation with the same ERP product number is used. A SKU missing from
                // the relations stops the whole bill.
                RaldalinProductRelations raldalinProductRelations = productRelations.Where(p => p.ErpProductNo == backDetail.skuNo).FirstOrDefault();
                if (raldalinProductRelations == null)
                {
                    return "ERP中找不到商品编号:" + backDetail.skuNo;
                }
                // GetUnit throws when the product has no unit rows or no row matching the callback
                // unit, so this method can end with an exception as well as with a message.
                DataRow unitRow = GetUnit(raldalinProductRelations.ErpProductID, unitTable, new List<ParamCallBackDetail>() { backDetail });

                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
                // The default warehouse is the resolved one on param. Only a line storage that
                // differs from the callback storage triggers a fresh lookup.
                raldalin.ERPType = param.raldalinConfigErp.KtypeInfo.Krec; 

                if (backDetail.storageNo != param.storageNo)
                {
                    config.shopId = shopId;
                    config.storageNo = backDetail.storageNo;
                    RaldalinConfigErp raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
                    raldalin.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }

                // dr is a scratch row with the four columns GetGoodsBatchInfo reads. It carries
                // the default warehouse, not a per-line override.
                var dr = dt.NewRow();
                dr["PRec"] = raldalinProductRelations.ErpProductID;
                dr["KRec"] = param.raldalinConfigErp.KtypeInfo.Krec;
                dr["BRec"] = param.raldalinConfigErp.BtypeInfo.Brec;
                dr["ERec"] = param.raldalinConfigErp.EtypeInfo.Erec;

                // Amounts are taken from the callback line as sent, without unit conversion. For
                // returns they may first have been replaced with the original sales bill's prices.
                var helper = setHelper(backDetail);
                // Sales out bills look the batch up in stock with QueryType 2; sales returns use
                // QueryType 1.
                goodsBatch = GetGoodsBatchInfo(db, stock, dr, param.orderTypeCode, vchType, backDetail);
                
                if (goodsBatch == null || goodsBatch.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + backDetail.skuNo + " 批号信息错误";
                }

                #region 单据管理-新增
                //批处理模式 sql语句参数
                db.AddInParam("BillID", indexId);
                db.AddInParam("KRec", raldalin.ERPType);
                db.AddInParam("GRec", 0);
                db.AddInParam("PRec", raldalinProductRelations.ErpProductID);
                db.AddInParam("Qty", helper.qty);
                db.AddInParam("AssQty", helper.MQty);
                totalQty += helper.MQty;
                db.AddInParam("SalePrice", helper.Price);
                db.AddInParam("AssSalePrice", helper.MPrice);
                db.AddInParam("discount", helper.disCount);
                db.AddInParam("DiscountPrice", helper.disPrice);
                db.AddInParam("AssDiscountPrice", helper.MdisPrice);
                db.AddInParam("total", helper.Money);
                db.AddInParam("tax", helper.tax);
                db.AddInParam("TaxPrice", helper.TaxedPrice);
                db.AddInParam("AssTaxPrice", helper.MTaxedPrice);
                db.AddInParam("TaxTotal", helper.TaxedMoney);

                
                indexTotal += helper.TaxedMoney;

                // Cost comes from the batch when positive, otherwise from the callback price.
                db.AddInParam("CostPrice", goodsBatch.price <= 0? helper.Price: goodsBatch.price);
                db.AddInParam("jobnumber", goodsBatch.JobNumber);
                db.AddInParam("OutFactoryDate", goodsBatch.OutFactoryDate.IsNullOrWhiteSpace() ? null : goodsBatch.OutFactoryDate);
                db.AddInParam("ValidityPeriod", goodsBatch.UsefulEndDate.IsNullOrWhiteSpace() ? null : goodsBatch.UsefulEndDate);
                #region 三期存储过程新增参数
                db.AddInParam("JobCode", goodsBatch.JobCode.IsNullOrWhiteSpace() ? "" : goodsBatch.JobCode);
                db.AddInParam("GermJobnumber", goodsBatch.GermJobNumber.IsNullOrWhiteSpace() ? "" : goodsBatch.GermJobNumber);
                db.AddInParam("CheckReportNo", goodsBatch.CheckReportNo.IsNullOrWhiteSpace() ? "" : goodsBatch.CheckReportNo);
                #endregion
                // The provider comes only from the batch, and is 0 when the batch has none.
                db.AddInParam("ProviderId", goodsBatch.GoodsOrderID.ToInt32IfNull(0));
                db.AddInParam("ptypeSource", 0);

                db.AddInParam("comment", OrderImportUtil.SubOrderCommentLength(backDetail.remark, 255));
                db.AddInParam("Eligible", "合格");
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                db.AddInParam("RetailPrice", helper.RetailPrice);
                db.AddInParam("ord", ord);
                ord++;
                db.AddInParam("BackQty", 0);

                //唯一序列号
                string sc = goodsBatch.GoodsBatchID.IsNullOrEmpty() ? Guid.NewGuid().ToString() : goodsBatch.GoodsBatchID;
                db.AddInParam("StockUniqueId", sc);
                #endregion

                // Lines that GoodsIsGift judges to be gifts from goodsStatus are written with
                // PriceType 1, all others with 0.
                db.AddInParam("PriceType", GoodsIsGift(backDetail.goodsStatus) ? 1 : 0);
                db.AddInParam("InvoceTotal", 0);
                db.AddInParam("backreason", "");

                // Empty for sales out bills. Sales returns pass the original sales bill code here.
                db.AddInParam("OLDBILLCODE", oldbillcode);

                //全新的出库单增加参数 gp_InsertSaleBill
                db.AddInParam("SNTEXT", "");
                db.AddInParam("JGMqty", "0");
                db.AddReturnParam();
                db.ExecProc("GP_InsertSaleBill");
                if (db.GetReturnValue<int>() < 0)
                {
                    return "导入订单明细失败【" + backDetail.skuName + "】";
                }
            }

            // The totals are written after the last line; until then the header keeps the zeros
            // from AddBillIndex.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={indexTotal} where billID={indexId} and billtype={vchType};");
            #endregion
            return "";
        }

        /// <summary>
        /// 生成 采购入库、采购退货 单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <param name="productRelations"></param>
        /// <param name="unitTable"></param>
        /// <returns></returns>
        public virtual string AddBuyBillDetail(IDataBase db, ParamCallBack param, int indexId, int vchType, int shopId, List<RaldalinProductRelations> productRelations, DataTable unitTable)
        {
            // The same flow as AddSaleBillDetail, but the lines go through GP_InsertBuyBill, which
            // takes Gjobid and no OLDBILLCODE.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }

            #region 处理订单数据
            //订单数量
            List<ParamCallBackDetail> detailList = param.detail;
            RaldalinStorageRelations raldalin = new RaldalinStorageRelations();

            ParamConfig config = new ParamConfig();
            config.shopId = shopId;
            IStock stock = SyncFactory.GetStock(shopId.ToString());
            decimal indexTotal = 0;
            decimal totalQty = 0;

            GoodsBatchQuery goodsBatch;

            DataTable dt = new DataTable();
            dt.Columns.Add("PRec");
            dt.Columns.Add("KRec");
            dt.Columns.Add("BRec");
            dt.Columns.Add("ERec");
            int ord = 1;
            #endregion 订单

            #region 写入单据明细
            foreach (ParamCallBackDetail backDetail in detailList)
            {
                // An unmapped SKU stops the bill with a message.
                RaldalinProductRelations raldalinProductRelations = productRelations.Where(p => p.ErpProductNo == backDetail.skuNo).FirstOrDefault();
                if (raldalinProductRelations == null)
                {
                    return "ERP中找不到商品编号:" + backDetail.skuNo;
                }
                DataRow unitRow = GetUnit(raldalinProductRelations.ErpProductID, unitTable, new List<ParamCallBackDetail>() { backDetail });

                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
                raldalin.ERPType = param.raldalinConfigErp.KtypeInfo.Krec;

                // The warehouse changes only when the line names a storage different from the
                // callback's.
                if (backDetail.storageNo != param.storageNo)
                {
                    config.shopId = shopId;
                    config.storageNo = backDetail.storageNo;
                    RaldalinConfigErp raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
                    raldalin.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }

                var dr = dt.NewRow();
                dr["PRec"] = raldalinProductRelations.ErpProductID;
                dr["KRec"] = param.raldalinConfigErp.KtypeInfo.Krec;
                dr["BRec"] = param.raldalinConfigErp.BtypeInfo.Brec;
                dr["ERec"] = param.raldalinConfigErp.EtypeInfo.Erec;

                var helper = setHelper(backDetail);
                // For the purchase receipt type the batch is the callback's own. For purchase
                // returns it is looked up in stock with QueryType 2.
                goodsBatch = GetGoodsBatchInfo(db, stock, dr, param.orderTypeCode, vchType, backDetail);

                // A receipt line without a batch number fails here, because the callback batch is
                // used as is.
                if (goodsBatch == null || goodsBatch.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + backDetail.skuNo + " 批号信息错误";
                }

                #region 单据管理-新增
                //批处理模式 sql语句参数
                db.AddInParam("BillID", indexId);
                db.AddInParam("KRec", raldalin.ERPType);
                db.AddInParam("GRec", 0);
                db.AddInParam("PRec", raldalinProductRelations.ErpProductID);
                db.AddInParam("Qty", helper.qty);
                db.AddInParam("AssQty", helper.MQty);
                totalQty += helper.MQty;
                db.AddInParam("SalePrice", helper.Price);
                db.AddInParam("AssSalePrice", helper.MPrice);
                db.AddInParam("discount", helper.disCount);
                db.AddInParam("DiscountPrice", helper.disPrice);
                db.AddInParam("AssDiscountPrice", helper.MdisPrice);
                db.AddInParam("total", helper.Money);
                db.AddInParam("tax", helper.tax);
                db.AddInParam("TaxPrice", helper.TaxedPrice);
                db.AddInParam("AssTaxPrice", helper.MTaxedPrice);
                db.AddInParam("TaxTotal", helper.TaxedMoney);
                indexTotal += helper.TaxedMoney;

                db.AddInParam("CostPrice", goodsBatch.price <= 0 ? helper.Price : goodsBatch.price);
                db.AddInParam("jobnumber", goodsBatch.JobNumber);
                db.AddInParam("OutFactoryDate", goodsBatch.OutFactoryDate.IsNullOrWhiteSpace() ? null : goodsBatch.OutFactoryDate);
                db.AddInParam("ValidityPeriod", goodsBatch.UsefulEndDate.IsNullOrWhiteSpace() ? null : goodsBatch.UsefulEndDate);
                #region 三期存储过程新增参数
                db.AddInParam("JobCode", goodsBatch.JobCode.IsNullOrWhiteSpace() ? "" : goodsBatch.JobCode);
                db.AddInParam("GermJobnumber", goodsBatch.GermJobNumber.IsNullOrWhiteSpace() ? "" : goodsBatch.GermJobNumber);
                db.AddInParam("CheckReportNo", goodsBatch.CheckReportNo.IsNullOrWhiteSpace() ? "" : goodsBatch.CheckReportNo);
                #endregion
                // The provider falls back to the configured business unit's Brec when the batch
                // has no order id.
                db.AddInParam("ProviderId", goodsBatch.GoodsOrderID.ToInt32IfNull(0) == 0 ? param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(0) : goodsBatch.GoodsOrderID.ToInt32IfNull(0));
                db.AddInParam("ptypeSource", 0);

                db.AddInParam("comment", OrderImportUtil.SubOrderCommentLength(backDetail.remark, 255));
                db.AddInParam("Eligible", "合格");
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                db.AddInParam("RetailPrice", helper.RetailPrice);
                db.AddInParam("ord", ord);
                ord++;
                db.AddInParam("BackQty",  0);
                //唯一序列号
                string sc = goodsBatch.GoodsBatchID.IsNullOrEmpty() ? Guid.NewGuid().ToString() : goodsBatch.GoodsBatchID;
                db.AddInParam("StockUniqueId", sc);
                #endregion

                // Gift lines get PriceType 1, the rest 0.
                db.AddInParam("PriceType", GoodsIsGift(backDetail.goodsStatus) ? 1 : 0);
                db.AddInParam("InvoceTotal", 0);
                db.AddInParam("backreason", "");

                db.AddInParam("SNTEXT", "");
                db.AddInParam("JGMqty", "0");
                db.AddInParam("Gjobid", "0");
                db.AddReturnParam();
                db.ExecProc("GP_InsertBuyBill");
                if (db.GetReturnValue<int>() < 0)
                {
                    return "导入订单明细失败【" + backDetail.skuName + "】";
                }
            }

            // The header totals are rewritten after all lines.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={indexTotal} where billID={indexId} and billtype={vchType};");
            #endregion

            return "";
        }

        /// <summary>
        /// 生成 其他入库 和 其他出库 单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <param name="productRelations"></param>
        /// <param name="unitTable"></param>
        /// <returns></returns>
        public virtual string AddOtherBillDetail(IDataBase db, ParamCallBack param, int indexId, int vchType, int shopId, List<RaldalinProductRelations> productRelations, DataTable unitTable)
        {
            // Used by AddOtherInBill and AddOtherOutBill. The lines go through GP_InsertStockBill,
            // which takes no discount or tax fields.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }

            #region 处理订单数据
            //订单数量
            List<ParamCallBackDetail> detailList = param.detail;
            RaldalinStorageRelations raldalin = new RaldalinStorageRelations();

            ParamConfig config = new ParamConfig();
            config.shopId = shopId;
            IStock stock = SyncFactory.GetStock(shopId.ToString());
            decimal indexTotal = 0;
            decimal totalQty = 0;

            GoodsBatchQuery goodsBatch;

            DataTable dt = new DataTable();
            dt.Columns.Add("PRec");
            dt.Columns.Add("KRec");
            dt.Columns.Add("BRec");
            dt.Columns.Add("ERec");
            int ord = 1;
            #endregion 订单

            #region 写入单据明细
            foreach (ParamCallBackDetail backDetail in detailList)
            {
                // SKUs are mapped to ERP products through productRelations; an unmapped SKU stops
                // the bill.
                RaldalinProductRelations raldalinProductRelations = productRelations.Where(p => p.ErpProductNo == backDetail.skuNo).FirstOrDefault();
                if (raldalinProductRelations == null)
                {
                    return "ERP中找不到商品编号:" + backDetail.skuNo;
                }
                DataRow unitRow = GetUnit(raldalinProductRelations.ErpProductID, unitTable, new List<ParamCallBackDetail>() { backDetail });

                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
                raldalin.ERPType = param.raldalinConfigErp.KtypeInfo.Krec;

                if (backDetail.storageNo != param.storageNo)
                {
                    config.shopId = shopId;
                    config.storageNo = backDetail.storageNo;
                    RaldalinConfigErp raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
                    raldalin.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }

                var dr = dt.NewRow();
                dr["PRec"] = raldalinProductRelations.ErpProductID;
                dr["KRec"] = param.raldalinConfigErp.KtypeInfo.Krec;
                dr["BRec"] = param.raldalinConfigErp.BtypeInfo.Brec;
                dr["ERec"] = param.raldalinConfigErp.EtypeInfo.Erec;

                var helper = setHelper(backDetail);
                // With the other-in type the callback batch is returned unchanged. With the
                // other-out type stock is queried with QueryType 2.
                goodsBatch = GetGoodsBatchInfo(db, stock, dr, param.orderTypeCode, vchType, backDetail);

                if (goodsBatch == null || goodsBatch.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + backDetail.skuNo + " 批号信息错误";
                }

                #region 单据管理-新增
                //批处理模式 sql语句参数
                db.AddInParam("BillID", indexId);
                db.AddInParam("KRec", raldalin.ERPType);
                db.AddInParam("GRec", 0);
                db.AddInParam("PRec", raldalinProductRelations.ErpProductID);
                db.AddInParam("Qty", helper.qty);
                db.AddInParam("AssQty", helper.MQty);
                totalQty += helper.MQty;
                db.AddInParam("Price", helper.Price);
                db.AddInParam("AssPrice", helper.MPrice);
                db.AddInParam("total", helper.Money);
                // indexTotal adds TaxedMoney, which setHelper computes from MTaxedPrice or, when
                // that is 0, from MdisPrice.
                indexTotal += helper.TaxedMoney;

                db.AddInParam("CostPrice", goodsBatch.price <= 0 ? helper.Price : goodsBatch.price);
                db.AddInParam("jobnumber", goodsBatch.JobNumber);
                db.AddInParam("OutFactoryDate", goodsBatch.OutFactoryDate.IsNullOrWhiteSpace() ? null : goodsBatch.OutFactoryDate);
                db.AddInParam("ValidityPeriod", goodsBatch.UsefulEndDate.IsNullOrWhiteSpace() ? null : goodsBatch.UsefulEndDate);
                #region 三期存储过程新增参数
                db.AddInParam("JobCode", goodsBatch.JobCode.IsNullOrWhiteSpace() ? "" : goodsBatch.JobCode);
                db.AddInParam("GermJobnumber", goodsBatch.GermJobNumber.IsNullOrWhiteSpace() ? "" : goodsBatch.GermJobNumber);
                db.AddInParam("CheckReportNo", goodsBatch.CheckReportNo.IsNullOrWhiteSpace() ? "" : goodsBatch.CheckReportNo);
                #endregion
                // The provider falls back to the configured business unit when the batch has no
                // order id.
                db.AddInParam("ProviderId", goodsBatch.GoodsOrderID.ToInt32IfNull(0) == 0 ? param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(0) : goodsBatch.GoodsOrderID.ToInt32IfNull(0));
                db.AddInParam("ptypeSource", 0);

                db.AddInParam("comment", OrderImportUtil.SubOrderCommentLength(backDetail.remark, 255));
                db.AddInParam("Eligible", "合格");
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                db.AddInParam("RetailPrice", helper.RetailPrice);
                db.AddInParam("ord", ord);
                ord++;
                //唯一序列号
                string sc = goodsBatch.GoodsBatchID.IsNullOrEmpty() ? Guid.NewGuid().ToString() : goodsBatch.GoodsBatchID;
                db.AddInParam("StockUniqueId", sc);

                db.AddInParam("SNTEXT", "");
                db.AddInParam("Gjobid", "0");
                db.AddReturnParam();
                db.ExecProc("GP_InsertStockBill");
                if (db.GetReturnValue<int>() < 0)
                {
                    return "导入订单明细失败【" + backDetail.skuName + "】";
                }
                #endregion

            }
            // The header totals are written once the loop ends.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={indexTotal} where billID={indexId} and billtype={vchType};");
            #endregion



            return "";
        }
        /// <summary>
        /// Builds amounts from the callback line alone, with no unit conversion; ToDecimalIfNull is
        /// given a default of 0. Example: assQty 3, mDisPrice 9 and an empty mTaxedPrice give
        /// MTaxedPrice 9, TaxedMoney 27, disMoney 27 and TaxMoney 0.
        /// </summary>
        protected static QFOrderTaxHelper setHelper(ParamCallBackDetail item)
        {
            QFOrderTaxHelper helper = new QFOrderTaxHelper();
            helper.MQty = item.assQty.ToDecimalIfNull(0);
            helper.qty = item.qty.ToDecimalIfNull(0);
            helper.Price = item.price.ToDecimalIfNull(0);
            helper.MPrice = item.assPrice.ToDecimalIfNull(0);
            // Money is assist quantity times assist price, kept to two decimal places by
            // ToKeepDecimalPlaces.
            helper.Money = helper.MQty * helper.MPrice;
            helper.Money = helper.Money.ToKeepDecimalPlaces(2, false);

            helper.disCount = item.discount.ToDecimalIfNull(0);
            helper.disPrice = item.disPrice.ToDecimalIfNull(0);
            helper.MdisPrice = item.mDisPrice.ToDecimalIfNull(0);
            // The discount amount uses the discounted assist price times the assist quantity, also
            // kept to two places.
            helper.disMoney = helper.MdisPrice * helper.MQty;
            helper.disMoney = helper.disMoney.ToKeepDecimalPlaces(2, false);

            helper.tax = item.tax.ToDecimalIfNull(0);
            helper.TaxedPrice = item.taxedPrice.ToDecimalIfNull(0);
            // A zero or missing taxed assist price falls back to the discounted assist price.
            helper.MTaxedPrice = (item.mTaxedPrice.ToDecimalIfNull(0) == 0 ? helper.MdisPrice : item.mTaxedPrice.ToDecimalIfNull(0));
            // TaxedMoney is not rounded, unlike Money and disMoney.
            helper.TaxedMoney = helper.MTaxedPrice * helper.MQty;
            // TaxMoney is the taxed amount minus the discounted amount, so it is 0 whenever the
            // fallback above applied.
            helper.TaxMoney = helper.TaxedMoney - helper.disMoney;
            return helper;
        }

        //销售出库
        #region 添加销售单
        public override string AddSaleBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            #region 初始化参数
            // ERec is never assigned in this method, so the posting below passes 0 as the auditor.
            int ERec = 0;
            int billIndex = 0;

            #endregion

            #region 单据检验
            // The new number comes from GetBillNumber. An existing sales out bill with that number
            // stops the call with StopCallBack and that number.
            string resBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            //检查单据是否已导入
            DataSet dataSet = GetOrderInfo(db, resBillNo, SalenVchtype);
            if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + resBillNo, resBillNo);
            }

            // There is no source bill, so configuration comes from the callback's storage and user
            // fields.
            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.empNo = param.empNo;
            config.userNo = param.userNo;
            config.userID = param.userID;
            config.userName = param.userName;
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            //获取ERP商品ID
            IProduct iProduct = SyncFactory.GetProduct(shopId.ToString());
            // Every callback SKU is sent in one lookup. An empty result stops the call; a partial
            // result is caught line by line in AddSaleBillDetail.
            var productRelations = iProduct.GetErpProductByEcNo(db, shopId, param.detail.Select(p => p.skuNo).ToList());
            if (productRelations == null || productRelations.Count == 0)
            {
                throw new WMSException(-2, "ERP中找不到对应的商品编号");
            }

            //获取商品单位
            DataTable unitTable = iProduct.GetProductUnitByPtypeId(db, productRelations.Select(p => p.ErpProductID).ToList().ToJoinSqlString());
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                // A product without unit rows fails the call with an error.
                throw new WMSException(-2, "未找到商品的单位信息");
            }
            #endregion

            #region 添加销售单
            try
            {
                db.BeginTransaction();

                billIndex = AddBillIndex(db, param, resBillNo, SalenVchtype, shopId, 2);
                // Only -1 counts as failure here. The callback paths built on AddOrderIndex reject
                // any value below 1.
                if (billIndex == -1)
                {
                    throw new WMSException(-2, "添加销售单信息失败！");
                }

                // No original bill exists for a new sales out bill, so OLDBILLCODE stays empty.
                string result = AddSaleBillDetail(db, param, billIndex, SalenVchtype, shopId, productRelations, unitTable, "");
                if (!string.IsNullOrEmpty(result))
                {
                    throw new WMSException(-2, result);
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            #endregion

            #region 过账
            try
            {
                // Posting depends only on isDraft "2", not on IsBackToPass. The same flag already
                // marked the header as checked in AddBillIndex.
                if (param.isDraft == "2")
                {
                    BackToPass(db, resBillNo, billIndex, ERec, SalenVchtype);
                }
            }
            catch (WMSException ex)
            {
                // The bill is committed, so the posting error is rethrown with StopCallBack and
                // the new number.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, resBillNo);
            }
            #region 回传老版本原订单编码
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            #endregion
            // The callback numbers are set only after posting succeeded or was skipped. A posting
            // failure throws before them, so the caller then learns the number only from the
            // exception.
            raldalinUpOrder.CallBackErpNewOrderNo = resBillNo;
            #endregion

            return resBillNo;
        }
        #endregion

        //销售退货
        #region 添加销售退单
        public override string AddSalesReturnCallBack(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            #region 初始化参数
            int ERec = 0;
            int billIndex = 0;

            #endregion

            #region 单据检验
            // A given ERP number becomes the return's own code and also names the sales bill to
            // copy prices from. Without one, a new number is generated and the prices come from
            // the callback.
            string resBillNo = param.ERPBillNo;
            if (resBillNo.IsNullOrEmpty())
            {
                resBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            }
            //检查单据是否已导入
            DataSet dataSet = GetOrderInfo(db, resBillNo, SaleReturnVchtype);
            // A sales return already stored under this code stops the call with StopCallBack.
            if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + resBillNo, resBillNo);
            }

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.empNo = param.empNo;
            config.userNo = param.userNo;
            config.userID = param.userID;
            config.userName = param.userName;
            // Configuration comes from the callback's storage and user fields.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            //获取ERP商品ID
            IProduct iProduct = SyncFactory.GetProduct(shopId.ToString());
            var productRelations = iProduct.GetErpProductByEcNo(db, shopId, param.detail.Select(p => p.skuNo).ToList());
            if (productRelations == null || productRelations.Count == 0)
            {
                throw new WMSException(-2, "ERP中找不到对应的商品编号");
            }

            //获取商品单位
            DataTable unitTable = iProduct.GetProductUnitByPtypeId(db, productRelations.Select(p => p.ErpProductID).ToList().ToJoinSqlString());
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }

            DataTable indexTable = null;
            DataTable detailTable = null;
            if (!param.ERPBillNo.IsNullOrEmpty())
            {
                // Looks up the sales out bill that has the same code as resBillNo.
                dataSet = GetOrderInfo(db, resBillNo, SalenVchtype);
                if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
                {
                    throw new WMSException(-2, "未找到[" + param.WMSBillNo + "]销售单相关信息！");
                }
                indexTable = dataSet.Tables[0];
                detailTable = dataSet.Tables[1];
                foreach (var item in param.detail)
                {
                    // Each callback line takes prices, discount and tax from the first original
                    // line with the same SKU. Lines whose SKU is not on the original keep their
                    // callback values.
                    DataRow row = detailTable.Select("PUserCode='" + item.skuNo + "'").FirstOrDefault();
                    if (row != null)
                    {
                        item.price = row["SalePrice"].ToString();
                        item.assPrice = row["AssSalePrice"].ToString();
                        item.discount = row["discount"].ToString();
                        item.disPrice = row["DiscountPrice"].ToString();
                        item.mDisPrice = row["AssDiscountPrice"].ToString();
                        item.tax = row["tax"].ToString();
                        item.taxedPrice = row["TaxPrice"].ToString();
                        item.mTaxedPrice = row["AssTaxPrice"].ToString();
                    }
                }
            }
            #endregion

            #region 添加销售单
            try
            {
                db.BeginTransaction();

                // The header is inserted with the sales return type and the new code.
                billIndex = AddBillIndex(db, param, resBillNo, SaleReturnVchtype, shopId, 1);
                if (billIndex == -1)
                {
                    throw new WMSException(-2, "添加销售退货单信息失败！");
                }
                string OldBillCode = "";
                if (indexTable != null && indexTable.Rows.Count > 0)
                {
                    // The original sales bill's code is handed to every return line as
                    // OLDBILLCODE.
                    OldBillCode = indexTable.Rows[0]["BillCode"].ToString();
                }
                string result = AddSaleBillDetail(db, param, billIndex, SaleReturnVchtype, shopId, productRelations, unitTable, OldBillCode);
                if (!string.IsNullOrEmpty(result))
                {
                    throw new WMSException(-2, result);
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            #endregion

            #region 过账
            try
            {
                // Posting again depends only on isDraft "2".
                if (param.isDraft == "2")
                {
                    BackToPass(db, resBillNo, billIndex, ERec, SalenVchtype);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, resBillNo);
            }
            #region 回传老版本原订单编码
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            #endregion
            raldalinUpOrder.CallBackErpNewOrderNo = resBillNo;
            #endregion

            // The returned number is either the given ERP number or the generated one.
            return resBillNo;
        }
        #endregion

        //采购订单
        #region 添加采购订单
        public override string AddBuyBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            #region 初始化参数
            int ERec = 0;
            int billIndex = 0;

            #endregion

            #region 单据检验
            // The number is generated from the WMS bill number and checked against existing
            // purchase receipts.
            string resBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            //检查单据是否已导入
            DataSet dataSet = GetOrderInfo(db, resBillNo, BuyVchtype);
            if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + resBillNo, resBillNo);
            }

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.empNo = param.empNo;
            config.userNo = param.userNo;
            config.userID = param.userID;
            config.userName = param.userName;
            // Configuration comes from the callback's storage and user fields, since there is no
            // source order.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            //获取ERP商品ID
            IProduct iProduct = SyncFactory.GetProduct(shopId.ToString());
            var productRelations = iProduct.GetErpProductByEcNo(db, shopId, param.detail.Select(p => p.skuNo).ToList());
            if (productRelations == null || productRelations.Count == 0)
            {
                throw new WMSException(-2, "ERP中找不到对应的商品编号");
            }

            //获取商品单位
            DataTable unitTable = iProduct.GetProductUnitByPtypeId(db, productRelations.Select(p => p.ErpProductID).ToList().ToJoinSqlString());
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }

            #endregion

            #region 添加采购单
            try
            {
                db.BeginTransaction();

                // The header is inserted as a purchase receipt; only -1 is treated as failure.
                billIndex = AddBillIndex(db, param, resBillNo, BuyVchtype, shopId, 1);
                if (billIndex == -1)
                {
                    throw new WMSException(-2, "添加采购单信息失败！");
                }

                // Lines go through AddBuyBillDetail, which takes each batch from the callback for
                // this type.
                string result = AddBuyBillDetail(db, param, billIndex, BuyVchtype, shopId, productRelations, unitTable);
                if (!string.IsNullOrEmpty(result))
                {
                    throw new WMSException(-2, result);
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            #endregion

            #region 过账
            try
            {
                // Posting runs only when isDraft is "2"; a failure keeps the saved receipt.
                if (param.isDraft == "2")
                {
                    BackToPass(db, resBillNo, billIndex, ERec, BuyVchtype);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, resBillNo);
            }
            #region 回传老版本原订单编码
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            #endregion
            raldalinUpOrder.CallBackErpNewOrderNo = resBillNo;
            #endregion

            return resBillNo;
        }
        #endregion

        //采购退货
        #region 添加采购退货单
        public override string AddBuyBackBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            #region 初始化参数
            int ERec = 0;
            int billIndex = 0;
            // vchType is fixed to the purchase return type and used for the duplicate check, the
            // header, the lines and the posting.
            int vchType = BuyReturnVchtype;

            #endregion

            #region 单据检验
            // A given ERP number is reused as the return's code; otherwise one is generated from
            // the WMS number.
            string resBillNo = param.ERPBillNo;
            if (resBillNo.IsNullOrEmpty())
            {
                resBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            }

            //检查单据是否已导入
            DataSet dataSet = GetOrderInfo(db, resBillNo, vchType);
            // A purchase return already stored under that code stops the call with StopCallBack.
            if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + resBillNo, resBillNo);
            }

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.empNo = param.empNo;
            config.userNo = param.userNo;
            config.userID = param.userID;
            config.userName = param.userName;
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            //获取ERP商品ID
            IProduct iProduct = SyncFactory.GetProduct(shopId.ToString());
            var productRelations = iProduct.GetErpProductByEcNo(db, shopId, param.detail.Select(p => p.skuNo).ToList());
            if (productRelations == null || productRelations.Count == 0)
            {
                throw new WMSException(-2, "ERP中找不到对应的商品编号");
            }

            //获取商品单位
            DataTable unitTable = iProduct.GetProductUnitByPtypeId(db, productRelations.Select(p => p.ErpProductID).ToList().ToJoinSqlString());
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }

            #endregion

            #region 添加采购退货单
            try
            {
                db.BeginTransaction();

                billIndex = AddBillIndex(db, param, resBillNo, vchType, shopId, 2);
                if (billIndex == -1)
                {
                    throw new WMSException(-2, "添加采购退货单信息失败！");
                }

                // The lines go through the purchase detail path, where batches for returns are
                // looked up in stock.
                string result = AddBuyBillDetail(db, param, billIndex, vchType, shopId, productRelations, unitTable);
                if (!string.IsNullOrEmpty(result))
                {
                    throw new WMSException(-2, result);
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            #endregion

            #region 过账
            try
            {
                // Posting runs only for isDraft "2".
                if (param.isDraft == "2")
                {
                    BackToPass(db, resBillNo, billIndex, ERec, vchType);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, resBillNo);
            }
            #region 回传老版本原订单编码
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            #endregion
            raldalinUpOrder.CallBackErpNewOrderNo = resBillNo;
            #endregion

            return resBillNo;
        }
        #endregion

        //其他入库
        #region 其他入库
        public override string AddOtherInBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            #region 初始化参数
            int ERec = 0;
            int billIndex = 0;

            #endregion

            #region 单据检验
            // The number is generated and checked against existing other-in bills.
            string resBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            //检查单据是否已导入
            DataSet dataSet = GetOrderInfo(db, resBillNo, OtherInOrderVchtype);
            if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + resBillNo, resBillNo);
            }

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.empNo = param.empNo;
            config.userNo = param.userNo;
            config.userID = param.userID;
            config.userName = param.userName;
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            //获取ERP商品ID
            IProduct iProduct = SyncFactory.GetProduct(shopId.ToString());
            var productRelations = iProduct.GetErpProductByEcNo(db, shopId, param.detail.Select(p => p.skuNo).ToList());
            if (productRelations == null || productRelations.Count == 0)
            {
                throw new WMSException(-2, "ERP中找不到对应的商品编号");
            }

            //获取商品单位
            DataTable unitTable = iProduct.GetProductUnitByPtypeId(db, productRelations.Select(p => p.ErpProductID).ToList().ToJoinSqlString());
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }

            #endregion

            #region 添加其他入库单
            try
            {
                db.BeginTransaction();

                billIndex = AddBillIndex(db, param, resBillNo, OtherInOrderVchtype, shopId, 1);
                if (billIndex == -1)
                {
                    throw new WMSException(-2, "添加其他入库单信息失败！");
                }

                // For this type AddOtherBillDetail uses the callback's own batch data.
                string result = AddOtherBillDetail(db, param, billIndex, OtherInOrderVchtype, shopId, productRelations, unitTable);
                if (!string.IsNullOrEmpty(result))
                {
                    throw new WMSException(-2, result);
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            #endregion

            #region 过账
            try
            {
                // Posting runs only for isDraft "2".
                if (param.isDraft == "2")
                {
                    BackToPass(db, resBillNo, billIndex, ERec, OtherInOrderVchtype);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, resBillNo);
            }
            #region 回传老版本原订单编码
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            #endregion
            raldalinUpOrder.CallBackErpNewOrderNo = resBillNo;
            #endregion

            return resBillNo;
        }
        #endregion

        //其他出库
        #region 其他出库
        public override string AddOtherOutBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            #region 初始化参数
            int ERec = 0;
            int billIndex = 0;

            #endregion

            #region 单据检验
            // The number is generated and checked against existing other-out bills.
            string resBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            //检查单据是否已导入
            DataSet dataSet = GetOrderInfo(db, resBillNo, OtherOutOrderVchtype);
            if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + resBillNo, resBillNo);
            }

            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.empNo = param.empNo;
            config.userNo = param.userNo;
            config.userID = param.userID;
            config.userName = param.userName;
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            //获取ERP商品ID
            IProduct iProduct = SyncFactory.GetProduct(shopId.ToString());
            var productRelations = iProduct.GetErpProductByEcNo(db, shopId, param.detail.Select(p => p.skuNo).ToList());
            if (productRelations == null || productRelations.Count == 0)
            {
                throw new WMSException(-2, "ERP中找不到对应的商品编号");
            }

            //获取商品单位
            DataTable unitTable = iProduct.GetProductUnitByPtypeId(db, productRelations.Select(p => p.ErpProductID).ToList().ToJoinSqlString());
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }

            #endregion

            #region 添加其他出库单
            try
            {
                db.BeginTransaction();

                billIndex = AddBillIndex(db, param, resBillNo, OtherOutOrderVchtype, shopId, 1);
                if (billIndex == -1)
                {
                    throw new WMSException(-2, "添加其他出库单信息失败！");
                }

                // For this type the batch of each line is looked up in stock with QueryType 2.
                string result = AddOtherBillDetail(db, param, billIndex, OtherOutOrderVchtype, shopId, productRelations, unitTable);
                if (!string.IsNullOrEmpty(result))
                {
                    throw new WMSException(-2, result);
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            #endregion

            #region 过账
            try
            {
                // Posting runs only for isDraft "2".
                if (param.isDraft == "2")
                {
                    BackToPass(db, resBillNo, billIndex, ERec, OtherOutOrderVchtype);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, resBillNo);
            }
            #region 回传老版本原订单编码
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            #endregion
            raldalinUpOrder.CallBackErpNewOrderNo = resBillNo;
            #endregion

            return resBillNo;
        }
        #endregion

        /// <summary>
        /// 查询单据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <param name="vchType"></param>
        /// <returns></returns>
        public virtual DataSet GetOrderInfo(IDataBase db, string ERPBillNo, int vchType)
        {
            //订单类型
            string billIndex = "vBillIndex";
            // The defaults read headers and lines from views; the order types switch to the order
            // tables below.
            string billBuy = "vBuyBill";
            bool logCheckOverValid = false;//开启保质期检验
            // Example: SaleReturnVchtype reads lines from vSaleBill and turns on the sysdata
            // query, while SalenVchtype reads the same view without it. The transfer type reads
            // vMoveBill and always adds sysdata.
            switch (vchType)
            {
                case SaleVchtype:
                case BuyOrderVchtype:
                    {
                        //订单
                        billIndex = "OrderIndex";
                        billBuy = "OrderBill";
                        logCheckOverValid = true;
                    }
                    break;
                case SalenVchtype:
                case SaleReturnVchtype:
                    {
                        //出入库
                        billBuy = "vSaleBill";
                        if (vchType == SaleReturnVchtype)
                        {
                            logCheckOverValid = true;
                        }
                    }
                    break;
                case BuyReturnVchtype:
                case BuyVchtype:
                    {
                        //出入库
                        billBuy = "vBuyBill";
                        if (vchType == BuyVchtype)
                        {
                            logCheckOverValid = true;
                        }
                    }
                    break;
                case OtherInOrderVchtype:
                case OtherOutOrderVchtype:
                    {
                        //出入库
                        billBuy = "vStockBill";
                        if (vchType == OtherInOrderVchtype)
                        {
                            logCheckOverValid = true;
                        }
                    }
                    break;
                case TransferOrderBilltype:
                    {
                        //出入库
                        billBuy = "vMoveBill";
                        logCheckOverValid = true;
                    }
                    break;
            }



            Config config = new Config();
            // The custom-field group id for the type comes from Config and is inlined into the
            // third query.
            string group = config.GetGroupID(vchType.ToString());
            // Transfers are read without a type filter, because the header may be type 17 or 21.
            string indexTypeFilter = vchType == TransferOrderBilltype ? "" : $" and a.BillType={vchType}";

            // Returns up to four result sets in this order: the header (top 1, with its warehouse
            // code as KUserCode), the lines ordered by ord with product and price data, the custom
            // fields, and, when enabled, sysdata. Callers read them by position. SaleUnitName is
            // Unit1 for unit 1, Unit2 for unit 2 and Unit3 for any other value.
            string Sql = $@"select top 1 s.UserCode as KUserCode,a.* from {billIndex} a 
                                    left join Stock s on s.Rec=a.KRec 
                                    where a.BillCode=@ERPBillNo{indexTypeFilter} ;

                                    SELECT p.UserCode as PUserCode,p.FullName as PFullName,p.UsefulLifeDay,p.UsefulLifeMonth,p.ValidityDays,p.ValDateType,
                                     case a.Unit
			                            when  1  then p.Unit1 
			                            when  2  then p.Unit2
			                            else  p.Unit3
			                           end as SaleUnitName,
                                    s.UserCode as KUserCode,pc.RetailPrice,pc.CommRetailPrice,b.BRec,b.ERec,a.*
                                    FROM {billBuy} a 
	                                inner join {billIndex} b on a.BillID=b.BillID
                                    left join ptype p on p.Rec=a.PRec
                                    left join PtypePrice pc on p.Rec=pc.PRec
                                    left join Stock s on s.Rec=a.KRec 
	                                where b.BillCode=@ERPBillNo 
	                                order by a.ord asc;

                                   select top 1 a.IDFlag,a.BillID,a.C0 as Xw_Vsf1,a.C1 as Xw_Vsf2,a.C2 Xw_Vsf3,a.C3 Xw_Vsf4,a.c4 Xw_Vsf5 from BillCustomFields a inner join {billIndex} b on a.BillID=b.BillID and a.IDFLag={group} where b.billtype={vchType} and b.BillCode=@ERPBillNo;";
            // The sysdata rows hold the validity flags that CheckOverValid reads from Tables[3].
            if (logCheckOverValid)
            {
                Sql += "select * from sysdata where subname in('BuyOverValidCtl','buynearControl','SaleBackCheckOverValid','SaleBackNearControl','NearValid');";
            }
            // Earlier parameters are cleared first, so only ERPBillNo is bound for the whole
            // batch.
            db.ClearParam();
            db.AddInParam("ERPBillNo", ERPBillNo);
            return db.GetDataSet(Sql);
        }

        /// <summary>
        /// Reads a bill by code straight from BillIndex and its type-specific line table, with
        /// NOLOCK hints. vchType is set to the header's BillType text. An empty DataSet means
        /// either no header or no lines.
        /// </summary>
        public override DataSet GetOrderInfo(IDataBase db, ParamCallBack param, out string vchType)
        {
            vchType = "";
            string billIndex = "BillIndex";
            DataSet ds = new DataSet();

            db.ClearParam();
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            string Sql1 = $@"select top 1 * from BillIndex WITH(NOLOCK) where BillCode=@ERPBillNo;";
            // Only the first header with this code is taken, whatever its type; that header's type
            // then decides the line table.
            DataTable dataTable = db.GetDataTable(Sql1);
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                return ds;
            }
            string BillID = dataTable.Rows[0]["BillID"].ToString();
            vchType = dataTable.Rows[0]["BillType"].ToString();
            string billBuy = "";
            //订单类型
            switch (vchType.ToInt32())
            {
                case SalenVchtype:
                case SaleReturnVchtype:
                    {
                        //出入库
                        billBuy = "SaleBill";
                    }
                    break;
                case BuyReturnVchtype:
                case BuyVchtype:
                    {
                        //出入库
                        billBuy = "BuyBill";
                    }
                    break;
                case OtherInOrderVchtype:
                case OtherOutOrderVchtype:
                    {
                        //出入库
                        billBuy = "StockBill";
                    }
                    break;
                case TransferOrderBilltype:
                case TransferOrderBilltype2:
                    {
                        //出入库
                        billBuy = "MoveBill";
                    }
                    break;
            }

            string Sql2 = $@"SELECT p.UserCode as PUserCode,p.FullName as PFullName,p.UsefulLifeDay,p.UsefulLifeMonth,p.ValidityDays,p.ValDateType,
                                     case a.Unit
			                            when  1  then p.Unit1 
			                            when  2  then p.Unit2
			                            else  p.Unit3
			                           end as SaleUnitName,
                                    s.UserCode as KUserCode,pc.RetailPrice,pc.CommRetailPrice,a.*
                                    FROM {billBuy} a WITH(NOLOCK)
                                    left join ptype p WITH(NOLOCK) on p.Rec=a.PRec
                                    left join PtypePrice pc WITH(NOLOCK) on p.Rec=pc.PRec
                                    left join Stock s WITH(NOLOCK) on s.Rec=a.KRec 
	                                where a.BillID=@BillID 
	                                order by a.ord asc;";
            db.ClearParam();
            db.AddInParam("BillID", BillID);
            DataTable dt2 = db.GetDataTable(Sql2);
            // A header without lines yields an empty DataSet, the same result as no header.
            if (dt2 == null || dt2.Rows.Count == 0)
            {
                return new DataSet();
            }

            // The tables are named after their source tables. UpdateBillRemark uses these names as
            // the targets of its UPDATE statements when it receives this DataSet.
            dataTable.TableName = billIndex;
            ds.Tables.Add(dataTable.Copy());
            dt2.TableName = billBuy;
            ds.Tables.Add(dt2.Copy());
            return ds;
        }

        /// <summary>
        /// 添加单据主表
        /// 订单回调添加主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexTable"></param>
        /// <param name="param"></param>
        /// <param name="vchType"></param>
        /// <returns></returns>
        public virtual int AddOrderIndex(IDataBase db, DataTable indexTable, ParamCallBack param, string biiNumber, int vchType, int shopId, int inOrOut = 0)
        {
            // The source header is required because every copied field is read from its first row.
            if (indexTable == null || indexTable.Rows.Count < 1)
            {
                throw new WMSException(-2, "未找到单据相关信息！");
            }

            DataRow row = indexTable.Rows[0];
            // The reformatted date is written back to param and used for MoneyDate and YS_Date
            // below.
            param.billDate =param.billDate.IsNullOrWhiteSpace()? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : param.billDate.ToString("yyyy-MM-dd  HH:mm:ss");

            //检查单据是否已导入
            DataTable dtBill = new Order().ExistsBill(db, biiNumber, vchType.ToString());
            // An existing bill with this code and type stops the insert; this check uses code -2,
            // not StopCallBack.
            if (dtBill != null && dtBill.Rows.Count != 0)
            {
                throw new WMSException(-2, "单据[" + biiNumber + "]已添加！");
            }

            // The source header row is changed in place: KRec becomes the resolved warehouse
            // whenever one exists.
            row["KRec"] = (param.raldalinConfigErp.KtypeInfo.Krec.IsNullOrEmpty() ? row["KRec"].ToString() : param.raldalinConfigErp.KtypeInfo.Krec);
            string JSBRec = "";
            IConfig iconfig = SyncFactory.GetConfig(shopId.ToString());
            // JSBRec, PosId and DtypeID stay empty strings when their lookups return null.
            BtypeInfo bt = iconfig.GetBtypeInfoByBrec(db, row["BRec"].ToString());
            if (bt != null)
            {
                JSBRec = bt.BtypeID2;
            }
            string PosId = "";
            var ent = GetErpPosByEcShopUserId(db, row["BRec"].ToInt32IfNull(0));
            if (ent != null)
            {
                PosId = ent.BtypeID3;
            }
            string DtypeID = "";
            EtypeInfo eti = iconfig.GetEmployeeInfoByErec(db, row["ERec"].ToString());
            if (eti != null)
            {
                DtypeID = eti.DtypeID;
            }

            // BillDate on the source row is replaced by GetBillDate's result, computed from the
            // configuration's ExtInfo, the callback date and the source date.
            row["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, row["BillDate"].ToString(), "yyyy-MM-dd");

            db.AddInParam("BillDate", row["BillDate"]);

            db.AddInParam("BillCode", biiNumber);
            db.AddInParam("BillType", vchType);
            // The comment records the source bill number before the callback remark, and is split
            // by the SummaryOrComment rule together with the source's own comment and explain.
            var dic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, $"原单:{param.ERPBillNo} 第三方回写生成 " + param.remark, row["Comment"].ToString(), row["explain"].ToString());
            db.AddInParam("Comment", dic["Summary"]);
            db.AddInParam("explain", dic["Comment"]);
            db.AddInParam("ARec", 0);
            db.AddInParam("BREc", row["BRec"]);
            db.AddInParam("ERec", row["ERec"]);
            // For transfers the direction decides which side gets the resolved warehouse, matching
            // AddTransferOrderDetail. Other types take the resolved warehouse as KRec and keep any
            // source KRec2.
            if (vchType == TransferOrderBilltype || vchType == TransferOrderBilltype2)
            {
                if (inOrOut == 1)
                {
                    db.AddInParam("KRec", row["KRec"]);
                    db.AddInParam("KRec2", param.raldalinConfigErp.KtypeInfo?.Krec);
                }
                else
                {
                    db.AddInParam("KRec", param.raldalinConfigErp.KtypeInfo?.Krec);
                    db.AddInParam("KRec2", row["KRec2"]);
                }
            }
            else
            {
                db.AddInParam("KRec", param.raldalinConfigErp.KtypeInfo?.Krec);
                if (row.Table.Columns.Contains("KRec2"))
                    db.AddInParam("KRec2", row["KRec2"]);
                else
                    db.AddInParam("KRec2", "");
            }
            

            // The check state is copied when the source header has a CheckE column. Otherwise the
            // source employee is named as checker and the bill is unchecked.
            if (row.Table.Columns.Contains("CheckE"))
            {
                db.AddInParam("CheckE", row["CheckE"]);
                db.AddInParam("ifchecked", row["ifchecked"]);
            }
            else
            {
                db.AddInParam("CheckE", row["ERec"]);
                db.AddInParam("ifchecked", 0);
            }

            db.AddInParam("BillE", row["ERec"]);
            //表头合计数量金额赋值为0,由过账处理
            db.AddInParam("TotalMoney", 0);
            db.AddInParam("TotalQty", 0);

            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("BenefitMoney", 0);
            db.AddInParam("jsyetotal", 0);
            // Tax is copied from the source header, 0 when empty.
            db.AddInParam("Tax", row["Tax"].ToDecimalIfNull(0));
            int billType = row["billType"].ToInt32IfNull(0);
            int orderId = 0;
            // A bill made from an order links to that order's BillID; a bill made from another
            // bill keeps that bill's OrderId. Example: a receipt copied from purchase order BillID
            // 500 gets OrderId 500.
            if (billType == BuyOrderVchtype || billType == SaleVchtype)
            {
                orderId =  row["BillID"].ToInt32IfNull(0);
            }
            else
            {
                orderId = row["OrderId"].ToInt32IfNull(0);
            }
            db.AddInParam("OrderId", orderId);
            db.AddInParam("posid", PosId);
            db.AddInParam("MoneyDate", param.billDate);
            db.AddInParam("QualityStatus", 0);
            db.AddInParam("GSPID", 0);
            db.AddInParam("UniqueBillid", Guid.NewGuid().ToString());
            db.AddInParam("BillStatus", 0);
            db.AddInParam("PrintTime", 0);
            db.AddInParam("nSysFlag", 0);
            db.AddInParam("NextBillId", null);
            db.AddInParam("OfficeId", 0);
            db.AddInParam("OutStockLaw", 0);
            // The send way comes from the business unit found by the source BRec, and is empty
            // when none was found.
            db.AddInParam("SendWay", (bt == null ? "" : bt.SendWay));
            db.AddInParam("RedBillid", null);
            db.AddInParam("BillDetailCount", param.detail.Count);
            db.AddInParam("InvoiceID", null);
            db.AddInParam("HandOverTime", null);
            db.AddInParam("invoice", "");
            db.AddInParam("JsFlag", "");
            db.AddInParam("BillID", 0);
            db.AddInParam("KeepBillID", 0);
            db.AddInParam("flag", 0);
            db.AddInParam("DRec", DtypeID);
            db.AddInParam("VipCardID", 0);
            db.AddInParam("BTYPEAttorneyid", 0);
            // Delivery fields are copied from the source header, while YS_Date takes the callback
            // bill date.
            db.AddInParam("YS_Weway", row["YS_Weway"]);
            db.AddInParam("YS_ADDR", row["YS_ADDR"]);
            db.AddInParam("YS_DW", row["YS_DW"]);
            db.AddInParam("YS_Date", param.billDate);
            db.AddInParam("YS_WKFS", "");
            db.AddInParam("YS_WKZT", "");
            db.AddInParam("YS_DHWD", "");
            db.AddInParam("CGJLSinge", "");
            db.AddInParam("ZGJLSinge", "");
            db.AddInParam("TSChecker", 0);
            db.AddInParam("IPAddress", "");
            db.AddInParam("ComputerName", "");
            db.AddInParam("LoginUserID", row["ERec"]);
            db.AddInParam("Auditid", 0);
            db.AddInParam("WTPosid", 0);
            db.AddInParam("pricetype", 0);
            db.AddInParam("costrate", 0);
            
            db.AddInParam("JSBRec", JSBRec);
            db.AddInParam("DealBlackJGM", 0);
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            // The procedure's return value is the new BillID that callers test against 1.
            return db.GetReturnValue<int>();
        }

        /// <summary>
        /// 添加采购单单据明细
        /// 订单回调添加明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexTable"></param>
        /// <param name="param"></param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual string AddOrderBuyDetail(IDataBase db, DataTable indexTable, DataTable detailTable, ParamCallBack param, int indexId, int vchType, int shopId)
        {
            // An empty callback line list returns a message, and the caller rolls back.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            if (detailTable == null || detailTable.Rows.Count < 1)
            {
                return "未找到单据明细";
            }
            #region 处理订单数据
            //订单数量
            List<ParamCallBackDetail> detailList = param.detail;

            DataRow row = null;

            #region 获取单位信息
            // Collects the source lines' product ids so that units are fetched once.
            List<string> ids = new List<string>();
            foreach (DataRow item in detailTable.Select())
            {
                if (!ids.Contains(item["PRec"]))
                {
                    ids.Add(item["PRec"].ToString());
                }
            }

            //获取商品单位
            DataTable tmpDtUnit = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ids.ToJoinSqlString());
            if (tmpDtUnit == null || tmpDtUnit.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }
            #endregion 单位

            #region 写入单据明细

            RaldalinStorageRelations raldalin = new RaldalinStorageRelations();
            ParamConfig config = new ParamConfig();
            config.shopId = shopId;
            IStock stock = SyncFactory.GetStock(shopId.ToString());
            decimal indexTotal = 0;
            decimal totalQty = 0;
            DataRow[] rows = null;
            int ord = 1;
            foreach (ParamCallBackDetail backDetail in detailList)
            {
                rows = null;
                if (!backDetail.erpdetailId.IsNullOrWhiteSpace())
                {
                    // When the WMS gives the original line ord, the line is matched by ord plus
                    // SKU. If that finds nothing, the match falls back to SKU alone.
                    rows = detailTable.Select("ord='" + backDetail.erpdetailId + "' and PUserCode='" + backDetail.skuNo + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    rows = detailTable.Select("PUserCode='" + backDetail.skuNo + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    return "明细中找不到商品编号:" + backDetail.skuNo;
                }
                DataRow unitRow = GetUnit(rows[0]["PRec"].ToString(), tmpDtUnit, new List<ParamCallBackDetail>() { backDetail });
                // The source line with the same unit name as the chosen unit is preferred;
                // otherwise the first match is used.
                row = rows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (row == null)
                {
                    row = rows[0];
                }

                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
                raldalin.ERPType = row["KRec"].ToString();

                // The warehouse is looked up again when the line storage differs from the callback
                // storage or from the source line's warehouse code.
                if (backDetail.storageNo != param.storageNo || backDetail.storageNo != row["KUserCode"].ToString())
                {
                    config.shopId = shopId;
                    config.storageNo = backDetail.storageNo;
                    config.erpBillKtypeId = row["KRec"].ToString();
                    RaldalinConfigErp raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
                    raldalin.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }

                //转成主单位
                QFOrderTaxHelper helper = QFOrderTaxHelper.GetBackTaxHelper(backDetail, row, unitRow);

                //查找批次信息
                GoodsBatchQuery goodsBatch = GetGoodsBatchInfo(db, stock, row, param.orderTypeCode, vchType, backDetail);

                //批处理模式 sql语句参数
                db.AddInParam("BillID", indexId);
                db.AddInParam("KRec", raldalin.ERPType);
                db.AddInParam("GRec", 0);
                db.AddInParam("PRec", row["PRec"]);
                db.AddInParam("Qty", helper.qty);
                db.AddInParam("AssQty", helper.MQty);
                totalQty += helper.MQty;
                db.AddInParam("SalePrice", helper.Price);
                db.AddInParam("AssSalePrice", helper.MPrice);
                db.AddInParam("discount", helper.disCount);
                db.AddInParam("DiscountPrice", helper.disPrice);
                db.AddInParam("AssDiscountPrice", helper.MdisPrice);
                db.AddInParam("total", helper.Money);
                db.AddInParam("tax", helper.tax);
                db.AddInParam("TaxPrice", helper.TaxedPrice);
                db.AddInParam("AssTaxPrice", helper.MTaxedPrice);
                db.AddInParam("TaxTotal", helper.TaxedMoney);
                indexTotal += helper.TaxedMoney;

                db.AddInParam("CostPrice", goodsBatch.price <= 0 ? helper.Price : goodsBatch.price);
                db.AddInParam("jobnumber", goodsBatch.JobNumber);
                db.AddInParam("OutFactoryDate", goodsBatch.OutFactoryDate.IsNullOrWhiteSpace() ? null : goodsBatch.OutFactoryDate);
                db.AddInParam("ValidityPeriod", goodsBatch.UsefulEndDate.IsNullOrWhiteSpace() ? null : goodsBatch.UsefulEndDate);
                #region 三期存储过程新增参数
                db.AddInParam("JobCode", goodsBatch.JobCode.IsNullOrWhiteSpace() ? "" : goodsBatch.JobCode);
                db.AddInParam("GermJobnumber", goodsBatch.GermJobNumber.IsNullOrWhiteSpace() ? "" : goodsBatch.GermJobNumber);
                db.AddInParam("CheckReportNo", goodsBatch.CheckReportNo.IsNullOrWhiteSpace() ? "" : goodsBatch.CheckReportNo);
                #endregion
                // The provider comes from the source line's ProviderId column when the line table
                // has one, otherwise from the source header's BRec.
                int ProviderId = row.Table.Columns.Contains("ProviderId") ? row["ProviderId"].ToInt32IfNull(0) : indexTable.Rows[0]["BRec"].ToInt32IfNull(0);
                db.AddInParam("ProviderId", ProviderId);
                db.AddInParam("ptypeSource", 0);

                db.AddInParam("comment", OrderImportUtil.SubOrderCommentLength(backDetail.remark, 255));

                db.AddInParam("Eligible", "合格");
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                db.AddInParam("RetailPrice", helper.RetailPrice);
                db.AddInParam("ord", ord);
                ord++;
                db.AddInParam("BackQty", 0);

                //唯一序列号
                string sc = goodsBatch.GoodsBatchID.IsNullOrEmpty() ? Guid.NewGuid().ToString() : goodsBatch.GoodsBatchID;

                db.AddInParam("StockUniqueId", sc);
                // Gift lines are forced to PriceType 1; other lines keep the source line's price
                // type.
                db.AddInParam("PriceType", GoodsIsGift(backDetail.goodsStatus) ? 1 : row["PriceType"]);
                db.AddInParam("InvoceTotal", 0);
                db.AddInParam("backreason", "");
                db.AddInParam("CheckResult", "合格");//验收结果
                #region 处理新订单参数
                //全新的出库单增加参数
                db.AddInParam("SNTEXT", "");
                db.AddInParam("JGMqty", 0);
                #endregion

                db.AddReturnParam();
                // A negative return from GP_InsertBuyBill stops the loop and leads to a rollback.
                db.ExecProc("GP_InsertBuyBill");
                if (db.GetReturnValue<int>() < 0)
                {
                    return "导入订单明细失败【" + backDetail.skuName + "】";
                }
            }

            // The header totals are written after every line was inserted.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={indexTotal} where billID={indexId} and billtype={vchType};");
            #endregion 单据明细
            #endregion
            return "";
        }

        /// <summary>
        /// 添加销售出库单单据明细
        /// 订单回调添加明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexTable"></param>
        /// <param name="param"></param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual string AddOrderSaleDetail(IDataBase db, DataTable indexTable, DataTable detailTable, ParamCallBack param, int indexId, int vchType, int shopId)
        {
            // An empty callback line list returns a message, and the caller rolls back.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            if (detailTable == null || detailTable.Rows.Count < 1)
            {
                return "未找到单据明细";
            }

            #region 处理订单数据
            //订单数量
            List<ParamCallBackDetail> detailList = param.detail;

            DataRow row = null;

            #region 获取单位信息
            List<string> ids = new List<string>();
            // Collects the source lines' product ids for one unit lookup.
            foreach (DataRow item in detailTable.Select())
            {
                if (!ids.Contains(item["PRec"]))
                {
                    ids.Add(item["PRec"].ToString());
                }
            }

            //获取商品单位
            DataTable tmpDtUnit = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ids.ToJoinSqlString());
            if (tmpDtUnit == null || tmpDtUnit.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }
            #endregion 单位

            #region 写入单据明细

            RaldalinStorageRelations raldalin = new RaldalinStorageRelations();

            ParamConfig config = new ParamConfig();
            config.shopId = shopId;
            IStock stock = SyncFactory.GetStock(shopId.ToString());
            decimal indexTotal = 0;
            decimal totalQty = 0;
            DataRow[] rows = null;
            int ord = 1;
            foreach (ParamCallBackDetail backDetail in detailList)
            {
                rows = null;
                if (!backDetail.erpdetailId.IsNullOrWhiteSpace())
                {
                    // Lines are matched on source ord plus SKU first, then on SKU alone.
                    rows = detailTable.Select("ord='" + backDetail.erpdetailId + "' and PUserCode='" + backDetail.skuNo + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    rows = detailTable.Select("PUserCode='" + backDetail.skuNo + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    return "明细中找不到商品编号:" + backDetail.skuNo;
                }
                DataRow unitRow = GetUnit(rows[0]["PRec"].ToString(), tmpDtUnit, new List<ParamCallBackDetail>() { backDetail });
                row = rows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (row == null)
                {
                    row = rows[0];
                }

                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
                raldalin.ERPType = row["KRec"].ToString();

                // The warehouse is looked up again when the storage numbers differ from the
                // callback's or from the source line's warehouse code.
                if (backDetail.storageNo != param.storageNo || backDetail.storageNo != row["KUserCode"].ToString())
                {
                    config.shopId = shopId;
                    config.storageNo = backDetail.storageNo;
                    config.erpBillKtypeId = row["KRec"].ToString();
                    RaldalinConfigErp raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
                    raldalin.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }

                //转成主单位
                QFOrderTaxHelper helper = QFOrderTaxHelper.GetBackTaxHelper(backDetail, row, unitRow);

                //查找批次信息
                GoodsBatchQuery goodsBatch = GetGoodsBatchInfo(db, stock, row, param.orderTypeCode, vchType, backDetail);

                // An empty batch number stops the bill with a message naming the SKU.
                if (goodsBatch == null || goodsBatch.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + backDetail.skuNo + " 批号信息错误";
                }

                //批处理模式 sql语句参数
                db.AddInParam("BillID", indexId);
                db.AddInParam("KRec", raldalin.ERPType);
                db.AddInParam("GRec", 0);
                db.AddInParam("PRec", row["PRec"]);
                db.AddInParam("Qty", helper.qty);
                db.AddInParam("AssQty", helper.MQty);
                totalQty += helper.MQty;
                db.AddInParam("SalePrice", helper.Price);
                db.AddInParam("AssSalePrice", helper.MPrice);
                db.AddInParam("discount", helper.disCount);
                db.AddInParam("DiscountPrice", helper.disPrice);
                db.AddInParam("AssDiscountPrice", helper.MdisPrice);
                db.AddInParam("total", helper.Money);
                db.AddInParam("tax", helper.tax);
                db.AddInParam("TaxPrice", helper.TaxedPrice);
                db.AddInParam("AssTaxPrice", helper.MTaxedPrice);
                db.AddInParam("TaxTotal", helper.TaxedMoney);
                indexTotal += helper.TaxedMoney;

                db.AddInParam("CostPrice", goodsBatch.price <= 0 ? helper.Price : goodsBatch.price);
                db.AddInParam("jobnumber", goodsBatch.JobNumber);
                db.AddInParam("OutFactoryDate", goodsBatch.OutFactoryDate.IsNullOrWhiteSpace() ? null : goodsBatch.OutFactoryDate);
                db.AddInParam("ValidityPeriod", goodsBatch.UsefulEndDate.IsNullOrWhiteSpace() ? null : goodsBatch.UsefulEndDate);
                #region 三期存储过程新增参数
                db.AddInParam("JobCode", goodsBatch.JobCode.IsNullOrWhiteSpace() ? "" : goodsBatch.JobCode);
                db.AddInParam("GermJobnumber", goodsBatch.GermJobNumber.IsNullOrWhiteSpace() ? "" : goodsBatch.GermJobNumber);
                db.AddInParam("CheckReportNo", goodsBatch.CheckReportNo.IsNullOrWhiteSpace() ? "" : goodsBatch.CheckReportNo);
                #endregion
                // The provider comes only from the batch, and is 0 when the batch has none.
                db.AddInParam("ProviderId", goodsBatch.GoodsOrderID.ToInt32IfNull(0));
                db.AddInParam("ptypeSource", 0);

                db.AddInParam("comment", OrderImportUtil.SubOrderCommentLength(backDetail.remark, 255));
                db.AddInParam("Eligible", "合格");
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                db.AddInParam("RetailPrice", helper.RetailPrice);
                db.AddInParam("ord", ord);
                ord++;
                db.AddInParam("BackQty", 0);

                //唯一序列号
                string sc = goodsBatch.GoodsBatchID.IsNullOrEmpty() ? Guid.NewGuid().ToString() : goodsBatch.GoodsBatchID;
                db.AddInParam("StockUniqueId", sc);

                // Gift lines get PriceType 1; the others keep the source line's value.
                db.AddInParam("PriceType", GoodsIsGift(backDetail.goodsStatus) ? 1 : row["PriceType"]);
                db.AddInParam("InvoceTotal", 0);
                db.AddInParam("backreason", "");

                #region 全新的出库单增加参数
                db.AddInParam("OLDBILLCODE", "");
                db.AddInParam("SNTEXT", "");
                db.AddInParam("JGMqty", "");
                #endregion

                db.AddReturnParam();
                // A negative return from GP_InsertSaleBill stops the loop.
                db.ExecProc("GP_InsertSaleBill");
                if (db.GetReturnValue<int>() < 0)
                {
                    return "导入订单明细失败【" + backDetail.skuName + "】";
                }
            }

            // The header totals are written once after the loop.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={indexTotal} where billID={indexId} and billtype={vchType};");
            #endregion
            #endregion
            return "";
        }


        /// <summary>
        /// 获取仓库对应的网点配送单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public virtual BtypeInfo GetErpPosByEcShopUserId(IDataBase db, int brec)
        {
            // Finds the non-deleted point of sale linked to business unit brec and returns it as a
            // BtypeInfo. PosId lands in BtypeID3, which AddOrderIndex writes as posid.
            string sql = @"
               select SendWay,convert(varchar,BRec) as btypeid,Brec,convert(varchar,PosId) as btypeid3,convert(varchar,KRec) as ktypeId
                from PosInfo b where deleted=0 and
                PosToBTypeRec =@rec;";
            db.AddInParam("rec", brec);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 匹配最佳单位
        /// 在单位匹配成功后调用
        /// </summary>
        /// <param name="ptypeid"></param>
        /// <param name="unitTable"></param>
        /// <param name="listBackDetail"></param>
        /// <returns></returns>
        public override DataRow GetUnit(string ptypeid, DataTable unitTable, List<ParamCallBackDetail> listBackDetail)
        {
            #region 初始化参数
            DataRow row = null;
            // Unit rows are selected where Rec equals the product id; a null unit table gives no
            // rows.
            DataRow[] rows = unitTable?.Select("Rec = '" + ptypeid + "'");
            #endregion

            // A product without unit rows throws with the first detail's product name.
            if (rows == null || rows.Count() == 0)
            {
                throw new WMSException(-2, "未找到商品[" + listBackDetail[0].skuName + "]相关单位信息！");
            }


            //匹配最佳单位
            foreach (var item in listBackDetail)
            {
                // The match tries, in order: same name and rate; same rate with any non-empty
                // name; same name with any rate. Example: assUnit "box" with rate 12, against rows
                // (piece, 1) and (carton, 12), fails the first step and picks carton in the
                // second.
                row = rows.Where(p => p["UnitName"].ToString() == item.assUnit &&
                p["UnitRate"].ToDecimalIfNull(0) == item.unitRate.ToDecimalIfNull(0)).FirstOrDefault();
                if (row == null || row["UnitName"].IsNull())
                {
                    row = rows.Where(p => p["UnitRate"].ToDecimalIfNull(0) == item.unitRate.ToDecimalIfNull(0) && p["UnitName"].ToStringIfNull("") != "").FirstOrDefault();
                }
                if (row == null || row["UnitName"].IsNull())
                {
                    row = rows.Where(p => p["UnitName"].ToString() == item.assUnit).FirstOrDefault();
                }
                if (row == null || row["UnitName"].IsNull())
                {
                    throw new WMSException(-2, "未找到商品[" + item.skuName + "]相关单位[" + item.assUnit + "]！");
                }
                // All callers in this class pass a one-element list, so the loop ends after one
                // pass, either by break or by exception.
                if (row != null && row["UnitName"].IsNotNull())
                {
                    break;
                }
            }

            return row;
        }

        /// <summary>
        /// 查找商品批次信息
        /// 在单位匹配成功后调用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="stock"></param>
        /// <param name="row"></param>
        /// <param name="orderTypeCode"></param>
        /// <param name="vchtype"></param>
        /// <param name="backDetail"></param>
        /// <returns></returns>
        public virtual GoodsBatchQuery GetGoodsBatchInfo(IDataBase db, IStock stock, DataRow row, string orderTypeCode, int vchtype, ParamCallBackDetail backDetail)
        {
            // Starts from the callback's batch number and dates; inbound types return these values
            // as they are.
            GoodsBatchQuery goodsBatch = new GoodsBatchQuery();

            #region 赋值批次值
            if (!backDetail.batchNumber.IsNullOrEmpty())
            {
                goodsBatch.JobNumber = backDetail.batchNumber;
            }
            if (!backDetail.manufactureDate.IsNullOrEmpty())
            {
                goodsBatch.OutFactoryDate = backDetail.manufactureDate;
            }
            if (!backDetail.validityDate.IsNullOrEmpty())
            {
                goodsBatch.UsefulEndDate = backDetail.validityDate;
            }
            //补充批次副表字段
            goodsBatch.JobCode = "";
            goodsBatch.GermJobNumber = "";
            // CheckReportNo and Registration are taken only when the row has those columns. The
            // scratch rows built by the bill detail methods do not have them.
            goodsBatch.CheckReportNo = row.Table.Columns.Contains("CheckReportNo") ? row["CheckReportNo"].ToString() : "";
            goodsBatch.Registration = row.Table.Columns.Contains("Registration") ? row["Registration"].ToString() : "";
            goodsBatch.price = 0M;
            #endregion

            //查找批次信息
            QueryGoodsBatchParam queryParam = new QueryGoodsBatchParam();
            // The query reads PRec, KRec, BRec and ERec from the row, so any row passed in must
            // carry all four columns.
            queryParam.ptypeId = row["PRec"].ToString();
            queryParam.ktypeId = row["KRec"].ToString();
            queryParam.BRec = row["BRec"].ToString();
            queryParam.jobNumber = backDetail.batchNumber;
            queryParam.usefulEndDate = backDetail.validityDate;
            queryParam.BillType = vchtype;
            queryParam.Qty = backDetail.qty.ToDecimalIfNull(0);
            queryParam.AssQty = backDetail.assQty.ToDecimalIfNull(0);
            queryParam.UserRec = row["ERec"].ToString();
            #region 判断单据类型
            // Sales returns use QueryType 1 and the outbound types use 2. Any other type, such as
            // a transfer, leaves QueryType at its default.
            switch (vchtype)
            {
                case SaleReturnVchtype:
                    {
                        queryParam.QueryType = 1;
                        break;
                    }
                case BuyVchtype:
                case OtherInOrderVchtype:
                    {
                        //入库单直接使用回传的批次
                        return goodsBatch;
                    }
                case BuyReturnVchtype:
                case SalenVchtype:
                case OtherOutOrderVchtype:
                    {
                        queryParam.QueryType = 2;
                        break;
                    }
            }
            #endregion
            // The stock result replaces the preset object entirely. The callback dates and the
            // values set above survive only if the lookup returns them.
            goodsBatch = stock.GetGoodsBatchInfoByPtype(db, queryParam);
            // A requested batch number that the lookup does not return exactly is an error. With
            // no requested batch, any returned batch is accepted.
            if ( !queryParam.jobNumber.IsNullOrEmpty() && goodsBatch.JobNumber != queryParam.jobNumber)
            {
                throw new WMSException(-2, "未找到商品[" + backDetail.skuName + "]相关批次[" + queryParam.jobNumber + "]信息！");
            }

            return goodsBatch;
        }

        /// <summary>
        /// Checks the callback expiry dates against the sysdata flags and throws on the first line
        /// that fails. Only the purchase receipt and sales return types have checks. A line is
        /// refused when its expiry date is today or earlier, or, with near control on, when expiry
        /// minus the product's ValidityDays is today or earlier.
        /// </summary>
        public virtual void CheckOverValid(DataTable sysdata, List<ParamCallBackDetail> detail, DataTable orderDetail, int vchType)
        {
            // With no sysdata rows or no callback lines, nothing is checked.
            if (sysdata == null || sysdata.Rows.Count == 0 || detail == null || detail.Count == 0)
            {
                return;
            }

            // Each flag is read as an integer from its sysdata row; a missing row counts as 0,
            // which turns that check off.
            DataRow row = sysdata.Select("subname='BuyOverValidCtl'").FirstOrDefault();
            //采购，是否警示"入库单到货效期校验
            int BuyOverValidCtl = 0;
            if (row != null)
            {
                BuyOverValidCtl = row["subvalue"].ToInt32IfNull(0);
            }

            row = sysdata.Select("subname='buynearControl'").FirstOrDefault();
            int buynearControl = 0;
            if (row != null)
            {
                buynearControl = row["subvalue"].ToInt32IfNull(0);
            }

            row = sysdata.Select("subname='SaleBackCheckOverValid'").FirstOrDefault();
            int SaleBackCheckOverValid = 0;
            if (row != null)
            {
                SaleBackCheckOverValid = row["subvalue"].ToInt32IfNull(0);
            }
            row = sysdata.Select("subname='SaleBackNearControl'").FirstOrDefault();
            int SaleBackNearControl = 0;
            if (row != null)
            {
                SaleBackNearControl = row["subvalue"].ToInt32IfNull(0);
            }

            DateTime ValidityDate;
            int days = 0;
            foreach (var backDetail in detail)
            {
                // Lines without a validity date are skipped.
                if (!backDetail.validityDate.IsNullOrWhiteSpace())
                {
                    // The source line is found by SKU only, and its ValidityDays sets the
                    // near-expiry window.
                    DataRow r = orderDetail.Select("PUserCode='" + backDetail.skuNo + "'").FirstOrDefault();
                    if (vchType == BuyVchtype && BuyOverValidCtl != 0)
                    {
                        ValidityDate = backDetail.validityDate.ToDateTimeIfNull(new DateTime());
                        // Only the date part is compared, so an expiry date equal to today already
                        // counts as expired.
                        if (ValidityDate.Date <= DateTime.Now.Date)
                        {
                            throw new WMSException(-2, $"商品:{ backDetail.skuName}的效期已经过期，不能入库");
                        }
                        days = r["ValidityDays"].ToInt32IfNull(0);
                        if (buynearControl != 0 && days > 0)
                        {
                            // Example: an expiry 20 days from today with ValidityDays 30 moves the
                            // check date to 10 days ago. That is not after today, so days becomes
                            // 30 minus 10, and the message reports 20 days.
                            ValidityDate = ValidityDate.AddDays(-days);
                            if (ValidityDate.Date <= DateTime.Now.Date)
                            {
                                days = days - (DateTime.Now - ValidityDate).Days;
                                throw new WMSException(-2, $"商品:{ backDetail.skuName}的效期在{days}天后过期，不能入库");
                            }
                        }
                    }
                    else if (vchType == SaleReturnVchtype && SaleBackCheckOverValid != 0)
                    {
                        // The sales-return branch uses the same two steps as the purchase branch,
                        // with the SaleBackCheckOverValid and SaleBackNearControl flags.
                        ValidityDate = backDetail.validityDate.ToDateTimeIfNull(new DateTime());
                        if (ValidityDate.Date <= DateTime.Now.Date)
                        {
                            throw new WMSException(-2, $"商品:{ backDetail.skuName}的效期已经过期，不能入库");
                        }
                        days = r["ValidityDays"].ToInt32IfNull(0);
                        if (SaleBackNearControl != 0 && days > 0)
                        {
                            ValidityDate = ValidityDate.AddDays(-days);
                            if (ValidityDate.Date <= DateTime.Now.Date)
                            {
                                days = days - (DateTime.Now - ValidityDate).Days;
                                throw new WMSException(-2, $"商品:{ backDetail.skuName}的效期在{days}天后过期，不能入库");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 单据过账
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billIndex"></param>
        /// <param name="ERec"></param>
        public virtual void BackToPass(IDataBase db, string billCode, int billIndex, int ERec, int vchtype)
        {
            #region 单据过账
            try
            {
                //初始化
                if (string.IsNullOrEmpty(billCode))
                {
                    // A bill with no code is refused before any procedure call.
                    throw new WMSException(-1, "参数错误");
                }

                db.AddInParam("BillId", billIndex);
                // The ERec passed by the caller is recorded as the auditor; the sale, buy and
                // other add methods pass 0.
                db.AddInParam("Audit", ERec);
                // szPId is an in/out parameter that carries the bill code into Gp_Auditing.
                db.AddInOutParam("szPId", DbType.String, 50, billCode);
                //bReCreateBill 为1 的时候会自动生成成本单
                db.AddInParam("bReCreateBill", 0);
                db.AddReturnParam();
                db.ExecProc("Gp_Auditing");
                // A negative return code means the posting was refused.
                if (db.GetReturnValue<int>() < 0)
                {
                    throw new WMSException(StopCallBack, "过账失败");
                }
            }
            catch (Exception ex)
            {

                // Every failure, including the one thrown just above, is wrapped again with
                // StopCallBack and the posting-failure prefix. Callers therefore see only
                // WMSException from this method.
                throw new WMSException(StopCallBack, "过账失败:" + ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Moves payment rows to the new BillID, then runs gp_DeleteBillUpdateLink with the old id,
        /// the new id and the type. For the callers in this class, both steps run inside the
        /// caller's transaction.
        /// </summary>
        public virtual void DeleteBillUpdate(IDataBase db, int oldBillID,int newBillID,int billType)
        {
            //BillUpdate数据从旧单据添加到新单据
            updatePayInfo(db, oldBillID, newBillID);
            db.AddInParam("OldBillID", oldBillID);
            db.AddInParam("NewBillID", newBillID);
            db.AddInParam("BillType", billType);
            db.ExecProc("gp_DeleteBillUpdateLink");
        }


        /// <summary>
        /// The mapping from upload order type to ERP type code is delegated to QFHelper.
        /// </summary>
        public override string GetErpBillType(EnumUpOrderType upOrderType)
        {
            return QFHelper.GetErpVchType(upOrderType);
        }


        /// <summary>
        /// Appends the quantities from the callback to the comments of an existing bill instead of
        /// creating a new bill. Each source line gets the assist quantities of the callback lines
        /// that match it, and then the header's comment and explain are rewritten. Returns the ERP
        /// bill number and throws when no line matched.
        /// </summary>
        public override string UpdateBillRemark(IDataBase db, int shopID, ParamCallBack param, DataSet dataSet, int orderType, EnumUpOrderType upOderType)
        {
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到单据相关信息！");
            }
            DataTable indexTable = dataSet.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到单据明细相关信息！");
            }

            DataTable detailTable = dataSet.Tables[1];

            List<ParamCallBackDetail> backDetails = new List<ParamCallBackDetail>();
            string sql = "";
            int i = 0;

            List<ParamCallBackDetail> paramDetails = param.detail;
            // The loop runs over the source lines, so a callback line matched only by SKU is
            // applied to every source line with that SKU.
            var dataRows = detailTable.Select();
            string tableName = detailTable.TableName;
            foreach (DataRow row in dataRows)
            {
                // A match on source ord plus SKU is tried first; if it finds nothing, every
                // callback line with the SKU is used.
                backDetails = paramDetails.Where(p =>
                (p.erpdetailId == row["ord"].ToString() && p.skuNo == row["pusercode"].ToString())).ToList();
                if (backDetails == null || backDetails.Count == 0)
                {
                    backDetails = paramDetails.Where(p => p.skuNo == row["pusercode"].ToString()).ToList();
                }
                if (backDetails != null && backDetails.Count != 0)
                {
                    var strAssQty = "";
                    foreach (ParamCallBackDetail backDetail in backDetails)
                    {
                        // Example: two matched callback lines with assQty 2 and 3 in unit "box"
                        // give the text "2box 3box " after the inbound or outbound label.
                        strAssQty += backDetail.assQty.ToDecimalIfNull(0).ToString() + backDetail.assUnit + " ";
                    }
                    //加备注回去
                    db.AddInParam("Comment_" + i, OrderImportUtil.SubOrderCommentLength($"{row["Comment"]} 第三方回写:{(orderType == 1 ? "入库" : "出库")}{strAssQty}", 255));
                    // Each statement gets its own numbered parameter, so all lines are sent in one
                    // ExecSQL batch. The target table is the detail table's name, with BillID,
                    // PRec and ord identifying the row.
                    sql += $@"update {tableName} set Comment=@Comment_{i}  where BillID={row["BillID"].ToString()} and PRec='{row["PRec"]}' and ord='{row["ord"].ToString()}';";
                    i++;
                }
            }
            // No matched line means nothing would be written, so the call fails before touching
            // the header.
            if (sql.IsNullOrEmpty())
            {
                throw new WMSException(-2, "单据回写明细数据为空");
            }
            if (!db.ExecSQL(sql))
            {
                throw new WMSException(-2, "回写单据明细失败");
            }

            string cmt = $"原单:{param.ERPBillNo} 第三方回写生成 ";
            // The header's summary and comment are built by GetSummaryOrComment from the source
            // bill number, the callback remark and the existing values. They are written to the
            // table named by the header table.
            var dic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, cmt + param.remark, indexTable.Rows[0]["Comment"].ToString(), indexTable.Rows[0]["explain"].ToString());
            db.AddInParam("Comment", dic["Summary"]);
            db.AddInParam("explain", dic["Comment"]);
            db.ExecSQL($"update {indexTable.TableName} set Comment=@Comment,explain=@explain where BillID={indexTable.Rows[0]["BillID"]};");
            return param.ERPBillNo;
        }
    }
}
