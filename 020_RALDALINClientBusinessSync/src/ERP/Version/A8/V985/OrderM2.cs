/*
 * Imports one web order into the A8 database as an OrderIndex bill with its details, then updates
 * stock quantities. AddErpOrder resolves the ERP defaults and the customer outside any
 * transaction. Inside one transaction it inserts the header through AddOrderIndex and
 * IndexOrderBillSql, then the custom part, detail and delivery-fee rows, audit records and the
 * relation row, rolling back and logging at the first failure. isSubmitAudit sets the header's
 * ifaudit value, while isOpenAudit decides whether audit records are created. All queries share
 * one IDataBase, and parameters are added just before the statement that uses them.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    /// <summary>
    /// Overrides order import for V985 and keeps the rest of V984's OrderM2. The returned string is
    /// "1" on success, "0" on a logged failure, and empty when the bill already exists.
    /// </summary>
    public class OrderM2:V984.OrderM2
    {
        #region override

        /// <summary>
        /// Add ERP Order
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="jobbatchId"></param>
        /// <param name="order"></param>
        /// <returns>success: 1 or failed 0</returns>
        public override string AddErpOrder(RaldalinConfig cfg, int jobbatchId, global::RALDALIN.Client.Model.APIResult.OrderIndexResult order)
        {
            // Log levels passed below are 1 for success, 2 for a handled failure and 3 for an
            // exception.
            RALDALINOrderLogDal orderLogDal = new RALDALINOrderLogDal();
            // One connection per shop ID carries every lookup, every insert and the transaction
            // for this order.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
               
                //查询erp基本信息表
                RaldalinConfigErp raldalinConfigErp = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db,cfg);
                // A missing ERP configuration ends the import before BeginTransaction, so nothing
                // has been written yet.
                if (raldalinConfigErp == null)
                {
                    orderLogDal.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", null);
                    return "0";
                }

                //////跟进订单的会员电话号码获取客户信息
                BtypeInfo btypeInfo = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);

                // Only a customer with a non-empty BtypeID replaces the configured unit IDs;
                // otherwise the configuration's defaults stay. BTypeId later fills DealBTypeID,
                // and BTypeId2 fills the header's BTypeID column.
                if ((btypeInfo != null)&& (!string.IsNullOrEmpty(btypeInfo.BtypeID)))
                {
                    raldalinConfigErp.BTypeId = btypeInfo.BtypeID;
                    raldalinConfigErp.BTypeId2 = btypeInfo.BtypeID2;
                }

                ///内置QctConfigErp信息
                raldalinConfigErp = OrderImportUtil.GetOrderErpCfg(db, raldalinConfigErp, btypeInfo, cfg, order);
                // CargoID is looked up from the KTypeId of the configuration returned by
                // GetOrderErpCfg, so this line must run after that call.
                raldalinConfigErp.CargoID = GetCurrentCargoID(db, raldalinConfigErp.KTypeId);
                
                ///订单时间格式化
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");

 
                // With no customer the card ID is -1; otherwise the customer's value is parsed,
                // with -1 when it is null. For example "12" gives 12, and AddOrderIndex later
                // turns 0 or any negative value into -1.
                raldalinConfigErp.VipCardID = btypeInfo != null ? btypeInfo.VipCardID.ToInt32IfNull(-1) : -1;
                // Everything from here to CommitTransaction is one unit: each failure branch below
                // rolls back every insert made so far.
                db.BeginTransaction();
                //1.插入OrderIndex表
                int orderIndexId = AddOrderIndex(db, cfg, order, raldalinConfigErp);

                // -1 means AddOrderIndex found a bill with the same code and type. That path rolls
                // back and returns an empty string without a log entry, unlike the "0" failures.
                if (orderIndexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                else if(orderIndexId<1)
                {
                    // Any other value below 1 is a logged failure, such as 0 when the insert guard
                    // skipped the row and SCOPE_IDENTITY gave null.
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0", null);
                    return "0";
                }
                ///订单账套定制化
                if (!AddOrderIndexCustom(db, cfg, orderIndexId, order))
                {
                    // The custom step needs orderIndexId, so it runs after the header insert; a
                    // false result also undoes that header.
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, jobbatchId, order, "导入订单优惠金额失败", 2, "0", null);
                    return "0";
                }
                //2.插入OrderDetail表
                string errMsg = AddOrderDetail(db,cfg, raldalinConfigErp, orderIndexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                
                // AddOrderDetail reports failure as a non-empty message, which is logged verbatim
                // after the rollback.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, jobbatchId, order, errMsg, 2, "0", null);
                    return "0";
                }

                ////物流金额插入
                errMsg = AddOrderDetailDlyFee(db, cfg, raldalinConfigErp, orderIndexId, order, order.createTime.ToDateTimeIfNull());

                // Delivery-fee rows are checked the same way, and their failure also undoes the
                // detail rows already inserted.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, jobbatchId, order, errMsg, 2, "0", null);
                    return "0";
                }


                //3.是否开启审核
                //主要应用于后续更新订单审核状态
                errMsg = AddAuditProcess(db, orderIndexId, raldalinConfigErp, cfg);

                // AddAuditProcess catches its own exceptions and returns them as a message, so
                // this branch handles them rather than the catch block below.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, jobbatchId, order, "添加审核数据失败:" + errMsg, 2, "0", null);
                    return "0";
                }
                //插入关联表
                RaldalinOrderDal orderDal = new RaldalinOrderDal();
                // The relation row is the last insert inside the transaction; if it fails, the
                // whole bill is rolled back.
                if (!orderDal.addRelation(db, cfg, order))
                {
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0", null);
                    return "0";
                }
                // Unlike the failure entries, which pass null, the success entry is given the open
                // db and is written before CommitTransaction.
                orderLogDal.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, "", db);
                db.CommitTransaction();

                //先commit再计算数量，这样之后的库存实时查询就带有出库数
                QtyCalc(db, orderIndexId, "+");
                // "1" is returned only after QtyCalc has run with the "+" direction against the
                // committed order.
                return "1";
            }
            catch (Exception e)
            {
                // Any exception from the steps above undoes the open transaction and is logged at
                // level 3 with its message.
                db.RollbackTransaction();
                orderLogDal.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:"+e.Message, 3, "0", null);
                //1 成功 0 失败
                return "0";
            }
            finally
            {
                // Runs on every exit, including the early return before BeginTransaction and the
                // returns after a rollback or commit.
                db.DestroyTransaction();
            }
        }


        /// <summary>
        /// key: [1BTypeId 2StypeId 3KtypeId 4BillDate 5Billcode 6billtype 7totalmoney 8totalqty 9period 10checked 11redWord 12comment
        /// 13explain 14ReachDate 15Checke 16Tax 17BillStatus 18DepId 19WayMode 20WayBillCode 21GoodsNumber 22PackWay 23TotalTman 24DtypeId]
        /// </summary>
        protected override string IndexOrderBillSql
        {
            // The 32 insert columns match the select items c1 to c32 by position, so a new column
            // needs a select item in the same place. Rate gets the literal 1 and has no parameter.
            get
            {
                // The NOT EXISTS guard skips the insert when the code already exists as BillCode
                // or as explain for the same BillType. In that case SCOPE_IDENTITY() returns no new
                // id and the caller treats it as a failure.
                return @"  INSERT INTO [OrderIndex]  ([btypeid],
                                                          [etypeid],
                                                          [ktypeid],
                                                          [BillDate],
                                                          [Billcode],
                                                          [billtype],
                                                          [totalmoney],
                                                          [totalqty],
                                                          [period],
                                                          [checked],
                                                          [redWord],
                                                          [comment],
                                                          [explain],
                                                          [reachDate],
                                                          [Checke],
                                                          [Tax],
                                                          [BillStatus],
                                                          [etypeid2],
                                                          [WayMode],
                                                          [WayBillCode],
                                                          [GoodsNumber],
                                                          [PackWay],
                                                          [TEL],
                                                          [DtypeId],
                                                          STypeID,
                                                          CustomerTotal,CID,DealBTypeID,Ntotalmoney,Rate,
                                                          VipCardID,
                                                           ifaudit
                                                        ) 
                                                         
                                                         select * from (
                                                            select @btypeid as c1,
                                                          @etypeid  as c2,
                                                          @ktypeid  as c3,
                                                          @BillDate  as c4,
                                                          @Billcode  as c5,
                                                          @billtype  as c6,
                                                          @totalmoney  as c7,
                                                          @totalqty  as c8,
                                                          @period  as c9,
                                                          @checked  as c10,
                                                          @redWord   as c11,
                                                          @comment  as c12,
                                                          @explain  as c13,
                                                          @ReachDate  as c14,
                                                          @Checke  as c15,
                                                          @Tax  as c16,
                                                          @BillStatus   as c17,
                                                          @etypeid2  as c18,
                                                          @WayMode  as c19,
                                                          @WayBillCode  as c20,
                                                          @GoodsNumber  as c21,
                                                          @PackWay  as c22,
                                                          @TEL  as c23,
                                                          @DtypeId  as c24,
                                                          @STypeID  as c25,
                                                          @CustomerTotal as c26,
                                                          @CID   as c27,
                                                          @DealBTypeID as c28,
                                                          @Ntotalmoney as c29,
                                                          1 as   c30,
                                                          @VipCardID as   c31,
                                                          @ifaudit as c32
                                                        )a where  Not EXISTS(select billcode from OrderIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType); 

                                                        select SCOPE_IDENTITY();";
            }
        }

        /// <summary>
        /// Decides whether audit records are created for the bill. Either configuration flag turns
        /// this off without a database query; otherwise the ERP's own audit setup decides.
        /// </summary>
        private bool isOpenAudit(IDataBase db, RaldalinConfigErp raldalinConfigErp, RaldalinConfig cfg)
        {
            if(cfg.IsSkipErpBillAudit || cfg.IsNotSubmitErpBillAudit)
            {
                return false;
            }
            return isERPOpenAudit(db, raldalinConfigErp, cfg);
        }

        /// <summary>
        /// Returns true when an active, in-use audit flow for bill type 300 with at least one
        /// reason step exists for the order's STypeId. A null STypeId is bound as an empty string,
        /// so it matches only flows whose Stypeid is empty.
        /// </summary>
        private bool isERPOpenAudit(IDataBase db, RaldalinConfigErp raldalinConfigErp, RaldalinConfig cfg)
        {
            string sql = @"
                        select a.* from AuditingFlowSet a
                        inner join  AuditingStepReason b on a.AuditingID = b.AuditingID
                        where a.Stoped = 0 and a.IfUse = 1 and a.BillType = '300' and a.Stypeid = @AuditSTypeId";
            db.AddInParam("AuditSTypeId", raldalinConfigErp.STypeId ?? string.Empty);
            return db.GetDataRow(sql) != null;
        }

        /// <summary>
        /// 是否跳过审核
        /// 返回【0】 跳过审核 【1 跳审核】 
        /// </summary>
        /// <returns> 0 或 1</returns>
        protected int isSubmitAudit(IDataBase db, RaldalinConfigErp raldalinConfigErp, RaldalinConfig cfg)
        {
            
            // Unlike isOpenAudit, this ignores the two configuration flags; with no matching audit
            // flow, the header gets ifaudit 1.
            if(!isERPOpenAudit(db,raldalinConfigErp, cfg))
            {
                return 1;
            }

            int defaultSubmitAudit = 1;

            // The extension entry is matched by keyword, ignoring case. A null ExtInfo yields null
            // through the ?. operator and so also leads to 1.
            RaldalinExtConfig audit = cfg.ExtInfo?.Find(i => i.KeyWord.ToLower() == EnumIdentification.SKIP_AUDIT_OREDER.ToString().ToLower());
            // Only a present entry whose value parses as true gives 0. For example, if a flow
            // exists and the entry value is true, ifaudit becomes 0; a missing entry or false
            // keeps 1.
            if (defaultSubmitAudit != 0 && audit != null && audit.KeyValue.ToBoolean(false))
            {
                return 0;
            }
            return 1;
        }


        /// <summary>
        /// Returns an empty string when no audit record is needed or when one was added, and an
        /// exception message otherwise. AddErpOrder rolls back on any non-empty result.
        /// </summary>
        protected string AddAuditProcess(IDataBase db,int orderIndexId,RaldalinConfigErp raldalinConfigErp, RaldalinConfig cfg)
        {
            if(!isOpenAudit(db,raldalinConfigErp,cfg))
            {
                return string.Empty;
            }

            try
            {
                // First runs GP_BillAudtingCheckReason for the new bill, with the configured
                // ETypeId as operator, BillIndexType 0 and ShowReasonMx 1.
                db.AddInParam("BillNumberId", orderIndexId);
                db.AddInParam("OperatorId", raldalinConfigErp.ETypeId);
                db.AddInParam("BillIndexType", 0);
                db.AddInParam("ShowReasonMx", 1);
                DataSet ds = db.GetDataSetByProc("GP_BillAudtingCheckReason");

                // No result set, or an empty one, means there is nothing to audit, so no audit
                // record is written.
                if (ds.IsEmpty())
                {
                    return string.Empty;
                }
                // Only rows with PassFlag 0 lead to an audit record; if every row has another
                // flag, the method returns without calling the second procedure.
                DataRow[] drArry = ds.Tables[0].Select("PassFlag=0");
                if (drArry == null || drArry.Length == 0)
                {
                    return string.Empty;
                }

                // The second procedure gets its own parameters and names the operator
                // OperatorETypeID instead of OperatorId.
                db.AddInParam("BillNumberId", orderIndexId);
                db.AddInParam("BillIndexType", 0);
                db.AddInParam("OperatorETypeID", raldalinConfigErp.ETypeId);
                db.ExecProc("GP_AddDataToAuditingBill");
            }
            catch (Exception e)
            {
                // Errors are returned as text rather than thrown, so the caller's rollback branch
                // logs them with its prefix.
                return e.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// OrderIndex插入操作
        /// </summary>
        /// <param name="db">IDataBase.</param>
        /// <param name="cfg">RALDALIN config file</param>
        /// <param name="order">APIResult.OrderIndexResult order.</param>
        /// <param name="raldalinConfigErp">A8 config.</param>
        /// <param name="ErpOrderNo">erp订单ID</param>
        /// <returns></returns>
        protected override int AddOrderIndex(IDataBase db, RaldalinConfig cfg, global::RALDALIN.Client.Model.APIResult.OrderIndexResult order, RaldalinConfigErp raldalinConfigErp, string ErpOrderNo = "")
        {
            // The bill code also fills Explain, which is why the insert guard checks both BillCode
            // and explain. BTypeID is set from BTypeId2 and DealBTypeID from BTypeId. TotalMoney
            // and NTotalMoney both take itemsFee, BillDate keeps only the date, and ReachDate
            // falls back to the current date when DeliveryTime is empty.
            string Billcode = ErpOrderNo;
            int VipCardID;

            // A supplied ErpOrderNo is used as the bill code as it is; only a null or empty one
            // makes the code get generated from the order ID and shop ID.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {

               Billcode = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
            }


            DataTable dt = ExistsBillIndex(db,Billcode, Billtype);
            // An existing bill with this code and the class's Billtype stops the method before any
            // parameter is added. It returns -1, which AddErpOrder turns into an empty string.
            if (dt!=null && dt.Rows.Count!=0)
            {
                return -1;
            }

            //期间
            string period = GetPeriod(db);

            //是否审核
            int IfAudit = isSubmitAudit(db, raldalinConfigErp, cfg);

            //调拨单sql
            string sql = this.IndexOrderBillSql;

            /**
            * 1BTypeId 2StypeId 3KtypeId 4BillDate 5Billcode 6billtype 7totalmoney 8totalqty 9period 10checked 11redWord 12comment
            * 13explain 14ReachDate 15Checke 16Tax 17BillStatus 18DepId 19WayMode 20WayBillCode 21GoodsNumber 22PackWay 23TotalTman
            */
            //BillCode
            db.AddInParam("BillCode", Billcode);
            //BillDate
            db.AddInParam("BillDate", order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            //BillType
            db.AddInParam("BillType", Billtype);
            //Note 备注
            db.AddInParam("Explain", Billcode);

            //Comment 说明
            db.AddInParam("Comment", OrderImportUtil.GetCommentStr(order, cfg, 255));
            //转入仓库
            db.AddInParam("BTypeID", raldalinConfigErp.BTypeId2);

            //业务员编号
            db.AddInParam("ETypeID", raldalinConfigErp.ETypeId);

            //门店ID
            db.AddInParam("KTypeID", raldalinConfigErp.KTypeId);

            //部门ID
            db.AddInParam("STypeID", raldalinConfigErp.STypeId);

            //Checked审核标志0未审核 1已审核 3作废
            db.AddInParam("Checked", 0);

            //接单月份（默认当前年月，格式：2015年 11月， 数据存储：201511）
            db.AddInParam("Period", period.ToInt32IfNull(0));

            //红蓝单标志
            db.AddInParam("RedWord", 0);

            //结算方式ID
            db.AddInParam("Dtypeid", raldalinConfigErp.DTypeId);

            //订单预访时间
            db.AddInParam("ReachDate", order.DeliveryTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));

            //物流公司
            db.AddInParam("TEL", order.dlyCorpName);

            //审核人
            db.AddInParam("Checke", raldalinConfigErp.EtypeId2);

            //打印方式pd
            db.AddInParam("PackWay", string.Empty);

            //是否含税
            db.AddInParam("Tax", 0);

            //单据状态
            db.AddInParam("BillStatus", 0);

            //拣货单号
            db.AddInParam("GoodsNumber", string.Empty);


            //销售人员
            db.AddInParam("etypeid2", string.Empty);

            //配送方式
            db.AddInParam("WayMode", string.Empty);

            //物流编号
            db.AddInParam("WayBillCode", order.waybill ?? string.Empty);

            //总金额
            db.AddInParam("TotalMoney", order.itemsFee.ToDecimalIfNull(0));

            //总数量
            db.AddInParam("TotalQty", order.itemsQty.ToDecimalIfNull(0));

            //自定义1  A8t_defineDetail
            db.AddInParam("CustomerTotal", "0");


            //defineID 单据类型 A8t_define
            db.AddInParam("CId", 1);

            //往来单位ID 一般为电商平台  A8t_btype
            db.AddInParam("DealBTypeID", raldalinConfigErp.BTypeId);

            //文本金额
            db.AddInParam("NTotalMoney", order.itemsFee.ToDecimalIfNull(0));

            // Only a positive card ID is stored; 0 or a negative value becomes -1. For example, 0
            // becomes -1 and 57 stays 57.
            VipCardID = raldalinConfigErp.VipCardID > 0 ? raldalinConfigErp.VipCardID : -1;
            //会员
            db.AddInParam("VipCardID", VipCardID);

            ///是否需要审核
            db.AddInParam("ifaudit", IfAudit);

            // The batch's last statement selects SCOPE_IDENTITY(). A null result from a skipped
            // insert becomes 0, and a new id such as 1532 passes through as 1532.
            string obj = db.ExecSQLReturnObj(sql).ToInt32IfNull(0).ToString();
            return obj.ToInt32IfNull(0);
        }
        #endregion
    }
}
