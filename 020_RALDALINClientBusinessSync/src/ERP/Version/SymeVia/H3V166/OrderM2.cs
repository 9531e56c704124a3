/*
 * Imports a shop order into the ERP as a sales order bill of voucher type 8 through the SymeVia
 * SDK, and can cancel that bill again. AddErpOrder resolves the ERP configuration and the
 * customer, builds the bill header with GetOrderIndex and the line items with GetOrderDetail,
 * sends both with SaveOrderBill, records the order relation and writes a log entry. It returns "1"
 * for a new import, "0" on any failure and "" when no configuration exists but the bill is already
 * there. The same database handle is passed through every step, and query parameters are added to
 * it just before the query that uses them. delErpOrder looks up the still-open type 8 bill for the
 * order, asks the SDK to cancel it and, on success, marks the local order as cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V150;
using RALDALIN.Client.Model.ErpAPI;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.SymeVia.Result;
using RALDALIN.Client.Business.Sync.ERP.Version.SymeVia;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SymeVia.H3V166
{
    /// <summary>
    /// 销售订单 保存
    /// </summary>
    public class OrderM2 : HH.V150.OrderM2
    {
        /// <summary>
        /// 添加erp订单
        /// </summary>
        /// <param name="JobbatchId">作业任务id</param>
        /// <param name="order">订单信息</param>
        /// <returns></returns>
        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // Created before the try so both catch blocks can log through it.
            RALDALINOrderLogDal OrderLogDal = new RALDALINOrderLogDal();
            // Obtained outside the try, so an exception here is not logged and goes straight to
            // the caller.
            var db = getCurrentDB(cfg);

            try
            {
                // The ERP configuration supplies the default customer, staff, warehouse and
                // department ids used for the whole bill.
                var erpConfig = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                //获取erp配置和erp收货仓库、部门信息、自定义编码配置、负责人ID
                if (erpConfig == null)
                {
                    string ErpNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);

                    // Without a configuration, the order still counts as handled if an open,
                    // not-cancelled type 8 bill already exists for it, matched through the stored
                    // ERP order number. XLOCK takes exclusive locks on the matched bill rows until
                    // the transaction ends.
                    var sql = $@"
SELECT
    TOP 1 
    DLYORDEREX.VCHCODE 
FROM 
    DLYNDXORDER AS DLYORDEREX WITH ( XLOCK )
INNER JOIN RaldalinNewOrder AS QCTORDER WITH(NOLOCK) 
ON 
    DLYORDEREX.NUMBER = QCTORDER.ERPORDERNO
WHERE 
    QCTORDER.ISCANCEL = 0 
    AND DLYORDEREX.USEROVER = 0 
    AND DLYORDEREX.ORDEROVER = 0 
    AND DLYORDEREX.VCHTYPE = @B_VCHTYPE 
    AND QCTORDER.SHOPID={cfg.shopID} 
    AND QCTORDER.ORDERID = @A_ORDERID 
    AND DLYORDEREX.TNAME <> 'CAIGOUTUICHUBD'
";
                    db.AddInParam("A_ORDERID", order.orderID);
                    db.AddInWhere("B_VCHTYPE", "8");
                    var existsBill = db.GetDataRow(sql);
                    // The empty string tells the caller the bill already exists, and nothing is
                    // logged in this case.
                    if (existsBill != null)
                        return "";

                    // Otherwise the missing configuration becomes a BusinessException, which the
                    // catch below logs with status 2 before returning "0".
                    throw new BusinessException("基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置");
                }

                var BTypeInfo = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);

                // Falls back to the configured default customer when the shop user has no mapped
                // ERP customer or the mapping's id is empty. For example, a mapping with BtypeID
                // "" keeps erpConfig.BTypeId.
                var BTypeId = BTypeInfo == null || string.IsNullOrEmpty(BTypeInfo.BtypeID) ? erpConfig.BTypeId : BTypeInfo.BtypeID;
                erpConfig.BTypeId = BTypeId;
                // The customer id is written into erpConfig first, so GetOrderErpCfg works from
                // the resolved customer. Its result replaces erpConfig for the rest of the import.
                erpConfig = OrderImportUtil.GetOrderErpCfg(db, erpConfig, BTypeInfo, cfg, order);
                // The same accounting period goes into both the header and every detail line.
                var period = GetPeriod(db);

                //获取单据信息
                var symeViaOrderBillAddParam = this.GetOrderIndex(db, cfg, erpConfig, order, period);

                //获取商品明细
                symeViaOrderBillAddParam.details = this.GetOrderDetail(db, cfg, erpConfig, period, order.orderItems, order.createTime.ToDateTimeIfNull());

                symeViaOrderBillAddParam.IsAutoPass = false;
                //保存销售订单
                var sdk = new SymeViaSDKHelper().GetSymeViaSDK(db, cfg);
                var res = sdk.SaveOrderBill(symeViaOrderBillAddParam);

                // A save counts only if the response is present, success is true and its first
                // data entry exists. When the response gives a message it is used; otherwise a
                // fixed text is.
                if (res == null || !(res?.success == true) || res.data == null || res.data.FirstOrDefault() == null)
                    throw new BusinessException(res?.message ?? "辉煌专版保存销售订单失败");

                var data = res.data.FirstOrDefault();
                // The first data entry can still report failure even when the overall response
                // succeeded.
                if (!data.Success)
                    throw new BusinessException(data?.Message ?? "辉煌专版保存销售订单失败");

                // This is reached only after the ERP accepted the bill. A false result is logged
                // with status 2 and returns "0".
                var isSuccess = new RALDALIN.RaldalinOrderDal().addRelation(db, cfg, order);
                if (!isSuccess)
                    throw new BusinessException("订单导入失败");

                // Code -999 on a successful entry is logged as an import whose posting failed,
                // with the SDK message appended. Both branches log with status 1.
                if (data.Code == -999)
                    OrderLogDal.addLog(cfg.shopID, JobbatchId, order, $"导入订单成功，但过账失败：{data.Message}", 1, "", db);
                else
                    OrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, "", db);



                return "1";
            }
            catch (BusinessException ExBus)
            {
                // Business errors are logged with status 2 and their own message. Other exceptions
                // are logged with status 3 and a prefixed message. Both paths return "0" instead
                // of rethrowing.
                OrderLogDal.addLog(cfg.shopID, JobbatchId, order, ExBus.Message, 2, "0", db);
                return "0";
            }
            catch (Exception ex)
            {
                OrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0", db);
                return "0";
            }
        }
        /// <summary>
        /// 获取erp订单单据对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="period">会计期间</param>
        /// <returns></returns>
        public virtual SymeViaOrderBillAddParam GetOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string period, string ErpOrderNo = "")
        {
            //erp订单单据对象
            SymeViaOrderBillAddParam symeViaOrderBillAddParam = new SymeViaOrderBillAddParam();

            // An explicit ErpOrderNo is used as given. Otherwise the number is derived from the
            // shop order id and the shop id.
            var number = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
                number = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);

            // If a type 8 bill with this number already exists, its Vchcode is carried in the
            // request. Otherwise Vchcode keeps its default.
            var existsBill = ExistsBill(db, number, "8");
            if (existsBill != null && existsBill.Rows.Count != 0)
                symeViaOrderBillAddParam.Vchcode = existsBill.Rows[0]["Vchcode"].ToInt32IfNull();

            #region 单据
            // Read once here; it decides AuditState at the end, which is 1 when audit is on and -1
            // otherwise.
            bool IsOpenAudit = GetIsOpenAudit(db);

            // The bill date comes from the shop order's creation time and is formatted as
            // yyyy-MM-dd.
            symeViaOrderBillAddParam.Date = index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd");//单据日期
            symeViaOrderBillAddParam.Number = number;//订货单编码
            symeViaOrderBillAddParam.VchType = "8";//单据类型
            // Both the summary and the buyer memo are passed a length limit of 255.
            var Summary = OrderImportUtil.GetCommentStr(index, cfg, 255);
            symeViaOrderBillAddParam.Summary = Summary;//摘要
            symeViaOrderBillAddParam.Comment = OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255);//备注
            symeViaOrderBillAddParam.BTypeId = erpcfg.BTypeId;//单位编码
            symeViaOrderBillAddParam.ETypeId = erpcfg.ETypeId;//职员编码
            symeViaOrderBillAddParam.KTypeId = erpcfg.KTypeId;//仓库编码
            symeViaOrderBillAddParam.KTypeId2 = "";//调入仓库
            symeViaOrderBillAddParam.ifcheck = "";//是否会计审核
            symeViaOrderBillAddParam.checke = "";//审核人
            symeViaOrderBillAddParam.Period = period;//当前会计月份
            symeViaOrderBillAddParam.accounte = "";//会计核对人
            symeViaOrderBillAddParam.inputno = erpcfg.ETypeId;//录入人
            symeViaOrderBillAddParam.draft = 0;//是否为草稿
            symeViaOrderBillAddParam.DefDiscount = 0;//折扣点
            symeViaOrderBillAddParam.redword = "F";//如果单据不具有可输入红字属性或红字属性参数设置false),redword是false;反之redword是true.
            // The gathering date is the delivery time, or the current date when the delivery time
            // is missing or empty.
            symeViaOrderBillAddParam.szGatheringDate = index.DeliveryTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd");
            //要求合计金额与本位币一样
            var hhHandle = new HHOrderIndexHelper(cfg, erpcfg, index);
            // One total fills both nTotal and fctotal, because the exchange rate is fixed at 1 and
            // the currency at 00001.
            var total = hhHandle.total;
            symeViaOrderBillAddParam.nTotal = total;//总额：主币种*商品实际成交单价小计(汇总),不含税
            symeViaOrderBillAddParam.nYearPeriod = 1;
            symeViaOrderBillAddParam.DTypeId = erpcfg.DTypeId ?? "";//职位类别编码
            symeViaOrderBillAddParam.fcrate = 1;//汇率
            symeViaOrderBillAddParam.fctotal = total;//总额：外币*商品实际成交单价小计(汇总)
            symeViaOrderBillAddParam.fctypeid = "00001";
            // Each address part is coalesced to an empty string, so province and city are never
            // null in the request.
            string addProvince = index.addProvince ?? "";
            string addCity = index.addCity ?? "";
            string addDistrict = index.addDistrict ?? "";
            string addStreet = index.addStreet ?? "";
            string addAddr = index.addAddr ?? "";
            symeViaOrderBillAddParam.province = addProvince;
            symeViaOrderBillAddParam.city = addCity;
            symeViaOrderBillAddParam.region = OrderImportUtil.SubOrderCommentLength(addDistrict, 50);
            // The five parts are joined with two spaces, as in "A  B  C  D  E". The joined address
            // is limited to 255 characters and the district to 50.
            var address = addProvince + "  " + addCity + "  " + addDistrict + "  " + addStreet + "  " + addAddr;
            symeViaOrderBillAddParam.address = OrderImportUtil.SubOrderCommentLength(address, 255);
            symeViaOrderBillAddParam.btypeholder = index.addName ?? "";
            symeViaOrderBillAddParam.btypetel = index.addMobile ?? "";

            if (IsOpenAudit)
                symeViaOrderBillAddParam.AuditState = 1;
            else
                symeViaOrderBillAddParam.AuditState = -1;

            #endregion

            return symeViaOrderBillAddParam;
        }
        /// <summary>
        /// 获取erp订单明细
        /// </summary>
        /// <param name="period"></param>
        /// <param name="details"></param>
        /// <param name="lastTimeColRowNum"></param>
        /// <returns></returns>
        public virtual List<SymeViaOrderBillAddParamDetail> GetOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, string period, List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            // A null or empty item list throws before any lookup is made.
            if (details == null || !details.Any())
                throw new BusinessException("订单明细不能为空");

            //获取库存同步配置
            var storageRelations = OrderImportUtil.GetKTypeList(db, cfg, details);

            PtypeQuery ptypeQuery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            //库存操作对象
            var stock = SyncFactory.GetStock(cfg.shopID.ToString());

            //erp订单申报明细集合
            var orderDetails = new List<SymeViaOrderBillAddParamDetail>();
            for (int i = 0, len = details.Count; i < len; i++)
            {
                //SKU明细
                var detail = new SymeViaOrderBillAddParamDetail();
                //根据商店货品id获取物料关系
                var products = ptypeQuery.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");

                var ptypeId = products == null || products.Rows.Count == 0 ? "" : products.Rows[0]["ptypeid"].ToString();
                //如果为空，或者不是未下载和未上传
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
                    throw new BusinessException("商品：【" + details[i].skuName + "】未设置商品对应关系");

                // Tax becomes 0 when the column cannot be parsed. HHOrderTaxHelper derives the
                // line's prices, amounts, tax, discount, unit and assist-unit values from the shop
                // line, this tax and the unit table.
                var tax = products.Rows[0]["tax"].ToString().ToDecimalIfNull(0);
                var handle = new HHOrderTaxHelper(ptypeId, details[i], tax, cfg, ptypeQuery.ptypeUnits);
                //根据店铺仓库配置查询对应erp仓库
                var ktypeId = OrderImportUtil.GetKType(cfg, erpcfg, storageRelations, details[i].StorageId);
                //库存批号条件
                var queryGoodsBatchParam = new QueryGoodsBatchParam()
                {
                    cfg = cfg,
                    ptypeId = ptypeId,
                    ktypeId = ktypeId
                };
                //获取库存批号信息
                var queryGoodsBatchResult = stock.GetGoodsBatchInfo(db, queryGoodsBatchParam);

                // szrowid restarts at 0 on every call, while colrowno is shifted by
                // lastTimeColRowNum. For example, three lines with an offset of 5 get colrowno 5,
                // 6 and 7.
                detail.szrowid = i;//行号
                detail.colrowno = (lastTimeColRowNum + i);
                detail.atypeid = "0000100001";
                detail.BTypeId = erpcfg.BTypeId;//往来单位编码
                detail.ETypeId = erpcfg.ETypeId;//职员编码
                detail.fcrate = 1;
                // fctotal and total both take handle.Money, which matches the fixed rate of 1.
                detail.fctotal = handle.Money;//外币金额（单位为1）
                detail.customer = "";
                detail.bomtype = "";
                detail.bomvchcode = "0";
                detail.sltypeid = "";
                detail.fctypeid = "00001";
                detail.pjobmancode = products.Rows[0]["PjobManCode"].ToString();
                detail.pgholqty = "0";
                detail.dpgholinqty = "0";
                var ubarcode = handle.UBarCode.ToStringIfNull(products.Rows[0]["barCode"].ToString());
                detail.prodate = queryGoodsBatchResult.OutFactoryDate;
                detail.usefulenddate = queryGoodsBatchResult.UsefulEndDate;
                detail.goodsbatchid = queryGoodsBatchResult.GoodsBatchID;    //库存批号
                detail.szubarcode = ubarcode;
                detail.npstatus = handle.nPstatus;//商品属性
                detail.nyearperiod = period;//会计期间
                detail.sideqty = "0";
                detail.pgmancode = products.Rows[0]["pgManCode"].ToString();
                detail.snmancode = "0";
                detail.kwmancode = ""; //货位编码
                detail.vchtype = "8";//单据类型
                detail.ncostmode = "0";//0 加权平均价
                detail.unit = handle.unitId;//当前商品的计量单位ID
                detail.ordercode = "0";
                detail.orderdlycode = "0";
                detail.ordervchtype = "0";
                detail.discounttotal = handle.disMoney;//折扣额=折扣率*原币金额
                detail.dassqty = handle.MQty;//辅助计量单位数量（辅助计量单位折辅换算小于1时按比率处理，大于1时按商品的辅助比率处理-源单分析会变为1）
                detail.dassprice = handle.MPrice;//辅助单价
                detail.dassdiscountprice = handle.MdisPrice;//辅助折扣单价
                detail.dasstaxprice = handle.MTaxedPrice;//辅助含税单价
                detail.dunitrate = handle.unitRate;//商品属性
                detail.comment = handle.comment;//每一行备注
                // The line date and the delivery date (jhdate) are both the bill date passed in by
                // the caller.
                detail.date = BillDate.ToString("yyyy-MM-dd");//单据日期
                detail.usedtype = "1";//可用数量计算方式
                detail.period = "0";//账期
                detail.tax_total = handle.TaxedMoney;//含税金额：原币含税金额
                detail.tax = handle.tax;
                detail.price = handle.Price;
                detail.total = handle.Money;
                detail.jhdate = BillDate.ToString("yyyy-MM-dd");//交货日期
                detail.taxprice = handle.TaxedPrice;//商品含税单价=商品金额/(1+税率)
                detail.taxtotal = handle.TaxMoney;//原币税额：价税合计-原币金额
                detail.discount = handle.disCount;//折扣率
                detail.discountprice = handle.disPrice;//商品折扣单价
                detail.costtotal = "0";//商品进价金额
                // An empty cost order id from the batch lookup is sent as "0".
                var goodsorderid = string.IsNullOrEmpty(queryGoodsBatchResult.GoodsOrderID) ? "0" : queryGoodsBatchResult.GoodsOrderID;
                detail.costprice = "0";//商品进价单价
                detail.blockno = queryGoodsBatchResult.JobNumber;//批次号
                detail.goodsorderid = goodsorderid;//计算商品销售价格时的成本ID，如果不传则由服务器自动计算，没有则传0
                detail.szprojectid = "";//项目工程编号
                detail.ktypeid = ktypeId;//仓库编码
                detail.ktypeid2 = "";//仓库编码2
                detail.kwtypeid = "";//货位编码
                detail.ptypeid = ptypeId;//商品编码
                // The quantity is taken straight from the shop line, not from the assist-unit
                // quantity.
                detail.qty = details[i].qty;//数量
                orderDetails.Add(detail);
            }

            return orderDetails;
        }

        /// <summary>
        /// 取消删除erp订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Finds the open type 8 bill linked to the not-cancelled order. The conditions on b in
            // the WHERE clause make the left join match-only, so an order without such a bill
            // yields no row.
            string sql = $@"select a.orderID,a.erpOrderNo,issync,b.vchcode
                            from RaldalinNewOrder a
                            left join DlyNdxOrder b on a.erpOrderNo = b.Number
                            where a.isCancel = 0  and b.UserOver=0 and b.OrderOver=0 and b.Vchtype=@b_Vchtype and a.shopId={cfg.shopID} and a.orderID=@a_orderID";
            db.AddInParam("a_orderID", order.orderID);
            db.AddInWhere("b_Vchtype", "8");
            var existsBill = db.GetDataRow(sql);
            // With no row there is nothing to cancel, and the method reports success.
            if (existsBill == null)
                return true;
            var vchcode = existsBill["vchcode"].ToInt32IfNull();
            string erpOrderNo = existsBill["erpOrderNo"].ToString();
            var symevia = new SymeViaSDKHelper().GetSymeViaSDK(db, cfg);
            // The cancel request identifies the bill by both its number and its vchcode.
            var auditReq = new SymeViaBillCancelParam()
            {
                Number = erpOrderNo,
                Vchcode = vchcode
            };
            //反审核
            var auditRes = symevia.CancelOrderBill(auditReq);
            // Success uses the same checks as saving: the success flag plus a first data entry
            // reporting Success. Only then is the local order set to isCancel=1, which also drops
            // it from the lookups above.
            if (auditRes != null && (auditRes?.success == true) && auditRes.data != null
                    && auditRes.data.FirstOrDefault() != null && auditRes.data.FirstOrDefault().Success == true)
            {
                //操作成功
                string cSql = $"update RaldalinNewOrder set isCancel=1 where shopID={cfg.shopID} and orderID=@orderID;";
                db.AddInParam("orderID", order.orderID);
                db.ExecSQL(cSql);
                return true;
            }
            else
            {
                // On failure the local order is left as it was, so a later call can retry.
                return false;
            }
        }
    }
}
