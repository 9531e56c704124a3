/*
 * Creates bills in the A8 ERP database from WMS callbacks: purchase bills, purchase-return bills,
 * and receipt bills with their account lines and write-off records. Each public Add method
 * resolves an ERP bill code and refuses a code already in BillIndex for its bill type. It then
 * loads handler, partner and store settings into param.raldalinConfigErp and writes the index row
 * and detail rows in one transaction. Posting runs only after commit and only when isDraft is "2",
 * so a posting failure leaves a saved draft and is reported with the bill code. On success, the
 * WMS and ERP numbers are copied onto raldalinUpOrder for the callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// A8 v993 WMS
    /// </summary>
    public partial class WMS : V992.WMS
    {
        /// <summary>
        /// 采购单
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="db">数据库</param>
        /// <param name="param">参数</param>
        /// <param name="raldalinUpOrder"> </param>
        /// <returns>返回单据编号</returns>
        public override string AddBuyBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // A bill code supplied by the caller is used as is. Only when it is empty is a code
            // derived from the WMS number through GetBillNumber.
            string ErpBillNo = param.ERPBillNo;
            if (ErpBillNo.IsNullOrEmpty())
                ErpBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            db.AddInParam("BillCode", ErpBillNo);
            // Duplicate guard: a BillIndex row with this code and bill type 34 means the WMS bill
            // was already turned into an ERP bill. The call then stops with StopCallBack and the
            // existing code instead of inserting again.
            var table = db.GetDataTable("select * from BillIndex where BillCode = @BillCode and BillType=34");
            if (table != null && table.Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + ErpBillNo, ErpBillNo);
            }
            //采购
            //获取经手人和往来单位
            ParamConfig paramA8v77Config = new ParamConfig
            {
                shopId = shopId,
                storageNo = param.storageNo,
                empNo = param.empNo,
                userNo = param.userNo,
                OwnerName = param.OwnerName
            };
            // Resolves the ERP ids from the WMS store, employee, user and owner. GetAlertday,
            // AddBillIndex and AddBillDetail below all read them from param.raldalinConfigErp.
            param.raldalinConfigErp = GetErpConfig(db, paramA8v77Config, param.RaldalinConfig);
            int id = 0;
            bool isupDetail = false;//临时增加判断是否修改过商品信息，没有的话单不过账
            try
            {
                // The alert-day count is looked up before the transaction starts, from the second
                // partner id and the bill date. It is then written into the index row.
                int nAlertDay = new Order().GetAlertday(db, param.raldalinConfigErp.BTypeId2, param.billDate);
                db.BeginTransaction();
                // The index row goes first, because its id keys every detail row and the
                // draft-quantity step.
                id = AddBillIndex(db, param, ErpBillNo, BuyBilltype.ToInt32IfNull(0), nAlertDay);
                if (id == -1)
                    throw new WMSException(-2, "添加采购单信息失败！");
                // AddBillDetail reports problems as a non-empty string rather than throwing, and
                // any such text aborts and rolls back the whole bill. It also reports through
                // isupDetail whether goods information was changed.
                string errorinfo = AddBillDetail(db, id, shopId, param, BuyBilltype, out isupDetail);
                if (!string.IsNullOrEmpty(errorinfo))
                    throw new WMSException(-2, errorinfo);
                // DraftQTY runs inside the same transaction, so draft quantities commit or roll
                // back together with the bill.
                DraftQTY(db, id, BuyBilltype.ToInt32IfNull(0));
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // Any failure in the transactional block undoes the index and detail rows, so no
                // half-written bill remains, and the exception is then rethrown to the caller.
                db.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            try
            {
                // Posting is attempted only after the commit and only when isDraft is "2". Any
                // other value leaves the bill as a draft.
                if (param.isDraft == "2")
                {
                    BackToPass(db, id, BuyBilltype, shopId);
                }
            }
            catch (WMSException ex)
            {
                // The bill is already committed here, so a posting failure becomes a StopCallBack
                // error that carries the bill code. Exceptions other than WMSException pass
                // through unwrapped.
                throw new WMSException(StopCallBack, "单据保存成功，但过账失败。" + ex.Message, ErpBillNo);
            }
            // Callback numbers are set only on full success, since every error path above throws
            // before reaching here.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = ErpBillNo;
            return ErpBillNo;
        }

        /// <summary>
        /// 采购退货单
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="db">数据库</param>
        /// <param name="param">参数</param>
        /// <param name="raldalinUpOrder"> </param>
        /// <returns>返回单据编号</returns>
        public override string AddBuyBackBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            string ErpBillNo = param.ERPBillNo;
            if (ErpBillNo.IsNullOrEmpty())
                ErpBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            db.AddInParam("BillCode", ErpBillNo);
            // Follows the same flow as AddBuyBill, with bill type 6 used throughout: the duplicate
            // check, AddBillIndex, AddBillDetail, DraftQTY and BackToPass.
            var table = db.GetDataTable("select * from BillIndex where BillCode = @BillCode and BillType=6");
            if (table != null && table.Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + ErpBillNo, ErpBillNo);
            }
            //采购退货
            //获取经手人和往来单位
            ParamConfig paramA8v77Config = new ParamConfig
            {
                shopId = shopId,
                storageNo = param.storageNo,
                empNo = param.empNo,
                userNo = param.userNo,
                OwnerName = param.OwnerName
            };
            param.raldalinConfigErp = GetErpConfig(db, paramA8v77Config, param.RaldalinConfig);
            int id = 0;
            bool isupDetail = false;//临时增加判断是否修改过商品信息，没有的话单不过账
            try
            {
                int nAlertDay = new Order().GetAlertday(db, param.raldalinConfigErp.BTypeId2, param.billDate);
                db.BeginTransaction();
                id = AddBillIndex(db, param, ErpBillNo, "6".ToInt32IfNull(0), nAlertDay);
                if (id == -1)
                    throw new WMSException(-2, "添加采购退货单信息失败！");
                // The isupDetail flag set here decides below whether posting may go ahead.
                string errorinfo = AddBillDetail(db, id, shopId, param, "6", out isupDetail);
                if (!string.IsNullOrEmpty(errorinfo))
                    throw new WMSException(-2, errorinfo);
                DraftQTY(db, id, "6".ToInt32IfNull(0));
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
            try
            {
                if (param.isDraft == "2")
                {
                    // A return whose goods information was changed while adding details is saved
                    // but not posted. The error thrown here lands in the catch below and reaches
                    // the caller as a StopCallBack error with the bill code.
                    if (isupDetail)
                    {
                        throw new WMSException(StopCallBack, "未过账。单据存在商品的信息修改", ErpBillNo);
                    }
                    BackToPass(db, id, "6", shopId);
                }
            }
            catch (WMSException ex)
            {
                // Wraps both the changed-goods refusal and a BackToPass failure. The message first
                // says the bill was saved, because the commit already happened.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, ErpBillNo);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = ErpBillNo;
            return ErpBillNo;
        }

        #region 收款单
        /// <summary>
        ///  添加收款单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string AddPaymentBill(IDataBase db, int shopId, ParamPayBill param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // Receipt bills always derive their code from the WMS number, and the duplicate check
            // uses bill type 4.
            string ErpBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            db.AddInParam("BillCode", ErpBillNo);
            var table = db.GetDataTable("select * from BillIndex where BillCode = @BillCode and BillType=4");
            if (table != null && table.Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo +
                ",已生成相关单据：" + ErpBillNo, ErpBillNo);
            }
            //获取经手人和往来单位
            ParamConfig paramA8v77Config = new ParamConfig
            {
                shopId = shopId, empNo = param.empNo,
                userNo = param.userNo
            };
            param.raldalinConfigErp = GetErpConfig(db, paramA8v77Config, param.RaldalinConfig);
            // Both the handler id and the partner id must resolve, because the permission check,
            // the index row and the account lookup for details all need them.
            if (param.raldalinConfigErp.ETypeId.IsNullOrEmpty())
                throw new WMSException(-2, "职员编号在ERP中没有找到对应信息！");
            if (param.raldalinConfigErp.BTypeId.IsNullOrEmpty())
                throw new WMSException(-2, "用户编号在ERP中没有找到对应信息！");

            // Must run after GetErpConfig, since it writes into the EtypeInfo that call produced.
            // It must also run before the index and details, which read StypeId.
            GetStypeId(db, param);

            /*检查操作员是否具有经手人的权限*/
            int id = 0;
            try
            {
                // GP_BillSaveCheckerBtype is called with the partner as both settlement and
                // related party, type "1", and the handler as user. It runs before the
                // transaction, and any non-zero return stops the bill with code -3.
                db.AddInParam("UserID", param.raldalinConfigErp.ETypeId);
                db.AddInParam("RelatedPartyForSettlementID", param.raldalinConfigErp.BTypeId);
                db.AddInParam("RelatedPartyID", param.raldalinConfigErp.BTypeId);
                db.AddInParam("RelatedPartyForSettlementType", "1");
                db.AddInParam("RelatedPartyType", "1");
                db.AddInParam("BtypeAll", 0);
                db.AddReturnParam();
                db.ExecProc("GP_BillSaveCheckerBtype");
                int nReturn = db.GetReturnValue<int>();
                if (nReturn != 0)
                {

                    throw new WMSException(-3, "职员" + param.empNo + "没有权限操作， 或用户" + param.userNo + "无效！");
                }

                // Drops the checker's parameters, including its return parameter, so they are not
                // sent along with the index insert.
                db.ClearParam();
                db.BeginTransaction();
                // The index row goes first, then the detail lines and write-offs keyed by its id,
                // all in one transaction.
                id = AddPayBillIndex(db, param, ErpBillNo);
                if (id == -1)
                    throw new WMSException(-2, "添加收款单信息失败！");
                AddPayBillDetail(db, id, shopId, param);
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
            try
            {
                if (param.isDraft == "2")
                {
                    // Follows the same post-commit rule as the purchase bills: only isDraft "2"
                    // posts, and a failure is reported with the saved bill code.
                    BackToPass(db, id, "4", shopId);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功,但过账失败。"+ex.Message, ErpBillNo);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = ErpBillNo;
            return ErpBillNo;
        }

        /// <summary>
        /// Replaces the store id with the TypeId of the SType whose FullName equals OwnerName. When
        /// OwnerName is empty or no row matches, the value from GetErpConfig is kept; with several
        /// matches, the first row returned is used.
        /// </summary>
        public void GetStypeId(IDataBase db, ParamPayBill param)
        {
            if (!param.OwnerName.IsNullOrEmpty())
            {
                db.AddInParam("OwnerName", param.OwnerName);
                var table = db.GetDataTable("select top 1 * from SType where FullName=@OwnerName");
                if (table != null && table.Rows.Count > 0)
                {
                    param.raldalinConfigErp.EtypeInfo.StypeId = table.Rows[0]["TypeId"].ToString();
                }
            }
        }
        /// <summary>
        /// 添加 收款单  信息
        /// </summary>
        public virtual int AddPayBillIndex(IDataBase db, ParamPayBill param, string erpNumber)
        {
            var order = new Order();
            string period = order.GetPeriod(db);
            // The default settlement account is resolved from the store id for bill type 4 and
            // sent as atypeid1.
            string atypeid = GetAtypeid(db, param.raldalinConfigErp.EtypeInfo.StypeId, "4");

            // An empty or unparsable bill date falls back to today, and only the date part is
            // sent.
            db.AddInParam("BillDate",
                param.billDate.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));//开单日期
            db.AddInParam("BillCode", erpNumber);//单号
            db.AddInParam("BillType", "4");//单据类型
            var summaywms = "第三方添加 单号:" + param.WMSBillNo + " ";
            // The text passed in joins a fixed prefix, the WMS number and the remark.
            // GetSummaryOrComment returns Summary and Comment entries from it and the configured
            // setting, and these feed the Comment and Explain columns respectively.
            Dictionary<string, string> summaryorComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, summaywms + param.remark, "", "");
            db.AddInParam("Comment", summaryorComment["Summary"]);//备注即第三方单号     //为了方便取消分享则取消，此处应用摘要
            db.AddInParam("Explain", summaryorComment["Comment"]);//摘要(不一样了)      可以为空
            db.AddInParam("ATypeID", "");//账户编号 只有报损报溢会用到               可以为空
            db.AddInParam("PTypeID", "");//价格体系   如果配置文件没有，此处存为""   可以为空
            db.AddInParam("BtypeId", param.raldalinConfigErp.BTypeId);//往来客户
            db.AddInParam("DEALBTYPEID", param.raldalinConfigErp.BTypeId2);
            db.AddInParam("ETypeID", param.raldalinConfigErp.ETypeId);//业务员
            db.AddInParam("KTypeID", param.raldalinConfigErp.KTypeId);//调入仓库
            db.AddInParam("KTypeID2", "");//调出仓库
            db.AddInParam("IfCheck", "f");//默认为f
            db.AddInParam("CheckE", param.raldalinConfigErp.ETypeId);
                                          //收款单的总金额为实际上收款的金额         ,接口传来的字段也是这样
            decimal totalMoney = param.paymentList.Sum(p => p.money.ToDecimalIfNull());
            // TotalMoney is the sum of the payment lines' amounts, so lines of 100 and 50.5 give
            // 150.5. The same sum is sent as TotalInMoney and as the foreign totals.
            db.AddInParam("TotalMoney", totalMoney);//总金额                           //实际上收款的金额
            db.AddInParam("TotalQty", 0);//总数量
            db.AddInParam("TotalInMoney", totalMoney);//入账金额，           未收金额（本字段尽量传值，否则未收金额会变为负数）
            //收款金额                                          //未收金额=入账金额-实收金额
            db.AddInParam("preferencemoney", param.discountTotal.ToDecimalIfNull());//折扣金额（未收金额=入账金额-实际上收款的金额（TotalMoney）-发生折扣点的金额（preferencemoney））
            db.AddInParam("AlertDay", 9999);//预警天数
            db.AddInParam("Tax", 0);//税费
            db.AddInParam("szPeriod", period);//A8期间值
            // Saved as a draft; posting happens only later, through BackToPass in AddPaymentBill.
            db.AddInParam("Draft", 1);//草稿操作，保存为草稿
            db.AddInParam("RedWord", 0);//红蓝单判断
            db.AddInParam("OrderID", -1);//订单的话填写相应ID  否则-1
            db.AddInParam("DtypeId", param.raldalinConfigErp.EtypeInfo.DtypeID);//往来部门id ,根据业务员信息
            db.AddInParam("VipCardID", -1);//VIP卡ID  -1
            db.AddInParam("JieJianBillNumberID", -1);//接待单ID  -1
            db.AddInParam("JieJianID", -1);//接待ID   -1
            db.AddInParam("BaoXiuBillNumberID", -1);//保修ID  -1
            db.AddInParam("BaoXiuID", -1);//保修ID   -1
            db.AddInParam("STypeID", param.raldalinConfigErp.EtypeInfo.StypeId);//2014.12.19新注册表中所需的字段，写入对应的部门ID，没有则传""
            db.AddInParam("completedate", "9999-12-31 23:59:59");//单据时间， 默认9999-12-31 23:59:59
            db.AddInParam("billstate", 1);//单据状态，默认值是1
            db.AddInParam("ifmulaccount", 0);//是否多账户
            db.AddInParam("vipczmoney", 0);//VIPCZMONEY卡面额
            db.AddInParam("otherinouttype", 0);//收付款类型 0其他1银行2现金3丰收4其他收款5其他付款
            db.AddInParam("czbeforetimes", 0);
            db.AddInParam("PosBillType", 0);//POS订单类型 2014.12.18新增
            db.AddInParam("sharemode", 0);
            db.AddInParam("TransportId", "");//运输公司ID
            db.AddInParam("IsFreightMoney", 0);//是否运费单据
            db.AddInParam("FreightAddr", null);//收货地址（运费单据）
            db.AddInParam("freightperson", null);//货代员姓名（运费单据）
            db.AddInParam("freighttel", null);//货代员电话（运费单据）
            db.AddInParam("cid", 1);//币种ID
            db.AddInParam("rate", 1);//汇率
            // Currency id 1 at rate 1 means the foreign-currency totals equal the home-currency
            // ones.
            db.AddInParam("ntotalmoney", totalMoney);//外币金额
            db.AddInParam("ntotalinmoney", totalMoney);//入账外币合计    未收金额（本字段尽量传值，否则未收金额会变为负数）
            db.AddInParam("npreferencemoney", param.discountTotal.ToDecimalIfNull());//折扣外币金额
            db.AddInParam("nvipczmoney", 0);//VIPCZMONEY外币卡面额
            db.AddInParam("atypeid1", atypeid);//默认结算账户
            db.AddInParam("billproperty", -1);//单据类别，默认-1
            db.AddInParam("ncompletetotal", 0);//外币收付款
            db.AddInParam("isini", 0);//期初收付款
            db.AddInParam("ATID", 0);//分摊批次号ID，录入其他收付款单时需要传此字段
            db.AddInParam("completetotal", 0);//收付款
            db.AddInParam("IfCargo", 0);//管理单元转单
            db.AddInParam("IfInvoice", 0);//是否退票
            db.AddInParam("invoicemoney", 0);//退票成功又兑付金额
            db.AddInParam("ninvoicemoney", 0);//退票成功又兑付金额（外币）
            db.AddInParam("importtype", 0);//导入类型
            db.AddInParam("AssetBusinessTypeId", 0);////资产单据类型 2014-02-26增加
            db.AddInParam("promoruleid", 0);//促销政策单
            db.AddInParam("beforepromobillnumberid", 0);//临时促销政策单
            db.AddInParam("WarehouseOutDay", 9999);//出库期限（天）
            db.AddInParam("StockInDeadline", 9999);//入库期限（天）
            db.AddInParam("FeeDeductType", 0);//品牌返利总部承担差异方式
            db.AddReturnParam();
            // Gp_InsertBillIndex returns either the new index id or a negative error code, and the
            // codes are mapped to messages below.
            db.ExecProc("Gp_InsertBillIndex");
            int id = db.GetReturnValue<int>();
            switch (id)
            {
                case -1:
                    throw new WMSException("版本号为空或试用版已录入超过200条单据");
                case -2:
                    throw new WMSException("录单日期小于本期开始日期");
                case -3:
                    throw new WMSException("检查程序版本错误");
                case -4:
                    throw new WMSException("录单日期必须与当前日期一致");
                case -5:
                    throw new WMSException("更新单据发生错误");
                case -8:
                    throw new WMSException("开单时间大于开账期初时间");
                default:
                    // Negative codes without a specific message, such as -6 or -7, still fail.
                    // Zero and positive values are returned as the id.
                    if (id < 0)
                        throw new WMSException("存储过程未知错误");
                    return id;
            }

        }

        /// <summary>
        /// 添加收款单 详细信息
        /// </summary>
        public virtual void AddPayBillDetail(IDataBase db, int indexId, int shopId, ParamPayBill param)
        {
            // A null or empty payment list stops the bill, and the caller's rollback then removes
            // the index row.
            if (param.paymentList == null || param.paymentList.Count < 1) throw new WMSException(-2, "无收款明细信息");
            {
                // Web_SearchMoreACarpa is queried in "bank" mode for bill type 4 with this
                // handler, store and partner. Only page 1, with up to 50 rows, is fetched, and
                // payment lines are matched against these rows alone.
                db.AddInParam("chvQueryType", "bank");//查询分组
                db.AddInParam("pretype", "ar");//查询类型  业务往来使用往来期初查询
                db.AddInParam("billtype", "4");
                db.AddInParam("chvPOS", "");//分店编码
                db.AddInParam("chvMode", "usercode");//检索方式
                db.AddInParam("intPageNo", 1);//当前页次
                db.AddInParam("intPageSize", 50);//单页行数
                db.AddInParam("chrRowsReturn", ""); //点击确定之后返回行的细节
                db.AddInParam("chvOperatorID", param.raldalinConfigErp.ETypeId);//默认用经手人
                db.AddInParam("cid", 1);//1是主币外币参数不会用到
                db.AddInParam("stypeid", param.raldalinConfigErp.EtypeInfo.StypeId);
                db.AddInParam("denominated", param.raldalinConfigErp.BTypeId);
                db.AddInOutParam("intRowCount", DbType.Int32, 10, 0);
                var dtBankAtype = db.GetDataTableByProc("Web_SearchMoreACarpa");
                if (dtBankAtype == null || dtBankAtype.Rows.Count == 0)
                    throw new WMSException(-1, "获取ERP收款账号错误");
                // Declaring an empty variable of the TBType_Gathering table type and selecting
                // from it yields a DataTable with exactly that type's columns, which the loop
                // below fills.
                string sqlDetail = "declare @p1 dbo.TBType_Gathering; select * from @p1";
                DataTable details = db.GetDataTable(sqlDetail);
                DataRow rowAtype = null;
                DataRow row = null;
                int count = 1;
                decimal totalMoney = 0;
                foreach (PaymentListItem item in param.paymentList)
                {
                    row = details.NewRow();
                    row["BillNumberId"] = indexId;//单据ID
                    // Finds the account by user code. Single quotes are doubled so the code stays
                    // a literal in the DataTable filter, and a null code is matched as empty. An
                    // unmatched code, or a match without nId, stops the bill.
                    rowAtype = dtBankAtype.Select("UserCode='" + (item.atypeNo ?? "").Replace("'", "''") + "'").FirstOrDefault();
                    if (rowAtype == null || rowAtype["nId"].IsNull())
                        throw new WMSException(-1, "[" + item.atypeNo + "]收款账号错误");
                    row["AtypeId"] = rowAtype["nId"]; //Cid
                    row["Total"] = item.money; //实际收款金额
                    row["Comment"] = "";
                    row["STypeID"] = param.raldalinConfigErp.EtypeInfo.StypeId; //部门ID
                    row["vipcardid"] = "-1";
                    row["ntotal"] = item.money; //外币转换金额
                    row["RelevanceBillId"] = "0"; //关联单据ID
                    row["ShowOrder"] = count;//结算顺序
                    row["brandartypeid"] = "";//品牌编码
                    row["preferencemoney"] = "0";//主币折扣费用金额
                    row["npreferencemoney"] = "0";//副币折扣费用金额
                    row["contractid"] = "";//合约ID
                    details.Rows.Add(row);
                    // This running total becomes the write-off budget used further down.
                    totalMoney += item.money.ToDecimalIfNull();
                    count++;
                }
                // All lines go to Gp_InsertGatheringBillDT in one call, as a table-valued
                // parameter.
                db.AddInParam("details", System.Data.SqlDbType.Structured, "TBType_Gathering", details);
                db.ExecProc("Gp_InsertGatheringBillDT");

                #region --生成核销记录

                // Without linked ERP bill codes, no write-off records are made.
                if (param.ERPBillNos == null || param.ERPBillNos.Count == 0) return;
                //先删除原来生成的核销记录
                db.ExecSQL($"Delete From CompleteTotal Where MoneyBillID={indexId} And Draft=1");

                // Draft write-off rows of this receipt were just deleted, so repeated runs for the
                // same id do not stack records. Only posted, non-red bills with the listed codes
                // are read, and the codes are passed through a table parameter.
                string sql = "select * from BillIndex where draft=0 and RedWord=0 and BillCode in (" +
                             RaldalinTableParamHelper.getDefaultInSql() + ")";
                RaldalinTableParamHelper.addRaldalinParamTable(db, param.ERPBillNos.Select(p => p.erpBillNo).ToList());
                dtBankAtype = db.GetDataTable(sql);//找出对应的销售单
                if (dtBankAtype == null || dtBankAtype.Rows.Count == 0) return;
                int IsSelect = 1;//是否选择核销记录
                decimal money = 0;//实际核销金额
                bool isBreak = false;
                // Bills are written off in the order of param.ERPBillNos. Codes that are not
                // found, or for which GetBalanceQurey returns no row, are skipped without using
                // any budget.
                foreach (ERPBillNos item in param.ERPBillNos)
                {
                    row = dtBankAtype.Select("BillCode='" + (item.erpBillNo ?? "").Replace("'", "''") + "'").FirstOrDefault();
                    if (row == null) continue;
                    // The row is replaced by the one GetBalanceQurey returns, and its
                    // nunCompleteTotal serves as the outstanding amount.
                    row = GetBalanceQurey(db, row, param.raldalinConfigErp);
                    if (row == null) continue;
                    db.AddInParam("intGoodsNumberId", row["BillNumberId"]);//读出来的对应的销售的单据ID
                    db.AddInParam("intMoneyNumberId", indexId); //生成的收款单ID
                    db.AddInParam("intGoodsDetailId", 0);//生成的销售单ID

                    if (item.money.ToDecimalIfNull() > 0)//单个核销金额大于0
                    {
                        money = item.money.ToDecimalIfNull();
                        // An explicit amount is written off as given, up to what is left of
                        // totalMoney, and uses up the running remainder like bills without one.
                        if (money != row["nunCompleteTotal"].ToDecimalIfNull())//核销金额不等于销售单的核销额
                        {
                            // An amount that differs from the outstanding one sends IsSelect as 0,
                            // marking the record as not fully selected.
                            IsSelect = 0;
                        }
                        totalMoney -= money;
                        if (totalMoney < 0)
                        {
                            // The amount is cut by the overshoot, so the write-offs add up to
                            // exactly the received total.
                            money -= Math.Abs(totalMoney);
                            IsSelect = 0;
                            isBreak = true;
                        }
                    }
                    else//没有填写核销金额（付款单填负值，收款单填正值）
                    {
                        // Without an explicit amount, the whole outstanding amount is taken.
                        // Example: with a budget of 300 and bills outstanding 200 then 150, the
                        // first takes 200 and leaves 100. The second brings the budget to -50, so
                        // it takes 150 - 50 = 100, is sent with IsSelect 0, and the loop ends.
                        money = row["nunCompleteTotal"].ToDecimalIfNull();//按照销售单本身的核销额来核销
                        totalMoney -= money;
                        if (totalMoney < 0)
                        {
                            money -= Math.Abs(totalMoney); //最后一笔核销大于剩余核销额，需要减去原有的一部分
                            IsSelect = 0;
                            isBreak = true;
                        }
                    }
                    // Home and foreign amounts are equal because the bill uses currency 1 at rate
                    // 1.
                    db.AddInParam("decCompleteTotal", money); //核销本币金额
                    db.AddInParam("decNCompleteTotal", money);//核销外币金额
                    db.AddInParam("IsSelect", IsSelect); //是否选择核销记录
                    db.AddInParam("GoodsBillType", row["BillType"]);//销售单类型
                    // GP_InsertCompleteTotal_Draft records one draft write-off between the sales
                    // bill and this receipt, using the parameters added just above.
                    db.ExecProc("GP_InsertCompleteTotal_Draft");
                    // Stops once the budget is used up, so no later bill is written off beyond the
                    // received total.
                    if (isBreak) break;
                }

                #endregion --生成核销记录
            }

        }

        #endregion 收款单
    }
}
