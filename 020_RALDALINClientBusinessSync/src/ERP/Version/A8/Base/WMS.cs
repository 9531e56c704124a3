/*
 * Takes callbacks from a warehouse system and writes the results back into the ERP's bill tables.
 * For a purchase receipt, BillCallBack finds the draft bill and then SetCustomField upserts the
 * callback values into Custom_BillIndex. When configured, BackToPass then posts the bill through
 * the auditing procedures, and BuyWarehouseCallBack records a Synced or FailSync upload status.
 * For a purchase order, BuyOrderCallBack runs GetBuyOrderIndexInfo, AddBuyBillIndex,
 * GetBuyOrderBillInfo, AddBuyBillDetail and AddWMSInfoByIndexId inside one transaction, and it
 * reports the outcome as a string rather than an exception. Every step queues named parameters on
 * the shared IDataBase object before it runs its SQL or procedure, so the order of calls decides
 * which parameters each statement sees.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Business.Sync.CustomEx;
    using global::RALDALIN.Client.Business.Sync.RALDALIN;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIParam;

    public partial class WMS : IWMS
    {
        #region
        /// <summary>
        /// Bill-type codes are kept as strings because they are bound directly as SQL and procedure
        /// parameters; callers that need an int parse them, as BuyWarehouseCallBack does.
        /// CombinationProductSaleType and CombinationProductSaleOrderType share the value 12, so
        /// the code alone cannot tell those two apart.
        /// </summary>
        public const string BuyBilltype = "34";//采购入库单类型
        public const string BuyOrderBilltype = "301";//采购订单类型
        public const string BuyOrderReturnBilltype = "6";//采购退货单类型
        public const string SaleBilltype = "11";//销售出库单单类型
        public const string SaleOrderBilltype = "300";//销售订单类型
        public const string SaleOrderReturnBilltype = "45";//退货申请单类型
        public const string TransferOrderBilltype = "17";//调拨单类型
        public const string TransferOrderBilltype2 = "21";//调拨单类型
        public const string OtherInOrderVchtype = "201";//其他入库单类型
        public const string OtherOutOrderVchtype = "202";//其他出库单类型
        public const string ReceiveOrderVchtype = "126";//领料单类型
        public const string GiveOrderVchtype = "139";//发货单类型
        public const string DisAndAssVchtype = "16";//组装拆卸单类型
        protected const string LossReportBillType = "9";//盘点单类型
        public const string OverflowBillType = "14";//报溢单类型
        public const string InventoryType = "306";//库存成本调整类型
        public const string PaymentBillType = "4";//付款单类型
        public const string BuyGoodsExchangeType = "161";//采购换货出库类型
        public const string SaleGoodsExchangeType = "160";//销售换货入库类型
        public const string StypeTransferOutBilltype = "187";//转仓单/店铺转仓单出库单
        public const string StypeTransferInBilltype = "188";//转仓单/店铺转仓单入库单
        public const string EntrustOutBillType = "140";//委托出库单类型
        public const string EntrustOutBackBillType = "142";//委托出库退回类型
        public const string BeEntrustInBillType = "144"; //受托入库单据类型
        public const string BeEntrustInBackBillType = "146"; //受托入库退货类型
        public const string CombinationProductSaleType = "12";//卖场销售出库
        public const string CombinationProductSaleOrderType = "12";//组合产品销售订单
        public const string CombinationProductSaleReturnType = "46";//组合产品销售订单退货申请单
        public const string BorrowOrderType = "71";//借货单类型     
        public const string BorrowOutOrderType = "72";//出借出及退货申请类型 
        public const string LoanOutOrderType = "87";//借出出库单类型 
        public const string LoanOutInOrderType = "88";//借出入库类型 
        #endregion 回写方法
        /// <summary>
        /// 删除草稿数量
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="billNumberId">单号ID</param>
        /// <param name="billType">单据类型</param>
        public virtual void DelDraftQTY(IDataBase db, int billNumberId, int billType)
        {
            // The parameters sit on the shared db object until the next ExecProc, so both must be
            // added before the procedure call. Here billType is an int, while the callback methods
            // pass it as a string.
            db.AddInParam("BillNumberID", billNumberId);
            db.AddInParam("BillType", billType);
            db.ExecProc("GP_AuditingORDel_DraftQTY");
        }
        /// <summary>
        /// 单据回写
        /// </summary>
        protected virtual void BillCallBack(IDataBase db,int shopId,string billType, ParamCallBack param)
        {
            // The ERP number locates the bill, and the WMS number is later appended to
            // SysDiy17_head, so a blank value in either one ends the callback before any lookup.
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
            {
                throw new BusinessException("请传入单号信息");
            }
            string billNo = param.ERPBillNo;

            // The lookup matches both number and type, so an ERP number that belongs to another
            // bill type also gives null and is rejected as an incorrect number.
            DataRow dtTemp = GetDraftBillIndexId(db, billNo, billType);
            if (dtTemp == null)
            {
                throw new BusinessException("ERP单据编号不正确!");
            }
            // A draft value of 0 means the bill is no longer a draft, so the method returns
            // without writing or posting anything. BuyWarehouseCallBack still records that case as
            // Synced.
            if (dtTemp["draft"].ToString() == "0")
            {
                return;
            }
            // BillNumberId is the key used by Custom_BillIndex and by every posting procedure
            // below.
            int billIndexId = dtTemp["BillNumberId"].ToInt32IfNull();

            var callbackConfig = GetUpBillConfig(db, shopId, billType,-1);

            // A missing upload config is an error, but a config whose CallBackSetting is null ends
            // the callback quietly, with no fields written and no posting.
            if (callbackConfig == null)
            {
                throw new BusinessException("单据上载配置为空");
            }
            if (callbackConfig.CallBackSetting == null)
            {
                return;
            }

            //回写字段
            this.SetCustomField(db, billIndexId, billType, callbackConfig, param);

            ///过账处理
            BillAotuPass(db, billIndexId, billType, callbackConfig);
        }

        /// <summary>
        /// 采购入库单回写
        /// </summary>
        public override string BuyWarehouseCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // On success the upload record is marked Synced, with the ERP number as its message.
            // On any exception it is marked FailSync with the exception text, and the exception is
            // rethrown so the caller still sees the failure.
            try
            {
                BillCallBack(db, shopID, WMS.BuyBilltype, param);
                UpdateUpOrder(db, param.ERPBillNo, param.WMSBillNo, shopID, WMS.BuyBilltype.ToInt32IfNullOrEmpty(0), 1, (int)global::RALDALIN.Client.Model.Enum.EnumUpOrderStatus.Synced, param.ERPBillNo, "");
                return param.ERPBillNo;
            }
            catch (Exception e)
            {
                UpdateUpOrder(db, param.ERPBillNo, param.WMSBillNo, shopID, WMS.BuyBilltype.ToInt32IfNullOrEmpty(0), 1, (int)global::RALDALIN.Client.Model.Enum.EnumUpOrderStatus.FailSync, e.Message, "");
                throw;
            }
        }
        /// <summary>
        /// Each configured CallBackSetting value is used both as a column name in the SQL text and
        /// as a parameter name, so it must name an existing Custom_BillIndex column. Only columns
        /// collected in billFields are touched, and all other columns of an existing row keep their
        /// values.
        /// </summary>
        private void SetCustomField(IDataBase db, int billIndexId, string billType, RaldalinUpOrderBillConfig callbackConfig, ParamCallBack param)
        {
            var setting = callbackConfig.CallBackSetting;

            //检查是否存在
            string sqlExist = "select * from Custom_BillIndex where BIllId=@BillId and BillType=@BillType";
            db.AddInParam("BillId", billIndexId);
            db.AddInParam("BillType", billType);
            // A null row means the bill has no custom row yet, which selects the insert branch
            // below; otherwise the row is updated in place.
            var billDr = db.GetDataRow(sqlExist);//单据的回写行
            var billFields = new List<string>();//本次回写关联的字段

            //送货方式
            if (!setting.MoveMode.IsNullOrWhiteSpace() && !param.TMSBillCompany.IsNullOrWhiteSpace())
            {
                billFields.Add(setting.MoveMode);
                db.AddInParam(setting.MoveMode, param.TMSBillCompany);
            }

            //客户单号
            if (!setting.ContactsAdd.IsNullOrWhiteSpace() && !param.TMSBillNo.IsNullOrWhiteSpace())
            {
                // The TMS number can reach two columns: the ContactsAdd column here, and
                // SysDiy18_head further down unless ContactsAdd is itself SysDiy18_head.
                billFields.Add(setting.ContactsAdd);
                db.AddInParam(setting.ContactsAdd, param.TMSBillNo);
            }

            //司机姓名
            if (!setting.ContactsName.IsNullOrWhiteSpace() && !param.driver.IsNullOrWhiteSpace())
            {
                billFields.Add(setting.ContactsName);
                db.AddInParam(setting.ContactsName, param.driver);
            }

            //司机电话
            if (!setting.ContactsMobile.IsNullOrWhiteSpace() && !param.driverPhone.IsNullOrWhiteSpace())
            {
                billFields.Add(setting.ContactsMobile);
                db.AddInParam(setting.ContactsMobile, param.driverPhone);
            }

            //回写字段不为空时：回写标记
            if (!setting.CallBackMark.IsNullOrWhiteSpace())
            {
                // The mark is written whenever a column is configured, whatever the other values
                // are. So a configured CallBackMark always gives at least one field to write.
                billFields.Add(setting.CallBackMark);
                db.AddInParam(setting.CallBackMark, "【已回写】");
            }

            //Wms单号,如果已经存在则追加
            //SysDiy17_head
            if (!billFields.Contains("SysDiy17_head") && !param.WMSBillNo.IsNullOrWhiteSpace())//没有配置新字段，视操作单
            {
                string oldValue = billDr?["SysDiy17_head"]?.ToString();
                if (!string.IsNullOrEmpty(oldValue))
                {
                    oldValue += ",";
                }
                oldValue = oldValue + param.WMSBillNo;
                billFields.Add("SysDiy17_head");
                db.AddInParam("SysDiy17_head", oldValue);
            }

            //Tms单号,如果已经存在则追加
            //SysDiy18_head
            if (!billFields.Contains("SysDiy18_head") && !param.TMSBillNo.IsNullOrWhiteSpace())//没有配置新字段，视操作单
            {
                string oldValue = billDr?["SysDiy18_head"]?.ToString();
                if (!string.IsNullOrEmpty(oldValue))
                {
                    oldValue += ",";
                }
                oldValue = oldValue + param.TMSBillNo;
                billFields.Add("SysDiy18_head");
                db.AddInParam("SysDiy18_head", oldValue);
            }

            //如果没有可修改的字段直接返回
            if (!billFields.Any())
            {
                return;
            }

            db.AddInParam("BillId", billIndexId);
            db.AddInParam("BillType", billType);

            if (billDr != null)//update
            {
                // For fields A and SysDiy17_head, the SET list becomes
                // A=@A,SysDiy17_head=@SysDiy17_head, and each name matches a parameter added
                // above.
                string updateFields = billFields.Select(i => i + "=@" + i).ToJoinString(',');
                sqlExist = "update Custom_BillIndex set " + updateFields + " where BillId=@BillId and BillType=@BillType;";
                db.ExecSQL(sqlExist);
            }
            else//insert
            {
                string insertFields = billFields.ToJoinString(',');
                // For the same fields, the insert lists the columns
                // BillId,BillType,A,SysDiy17_head with the values
                // @BillId,@BillType,@A,@SysDiy17_head.
                string insertValues = billFields.Select(i => "@" + i).ToJoinString(',');
                sqlExist = "insert into Custom_BillIndex (BillId,BillType," + insertFields + ") values (@BillId,@BillType," + insertValues + ");";
                db.ExecSQL(sqlExist);
            }
        }
        /// <summary>
        /// 过账
        /// </summary>
        protected void BillAotuPass(IDataBase db,int billIndexId, string billType,RaldalinUpOrderBillConfig billConfig)
        {
            // Posting happens only when BackIsDraft equals passWithNoEditData; any other setting
            // leaves the bill as a draft. The shop id passed on comes from the config, not from
            // the caller.
            if(billConfig.CallBackSetting.BackIsDraft != CallBackDraft.passWithNoEditData)
            {
                return;
            }

            this.BackToPass(db, billIndexId,  billType,billConfig.shopID);
        }
        /// <summary>
        /// Three procedures run in sequence on one db object: a validation call, then Gp_Auditing
        /// with its output and return parameters, then GP_BatchPassPT. GP_BatchPassPT runs only
        /// after the Gp_Auditing outputs show neither a failing item nor a listed error code.
        /// </summary>
        public virtual void BackToPass(IDataBase db,int billIndexId,string billType,int shopId)
        {
            try
            {
                db.AddInParam("BillNumberID", billIndexId);
                db.AddInParam("BillType", billType);
                db.ExecProc("GP_Valid_CostomRequired");
                
                db.AddInParam("nBillID", billIndexId);
                db.AddInParam("szCheckMan", "00001");
                db.AddInParam("chvOpID", "00001");
                db.AddInParam("billtype", billType);
                db.AddInParam("CommissionConfirm", 1);
                db.AddOutParam("szPId", System.Data.DbType.String, 1000);
                db.AddOutParam("KTypeID", System.Data.DbType.String, 1000);
                db.AddOutParam("voucherMsg", System.Data.DbType.String, 1000);
                db.AddOutParam("VipCentInfo", System.Data.DbType.String, 1000);
                db.AddOutParam("AssetMsg", System.Data.DbType.String, 1000);
                db.AddOutParam("VipCardCode", System.Data.DbType.String, 1000);
                db.AddOutParam("strReturnBillCode", System.Data.DbType.String, 1000);
                db.AddReturnParam();
                db.ExecProc("Gp_Auditing");

                //检查是否报错
                string szPId = db.GetOutParamValue<string>("szPID");

                string KTypeID = db.GetOutParamValue<string>("KTypeID");
                string voucherMsg = db.GetOutParamValue<string>("voucherMsg");
                string VipCentInfo = db.GetOutParamValue<string>("VipCentInfo");
                string AssetMsg = db.GetOutParamValue<string>("AssetMsg");
                string VipCardCode = db.GetOutParamValue<string>("VipCardCode");
                string strReturnBillCode = db.GetOutParamValue<string>("strReturnBillCode");
                string errorCode = db.GetReturnValue<string>();
                if (!string.IsNullOrEmpty(szPId))
                {
                    throw new BusinessException("【出错商品ID值：" + szPId + "】");
                }

                // The return code is mapped to a message through errorCodeMsg. A code that is
                // blank or not a key in that dictionary counts as success and goes on to the batch
                // step.
                if (!string.IsNullOrWhiteSpace(errorCode) && errorCodeMsg.ContainsKey(errorCode.ToInt()))
                {
                    //抛出异常-2,不再回写为草稿状态
                    throw new WMSException(-2, "过账失败，返回错误码：" + errorCode + "," + errorCodeMsg[errorCode.ToInt()]);
                }
                // Clearing the parameters first keeps the earlier in, out and return parameters
                // from being sent to GP_BatchPassPT along with its own two.
                db.ClearParam();
                db.AddInParam("billnumberid", billIndexId);
                db.AddInParam("billtype", billType);
                db.ExecProc("GP_BatchPassPT");
            }
            catch (WMSException e)
            {
                throw new WMSException(e.ErrorCode, e.Message);
            }            
        }

        /// <summary>
        /// 采购订单回写
        /// </summary>
        public override string BuyOrderCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // The result is a string: empty on success, otherwise a message. Exceptions raised
            // inside the try are turned into their message after a rollback, so callers must check
            // the returned text.
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
            {
                return "请传入单号信息";
            }

            var raldalinDal = new RaldalinDal();
            RaldalinConfig cfg= raldalinDal.GetRaldalinConfig(db, shopID.ToString());
            // Both configs are loaded before the transaction starts. cfg supplies the shop id for
            // number conversion, and cof is used when the detail lines are added.
            RaldalinConfigErp cof = SyncFactory.GetConfig(shopID.ToString()).GetErpType(db,cfg);
            try
            {
                // One transaction covers the header and detail inserts and the WMS info. Each
                // failure path rolls back, and the finally block destroys the transaction on every
                // exit, including returns.
                db.BeginTransaction();

                //获取真实单号（存在few）
                string erpNumber = OrderImportUtil.getErpNumber(param.ERPBillNo, cfg.shopID);

                //1.判断采购入库单是否存在
                if (this.IsExitByBuyWarehouse(db, erpNumber))
                {
                    return "采购单据已存在";
                }

              
                //3.取ERP的订单数据
                DataTable orderIndex = GetBuyOrderIndexInfo(db, param.ERPBillNo);
                if (orderIndex == null || orderIndex.Rows.Count < 1)
                {
                    db.RollbackTransaction();
                    return "未找到采购订单相关信息！";
                }

                //新建配置替换新仓库ID
                ParamConfig paramConfig = new ParamConfig();
                paramConfig.shopId = shopID;
                paramConfig.storageNo = param.storageNo;
                paramConfig.erpBillKtypeId = orderIndex.Rows[0]["KtypeId"].ToString();                
                param.raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);
                //4.添加采购入库单
                int orderIndexId = this.AddBuyBillIndex(db, cfg, orderIndex, param);              
                // A result of -1 is reported as an existing receipt, and any other value below 1
                // as a failed insert. Both cases roll back.
                if (orderIndexId == -1)
                {
                    db.RollbackTransaction();
                    return "采购入库单已存在！单据编号："+param.ERPBillNo;
                }

                if (orderIndexId < 1)
                {
                    db.RollbackTransaction();
                    return "采购入库单插入失败！";
                }
                //5.取ERP订单明细
                DataTable orderBill = this.GetBuyOrderBillInfo(db, orderIndex.Rows[0]["billNumberId"].ToString());
                if (orderBill == null || orderBill.Rows.Count < 1)
                {
                    db.RollbackTransaction();
                    return "未找到采购订单相关明细信息！";
                }

                //6.添加采购入库单明细
                string msg = this.AddBuyBillDetail(db, cfg, cof, orderIndexId, orderBill);
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    return msg + " 单据编号：" + param.ERPBillNo;
                }

                //添加WMS信息
                msg = AddWMSInfoByIndexId(db, orderIndexId, WMS.BuyBilltype, param.WMSBillNo);
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    return msg + " 单据编号：" + param.ERPBillNo;
                }

                // The commit happens only after the header, the lines and the WMS info have all
                // succeeded.
                db.CommitTransaction();
                return "";
            }
            catch (Exception err)
            {
                db.RollbackTransaction();
                return err.Message;
            }
            finally
            {
                db.DestroyTransaction();
            }
        }

        /// <summary>
        /// The query filters on Billcode alone, so every OrderIndex row with that code is returned,
        /// and BuyOrderCallBack uses only the first.
        /// </summary>
        protected virtual DataTable GetBuyOrderIndexInfo(IDataBase db, string ERPBillNo)
        {
            string sql = @"SELECT a.billNumberId,a.billtype,a.BillDate,a.Billcode,a.[comment],a.btypeid,a.etypeid,a.ktypeid,a.period,
                                        a.totalqty,a.Stypeid,a.atypeID,a.DtypeId,a.TEL,a.PackWay,a.Tax,a.WayBillCode,a.[explain],a.etypeid2,a.totalmoney,
                                        a.IfAudit,a.Ntotalmoney,a.ntotalinmoney,a.redWord,a.totalinmoney,a.CID,a.Checke
                                      from OrderIndex a 
                                      where a.Billcode=@Billcode;";
            db.AddInParam("Billcode", ERPBillNo);
            db.AddInParam("billtype", WMS.BuyOrderBilltype);
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Creates the receipt header as a draft dated today, copying most columns from the first
        /// order row. The select-where-not-exists form inserts nothing if a bill of the
        /// purchase-receipt type already has the same BillCode or UF5. When ErpOrderNo is empty,
        /// the code is derived from the order's BillCode.
        /// </summary>
        public virtual int AddBuyBillIndex(IDataBase db, RaldalinConfig cfg, DataTable orderIndex, ParamCallBack param, string ErpOrderNo = "", int alertDay = 9999)
        {
            // The caller must pass at least one row, because Rows[0] is read without a count
            // check.
            DataRow dr = orderIndex.Rows[0];            
            string BillCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                BillCode = OrderImportUtil.getErpNumber(dr["BillCode"].ToString(), cfg.shopID);
            }
            string sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,UF5)
                        select * from ( select @btypeid as c1, @etypeid as c2, @ktypeid as c3, @BillDate as c4, @Billcode as c5, @billtype as c6, @totalmoney as c7, 
                                    @totalinmoney as c8, @totalqty as c9, @period as c10,
                                  @Checke as c11, @RedWord as c12, @Comment as c13, @explain as c14, @Tax as c15, @OrderId as c16, @WayBillCode as c17, @TEL as c18,
                                @DtypeId as c19, @STypeID as c20, @ifcheck as c21,
                                  @ptypeid as c22, @ktypeid2 as c23, @vipCZMoney  as c24, @ktypeid3  as c25, @checkTime  as c26, @IfAudit  as c27, @Assessor  as c28, @Audit_explain  as c29, @OtherInOutType  as c30,
                                  @AlertDay  as c31, @atypeid  as c32, @draft  as c33, @CID  as c34, @DealBTypeID  as c35, @Ntotalmoney  as c36, @atypeid1  as c37, 1  as c38,@preferencemoney  as c39,@NPreferenceMoney  as c40,@ntotalinmoney  as c41,@UF5 as c42)a
                        where Not EXISTS(select billcode from BillIndex where (BillCode=@Billcode or UF5=@UF5) and BillType=@billtype);";

            // SCOPE_IDENTITY() is read in the same batch; when the guarded insert adds no row, the
            // result is the -1 check seen by the caller.
            sql += "select SCOPE_IDENTITY();";
            // Two account ids are stored: the atypeid column keeps the order's atypeID, while
            // ATypeID1 gets the value GetAtypeid derives from the order's Stypeid.
            string atypeid = GetAtypeid(db, orderIndex.Rows[0]["Stypeid"].ToString(), WMS.BuyBilltype);

            db.AddInParam("totalinmoney", dr["totalinmoney"]);
            db.AddInParam("ntotalinmoney", dr["ntotalinmoney"]);
            db.AddInParam("atypeid", dr["atypeID"]);
            db.AddInParam("BillCode", BillCode);
            db.AddInParam("BillDate", DateTime.Now.Date);
            db.AddInParam("BillType", WMS.BuyBilltype);
            //备注             
            string comment = "原单:" + param.ERPBillNo + " 第三方回写生成 " + param.remark;
            // GetSummaryOrComment combines the generated note with the order's comment and
            // explain, following the SummaryOrComment setting. Its Summary entry fills the Comment
            // column, and its Comment entry fills Explain.
            var cs = this.GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, comment, dr["Comment"].ToString(), dr["explain"].ToString());
            
            db.AddInParam("Comment", cs["Summary"]);
            db.AddInParam("Explain", cs["Comment"]);
            db.AddInParam("BtypeId", dr["btypeid"]);
            db.AddInParam("EtypeId", dr["etypeid"]);
            // The warehouse comes from the resolved ERP config rather than from the order row, so
            // a receipt can land in a different warehouse from its order.
            db.AddInParam("Ktypeid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("STypeID", dr["Stypeid"]);
            db.AddInParam("Checke", dr["Checke"]);
            db.AddInParam("Period", dr["Period"]);
            db.AddInParam("RedWord", dr["redWord"]);
            db.AddInParam("DtypeId", dr["DtypeId"]);
            // Creating the receipt as a draft is what lets a later BillCallBack write fields into
            // it and post it. Once posted, the draft value of 0 ends any further callback early.
            db.AddInParam("draft", true);
            db.AddInParam("TEL", dr["TEL"]);
            db.AddInParam("PackWay", dr["PackWay"]);
            db.AddInParam("Tax", dr["Tax"]);
            db.AddInParam("OrderId", -1);
            db.AddInParam("waybillcode", dr["WayBillCode"]);
            db.AddInParam("totalmoney", dr["totalmoney"]);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("NPreferenceMoney", 0);
            db.AddInParam("totalqty", dr["totalqty"]);

            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", dr["IfAudit"]);
            db.AddInParam("Assessor", "");
            // Audit_explain and UF5 both carry the bill code, and UF5 is one of the two columns
            // the duplicate guard checks.
            db.AddInParam("Audit_explain", BillCode);

            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", dr["CID"]);
            db.AddInParam("DealBTypeID", dr["btypeid"]);
            db.AddInParam("atypeid1", atypeid);
            db.AddInParam("Ntotalmoney", dr["Ntotalmoney"]);
            db.AddInParam("UF5", BillCode);
            db.AddInParam("AlertDay", alertDay);

            // The scalar is whatever SCOPE_IDENTITY returns after the guarded insert, converted
            // with ToInt32IfNull before BuyOrderCallBack compares it against -1 and 1.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull();

        }

        /// <summary>
        /// Returns every OrderBill line of one order header, given its internal billNumberID as a
        /// string. AddBuyBillDetail copies these rows into the new receipt.
        /// </summary>
        protected virtual DataTable GetBuyOrderBillInfo(IDataBase db, string billNumberId)
        {
            string sql = @"SELECT o.billNumberID,o.ptypeid,o.qty,o.price,o.total,o.UnitID,o.Stypeid,o.KTypeID,o.[comment],o.UnitRate,
                                           o.TaxMoney,o.DiscountPrice,o.SaleTotal,o.TaxPrice,o.TaxTotal,o.Tax,o.OrderID,
                                           o.entrycode,o.Discount,o.GoodsOrder,o.CurMSalePrice,o.CurMDiscountPrice,o.CurMTaxPrice,o.MTaxPrice,o.MDiscountPrice,
                                           o.MSalePrice,o.IsUnit2,o.GoodsCostPrice,o.GoodsNumber,o.ValidDate,o.ProduceDate,o.IsGift,o.IsCombined,o.ItemID,
                                           o.NQty,o.NUnitID,o.UnitRate,o.MQty,o.MUnitRate,o.AskBillNumberID,o.AskBillID,o.CargoID,o.NTaxMoney,o.NTaxTotal,
                                           o.NTotal,o.NTaxPrice,o.NDiscountPrice,o.NSalePrice,o.NSaleTotal,o.FromBillID,o.FromBillNumberID
                                    FROM OrderBill o
                                    where o.billNumberID=@billNumberID
	                                order by o.billNumberID asc ";
            db.AddInParam("billNumberID", billNumberId);
            return db.GetDataTable(sql);
        }
    }
}
