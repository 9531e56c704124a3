/*
 * Writes the results of WMS warehouse callbacks back into the ERP's sale delivery, purchase
 * arrival and transfer vouchers. Each callback loads the existing ERP bill by ERPBillNo from the
 * database. It builds an SDK create parameter from the header row and the WMS detail lines, and
 * decides whether anything differs. If nothing differs, only a few header fields are written by
 * SQL and the existing ID is kept. Otherwise the draft is renamed with a "-Delete" suffix, a
 * replacement is created through the SDK, and the renamed draft is deleted. The bill may then be
 * posted through the SDK workflow endpoint, using one SDK client cached per instance.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Model;
using RALDALIN.SDK.JalveVan.Param;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Web;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
    /// <summary>
    /// Implements the IWMS callbacks for this ERP version. Most building, querying and SDK steps
    /// are public virtual, so each can be overridden on its own while the callback flow stays the
    /// same.
    /// </summary>
    public class WMS : IWMS
    {
        /// <summary>
        /// 销售
        /// </summary>
        public const string SaleDelivery = "SaleDelivery15";
        /// <summary>
        /// These string constants are the bill-type keys that GetErpTableNameInfo, CreateBill,
        /// BackToPassOrAudit and BackDeleteBill switch on. Their digits match the BusinessType
        /// codes the header builders send: "15"/"16" for sales, "01"/"02" for purchases.
        /// </summary>
        public const string SaleDeliveryReturn = "SaleDelivery16";
        /// <summary>
        /// 采购
        /// </summary>
        public const string PurchaseArrival = "PurchaseArrival01";
        /// <summary>
        /// AddErpBuy maps this key to orderType 2 and PurchaseArrival to orderType 1. The return
        /// builders use the "02" code it produces to flip quantity signs.
        /// </summary>
        public const string PurchaseArrivalReturn = "PurchaseArrival02";
        /// <summary>
        /// 调拨
        /// </summary>
        public const string TransVoucher = "TransVoucher";
        /// <summary>
        /// Cached SDK client. GetYYSDK creates it on first use and returns the same instance on
        /// every later call for this WMS object.
        /// </summary>
        private JalveVanSDK _sdk;

        /// <summary>
        /// Purchase-arrival callback. AddErpBuy rebuilds or keeps the ERP bill and returns its ID,
        /// then the bill is posted when IsBackToPass allows it. Creation errors carry code -2 or
        /// the inner code. Posting errors carry StopCallBack, so callers can tell an unprocessed
        /// bill from one that exists but is not posted.
        /// </summary>
        public override string BuyWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            var purchaseArrivalID = 0;
            try
            {
                //增加用友T+进货单
                purchaseArrivalID = AddErpBuy(db, param, raldalinUpOrder, shopID, PurchaseArrival);
                // AddErpBuy returns 0 when the replacement lookup yields no usable ID. A
                // non-positive ID is therefore treated as a failed creation, not as success.
                if (purchaseArrivalID <= 0)
                {
                    throw new WMSException(-2, "生成进货单错误");
                }
            }
            catch (WMSException ex)
            {
                // Keeps the inner error code and only prefixes the message, so an SDK failure that
                // was mapped to -4 in SDKPost stays -4 here.
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception, for example a database error, is normalised to a
                // WMSException with code -2 so callers only deal with one exception type.
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }

            // 如果不是草稿单，过帐
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            // Both callback numbers are stored before posting is tried, so they are already set on
            // raldalinUpOrder when a posting failure is thrown below.
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                // The posting check uses orderType 1 here, which matches the orderType AddErpBuy
                // derives for PurchaseArrival. The bill ID is passed as a string only as the
                // billIndex argument.
                if (IsBackToPass(db, param.isDraft, shopID, PurchaseArrival, 1))
                {
                    BackToPassOrAudit(db, param.RaldalinConfig, param.ERPBillNo, purchaseArrivalID.ToString(), PurchaseArrival);
                }
            }
            catch (WMSException ex)
            {
                // By this point the ERP bill has already been replaced. The distinct StopCallBack
                // code marks that state, as opposed to the -2 creation failures above.
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message);
            }
            // The returned number equals the incoming ERPBillNo because the replacement bill is
            // created with the original header Code.
            return param.ERPBillNo;
        }

        /// <summary>
        /// Sale-return callback, built like the purchase callback but through AddErpSale with
        /// SaleDeliveryReturn. Only WMSException is caught around creation, so any other exception
        /// leaves this method as it was thrown.
        /// </summary>
        public override string SaleOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            var saleReturnID = 0;
            try
            {
                //增加用友T+销货退货单
                saleReturnID = AddErpSale(db, param, raldalinUpOrder, shopID, SaleDeliveryReturn);
                if (saleReturnID <= 0)
                {
                    throw new WMSException(-2, "修改单据失败");
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(ex.ErrorCode, ex.Message);
            }

            // 如果不是草稿单，过帐
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                // orderType 1 matches what AddErpSale derives for any sale key other than
                // SaleDelivery.
                if (IsBackToPass(db, param.isDraft, shopID, SaleDeliveryReturn, 1))
                {
                    BackToPassOrAudit(db, param.RaldalinConfig, param.ERPBillNo, saleReturnID.ToString(), SaleDeliveryReturn);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message);
            }
            return param.ERPBillNo;
        }

        /// <summary>
        /// Sale-delivery callback. It creates or keeps the bill through AddErpSale, records the
        /// callback numbers, then posts with orderType 2, which matches AddErpSale's mapping for
        /// SaleDelivery.
        /// </summary>
        public override string SaleWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            var saleDeliveryID = 0;
            try
            {
                //增加用友T+发货单
                saleDeliveryID = AddErpSale(db, param, raldalinUpOrder, shopID, SaleDelivery);
                if (saleDeliveryID == 0)
                {
                    throw new WMSException(-2, "生成单据失败");
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }

            // 如果不是草稿单，过帐
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                if (IsBackToPass(db, param.isDraft, shopID, SaleDelivery, 2))
                {
                    BackToPassOrAudit(db, param.RaldalinConfig, param.ERPBillNo, saleDeliveryID.ToString(), SaleDelivery);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message);
            }
            return param.ERPBillNo;
        }

        /// <summary>
        /// Purchase-return callback. It uses PurchaseArrivalReturn, whose lines AddErpBuy's
        /// builders turn into negative quantities and amounts, and posts with orderType 2.
        /// </summary>
        public override string BuyOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            var purchaseReturnID = 0;
            try
            {
                //增加用友T+采购退货单
                purchaseReturnID = AddErpBuy(db, param, raldalinUpOrder, shopID, PurchaseArrivalReturn);
                if (purchaseReturnID <= 0)
                {
                    throw new WMSException(-2, "生成进货退货单错误");
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            // 如果不是草稿单，过帐
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                if (IsBackToPass(db, param.isDraft, shopID, PurchaseArrivalReturn, 2))
                {
                    BackToPassOrAudit(db, param.RaldalinConfig, param.ERPBillNo, purchaseReturnID.ToString(), PurchaseArrivalReturn);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message);
            }
            return param.ERPBillNo;
        }
        #region 调拨单
        /// <summary>
        /// Transfer callback. Unlike the other callbacks, the ERP update runs inside a database
        /// transaction, and posting needs two checks to pass. orderType comes from the caller and
        /// is passed on to both checks.
        /// </summary>
        public override string TransferOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            var addErpID = 0;
            try
            {
                // The transaction covers only AddTransferOrder's direct SQL update. Posting below
                // runs after the commit, outside the transaction.
                db.BeginTransaction();
                //增加用友T+调拨单
                addErpID = AddTransferOrder(db, param, raldalinUpOrder, shopID, TransVoucher);
                if (addErpID <= 0)
                {
                    throw new WMSException(-2, "生成调拨单错误");
                }
                // Committed only after a positive ID is confirmed. A WMSException from inside the
                // block rolls back the voucher date, external code and memo update.
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                // The rethrown message is taken from raldalinUpOrder, not from the caught exception.
                throw new WMSException(ex.ErrorCode, raldalinUpOrder.Message);
            }

            // 如果不是草稿单，过帐
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            try
            {
                var isPost = IsBackToPass(db, param.isDraft, shopID, TransVoucher,orderType);
                if (isPost)
                {
                    // The second check runs only when IsBackToPass already allowed posting. The
                    // bill is posted only when both checks return true.
                    isPost= CheckTransferOrderToPass(db, shopID, param.ERPBillNo, TransVoucher, orderType);
                }
                if (isPost)
                {
                    BackToPassOrAudit(db, param.RaldalinConfig, param.ERPBillNo, addErpID.ToString(), TransVoucher);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message);
            }
            return param.ERPBillNo;
        }
        #endregion
        #region 处理

        #region 回传主流程
        /// <summary>
        /// Loads the sale bill, builds the create parameter, and either keeps the bill (returning
        /// its stored ID) or replaces it through the SDK and returns the new ID. orderType is 2 for
        /// SaleDelivery and 1 for SaleDeliveryReturn. The same value is passed to the loaders and
        /// the rename helpers.
        /// </summary>
        public virtual int AddErpSale(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, string businessType)
        {
            var orderType = businessType == SaleDelivery ? 2 : 1;
            var billInfo = GetSaleBillInfo(db, param, businessType, orderType);
            // GetSaleBillInfo returns null for an unknown type, an empty DataSet when the header
            // is missing, and a new empty DataSet when the details are missing. All three cases
            // end in this exception.
            if (billInfo == null || billInfo.Tables == null || billInfo.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到销货单相关信息！");
            }
            var billIndex = billInfo.Tables[0];
            if (billIndex == null || billIndex.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到销货单相关信息！");
            }
            var billDetial = billInfo.Tables[1];
            raldalinUpOrder.ErpBillOriginalInfo = billInfo.GetJsonByObj();
            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            // Resolves the ERP config from the bill header's warehouse. The header and detail
            // builders read param.raldalinConfigErp.
            config.erpBillKtypeId = billIndex.Rows[0]["idwarehouse"].ToString();
            param.raldalinConfigErp = this.GetErpConfig(db, config, param.RaldalinConfig);

            BaseParam<SaleDeliveryCreateParam> saleDeliveryParam = new BaseParam<SaleDeliveryCreateParam>();
            var isUpdate = false;
            // The header builder must run first. The detail builder reads dto.BusinessType to
            // detect returns and dto.Warehouse.Code to spot lines in another warehouse, and both
            // are set here.
            this.GetSaleDeliveryIndexParam(db, saleDeliveryParam, billIndex, param, shopId, businessType);
            this.GetSaleDeliveryDetialParam(db, saleDeliveryParam, billIndex, billDetial, param, shopId, out isUpdate);
            var addErpID = 0;
            // When no line differs, no SDK call is made. The bill keeps its ID, and at most the
            // header Memo is rewritten directly in SA_SaleDelivery.
            if (!isUpdate)
            {
                // The Memo built by GetSaleDeliveryIndexParam is compared with the stored one, so
                // the UPDATE runs only when the text actually changed.
                if (saleDeliveryParam.dto.Memo != billIndex.Rows[0]["Memo"].ToString())
                {
                    db.ClearParam();
                    db.AddInParam("Memo", saleDeliveryParam.dto.Memo ?? "");
                    db.AddInParam("ERPBillNo", param.ERPBillNo ?? "");
                    db.ExecSQL("update SA_SaleDelivery set Memo=@Memo where code=@ERPBillNo");
                }
                addErpID = billIndex.Rows[0]["ID"].ToInt32IfNull(0);
                return addErpID;
            }
            if (isUpdate)
            {
                // The constants are string literals, and C# interns literals. Every WMS instance
                // in the process therefore shares this lock per bill type, and the rename, create
                // and delete sequence for one type runs one at a time.
                lock (businessType)
                {
                    string externalCode = "";
                    try
                    {
                        // Renames the unaudited draft. With ERPBillNo "XS-0001" and ExternalCode
                        // "W88", the draft becomes "XS-0001-Delete" / "W88-Delete". This frees
                        // "XS-0001" for the replacement, and the returned "W88-Delete" later finds
                        // the old draft.
                        externalCode = UpdateOrderNumerIsDraft(db, param.RaldalinConfig, param.ERPBillNo, businessType, orderType);
                        // Sends the rebuilt bill with the original Code and ExternalCode taken
                        // from the header row, which was read before the rename.
                        this.CreateBill(db, param.RaldalinConfig, saleDeliveryParam, businessType);
                        // Looks up the replacement by the original code to get its new ID, then
                        // deletes the renamed draft using the external code returned by the
                        // rename.
                        addErpID = DelOrderNumerIsDraft(db, param.RaldalinConfig, param.ERPBillNo, externalCode, businessType, orderType);
                    }
                    catch (WMSException ex)
                    {
                        // Moves the renamed draft back: oldNo is the "-Delete" code and newNo is
                        // the original ERPBillNo. If creation failed, the bill keeps its original
                        // number, and the error is rethrown with code -2.
                        UpdateOrderNumerIsDraft(db, param.RaldalinConfig, param.ERPBillNo + "-Delete", businessType, orderType, param.ERPBillNo, externalCode);
                        throw new WMSException(-2, ex.Message);
                    }
                }

            }
            return addErpID;
        }
        /// <summary>
        /// Writes one log entry captioned with the shop ID. The exception trace is added only when
        /// ex is given. DeletePurchaseArrival uses it to record serial-number changes.
        /// </summary>
        private void writelog(string msg, int shopId, Exception ex = null)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = "shop:" + shopId;
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog();
        }
        /// <summary>
        /// 生成单据头 销货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="baseParam"></param>
        /// <param name="billIndex"></param>
        /// <param name="param"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual void GetSaleDeliveryIndexParam(IDataBase db, BaseParam<SaleDeliveryCreateParam> baseParam, DataTable billIndex, ParamCallBack param, int shopId, string businessType)
        {
            // Fills baseParam.dto from the first header row and the bill's settlement rows. It
            // also writes the adjusted voucher date back into the row, so later readers of
            // billIndex see the new date.
            var row = billIndex.Rows[0];
            List<string> keyList = new List<string>();
            List<string> valueList = new List<string>();
            string proper = "";
            // Copies every column whose name contains "priuserde" and has a non-blank value into
            // parallel key/value lists. Columns with blank values are left out, so the two lists
            // always stay the same length.
            foreach (var item in billIndex.Columns)
            {
                var col = item as DataColumn;
                if (col.ColumnName.Contains("priuserde"))
                {
                    proper = row[col.ColumnName]?.ToString();
                    if (!proper.IsNullOrWhiteSpace())
                    {
                        keyList.Add(col.ColumnName);
                        valueList.Add(proper);
                    }
                }
            }
            // Settlement lines of this bill, newest first by id. The header id is put into the SQL
            // text, not passed as a parameter.
            DataTable tableSettle = db.GetDataTable(
                $"select b.name as BankAccountName,s.code as SettleStyleCode,a.*  from SA_SaleDeliverySettlement a left join  AA_BankAccount b on a.idbankaccount=b.id left join AA_SettleStyle s on a.idsettlestyle=s.id where a.idSaleDeliveryDTO={row["Id"]} order by a.id desc");
            baseParam.dto = new SaleDeliveryCreateParam();
            // Code "15" goes with SaleDelivery, "16" with every other key. The detail builder
            // treats "16" as a return.
            baseParam.dto.BusinessType = new BusiTypeDTO { Code = businessType == SaleDelivery ? "15" : "16" };
            // GetBillDate receives the shop's ExtInfo, the WMS bill date and the stored date. Its
            // result replaces the row value before it is copied into the DTO.
            row["voucherdate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, row["voucherdate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            baseParam.dto.VoucherDate = row["voucherdate"].ToString();
            // An existing ExternalCode is kept. Only when the row has none is a number generated
            // from the WMS bill number through GetBillNumber.
            baseParam.dto.ExternalCode = row["ExternalCode"].ToString().IsNullOrEmpty() ? GetBillNumber(db, shopId, param.WMSBillNo) : row["ExternalCode"].ToString();
            baseParam.dto.Code = row["Code"].ToString();
            if (!row["InvoiceTypeCode"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.InvoiceType = new CodeReferenceDTO
                {
                    Code = row["InvoiceTypeCode"].ToString()
                };
            }
            baseParam.dto.Address = row["Address"].ToString();
            baseParam.dto.ContactPhone = row["ContactPhone"].ToString();
            // SubOrderCommentLength limits the memo to 255 characters. AddErpSale compares this
            // value with the stored Memo to decide whether the header UPDATE is needed.
            baseParam.dto.Memo = OrderImportUtil.SubOrderCommentLength(strBackRemark + param.remark.IsNullOrEmpty().ToString(), 255);
            baseParam.dto.LinkMan = row["LinkMan"].ToString();
            if (!row["SendPersonCode"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.SendPerson = new CodeDTO
                {
                    Code = row["SendPersonCode"].ToString()
                };
            }
            if (!row["SendDate"].ToString().IsNullOrEmpty())
            {
                // Optional dates are sent only when the column has a value, formatted as
                // yyyy-MM-dd, so an empty column leaves the DTO field unset.
                baseParam.dto.SendDate = row["SendDate"].ToDateTimeIfNull().ToString("yyyy-MM-dd");
            }
            if (!row["DeliveryDate"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.DeliveryDate = row["DeliveryDate"].ToDateTimeIfNull().ToString("yyyy-MM-dd");
            }
            if (!row["SalesManCode"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.Clerk = new CodeDTO
                {
                    Code = row["SalesManCode"].ToString()
                };
            }
            baseParam.dto.Customer = new CodeReferenceDTO { Code = row["CustomerCode"].ToString() };
            baseParam.dto.OrigAllowances = row["Allowances"].ToDecimalIfNull();
            var ktypeInfo = param.raldalinConfigErp.KtypeInfo;
            // The header warehouse comes from param.raldalinConfigErp, which AddErpSale resolves
            // from the header's idwarehouse before calling this builder.
            baseParam.dto.Warehouse = new WarehouseDTO { ID = ktypeInfo.Krec, Code = ktypeInfo.KUserCode };
            if (!row["ReciveTypeCode"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.ReciveType = new ReciveTypeDTO
                {
                    Code = row["ReciveTypeCode"].ToString()
                };
            }
            if (!row["RecivingMaturity"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.RecivingMaturity = row["RecivingMaturity"].ToDateTimeIfNull().ToString("yyyy-MM-dd");
            }
            if (!row["DepartmentCode"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.Department = new CodeDTO
                {
                    Code = row["DepartmentCode"].ToString()
                };
            }
            baseParam.dto.OrigPreReceiveAmount = row["OrigPreReceiveAmount"].ToDecimalIfNull();
            baseParam.dto.PreReceiveAmount = row["PreReceiveAmount"].ToDecimalIfNull();
            if (tableSettle != null && tableSettle.Rows.Count != 0)
            {
                baseParam.dto.SaleDeliverySettlements = new List<ArrivalMultiSettle>();
                var rows = tableSettle.Select();
                foreach (var rowSettle in rows)
                {
                    // Keeps only the first row per settlement Code. Because rows are sorted by id
                    // descending, the newest one wins: rows with Code "S1" and ids 5 and 3 produce
                    // one entry, taken from id 5.
                    if (!baseParam.dto.SaleDeliverySettlements.Where(p => p.Code == rowSettle["Code"].ToString()).Any())
                    {
                        baseParam.dto.SaleDeliverySettlements.Add(new ArrivalMultiSettle
                        {
                            Code = rowSettle["Code"].ToString(),
                            SettleStyle = new CodeDTO { Code = rowSettle["SettleStyleCode"].ToString() },
                            BankAccount = new NameDTO { Name = rowSettle["BankAccountName"].ToString() },
                            origAmount = rowSettle["origAmount"].ToDecimalIfNull()
                        });
                    }
                }
            }
            // SetOrderAnNto appends further keys and values to these same lists, so they must
            // exist before it runs.
            baseParam.dto.DynamicPropertyKeys = keyList; baseParam.dto.DynamicPropertyValues = valueList;
        }
        /// <summary>
        /// 生成单据明细销货单
        /// </summary>
        /// <returns></returns>
        public virtual void GetSaleDeliveryDetialParam(IDataBase db, BaseParam<SaleDeliveryCreateParam> baseParam, DataTable billIndex, DataTable billDetial, ParamCallBack param, int shopId, out bool isUpdate)
        {
            // Maps each WMS detail line to an ERP detail line and reports through isUpdate whether
            // the bill must be recreated. Any line that changes the unit, quantity, batch, dates,
            // memo or warehouse sets the flag. The lines are built in WMS order, not in the order
            // of the stored bill.
            if (param.detail.Count <= 0)
            {
                throw new WMSException(-2, "请传入单据明细");
            }
            if (billDetial == null || billDetial.Rows.Count < 1)
            {
                throw new WMSException(-2, "未找到单据明细");
            }
            var backDetail = param.detail;
            DataRow[] rowDetails = null;
            DataRow rowWMSDetail = null;
            isUpdate = false;
            // A different line count alone forces recreation. Three WMS lines against two ERP
            // lines set isUpdate before any line is compared.
            if (backDetail.Count != billDetial.Rows.Count)
            {
                isUpdate = true;
            }
            bool isBackTo = false;
            // Depends on the header builder having set BusinessType already. Code "16" marks a
            // return, and return lines are sent with negative amounts below.
            isBackTo = baseParam.dto.BusinessType.Code == "16";
            KtypeInfo ktypeInfo = null;
            // For lines with goods status "cp" (checked ignoring case), the setup read for
            // SaleDeliveryReturn/orderType 1 can name a warehouse in CpBackInStock. Those lines
            // are then redirected to that warehouse. Without such a setting, ktypeInfo stays null
            // and no line is redirected.
            if (backDetail.Where(p => p.goodsStatus.ToLower() == "cp").Any())
            {
                UpOrderSetup upOrderSetup = new WMS().GetUpOrderConfig(db, shopId, SaleDeliveryReturn, 1);
                if (upOrderSetup != null && !upOrderSetup.CpBackInStock.IsNullOrWhiteSpace())
                {
                    ktypeInfo = SyncFactory.GetConfig(shopId.ToString()).GetKtypeInfoByUserCode(db, new List<string> { upOrderSetup.CpBackInStock }).FirstOrDefault();
                }
            }
            List<string> idList = new List<string>();
            // Collects each distinct idinventory once, so the unit lookup is one query for all
            // products on the bill.
            foreach (DataRow dr in billDetial.Select())
            {
                if (!idList.Contains(dr["idinventory"].ToString()))
                    idList.Add(dr["idinventory"].ToString());
            }
            var productUnitTable = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, idList.ToJoinSqlString());
            if (productUnitTable == null || productUnitTable.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息:");
            }
            var config = new ParamConfig();
            config.shopId = shopId;
            var detailObj = new RaldalinStorageRelations();
            baseParam.dto.SaleDeliveryDetails = new List<SaleDeliveryDetailsParam>();
            foreach (var detail in backDetail)
            {
                rowDetails = null;
                // Missing or non-numeric quantities convert to 0 and are rejected together with
                // zero and negative values. Every line therefore needs both a positive qty and a
                // positive assQty.
                if (detail.qty.ToDecimalIfNull(0) <= 0 || detail.assQty.ToDecimalIfNull(0) <= 0)
                {
                    throw new WMSException(-2, "商品:" + detail.skuNo + "，请传入数量");
                }
                if (detail.unit.IsNullOrEmpty() || detail.assUnit.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "商品:" + detail.skuNo + "，请传入单位");
                }

                if (!detail.erpdetailId.IsNullOrWhiteSpace())
                {
                    // Matches first on the ERP line id plus SKU. If erpdetailId is blank or
                    // matches nothing, the next step falls back to SKU only, which can return
                    // several rows.
                    rowDetails = billDetial.Select("id='" + detail.erpdetailId + "' and pusercode='" + detail.skuNo + "'");
                }
                if (rowDetails == null || rowDetails.Count() <= 0)
                {
                    rowDetails = billDetial.Select("pusercode='" + detail.skuNo + "'");

                }
                if (rowDetails == null || rowDetails.Count() <= 0)
                {
                    throw new WMSException(-2, "明细中找不到商品编号:" + detail.skuNo);
                }
                // GetUnit is given only this one line, so it resolves the unit for this line's
                // assUnit and unitRate from the product's unit rows.
                var unitRow = GetUnit(rowDetails[0]["idinventory"].ToString(), productUnitTable, new List<ParamCallBackDetail>() { detail });
                // Among rows with the same SKU, the one whose sale unit name equals the resolved
                // unit is preferred. Otherwise the first matching row is used.
                rowWMSDetail = rowDetails.Where(p => p["SaleUnitName"].ToString() == unitRow["unitName"].ToString()).FirstOrDefault();
                if (rowWMSDetail == null)
                {
                    rowWMSDetail = rowDetails[0];
                }
                var saleOrderDetail = new SaleDeliveryDetailsParam();
                saleOrderDetail.Inventory = new CodeReferenceDTO { Code = rowWMSDetail["pusercode"].ToString() };
                // The tax helper gives the unit name, conversion rate, quantity, tax-inclusive
                // amount and discount that are sent for this line.
                var taxHelper = JalveVanOrderTaxHelper.GetBackTaxHelper(detail,rowWMSDetail,unitRow);
            
                saleOrderDetail.Unit = new UnitParam { Name = taxHelper.unitName };
                saleOrderDetail.UnitExchangeRate = taxHelper.unitRate;
                saleOrderDetail.Quantity = taxHelper.MQty;
                saleOrderDetail.OrigTaxAmount = taxHelper.TaxedMoney;
                saleOrderDetail.OrigDiscount = taxHelper.disAmount;
                // The stored quantity is compared as an absolute value because return bills keep
                // negative quantities. A stored -4 against a new quantity of 4 is not a change.
                if (rowWMSDetail["SaleUnitName"].ToString() != detail.assUnit || saleOrderDetail.Quantity != Math.Abs(rowWMSDetail["quantity"].ToDecimalIfNull(0)))
                {
                    isUpdate = true;
                }
                if (isBackTo)
                {
                    // Return lines get a negated quantity and an amount forced negative: quantity
                    // 3 and amount 30 become -3 and -30, and an amount already at -30 stays -30.
                    saleOrderDetail.Quantity = -saleOrderDetail.Quantity;
                    saleOrderDetail.OrigTaxAmount = -Math.Abs(saleOrderDetail.OrigTaxAmount);
                }
                saleOrderDetail.IsPresent = GoodsIsGift(detail.goodsStatus);
                saleOrderDetail.Batch = detail.batchNumber;
                saleOrderDetail.ExpiryDate = detail.validityDate;
                saleOrderDetail.ProductionDate = detail.manufactureDate;
                // Batch and dates are compared as strings between the stored row and the WMS
                // values. Any textual difference, including format, sets isUpdate.
                if (rowWMSDetail["Batch"].ToString() != saleOrderDetail.Batch || rowWMSDetail["ExpiryDate"].ToString() != saleOrderDetail.ExpiryDate ||
                    rowWMSDetail["ProductionDate"].ToString() != saleOrderDetail.ProductionDate)
                {
                    isUpdate = true;
                }
                // Any WMS line remark forces recreation, because the remark is added to the line
                // memo below.
                if (!detail.remark.IsNullOrEmpty())
                {
                    isUpdate = true;
                }
                // The stored line memo is kept and the WMS remark is appended after a marker, so a
                // recreated line does not lose its earlier memo.
                saleOrderDetail.DetailMemo = rowWMSDetail["DetailMemo"].ToString() + (detail.remark.IsNullOrEmpty() ? "" : " 回写:" + detail.remark);
                // Writes the shop-level storage number into the detail when the line has none.
                // This changes the caller's detail object.
                detail.storageNo = detail.storageNo.IsNullOrEmpty() ? param.storageNo : detail.storageNo;
                detailObj.ErpStorageNo = rowWMSDetail["WarehouseNo"].ToString();
                // A line in a different warehouse than the header is resolved again through
                // GetErpConfig with the line's storage number and idwarehouse. config and
                // detailObj are shared by all iterations, so each such line overwrites the
                // previous values.
                if (baseParam.dto.Warehouse.Code != rowWMSDetail["WarehouseNo"].ToString())
                {
                    config.shopId = shopId;
                    config.storageNo = detail.storageNo;
                    config.erpBillKtypeId = rowWMSDetail["idwarehouse"].ToString();

                    var raldalinConfigErpDetail = this.GetErpConfig(db, config, param.RaldalinConfig);
                    detailObj.ErpStorageNo = raldalinConfigErpDetail.KtypeInfo.KUserCode;
                }
                saleOrderDetail.Warehouse = new WarehouseDTO { Code = detailObj.ErpStorageNo };
                // The "cp" redirect overrides any warehouse chosen above and always forces
                // recreation, even if nothing else changed.
                if (detail.goodsStatus.ToLower() == "cp" && ktypeInfo != null)
                {
                    saleOrderDetail.Warehouse = new WarehouseDTO { Code = ktypeInfo.KUserCode };
                    isUpdate = true;
                }
                baseParam.dto.SaleDeliveryDetails.Add(saleOrderDetail);
            }
        }

        /// <summary>
        /// 得到业务单据主表记录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual DataSet GetSaleBillInfo(IDataBase db, ParamCallBack param, string orderCode, int orderType)
        {
            // Loads the header (first table) and the detail lines (second table) of the sale bill
            // with code ERPBillNo. The table names come from GetErpTableNameInfo, so the same
            // query serves deliveries and returns. orderType does not affect the queries.
            var tableName = GetErpTableNameInfo(orderCode);
            if (tableName == null || tableName.TableIndexName.IsNullOrEmpty())
            {
                return null;
            }
            DataSet dsResult = new DataSet();
            db.ClearParam();
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            // The joins add code columns (CustomerCode, WarehouseNo, SalesManCode and others) that
            // the header builder reads by name. Renaming an alias here breaks the builder.
            string sqlString = $@"select top 1 a.*,b.code as CustomerCode,s.code as WarehouseNo,e.code as SalesManCode,em.code as InvoiceTypeCode,em2.code as ReciveTypeCode,de.code as DepartmentCode,e2.code as SendPersonCode  from {tableName.TableIndexName} a 
                                left join AA_Partner b on b.id=a.idcustomer
                                left join AA_Warehouse s on s.id= a.idwarehouse 
                                left join dbo.AA_Person e on e.Id=a.idclerk
                                left join dbo.AA_Person e2 on e2.Id=a.idSendPerson
                                left join eap_EnumItem em on em.ID=a.InvoiceType
                                left join eap_EnumItem em2 on em2.ID=a.ReciveType
                                left join AA_Department de on de.id=a.iddepartment
                                where a.code=@ERPBillNo;";
            DataTable dtBillIndex = db.GetDataTable(sqlString);
            if (dtBillIndex == null || dtBillIndex.Rows.Count == 0)
            {
                // A missing header returns an empty DataSet, which AddErpSale reports through its
                // Tables.Count check.
                return dsResult;
            }
            dtBillIndex.TableName = tableName.TableIndexName;
            dsResult.Tables.Add(dtBillIndex.Copy());
            //详情
            string id = dtBillIndex.Rows[0]["id"].ToString();
            // The detail columns pusercode, SaleUnitName, BaseUnitName, UnitRate and WarehouseNo
            // are the names the detail builders and the unit matching use.
            sqlString = $@"SELECT p.code as pusercode,p.name as pfullName,pu.name as SaleUnitName,pu2.name as BaseUnitName,pu.changeRate as UnitRate,s.code as WarehouseNo,a.*
                                    FROM {tableName.TableDetialName} a 
                                    left join AA_Inventory p on p.id=a.idinventory  
                                    left join AA_Warehouse s on s.id= a.idwarehouse 
                                    left join AA_Unit pu ON  pu.id=a.idunit
                                    left join AA_Unit pu2 ON  pu2.id=a.idbaseunit  
                                    where a.{tableName.IdTo}=@id  ";
            db.ClearParam();
            db.AddInParam("id", id);
            var dtBillDetial = db.GetDataTable(sqlString);
            if (dtBillDetial == null || dtBillDetial.Rows.Count == 0)
            {
                // With no detail rows, the header is dropped as well, so callers see the same "not
                // found" result as for a missing header.
                return new DataSet();
            }
            dtBillDetial.TableName = tableName.TableDetialName;
            dsResult.Tables.Add(dtBillDetial.Copy());

            return dsResult;
        }

        //生成ERP进货单  传T+
        public virtual int AddErpBuy(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, string businessType)
        {
            // orderType is 1 for PurchaseArrival and 2 for the return. The flow otherwise matches
            // AddErpSale, including the rename, create, delete and restore sequence, but it holds
            // no lock.
            var orderType = businessType == PurchaseArrival ? 1 : 2;
            var billInfo = GetPuArrivalBillInfo(db, param, businessType, orderType);
            if (billInfo == null || billInfo.Tables == null || billInfo.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到进货单相关信息！");
            }
            var billIndex = billInfo.Tables[0];
            if (billIndex == null || billIndex.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到进货单相关信息！");
            }
            var billDetial = billInfo.Tables[1];
            raldalinUpOrder.ErpBillOriginalInfo = billInfo.GetJsonByObj();
            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.erpBillKtypeId = billIndex.Rows[0]["idwarehouse"].ToString();
            param.raldalinConfigErp = this.GetErpConfig(db, config, param.RaldalinConfig);
            BaseParam<PurchaseCreateParam> arrivalParam = new BaseParam<PurchaseCreateParam>();
            var isUpdate = false;
            this.GetPurchaseArrivalIndexParam(db, arrivalParam, billIndex, param, shopId, businessType);
            this.GetPurchaseArrivalDetialParam(db, arrivalParam, billIndex, billDetial, param, shopId, out isUpdate);
            var addErpID = 0;
            // When nothing differs, only PU_PurchaseArrival.Memo may be updated by code, and the
            // existing ID is returned without any SDK call.
            if (!isUpdate)
            {
                if (arrivalParam.dto.Memo != billIndex.Rows[0]["Memo"].ToString())
                {
                    db.ClearParam();
                    db.AddInParam("Memo", arrivalParam.dto.Memo ?? "");
                    db.AddInParam("ERPBillNo", param.ERPBillNo ?? "");
                    db.ExecSQL("update PU_PurchaseArrival set Memo=@Memo where code=@ERPBillNo");
                }
                addErpID = billIndex.Rows[0]["ID"].ToInt32IfNull(0);
                return addErpID;
            }
            if (isUpdate)
            {
                string externalCode = "";
                try
                {
                    externalCode = UpdateOrderNumerIsDraft(db, param.RaldalinConfig, param.ERPBillNo, businessType, orderType);
                    this.CreateBill(db, param.RaldalinConfig, arrivalParam, businessType);
                    // A 60 ms pause separates the SDK create from the lookup of the new bill by
                    // code in DelOrderNumerIsDraft.
                    System.Threading.Thread.Sleep(60);
                    addErpID = DelOrderNumerIsDraft(db, param.RaldalinConfig, param.ERPBillNo, externalCode, businessType, orderType);
                }
                catch (WMSException ex)
                {
                    // On failure the draft renamed to ERPBillNo + "-Delete" is given back its
                    // original code, using the external code from the rename.
                    UpdateOrderNumerIsDraft(db, param.RaldalinConfig, param.ERPBillNo + "-Delete", businessType, orderType, param.ERPBillNo, externalCode);
                    throw new WMSException(-2, ex.Message);
                }
            }
            return addErpID;
        }

        /// <summary>
        /// 生成单据头 采购
        /// </summary>
        /// <param name="db"></param>
        /// <param name="baseParam"></param>
        /// <param name="billIndex"></param>
        /// <param name="param"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual void GetPurchaseArrivalIndexParam(IDataBase db, BaseParam<PurchaseCreateParam> baseParam, DataTable billIndex, ParamCallBack param, int shopId, string businessType)
        {
            // Purchase counterpart of the sale header builder. It reads the header row, copies the
            // "priuserde" fields, gets settlement lines from the purchase multi-settle table, and
            // rewrites voucherdate in the row.
            var row = billIndex.Rows[0];
            //自定义字段
            List<string> keyList = new List<string>();
            List<string> valueList = new List<string>();

            string proper = "";
            foreach (var item in billIndex.Columns)
            {
                var col = item as DataColumn;
                if (col.ColumnName.Contains("priuserde"))
                {
                    proper = row[col.ColumnName]?.ToString();
                    if (!proper.IsNullOrWhiteSpace())
                    {
                        keyList.Add(col.ColumnName);
                        valueList.Add(proper);
                    }
                }
            }
            DataTable tableSettle = db.GetDataTable(
                $"select  b.name as BankAccountName,s.code as SettleStyleCode,a.*  from PU_PurchaseArrival_MultiSettle a left join  AA_BankAccount b on a.idbankaccount=b.id left join AA_SettleStyle s on a.idsettlestyle=s.id where a.idPurchaseArrivalDTO={row["Id"]} order by a.id desc");
            baseParam.dto = new PurchaseCreateParam();
            // "01" for PurchaseArrival, "02" for any other key. The detail builder treats "02" as
            // a return.
            baseParam.dto.BusinessType = new BusiTypeDTO { Code = businessType == PurchaseArrival ? "01" : "02" };
            row["voucherdate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, row["voucherdate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            baseParam.dto.VoucherDate = row["voucherdate"].ToString();
            baseParam.dto.ExternalCode = row["ExternalCode"].ToString().IsNullOrEmpty() ? GetBillNumber(db, shopId, param.WMSBillNo) : row["ExternalCode"].ToString();
            baseParam.dto.Code = row["Code"].ToString();
            baseParam.dto.AcceptAddress = row["acceptAddress"].ToString();
            baseParam.dto.LinkTelphone = row["linkTelphone"].ToString();
            baseParam.dto.LinkMan = row["linkMan"].ToString();
            if (!row["PayDate"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.PayDate = row["PayDate"].ToDateTimeIfNull().ToString("yyyy-MM-dd");
            }
            // Missing payment amounts are converted by ToDecimalIfNull and always sent, unlike the
            // optional dates, which are skipped when empty.
            baseParam.dto.OrigPaymentAmount = row["OrigPaymentAmount"].ToDecimalIfNull();
            baseParam.dto.PaymentCashAmount = row["PaymentCashAmount"].ToDecimalIfNull();
            if (!row["InvoiceTypeCode"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.InvoiceType = new CodeReferenceDTO
                {
                    Code = row["InvoiceTypeCode"].ToString()
                };
            }
            if (!row["DeliveryModeCode"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.DeliveryMode = new CodeDTO
                {
                    Code = row["DeliveryModeCode"].ToString()
                };
            }
            baseParam.dto.Memo = OrderImportUtil.SubOrderCommentLength(strBackRemark + param.remark.IsNullOrEmpty().ToString(), 255);
            if (!row["SalesManCode"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.Clerk = new CodeDTO
                {
                    Code = row["SalesManCode"].ToString()
                };
            }
            baseParam.dto.Partner = new CodeReferenceDTO { Code = row["PartnerCode"].ToString() };
            var ktypeInfo = param.raldalinConfigErp.KtypeInfo;
            baseParam.dto.Warehouse = new WarehouseDTO { ID = ktypeInfo.Krec, Code = ktypeInfo.KUserCode };
            if (!row["PayTypeCode"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.PayType = new ReciveTypeDTO
                {
                    Code = row["PayTypeCode"].ToString()
                };
            }
            if (tableSettle != null && tableSettle.Rows.Count != 0)
            {
                baseParam.dto.ArrivalMultiSettleDetails = new List<ArrivalMultiSettle>();
                var rows = tableSettle.Select();
                foreach (var rowSettle in rows)
                {
                    // Same dedupe by settlement Code as for sales, newest row first. Purchase
                    // settlements also carry the documentCode column.
                    if (!baseParam.dto.ArrivalMultiSettleDetails.Where(p => p.Code == rowSettle["Code"].ToString()).Any())
                    {
                        baseParam.dto.ArrivalMultiSettleDetails.Add(new ArrivalMultiSettle
                        {
                            Code = rowSettle["Code"].ToString(),
                            SettleStyle = new CodeDTO { Code = rowSettle["SettleStyleCode"].ToString() },
                            BankAccount = new NameDTO { Name = rowSettle["BankAccountName"].ToString() },
                            origAmount = rowSettle["origAmount"].ToDecimalIfNull(),
                            documentCode = rowSettle["documentCode"].ToString()
                        });
                    }
                }
            }
            if (!row["DepartmentCode"].ToString().IsNullOrEmpty())
            {
                baseParam.dto.Department = new CodeDTO
                {
                    Code = row["DepartmentCode"].ToString()
                };
            }
            baseParam.dto.DynamicPropertyKeys = keyList; baseParam.dto.DynamicPropertyValues = valueList;
        }
        /// <summary>
        /// 生成单据明细 采购
        /// </summary>
        /// <returns></returns>
        public virtual void GetPurchaseArrivalDetialParam(IDataBase db, BaseParam<PurchaseCreateParam> baseParam, DataTable billIndex, DataTable billDetial, ParamCallBack param, int shopId, out bool isUpdate)
        {
            // Purchase counterpart of the sale detail builder. It has no quantity or unit presence
            // checks and no remark handling; everything else sets isUpdate the same way.
            if (param.detail.Count <= 0)
            {
                throw new WMSException(-2, "请传入单据明细");
            }
            if (billDetial == null || billDetial.Rows.Count < 1)
            {
                throw new WMSException(-2, "未找到单据明细");
            }
            var backDetail = param.detail;
            DataRow[] rowDetails = null;
            DataRow rowWMSDetail = null;
            isUpdate = false;
            if (backDetail.Count != billDetial.Rows.Count)
            {
                isUpdate = true;
            }
            bool isBackTo = false;
            isBackTo = baseParam.dto.BusinessType.Code == "02";
            KtypeInfo ktypeInfo = null;
            if (backDetail.Where(p => p.goodsStatus.ToLower() == "cp").Any())
            {
                // The "cp" warehouse setting is read for PurchaseArrivalReturn with orderType 2.
                // Sales use SaleDeliveryReturn with orderType 1.
                UpOrderSetup upOrderSetup = new WMS().GetUpOrderConfig(db, shopId, PurchaseArrivalReturn, 2);
                if (upOrderSetup != null && !upOrderSetup.CpBackInStock.IsNullOrWhiteSpace())
                {
                    ktypeInfo = SyncFactory.GetConfig(shopId.ToString()).GetKtypeInfoByUserCode(db, new List<string> { upOrderSetup.CpBackInStock }).FirstOrDefault();
                }
            }
            List<string> idList = new List<string>();
            foreach (DataRow dr in billDetial.Select())
            {
                if (!idList.Contains(dr["idinventory"].ToString()))
                    idList.Add(dr["idinventory"].ToString());
            }
            var productUnitTable = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, idList.ToJoinSqlString());
            if (productUnitTable == null || productUnitTable.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息:");
            }
            var config = new ParamConfig();
            config.shopId = shopId;
            var detailObj = new RaldalinStorageRelations();
            baseParam.dto.VoucherDetails = new List<PurchaseDetailsParam>();
            foreach (var detail in backDetail)
            {
                rowDetails = null;
                if (!detail.erpdetailId.IsNullOrWhiteSpace())
                {
                    rowDetails = billDetial.Select("id='" + detail.erpdetailId + "' and pusercode='" + detail.skuNo + "'");
                }
                if (rowDetails == null || rowDetails.Count() <= 0)
                {
                    rowDetails = billDetial.Select("pusercode='" + detail.skuNo + "'");

                }
                if (rowDetails == null || rowDetails.Count() <= 0)
                {
                    throw new WMSException(-2, "明细中找不到商品编号:" + detail.skuNo);
                }
                var unitRow = GetUnit(rowDetails[0]["idinventory"].ToString(), productUnitTable, new List<ParamCallBackDetail>() { detail });
                rowWMSDetail = rowDetails.Where(p => p["SaleUnitName"].ToString() == unitRow["unitName"].ToString()).FirstOrDefault();
                if (rowWMSDetail == null)
                {
                    rowWMSDetail = rowDetails[0];
                }
                var saleOrderDetail = new PurchaseDetailsParam();
                saleOrderDetail.Inventory = new CodeReferenceDTO { Code = rowWMSDetail["pusercode"].ToString() };
                var taxHelper = JalveVanOrderTaxHelper.GetBackTaxHelper(detail, rowWMSDetail, unitRow);
                saleOrderDetail.Unit = new UnitParam { Name = taxHelper.unitName };
                saleOrderDetail.UnitExchangeRate = taxHelper.unitRate;
                saleOrderDetail.Quantity = taxHelper.MQty;
                if (!rowWMSDetail["AcceptDate"].ToString().IsNullOrEmpty())
                {
                    saleOrderDetail.AcceptDate = billIndex.Rows[0]["AcceptDate"].ToDateTimeIfNull().ToString("yyyy-MM-dd");
                }
                saleOrderDetail.OrigTaxAmount = taxHelper.TaxedMoney;
                saleOrderDetail.OrigDiscount = taxHelper.disAmount;

                // Absolute comparison as in the sale builder: a stored -5 against a new quantity
                // of 5 is not a change.
                if (rowWMSDetail["SaleUnitName"].ToString() != detail.assUnit || saleOrderDetail.Quantity != Math.Abs(rowWMSDetail["quantity"].ToDecimalIfNull(0)))
                {
                    isUpdate = true;
                }
                if (isBackTo)
                {
                    // Lines of a "02" bill are sent with negative quantity and a negative amount.
                    saleOrderDetail.Quantity = -saleOrderDetail.Quantity;
                    saleOrderDetail.OrigTaxAmount = -Math.Abs(saleOrderDetail.OrigTaxAmount);
                }
                saleOrderDetail.IsPresent = GoodsIsGift(detail.goodsStatus);
                saleOrderDetail.Batch = detail.batchNumber;
                saleOrderDetail.ExpiryDate = detail.validityDate;
                saleOrderDetail.ProductionDate = detail.manufactureDate;
                if (rowWMSDetail["Batch"].ToString() != saleOrderDetail.Batch || rowWMSDetail["ExpiryDate"].ToString() != saleOrderDetail.ExpiryDate ||
                    rowWMSDetail["ProductionDate"].ToString() != saleOrderDetail.ProductionDate)
                {
                    isUpdate = true;
                }
                detail.storageNo = detail.storageNo.IsNullOrEmpty() ? param.storageNo : detail.storageNo;
                detailObj.ErpStorageNo = rowWMSDetail["WarehouseNo"].ToString();
                if (baseParam.dto.Warehouse.Code != rowWMSDetail["WarehouseNo"].ToString())
                {
                    config.shopId = shopId;
                    config.storageNo = detail.storageNo;
                    config.erpBillKtypeId = rowWMSDetail["idwarehouse"].ToString();
                    var raldalinConfigErpDetail = this.GetErpConfig(db, config, param.RaldalinConfig);
                    detailObj.ErpStorageNo = raldalinConfigErpDetail.KtypeInfo.KUserCode;
                }
                saleOrderDetail.Warehouse = new WarehouseDTO { Code = detailObj.ErpStorageNo };
                if (detail.goodsStatus.ToLower() == "cp" && ktypeInfo != null)
                {
                    saleOrderDetail.Warehouse = new WarehouseDTO { Code = ktypeInfo.KUserCode };
                    isUpdate = true;
                }
                baseParam.dto.VoucherDetails.Add(saleOrderDetail);
            }
        }

        /// <summary>
        /// 得到业务单据主表记录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual DataSet GetPuArrivalBillInfo(IDataBase db, ParamCallBack param, string orderCode, int orderType)
        {
            // Loads the purchase header and detail lines by ERPBillNo. An unknown type gives null,
            // and a missing header or missing details give an empty DataSet.
            var tableName = GetErpTableNameInfo(orderCode);
            if (tableName == null || tableName.TableIndexName.IsNullOrEmpty())
            {
                return null;
            }
            DataSet dsResult = new DataSet();
            db.ClearParam();
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            // Aliases PartnerCode, PayTypeCode and DeliveryModeCode are read by name in
            // GetPurchaseArrivalIndexParam.
            string sqlString = $@"select top 1 a.*,b.code as PartnerCode,s.code as WarehouseNo,e.code as SalesManCode,em.code as InvoiceTypeCode,em2.code as PayTypeCode,em3.code as DeliveryModeCode,de.code as DepartmentCode from {tableName.TableIndexName} a 
                                left join AA_Partner b on b.id=a.idpartner 
                                left join AA_Warehouse s on s.id= a.idwarehouse 
                                left join dbo.AA_Person e on e.Id=a.idclerk
                                left join eap_EnumItem em on em.ID=a.InvoiceType
                                left join eap_EnumItem em2 on em2.ID=a.payType 
                                left join eap_EnumItem em3 on em3.ID=a.deliveryMode 
                                left join AA_Department de on de.id=a.iddepartment
                                where a.code=@ERPBillNo;";
            DataTable dtBillIndex = db.GetDataTable(sqlString);
            if (dtBillIndex == null || dtBillIndex.Rows.Count == 0)
            {
                return dsResult;
            }
            dtBillIndex.TableName = tableName.TableIndexName;
            dsResult.Tables.Add(dtBillIndex.Copy());
            //详情
            string id = dtBillIndex.Rows[0]["id"].ToString();
            sqlString = $@"SELECT p.code as pusercode,p.name as pfullName,pu.name as SaleUnitName,pu2.name as BaseUnitName,pu.changeRate as UnitRate,s.code as WarehouseNo,a.*
                                    FROM {tableName.TableDetialName} a 
                                    left join AA_Inventory p on p.id=a.idinventory  
                                    left join AA_Warehouse s on s.id= a.idwarehouse 
                                    left join AA_Unit pu ON  pu.id=a.idunit
                                    left join AA_Unit pu2 ON  pu2.id=a.idbaseunit 
                                    where a.{tableName.IdTo}=@id  ";
            db.ClearParam();
            db.AddInParam("id", id);
            var dtBillDetial = db.GetDataTable(sqlString);
            if (dtBillDetial == null || dtBillDetial.Rows.Count == 0)
            {
                return new DataSet();
            }
            dtBillDetial.TableName = tableName.TableDetialName;
            dsResult.Tables.Add(dtBillDetial.Copy());

            return dsResult;
        }
        #region 调拨
        //生成ERP调拨单 传T+
        public virtual int AddTransferOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, string businessType)
        {
            // orderType is 1 when the WMS order type parses to the transfer-out enum member,
            // otherwise 2. It only selects what GetTransferOrdeInfo receives.
            var orderType = param.orderTypeCode.ToEnum<EnumUpOrderType>() == EnumUpOrderType.调拨出库单 ? 1 : 2;
            var billInfo = GetTransferOrdeInfo(db, param, businessType, orderType);
            if (billInfo == null || billInfo.Tables == null || billInfo.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到调拨单相关信息！");
            }
            var billIndex = billInfo.Tables[0];
            if (billIndex == null || billIndex.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到调拨单相关信息！");
            }
            var billDetial = billInfo.Tables[1];
            raldalinUpOrder.ErpBillOriginalInfo = billInfo.GetJsonByObj();
            // Transfers are never recreated through the SDK here. The existing bill ID is returned
            // after three header fields are updated in place.
            var addErpID = billIndex.Rows[0]["ID"].ToInt32IfNull(0);
            // Adjusts the voucher date through GetBillDate before it is written, just as the sale
            // and purchase header builders do.
            billIndex.Rows[0]["voucherdate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, billIndex.Rows[0]["voucherdate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            db.ClearParam();
            db.AddInParam("voucherdate", billIndex.Rows[0]["voucherdate"].ToString());
            db.AddInParam("WMSBillNo", param.WMSBillNo ?? "");
            db.AddInParam("ERPBillNo", param.ERPBillNo ?? "");
            // Sets the date, the WMS number as ExternalCode, and appends a marker plus the WMS
            // number to Memo. Each callback appends once more, so repeated callbacks extend the
            // memo.
            db.ExecSQL("update ST_TransVoucher set voucherdate=@voucherdate,ExternalCode=@WMSBillNo,Memo=Memo+'回写:'+@WMSBillNo where code=@ERPBillNo");
            return addErpID;
        }

        /// <summary>
        /// 生成单据头 调拨
        /// </summary>
        /// <param name="db"></param>
        /// <param name="baseParam"></param>
        /// <param name="billIndex"></param>
        /// <param name="param"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual void GetTransferOrderIndexParam(IDataBase db, BaseParam<TransVoucherCreateParam> baseParam, DataTable billIndex, ParamCallBack param, int shopId, string businessType)
        {
            // Builds a transfer create header. The out-warehouse comes from
            // param.raldalinConfigErp as it is on entry, and the in-warehouse is resolved from
            // idinwarehouse.
            var row = billIndex.Rows[0];
            List<string> keyList = new List<string>();
            List<string> valueList = new List<string>();
            string proper = "";
            foreach (var item in billIndex.Columns)
            {
                var col = item as DataColumn;
                if (col.ColumnName.Contains("priuserde"))
                {
                    proper = row[col.ColumnName]?.ToString();
                    if (!proper.IsNullOrWhiteSpace())
                    {
                        keyList.Add(col.ColumnName);
                        valueList.Add(proper);
                    }
                }
            }
            baseParam.dto = new TransVoucherCreateParam();
            baseParam.dto.BusiType = new CodeDTO { Code = row["BusitTypeCode"].ToString() };
            baseParam.dto.VoucherDate = row["voucherdate"].ToString();
            baseParam.dto.ExternalCode = row["ExternalCode"].ToString().IsNullOrEmpty() ? GetBillNumber(db, shopId, param.WMSBillNo) : row["ExternalCode"].ToString();
            baseParam.dto.Code = row["Code"].ToString();
            baseParam.dto.Memo = row["Memo"].ToString() + (param.remark.IsNullOrEmpty() ? "" : " 回写:" + param.remark);
            var ktypeInfo = param.raldalinConfigErp.KtypeInfo;
            // Uses whatever warehouse config the caller put in param.raldalinConfigErp before this
            // call as the out-warehouse.
            baseParam.dto.OutWarehouse = new CodeDTO { Code = ktypeInfo.KUserCode };
            var config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.erpBillKtypeId = billIndex.Rows[0]["idinwarehouse"].ToString();
            // Replaces param.raldalinConfigErp with the in-warehouse config, so after this builder
            // returns, the param holds the in-warehouse settings.
            param.raldalinConfigErp = this.GetErpConfig(db, config, param.RaldalinConfig);
            ktypeInfo = param.raldalinConfigErp.KtypeInfo;
            baseParam.dto.InWarehouse = new CodeDTO { Code = ktypeInfo.KUserCode };
            baseParam.dto.DynamicPropertyKeys = keyList; baseParam.dto.DynamicPropertyValues = valueList;

        }
        /// <summary>
        /// 生成单据明细 调拨
        /// </summary>
        /// <returns></returns>
        public virtual void GetTransferOrderDetialParam(IDataBase db, BaseParam<TransVoucherCreateParam> baseParam, DataTable billIndex, DataTable billDetial, ParamCallBack param, int shopId, out bool isUpdate)
        {
            // Transfer detail builder. It matches lines and resolves units like the other
            // builders, but has no return sign flip, warehouse override or batch comparison.
            if (param.detail.Count <= 0)
            {
                throw new WMSException(-2, "请传入单据明细");
            }
            if (billDetial == null || billDetial.Rows.Count < 1)
            {
                throw new WMSException(-2, "未找到单据明细");
            }
            var backDetail = param.detail;
            DataRow[] rowDetails = null;
            DataRow rowWMSDetail = null;
            isUpdate = false;
            if (backDetail.Count != billDetial.Rows.Count)
            {
                isUpdate = true;
            }
            List<string> idList = new List<string>();
            foreach (DataRow dr in billDetial.Select())
            {
                if (!idList.Contains(dr["idinventory"].ToString()))
                    idList.Add(dr["idinventory"].ToString());
            }
            var productUnitTable = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, idList.ToJoinSqlString());
            if (productUnitTable == null || productUnitTable.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息:");
            }
            baseParam.dto.TransDetails = new List<TransDetailsDetailsParam>();
            foreach (var detail in backDetail)
            {
                rowDetails = null;
                if (!detail.erpdetailId.IsNullOrWhiteSpace())
                {
                    rowDetails = billDetial.Select("id='" + detail.erpdetailId + "' and pusercode='" + detail.skuNo + "'");
                }
                if (rowDetails == null || rowDetails.Count() <= 0)
                {
                    rowDetails = billDetial.Select("pusercode='" + detail.skuNo + "'");

                }
                if (rowDetails == null || rowDetails.Count() <= 0)
                {
                    throw new WMSException(-2, "明细中找不到商品编号:" + detail.skuNo);
                }
                var unitRow = GetUnit(rowDetails[0]["idinventory"].ToString(), productUnitTable, new List<ParamCallBackDetail>() { detail });
                rowWMSDetail = rowDetails.Where(p => p["SaleUnitName"].ToString() == unitRow["unitName"].ToString()).FirstOrDefault();
                if (rowWMSDetail == null)
                {
                    rowWMSDetail = rowDetails[0];
                }
                var transferDetail = new TransDetailsDetailsParam();
                transferDetail.Inventory = new CodeReferenceDTO { Code = rowWMSDetail["pusercode"].ToString() };
                var taxHelper= JalveVanOrderTaxHelper.GetBackTaxHelper(detail, rowWMSDetail, unitRow);
                transferDetail.Unit = new UnitParam { Name = taxHelper.unitName };
                // The second unit is always the stored base unit name, while the first unit comes
                // from the tax helper's resolved unit.
                transferDetail.Unit2 = new UnitParam { Name = rowWMSDetail["BaseUnitName"].ToString() };
                transferDetail.ChangeRate = taxHelper.unitRate;
                transferDetail.Quantity = taxHelper.MQty;
                // The outgoing and incoming amounts are both set to the same tax-inclusive amount
                // from the helper.
                transferDetail.OutAmount= taxHelper.TaxedMoney;
                transferDetail.InAmount = taxHelper.TaxedMoney;
                if (rowWMSDetail["SaleUnitName"].ToString() != detail.assUnit || transferDetail.Quantity != Math.Abs(rowWMSDetail["quantity"].ToDecimalIfNull(0)))
                {
                    isUpdate = true;
                }
                baseParam.dto.TransDetails.Add(transferDetail);
            }
        }
        /// <summary>
        /// Picks the unit for a quantity. A matching sale unit keeps its rate. Otherwise the sale
        /// unit is kept only if assQty divides evenly by its rate, else the base unit with rate 1
        /// is used: assQty 24 with rate 12 keeps the sale unit, assQty 5 with rate 12 falls back. A
        /// rate of 0 makes the decimal remainder throw DivideByZeroException.
        /// </summary>
        private Dictionary<string, object> checkUnit(decimal assQty, string assUnit, DataRow rowDetail)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            decimal rate = rowDetail["UnitRate"].ToDecimalIfNull(0);
            string unitName = rowDetail["SaleUnitName"].ToString();
            if (unitName == assUnit)
            {
                dic.Add("unitRate", rate);
                dic.Add("unitName", unitName);
                return dic;
            }
            if (assQty % rate != 0)
            {
                rate = 1;
                unitName = rowDetail["BaseUnitName"].ToString();
            }
            dic.Add("unitRate", rate);
            dic.Add("unitName", unitName);
            return dic;
        }
        /// <summary>
        /// 得到业务单据主表记录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual DataSet GetTransferOrdeInfo(IDataBase db, ParamCallBack param, string orderCode, int orderType)
        {
            // Loads the transfer header and lines by ERPBillNo. The header query joins the
            // business type and both warehouses.
            var tableName = GetErpTableNameInfo(orderCode);
            if (tableName == null || tableName.TableIndexName.IsNullOrEmpty())
            {
                return null;
            }
            DataSet dsResult = new DataSet();
            db.ClearParam();
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            string sqlString = $@"select top 1 a.*,b.code as BusitTypeCode,s.code as inWarehouseNo,s2.code as outWarehouseNo from {tableName.TableIndexName} a 
                                left join AA_BusiType b on b.id=a.idbusitype 
                                left join AA_Warehouse s on s.id= a.idinwarehouse 
                                left join AA_Warehouse s2 on s2.id= a.idoutwarehouse 
                                where a.code=@ERPBillNo;";
            DataTable dtBillIndex = db.GetDataTable(sqlString);
            if (dtBillIndex == null || dtBillIndex.Rows.Count == 0)
            {
                return dsResult;
            }
            dtBillIndex.TableName = tableName.TableIndexName;
            dsResult.Tables.Add(dtBillIndex.Copy());
            //详情
            string id = dtBillIndex.Rows[0]["id"].ToString();
            // Transfer lines join no warehouse, since the warehouses sit on the header as
            // idinwarehouse and idoutwarehouse.
            sqlString = $@"SELECT p.code as pusercode,p.name as pfullName,pu.name as SaleUnitName,pu2.name as BaseUnitName,pu.changeRate as UnitRate,a.*
                                    FROM {tableName.TableDetialName} a 
                                    left join AA_Inventory p on p.id=a.idinventory  
                                    left join AA_Unit pu ON  pu.id=a.idunit
                                    left join AA_Unit pu2 ON  pu2.id=a.idbaseunit
                                    where a.{tableName.IdTo}=@id  ";
            db.ClearParam();
            db.AddInParam("id", id);
            var dtBillDetial = db.GetDataTable(sqlString);
            if (dtBillDetial == null || dtBillDetial.Rows.Count == 0)
            {
                return new DataSet();
            }
            dtBillDetial.TableName = tableName.TableDetialName;
            dsResult.Tables.Add(dtBillDetial.Copy());

            return dsResult;
        }
        #endregion

        /// <summary>
        /// Maps a bill-type key to its header table, detail table and the detail column that points
        /// to the header. Deliveries share tables with their returns, and arrivals with theirs.
        /// </summary>
        public override Interface.ErpTableInfo GetErpTableNameInfo(string upOrderCode)
        {
            var res = new Interface.ErpTableInfo();
            switch (upOrderCode)
            {
                case SaleDelivery:
                case SaleDeliveryReturn:
                    res.TableIndexName = "SA_SaleDelivery";
                    res.TableDetialName = "SA_SaleDelivery_b";
                    res.IdTo = "idSaleDeliveryDTO";
                    break;
                case PurchaseArrival:
                case PurchaseArrivalReturn:
                    res.TableIndexName = "PU_PurchaseArrival";
                    res.TableDetialName = "PU_PurchaseArrival_b";
                    res.IdTo = "idPurchaseArrivalDTO";
                    break;
                case TransVoucher:
                    res.TableIndexName = "ST_TransVoucher";
                    res.TableDetialName = "ST_TransVoucher_b";
                    res.IdTo = "idTransVoucherDTO";
                    break;
                // An unknown key returns an object with empty names. The bill loaders then return
                // null, and the SQL builders in the rename helpers get no table name.
                default:
                    break;
            }
            return res;
        }

        /// <summary>
        /// Parses the string key into EnumUpOrderType and delegates, like the enum overload at the
        /// end of the class.
        /// </summary>
        public string GetErpBillType(string upOrderCode)
        {
            return JalveVanOrderIndexHelper.GetErpVchType(upOrderCode.ToEnum<EnumUpOrderType>());
        }

        /// <summary>
        /// 回传成功 过账或者是审核单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="billCode"></param>
        /// <param name="billIndex"></param>
        /// <param name="erpBillType"></param>
        public virtual void BackToPassOrAudit(IDataBase db, RaldalinConfig cfg, string billCode, string billIndex, string erpBillType)
        {
            // Posts or audits the bill with code billCode by sending its voucher-type code to the
            // workflow audit endpoint through SDKPost. Deliveries share one voucher code with
            // their returns, and arrivals with theirs.
            string type = "";
            switch (erpBillType)
            {
                case SaleDelivery:
                case SaleDeliveryReturn:
                    type = "SA04";
                    break;
                case PurchaseArrival:
                case PurchaseArrivalReturn:
                    type = "PU03";
                    break;
                case TransVoucher:
                    type = "ST1031";
                    break;
                default:
                    break;
            }
            // The payload identifies the bill by code and type with auditType 0. Memo, user name
            // and audit date are sent empty.
            var audit = new { voucherCode = billCode, voucherType = type, auditType = 0, memo = "", userName = "", auditDate = "" };
            SDKPost<string>(db, cfg, "WorkFlow/VoucherControlAuditByCode", audit);
        }
        /// <summary>
        /// 删除回写的单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpBillType"></param>
        public virtual void BackDeleteBill(IDataBase db, RaldalinConfig cfg, string billCode, string billIndex, string erpBillType)
        {
            // Deletes the bill identified by billCode. Purchases are removed only by direct SQL
            // and the method returns early. Transfers are removed by SQL and then also through the
            // SDK delete endpoint. Sales go only through the SDK.
            string type = "";
            switch (erpBillType)
            {
                case SaleDelivery:
                case SaleDeliveryReturn:
                    type = "saleDelivery";
                    break;
                case PurchaseArrival:
                case PurchaseArrivalReturn:
                    type = "PuArrival";
                    // The early return skips the SDK delete call, so a purchase arrival is removed
                    // only by DeletePurchaseArrival's SQL.
                    DeletePurchaseArrival(db, billCode, cfg.shopID);
                    return;
                case TransVoucher:
                    type = TransVoucher;
                    DeleteTransVoucher(db, billCode);
                    break;
                default:
                    break;
            }
            // The SDK delete request sends billCode as dto.Code. For sales, the value passed in
            // from DelOrderNumerIsDraft is the renamed external code.
            var req = new { dto = new { Code = billCode } };
            SDKPost<string>(db, cfg, type + "/Delete", req);
        }
        /// <summary>
        /// 删除没有过账单据  采购单不能删除（不然流水号会乱）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="externalCode"></param>
        /// <param name="shopId"></param>
        public virtual void DeletePurchaseArrival(IDataBase db, string externalCode, int shopId)
        {
            // Deletes a purchase arrival found by its ExternalCode, together with its payable
            // records, line tables, settlements, payments and logs. Afterwards it lowers the
            // document serial counter when the deleted number was the highest in use. Only the
            // first matching row is deleted; if none match, it throws.
            db.ClearParam();
            db.AddInParam("ExternalCode", externalCode);
            var table = db.GetDataTable("select id,ExternalCode,code from PU_PurchaseArrival where ExternalCode=@ExternalCode");
            if (table == null || table.Rows.Count == 0)
            {
                throw new WMSException(-2, "获取旧表错误");
            }
            var id = table.Rows[0]["id"].ToInt32IfNull(0);
            var code = table.Rows[0]["code"].ToString();
            // Payable records and the doc-delete log are filtered by voucher type 50. All
            // statements run in one ExecSQL call with the Code and ExternalCode parameters added
            // below.
            var sqlString = $"delete from ARAP_CheckAccountFlag where IdVoucherType=50 and BusinessVoucherID={id}; " +
                $"DELETE FROM  ARAP_Detail  WHERE  BusinessID= N'{id}' AND IdarapVoucherType= N'50';" +
                $"delete from [PU_PurchaseArrival] where id={id} and code=@Code and ExternalCode=@ExternalCode;" +
                $"delete from [PU_PurchaseArrival_SourceRelation] where idPurchaseArrivalDetailDTO in (select id from [PU_PurchaseArrival_b] where idPurchaseArrivalDTO={id});" +
                $"delete from [PU_PurchaseArrival_b_InvLocation] where idPurchaseArrivalDetailDTO in (select id from [PU_PurchaseArrival_b] where idPurchaseArrivalDTO={id});" +
                $"delete from [Pu_PurchaseArrival_Trace] where idPurchaseArrivalDetailDTO in (select id from [PU_PurchaseArrival_b] where idPurchaseArrivalDTO={id});" +
                $"delete from [PU_PurchaseArrival_b] where idPurchaseArrivalDTO={id};" +
                $"delete from [PU_PurchaseArrival_MultiSettle] where idPurchaseArrivalDTO={id};" +
                $"delete from [Pu_PurchaseArrival_MultiPayment] where idPurchaseArrivalDTO={id};" +
                $"delete from eap_printLog where voucherId= N'{id}'" +
                $"delete SM_DocDeleteLog where idvouchertype=50 and voucherID={id} and voucherCode=@Code;";
            db.ClearParam();
            db.AddInParam("Code", code);
            db.AddInParam("ExternalCode", externalCode ?? "");
            db.ExecSQL(sqlString);
            code = code.TrimEnd("-Delete".ToCharArray());
            // The prefix is everything up to and including the last '-'. For CG-XX-0012 it is
            // "CG-XX-", and this prefix selects the serial counter row.
            var lastNo = code.Substring(0, code.LastIndexOf('-') + 1);
            string sqlStr = "select MaxSerialNumber from SM_DocSerialNumber where idvouchertype=50 and SerialNumberPrefixion=@Prefix";
            db.ClearParam();
            db.AddInParam("Prefix", lastNo);
            int maxSerialNumber = db.GetInt32(sqlStr);
            if (maxSerialNumber > 0)
            {
                // Finds the highest remaining four-digit serial under this prefix. Only codes of
                // exactly 15 characters whose last four characters are digits and not above the
                // stored maximum count.
                sqlStr = $@"select max(distinct cast(ISNULL(RIGHT(code,4) ,0)as Decimal)) as code  from PU_PurchaseArrival with (nolock)  where isnull(code, N'') != N'' and code like  @Prefix + N'%' and PATINDEX( N'%[^0-9]%',RIGHT(code,4)) = 0  and 
  len(code)= N'15' and cast(isnull(RIGHT(code,4),0) as Decimal)<= {maxSerialNumber}";
                db.ClearParam();
                db.AddInParam("Prefix", lastNo);
                int maxSerialNumber2 = db.GetInt32(sqlStr);
                writelog("1 修改单据号：" + code + "  maxSerialNumber:" + maxSerialNumber + " maxSerialNumber2:" + maxSerialNumber2, shopId);
                // The counter is only ever lowered. With a stored maximum of 12 and the highest
                // remaining code ending in 0011, it becomes 11; if 0012 still exists, nothing
                // changes.
                if (maxSerialNumber2 < maxSerialNumber)
                {
                    db.ClearParam();
                    db.AddInParam("Prefix", lastNo);
                    db.ExecSQL($"update SM_DocSerialNumber set MaxSerialNumber={maxSerialNumber2} where idvouchertype=50 and SerialNumberPrefixion=@Prefix");
                }
            }
        }

        /// <summary>
        /// 删除调拨单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="externalCode"></param>
        public virtual void DeleteTransVoucher(IDataBase db, string externalCode)
        {
            // Deletes the transfer header found by ExternalCode and then its lines. It throws when
            // no bill has that external code.
            db.ClearParam();
            db.AddInParam("ExternalCode", externalCode);
            var table = db.GetDataTable("select id,ExternalCode,code from ST_TransVoucher where ExternalCode=@ExternalCode");
            if (table == null || table.Rows.Count == 0)
            {
                throw new WMSException(-2, "获取旧表错误");
            }
            var id = table.Rows[0]["id"].ToInt32IfNull(0);
            var code = table.Rows[0]["code"].ToString();
            var sqlString = $"delete from [ST_TransVoucher] where id={id} and code=@Code and ExternalCode=@ExternalCode;" +
                $"delete from [ST_TransVoucher_b] where idTransVoucherDTO={id}";
            db.ClearParam();
            db.AddInParam("Code", code);
            db.AddInParam("ExternalCode", externalCode ?? "");
            db.ExecSQL(sqlString);
        }


        /// <summary>
        /// 生成单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        public virtual ResultBase<string> CreateBill(IDataBase db, RaldalinConfig cfg, object param, string erpBillType)
        {
            // Sends param to the create endpoint that matches the bill type. An unknown type makes
            // no call and returns an empty result.
            ResultBase<string> result = new ResultBase<string>();
            switch (erpBillType)
            {
                case SaleDelivery:
                case SaleDeliveryReturn:
                    result = SaleDeliveryCreate<ResultBase<string>>(db, cfg, param);
                    break;
                case PurchaseArrival:
                case PurchaseArrivalReturn:
                    result = PurchaseArrivalCreate<ResultBase<string>>(db, cfg, param);
                    break;
                case TransVoucher:
                    result = TransVoucherCreate<ResultBase<string>>(db, cfg, param);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// 销货单
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual T SaleDeliveryCreate<T>(IDataBase db, RaldalinConfig cfg, object param) where T : class
        {
            // Goes through SDKPost, so transport errors reach the caller as WMSException codes,
            // not as SDK exceptions.
            return SDKPost<T>(db, cfg, "saleDelivery/Create", param);
        }
        /// <summary>
        /// 采购单
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual T PurchaseArrivalCreate<T>(IDataBase db, RaldalinConfig cfg, object param) where T : class
        {
            return SDKPost<T>(db, cfg, "purchaseArrival/Create", param);
        }
        /// <summary>
        /// 调拨单
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual T TransVoucherCreate<T>(IDataBase db, RaldalinConfig cfg, object param) where T : class
        {
            return SDKPost<T>(db, cfg, "transVoucher/Create", param);
        }


        /// <summary>
        /// Calls an SDK endpoint with param serialised to JSON, using the cached client.
        /// WMSException becomes code -2. RestException becomes code -4, carrying the response body
        /// or, when that is empty, the exception message. Other exceptions are not caught.
        /// </summary>
        public virtual T SDKPost<T>(IDataBase db, RaldalinConfig cfg, string postUrl, object param) where T : class
        {
            try
            {
                var result = GetYYSDK(db, cfg);

                return result.Call<T>(postUrl, param.GetJsonByObj());
            }
            catch (WMSException ex)
            {
                throw new WMSException(-2, ex.Message);
            }
            catch (global::RALDALIN.SDK.JalveVan.RestException ex)
            {
                throw new WMSException(-4, ex.ResponseBody.IsNullOrEmpty() ? ex.Message : ex.ResponseBody);
            }
        }

        /// <summary>
        /// Builds the SDK client on the first call and then returns the cached one, so a cfg passed
        /// in later calls on the same instance is ignored.
        /// </summary>
        public JalveVanSDK GetYYSDK(IDataBase db, RaldalinConfig cfg)
        {
            if (_sdk != null)
            {
                return _sdk;
            }
            // ExtInfo keywords are matched ignoring case. A missing entry yields null and no
            // exception.
            string username = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusAPIUrl".ToLower())?.KeyValue;
            string userCreUsername = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusUser".ToLower())?.KeyValue;
            string userCrePassword = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusPsw".ToLower())?.KeyValue;
            string cAccId = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusAccountNumber".ToLower())?.KeyValue;
            // Without a configured account number, it is looked up in the account system database
            // for the shop's configured database name.
            if (cAccId.IsNullOrEmpty())
            {
                cAccId = GetAccountNumber(db, cfg.shopID.ToString());
            }
            // The API address and account number are required. A missing user name or password is
            // not checked here and is passed on as null.
            if (username.IsNullOrEmpty() || cAccId.IsNullOrEmpty())
            {
                throw new WMSException(-2, "连接T+接口参数没有配置");
            }
            // LoginDate is today's local date, fixed when this cached client is created.
            JalveVanSDK yySDK = new JalveVanSDK(username, new Credentials
            {
                UserName = userCreUsername,
                Password = userCrePassword,
                AccountNumber = cAccId,
                LoginDate = DateTime.Now.ToString("yyyy-MM-dd")
            });
            try
            {
                yySDK.GetToken();
            }
            catch (global::RALDALIN.SDK.JalveVan.RestException ex)
            {
                // Only error EXSM0004 triggers a re-login. Any other REST error from GetToken is
                // rethrown, so the SDK is not cached.
                if (ex.Code == "EXSM0004")
                {
                    yySDK.ReLogin();
                }
                else
                {
                    throw;
                }
            }
            // Cached only after the token call or re-login succeeds. When a different error is
            // rethrown, the next call tries again from the start.
            _sdk = yySDK;
            return _sdk;
        }
        /// <summary>
        /// Finds the account number whose DsName equals the shop's "dbname" app setting. The lookup
        /// runs in the first database, by name order, whose name starts with the system prefix, or
        /// in a fixed default name when none is found. Returns "" when no account row matches.
        /// </summary>
        public string GetAccountNumber(IDataBase db, string shopId)
        {
            string dbname = WebConfigHelper.GetappSettings(shopId, "dbname");
            var dt = db.GetDataTable("SELECT Name FROM Master..SysDatabases  where name like 'UFTSystem%' ORDER BY Name");
            string dbUFTSystem = dt != null && dt.Rows.Count > 0 ? dt.Rows[0]["name"].ToString() : "UFTSystem1300Std";
            string sql = $@" 
            select  a.cAcc_Num,DsName
            from {dbUFTSystem}.dbo.EAP_Account a where  DsName=@dbname  ";
            db.ClearParam();
            db.AddInParam("dbname", dbname ?? "");
            DataTable ds = db.GetDataTable(sql);
            if (ds == null || ds.Rows.Count == 0)
            {
                return "";
            }
            return ds.Rows[0]["cAcc_Num"].ToString();
        }

        /// <summary>
        /// Renames the unaudited header with code oldNo to newNo and sets its ExternalCode, then
        /// returns that external code. By default newNo is oldNo + "-Delete". When no external code
        /// is given, the stored one, or oldNo if none is stored, is used with "-Delete" appended.
        /// Audited bills match no row and are left unchanged.
        /// </summary>
        public virtual string UpdateOrderNumerIsDraft(IDataBase db, RaldalinConfig raldalinConfig, string oldNo, string upOrderCode, int orderType, string newNo = "", string updateExternalCode = "")
        {
            var tableName = GetErpTableNameInfo(upOrderCode);
            if (newNo.IsNullOrWhiteSpace())
            {
                newNo = oldNo + "-Delete";
            }
            string externalCode = "";
            if (updateExternalCode.IsNullOrWhiteSpace())
            {
                db.ClearParam();
                db.AddInParam("ERPBillNo", oldNo);
                // Reads the external code only from an unaudited row, the same condition the
                // UPDATE below uses.
                externalCode = db.GetString($"select Top 1 ExternalCode from  {tableName.TableIndexName} where code=@ERPBillNo and auditorid is null;");
                if (externalCode.IsNullOrEmpty())
                {
                    updateExternalCode = oldNo;
                }
                else
                {
                    updateExternalCode = externalCode;
                }
                updateExternalCode += "-Delete";
            }
            else
            {
                if (updateExternalCode.Contains("-Delete"))
                    updateExternalCode = updateExternalCode.TrimEnd("-Delete".ToCharArray());
            }
            // Code and external code change in one statement. If the bill is already audited, no
            // row changes and the later create then meets the original code still in use.
            string sqlString = $"update {tableName.TableIndexName} set code=@newNo,ExternalCode=@ExternalCode where code=@ERPBillNo and auditorid is null;";
            db.ClearParam();
            db.AddInParam("ERPBillNo", oldNo);
            db.AddInParam("newNo", newNo);
            db.AddInParam("ExternalCode", updateExternalCode ?? "");
            db.ExecSQL(sqlString);
            externalCode = updateExternalCode;
            return externalCode;
        }
        /// <summary>
        /// Reads the ID of the bill that now carries erpBillNo, normally the replacement just
        /// created. It then deletes the renamed draft identified by externalCode and returns the
        /// ID. It throws when the replacement is not found, before anything is deleted.
        /// </summary>
        public virtual int DelOrderNumerIsDraft(IDataBase db, RaldalinConfig raldalinConfig, string erpBillNo, string externalCode, string upOrderCode, int orderType)
        {
            var tableName = GetErpTableNameInfo(upOrderCode);
            string sqlStr = $"select top 1 ID from {tableName.TableIndexName} where code=@ERPBillNo;";
            db.ClearParam();
            db.AddInParam("ERPBillNo", erpBillNo);
            var table = db.GetDataTable(sqlStr);
            if (table == null || table.Rows.Count == 0)
            {
                throw new WMSException("未找到修改后的单据信息");
            }
            BackDeleteBill(db, raldalinConfig, externalCode, "", upOrderCode);
            return table.Rows[0]["ID"].ToInt32IfNull(0);
        }
        /// <summary>
        /// Adds configured dynamic fields from the order index to a sale delivery create parameter,
        /// only for one shop type. obj must be a BaseParam&lt;SaleDeliveryCreateParam&gt; whose
        /// dynamic lists already exist, as the sale header builder leaves them.
        /// </summary>
        public override void SetOrderAnNto(IDataBase db, OrderIndexResult index, object obj, RaldalinConfig config, string orderCode)
        {
            if (config.ecshopType != (int)EnumShopType.有赞2_0)
            {
                return;
            }
            var dal = new RaldalinDal();
            // Reads the bill setup rows for this order code with type 2. Only the first row's
            // Condition JSON is used.
            List<RaldalinUpOrderBillConfig> raldalinUpOrderBillConfigs = dal.GetRaldalinUpOrderBillConfig(db, config, new string[] { orderCode }, 2);
            if (raldalinUpOrderBillConfigs == null || raldalinUpOrderBillConfigs.Count == 0)
            {
                return;
            }
            var currOrderBilllConfig = raldalinUpOrderBillConfigs.FirstOrDefault();
            if (currOrderBilllConfig == null || currOrderBilllConfig.Condition.IsNullOrWhiteSpace())
            {
                return;
            }
            var upOrderSetup = currOrderBilllConfig.Condition.ParseFormJson<UpOrderSetup>();
            var keyList = new List<string>();
            var valueList = new List<string>();
            // Each mapping is used only when its target field name is set and does not contain
            // "UserDefined03". The field name becomes the key and the index value becomes the
            // value.
            if (!upOrderSetup.MoveMode.IsNullOrWhiteSpace() && !upOrderSetup.MoveMode.Contains("UserDefined03"))
            {
                keyList.Add(upOrderSetup.MoveMode);valueList.Add(index.MoveMode);
            }
            if (!upOrderSetup.CollectionMoney.IsNullOrWhiteSpace() && !upOrderSetup.CollectionMoney.Contains("UserDefined03"))
            {
                keyList.Add(upOrderSetup.CollectionMoney); valueList.Add(index.CollectionMoney);
            }
            if (!upOrderSetup.ContactsName.IsNullOrWhiteSpace() && !upOrderSetup.ContactsName.Contains("UserDefined03"))
            {
                keyList.Add(upOrderSetup.ContactsName); valueList.Add(index.addName);
            }
            if (!upOrderSetup.ContactsMobile.IsNullOrWhiteSpace() && !upOrderSetup.ContactsMobile.Contains("UserDefined03"))
            {
                keyList.Add(upOrderSetup.ContactsMobile); valueList.Add(index.addMobile);
            }
            if (!upOrderSetup.ContactsAdd.IsNullOrWhiteSpace() && !upOrderSetup.ContactsAdd.Contains("UserDefined03"))
            {
                // The address value joins province, city, district, street and address without
                // separators.
                keyList.Add(upOrderSetup.ContactsAdd); valueList.Add(index.addProvince + index.addCity + index.addDistrict + index.addStreet + index.addAddr);
            }
            var param = obj as BaseParam<SaleDeliveryCreateParam>;
            param.dto.DynamicPropertyKeys.AddRange(keyList); param.dto.DynamicPropertyValues.AddRange(valueList);
        }
        /// <summary>
        /// Picks the product's unit row for a WMS line. It tries name and rate together, then rate
        /// alone among named units, then name alone, and throws if none match. A box of 12 matches
        /// ("box", 12) first, ("case", 12) in the second pass and ("box", 10) in the third.
        /// </summary>
        public override DataRow GetUnit(string ptypeid, DataTable unitTable, List<ParamCallBackDetail> listBackDetail)
        {
            // unitTable rows are keyed by product id in column "id", so this gives every unit
            // defined for that product.
            DataRow[] rows = unitTable?.Select("id = '" + ptypeid + "'");
            if (rows == null || rows.Count() == 0)
            {
                throw new WMSException(-2, "未找到商品[" + listBackDetail[0].skuName + "]相关单位信息！");
            }
            DataRow unitRow = null;
            foreach (var item in listBackDetail)
            {
                unitRow = rows.Where(p => p["unitName"].ToString() == item.assUnit && p["unitRate"].ToDecimalIfNull() == item.unitRate.ToDecimalIfNull()).FirstOrDefault();
                if (unitRow == null || unitRow["unitName"].IsNull())
                    unitRow = rows.Where(p => p["unitRate"].ToDecimalIfNull() == item.unitRate.ToDecimalIfNull() && p["unitName"].ToStringIfNull("") != "").FirstOrDefault();

                if (unitRow == null || unitRow["unitName"].IsNull())
                {
                    unitRow = rows.Where(p => p["unitName"].ToString() == item.assUnit).FirstOrDefault();
                }
                if (unitRow == null || unitRow["unitName"].IsNull())
                {
                    // Callers pass exactly one line, so the first line that finds no unit throws,
                    // and the return below is reached only with a found row.
                    throw new WMSException(-2, "未找到商品[" + item.skuName + "]相关单位[" + item.assUnit + "]！");
                }
                if (unitRow != null && unitRow["unitName"].IsNotNull())
                {
                    return unitRow;
                }
            }
            return unitRow;
        }
        /// <summary>
        /// Maps the order type to the ERP voucher type through JalveVanOrderIndexHelper, the same
        /// helper the string overload uses.
        /// </summary>
        public override string GetErpBillType(EnumUpOrderType upOrderType)
        {
            return JalveVanOrderIndexHelper.GetErpVchType(upOrderType);
        }
        #endregion
        #endregion
    }
}
