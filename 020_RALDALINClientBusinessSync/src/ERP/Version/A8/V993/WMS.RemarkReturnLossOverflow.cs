/*
 * Records a WMS's results in the ERP database by overriding inherited WMS operations.
 * UpdateBillRemark appends per-line callback text to matched bill-detail comments in one batched
 * update, then updates the bill header's summary or comment. AddSalesReturnCallBack,
 * ReportOverflowCallBack and LossReportCallBack share one flow: derive the ERP bill number, stop
 * if a bill with that number already exists, resolve warehouse, owner and party settings into
 * param.raldalinConfigErp, then insert the header, details and draft stock quantities in a single
 * transaction. After the commit, each one posts the bill only when isDraft is "2". A posting
 * failure is rethrown as a StopCallBack WMSException because the bill is already saved.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : A8.V992.WMS
    {
        #region 修改单据摘要或备注

        /// <summary>
        /// 用第三方返回信息回写单据备注
        /// </summary>
        /// <param name="db">数据库链接对象</param>
        /// <param name="shopID">同步平台门店ID</param>
        /// <param name="param">回写接口参数</param>
        /// <param name="dataSet">查询出的单据、单据明细数据</param>
        /// <param name="orderType">订单类型：1入库 2出库 3进入虚仓 4进入次品仓【参考A8操作员权限入参表】</param>
        /// <param name="upOderType">回写单据类型:1正常采购入库 2驳回采购入库 3直送入库</param>
        /// <returns>返回业务类型名+ERP单号拼接的字符串，用于拉入到同步单据相关表</returns>
        public override string UpdateBillRemark(IDataBase db, int shopID, ParamCallBack param, DataSet dataSet, int orderType, EnumUpOrderType upOderType)
        {
            #region 安全验证
            // The header table (index 0) and the detail table (index 1) are both required, so a
            // data set with fewer than two tables is rejected before any lookup.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到单据相关信息！");
            }

            // Only the first header row is used later, for the bill type, BillNumberID, Comment
            // and explain.
            DataTable dtBillIndex = dataSet.Tables[0];
            if (dtBillIndex == null || dtBillIndex.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到单据明细相关信息！");
            }

            // The detail table is not checked for rows; an empty one leaves strUpdateSql empty,
            // and the check further down then throws.
            DataTable dtBillDetail = dataSet.Tables[1];
            #endregion

            // Each matched callback line adds one UPDATE statement here, and the whole batch runs
            // in a single ExecSQL call.
            string strUpdateSql = ""; //回写明细sql集合
            // Gives each statement its own parameter names, so the batch can hold many statements.
            // For two matched lines the names are Comment_0/DetailId_0 and Comment_1/DetailId_1.
            int parNum = 0; //参数自增量

            #region 数据准备
            //SKU入参
            List<ParamCallBackDetail> detail = param.detail;

            //编码入参
            List<string> ptypeIdList = new List<string>();
            // Builds the list of distinct product ids on the bill, so their unit rows are fetched
            // in one query.
            foreach (DataRow row in dtBillDetail.Select())
            {
                if (!ptypeIdList.Contains(row["ptypeid"]))
                    ptypeIdList.Add(row["ptypeid"].ToString());
            }

            //商品单位表信息
            DataTable dtProductUnitInfo = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, ptypeIdList.ToJoinSqlString());
            #endregion

            #region 匹配出需要修改的数据
            // Unit rows are needed to choose a detail row by unit, so the method stops here if
            // none are found.
            if (dtProductUnitInfo == null || dtProductUnitInfo.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }

            // Writing back to dtBillDetail.TableName means the UPDATE targets whichever detail
            // table the caller's query loaded.
            string detailName = dtBillDetail.TableName;
            DataRow[] dtr = null;
            DataRow dataRow = null;
            // Each callback line is matched to ERP detail rows by its erpdetailId. Lines with no
            // matching row are skipped rather than treated as errors.
            foreach (ParamCallBackDetail item in detail)
            {
                //获取入参中的明细ID，与ERP单据比较，过滤出需要更新的单据
                dtr = dtBillDetail.Select("Id=" + item.erpdetailId);
                // If no callback line matches, strUpdateSql stays empty and the method throws
                // after the loop.
                if (dtr == null || dtr.Count() <= 0)
                {
                    continue;
                }

                //erp根据单据明细ID来判断，但是一个商品可能存在 不同单位 不同规格 相同的情况 所以要加上单位一起判断
                DataRow unitRow = GetUnit(dtr[0]["ptypeid"].ToString(), dtProductUnitInfo, new List<ParamCallBackDetail>() { item });
                // Several rows can share one Id, so the code prefers the row whose SaleUnitName
                // equals the unit resolved for this line. The unit name from unitRow also goes
                // into the appended text.
                dataRow = dtr.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString() && p["ID"].ToString() == item.erpdetailId).FirstOrDefault();
                // Falling back to the first row of dtr means a unit mismatch still writes back,
                // using that row's Comment and BillNumberId.
                if (dataRow == null)
                {
                    //未匹配到单位时，取第一条明细
                    dataRow = dtr[0];
                }

                // The new comment is the existing detail Comment, the write-back label, then the
                // inbound word when orderType is 1 (outbound otherwise), then assQty and the unit
                // name. For example, Comment "A", orderType 1, assQty 5 and unit "Box" produce
                // "A", a space, the label, the inbound word, then "5Box". The result passes
                // through SubOrderCommentLength with a limit of 255.
                if (item.remark.IsNullOrEmpty())
                {
                    db.AddInParam("Comment_" + parNum, OrderImportUtil.SubOrderCommentLength(string.Format("{0} 第三方回写:{1}{2}{3}", dataRow["Comment"], orderType == 1 ? "入库" : "出库", item.assQty, unitRow["UnitName"].ToString()), 255));
                }
                else
                {
                    //判断如果明细中已存在同样的备注，则不再添加
                    db.AddInParam("Comment_" + parNum, OrderImportUtil.SubOrderCommentLength(string.Format("{0} 第三方回写:{1}{2}{3}{4}", dataRow["Comment"], dataRow["Comment"].ToString().Contains(item.remark.Trim()) ? "" : (item.remark.Trim() + " "), orderType == 1 ? "入库" : "出库", item.assQty, unitRow["UnitName"].ToString()), 255));
                }
                // The detail Id is sent as a parameter, while BillNumberId, read from the matched
                // row, is embedded directly in the statement text.
                db.AddInParam("DetailId_" + parNum, item.erpdetailId);
                // Statements are joined with semicolons, so the comments for all matched lines are
                // written by one database call.
                strUpdateSql += string.Format("update {0} set Comment=@Comment_{1}  where BillNumberId='{2}' and Id=@DetailId_{1};", detailName, parNum, dataRow["BillNumberId"].ToString());
                parNum++;
            }
            #endregion

            #region 执行回写
            // Reached when every callback line was skipped because no ERP detail row matched its
            // erpdetailId.
            if (strUpdateSql.IsNullOrEmpty())
            {
                throw new WMSException(-2, "单据回写明细数据为空");
            }
            // A false result from ExecSQL is turned into an exception, so the header update below
            // runs only after the detail batch reports success.
            if (!db.ExecSQL(strUpdateSql))
            {
                throw new WMSException(-2, "回写单据明细失败");
            }

            // The header table name comes from the loaded data set. A fallback is chosen only when
            // it is empty.
            string billIndexTableName = dtBillIndex.TableName;
            if (billIndexTableName.IsNullOrEmpty())
            {
                //表名为空时，借入借出类单据用“LendIndex”表，其余用“BillIndex”表
                string billType = dtBillIndex.Rows[0]["BillType"].ToString();
                // The four borrow and loan bill types keep their headers in LendIndex. Every other
                // type uses BillIndex.
                if (billType == BorrowOrderType || billType == BorrowOutOrderType || billType == LoanOutOrderType || billType == LoanOutInOrderType)
                {
                    billIndexTableName = "LendIndex";
                }
                else
                {
                    billIndexTableName = "BillIndex";
                }
            }

            // The header text is strBackRemark followed by the callback's overall remark. The
            // current Comment and explain values are passed along with the SummaryOrComment
            // setting, so UpdateBillSummaryOrComment can decide which field to change. A null
            // BillNumberID becomes 0.
            UpdateBillSummaryOrComment(db, dtBillIndex.Rows[0]["BillNumberID"].ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dtBillIndex.Rows[0]["Comment"].ToString(), dtBillIndex.Rows[0]["explain"].ToString(),
                               billIndexTableName);
            #endregion

            // Returns the ERP bill number from the callback parameter, not a value read from the
            // data set.
            return param.ERPBillNo;
        }
        #endregion

        #region 销售退单生成

        /// <summary>
        /// 生成销售退单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string AddSalesReturnCallBack(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // The ERP number of the return bill is derived from the WMS bill number. It is used
            // both for the duplicate check and as the new bill's code.
            string erpNumber = GetBillNumber(db, shopId, param.WMSBillNo);
            db.AddInParam("BillCode", erpNumber);
            // An existing bill of type 45 with this code means the return was already generated,
            // so the StopCallBack code and the existing number are reported instead of inserting
            // again.
            DataTable billIndexDt = db.GetDataTable("select * from BillIndex where BillCode = @BillCode and BillType=45");
            if (billIndexDt != null && billIndexDt.Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            }
            EtypeInfo etypeInfo = null;
            BtypeInfo btypeInfo = null;
            #region 2.1 优先使用销售单的货主、仓库、业务员、往来单位生成销售退单
            // Warehouse, employee, user and shop go into config. How the remaining settings are
            // resolved depends on whether the original sales bill number was supplied.
            ParamConfig config = new ParamConfig();
            config.shopId = shopId;
            config.storageNo = param.storageNo;
            config.empNo = param.empNo;
            config.userNo = param.userNo;
            // With a sales bill number, the original type-11 sales bill supplies the warehouse,
            // salesperson, department and trading party. Without one, GetErpConfig resolves them
            // from the owner name.
            if (!param.ERPBillNo.IsNullOrEmpty())
            {
                // The left joins bring in the stock user code, the party's id, code and name, and
                // the employee's id, code, name and department in one row. Only the first matching
                // bill is used.
                string orderSql = @"select top 1 s.usercode as kusercode,b.typeid as BtypeID,b.UserCode as BUserCode,b.fullname as BFullName,e.typeid as EtypeID,e.UserCode as EUserCode,e.FullName as EFullName,e.DtypeID as DtypeId,a.* from BillIndex a left join Stock s on s.typeid=a.ktypeid left join btype b on b.typeid=a.btypeid left join Employee e on e.typeid=a.etypeid where a.BillCode = @BillCode and a.BillType=11";
                db.AddInParam("BillCode", param.ERPBillNo);
                DataTable dt = db.GetDataTable(orderSql);
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new WMSException(-2, "未找到销售单相关信息！");
                }

                // The sales bill's warehouse id is set on config before GetKtypeInfo, which fills
                // the warehouse details into raldalinConfigErp.
                config.erpBillKtypeId = dt.Rows[0]["ktypeid"].ToString();
                GetKtypeInfo(db, config, param.RaldalinConfig, param.raldalinConfigErp);

                etypeInfo = new EtypeInfo();
                etypeInfo.EtypeID = dt.Rows[0]["EtypeID"].ToString();
                etypeInfo.EUserCode = dt.Rows[0]["EUserCode"].ToString();
                etypeInfo.EFullName = dt.Rows[0]["EFullName"].ToString();
                etypeInfo.DtypeID = dt.Rows[0]["DtypeId"].ToString();
                // Copying the employee and department into raldalinConfigErp makes the return
                // carry the original sale's salesperson. AddSaleBackIndexInfo reads ETypeId and
                // DTypeId from here.
                param.raldalinConfigErp.ETypeId = etypeInfo.EtypeID;
                param.raldalinConfigErp.DTypeId = etypeInfo.DtypeID;
                param.raldalinConfigErp.EtypeInfo = etypeInfo;

                btypeInfo = new BtypeInfo();
                btypeInfo.BtypeID = dt.Rows[0]["BtypeID"].ToString();
                btypeInfo.BUserCode = dt.Rows[0]["BUserCode"].ToString();
                btypeInfo.BFullName = dt.Rows[0]["BFullName"].ToString();
                param.raldalinConfigErp.BTypeId = btypeInfo.BtypeID;
                param.raldalinConfigErp.BtypeInfo = btypeInfo;
            }
            else
            {
                // The owner name is only needed here, where GetErpConfig builds all of
                // raldalinConfigErp. In the other branch the existing raldalinConfigErp is filled
                // field by field instead.
                config.OwnerName = param.OwnerName;
                param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
            }

            #endregion

            // Both branches must yield a trading party. Without one the method stops before any
            // transaction starts, and the message quotes param.userNo.
            if (param.raldalinConfigErp.BTypeId.IsNullOrEmpty())
            {
                throw new WMSException(-2, "传入的往来单位编号[" + param.userNo + "]错误！");
            }

            int BIndex = 0;
            bool isModify = false;

            try
            {
                // The alert days come from the secondary party id and the callback's bill date,
                // and are computed before the transaction begins.
                int Alertday = new Order().GetAlertday(db, param.raldalinConfigErp.BTypeId2, param.billDate);
                db.BeginTransaction();

                //3、插入BillIndex
                BIndex = AddSaleBackIndexInfo(db, param, erpNumber, Alertday);
                // AddSaleBackIndexInfo returns 0 rather than -1 when its duplicate guard inserts
                // nothing, so this check treats any id not above 0 as a failure.
                if (BIndex <= 0)
                {
                    throw new WMSException(-2, "添加销售退货单信息失败！");
                }
                //4、插入BillDetail
                string ms = AddBillDetail(db, BIndex, shopId, param, SaleOrderReturnBilltype, out isModify);
                if (!string.IsNullOrEmpty(ms))
                {
                    throw new WMSException(-2, ms);
                }

                //3、在库存量中添加或修改
                DraftQTY(db, BIndex, SaleOrderReturnBilltype.ToInt32IfNull(0));
                // The header, the details and the draft quantities commit together. Any failure
                // rolls all three back, and a non-WMS exception is rewrapped with code -2, keeping
                // only its message.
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
                throw new WMSException(-2, ex.Message);
            }

            //生成成功后，给回调对象中赋值
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            // The callback object is filled only after the commit. Its new-order field gets
            // param.ERPBillNo, the source sales bill number, which may be empty, while the method
            // returns erpNumber.
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;

            try
            {
                //6、过账
                if (param.isDraft == "2")
                {
                    // AddBillDetail reports through isModify whether it changed product
                    // information. Such a bill is left unposted and the StopCallBack code is
                    // returned with the saved number.
                    if (isModify)
                    {
                        throw new WMSException(StopCallBack, "未过账。单据存在商品的信息修改", erpNumber);
                    }
                    // Posting runs outside the committed transaction, so a failure here leaves the
                    // draft bill saved.
                    BackToPass(db, BIndex, SaleOrderReturnBilltype, shopId);
                }
            }
            catch (WMSException ex)
            {
                // Any posting-stage WMSException is reissued as StopCallBack, prefixed to say the
                // bill was saved and carrying erpNumber.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, erpNumber);
            }

            return erpNumber;
        }

        /// <summary>
        /// 添加BillIndex
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="erpNumber"></param>
        /// <param name="alertDay"></param>
        /// <returns></returns>
        public virtual int AddSaleBackIndexInfo(IDataBase db, ParamAddCallBack param, string erpNumber, int alertDay)
        {
            // The INSERT...SELECT takes its one row from a derived table that the NOT EXISTS guard
            // filters out. The columns map to the aliases c1 to c42 by position, so adding a
            // column needs a matching entry in both lists. Rate is fixed at 1.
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
            // After a skipped insert, SCOPE_IDENTITY() holds no new id; the caller then gets 0 via
            // ToInt32IfNull, not -1.
            sql += "select SCOPE_IDENTITY();";

            // The accounting period and the account id, looked up from the owner's StypeID and the
            // return bill type, are read before the parameters are added.
            string Period = GetPeriod(db);
            string Atypeid = GetAtypeid(db, param.raldalinConfigErp.KtypeInfo.StypeID, SaleOrderReturnBilltype);

            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            db.AddInParam("atypeid", "");
            // Billcode and UF5 both receive erpNumber, so both halves of the duplicate guard
            // compare against the same number.
            db.AddInParam("BillCode", erpNumber); //单据编号
            // The bill date is today's date. The callback's billDate only affects the alert days
            // passed in.
            db.AddInParam("BillDate", DateTime.Now.Date); //制单日期
            db.AddInParam("BillType", SaleOrderReturnBilltype); //单据类型
            // The prefix names the WMS bill number. GetSummaryOrComment then splits prefix plus
            // remark into a Summary value, stored in the comment column, and a Comment value,
            // stored in explain.
            string remarks = "第三方添加 单号:" + param.WMSBillNo + " ";
            //处理 主备注和简短备注
            Dictionary<string, string> temp = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, remarks + param.remark, "", "");
            db.AddInParam("Comment", temp["Summary"]);
            db.AddInParam("Explain", temp["Comment"]);
            db.AddInParam("BtypeId", param.raldalinConfigErp.BTypeId); //往来单位编码
            db.AddInParam("EtypeId", param.raldalinConfigErp.ETypeId); //销售业务员
            db.AddInParam("Ktypeid", param.raldalinConfigErp.KTypeId); //仓库编号
            db.AddInParam("STypeID", param.raldalinConfigErp.KtypeInfo.StypeID); //货主ID
            // The checker column receives the salesperson's employee id.
            db.AddInParam("Checke", param.raldalinConfigErp.ETypeId); //审核人编码
            db.AddInParam("Period", Period);
            db.AddInParam("RedWord", 0);
            db.AddInParam("DtypeId", param.raldalinConfigErp.DTypeId); //部门编码
            // The header is inserted as a draft. Posting happens later only through BackToPass.
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", 0);
            db.AddInParam("OrderId", -1);
            db.AddInParam("waybillcode", param.TMSBillNo);
            // totalqty sums qty over all callback lines, and a value that does not convert counts
            // as 0. For example, "3" and "2.5" give 5.5. Money totals are all written as 0.
            decimal totlenumber = new decimal();
            foreach (var item in param.detail)
            {
                totlenumber = totlenumber + item.qty.ToDecimalIfNull(0);
            }
            db.AddInParam("totalmoney", 0);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("NPreferenceMoney", 0);
            db.AddInParam("totalqty", totlenumber);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            // The audit explanation field also stores the ERP bill number.
            db.AddInParam("Audit_explain", erpNumber);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", param.raldalinConfigErp.BTypeId2);
            db.AddInParam("atypeid1", Atypeid);
            db.AddInParam("Ntotalmoney", 0);
            db.AddInParam("UF5", erpNumber);
            db.AddInParam("AlertDay", alertDay);
            // The batch returns SCOPE_IDENTITY, converted to an int with 0 as the default.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        #endregion

        #region 一键报溢接口

        /// <summary>
        /// 一键报溢接口
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string ReportOverflowCallBack(IDataBase db, int shopID, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // A supplied ERP bill number is reused. Only when it is empty is one derived from the
            // WMS bill number.
            string erpBillNo = param.ERPBillNo;
            if (erpBillNo.IsNullOrEmpty())
            {
                erpBillNo = GetBillNumber(db, shopID, param.WMSBillNo);
            }
            // Any row in the first table returned for this number and the overflow bill type means
            // the bill exists, which is reported with StopCallBack and no insert.
            DataSet ds = GetOrderInfo(db, erpBillNo, OverflowBillType.ToInt32IfNull(0));
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpBillNo, erpBillNo);
            }

            ParamConfig config = new ParamConfig();
            config.shopId = shopID;
            config.storageNo = param.storageNo;
            config.empNo = param.empNo;
            config.OwnerName = param.OwnerName;
            // Warehouse, employee and trading party all come from GetErpConfig, using the owner
            // name.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            int BIndex = 0;

            try
            {
                // The header, the report details and the draft quantity changes share this
                // transaction.
                db.BeginTransaction();

                //3、插入BillIndex
                BIndex = AddBillIndex(db, param, erpBillNo, OverflowBillType.ToInt32IfNull(0), 9999, -1);
                // Only -1 from AddBillIndex counts as a failure here.
                if (BIndex == -1)
                {
                    throw new WMSException(-2, "添加报溢单信息失败！");
                }
                //4、插入BillDetail
                string ms = AddReportDetail(db, BIndex, shopID, param, OverflowBillType.ToInt32IfNull(0));
                if (!string.IsNullOrEmpty(ms))
                {
                    throw new WMSException(-2, ms);
                }

                //3、在库存量中添加或修改
                DraftQTY(db, BIndex, OverflowBillType.ToInt32IfNull(0));
                // Committing before posting means a posting failure cannot undo the saved bill.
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
                // Both catch blocks roll back and rethrow, so a non-WMS exception reaches the
                // caller unchanged rather than wrapped with code -2.
                throw ex;
            }
            try
            {
                //6、过账
                if (param.isDraft == "2")
                {
                    // The overflow bill type is passed as its raw value here, while the earlier
                    // calls use its integer conversion.
                    BackToPass(db, BIndex, OverflowBillType, shopID);
                }
            }
            catch (WMSException ex)
            {
                // The message says the bill was saved but posting failed, and carries the ERP
                // number with the StopCallBack code.
                throw new WMSException(StopCallBack, "单据保存成功，但过账失败。" + ex.Message, erpBillNo);
            }
            return erpBillNo;
        }

        #endregion

        #region 一键报损接口
        /// <summary>
        /// 一键报损接口
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string LossReportCallBack(IDataBase db, int shopID, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // Follows the same steps as ReportOverflowCallBack, with bill type 9 in every call
            // instead of the overflow type.
            string erpBillNo = param.ERPBillNo;
            if (erpBillNo.IsNullOrEmpty())
            {
                erpBillNo = GetBillNumber(db, shopID, param.WMSBillNo);
            }
            // The duplicate check uses the same bill type 9 that the insert below uses, so a
            // repeated callback finds the earlier loss bill.
            DataSet ds = GetOrderInfo(db, erpBillNo, "9".ToInt32IfNull(0));
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpBillNo, erpBillNo);
            }

            ParamConfig config = new ParamConfig();
            config.shopId = shopID;
            config.storageNo = param.storageNo;
            config.empNo = param.empNo;
            config.OwnerName = param.OwnerName;
            // Settings are resolved from the owner name, warehouse and employee, exactly as for
            // the overflow report.
            param.raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);

            int BIndex = 0;

            try
            {
                db.BeginTransaction();

                //3、插入BillIndex
                BIndex = AddBillIndex(db, param, erpBillNo, "9".ToInt32IfNull(0), 9999, -1);
                // Only -1 is treated as a failed header insert.
                if (BIndex == -1)
                {
                    throw new WMSException(-2, "添加报损单信息失败！");
                }
                //4、插入BillDetail
                string ms = AddReportDetail(db, BIndex, shopID, param, "9".ToInt32IfNull(0));
                if (!string.IsNullOrEmpty(ms))
                {
                    throw new WMSException(-2, ms);
                }

                //3、在库存量中添加或修改
                DraftQTY(db, BIndex, "9".ToInt32IfNull(0));
                // The details and draft quantities for bill type 9 are committed together with the
                // header.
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
                //6、过账
                if (param.isDraft == "2")
                {
                    // BackToPass receives the type as the string "9", matching the integer used
                    // for the insert.
                    BackToPass(db, BIndex, "9", shopID);
                }
            }
            catch (WMSException ex)
            {
                // A posting failure after the commit is reported with StopCallBack and the saved
                // ERP number.
                throw new WMSException(StopCallBack, "单据保存成功，但过账失败。" + ex.Message, erpBillNo);
            }
            return erpBillNo;
        }
        #endregion
    }
}
