/*
 * Part of the abstract WMS base class: records WMS sign-receipt callbacks as bill code rows,
 * creates other-inbound and other-outbound ERP bills from WMS callbacks, reads bill-date settings
 * from extended config, and turns ERP bill notices into upload work. The AddOther*Bill pair follow
 * one order: check the bill, fill a fresh upload order, call the ERP-specific overload, and then
 * store the new ERP number with IsSync 8. On a WMSException they record the failure first and
 * rethrow. Notice handling depends on GetBillInOrOut, whose base version returns None, so nothing
 * is consumed unless a derived class maps the bill type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization.Json;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.AlneRix;
using RALDALIN.SDK.JalveVan;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Data.SqlClient;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIParam;
using System.IO.Compression;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.Msg.Push;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;


namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// ERP接口抽象类 WMS适用
    /// </summary>
    public abstract partial class IWMS
    {
        public int StopCallBack = -5;
        /// <summary>
        /// 商品批次库存
        /// </summary>
        private Dictionary<string, List<GoodsBatchQuery>> goodsBatchDic = new Dictionary<string, List<GoodsBatchQuery>>();
        /// <summary>
        /// Protected, so instances come only from derived classes, as the abstract modifier also
        /// requires.
        /// </summary>
        protected IWMS()
        {
        }

        /// <summary>
        /// 单据签收
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        public virtual void SaleReceipted(IDataBase db, int shopID, RaldalinConfig cfg, ParamSaleReceipted param)
        {
            // Any failure while recording the receipt is passed on to the caller, so it learns
            // that the bill code row was not saved.
            try
            {
                // Looks up the upload order for the ERP bill number, shop and order type code.
                // Without one, or when IsSync is neither 1 nor 2, the receipt is ignored without
                // any error.
                RaldalinUpOrderBase order = GetUpOrder(db, param.ERPBillNo, shopID, (int)param.OrderTypeCode, 2);
                if (order == null)
                {
                    return;
                }
                if (order.IsSync != 1 && order.IsSync != 2)
                {
                    return;
                }

                // The original order, found by the upload order's ERP number, supplies the source
                // shop id. A missing order, or one with shopID 0, also ends the call silently.
                RaldalinNewOrder key = FactoryQCTDB.GetRaldalinOriginalOrderDal(cfg.shopID).GetOrderBuyErpNo(db, order.ErpOrderNo);
                if (key == null || key.shopID == 0)
                {
                    return;
                }

                //获取修改后的订单
                order.Copy<RaldalinUpOutOrder>();

                // Both the WMS and TMS bill codes take the upload order's ThirdOrderNo, while
                // ShopId comes from cfg rather than from the shopID argument.
                RaldalinWmsBillCode model = new RaldalinWmsBillCode();
                model.ShopId = cfg.shopID;
                model.SourceShopId = key.shopID;
                model.EcOrderNo = order.ShopOrderNo;
                model.ErpOrderNo = order.ErpOrderNo;
                model.ErpBillType = order.ErpOrderTypeName;
                model.WmsBillCode = order.ThirdOrderNo;
                model.TMSName = "KMC";
                model.TMSBillCode = order.ThirdOrderNo;
                model.SyncType = 2;
                // A null sign URL or WMS status is stored as an empty string.
                model.SignUrl = param.SignUrl == null ? "" : param.SignUrl;
                model.WmsStatus = param.WmsStatus == null ? "" : param.WmsStatus;
                new RaldalinWmsBillCodeDal().SavWmsBillCode(db, model);
            }
            catch (Exception ex)
            {
                // A plain throw keeps the original exception and its stack trace.
                throw;
            }
        }

        /// <summary>
        /// 获取转换后订单类型
        /// 调拨于盘点合并单->报损于报溢合并单
        /// </summary>
        /// <param name="upOderType"></param>
        /// <returns></returns>
        private EnumUpOrderType UpOrderTypeConversion(EnumUpOrderType upOderType)
        {
            // Folds paired or variant order types into one combined type: for example, P盘盈入库 and
            // P盘亏出库 both become N盘点单, and O12调拨出库 becomes O11调拨单. Any type not listed is returned
            // unchanged.
            EnumUpOrderType t = upOderType;
            switch (upOderType)
            {
                case EnumUpOrderType.O调入入库:
                case EnumUpOrderType.O调拨出库:
                    t = EnumUpOrderType.A调拨单;
                    break;
                case EnumUpOrderType.P盘盈入库:
                case EnumUpOrderType.P盘亏出库:
                    t = EnumUpOrderType.N盘点单;
                    break;
                case EnumUpOrderType.移库:
                case EnumUpOrderType.移库入库:
                    t = EnumUpOrderType.移库单;
                    break;
                case EnumUpOrderType.O11调拨出库:
                case EnumUpOrderType.O12调拨出库:
                    t = EnumUpOrderType.O11调拨单;
                    break;
                case EnumUpOrderType.O21调拨出库:
                case EnumUpOrderType.O22调拨出库:
                    t = EnumUpOrderType.O21调拨单;
                    break;
                case EnumUpOrderType.O10601残次移库:
                case EnumUpOrderType.O10602残次移库:
                    t = EnumUpOrderType.O10601残次移库单;
                    break;
            }
            return t;
        }
        /// <summary>
        /// 新建其他入库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string AddOtherInBill(IDataBase db, int shopId, ParamAddCallBack param)
        {
            //检查单据
            CheckBill(db, shopId, param, EnumUpInOrOut.入库 );
            //获取线上订单相关内容
            RaldalinUpOrderBase upOrderBase = new RaldalinUpOrderBase();
            // Fills the fresh upload order as an other-inbound (其他入库) order before the ERP call,
            // so SetExUpOrder has it to record if the call fails.
            SetProcessUpOrder(db, shopId, param, upOrderBase, EnumUpOrderType.其他入库, EnumUpInOrOut.入库 );
            // Stays empty when the ERP call throws, so the failure record gets an empty ERP
            // number.
            string newErpNumber = "";
            try
            {
                //获取ERP对应的操作
                newErpNumber = AddOtherInBill(db, shopId, param, upOrderBase);
            }
            catch (WMSException e)
            {
                // The failure is recorded before the rethrow. The new WMSException keeps the code,
                // message and ErpBillCode, and a message that already contains its code's prefix
                // is not prefixed again.
                SetExUpOrder(db, param, upOrderBase, newErpNumber, e, EnumUpInOrOut.入库 );
                throw new WMSException(e.ErrorCode, e.Message, e.ErpBillCode);
            }
            catch (Exception ee)
            {
                // Any other exception skips the failure record and becomes code -2, whose prefix
                // is added, so a message "x" becomes "参数错误 x". The original exception's type and
                // stack trace are not kept.
                throw new WMSException(-2, ee.Message);
            }
            //更改
            upOrderBase.ErpOrderNo = newErpNumber;
            // The WMS bill number fills both the third-party and the callback number, and the new
            // ERP number fills both ERP fields.
            upOrderBase.ThirdOrderNo = param.WMSBillNo; //回传的订单号
            upOrderBase.CallBackOrderNo = param.WMSBillNo;//回传的订单号
            upOrderBase.CallBackErpNewOrderNo = newErpNumber;
            upOrderBase.IsSync = 8;
            // Saved only after the ERP bill exists; the last argument is 1 here and 2 in
            // AddOtherOutBill.
            UpdateUpOrder(db, upOrderBase, 1);
            return newErpNumber;
        }
        /// <summary>
        /// 新建其他出库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string AddOtherOutBill(IDataBase db, int shopId, ParamAddCallBack param)
        {
            // Same sequence as AddOtherInBill, with the outbound direction and the 其他出库 order
            // type.
            CheckBill(db, shopId, param, EnumUpInOrOut.出库);
            //获取线上订单相关内容
            RaldalinUpOrderBase upOrderBase = new RaldalinUpOrderBase();
            SetProcessUpOrder(db, shopId, param, upOrderBase, EnumUpOrderType.其他出库, EnumUpInOrOut.出库);
            string newErpNumber = "";
            try
            {
                newErpNumber = AddOtherOutBill(db, shopId, param, upOrderBase);
            }
            catch (WMSException e)
            {
                // As in the inbound path, only a WMSException leads to a recorded failure before
                // the rethrow.
                SetExUpOrder(db, param, upOrderBase, newErpNumber, e, EnumUpInOrOut.出库);
                throw new WMSException(e.ErrorCode, e.Message, e.ErpBillCode);
            }
            catch (Exception ee)
            {
                throw new WMSException(-2, ee.Message);
            }
            //更改
            upOrderBase.ErpOrderNo = newErpNumber;
            upOrderBase.ThirdOrderNo = param.WMSBillNo; //回传的订单号
            upOrderBase.CallBackOrderNo = param.WMSBillNo;//回传的订单号
            upOrderBase.CallBackErpNewOrderNo = newErpNumber;
            upOrderBase.IsSync = 8;
            // IsSync 8 and the stored numbers mirror the inbound path; only the last argument
            // differs.
            UpdateUpOrder(db, upOrderBase, 2);
            return newErpNumber;
        }

        /// <summary>
        /// 是否设置回传时间
        /// </summary>
        /// <param name="extInfo"></param>
        /// <returns></returns>
        public bool IsSetDate(List<RaldalinExtConfig> extInfo)
        {
            // Takes the first extended setting whose KeyWord equals the IsSetBillDate name. The
            // result is true only when that setting exists and its KeyValue converts to true;
            // otherwise it is false.
            RaldalinExtConfig ext = extInfo.Where(p => p.KeyWord == EnumIdentification.IsSetBillDate.ToString()).FirstOrDefault();
            bool IsSetBillDate = false;
            if (ext != null && ext.KeyValue.ToBoolean())
            {
                IsSetBillDate = true;
            }
           return IsSetBillDate;
        }
        /// <summary>
        /// 是否使用单据时间
        /// </summary>
        /// <param name="extInfo"></param>
        /// <returns></returns>
        public bool IsBillDate(List<RaldalinExtConfig> extInfo)
        {
            // Unlike IsSetDate, an empty KeyValue is not converted and simply leaves the result
            // false.
            RaldalinExtConfig ext = extInfo.Where(p => p.KeyWord == EnumIdentification.IsBillDate.ToString()).FirstOrDefault();
            bool IsExistBillDate = false;
            if (ext != null && !ext.KeyValue.IsNullOrEmpty())
            {
                IsExistBillDate = ext.KeyValue.ToBoolean();
            }
            return IsExistBillDate;
        }

        /// <summary>
        /// 订单据是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        public virtual bool ExistsErpBill(IDataBase db, string billCode)
        {
            //Erp是否存在此订单
            return true;
        }
        /// <summary>
        /// 获取时间
        /// </summary>
        /// <param name="extInfo"></param>
        /// <param name="paramBillDate"></param>
        /// <param name="erpBillDate"></param>
        /// <param name="timeFormats"></param>
        /// <returns></returns>
        public string GetBillDate(List<RaldalinExtConfig> extInfo, string paramBillDate, string erpBillDate, string timeFormats = "yyyy-MM-dd HH:mm:ss")
        {
            // When IsBillDate is on, the ERP date string is returned as given, without applying
            // timeFormats. Otherwise the parameter date is converted with DateTime.Now as the
            // fallback argument and formatted with timeFormats, by default as year-month-day
            // hours:minutes:seconds.
            if (IsBillDate(extInfo))
            {
                return erpBillDate;
            }
            else
            {
                return paramBillDate.ToDateTimeIfNull(DateTime.Now).ToString(timeFormats);
            }
        }

        #region 单据通知消费
        /// <summary>
        /// 消费出入库单
        /// </summary>
        /// <param name="list"></param>
        public virtual void ConsumeBill(RaldalinConfig cfg, string erpBillType, List<HH_Notice_Bill> list)
        {
            try
            {
                // Nothing is done when neither inbound nor outbound upload is enabled in cfg.
                if (!cfg.isUpInStock && !cfg.isUpOutStock)
                {
                    return;
                }
                //判断是否有对应的线上单据
                EnumUpOrderType upOrderType = EnumUpOrderType.None;
                // The base GetBillInOrOut returns None for both outputs, so the method returns
                // here unless a derived class maps erpBillType.
                EnumUpInOrOut billInOrOut = GetBillInOrOut(erpBillType, out upOrderType);
                if (billInOrOut == EnumUpInOrOut.None || upOrderType == EnumUpOrderType.None)
                {
                    return;
                }
                //入库处理判断
                if (cfg.isUpInStock == true)
                {
                    // 出入库 bills pass both checks, so with both settings on, the same list is
                    // handed to ThreadHelper.StartNew twice: once for the inbound consumer and
                    // once for the outbound one.
                    if (billInOrOut == EnumUpInOrOut.入库 || billInOrOut == EnumUpInOrOut.出入库)
                    {
                        //消费信息 ，另起线程处理
                        ThreadHelper.StartNew(() =>
                        {
                            ConsumeInBill(cfg, erpBillType, list, upOrderType);
                        });
                    }
                }
                if (cfg.isUpOutStock == true)
                {
                    if (billInOrOut == EnumUpInOrOut.出库 || billInOrOut == EnumUpInOrOut.出入库)
                    {
                        ThreadHelper.StartNew(() =>
                        {
                            ConsumeOutBill(cfg, erpBillType, list, upOrderType);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are rewrapped as a BusinessException carrying only the message, with
                // code -1 and no inner exception.
                throw new BusinessException(ex.Message);
            }
        }
        /// <summary>
        /// 日志记录
        /// </summary>
        /// <param name="msg">消息</param>
        /// <param name="cfg"></param>
        /// <param name="ex"></param>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            // The caption names the shop, and an exception adds its trace before the entry is
            // written under the 消息队列操作 log type.
            var log = LogHelper.GetLogger();
            log.Caption = "消费信息 shop:" + cfg.shopID.ToString();
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.消息队列操作);
        }
        /// <summary>
        /// 获取单据属性
        /// </summary>
        /// <param name="erpBillTypee"></param>
        /// <returns></returns>
        public virtual EnumUpInOrOut GetBillInOrOut(string erpBillTypee,out EnumUpOrderType upOderType)
        {
            // Default mapping: every bill type is treated as unknown, which makes ConsumeBill stop
            // early.
            upOderType = EnumUpOrderType.None;
            return EnumUpInOrOut.None;
        }
        /// <summary>
        /// 消费入库单据
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpBillType"></param>
        /// <param name="list"></param>
        public virtual void ConsumeInBill(RaldalinConfig cfg, string erpBillType, List<HH_Notice_Bill> list, EnumUpOrderType upOrderType)
        {
            int shopId = cfg.shopID;
            // One notice list may mix operations. The add, modify and delete/stop groups are
            // handled one after another, so a single call can run all three.
            if (list.Where(p => p.OperatorType == EHHOperatorType.add).Any())
            {
                //是增加类型的数据，则开启通知线上
                List<int> vchcodes = list.Where(p => p.OperatorType == EHHOperatorType.add).Select(p => p.Vchcode).ToList();
                if (vchcodes.Count > 0)
                {
                    // Added voucher codes are joined with commas (for example, 101 and 102 become
                    // "101,102") and passed with an empty second argument.
                    new SyncExtractUpInStock(cfg).TimeCallBack(cfg, "", string.Join(",", vchcodes), erpBillType);
                }
            }
            if (list.Where(p => p.OperatorType == EHHOperatorType.mod).Any())
            {
                //修改的数据，重新订阅
                List<HH_Notice_Bill> updateList = list.Where(p => p.OperatorType == EHHOperatorType.mod).ToList();
                List<ParamUpIsUpdate> soerpList = new List<ParamUpIsUpdate>();
                foreach (HH_Notice_Bill itemsoerp in updateList)
                {
                    // Each modified bill becomes a push item keyed by its voucher code and voucher
                    // type, both as strings.
                    soerpList.Add(new ParamUpIsUpdate() { erpOrderId = itemsoerp.Vchcode.ToString(), orderTypeCode = itemsoerp.Vchtype.ToString() });
                }
                //查询线上单据是否已删除
                var mydb = DataBaseHelper.GetDB(shopId.ToString());
                SyncFactory.GetUpInOrder(shopId.ToString()).PushAgain(mydb, shopId, soerpList, cfg);
            }
            // Deleted and stopped bills only trigger CancelInStock with cfg; which bills were
            // deleted is not passed on.
            if (list.Where(p => p.OperatorType == EHHOperatorType.del || p.OperatorType == EHHOperatorType.stop).Any())
            {
                //取消或关闭的数据，取消线上入库
                new SyncExtractUpInStock(cfg).CancelInStock(cfg);
            }
        }
        /// <summary>
        /// 消费出库单据
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpBillType"></param>
        /// <param name="list"></param>
        public virtual void ConsumeOutBill(RaldalinConfig cfg, string erpBillType, List<HH_Notice_Bill> list, EnumUpOrderType upOrderType)
        {
            int shopId = cfg.shopID;
            if (list.Where(p => p.OperatorType == EHHOperatorType.add).Any())
            {
                //是增加类型的数据，则开启通知线上
                List<int> addCodes = list.Where(p => p.OperatorType == EHHOperatorType.add).Select(p => p.Vchcode).ToList();
                if (addCodes.Count > 0)
                {
                    // Same comma-joined voucher codes as the inbound path, sent to the outbound
                    // extractor.
                    new SyncExtractUpOutStock(cfg).TimeCallBack(cfg, "", string.Join(",", addCodes), erpBillType);
                }
            }
            if (list.Where(p => p.OperatorType == EHHOperatorType.mod).Any())
            {
                //修改的数据，重新推送
                List<HH_Notice_Bill> changedBills = list.Where(p => p.OperatorType == EHHOperatorType.mod).ToList();
                List<ParamUpIsUpdate> pushList = new List<ParamUpIsUpdate>();
                // Modified bills are pushed again through the shop's outbound order handler.
                foreach (HH_Notice_Bill bill in changedBills)
                {
                    ParamUpIsUpdate item = new ParamUpIsUpdate();
                    item.erpOrderId = bill.Vchcode.ToString();
                    item.orderTypeCode = bill.Vchtype.ToString();
                    pushList.Add(item);
                }
                var outDb = DataBaseHelper.GetDB(shopId.ToString());
                SyncFactory.GetUpOutOrder(shopId.ToString()).PushAgain(outDb, shopId, pushList, cfg);
            }
            // Deleted or stopped bills call UpCanceOutStock with cfg only, without the bill list.
            if (list.Where(p => p.OperatorType == EHHOperatorType.del || p.OperatorType == EHHOperatorType.stop).Any())
            {
                //取消或关闭的数据，取消线上出库
                new SyncExtractUpOutStock(cfg).UpCanceOutStock(cfg);
            }
        }
        #endregion
    }
}
