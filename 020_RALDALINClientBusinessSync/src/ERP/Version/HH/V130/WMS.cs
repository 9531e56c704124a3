/*
 * Turns warehouse-system (WMS) callbacks into ERP bills for purchase orders, purchase receipts and
 * sales returns, in a WMS class that implements Interface.IWMS. Each callback checks bill numbers,
 * then creates or updates the ERP bill inside a database transaction through helpers such as
 * AddErpBuyOrder, AddErpBuy, AddInfo and AddDetail. After that, it posts the bill with
 * Order.BackToPass when IsBackToPass or the isDraft flag calls for it. Overloads taking only
 * ParamCallBack build their own RaldalinUpOrderBase record and save it with UpdateUpOrder;
 * overloads that receive a record only fill its fields and leave saving to the caller.
 * StopCallBack is thrown where the ERP bill already exists, such as a duplicate WMS number or a
 * bill written but not posted.
 */
using System;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIParam;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

using RALDALIN.Client.Business.Sync.CustomEx;
using System.Transactions;
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : Interface.IWMS
    {
        #region GLOBLE

        #region 单据类型
        /// <summary>
        /// 采购订单
        /// </summary>
        public const int BuyOrderVchtype = 7;
        /// <summary>
        /// 采购单
        /// </summary>
        public const int BuyVchtype = 34;
        /// <summary>
        /// 采购退货
        /// </summary>
        public const int BuyReturnVchtype = 6;
        /// <summary>
        /// 销货订单
        /// </summary>
        public const int SalenVchtype = 11;
        /// <summary>
        /// 销售单
        /// </summary>
        public const int SaleVchtype = 8;
        /// <summary>
        /// 销售退货
        /// </summary>
        public const int SaleReturnVchtype = 45;
        /// <summary>
        /// 其它入库
        /// </summary>
        public const int OtherInOrderVchtype = 126;
        /// <summary>
        /// 其它出库
        /// </summary>
        public const int OtherOutOrderVchtype = 139;
        /// <summary>
        /// 调拨单
        /// </summary>
        public const int TransferVchtype = 21;
        /// <summary>
        /// 调拨单2.5版本
        /// </summary>
        public const int TransferVchtype2 = 17;
        /// <summary>
        /// 报溢报损VchType
        /// </summary>
        public const int DisAndAssVchtype = 16;
        /// <summary>
        /// 报损单
        /// </summary>
        protected const int LossReportBillType = 9;

        /// <summary>
        /// 报溢单2.5公式
        /// </summary>
        protected const int OverflowBillType = 14;
        /// <summary>
        /// 库存调整
        /// </summary>
        protected const int InventoryType = 300;
        /// <summary>
        /// 换货单
        /// </summary>
        public const int SaleGoodsExchangeType = 142;
        /// <summary>
        /// 付款单
        /// </summary>
        public const int PaymentBillType = 4;
        #endregion

        #region 单据单据号
        /// <summary>
        /// 领料单
        /// </summary>
        public const int LLDBillType = 152;
        /// <summary>
        /// 退料单
        /// </summary>
        public const int TLDBillType = 153;
        /// <summary>
        /// 完工入库单
        /// </summary>
        public const int WGRKDBillType = 154;
        /// <summary>
        /// 分装拆卸单
        /// </summary>
        public const int FZJGDBCKDBillType = 103;
        /// <summary>
        /// 分装加工单单号Type（分装拆卸单单据与分装加工单单据调用同一方法）
        /// </summary>
        public const int FZJGDBRKDBillType = 102;

        /// <summary>
        /// 组装单
        /// </summary>
        public const int JJDBillType = 71;


        /// <summary>
        /// 拆卸单
        /// </summary>
        public const int JJHCDBillType = 72;


        /// <summary>
        /// 加工单
        /// </summary>
        public const int JCDBillType = 87;

        ///<summary>
        /// 拆卸单
        /// </summary>
        public const int JCHHDBillType = 88;

        #endregion
        #region 字段

        protected const string detailSplitCode = "ǒǜ";
        #endregion
        #endregion

        #region 是否使用新接口方法

        /// <summary>
        /// 是否使用新接口方法
        /// </summary>
        /// <returns></returns>
        public override bool IsNewCallBack()
        {
            return true;
        }

        #endregion

        #region 采购订单

        #region 采购订单回调
        /// <summary>
        /// 确认采购订单接单
        /// </summary>
        /// <param name="param">入库接口参数</param>
        /// <param name="db">连接数据库对象</param>
        /// <returns></returns>
        public override string BuyOrderCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // Holding _lockBuyOrder across number generation, insert and posting makes
            // GetBillNumber and the insert that uses its result run as one unit with respect to
            // any other code holding the same lock object.
            lock (_lockBuyOrder)
            {
                // Both numbers are required; an empty value fails with -2 before any status record
                // is built or written.
                if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
                {
                    throw new WMSException(-2, "请传入单号信息");
                }
                // The status record is built with type BuyOrderCallBack and status 回调.
                // UpdateUpOrder saves it on each WMSException path and on success.
                RaldalinUpOrderBase raldalinUpOrder = CallBackGetRaldalinUpOrder(shopID, param, EnumUpOrderType.BuyOrderCallBack, EnumUpOrderStatus.回调);
                // The new ERP number is obtained outside the transaction, so the catch blocks and
                // the posting step below can also use it.
                string ERPBillNew = GetBillNumber(db, shopID, param.WMSBillNo);//生成新的HH的单号
                try
                {
                    // Only the insert runs in the transaction. Posting happens after commit, so a
                    // posting failure leaves the created bill in place.
                    db.BeginTransaction();
                    if (AddErpBuyOrder(db, param, raldalinUpOrder, ERPBillNew, shopID) == false)
                    {
                        throw new WMSException(-1, "生成采购单错误");
                    }
                    db.CommitTransaction();
                }
                catch (WMSException ex)
                {
                    // Code -999 from the insert counts as completed work rather than failure. The
                    // transaction is committed and the record gets both numbers and IsSync = 1.
                    // The exception is then still rethrown with -999 after the record is saved.
                    if (ex.ErrorCode == -999)
                    {
                        db.CommitTransaction();
                        raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                        raldalinUpOrder.CallBackErpNewOrderNo = ERPBillNew;
                        raldalinUpOrder.IsSync = 1;
                        raldalinUpOrder.Message = ex.Message;
                    }
                    else
                    {
                        // Any other WMSException undoes the insert and stores the failure text on
                        // the record, without setting IsSync here. It is then rethrown with its
                        // original code.
                        db.RollbackTransaction();
                        raldalinUpOrder.Message = "单据回调失败。" + ex.Message;
                    }
                    UpdateUpOrder(db, raldalinUpOrder,1);
                    // The rethrown exception carries the message just saved, so the caller and the
                    // status record show the same text.
                    throw new WMSException(ex.ErrorCode, raldalinUpOrder.Message);
                }
                catch (Exception)
                {
                    // Non-WMS exceptions roll back and propagate unchanged, and the status record
                    // is not updated for them.
                    db.RollbackTransaction();
                    throw;
                }
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = ERPBillNew;
                //过账
                try
                {
                    // IsBackToPass decides from isDraft, the shop and the purchase-order type
                    // whether to post. The posting itself uses the purchase bill type BuyVchtype
                    // against the new ERP number.
                    if (IsBackToPass(db, param.isDraft, shopID, BuyOrderVchtype, 1))
                    {
                        new Order().BackToPass(db, ERPBillNew, BuyVchtype, param.RaldalinConfig.NotVerifyCode);
                    }
                }
                catch (WMSException e)
                {
                    // A posting failure does not undo the committed bill. The message names the
                    // created number and is saved on the record without IsSync. It is then thrown
                    // as StopCallBack carrying the incoming ERP order number.
                    string message = "已生成单据:" + ERPBillNew + ",但过账失败。" + e.Message;
                    raldalinUpOrder.Message = message;
                    UpdateUpOrder(db, raldalinUpOrder,1);
                    throw new WMSException(StopCallBack, message, param.ERPBillNo);
                }

                // IsSync = 1 is set only after both the insert and the optional posting succeeded.
                raldalinUpOrder.IsSync = 1;
                UpdateUpOrder(db, raldalinUpOrder,1);
                return ERPBillNew;
            }
        }

        /// <summary>
        /// 确认采购订单接单
        /// </summary>
        /// <param name="param">入库接口参数</param>
        /// <param name="db">连接数据库对象</param>
        /// <returns></returns>
        public override string BuyOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // This overload writes no status record. It sets fields on the raldalinUpOrder passed in
            // and reports every outcome by return value or exception.
            lock (_lockBuyOrder)
            {
                // Same flow as the overload above, but this overload does not check the bill
                // numbers before using WMSBillNo.
                string ERPBillNew = GetBillNumber(db, shopID, param.WMSBillNo);//生成新的HH的单号
                try
                {
                    db.BeginTransaction();
                    if (AddErpBuyOrder(db, param, raldalinUpOrder, ERPBillNew, shopID) == false)
                    {
                        throw new WMSException(-1, "生成采购单错误");
                    }
                    db.CommitTransaction();
                }
                catch (WMSException ex)
                {
                    // Here -999 becomes StopCallBack carrying the new ERP number, after committing
                    // and marking the passed record as synced; saving the record is left to the
                    // caller.
                    if (ex.ErrorCode == -999)
                    {
                        db.CommitTransaction();
                        raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                        raldalinUpOrder.CallBackErpNewOrderNo = ERPBillNew;
                        raldalinUpOrder.Message = ex.Message;
                        raldalinUpOrder.IsSync = 1;
                        throw new WMSException(StopCallBack, raldalinUpOrder.Message, ERPBillNew);
                    }
                    else
                    {
                        // Other WMSExceptions roll back and are rethrown with their own code and
                        // message; the record's fields are not touched.
                        db.RollbackTransaction();
                        throw new WMSException(ex.ErrorCode, ex.Message);
                    }

                }
                catch (Exception ex)
                {
                    // Any other exception is rolled back and wrapped as -2, so callers of this
                    // overload see only WMSException from the insert step.
                    db.RollbackTransaction();
                    throw new WMSException(-2, ex.Message);
                }
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = ERPBillNew;
                //过账
                try
                {
                    if (IsBackToPass(db, param.isDraft, shopID, BuyOrderVchtype, 1))
                    {
                        new Order().BackToPass(db, ERPBillNew, BuyVchtype, param.RaldalinConfig.NotVerifyCode);
                    }
                }
                catch (WMSException e)
                {
                    string message = "已生成单据:" + ERPBillNew + ",但过账失败。" + e.Message;
                    // Unlike the first overload, this StopCallBack carries the new ERP number, and
                    // the record's Message and IsSync are left as they were.
                    throw new WMSException(StopCallBack, message, ERPBillNew);
                }

                // On success the record holds both numbers, but this overload does not set IsSync.
                return ERPBillNew;
            }
        }
        #endregion


        #region 采购入库
        /// <summary>
        /// 确认采购订单接单（返回最新Erp单号）（数据库中存在数据新增Erp采购单）
        /// </summary>
        /// <param name="param">入库接口参数</param>
        /// <param name="db">连接数据库对象</param>
        /// <returns></returns>
        public override string BuyWarehouseCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // A receipt works on an existing ERP bill, so the number returned is param.ERPBillNo
            // itself rather than a newly generated one.
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new WMSException(-2, "请传入单号信息");
            }
            RaldalinUpOrderBase raldalinUpOrder = CallBackGetRaldalinUpOrder(shopID, param, EnumUpOrderType.BuyWarehouseCallBack, EnumUpOrderStatus.回调);
            // A non-blank result from IsExitByWMSNumber is treated as a bill already made for this
            // WMS number. The record is then saved with that number in its message, and
            // StopCallBack is thrown before any write.
            string ercode = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 1);
            if (!ercode.IsNullOrWhiteSpace())
            {
                raldalinUpOrder.Message = "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + ercode;
                UpdateUpOrder(db, raldalinUpOrder,1);
                throw new WMSException(StopCallBack, raldalinUpOrder.Message, ercode);
            }
            try
            {
                db.BeginTransaction();
                // A false result from AddErpBuy is turned into -2, so it goes through the same
                // rollback and status update as other WMSExceptions.
                if (!AddErpBuy(db, param, raldalinUpOrder, shopID))
                {
                    throw new WMSException(-2, "生成采购单错误");
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // As in the order callback, -999 commits and marks the record synced, here with
                // the caller's ERP number, then is rethrown with -999 after saving.
                if (ex.ErrorCode == -999)
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.IsSync = 1;
                    raldalinUpOrder.Message = ex.Message;
                }
                else
                {
                    db.RollbackTransaction();
                    raldalinUpOrder.Message = "单据回调失败。" + ex.Message;
                }
                UpdateUpOrder(db, raldalinUpOrder,1);
                throw new WMSException(ex.ErrorCode, raldalinUpOrder.Message);
            }
            catch (Exception)
            {
                db.RollbackTransaction();
                throw;
            }

            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            //过账
            try
            {
                // This check passes BuyVchtype to IsBackToPass, while the order callback passes
                // BuyOrderVchtype; both post the bill as BuyVchtype.
                if (IsBackToPass(db, param.isDraft, shopID, BuyVchtype, 1))
                {
                    new Order().BackToPass(db, param.ERPBillNo, BuyVchtype, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                string message = "已处理单据,但过账失败。" + e.Message;
                raldalinUpOrder.Message = message;
                UpdateUpOrder(db, raldalinUpOrder,1);
                throw new WMSException(StopCallBack, message, param.ERPBillNo);
            }
            raldalinUpOrder.IsSync = 1;
            UpdateUpOrder(db, raldalinUpOrder,1);
            return param.ERPBillNo;
        }
        /// <summary>
        /// 确认采购订单接单（返回最新Erp单号）（数据库中存在数据新增Erp采购单）
        /// </summary>
        /// <param name="param">入库接口参数</param>
        /// <param name="db">连接数据库对象</param>
        /// <returns></returns>
        public override string BuyWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // This overload skips the number check and the IsExitByWMSNumber duplicate check that
            // the first overload performs, and it saves no status record.
            try
            {
                db.BeginTransaction();
                if (AddErpBuy(db, param, raldalinUpOrder, shopID) == false)
                {
                    throw new WMSException(-2, "生成采购单错误");
                }
                db.CommitTransaction();

            }
            catch (WMSException ex)
            {
                if (ex.ErrorCode == -999)
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = ex.Message;
                    raldalinUpOrder.IsSync = 1;
                    throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                }
                else
                {
                    db.RollbackTransaction();
                    // The failure text gets the same prefix that the first overload stores in the
                    // record, but here it only travels in the exception.
                    throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
                }

            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }

            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            //过账
            try
            {
                if (IsBackToPass(db, param.isDraft, shopID, BuyVchtype, 1))
                {
                    new Order().BackToPass(db, param.ERPBillNo, BuyVchtype, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                string message = "已处理单据,但过账失败。" + e.Message;
                throw new WMSException(StopCallBack, message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }
        /// <summary>
        /// 新增采购入库单
        /// </summary>
        /// <returns></returns>
        public override string AddBuyBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // The caller's ERP number is used when given; otherwise one is generated from the WMS
            // number.
            string ercode = param.ERPBillNo;
            if (ercode.IsNullOrEmpty())
            {
                ercode = GetBillNumber(db, shopId, param.WMSBillNo);
            }
            // A header row already stored under this number and BuyVchtype means the bill exists,
            // so StopCallBack is thrown with that number and nothing is written.
            DataSet ds = GetOrderInfo(db, ercode, BuyVchtype);
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + ercode, ercode);
            }
            ParamConfig paramConfig = new ParamConfig();
            #region 获取配置参数
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.empNo = param.empNo;
            paramConfig.userNo = param.userNo;

            // GetErpConfig resolves the shop, storage, employee and user codes into ERP settings
            // on param.raldalinConfigErp before any transaction opens.
            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
            #endregion

            try
            {
                // The gathering date is computed from the resolved BTypeId and the bill date
                // before the transaction starts, then passed to AddInfo.
                string gDate = HHOrderIndexHelper.GetGatheringDate(db, param.raldalinConfigErp.BTypeId, param.billDate);
                db.BeginTransaction();
                // AddInfo writes the bill header and returns its id, with -1 meaning failure.
                // Every detail batch below is attached to this id.
                int vpID = AddInfo(db, param, ercode, BuyVchtype, gDate);
                if (vpID == -1)
                {
                    throw new WMSException(-2, "添加采购单信息失败！");
                }
                int detailCount = param.detail.Count;
                if (detailCount > 50)
                {
                    int i = 1;
                    int length = 50;
                    var existed = param.detail;
                    do
                    {
                        var detailTemp = existed.Skip((i - 1) * length).Take(length).ToList();
                        if (detailTemp == null || !detailTemp.Any())
                        {
                            break;
                        }
                        // param.detail is replaced by each batch and not restored, so after the
                        // loop it holds only the last batch; existed keeps the full list for
                        // slicing.
                        param.detail = detailTemp;
                        // A non-empty string from AddDetail rolls back the whole bill.
                        string detailMsg = AddDetail(db, vpID, shopId, param, BuyVchtype);
                        if (!string.IsNullOrWhiteSpace(detailMsg))
                        {
                            throw new WMSException(-2, detailMsg);
                        }
                        i = i + 1;
                    } while ((i - 1) * length < detailCount);
                }
                else
                {
                    string detailMsg = AddDetail(db, vpID, shopId, param, BuyVchtype);
                    if (!string.IsNullOrWhiteSpace(detailMsg))
                    {
                        throw new WMSException(-2, detailMsg);
                    }
                }
                // The header and all batches commit together, so a failed batch also undoes the
                // batches written before it.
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
            //过账
            try
            {
                // Posting here depends only on isDraft being the string "2", not on IsBackToPass.
                if (param.isDraft == "2")
                {
                    new Order().BackToPass(db, ercode, BuyVchtype, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                // A posting error whose message contains the not-found text becomes -1 with a
                // request to push again. Other posting errors become StopCallBack, because the
                // bill is already committed.
                if (e.Message.Contains("未找到单据"))
                {
                    throw new WMSException(-1, "过账时未找到单据，请重新推送。");
                }
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + e.Message, ercode);
            }
            // The passed record gets both numbers, but IsSync is not set and the record is not
            // saved here.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = ercode;
            return ercode;
        }
        #endregion

        #endregion


        #region 销售出库

        #region 销售退货

        /// <summary>
        /// 销售退货
        /// </summary>
        /// <param name="param">销售退货接口参数</param>
        /// <param name="db">连接数据库对象</param>
        /// <returns></returns>
        public override string SaleOrderReturnCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // Same flow as BuyWarehouseCallBack, using SaleReturnVchtype and
            // AddErpSaleOrderReturnOrder. Here the duplicate lookup runs before the status record
            // is built.
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new WMSException(-2, "请传入单号信息");
            }
            string ercode = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 1);
            RaldalinUpOrderBase raldalinUpOrder = CallBackGetRaldalinUpOrder(shopID, param, EnumUpOrderType.SaleOrderReturnCallBack, EnumUpOrderStatus.回调);
            if (!ercode.IsNullOrWhiteSpace())
            {
                raldalinUpOrder.Message = "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + ercode;
                UpdateUpOrder(db, raldalinUpOrder,1);
                throw new WMSException(StopCallBack, raldalinUpOrder.Message, ercode);
            }
            try
            {
                db.BeginTransaction();
                if (!AddErpSaleOrderReturnOrder(db, param, raldalinUpOrder, shopID))
                {

                    throw new WMSException(-2, "修改单据失败");
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // -999 again counts as done: commit, both numbers and IsSync = 1 on the record,
                // then a save and a rethrow with -999.
                if (ex.ErrorCode == -999)
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.IsSync = 1;
                    raldalinUpOrder.Message = ex.Message;
                }
                else
                {
                    db.RollbackTransaction();
                    raldalinUpOrder.Message = "单据回调失败。" + ex.Message;
                }
                UpdateUpOrder(db, raldalinUpOrder, 1);
                throw new WMSException(ex.ErrorCode, raldalinUpOrder.Message);
            }
            catch (Exception)
            {
                db.RollbackTransaction();
                throw;
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            //过账
            try
            {
                // Posting uses SaleReturnVchtype for both the IsBackToPass check and BackToPass.
                if (IsBackToPass(db, param.isDraft, shopID, SaleReturnVchtype, 1))
                {
                    new Order().BackToPass(db, param.ERPBillNo, SaleReturnVchtype, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                string message = "已处理单据,但过账失败。" + e.Message;
                raldalinUpOrder.Message = message;
                UpdateUpOrder(db, raldalinUpOrder,1);
                throw new WMSException(StopCallBack, message, param.ERPBillNo);
            }
            raldalinUpOrder.IsSync = 1;
            UpdateUpOrder(db, raldalinUpOrder,1);
            return param.ERPBillNo;
        }


        /// <summary>
        /// 销售退货 返回最新的Erp单号
        /// </summary>
        /// <param name="param">销售退货接口参数</param>
        /// <param name="db">连接数据库对象</param>
        /// <returns></returns>
        public override string SaleOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // No number validation, duplicate check or status save happens in this overload; the
            // caller handles the passed record.
            try
            {
                db.BeginTransaction();
                if (!AddErpSaleOrderReturnOrder(db, param, raldalinUpOrder, shopID))
                {
                    throw new WMSException(-2, "修改单据失败");
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                if (ex.ErrorCode == -999)
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = ex.Message;
                    raldalinUpOrder.IsSync = 1;
                    throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                }
                else
                {
                    db.RollbackTransaction();
                    throw new WMSException(ex.ErrorCode, ex.Message);
                }
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            //过账
            try
            {
                if (IsBackToPass(db, param.isDraft, shopID, SaleReturnVchtype, 1))
                {
                    new Order().BackToPass(db, param.ERPBillNo, SaleReturnVchtype, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                string message = "已处理单据,但过账失败。" + e.Message;
                throw new WMSException(StopCallBack, message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }

        /// <summary>
        /// 新增销售退货
        /// </summary>
        /// <returns></returns>
        public override string AddSalesReturnCallBack(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // The ERP number is always generated from the WMS number here, even when ERPBillNo is
            // given; ERPBillNo only selects the source sales bill below.
            string ercode = GetBillNumber(db, shopId, param.WMSBillNo);
            //根据销售单生成
            DataSet ds = GetOrderInfo(db, ercode, SaleReturnVchtype);
            // A stored sales return under the generated number stops the call with StopCallBack
            // before any configuration or write.
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + ercode, ercode); ;
            }

            //获取对应单据的业务员及往来单位
            EtypeInfo etype = null;
            // etype and btype stay null unless a source sales bill is loaded; when set, they take
            // priority over the employee and user codes in param.
            BtypeInfo btype = null;
            ParamConfig paramConfig = new ParamConfig();
            #region 获取配置参数
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.empNo = param.empNo;
            paramConfig.userNo = param.userNo;
            // With a source ERP number, GetOrderInfo must return at least two tables. The first
            // row of table 0 supplies ktypeid, the employee and the counterparty. Table 1 is later
            // passed to AddSaleBackBillDetail as the detail lines.
            if (!param.ERPBillNo.IsNullOrEmpty())
            {
                string bodyType = SalenVchtype.ToString();
                ds = GetOrderInfo(db, param, out bodyType);
                if (ds == null || ds.Tables == null || ds.Tables.Count < 2 || ds.Tables[0].Rows.Count == 0)
                {
                    throw new WMSException(-2, "未找到销售单相关信息！");
                }
                DataTable dt = ds.Tables[0];
                if (dt == null || dt.Rows.Count <= 0)
                {
                    throw new WMSException(-2, "未找到销售单相关信息！");
                }
                paramConfig.erpBillKtypeId = dt.Rows[0]["ktypeid"].ToString();
                etype = new EtypeInfo();
                etype.EtypeID = dt.Rows[0]["EtypeID"].ToString();
                etype.EUserCode = dt.Rows[0]["EUserCode"].ToString();
                etype.EFullName = dt.Rows[0]["EFullName"].ToString();
                etype.DtypeID = dt.Rows[0]["DtypeId"].ToString();
                btype = new BtypeInfo();
                btype.BtypeID = dt.Rows[0]["BtypeID"].ToString();
                btype.BUserCode = dt.Rows[0]["BUserCode"].ToString();
                btype.BFullName = dt.Rows[0]["BFullName"].ToString();
            }
            if (etype != null && !etype.EtypeID.IsNullOrEmpty())
            {
                paramConfig.empNo = "";
            }
            if (btype != null && !btype.BtypeID.IsNullOrEmpty())
            {
                paramConfig.userNo = "";
            }
            //如果业务员或往来单位存在就不根据手机号码获取对应的信息
            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
            // The source bill's employee, department and counterparty overwrite whatever
            // GetErpConfig resolved for those fields.
            if (etype != null && !etype.EtypeID.IsNullOrEmpty())
            {
                param.raldalinConfigErp.ETypeId = etype.EtypeID;
                param.raldalinConfigErp.DTypeId = etype.DtypeID;
                param.raldalinConfigErp.EtypeInfo = etype;
            }
            if (btype != null && !btype.BtypeID.IsNullOrEmpty())
            {
                param.raldalinConfigErp.BTypeId = btype.BtypeID;
                param.raldalinConfigErp.BtypeInfo = btype;
            }
            // A counterparty is required. If neither the source bill nor userNo produced a
            // BTypeId, the call fails with -2 before the transaction, naming the userNo that was
            // passed.
            if (param.raldalinConfigErp.BTypeId.IsNullOrEmpty())
            {
                throw new WMSException(-2, "传入的往来单位编号[" + param.userNo + "]错误！");
            }
            #endregion
            try
            {
                db.BeginTransaction();
                string detailMsg = "";
                // Without a source bill, the return is built from param alone and dated today in
                // yyyy-MM-dd form. With one, AddSaleBackIndexInfo and AddSaleBackBillDetail build
                // it from the loaded sales bill tables.
                if (param.ERPBillNo.IsNullOrEmpty())
                {
                    int vpID = AddInfo(db, param, ercode, SaleReturnVchtype, DateTime.Now.ToString("yyyy-MM-dd"));
                    if (vpID == -1)
                    {
                        throw new WMSException(-2, "添加销售退货单信息失败！");
                    }
                    // Detail lines are written in one call here, without the 50-line batching used
                    // for purchase bills.
                    detailMsg = AddDetail(db, vpID, shopId, param, SaleReturnVchtype);
                }
                else
                {
                    int vpID = AddSaleBackIndexInfo(db, param, ds, ercode);
                    if (vpID == -1)
                    {
                        throw new WMSException(-2, "添加销售退货单信息失败！");
                    }
                    detailMsg = AddSaleBackBillDetail(db, vpID, shopId, param, ds.Tables[1]);
                }
                // A non-empty detail message rolls back the header as well, since both are in the
                // same transaction.
                if (!string.IsNullOrEmpty(detailMsg))
                {
                    throw new WMSException(-2, detailMsg);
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
            //过账
            try
            {
                // As in AddBuyBill, posting depends only on isDraft being "2", and posting errors
                // are mapped the same way below.
                if (param.isDraft == "2")
                {
                    new Order().BackToPass(db, ercode, SaleReturnVchtype, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException e)
            {
                if (e.Message.Contains("未找到单据"))
                {
                    throw new WMSException(-1, "过账时未找到单据，请重新推送。");
                }
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + e.Message, ercode);
            }
            // Unlike AddBuyBill, this method does not write the numbers onto the passed
            // raldalinUpOrder before returning.
            return ercode;
        }
        #endregion

        #endregion

        #region 库存调增调减

        #region 其它入库/其它出库

        #endregion

        #region 调拨

        #endregion

        #region 报溢报损

        #endregion
        #endregion
        #region 库存结转

        #endregion

        #region 库存变价


        #endregion

        #region 门店

        #endregion

        #region 客户

        #endregion

        #region 往来单位


        #endregion
        #region 单据查询

        #endregion

        #region 计量单位

        #endregion


        #region 支付单位接口

        #endregion

    }
}
