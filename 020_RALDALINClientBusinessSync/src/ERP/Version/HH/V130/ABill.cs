/*
 * Turns shop payment records into entries in the HH ERP database along three paths chosen in
 * addErpPay. A prepaid-deposit payment that carries a card number takes one of two routes. If it
 * is an order payment, it becomes an ERP sale order paid from the card: addPayBillByCardNo, then
 * addErpOrder, which writes the order and its payment detail and then converts and posts the
 * draft. Otherwise it becomes a negative balance change through reduceVIPYCK. Every other payment
 * becomes a receipt bill built step by step inside one database transaction. Steps report failure
 * as a non-empty message or a code below 1, and the first failure rolls back and ends the call.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    using global::RALDALIN.Client.Business.Sync.CustomEx;
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
    using global::RALDALIN.Client.Business.Sync.MyDBHelper;
    using global::RALDALIN.Client.Business.Sync.RALDALIN;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIResult;
    using System;
    using System.Data;
    using System.Linq;
    using global::RALDALIN.Client.Business.Sync.ERP;

    /// <summary>
    /// Inherits from the HH base receipt-bill importer; addABillIndex, addPayDetail,
    /// addSaleBillGathering, addYsPayDetail, addFcBakdly and ExistsBill are called here without
    /// being defined in this class.
    /// </summary>
    public class ABill : HH.Base.ABill
    {
        // Methods
        public override string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            // Only payments with a card number and the prepaid-deposit payment name leave early;
            // payName is trimmed so padded names still match, while bizTypeName below is compared
            // as is.
            if (!pay.cardNo.IsNullOrEmpty() && pay.payName.Trim() == "预存款支付")
            {
                // An order payment becomes a card-paid ERP order; any other business type on a
                // prepaid-deposit payment lowers the member balance instead.
                if (pay.bizTypeName == "订单支付")
                {
                    return this.addPayBillByCardNo(cfg, JobbatchId, pay);
                }
                else
                {
                    return this.reduceVIPYCK(cfg, JobbatchId, pay);
                }

            }
            global::RALDALIN.Client.Business.Sync.RALDALIN.QCTABillLogDal dalLog = new global::RALDALIN.Client.Business.Sync.RALDALIN.QCTABillLogDal();

            global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinABillDal dalRaldalin = new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinABillDal();
            // The database is chosen per shop, keyed by the shop ID as text.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                RaldalinConfigErp configErp = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // A missing ERP configuration is checked against the existing bills first, so a
                // payment already imported under its derived number returns an empty string
                // instead of logging a setup error.
                if (configErp == null)
                {
                    // The bill number is derived from the payment number and shop and looked up
                    // with bill type "4", the same type later passed to addFcBakdly.
                    string aBillNumber = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                    var dtBill = ExistsBill(db, aBillNumber,"4");
                    if (dtBill != null && dtBill.Rows.Count != 0)
                    {
                        return "";
                    }
                    dalLog.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                // A receipt bill needs a receiving account, so a blank AtypeId stops the import
                // before the transaction starts.
                if (configErp.AtypeId.IsNullOrEmpty())
                {
                    dalLog.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0");
                    return "0";
                }
                // The ERP customer is found from the shop user ID; GetOrderErpCfg may replace
                // configErp using that customer and the payment before the customer mapping is
                // checked.
                BtypeInfo erpKeHu = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, cfg, pay.userID);
                configErp = ABillImportUtil.GetOrderErpCfg(db, configErp,erpKeHu, cfg, pay);
                if ((erpKeHu == null) || string.IsNullOrEmpty(erpKeHu.BtypeID))
                {
                    dalLog.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2, "0");
                    return "0";
                }
                // Account IDs are initialised before BeginTransaction, so this call runs outside
                // the transaction that the steps below share.
                HHABillHelper.InitAtypeId(db, cfg, configErp, pay);
                // From here every write shares one transaction; each failure branch rolls back
                // first and then logs.
                db.BeginTransaction();
                // addABillIndex returns the new bill's voucher code: -1 is rolled back and
                // returned as an empty string with no log, any other value below 1 (e.g. 0) is a
                // logged failure, and e.g. 125 carries on as indexId.
                int indexId = addABillIndex(db, cfg, configErp, pay);
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    dalLog.addLog(cfg.shopID, JobbatchId, pay, ("收款单导入失败"), 2, "0");
                    return "0";
                }
                // The payment detail and then the sale-bill gathering link are written against
                // indexId, both dated by the payment's creation time.
                string result = addPayDetail(db, cfg, configErp, indexId, pay, pay.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    dalLog.addLog(cfg.shopID, JobbatchId, pay, result, 2, "0");
                    return "0";
                }
                result = addSaleBillGathering(db, cfg, configErp, indexId, pay, pay.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    // "-9999" is the one failure treated as success. The rollback still discards
                    // this bill, but a level-1 log and a new relation record mark the payment as
                    // handled, and "1" is returned.
                    bool success = result == "-9999";
                    if (success)
                    {
                        dalLog.addLog(cfg.shopID, JobbatchId, pay, "此单据关联业务单已经做了收款无需再次收款", 1,success?"": "0", db);
                        new RaldalinABillDal().addRelation(db, cfg.shopID, pay, "");

                    }
                    else
                    {
                        dalLog.addLog(cfg.shopID, JobbatchId, pay, result, 2,"0", null);
                    } 

                    return success ? "1":"0";
                }
                // Prepaid top-ups, matched by business type or payment name, get an extra detail
                // row from addYsPayDetail inside the same transaction.
                if (pay.bizTypeName == "预存款充值" || pay.payName == "预存款充值")
                {
                    result = addYsPayDetail(db, cfg, configErp, indexId, pay, pay.createTime.ToDateTimeIfNull());
                    if (!string.IsNullOrEmpty(result))
                    {
                        db.RollbackTransaction();
                        dalLog.addLog(cfg.shopID, JobbatchId, pay, result, 2, "0");
                        return "0";
                    }
                    
                } 
                result = addFcBakdly(db, cfg, indexId, "4");
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    dalLog.addLog(cfg.shopID, JobbatchId, pay, result, 2, "0", null);
                    return "0";
                }
               
                // The payment-to-bill relation is written inside the transaction, so a failure
                // here also rolls back the bill rows written above.
                if (!dalRaldalin.addRelation(db, cfg.shopID, pay, ""))
                {
                    db.RollbackTransaction();
                    dalLog.addLog(cfg.shopID, JobbatchId, pay, ("收款单导入失败"), 2, "0");
                    return "0";
                }
                // Posting is optional per payment; a posting failure is thrown so the catch block
                // rolls back and logs it at level 3 with the exception message.
                if (pay.isPass == 1)
                {
                    if (!PassDly(db,indexId, configErp))
                    {
                        throw new BusinessException("收款单自动过账失败", -1);
                    }
                }
                // The success log is written before commit and, unlike the failure logs, is given
                // db.
                dalLog.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", 1,"", db);
                db.CommitTransaction();
                return "1";

            }
            catch (Exception exception)
            {
                // Any exception from the steps above, including the posting failure, ends here,
                // and the method then falls through to return "0".
                db.RollbackTransaction();
                dalLog.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + exception.Message, 3,"0", null);
            }
            finally
            {
                // finally runs on every exit, including the early returns made before
                // BeginTransaction.
                db.DestroyTransaction();
            }
            return "0";
        }

        /// <summary>
        /// 会员卡充值支付
        /// </summary>
        public virtual string addPayBillByCardNo(RaldalinConfig cfg,int JobbatchId, PayListItemResult pay)
        { 
            // A card payment must point at exactly one business order; a null or empty list and a
            // list of more than one return different messages rather than "0".
            if (pay.bizNo==null || pay.bizNo.Count==0)
            {
                return "业务单号异常";
            }
            if (pay.bizNo.Count>1)
            {
                return "业务单只能是一单";
            }
            // The order is fetched by its number; a null result stops the import before any
            // database work.
            OrderIndexResult order = OrderImportUtil.getOrderByNo(cfg, pay.bizNo[0], "");
            if (order == null)
            {
                return "业务单号不存在"; 
            }
            // GetOrder supplies the Order writer so subclasses can swap it; saleDraft is set to 3
            // on it before addErpOrder uses it.
            Order dal = GetOrder();
            dal.saleDraft = 3;
            return addErpOrder(dal, cfg, pay, order); 
        }

        /// <summary>
        /// Lowers the member's stored balance by negating pay.money in place, so the caller's pay
        /// object keeps the negative value afterwards; e.g. "50" becomes "-50" before AddBalance
        /// sees it. Returns "1" on success or a message on failure.
        /// </summary>
        protected virtual string reduceVIPYCK(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            IMember member = SyncFactory.GetMember(cfg.shopID.ToString());
            pay.money = (pay.money.ToDecimalIfNull() * -1).ToString();
            if (!member.AddBalance(db, cfg.shopID, cfg, pay))
            {
                return "调减失败";
            }
            return "1";
        }

        /// <summary>
        /// Imports the order behind a card payment in one transaction: header, items, card-payment
        /// detail, fees, delivery fee rows and the addFcBakdly rows, then the relation record,
        /// draft conversion and posting. Returns "1" only after commit, "0" on logged failures, or
        /// message text when the order already exists.
        /// </summary>
        protected virtual string addErpOrder(Order dal, RaldalinConfig cfg, PayListItemResult pay, OrderIndexResult order)
        {
            // strHelpCode and sendId stay "" and 0 throughout and are passed to every log and
            // relation call.
            string strHelpCode = "";
            int sendId = 0;
            global::RALDALIN.Client.Business.Sync.RALDALIN.RALDALINOrderLogDal dalLog = new global::RALDALIN.Client.Business.Sync.RALDALIN.RALDALINOrderLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {

                var configErp = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // Without ERP configuration, an order already present under its derived ERP number
                // cannot be paid by card again, so that case returns a message instead of "0".
                if (configErp == null)
                { 
                    string code = OrderImportUtil.getErpNumber(order.orderID,cfg.shopID);
                    DataTable dt = this.ExistsBill(db, code, "4");
                    if (dt != null && dt.Rows.Count != 0)
                    {
                        return "订单已经被下载不能使用会员卡支付";
                    }
                    dalLog.addLog(cfg.shopID, sendId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                BtypeInfo erpKeHu = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                if (erpKeHu == null)
                {
                    throw new Exception("未找到会员卡信息或者会员卡未绑定往来单位");
                }
                // The customer's BtypeID replaces the configured default when present, and its
                // VipCardID is copied onto the configuration before GetOrderErpCfg adjusts it
                // further.
                var bTypeId = erpKeHu == null || erpKeHu.BtypeID.IsNullOrEmpty() ? configErp.BTypeId : erpKeHu.BtypeID;
                configErp.BTypeId = bTypeId;
                configErp.VipCardID = erpKeHu != null ? erpKeHu.VipCardID.ToInt32IfNull() : 0;
                configErp = OrderImportUtil.GetOrderErpCfg(db, configErp, erpKeHu, cfg, order);
                db.BeginTransaction();
                int oldcode = dal.addOrderIndex(db, cfg, configErp, order, strHelpCode);
                // -1 means the ERP already holds this order number. The transaction is rolled
                // back, but the relation is still recorded with db and a message is returned
                // instead of "0".
                if (oldcode == -1)
                {
                    db.RollbackTransaction();

                    RaldalinOrderDal raldalinOrderDal = new RaldalinOrderDal();
                    raldalinOrderDal.addRelation(db, cfg, order, strHelpCode);

                    return "erp中已存在相同的订单号的订单,可能已经支付过了";
                }
                if (oldcode < 1)
                {
                    db.RollbackTransaction();
                    dalLog.addLog(cfg.shopID, sendId, order, ("订单导入失败"), 2, "0");
                    return "0";
                }
                string strMessage = dal.addOrderDetail(db, cfg, configErp, oldcode, order.orderItems, order.createTime.ToDateTimeIfNull(), 0);
                if (!string.IsNullOrEmpty(strMessage))
                {
                    db.RollbackTransaction();
                    dalLog.addLog(cfg.shopID, sendId, order, strMessage, 2, "0");
                    return "0";
                }
                // The card-payment detail uses the payment's money, not the order total, as its
                // amount.
                strMessage = addPayOrderDetail(db, cfg, configErp, oldcode, pay.money.ToDecimalIfNull(), order.createTime.ToDateTimeIfNull());
                if (!strMessage.IsNullOrEmpty())
                {
                    db.RollbackTransaction();
                    dalLog.addLog(cfg.shopID, sendId, order, strMessage, 2, "0");
                    return "0";
                }
                strMessage = dal.addOrderFee(db, cfg, configErp, oldcode, order);
                if (!string.IsNullOrEmpty(strMessage))
                {
                    db.RollbackTransaction();
                    dalLog.addLog(cfg.shopID, sendId, order, strMessage, 2, "0");
                    return "0";
                }
                strMessage = dal.addOrderDetailDlyFee(db, cfg, configErp, oldcode, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(strMessage))
                {
                    db.RollbackTransaction();
                    dalLog.addLog(cfg.shopID, sendId, order, strMessage, 2, "0");
                    return "0";
                }
                strMessage = dal.addFcBakdly(db, cfg, configErp, oldcode, "4");
                if (!string.IsNullOrEmpty(strMessage))
                {
                    db.RollbackTransaction();
                    dalLog.addLog(cfg.shopID, sendId, order, strMessage, 2, "0");
                    return "0";
                }
 
                RaldalinOrderDal dalRaldalin = new RaldalinOrderDal();
                if (!dalRaldalin.addRelation(db, cfg.shopID, order, strHelpCode))
                {
                    db.RollbackTransaction();
                    dalLog.addLog(cfg.shopID, sendId, order, ("订单导入失败"), 2, "0");
                    return "0";
                }

                // The success log is written before the draft conversion and posting, which can
                // still fail and return "0".
                dalLog.addLog(cfg.shopID, sendId, order, "导入订单成功", 1, strHelpCode,db);

                // A new voucher code of 0 or less means the draft could not become a bill, so the
                // order import is rolled back.
                if (PassDraftDly(db, 0, oldcode, cfg, configErp) <= 0)
                {
                    db.RollbackTransaction();
                    return "0";
                }
                // Posting happens before commit, so a posting failure rolls back the whole
                // order and returns "0".

                //过账  + 记库存
                if (!PassDly(db,0, oldcode, configErp))
                { 
                    db.RollbackTransaction();
                    return "0";
                }
                db.CommitTransaction();
                return "1";
            }
            catch (Exception exception)
            {
                db.RollbackTransaction();
                dalLog.addLog(cfg.shopID, sendId, order, "导入订单引发异常:" + exception.Message, 3, "0");
            }
            finally
            {
                db.DestroyTransaction();
            }
            return "0";
        }
        
        /// <summary>
        /// Adds one account row to the order through Z_InsertBakdly. Only vchcode, the customer and
        /// employee IDs, total, date and project ID come from arguments; every other column is sent
        /// as zero, empty or null. Parameter names must match the procedure's. A negative return
        /// value gives a message; otherwise the empty string signals success.
        /// </summary>
        public virtual string addPayOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, decimal total, DateTime BillDate)
        {

            db.AddInParam("szRowId", "1");
            db.AddInParam("vchcode", indexId);
            db.AddInParam("ColRowNo", "0");
            // The account ID is fixed here rather than taken from erpcfg.AtypeId.
            string atypeid = "0000200006";
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("kwtypeid", "");
            db.AddInParam("PtypeId", "");
            db.AddInParam("Qty", 0);
            db.AddInParam("discount", 0);
            db.AddInParam("DiscountPrice", 0);
            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("Blockno", "");
            db.AddInParam("goodsorderID", 0);
            db.AddInParam("Price", 0);
            db.AddInParam("total", total);
            db.AddInParam("Prodate", "");
            db.AddInParam("TaxPrice", 0);
            db.AddInParam("TaxTotal", 0);
            db.AddInParam("Comment", "");
            // Only the date part is sent; the time of day in BillDate is dropped.
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 2);
            db.AddInParam("period", 0);
            db.AddInParam("Tax_total", 0);
            db.AddInParam("tax", 0);
            db.AddInParam("discounttotal", 0);
            db.AddInParam("dAssQty", 0);
            db.AddInParam("dAssPrice", 0);
            db.AddInParam("dAssDiscountPrice", 0);
            db.AddInParam("dAssTaxPrice", 0);
            db.AddInParam("dUnitRate", 0);
            // Bill type "4", as in the other ERP calls in this class.
            db.AddInParam("vchtype", "4");
            db.AddInParam("nCostMode", 0);
            db.AddInParam("unit", 0);
            db.AddInParam("nOrderCode", 0);
            db.AddInParam("nOrderDlyCode", 0);
            db.AddInParam("nOrderVchtype", 0);
            db.AddInParam("dInvoceTotal", 0);
            db.AddInParam("szProjectid", erpcfg.DTypeId);
            db.AddInParam("RetailPrice", 0);
            db.AddInParam("nHandInputZero", 0);
            db.AddInParam("nPstatus", 0);
            db.AddInParam("nVipCardID", 0);
            db.AddInParam("nPromoVchCode", 0);
            db.AddInParam("dFeeTotal", 0);
            db.AddInParam("dstuffTotal", 0);
            db.AddInParam("dMenTotal", 0);
            db.AddInParam("dProdureTotal", 0);
            db.AddInParam("dInPrice", 0);
            db.AddInParam("dInTotal", 0);
            db.AddInParam("SideQty", 0);
            db.AddInParam("pgManCode", 0);
            db.AddInParam("SnManCode", 0);
            db.AddInParam("KwManCode", 0);
            db.AddInParam("PjobManCode", 0);
            db.AddInParam("pgholqty", 0);
            db.AddInParam("dpgholInqty", 0);
            db.AddInParam("ndlyorder", 0);
            db.AddInParam("OrderuniqueID", "");
            db.AddInParam("UsefulEndDate", "");
            db.AddInParam("upNumber", 0);
            db.AddInParam("GoodsBatchID", "");
            db.AddInParam("szUbarcode", null);
            db.AddInParam("AcceptQty", null);
            db.AddInParam("AcceptPgHolQty", null);
            db.AddInParam("AcceptPhHolInQty", null);
            db.AddInParam("AcceptSideQty", null);
            db.AddInParam("uniqueID", null);
            db.AddInParam("AssAcceptQty", null);
            db.AddInParam("sltypeid", null);
            db.AddInParam("sltypeid2", null);
            db.AddInParam("prodPrice", null);
            db.AddInParam("otherTotal", null);
            db.AddInParam("backqty", null);
            db.AddInParam("fctypeid", "");
            db.AddInParam("fcrate", "");
            db.AddInParam("fctotal", "");
            db.AddInParam("ProTaxRate", null);
            db.AddInParam("ProTaxAmount", null);
            db.AddInParam("ProInTaxPrice", null);
            db.AddInParam("ProInTaxTotal", null);
            db.AddReturnParam();
            db.GetDataTableByProc("Z_InsertBakdly");
            if (db.GetReturnValue<int>() < 0)
            {
                return "明细保存失败";
            }
            return "";
        }

        /// <summary>
        /// Converts the draft order into a bill with nAdraft 3 and returns the new voucher code
        /// from the out parameter. A code of 0 or less signals failure; the procedure's return value is
        /// read but ignored.
        /// </summary>
        public virtual int PassDraftDly(IDataBase db, int Vchcode, int newCode ,RaldalinConfig cfg, RaldalinConfigErp erpCfg)
        {
            db.AddInParam("modiDly", 0);
            db.AddInParam("nAdraft", 3);
            db.AddInParam("oldVchcode", Vchcode);
            // newvchcode is both input and output: it carries the order's voucher code in, and the
            // value returned by the procedure is read back from it below.
            db.AddInOutParam("newvchcode", DbType.Int32, 11, newCode);
            db.AddInOutParam("szBTypeID", DbType.String, 1000, erpCfg.BTypeId);
            db.AddInOutParam("szKTypeID", DbType.String, 1000, erpCfg.KTypeId);
            db.AddInOutParam("szETypeID", DbType.String, 1000, erpCfg.ETypeId);
            db.AddInOutParam("szPtypeid", DbType.String, 1000, "");
            db.AddInOutParam("szAtypeid", DbType.String, 1000, "");
            db.AddInOutParam("RetMsg", DbType.String, 1000, "");
            db.AddReturnParam();
            db.ExecProc("Z_createDraftDly");
            int result = db.GetOutParamValue<int>("newvchcode");
            db.GetReturnValue<int>();
            db.ClearParam();
            return result;
        }

        /// <summary>
        /// Posts voucher newvchcode with Z_CreateDly, then passes it to Lcb_SaveToGatheringDly as
        /// both voucher and gathering code with the configured customer. The result is false only
        /// when Z_CreateDly returns a negative value; its out parameters are read and discarded.
        /// </summary>
        public virtual bool PassDly(IDataBase db, int Vchcode, int newvchcode, RaldalinConfigErp erpCfg)
        {
           
            db.AddInParam("nVchcode", newvchcode);
            db.AddInParam("noldVchcode", Vchcode);
            db.AddInOutParam("szPTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szBTypeIDo",DbType.String, 1000, "");
            db.AddInOutParam("szATypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szKTypeIDo",DbType.String, 1000, erpCfg.KTypeId);
            db.AddInOutParam("szKWTypeIDo", DbType.String, 1000,"");
            db.AddInOutParam("nUnito", DbType.Int32, 11, 0);
            db.AddInParam("nSwitch", 0);
            db.AddInParam("nHightAuditStatus", 0);
            db.AddInOutParam("szSlTypeIDo", DbType.String, 1000, "");
            db.AddReturnParam();
            db.ExecProc("Z_CreateDly");
            db.GetOutParamValue<string>("szPTypeIDo");
            db.GetOutParamValue<string>("szBTypeIDo");
            db.GetOutParamValue<string>("szATypeIDo");
            db.GetOutParamValue<string>("szKTypeIDo");
            db.GetOutParamValue<string>("szKWTypeIDo");
            db.GetOutParamValue<int>("nUnito");
            db.GetOutParamValue<string>("szSlTypeIDo");
            int returnValue = db.GetReturnValue<int>();
            if (returnValue < 0)
            {
                return false;
            }
            db.AddInParam("szBTypeID", erpCfg.BTypeId);
            db.AddInParam("nVchCode", newvchcode);
            db.AddInParam("nGatheringVchCode", newvchcode);
            db.AddInParam("dTotal", 0);
            db.AddInParam("nType", 1);
            db.AddInParam("lsFee", 0);
            db.ExecProc("Lcb_SaveToGatheringDly");
            
            return true;
        }

        /// <summary>
        /// Posts a receipt bill: Z_CreateDly runs with no old voucher, then Lcb_SaveToGatheringDly
        /// with nType 0, the bill as gathering code and extra currency parameters. Success is
        /// decided by reading dlyndx back.
        /// </summary>
        public virtual bool PassDly(IDataBase db,int abillVchcode, RaldalinConfigErp erpCfg)
        {

            db.AddInParam("nVchcode", abillVchcode);
            db.AddInParam("noldVchcode",0);
            db.AddInOutParam("szPTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szBTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szATypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szKTypeIDo", DbType.String, 1000, erpCfg.KTypeId);
            db.AddInOutParam("szKWTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("nUnito", DbType.Int32, 11, 0);
            db.AddInParam("nSwitch", 0);
            db.AddInParam("nHightAuditStatus", 0);
            db.AddInOutParam("szSlTypeIDo", DbType.String, 1000, "");
            db.AddReturnParam();
            db.ExecProc("Z_CreateDly");
            db.GetOutParamValue<string>("szPTypeIDo");
            db.GetOutParamValue<string>("szBTypeIDo");
            db.GetOutParamValue<string>("szATypeIDo");
            db.GetOutParamValue<string>("szKTypeIDo");
            db.GetOutParamValue<string>("szKWTypeIDo");
            db.GetOutParamValue<int>("nUnito");
            db.GetOutParamValue<string>("szSlTypeIDo");
            int returnValue = db.GetReturnValue<int>();
            if (returnValue < 0)
            {
                return false;
            }
            db.AddInParam("szBTypeID", "");
            db.AddInParam("nVchCode", 0);
            db.AddInParam("nGatheringVchCode", abillVchcode);
            db.AddInParam("dTotal", 0);
            db.AddInParam("nType", 0);
            db.AddInParam("lsFee", 0);
            db.AddInParam("dfcTotal", 0);
            db.AddInParam("nFcRate", 1);
            db.AddInParam("szFctypeid", "00001");
            db.ExecProc("Lcb_SaveToGatheringDly");
            // E.g. abillVchcode 57 builds "... draft = 2 and vchcode = 57"; if no such row exists
            // the method returns false even though both procedures ran.
            var drBill = db.GetDataRow(string.Format("Select vchcode from dlyndx where draft = 2 and vchcode = {0}", abillVchcode));
            if (drBill == null)
            {
                return false;
            }

            return true;
        }
        #region 订单

        /// <summary>
        /// Overridable factory for the Order writer used by addPayBillByCardNo.
        /// </summary>
        protected virtual Order GetOrder()
        {
            return new Order();
        }
        #endregion
    }
}
