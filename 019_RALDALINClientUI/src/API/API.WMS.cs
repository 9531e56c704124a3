/*
 * Exposes WMS document operations as API methods that each read a JSON payload from the request
 * parameter named data, parse it into a parameter object and check its required fields, throwing
 * ApiException at the first problem. Each method then resolves the current shop's database and its
 * WMS sync implementation through SyncFactory, using the shop ID as a string key, and hands the
 * payload on. Most create-style methods first pass a LockHelp gate for the shop and attach the
 * shop's RaldalinConfig to the payload. The answer echoes the WMS bill number together with the
 * ERP number, or the number the sync call produced.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.UI.Utils;
using System;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// WMS 对接单据信息
    /// </summary>    
    public class WMS : APIBase
    {
        /// <summary>
        /// Because this lock object is static, one monitor is shared by every WMS instance and
        /// every shop in the process. CallBack holds it for its whole body, so callback requests
        /// run one at a time even when they come from different shops.
        /// </summary>
        static object _lockBackObj = new object();

        /// <summary>
        /// 回写单据接口
        /// </summary>
        /// <returns></returns>
        public object BuyCallBack()
        {
            // Checks run in order and the first failure throws, so a payload missing both bill
            // numbers reports only the ERP one.
            string json = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入采购回调数据");
            }

            // A payload that parses to null is rejected with its own message, separate from the
            // missing-field checks below.
            ParamCallBack param = json.ParseFormJson<ParamCallBack>();
            if (param == null)
            {
                throw new ApiException("采购回调数据有误");
            }

            if (string.IsNullOrEmpty(param.ERPBillNo))
            {
                throw new ApiException("请传入erp单据编号");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入wms单据编号");
            }

            // The shop ID becomes the string key for both lookups (ID 12 becomes "12"), so the
            // database and the WMS implementation are both chosen for the same shop.
            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // The callee reports success with a null or empty string, and any other text is its
            // error message. That text is rethrown unchanged as ApiException.
            var result = SyncFactory.GetWMS(shopId.ToString()).BuyCallBack(dataBase, shopId, param);

            if (!string.IsNullOrEmpty(result))
            {
                throw new ApiException(result);
            }
            // The response field TMSBillNo carries the ERP bill number taken from the request, not
            // a value produced by the sync call.
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.ERPBillNo };
        }

        /// <summary>
        /// 销售回调
        /// </summary>
        /// <returns></returns>
        public object SaleCallBack()
        {
            // Same flow as BuyCallBack, with sales wording in the messages, and the work goes to
            // the implementation's SaleCallBack.
            string json = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入销售回调数据");
            }

            ParamCallBack param = json.ParseFormJson<ParamCallBack>();
            if (param == null)
            {
                throw new ApiException("销售回调数据有误");
            }

            if (string.IsNullOrEmpty(param.ERPBillNo))
            {
                throw new ApiException("请传入erp单据编号");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入wms单据编号");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var result = SyncFactory.GetWMS(shopId.ToString()).SaleCallBack(dataBase, shopId, param);

            // A non-empty string from the callee is treated as an error message, as in
            // BuyCallBack.
            if (!string.IsNullOrEmpty(result))
            {
                throw new ApiException(result);
            }
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.ERPBillNo };
        }

        /// <summary>
        /// 添加销售退货单
        /// </summary>
        /// <returns></returns>
        public object AddSaleBack()
        {
            // Unlike the two callbacks above, this method checks LockHelp first. If isEnable is
            // false for the shop, error code 1000 is thrown before the payload is read.
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }
            // setStart runs before any payload validation, so a request that is later rejected for
            // missing data has already made this call.
            LockHelp.setStart(shop.ID);
            string json = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入销售退货单数据");
            }

            ParamAddCallBack param = json.ParseFormJson<ParamAddCallBack>();
            if (param == null)
            {
                throw new ApiException("销售退货回调数据有误");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入WMS单据编号");
            }

            // A null or empty detail list is rejected. There is no upper limit on rows here,
            // unlike the loss and overflow reports.
            if (param.detail == null || param.detail.Count < 1)
            {
                throw new ApiException("wms=>销售退货单无明细信息！");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var wms = SyncFactory.GetWMS(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            // The config is read from the same shop database and attached to the payload, so the
            // WMS implementation receives it inside param rather than as a separate argument.
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置
            param.RaldalinConfig = configModel;
            // Whatever the implementation returns is passed back as ERPBillNo, while TMSBillNo is
            // echoed from the request.
            var bill = wms.AddSaleBack(dataBase, shopId, param);
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.TMSBillNo, ERPBillNo = bill };
        }

        /// <summary>
        /// 添加销售出库单
        /// </summary>
        /// <returns></returns>
        public object AddSale()
        {
            // Same gate and ordering as AddSaleBack: rejection with code 1000, otherwise setStart
            // before any parsing.
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }

            LockHelp.setStart(shop.ID);

            string json = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入销售出库单数据");
            }

            ParamAddCallBack param = json.ParseFormJson<ParamAddCallBack>();
            if (param == null)
            {
                throw new ApiException("销售出库单数据有误");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入WMS单据编号");
            }

            if (param.detail == null || param.detail.Count < 1)
            {
                throw new ApiException("wms=>销售出库单无明细信息！");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var wms = SyncFactory.GetWMS(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置
            param.RaldalinConfig = configModel;
            // The returned value is sent back as ERPBillNo next to the echoed WMS and TMS numbers.
            var bill = wms.AddSale(dataBase, shopId, param);
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.TMSBillNo, ERPBillNo = bill };
        }

        /// <summary>
        /// 添加销售订单单
        /// </summary>
        /// <returns></returns>
        public object AddSaleOrder()
        {
            // Same gate and checks as AddSale. The messages reuse the sales-outbound wording, so
            // validation errors from this method read like AddSale's.
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }

            LockHelp.setStart(shop.ID);

            string json = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入销售出库单数据");
            }

            ParamAddCallBack param = json.ParseFormJson<ParamAddCallBack>();
            if (param == null)
            {
                throw new ApiException("销售出库单数据有误");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入WMS单据编号");
            }

            if (param.detail == null || param.detail.Count < 1)
            {
                throw new ApiException("wms=>销售出库单无明细信息！");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var wms = SyncFactory.GetWMS(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置
            param.RaldalinConfig = configModel;
            // Only the dispatch differs from AddSale: the payload goes to the implementation's
            // AddSaleOrder.
            var bill = wms.AddSaleOrder(dataBase, shopId, param);
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.TMSBillNo, ERPBillNo = bill };
        }

        /// <summary>
        /// This general callback requires orderTypeCode and storageNo in addition to both bill
        /// numbers. It attaches the config and the ERP type to the payload before calling the
        /// implementation's CallBack.
        /// </summary>
        public object CallBack()
        {
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }

            // The LockHelp check and setStart run outside the monitor below, so they are not
            // serialized by _lockBackObj.
            LockHelp.setStart(shop.ID);

            // Parsing, validation and the sync call all run while the shared monitor is held. An
            // exception thrown inside releases it as the lock statement exits.
            lock (_lockBackObj)
            {
                string json = WebHelper.GetRequestParam("data");
                if (string.IsNullOrEmpty(json))
                {
                    throw new ApiException("请传入回调数据");
                }

                ParamCallBack param = json.ParseFormJson<ParamCallBack>();
                if (param == null)
                {
                    throw new ApiException("回调数据有误");
                }

                if (string.IsNullOrEmpty(param.ERPBillNo))
                {
                    throw new ApiException("请传入erp单据编号");
                }

                if (string.IsNullOrEmpty(param.WMSBillNo))
                {
                    throw new ApiException("请传入wms单据编号");
                }

                // These two fields use IsNullOrWhiteSpace, so "   " is rejected. The bill numbers
                // above use IsNullOrEmpty, so a whitespace-only bill number passes those checks.
                if (param.orderTypeCode.IsNullOrWhiteSpace())
                {
                    throw new ApiException("请传入orderTypeCode单据类型编号");
                }

                if (param.storageNo.IsNullOrWhiteSpace())
                {
                    throw new ApiException("请传入仓库编号");
                }

                int shopId = shop.ID;
                var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
                var wms = SyncFactory.GetWMS(shopId.ToString());
                RaldalinDal bll = new RaldalinDal();
                RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置
                param.RaldalinConfig = configModel;
                // The ERP type is looked up per shop through LoginUser using the same string key
                // as the database.
                param.ErpType = LoginUser.GetErpType(shopId.ToString());
                var bill = wms.CallBack(dataBase, shopId, param);

                // Here a null or empty result means failure. This is the reverse of BuyCallBack
                // and SaleCallBack, where an empty string means success.
                if (string.IsNullOrEmpty(bill))
                {
                    throw new ApiException("单据回调出现错误");
                }
                return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.TMSBillNo, ERPBillNo = bill };
            }   
        }

        /// <summary>
        /// 确认支付
        /// </summary>
        /// <returns></returns>
        public object ConfirmPayment()
        {
            // Same LockHelp gate as the create methods. The payload is parsed into
            // ParamConfirmPayment and must carry both bill numbers.
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }

            LockHelp.setStart(shop.ID);

            string json = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入回调数据");
            }

            var param = json.ParseFormJson<ParamConfirmPayment>();
            if (param == null)
            {
                throw new ApiException("单据支付确认JSON数据有误");
            }

            if (string.IsNullOrEmpty(param.ERPBillNo))
            {
                throw new ApiException("请传入erp单据编号");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入wms单据编号");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // Any value returned by ConfirmPayment is discarded. The method answers with the
            // request's own numbers once the call completes without throwing.
            SyncFactory.GetWMS(shopId.ToString()).ConfirmPayment(dataBase, shopId, param);
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.ERPBillNo };
        }

        /// <summary>
        /// 添加盘点单
        /// </summary>
        /// <returns></returns>
        public object AddInventoryBill()
        {
            // Same LockHelp gate and ordering as the create methods, followed by the
            // inventory-count payload checks below.
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }

            LockHelp.setStart(shop.ID);

            string json = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入盘点单数据");
            }

            ParamInventoryBill param = json.ParseFormJson<ParamInventoryBill>();
            if (param == null)
            {
                throw new ApiException("盘点单数据有误");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入wms单据编号");
            }

            // The warehouse number must be non-blank (whitespace counts as missing).
            if (param.storageNo.IsNullOrWhiteSpace())
            {
                throw new ApiException("请传入仓库编号");
            }

            // A null detail list is allowed here and only size is limited: 250 rows pass, 251 are
            // rejected.
            if (param.detail != null && param.detail.Count > 250)
            {
                throw new ApiException("盘点单商品数量不能大于250");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());

            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置

            // The config is passed as a separate argument instead of being set on the payload,
            // unlike the other create methods.
            var erpBillNo = SyncFactory.GetWMS(shopId.ToString()).AddInventoryBill(dataBase, shopId, param, configModel);
            // The response has no TMSBillNo field, only the WMS number and the number the
            // implementation returned.
            return new { WMSBillNo = param.WMSBillNo, ERPBillNo = erpBillNo };
        }

        /// <summary>
        /// 报损单对接
        /// </summary>
        /// <returns></returns>
        public object AddLossReport()
        {
            // Same gate as the other create methods. The messages below reuse the sales callback
            // and sales-return wording.
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }
            LockHelp.setStart(shop.ID);
            string json = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入销售回调数据");
            }

            ParamAddCallBack param = json.ParseFormJson<ParamAddCallBack>();
            if (param == null)
            {
                throw new ApiException("销售退货回调数据有误");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入wms单据编号");
            }

            // At least one of storageName and storageNo must be non-empty. A payload with only a
            // warehouse name passes this check.
            if (string.IsNullOrEmpty(param.storageName) && string.IsNullOrEmpty(param.storageNo))
            {
                throw new ApiException("请传入库仓库编号或仓库名称");
            }
            if (param.detail == null || param.detail.Count < 1)
            {
                throw new ApiException("单据无明细行信息！");
            }
            // Together with the check above, detail must hold 1 to 200 rows: 200 passes, 201 is
            // rejected.
            if (param.detail.Count > 200)
            {
                throw new ApiException("明细行数量不能大于200！");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var wms = SyncFactory.GetWMS(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置
            param.RaldalinConfig = configModel;
            var bill = wms.AddLossReport(dataBase, shopId, param);
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.TMSBillNo, ERPBillNo = bill };
        }

        /// <summary>
        /// 报溢单
        /// </summary>
        /// <returns></returns>
        public object AddReportOverflow()
        {
            // The gate, the warehouse rule and the 1 to 200 row limit match AddLossReport. The
            // work goes to the implementation's AddReportOverflow.
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }
            LockHelp.setStart(shop.ID);
            string json = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入销售回调数据");
            }

            ParamAddCallBack param = json.ParseFormJson<ParamAddCallBack>();
            if (param == null)
            {
                throw new ApiException("销售退货回调数据有误");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入wms单据编号");
            }

            if (string.IsNullOrEmpty(param.storageName) && string.IsNullOrEmpty(param.storageNo))
            {
                throw new ApiException("请传入库仓库编号或仓库名称");
            }
            if (param.detail == null || param.detail.Count < 1)
            {
                throw new ApiException("单据无明细行信息！");
            }
            // 200 rows pass and 201 are rejected, as in AddLossReport.
            if (param.detail.Count > 200)
            {
                throw new ApiException("明细行数量不能大于200！");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var wms = SyncFactory.GetWMS(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置
            param.RaldalinConfig = configModel;
            var bill = wms.AddReportOverflow(dataBase, shopId, param);
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.TMSBillNo, ERPBillNo = bill };
        }

        /// <summary>
        /// 添加采购入库单
        /// </summary>
        /// <returns></returns>
        public object AddBuy()
        {
            // Same LockHelp gate and ordering as the other create methods.
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }

            LockHelp.setStart(shop.ID);

            string json = WebHelper.GetRequestParam("data");

            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入采购入库单数据");
            }

            ParamAddCallBack param = json.ParseFormJson<ParamAddCallBack>();
            if (param == null)
            {
                throw new ApiException("采购入库单数据有误");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入WMS单据编号");
            }

            // A null or empty detail list is rejected, with no upper limit on rows.
            if (param.detail == null || param.detail.Count < 1)
            {
                throw new ApiException("wms=>采购入库单无明细信息！");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var wms = SyncFactory.GetWMS(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置
            param.RaldalinConfig = configModel;
            var bill = wms.AddBuy(dataBase, shopId, param);
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.TMSBillNo, ERPBillNo = bill };
        }

        /// <summary>
        /// 添加采购退货单
        /// </summary>
        /// <returns></returns>
        public object AddBuyBack()
        {
            // Same checks as AddBuy, with messages for purchase returns. The work goes to
            // AddBuyBack.
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }

            LockHelp.setStart(shop.ID);

            string json = WebHelper.GetRequestParam("data");

            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入采购退货单数据");
            }

            ParamAddCallBack param = json.ParseFormJson<ParamAddCallBack>();
            if (param == null)
            {
                throw new ApiException("采购退货单数据有误");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入WMS单据编号");
            }

            if (param.detail == null || param.detail.Count < 1)
            {
                throw new ApiException("wms=>采购退货单无明细信息！");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var wms = SyncFactory.GetWMS(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置
            param.RaldalinConfig = configModel;
            var bill = wms.AddBuyBack(dataBase, shopId, param);
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.TMSBillNo, ERPBillNo = bill };
        }

        /// <summary>
        /// 添加收款单
        /// </summary>
        /// <returns></returns>
        public object AddPaymentBill()
        {
            // There is no LockHelp gate here. The payload is parsed into ParamPayBill and must
            // carry a WMS number and a non-empty paymentList.
            string json = WebHelper.GetRequestParam("data");

            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入收款单数据");
            }

            ParamPayBill param = json.ParseFormJson<ParamPayBill>();
            if (param == null)
            {
                throw new ApiException("收款单数据有误");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入WMS单据编号");
            }

            if (param.paymentList == null || param.paymentList.Count < 1)
            {
                throw new ApiException("收款单无明细信息！");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var wms = SyncFactory.GetWMS(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置
            param.RaldalinConfig = configModel;
            // The config is attached to the payload before the call, as in the create methods.
            var bill = wms.AddPaymentBill(dataBase, shopId, param);
            // The returned value goes out as TMSBillNo, and the response has no ERPBillNo field.
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = bill };
        }

        /// <summary>
        /// 设置单据状态
        /// </summary>
        /// <returns></returns>
        public object SetBillStatus()
        {
            // There is no LockHelp gate here. BillNo, BillType and a Status collection with at
            // least one entry are all required.
            string json = WebHelper.GetRequestParam("data");

            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入单据状态数据");
            }

            BillStatusParam param = json.ParseFormJson<BillStatusParam>();
            if (param == null)
            {
                throw new ApiException("单据状态据有误");
            }

            if (string.IsNullOrEmpty(param.BillNo))
            {
                throw new ApiException("请传入单据编号");
            }

            if (string.IsNullOrEmpty(param.BillType))
            {
                throw new ApiException("请传入单据类型");
            }

            // Status must be non-null and hold at least one entry.
            if (param.Status == null || param.Status.Count == 0)
            {
                throw new ApiException("请传入设置单据的值");
            }

            var shopId = shop.ID;
            // shop.ID.ToString() gives the same key as shopId.ToString() used for the config and
            // WMS lookups below.
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shop.ID.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置

            bool result = SyncFactory.GetWMS(shopId.ToString()).SetBillStatus(dataBase, shopId, configModel, param);
            // Failure is reported as a returned string rather than an exception, so the caller has
            // to check the text.
            if (!result)
            {
                return "失败";
            }
            return "成功";
        }

        /// <summary>
        /// 其他入库单对接
        /// </summary>
        /// <returns></returns>
        public object AddOtherInBill()
        {
            // Same LockHelp gate and ordering as the other create methods, followed by the
            // other-inbound payload checks.
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }
            LockHelp.setStart(shop.ID);
            string json = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入其他入库单数据");
            }

            ParamAddCallBack param = json.ParseFormJson<ParamAddCallBack>();
            if (param == null)
            {
                throw new ApiException("其他入库单数据有误");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入WMS单据编号");
            }

            // Detail must hold at least one row, with no upper limit.
            if (param.detail == null || param.detail.Count < 1)
            {
                throw new ApiException("其他入库单无明细信息！");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var wms = SyncFactory.GetWMS(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置
            param.RaldalinConfig = configModel;
            var bill = wms.AddOtherInBill(dataBase, shopId, param);
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.TMSBillNo, ERPBillNo = bill };
        }

        /// <summary>
        /// 其他出库单对接
        /// </summary>
        /// <returns></returns>
        public object AddOtherOutBill()
        {
            // Same checks as AddOtherInBill, with messages for other outbound bills. The work goes
            // to AddOtherOutBill.
            if (!LockHelp.isEnable(shop.ID))
            {
                throw new ApiException(1000);
            }
            LockHelp.setStart(shop.ID);

            string json = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(json))
            {
                throw new ApiException("请传入其他出库单数据");
            }

            ParamAddCallBack param = json.ParseFormJson<ParamAddCallBack>();
            if (param == null)
            {
                throw new ApiException("其他出库单数据有误");
            }

            if (string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new ApiException("请传入WMS单据编号");
            }

            if (param.detail == null || param.detail.Count < 1)
            {
                throw new ApiException("其他出库单无明细信息！");
            }

            int shopId = shop.ID;
            var dataBase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var wms = SyncFactory.GetWMS(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig configModel = bll.GetRaldalinConfig(dataBase, shopId.ToString());//获取配置
            param.RaldalinConfig = configModel;
            // The returned value is sent back as ERPBillNo, and TMSBillNo is echoed from the
            // request.
            var bill = wms.AddOtherOutBill(dataBase, shopId, param);
            return new { WMSBillNo = param.WMSBillNo, TMSBillNo = param.TMSBillNo, ERPBillNo = bill };
        }
    }
}
