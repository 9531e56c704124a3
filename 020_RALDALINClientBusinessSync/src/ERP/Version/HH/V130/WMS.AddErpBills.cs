/*
 * Writes warehouse callback results back into the ERP database by loading an ERP bill with
 * GetOrderInfo, checking it, and then either creating a new bill from an order or updating an
 * existing draft. The order flows (AddErpBuyOrder, AddErpSalesOrder) check that erpNumber does not
 * already exist, write a header with AddIndexParam, and then write lines with AddDetialParam under
 * the returned Vchcode. The draft flows pass the bill's own Vchcode to updateOrder and then call
 * UpdateBillSummaryOrComment. SaveToBakGathering spreads a payment total over open receivable
 * balances returned by GetBalanceQurey. All database work goes through one IDataBase, where
 * AddInParam collects parameters for the next procedure call, so call order and ClearParam
 * placement matter. Failures are thrown as WMSException, with StopCallBack for bills already
 * generated, posted, finished or terminated, and -2 for missing data or failed writes.
 */
using System;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {

        /// <summary>
        /// 保存到客户收款退款不进单据
        /// </summary>
        public virtual void SaveToBakGathering(IDataBase db, int Vchcode, ParamPayBill param)
        {
            // Gets the open receivable balances for the configured unit. GetBalanceQurey returns
            // null for an empty result, so when there are no balances nothing is saved here, not
            // even the first call below.
            DataTable Result = GetBalanceQurey(db, param.raldalinConfigErp);
            if (Result == null || Result.Rows.Count == 0)
            {
                return;
            }
            // The first p_hh_SaveToBakGathering call has no source bill (nvchcode 0) and zero
            // amounts, and szfctypeid "00001" is set only here. The per-row calls below leave
            // szfctypeid empty and pass the real bill and amount instead.
            db.AddInParam("nvchcode", 0);
            db.AddInParam("ngatheringvchcode", Vchcode);
            db.AddInParam("ntype", 1);//1收款2退款
            db.AddInParam("lsfee", 0);
            db.AddInParam("dtotal", 0);
            db.AddInParam("dfctotal", 0);
            db.AddInParam("nfcrate", 1);
            db.AddInParam("dpendtotal", 0);
            db.AddInParam("szbtypeid", "");
            db.AddInParam("szfctypeid", "00001");
            db.AddInParam("szworkuniqueid", "");
            db.ExecProc("p_hh_SaveToBakGathering");
            DataRow[] dataRow = null;
            decimal money;
            // money0 is the part of param.total still left to allocate; only rows whose amount
            // comes from their balance use it up.
            decimal money0 = param.total.ToDecimalIfNull(0);
            foreach (var item in param.ERPBillNos)
            {
                // Single quotes are doubled so a bill number that contains one still forms a valid
                // DataTable.Select filter; a null number is matched as an empty string.
                dataRow = Result.Select("Number='" + (item.erpBillNo ?? "").Replace("'", "''") + "'");//根据单号查询余额

                // Bill numbers with no open balance row are skipped without any call.
                if (dataRow == null || dataRow.Count() == 0)
                {
                    continue;
                }
                foreach (DataRow rowItem in dataRow)
                {
                    // An explicit positive amount on the bill number is used for every matching
                    // row and leaves money0 untouched.
                    if (item.money.ToDecimalIfNull(0) > 0)
                    {
                        money = item.money.ToDecimalIfNull(0);
                    }
                    else
                    {
                        // Otherwise the row's balance is used, capped by what remains of the
                        // total. Example: total 100 with balances 60 then 70 gives 60 (money0 40),
                        // then 70-30=40 (money0 set to 0), and any later balance-driven row gets
                        // 0.
                        money = rowItem["BalanceTotal"].ToDecimalIfNull(0);
                        money0 = money0 - money;
                        if (money0 < 0)
                        {
                            money = money - Math.Abs(money0);
                            money0 = 0;
                        }
                    }

                    // One call per matched balance row links that bill's Vchcode and lsfee to the
                    // gathering voucher, with the computed amount in both dtotal and dfctotal at
                    // rate 1.
                    db.AddInParam("nvchcode", rowItem["Vchcode"]);
                    db.AddInParam("ngatheringvchcode", Vchcode);
                    db.AddInParam("ntype", 1);//1收款2退款
                    db.AddInParam("lsfee", rowItem["lsfee"]);
                    db.AddInParam("dtotal", money);
                    db.AddInParam("dfctotal", money);
                    db.AddInParam("nfcrate", 1);
                    db.AddInParam("dpendtotal", 0);
                    db.AddInParam("szbtypeid", param.raldalinConfigErp.BTypeId);
                    db.AddInParam("szfctypeid", "");
                    db.AddInParam("szworkuniqueid", "");
                    db.ExecProc("p_hh_SaveToBakGathering");
                }
            }
        }

        /// <summary>
        /// 获取供应商 
        /// </summary>
        public virtual System.Data.DataTable GetAtype(IDataBase db)
        {
            // Every argument is a constant, so the procedure gets the same parameters on each
            // call; the result is whatever p_BS_BaseSelectorQuery returns for basetype "a", qtype
            // "Tree" under parent "00000".
            db.AddInParam("nmode", 0);
            db.AddInParam("displaystop", 0);
            db.AddInParam("subjecttype", 29);
            db.AddInParam("repalce", 0);
            db.AddInParam("ptypetype", 0);
            db.AddInParam("baseunit", 0);
            db.AddInParam("usesl", 0);
            db.AddInParam("goodsorderid", -1);
            db.AddInParam("vchtype", 0);
            db.AddInParam("usedtype", 0);
            db.AddInParam("splitespecial", 0);
            db.AddInParam("syncrec", 0);
            db.AddInParam("billtype", 0);
            db.AddInParam("nozero", 0);
            db.AddInParam("acnoatypevchtype", 0);
            db.AddInParam("isstock", 0);
            db.AddInParam("ptypeitem", 0);
            db.AddInParam("costmode", -2);
            db.AddInParam("bhavetotal", 0);
            db.AddInParam("bhaveqty", 0);
            db.AddInParam("qtype", "Tree");
            db.AddInParam("basetype", "a");
            db.AddInParam("custom1", "");
            db.AddInParam("custom2", "");
            db.AddInParam("pcustom2", "");
            db.AddInParam("parid", "00000");
            db.AddInParam("kwtypeid", "");
            db.AddInParam("find_type", "");
            db.AddInParam("find_param1", "");
            db.AddInParam("find_param2", "");
            db.AddInParam("isweight", "");
            db.AddInParam("szsavemenid", "");
            db.AddInParam("operatorid", "00000");
            db.AddInParam("szptypeid", "");
            db.AddInParam("szktypeid", "");
            db.AddInParam("szbtypeid", "");
            db.AddInParam("sdate", "");
            db.AddInParam("listtype", "ALL");
            return db.GetDataTableByProc("p_BS_BaseSelectorQuery");
        }

        /// <summary>
        /// 获取收付款单
        /// </summary>
        public virtual DataTable GetBalanceQurey(IDataBase db, RaldalinConfigErp configErp)
        {
            // Parameters are cleared first so values left on db by an earlier call are not sent to
            // CW_zz_GetVocherBalance.
            db.ClearParam();
            // Filters by the configured unit (configErp.BTypeId) and currency "00001"; dates,
            // number, summary and comment are passed as empty strings.
            db.AddInParam("vchtype", 4);//应收
            db.AddInParam("billbalancemode", 0);
            db.AddInParam("btypeid", configErp.BTypeId);
            db.AddInParam("etypeid", "");
            db.AddInParam("StartDate", "");
            db.AddInParam("enddate", "");
            db.AddInParam("operatorid", "00000");
            db.AddInParam("number", "");
            db.AddInParam("summary", "");
            db.AddInParam("comment", "");
            db.AddInParam("fctypeid", "00001");
            DataTable Result = db.GetDataTableByProc("CW_zz_GetVocherBalance");
            // An empty result is returned as null, so callers need only the null-or-zero-rows
            // check.
            if (Result == null || Result.Rows.Count == 0)
            {
                return null;
            }
            // Parameters are cleared again after a successful query so they do not carry into the
            // caller's next procedure call.
            db.ClearParam();
            return Result;
        }
        #region IWMS Members

        /// <summary>
        /// 添加采购订单
        /// </summary>
        /// <returns></returns>
        public virtual bool AddErpBuyOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, string erpNumber,
                                 int shopId)
        {
            // Guards against a repeated callback: if a bill numbered erpNumber already exists, the
            // method stops with StopCallBack and that number instead of creating a second bill.
            DataSet dt = GetOrderInfo(db, erpNumber, BuyVchtype);
            if (dt != null && dt.Tables != null && dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            }
            // The source purchase order is loaded as voucher type 7 and needs at least two tables,
            // the header in Tables[0] and the lines in Tables[1].
            dt = GetOrderInfo(db, param.ERPBillNo, 7);
            if (dt == null || dt.Tables == null || dt.Tables.Count < 2)
                throw new WMSException(-2, "未找到采购订单相关信息！");
            DataTable indexTable = dt.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
                throw new WMSException(-2, "未找到采购订单明细相关信息！");

            // Orders that are completed (OrderOver) or terminated (UserOver) are rejected with
            // StopCallBack. Both values are cast straight to int, so these columns must hold
            // integers.
            if ((int)indexTable.Rows[0]["OrderOver"] != 0)
                throw new WMSException(StopCallBack, "采购订单已完成，不能再次回写！");
            if ((int)indexTable.Rows[0]["UserOver"] != 0)
                throw new WMSException(StopCallBack, "采购订单已终止执行，不能再次回写！");



            // Tables[1] is passed as the line table to both AddIndexParam and AddDetialParam.
            System.Data.DataTable Xw_ndxVsfTable = dt.Tables[1];

            // The loaded order is kept as JSON on raldalinUpOrder before anything is written.
            raldalinUpOrder.ErpBillOriginalInfo = dt.GetJsonByObj();
            // The ERP config is resolved from the shop, the storage number and the order's own
            // ktypeid, then stored on param, which is passed to the helpers below.
            param.raldalinConfigErp = GetErpConfig(db, new ParamConfig
            {
                shopId = shopId,
                storageNo = param.storageNo,
                erpBillKtypeId = indexTable.Rows[0]["ktypeid"].ToString()
            }, param.RaldalinConfig);
            // ddHTotal is ABS(SUM(total)) of the order's lines with usedtype 2 or 3. It is used
            // only when no BakDlyOrder line for this Vchcode has a non-zero toqty and no BakDly
            // row with vchtype 11 or 34 has the order as OrderCode; otherwise it is 0. It is read
            // before the new bill is written and is handed to AddDetialParam.
            decimal ddHTotal = db.GetDecimal(string.Format("if((SELECT COUNT(1) FROM BakDlyOrder  WHERE Vchcode={0} AND toqty<>0)=0) " +
                    "begin SELECT  ABS(SUM (total))  FROM BakDlyOrder  WHERE  Vchcode={1} AND vchtype={2} AND usedtype IN (2,3) AND Vchcode NOT IN(SELECT OrderCode FROM BakDly WHERE OrderCode={3} AND vchtype IN(11,34)) end else begin select 0 end",
                indexTable.Rows[0]["vchcode"], indexTable.Rows[0]["vchcode"], indexTable.Rows[0]["VchType"], indexTable.Rows[0]["vchcode"]));
            // The header is written first, and its returned Vchcode is the key the lines are
            // written under; 0 or less means failure.
            int Vchcode = AddIndexParam(db, indexTable, Xw_ndxVsfTable, param, erpNumber, BuyVchtype, shopId);
            if (Vchcode <= 0)
            {
                throw new WMSException(-2, "添加采购主表失败");
            }
            // A non-empty message from the detail step means failure and is thrown with code -2.
            string Msg = AddDetialParam(db, indexTable, Xw_ndxVsfTable, param, Vchcode, BuyVchtype, shopId, ddHTotal);
            if (!string.IsNullOrEmpty(Msg))
                throw new WMSException(-2, Msg);
            return true;
        }

        /// <summary>
        /// 采购入库单
        /// </summary>
        /// <returns></returns>
        public virtual bool AddErpBuy(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            // Loads the existing purchase bill by param.ERPBillNo and updates that bill in place
            // instead of creating a new one.
            DataSet dt = GetOrderInfo(db, param.ERPBillNo, BuyVchtype);
            if (dt == null || dt.Tables == null || dt.Tables.Count < 2)
                throw new WMSException(-2, "未找到采购单相关信息！");
            DataTable indexTable = dt.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
                throw new WMSException(-2, "未找到采购单明细相关信息！");
            // A draft value of "2" means the bill is already posted, so the method stops with
            // StopCallBack and the bill number.
            if (indexTable.Rows[0]["draft"].ToString() == "2")
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);//该单据已过账
            }
            DataTable detailTable = dt.Tables[1];

            raldalinUpOrder.ErpBillOriginalInfo = dt.GetJsonByObj();
            // The lines are written onto the bill's own Vchcode; a returned message means failure.
            string Msg = updateOrder(db, indexTable, detailTable, param, indexTable.Rows[0]["Vchcode"].ToInt32IfNull(), BuyVchtype, shopId);
            if (!string.IsNullOrEmpty(Msg))
                throw new WMSException(-2, Msg);

            // Then the summary or comment, as chosen by SummaryOrComment, is set from
            // strBackRemark plus the callback remark, with the bill's current summary and comment
            // passed along.
            UpdateBillSummaryOrComment(db, indexTable.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, indexTable.Rows[0]["summary"].ToString(), indexTable.Rows[0]["Comment"].ToString());
            return true;
        }

        /// <summary>
        /// 销售退货单
        /// </summary>
        /// <returns></returns>
        public virtual bool AddErpSaleOrderReturnOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            // Same update-in-place flow as AddErpBuy, for SaleReturnVchtype bills.
            DataSet dt = GetOrderInfo(db, param.ERPBillNo, SaleReturnVchtype);
            if (dt == null || dt.Tables == null || dt.Tables.Count < 2)
                throw new WMSException(-2, "未找到销售退货单相关信息！");
            DataTable indexTable = dt.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
                throw new WMSException(-2, "未找到销售退货单明细相关信息！");

            if (indexTable.Rows[0]["draft"].ToString() == "2")
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }
            DataTable detailTable = dt.Tables[1];

            raldalinUpOrder.ErpBillOriginalInfo = dt.GetJsonByObj();
            string Msg = updateOrder(db, indexTable, detailTable, param, indexTable.Rows[0]["Vchcode"].ToInt32IfNull(),
                  SaleReturnVchtype, shopId);
            if (!string.IsNullOrEmpty(Msg))
                throw new WMSException(-2, Msg);

            UpdateBillSummaryOrComment(db, indexTable.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment,
                strBackRemark + param.remark, indexTable.Rows[0]["summary"].ToString(), indexTable.Rows[0]["Comment"].ToString());
            return true;
        }

        /// <summary>
        /// 生成其他入库
        /// </summary>
        /// <returns></returns>
        public virtual bool AddErpOtherInOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {

            // Same update-in-place flow as AddErpBuy, for OtherInOrderVchtype bills.
            DataSet dt = GetOrderInfo(db, param.ERPBillNo, OtherInOrderVchtype);
            if (dt == null || dt.Tables == null || dt.Tables.Count < 2)
                throw new WMSException(-2, "未找到其他入库单相关信息！");
            DataTable indexTable = dt.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
                throw new WMSException(-2, "未找到其他入库单明细相关信息！");

            if (indexTable.Rows[0]["draft"].ToString() == "2")
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }
            DataTable detailTable = dt.Tables[1];

            raldalinUpOrder.ErpBillOriginalInfo = dt.GetJsonByObj();
            string Msg = updateOrder(db, indexTable, detailTable, param, indexTable.Rows[0]["Vchcode"].ToInt32IfNull(), OtherInOrderVchtype, shopId);
            if (!string.IsNullOrEmpty(Msg))
                throw new WMSException(-2, Msg);

            UpdateBillSummaryOrComment(db, indexTable.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, indexTable.Rows[0]["summary"].ToString(), indexTable.Rows[0]["Comment"].ToString());
            return true;
        }

        /// <summary>
        /// 添加销售订单
        /// </summary>
        /// <returns></returns>
        public virtual bool AddErpSalesOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, string erpNumber, int shopId, out string saleVchcode)
        {
            // saleVchcode stays "0" unless the whole method succeeds.
            saleVchcode = "0";
            // Duplicate guard on erpNumber as a SalenVchtype bill, as in AddErpBuyOrder.
            DataSet dt = GetOrderInfo(db, erpNumber, SalenVchtype);
            if (dt != null && dt.Tables != null && dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            }
            // The source sales order is loaded as voucher type 8.
            dt = GetOrderInfo(db, param.ERPBillNo, 8);

            if (dt == null || dt.Tables == null || dt.Tables.Count < 2)
                throw new WMSException(-2, "未找到销售订单相关信息！");
            DataTable indexTable = dt.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
                throw new WMSException(-2, "未找到销售订单明细相关信息！");
            if ((int)indexTable.Rows[0]["OrderOver"] != 0)
                throw new WMSException(StopCallBack, "销售订单已完成，不能再次回写！");
            if ((int)indexTable.Rows[0]["UserOver"] != 0)
                throw new WMSException(StopCallBack, "销售订单已终止执行，不能再次回写！");

            raldalinUpOrder.ErpBillOriginalInfo = dt.GetJsonByObj();
            System.Data.DataTable detailTable = dt.Tables[1];
            param.raldalinConfigErp = GetErpConfig(db, new ParamConfig
            {
                shopId = shopId,
                storageNo = param.storageNo,
                erpBillKtypeId = indexTable.Rows[0]["ktypeid"].ToString()
            }, param.RaldalinConfig);
            // Same ddHTotal rule as in AddErpBuyOrder, computed from the sales order.
            decimal ddHTotal = db.GetDecimal(string.Format("if((SELECT COUNT(1) FROM BakDlyOrder WHERE Vchcode={0} AND toqty<>0)=0) begin " +
                "SELECT  ABS(SUM (total))  FROM BakDlyOrder  WHERE  Vchcode={1} AND vchtype={2} AND usedtype IN (2,3) AND Vchcode NOT IN(SELECT OrderCode FROM BakDly WHERE OrderCode={3} AND vchtype IN(11,34)) end else begin select 0 end",
                indexTable.Rows[0]["vchcode"], indexTable.Rows[0]["vchcode"], indexTable.Rows[0]["VchType"], indexTable.Rows[0]["vchcode"]));

            int Vchcode = AddIndexParam(db, indexTable, detailTable, param, erpNumber, SalenVchtype, shopId);
            if (Vchcode <= 0)
            {
                throw new WMSException(-2, "添加销售单主表失败");
            }

            // Tables[2] goes to UpdateXwNdxVsf with the new Vchcode, after the header is written
            // and before the lines.
            DataTable Xw_ndxVsf = dt.Tables[2];
            UpdateXwNdxVsf(db, param, shopId, Xw_ndxVsf, Vchcode, 8, 2);
            string Msg = AddDetialParam(db, indexTable, detailTable, param, Vchcode, SalenVchtype, shopId, ddHTotal);
            if (!string.IsNullOrEmpty(Msg))
                throw new WMSException(-2, Msg);
            saleVchcode = Vchcode.ToString();
            return true;
        }

        /// <summary>
        /// Copies the callback's logistics number and company into the columns named by the shop's
        /// UpOrderSetup, then saves the table through AddNdxVsf. LogisticsNo and MoveMode are
        /// column names, not values: if LogisticsNo names column X, then both X and X_name receive
        /// param.TMSBillNo.
        /// </summary>
        protected virtual void UpdateXwNdxVsf(IDataBase db, ParamCallBack param, int shopId,
         DataTable Xw_ndxVsf, int vchcode, int vchType, int orderType)
        {
            RaldalinDal qctdal = new RaldalinDal();
            UpOrderSetup setup = qctdal.GetUpOrderSetupByOrderCode(db, shopId, vchType.ToString(), orderType);//获取物流信息
            // With no setup for this shop, voucher type and order type, nothing is written and the
            // parameters are left as they are.
            if (setup == null)
            {
                return;
            }
            string LogisticsNo = setup.LogisticsNo;
            string TMSCompany = setup.MoveMode;
            if (Xw_ndxVsf != null && Xw_ndxVsf.Rows.Count > 0)
            {
                // An existing row is pointed at the new bill, and its vchtype is set to
                // SalenVchtype, not to the vchType argument.
                Xw_ndxVsf.Rows[0]["Vchcode"] = vchcode;
                Xw_ndxVsf.Rows[0]["vchtype"] = SalenVchtype;
                // A column is written only when both its configured name and the callback value
                // are non-empty.
                if (!LogisticsNo.IsNullOrEmpty() && !param.TMSBillNo.IsNullOrEmpty())
                {
                    Xw_ndxVsf.Rows[0][LogisticsNo] = param.TMSBillNo;
                    Xw_ndxVsf.Rows[0][LogisticsNo + "_name"] = param.TMSBillNo;
                }
                if (!TMSCompany.IsNullOrEmpty() && !param.TMSBillCompany.IsNullOrEmpty())
                {
                    Xw_ndxVsf.Rows[0][TMSCompany] = param.TMSBillCompany;
                    Xw_ndxVsf.Rows[0][TMSCompany + "_name"] = param.TMSBillCompany;
                }
            }
            else
            {
                // With no existing row, a new row is built from the table's schema.
                DataRow dtNewRow = Xw_ndxVsf.NewRow();
                dtNewRow["Vchcode"] = vchcode;
                dtNewRow["vchtype"] = SalenVchtype;
                if (!LogisticsNo.IsNullOrEmpty() && !param.TMSBillNo.IsNullOrEmpty())
                {
                    dtNewRow[LogisticsNo] = param.TMSBillNo;
                    dtNewRow[LogisticsNo + "_name"] = param.TMSBillNo;
                }
                if (!TMSCompany.IsNullOrEmpty() && !param.TMSBillCompany.IsNullOrEmpty())
                {
                    dtNewRow[TMSCompany] = param.TMSBillCompany;
                    dtNewRow[TMSCompany + "_name"] = param.TMSBillCompany;
                }
                // An unassigned DataRow field reads as DBNull.Value, not null, so the row is added
                // whenever at least one of the two column names is configured.
                if ((!LogisticsNo.IsNullOrEmpty() && dtNewRow[LogisticsNo] != null) || (!TMSCompany.IsNullOrEmpty() && dtNewRow[TMSCompany] != null))
                {
                    Xw_ndxVsf.Rows.Add(dtNewRow);
                }
            }
            if (Xw_ndxVsf != null && Xw_ndxVsf.Rows.Count > 0)
            {
                AddNdxVsf(db, Xw_ndxVsf);
            }
            // Parameters are cleared so the next procedure call starts empty.
            db.ClearParam();
        }

        /// <summary>
        /// 销售出库单 
        /// </summary>
        /// <returns></returns>
        public virtual bool AddErpSale(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            // Update-in-place flow for SalenVchtype bills, as in AddErpBuy.
            DataSet dt = GetOrderInfo(db, param.ERPBillNo, SalenVchtype);
            if (dt == null || dt.Tables == null || dt.Tables.Count < 2)
                throw new WMSException(-2, "未找到销售单相关信息！");
            DataTable indexTable = dt.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
                throw new WMSException(-2, "未找到销售单明细相关信息！");

            if (indexTable.Rows[0]["draft"].ToString() == "2")
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);//该单据已过账
            }
            DataTable detailTable = dt.Tables[1];

            raldalinUpOrder.ErpBillOriginalInfo = dt.GetJsonByObj();
            string Msg = updateOrder(db, indexTable, detailTable, param, indexTable.Rows[0]["Vchcode"].ToInt32IfNull(), SalenVchtype, shopId);
            if (!string.IsNullOrEmpty(Msg))
                throw new WMSException(-2, Msg);

            UpdateBillSummaryOrComment(db, indexTable.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, indexTable.Rows[0]["summary"].ToString(), indexTable.Rows[0]["Comment"].ToString());
            return true;
        }

        /// <summary>
        /// 采购退货
        /// </summary>
        /// <returns></returns>
        public virtual bool AddErpBuyOrderReturn(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            // Purchase return bills are looked up as voucher type 6, and 6 is also passed to
            // updateOrder.
            DataSet dt = GetOrderInfo(db, param.ERPBillNo, 6);
            if (dt == null || dt.Tables == null || dt.Tables.Count < 2)
                throw new WMSException(-2, "未找到采购退货单相关信息！");
            DataTable indexTable = dt.Tables[0];
            if (indexTable == null || indexTable.Rows.Count <= 0)
                throw new WMSException(-2, "未找到采购退货单明细相关信息！");

            if (indexTable.Rows[0]["draft"].ToString() == "2")
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }
            DataTable detailTable = dt.Tables[1];

            raldalinUpOrder.ErpBillOriginalInfo = dt.GetJsonByObj();
            string Msg = updateOrder(db, indexTable, detailTable, param, indexTable.Rows[0]["Vchcode"].ToInt32IfNull(), 6, shopId);
            if (!string.IsNullOrEmpty(Msg))
                throw new WMSException(-2, Msg);

            UpdateBillSummaryOrComment(db, indexTable.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, indexTable.Rows[0]["summary"].ToString(), indexTable.Rows[0]["Comment"].ToString());
            return true;
        }

        #endregion
    }
}
