/*
 * Handles warehouse callbacks for the FZDRP V58 ERP in the partial WMS class. It checks whether a
 * goods-transfer notice may take an outbound or inbound callback. It appends remarks and custom
 * field values to an existing ERP bill. It also creates a sales outbound bill from a WMS callback.
 * AddSaleBill drives the sales path: it derives the ERP bill code, refuses duplicates, resolves
 * the ERP config and operator, then writes the header through AddWslBill and the lines through
 * AddWslDetail in one transaction before optional posting. Every method works on the caller's
 * IDataBase, so parameters are cleared or added again before statements that reuse it.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Helper;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// 检查商品移仓通知单的出库是否成功
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺标识</param>
        /// <param name="ERPBillNo">商品移仓单号</param>
        /// <param name="vchType">交易类型</param>
        /// <param name="orderType">出库/入库</param>
        /// <returns></returns>
        public virtual bool CheckSPYCTZDoPass(IDataBase db, int shopId, string ERPBillNo, string vchType, int orderType)
        {
            #region 判断是否有回调配置，出库入库
            RaldalinDal raldalinDal = new RaldalinDal();
            List<RaldalinUpOrderBillConfig> listAllConfig = raldalinDal.GetRaldalinUpOrderBillConfig(db, shopId, -1, -1);
            // With no callback config at all for the shop, nothing is checked further and the
            // method answers false.
            if (listAllConfig == null || listAllConfig.Count == 0)
            {
                return false;
            }
            #endregion
            #region
            // Parameters left on the shared db object by earlier calls are cleared so the status
            // query runs with only its own.
            db.ClearParam();
            RaldalinUpOutOrderDal dal = new RaldalinUpOutOrderDal();
            // Table 0 holds the outbound upload status and table 1 the inbound one for this
            // goods-transfer bill. Only the first column of the first row of each is read.
            DataSet ds = dal.GetUpOrderDataSet(db, shopId, ERPBillNo, (int)EnumUpOrderType.GOODSREMOVAL, (int)EnumSureOutType.WMS);
            // -1 stands for no record. A row whose status is null becomes 0 through ToInt32IfNull.
            int getOutOrderSatus = -1;
            if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
            {
                getOutOrderSatus = ds.Tables[0].Rows[0][0].ToInt32IfNull(0);
            }

            int getInOrderSatus = -1;
            if (ds.Tables[1] != null && ds.Tables[1].Rows.Count > 0)
            {
                getInOrderSatus = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }

            //出库类型的单据&如果已经确认出库&则抛出异常不允许
            if (orderType == (int)EnumSureOutType.DELIVERY)
            {
                //商品移仓出库回写为失败&则不允许在次回写
                if (getOutOrderSatus == -1)
                {
                    throw new WMSException(-2, "商品移仓通知单：" + ERPBillNo + ",出库上载失败，不允回调出库。");
                }
                //商品移仓出库回写成功&则不允许在次回写
                if (getOutOrderSatus == 1 || getOutOrderSatus == 2)
                {
                    throw new WMSException(-2, "商品移仓通知单：" + ERPBillNo + ",已确认出库回调，不允回调出库。");
                }
            }

            //入库类型的单据&如果没有确认出库&则抛出异常不允许
            if (orderType == (int)EnumSureOutType.REJECTIONS)
            {
                //判断是否存在出库回调的订单,不存在则抛出异常
                if (ds == null || ds.Tables.Count == 0)
                {
                    throw new WMSException(-2, "商品移仓通知单：" + ERPBillNo + ",还未确认出库回调，不允回调入库。");
                }

                //如果出库失败
                if (getOutOrderSatus == -1)
                {
                    throw new WMSException(-2, "商品移仓通知单：" + ERPBillNo + ",出库上载失败，不允回调入库。");
                }
                //如果出库未完成
                if (getOutOrderSatus != 1 && getOutOrderSatus != 2)
                {
                    // Only statuses 1 and 2 count as a confirmed outbound. Any other value, such
                    // as 0 or 3, blocks the inbound callback.
                    throw new WMSException(-2, "商品移仓通知单：" + ERPBillNo + ",还未确认出库回调，不允回调入库。");
                }
                //如果入库失败&则不允许回写入库
                if (getInOrderSatus == -1)
                {
                    throw new WMSException(-2, "商品移仓通知单：" + ERPBillNo + ",入库上载失败，不允回调入库。");
                }
                //如果出库完成&并且入库回调成功，则入库不能再次回写成功
                if (getInOrderSatus == 1 && getOutOrderSatus == 2)
                {
                    // Inbound status 1 together with outbound status 2 counts as an inbound
                    // already confirmed. Inbound 1 with outbound 1 still passes this check.
                    throw new WMSException(-2, "商品移仓通知单：" + ERPBillNo + ",已确认入库回调，不允回调入库。");
                }
            }

            #endregion

            #region 区分同一交易类型配置多个回调功能
            //判断同一交易有份出入库配置
            List<RaldalinUpOrderBillConfig> listEitherConfig = listAllConfig.Where(p => p.OrderCode == vchType).ToList();
            // Only the first config with this transaction type and the outbound direction is used.
            // Further matches still raise the count checked below.
            RaldalinUpOrderBillConfig raldalinUpOrderOutConfig = listEitherConfig.Where(p => p.OrderCode == vchType && p.OrderType == (int)EnumSureOutType.DELIVERY).FirstOrDefault();
            //完全出库--成功/出库商品数量为0;则成功
            bool hasOutConfig = false;
            if (raldalinUpOrderOutConfig != null)
            {
                // Example: outbound 2 and inbound 0 sets the flag here, since an inbound status of
                // 0 is still above -1.
                if (getOutOrderSatus > 0 && getInOrderSatus > -1)
                    hasOutConfig = true;
                // Outbound 0 passes only when inbound already has a positive status other than 3.
                // Outbound 0 with inbound 3 leaves the flag false.
                if (getOutOrderSatus == 0 && getInOrderSatus > 0 && getInOrderSatus != 3)
                    hasOutConfig = true;
            }

            RaldalinUpOrderBillConfig raldalinUpOrderInConfig = listEitherConfig.Where(p => p.OrderCode == vchType && p.OrderType == (int)EnumSureOutType.REJECTIONS).FirstOrDefault();
            //完全入库--成功/入库商品数量为0;则成功
            bool hasInConfig = false;
            if (raldalinUpOrderInConfig != null)
            {
                // Example: inbound 0 with outbound 2 fails this rule but meets the next one (0,
                // and 2 is not 3). Both flags are then true, and a two-config setup returns true.
                if (getInOrderSatus > 0 && getOutOrderSatus > -1)
                    hasInConfig = true;
                if (getInOrderSatus == 0 && getOutOrderSatus > 0 && getOutOrderSatus != 3)
                    hasInConfig = true;
            }
            //出入都有配置
            if (listEitherConfig.Count == 2)
                return hasOutConfig && hasInConfig;
            else if (listEitherConfig.Count == 1)
            {
                // With a single config, only its own direction decides the result.
                if (raldalinUpOrderOutConfig != null)
                    return hasOutConfig;
                if (raldalinUpOrderInConfig != null)
                    return hasInConfig;
            }

            return false;
            #endregion
        }

        /// <summary>
        /// 获取ERP单据类型
        /// </summary>
        /// <param name="upOrderType"></param>
        /// <returns></returns>
        public override string GetErpBillType(EnumUpOrderType upOrderType)
        {
            // The mapping from upload order type to ERP transaction type is left wholly to
            // OrderFZDRPHelper.
            return OrderFZDRPHelper.GetErpVchType(upOrderType);
        }

        /// <summary>
        /// 设置回传销售/采购的状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billNo">单号</param>
        /// <param name="erpOrderType">单据类型</param>
        /// <param name="customerFields">动态参数</param>
        /// <param name="strRemark">备注</param>
        /// <param name="summaryOrComment">摘要|备注</param>
        public override bool SetOrderStatus(IDataBase db, string billNo, string erpOrderType, Dictionary<string, string> customerFields, string strRemark, int summaryOrComment)
        {
            // The table name comes from the ERP bill type. An unknown type or an empty name ends
            // with an exception before any SQL runs.
            ErpTableInfo tableInfo = GetErpTableNameInfo(erpOrderType);
            if (tableInfo == null || tableInfo.TableIndexName.IsNullOrEmpty())
            {
                throw new WMSException(-2, "未获取到单据[" + billNo + "]的信息");
            }
            // The existing row is read first because custom fields are appended to their stored
            // values, and the stored Remark and Comment feed the new remark.
            string selectSql = string.Format("select top 1 * from {0} where  BillCode=@Number and TypeNo=@Vchtype", tableInfo.TableIndexName);
            db.AddInParam("Number", billNo);
            db.AddInParam("Vchtype", erpOrderType);
            DataTable dt = db.GetDataTable(selectSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new WMSException(-2, "未获取到单据[" + billNo + "]的信息");
            }
            // The select parameters are cleared so the update can add its own. Number and Vchtype
            // are added again at the end for the WHERE clauses.
            db.ClearParam();
            string sql = string.Empty;

            if (customerFields != null && customerFields.Count > 0)
            {
                string tepstr = "";
                string key = "";
                sql = "update " + tableInfo.TableIndexName + " set ";
                // Each key serves as both column name and parameter name, so every key must be a
                // column present in the selected row.
                foreach (var itemMap in customerFields)
                {
                    key = itemMap.Key;
                    tepstr = dt.Rows[0][key].ToString();
                    sql += key + "=@" + key + ",";
                    // A stored value gets the new one appended after a semicolon, e.g. stored A
                    // plus new B gives A;B. An empty stored value is replaced by the new one. The
                    // result is cut to 255 characters.
                    db.AddInParam(key, OrderImportUtil.SubOrderCommentLength(tepstr.IsNullOrEmpty() ? itemMap.Value : tepstr + ";" + itemMap.Value, 255));
                }
                sql = sql.TrimEnd(',');
                sql += " where BillCode=@Number and TypeNo=@Vchtype;";
            }

            if (!strRemark.IsNullOrEmpty())
            {
                // This statement is appended after the custom-field update, so both run in one
                // ExecSQL call. Either one alone is also allowed.
                sql += "update " + tableInfo.TableIndexName + " set Remark=@summary where BillCode=@Number and TypeNo=@Vchtype;";
                // GetSummaryOrComment receives the new remark plus the stored Remark and Comment.
                // Mode 2 takes its Comment entry and any other mode its Summary entry. Either way
                // the result is written to the Remark column.
                string strSetSummary = GetSummaryOrComment(summaryOrComment, strRemark, dt.Rows[0]["Remark"].ToString(), dt.Rows[0]["Comment"].ToString())[summaryOrComment == 2 ? "Comment" : "Summary"];
                // The value chosen for the summary or comment mode is cut to 255
                // characters.
                db.AddInParam("summary", OrderImportUtil.SubOrderCommentLength(strSetSummary, 255));
            }

            // Empty when there were no custom fields and no remark, in which case nothing is
            // written.
            if (sql.IsNullOrEmpty())
            {
                throw new WMSException(-2, "单据[" + billNo + "]没有信息需要设置");
            }
            db.AddInParam("Number", billNo);
            db.AddInParam("Vchtype", erpOrderType);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 生成ERP销售单回传记录单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string AddSaleBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // The ERP bill code is derived from the WMS bill number, so a repeated callback for
            // the same WMS bill maps to the same code and is caught by the check below.
            string newBillcode = GetBillNumber(db, shopId, param.WMSBillNo);
            //查询订单是否已经存在
            DataSet ds = GetOrderInfo(db, newBillcode, WMS.PFXSCKD, true);
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // StopCallBack, with the existing code attached, tells the caller the bill was
                // already made rather than failing with -2.
                throw new WMSException(WMS.StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + newBillcode, newBillcode);
            }

            ParamConfig p = new ParamConfig();
            p.shopId = shopId;
            p.storageNo = param.storageNo;
            p.userNo = param.userNo;
            // The ERP config is resolved from shop, storage and user before any bill data is
            // written. The header and posting steps below read its customer, warehouse and
            // operator values.
            param.raldalinConfigErp = GetErpConfig(db, p, param.RaldalinConfig);

            // The default operator is stored as an ExtInfo entry whose KeyWord is the numeric
            // value of the 签收ETypeId enum member, written as a string. Its KeyValue holds JSON for
            // EtypeInfo.
            var isEtypeFalg = param.RaldalinConfig.ExtInfo.FirstOrDefault(ext => ext.KeyWord == ((int)EnumIdentification.签收ETypeId).ToString());
            if (isEtypeFalg == null || isEtypeFalg.KeyValue.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请先在全程通中设置默认制单人。");
            }
            if (isEtypeFalg != null && !isEtypeFalg.KeyValue.IsNullOrEmpty())
            {
                Config config = new Config();
                EtypeInfo etypeInfo = isEtypeFalg.KeyValue.ParseFormJson<EtypeInfo>();
                // Only the Erec from the stored JSON is used. The operator is looked up again in
                // the ERP, and its EtypeID becomes the creator of the new bill.
                param.raldalinConfigErp.EtypeInfo = config.GetOperatorInfoByErec(db, etypeInfo.Erec);
                if (param.raldalinConfigErp.EtypeInfo == null || param.raldalinConfigErp.EtypeInfo.Erec.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "请先在全程通中设置默认制单人。");
                }
                param.raldalinConfigErp.ETypeId = param.raldalinConfigErp.EtypeInfo.EtypeID;
            }
            List<WMSQCTProduct> listRelationsDetail = param.detail;
            DataTable dtPD = new DataTable();
            IProductMatching matching = SyncFactory.GetProduct(shopId.ToString());
            //查询全程通的商品资料和RPC的商品资料
            List<RaldalinProductRelationsDetail> listProducts = GetRaldalinProductList(db, shopId, param);

            #region 处理回调生成销售单
            // The internal bill number is the current time down to a ten-thousandth of a second,
            // read as an 18-digit number, which fits in a long.
            long billcode = DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong(0L);
            try
            {
                // Arrears and the settlement tag are read for the customer before the transaction
                // opens. A missing Brec becomes 0, with 0 and Cash passed as the defaults.
                decimal defArrears = GetArrears(db, param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(0), 0);
                //获取ERP的往来单位结算方式配置
                int defStltag = GetStlTag(db, param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(0), (int)EnumTradeStltagType.Cash);

                // Header and detail are written in one transaction, so a failure in either leaves
                // neither behind.
                db.BeginTransaction();
                AddWslBill(db, shopId, billcode, newBillcode, param, defArrears, defStltag);
                AddWslDetail(db, shopId, billcode, newBillcode, param, listProducts);
                db.CommitTransaction();

            }
            catch (WMSException wex)
            {
                db.RollbackTransaction();
                // A WMS error code is kept and only the message is prefixed. Any other exception
                // is mapped to -2.
                throw new WMSException(wex.ErrorCode, "单据添加失败。" + wex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据添加失败。" + ex.Message);
            }

            #endregion

            #region 过账

            try
            {
                // Posting runs only when isDraft is the string 2. Any other value leaves the saved
                // bill unposted.
                if (param.isDraft == "2")
                {

                    BackToPass(db, billcode, newBillcode, WMS.PFXSCKD, shopId);
                }
            }
            catch (WMSException wex)
            {
                // The bill is already committed at this point, so a posting failure is reported
                // with StopCallBack and the new code rather than as a plain failure.
                throw new WMSException(WMS.StopCallBack, "已处理单据,但过账失败。" + wex.Message, newBillcode);
            }

            #endregion

            //把生成的新单号返回去 更新到上载表里面去
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            // These are set only once the bill is saved, so the caller can store the WMS number
            // and the new ERP code in the upload record.
            raldalinUpOrder.CallBackErpNewOrderNo = newBillcode;
            return newBillcode;
        }

        /// <summary>
        /// 添加销售单的主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="billno"></param>
        /// <param name="newBillcode"></param>
        /// <param name="param"></param>
        /// <param name="arrears"></param>
        /// <param name="stlTag"></param>
        protected virtual string AddWslBill(IDataBase db, int shopID, long billno, string newBillcode, ParamAddCallBack param, decimal arrears, int stlTag)
        {
            // Columns for audit, check, tally, execution and stop take literal nulls and zeros in
            // VALUES, alterguid gets a fresh newid(), and ogncode an empty string. Only the
            // parameters added below come from the callback and config.
            string sql = "Insert Into WslBill(billno,billcode,typeno,billdate,ordbillno,ntfbillno,exebillno,dlvdate,incnlid,inctmid,inwhsid,outcnlid,outctmid,outwhsid,elyid,discount,tradeid,ctrltypeid,stdprice,referprice,limitdays,stltag,ivctype,billsource,creator,createtime,editor,edittime,auditor,audittime,checker,checktime,tallyman,tallytime,executor,exectime,stopman,stoptime,ifaudit,ifcheck,iftally,ifstl,ifexec,ifstop,ifblc,printnum,crrnum,crrtime,imprest,impabate,impblc,imprate,impdate,stlid,remark,viewtype,paytotal,ogncode,billntfqty,duetotal,firsttotal,firststlid,ordbillcode,ntfbillcode,alterguid,deptid,ifpm,estarrtotal,sendcompany,sendwayno,billrebatetotal,ifrebate,linktypeno,linkbillno,billfulldis,ctmlinkman,ctmphone,ctmaddr,billtaxtotal,billtaxnototal,ifreverse,ifpay,ifrcp,rcptotal,senddriver,sendremark) " +
                "values(@billno,@billcode,@typeno,@billdate,@ordbillno,@ntfbillno,@exebillno,@dlvdate,@incnlid,@inctmid,@inwhsid,@outcnlid,@outctmid,@outwhsid,@elyid,@discount,@tradeid,@ctrltypeid,@stdprice,@referprice,@limitdays,@stltag,@ivctype,@billsource,@creator,@createtime,null,null,null,null,null,null,null,null,null,null,null,null,0,0,0,0,0,0,0,0,0,null,@imprest,@impabate,@impblc,@imprate,@impdate,@stlid,@remark,@viewtype,@paytotal,'',@billntfqty,@duetotal,0,NULL,@ordbillcode,@ntfbillcode,newid(),@deptid,0,@estarrtotal,null,null,0,0,null,null,0,@ctmlinkman,@ctmphone,@ctmaddr,0,0,0,0,0,0,null,null)";

            db.AddInParam("billno", billno);
            db.AddInParam("billcode", newBillcode);
            db.AddInParam("typeno", WMS.PFXSCKD);
            db.AddInParam("billdate", param.billDate.ToDateStr(DateTime.Now));
            db.AddInParam("ordbillno", "");
            db.AddInParam("ordbillcode", "");
            db.AddInParam("ntfbillno", "");
            db.AddInParam("ntfbillcode", "");
            db.AddInParam("exebillno", "");
            // The delivery date is set ten days after now.
            db.AddInParam("dlvdate", DateTime.Now.AddDays(10).ToDateStr(default(DateTime)));
            //购销必填信息
            //往来单位
            db.AddInParam("incnlid", null);
            // The customer goes into inctmid. Both outcnlid and outctmid take the warehouse SId,
            // and outwhsid takes the warehouse id.
            db.AddInParam("inctmid", param.raldalinConfigErp.BTypeId);
            //交货地-序时账Incnlid
            db.AddInParam("inwhsid", null);
            //发货地-序时账Outcnlid
            db.AddInParam("outcnlid", param.raldalinConfigErp.KtypeInfo.SId);
            //配送地-序时账OutCtmid
            db.AddInParam("outctmid", param.raldalinConfigErp.KtypeInfo.SId);
            //发货仓库
            db.AddInParam("outwhsid", param.raldalinConfigErp.KTypeId);
            // elyid takes the Erec of the customer config, not of the operator.
            db.AddInParam("elyid", param.raldalinConfigErp.BtypeInfo.Erec);
            db.AddInParam("discount", 1);
            db.AddInParam("tradeid", 0);
            db.AddInParam("ctrltypeid", 0);
            db.AddInParam("stdprice", 0);
            db.AddInParam("referprice", 0);
            db.AddInParam("limitdays", 0);
            db.AddInParam("stltag", stlTag);
            db.AddInParam("ivctype", 0);
            db.AddInParam("billsource", WMS.strBackRemark);
            // ETypeId was set in AddSaleBill from the operator looked up in the ERP.
            db.AddInParam("creator", param.raldalinConfigErp.ETypeId);// 录单员            
            db.AddInParam("createtime", DateTime.Now);
            db.AddInParam("imprest", 0);
            db.AddInParam("impabate", 0);
            db.AddInParam("impblc", 0);
            db.AddInParam("imprate", 0);
            db.AddInParam("impdate", "");
            db.AddInParam("stlid", 2);
            // Example: WMS number W1, no logistics number and remark x give "第三方回写生成 :W1 x". A
            // logistics number is added as ",物流单号:" plus the number. The whole text is cut to 255
            // characters.
            db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength("第三方回写生成 :" + param.WMSBillNo + (param.TMSBillNo.IsNullOrEmpty() ? "" : ",物流单号:" + param.TMSBillNo) + " " + param.remark, 255));
            db.AddInParam("viewtype", 12);
            db.AddInParam("paytotal", 0);
            db.AddInParam("billntfqty", 0);
            db.AddInParam("deptid", 0);
            db.AddInParam("ctmlinkman", "");
            db.AddInParam("ctmphone", "");
            db.AddInParam("ctmaddr", "");
            // The customer's arrears fill both duetotal and the estimated arrears column
            // estarrtotal.
            db.AddInParam("duetotal", arrears);
            //预计欠款
            db.AddInParam("estarrtotal", arrears);

            // A failed insert throws, so the transaction in AddSaleBill rolls back. On success the
            // return value is always an empty string.
            if (!db.ExecSQL(sql))
            {
                throw new WMSException(-2, "添加主表失败！");
            }

            return "";
        }
    }
}
