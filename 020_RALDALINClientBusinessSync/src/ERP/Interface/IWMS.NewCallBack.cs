/*
 * Writes WMS callbacks back into the ERP and records each outcome on the matching upload-order
 * record. NewCallBack runs a fixed sequence of steps. It resolves the order type, rejects
 * duplicates, loads the ERP bill dataset (or the wave bill), builds an add dataset through
 * SetAddData, and writes it with AddErpBill. Every result or error is saved through UpdateUpOrder,
 * which routes to the in-order or out-order DAL by direction. SetBillStatus turns status key/value
 * pairs into remark or custom-field text for SetOrderStatus, and it can run a sale receipt first.
 * InCallBackSetStatus handles the inbound case behind a site extension setting, and small helpers
 * match batches and copy DataRow values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// WMS接口积木包接口
    /// </summary>
    public abstract partial class IWMS
	{
		/// <summary>
		/// 批属性查询，采用单独的处理方式，其它ERP根据需求再实现该方法
		/// </summary>
		/// <param name="db">数据库对象</param>
		/// <param name="param">查询参数</param>
		/// <param name="queryGoodsBatch">上载的批属性集合</param>
        public virtual GoodsBatchQuery CheckGoodsBatch(IDataBase db, QueryGoodsBatchParam param, List<GoodsBatchQuery> queryGoodsBatch)
		{
			GoodsBatchQuery findOne = new GoodsBatchQuery();

			// Matching runs over the list returned by Copy rather than the caller's list, and the
			// found object is taken from that list.
			List<GoodsBatchQuery> newQueryGoodsBatch = queryGoodsBatch.Copy<List<GoodsBatchQuery>>();

			// With no job number, only the expiry date and factory date must match; otherwise the
			// job number must match as well. When several entries match, the first one wins.
			if (param.jobNumber.IsNullOrEmpty())
			{
				findOne = newQueryGoodsBatch.Where(p => p.UsefulEndDate == param.usefulEndDate && p.OutFactoryDate == param.outFactoryDate).FirstOrDefault();
			}
			else
			{
				findOne = newQueryGoodsBatch.Where(p => p.JobNumber == param.jobNumber && p.OutFactoryDate == param.outFactoryDate && p.UsefulEndDate == param.usefulEndDate).FirstOrDefault();
			}

			// The method never returns null: a miss yields a fresh, empty GoodsBatchQuery, so
			// callers must check its fields instead of testing for null.
			findOne = findOne == null ? new GoodsBatchQuery() : findOne;

			return findOne;
		}

        /// <summary>
        /// Returns the ERP number the callback produced. Every failure path saves updateOrder
        /// through UpdateUpOrder before it rethrows a WMSException, so the upload record always
        /// shows the last message. Errors with code StopCallBack mark the record as loaded, as if
        /// the callback were done; any other code leaves it open for a retry.
        /// </summary>
        public virtual string NewCallBack(IDataBase db, int shopId, ParamCallBack param, EnumUpOrderType upOderType)
        {
            /// <summary>
            /// 回写过程
            /// 通过分层实现
            /// 第一层：基础验证，通过通讯，连接ERP和中间件，通过连接读取配置信息，查询数据
            /// 第二层：基础验证，验证出入库单的处理流程

            /// </summary>
            /// <param name="db">数据库连接</param>
            /// <param name="shopId">站点ID</param>
            /// <param name="param">回调的必要参数，里面包含了当前的配置</param>
            /// <param name="upOderType">回调的参数逻辑，第三方，出入库</param>
            /// <returns></returns>

            RaldalinUpOrderBase updateOrder = new RaldalinUpOrderBase();
            // Stays empty unless GetUpOrderItem runs; the non-stop error path sets it to null, so
            // no item rows are saved for a failed callback.
            List<RaldalinUpOrderItem> items = new List<RaldalinUpOrderItem>();

            // Starts as the ERP bill number from the callback. The third-logistics branch and the
            // wave branch replace it with a generated or rewritten number.
            string newErpNumber = param.ERPBillNo;
            // 设置验证指令 的值
            EnumUpInOrOut orderInOrOut = (EnumUpInOrOut)9999999;

            // If an exception is thrown before GetOrderType runs, orderInOrOut keeps the 9999999
            // sentinel. UpdateUpOrder then treats it as not sync_in_callback and saves to the
            // out-order table.
            try
            {
                //转化单据类型
                EnumUpOrderType enumUpOrderType = UpOrderTypeConversion(upOderType);

                //查询获取上传的信息,其中包含了ERP的单据号
                updateOrder = CallBackGetRaldalinUpOrder(shopId, param, enumUpOrderType, EnumUpOrderStatus.AlreadyUploaded);

                //获取单据的类型
                orderInOrOut = GetOrderType(upOderType, true).ToEnum(default(EnumUpInOrOut));
                if (orderInOrOut == (EnumUpInOrOut)9999999)
                {
                    throw new WMSException(-2, "未找到单据类型:" + param.orderTypeCode);
                }

                //单据查重操作
                string erpBillNumber = IsExitByWMSNumber(db, param.WMSBillNo, shopId, (int)orderInOrOut);
                // Duplicate check by WMS number. A hit is reported with StopCallBack, so the catch
                // block stores the existing ERP number and marks the record loaded instead of
                // failing it.
                if (!erpBillNumber.IsNullOrWhiteSpace())
                {
                    throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpBillNumber, erpBillNumber);
                }
                #region 获取应该上传到ERP的单据信息
                //获取上载单
                List<RaldalinUpOrderBase> upData = GetUploadOrderList(db, param.ERPBillNo, shopId, (int)enumUpOrderType, (int)orderInOrOut);
                // The callback is refused with code -2 when no upload record exists for this ERP
                // number, site, type and direction.
                if (upData == null || upData.Count == 0)
                {
                    throw new WMSException(-2, "单据没有上载或上载失败，不能进行回调写入！");
                }
                else
                {
                    foreach (var item in upData)
                    {
                        // Contains is a substring test, so a stored CallBackOrderNo that holds
                        // this WMS number anywhere counts as already called back.
                        if (!item.CallBackOrderNo.IsNullOrEmpty() && item.CallBackOrderNo.Contains(param.WMSBillNo))
                        {
                            throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + item.CallBackErpNewOrderNo, param.ERPBillNo);
                        }
                    }
                }
                // This ERP type is used only to look up the wave setting. Each branch below
                // overwrites vchType through its out parameter.
                string vchType = GetErpBillType(enumUpOrderType);

                #region 波次单生成

                bool isSyncWaveOrder = false;

                //获取波次的配置信息
                string condition = param.RaldalinConfig.UpOrderBillConfig.Where(p => p.OrderCode == vchType).FirstOrDefault()?.Condition;
                if (!condition.IsNullOrEmpty())
                {
                    isSyncWaveOrder = condition.ParseFormJson<UpOrderSetup>().IsSyncWaveOrder;
                }
                // Keeps the value 0 except on the wave path, where GetRecordBillData sets it to
                // the number of uploaded orders.
                int erpBillCount = 0;
                DataSet erpData = new DataSet();

                // For both third-logistics types, a new ERP number is generated from the WMS
                // number, and an existing bill with that number stops the callback. The source
                // bill is then loaded with the unconverted upOderType, while the other paths use
                // the converted type.
                if (upOderType == EnumUpOrderType.ThirdLogistics2 || upOderType == EnumUpOrderType.ThirdLogistics1)
                {
                    newErpNumber = GetBillNumber(db, shopId, param.WMSBillNo);

                    if (ExistsErpBill(db, newErpNumber))
                    {
                        throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + newErpNumber, newErpNumber);
                    }

                    erpData = GetErpBillInfo(db, param.ERPBillNo, upOderType, out vchType);
                }
                else if (isSyncWaveOrder)//波次单特殊的
                {
                    // GetRecordBillData can rewrite newErpNumber when several uploads exist, so
                    // the record takes the rewritten number as ErpOrderNo and the WMS number as
                    // ThirdOrderNo.
                    erpData = GetRecordBillData(db, upData, enumUpOrderType, shopId, ref newErpNumber, ref erpBillCount, out vchType);
                    updateOrder.ErpOrderNo = newErpNumber;
                    updateOrder.ThirdOrderNo = param.WMSBillNo;
                }
                else
                {
                    erpData = GetErpBillInfo(db, param.ERPBillNo, enumUpOrderType, out vchType);
                }

                #endregion

                // Table 0 is read as the bill header and table 1 as its details, and both must
                // have rows. A missing bill is a stop rather than a retryable error, so the record
                // is marked loaded with this message.
                if (erpData == null || erpData.Tables == null || erpData.Tables.Count < 2 ||
                    erpData.Tables[0].Rows.Count == 0 || erpData.Tables[1].Rows.Count == 0)
                {
                    throw new WMSException(StopCallBack, "未找到单据相关信息，单据已删除或已过账！");
                }
                if (vchType.IsNullOrEmpty())
                {
                    throw new WMSException(StopCallBack, "未找到相关类型的单据！");
                }

                //主表数据结构
                DataTable tableIndex = erpData.Tables[0];
                if (tableIndex == null || tableIndex.Rows.Count <= 0)
                {
                    throw new WMSException(StopCallBack, "未找到" + param.ERPBillNo + "单据主表相关信息！");
                }
                //明细数据结构
                DataTable tableDetail = erpData.Tables[1];
                if (tableDetail == null || tableDetail.Rows.Count <= 0)
                {
                    throw new WMSException(StopCallBack, "未找到" + param.ERPBillNo + "单据明细相关信息！");
                }

                // Already-written check: a bill is rejected when any uploaded record's
                // CallBackErpNewOrderNo contains the new ERP number. The check is skipped when the
                // header Remark contains the red-reversal marker, including its trailing space. A
                // header without a Remark column makes the DataRow indexer throw, which ends up as
                // code -2.
                if (!tableIndex.Rows[0]["Remark"].ToString().Contains("第三方红冲 ") &&
                        upData.Where(p => !p.CallBackErpNewOrderNo.IsNullOrEmpty() && p.CallBackErpNewOrderNo.Contains(newErpNumber)).Any())
                {
                    throw new WMSException(StopCallBack, "ERP单号：" + newErpNumber + ",已回写过",newErpNumber);
                }

                // The serialized header table is kept on the record, so both the success path and
                // the error paths save it.
                updateOrder.ErpBillOriginalInfo = tableIndex.GetJsonByObj();

                // VerifyErpOrder runs only for third-logistics callbacks, while CheckErpOrder runs
                // for all. Both are empty in this class, so here they never reject a bill.
                if (upOderType == EnumUpOrderType.ThirdLogistics2 || upOderType == EnumUpOrderType.ThirdLogistics1)
                {
                    VerifyErpOrder(db, shopId, erpData, vchType);
                }
                CheckErpOrder(db, shopId, erpData, vchType);
                #endregion
                #region 第二层：根据出库单入库单的不同，分为不同的处理逻辑进行处理

                // AddDataParam carries the shared state read by SetAddData, GetUpOrderItem and
                // AddErpBill. ParamCallBack is given a copy, so changes SetAddData makes do not
                // reach param.
                AddDataParam addDataParam = new AddDataParam();
                addDataParam.ShopId = shopId;
                addDataParam.NewErpNumber = newErpNumber;
                addDataParam.RaldalinUpOrder = updateOrder;
                addDataParam.UpOderType = enumUpOrderType;
                //深复制
                addDataParam.ParamCallBack = param.Copy<ParamCallBack>();
                addDataParam.ErpDataSet = erpData;
                addDataParam.OrderInOrOut = orderInOrOut;
                addDataParam.ErpVchType = vchType;
                addDataParam.IsSyncWaveOrder = isSyncWaveOrder;
                addDataParam.ErpBillCount = erpBillCount;

                // The add dataset starts with two empty tables named indexTableName and
                // detailTableName, in that order. The check after SetAddData requires both to hold
                // rows.
                DataSet addDataSet = new DataSet();
                DataTable dtAddIndex = new DataTable();
                dtAddIndex.TableName = indexTableName;
                addDataSet.Tables.Add(dtAddIndex);
                DataTable dtAddDetail = new DataTable();
                dtAddDetail.TableName = detailTableName;
                addDataSet.Tables.Add(dtAddDetail);

                SetAddData(db, addDataParam, addDataSet);

                if (addDataSet == null || addDataSet.Tables.Count < 2 || addDataSet.Tables[0] == null ||
                addDataSet.Tables[1] == null || addDataSet.Tables[0].Rows.Count == 0 || addDataSet.Tables[1].Rows.Count == 0)
                {
                    // An empty add dataset is a -2 error, so the catch block also clears the
                    // callback numbers and items.
                    newErpNumber = "";
                    throw new WMSException(-2, "回写设置" + param.ERPBillNo + "单据信息错误！");
                }

                //判断是明细拆分或波次单生成 实现的
                ParamCallBack newParamCallBack = param.Copy<ParamCallBack>();

                // A fresh copy of the original param is used from here on. Only raldalinConfigErp
                // is carried over from the copy that SetAddData worked on.
                newParamCallBack.raldalinConfigErp = addDataParam.ParamCallBack.raldalinConfigErp;

                //赋值
                addDataParam.ParamCallBack = newParamCallBack;

                // Items are built from erpData before it is possibly set to null below.
                items = GetUpOrderItem(db, shopId, erpData, addDataParam);

                //波次单时，传值null进去
                if (!isSyncWaveOrder)
                {
                    // AddErpBill receives the source ERP dataset only for wave bills and null in
                    // every other case.
                    erpData = null;
                }

                AddErpBill(db, addDataParam, addDataSet, erpData);

                updateOrder.CallBackOrderNo = param.WMSBillNo;
                updateOrder.CallBackErpNewOrderNo = newErpNumber;
                #endregion
            }
            catch (WMSException ex)
            {
                // For stop errors the record keeps the WMS number, the ERP number and the loaded
                // state. Other codes clear both callback numbers and leave IsSync as
                // CallBackGetRaldalinUpOrder returned it. Either way the code, message and
                // ErpBillCode are rethrown.
                updateOrder.Message = ex.Message;

                ////返回stopconfing值
                if (ex.ErrorCode == StopCallBack)
                {
                    updateOrder.CallBackOrderNo = param.WMSBillNo;
                    updateOrder.CallBackErpNewOrderNo = newErpNumber;
                    updateOrder.IsSync = (int)EnumUpState.EnumOnLoaded;
                }
                else
                {
                    updateOrder.CallBackOrderNo = "";
                    updateOrder.CallBackErpNewOrderNo = "";
                    items = null;
                }

                UpdateUpOrder(db, updateOrder, items, (int)orderInOrOut);

                throw new WMSException(ex.ErrorCode, ex.Message, ex.ErpBillCode);
            }
            catch (Exception ex)
            {
                // Non-WMS exceptions are saved with no items and rethrown as code -2 carrying only
                // the message.
                updateOrder.CallBackOrderNo = "";
                updateOrder.CallBackErpNewOrderNo = "";
                updateOrder.Message = ex.Message;
                UpdateUpOrder(db, updateOrder, null, (int)orderInOrOut);
                throw new WMSException(-2, ex.Message);
            }

            // On success the record is marked loaded and saved together with the item rows built
            // above.
            updateOrder.CallBackOrderNo = param.WMSBillNo;
            updateOrder.CallBackErpNewOrderNo = newErpNumber;
            updateOrder.IsSync = (int)EnumUpState.EnumOnLoaded;

            UpdateUpOrder(db, updateOrder, items, (int)orderInOrOut);

            return newErpNumber;
        }

        /// <summary>
        /// Sets erpBillCount to the number of uploaded orders. With one order or fewer, the bill is
        /// loaded by the given number unchanged. Otherwise the number is first rewritten by
        /// SetBillNumber; for example, 3 uploads call SetBillNumber(number, 2). Only the
        /// multi-upload path checks for two tables here, but NewCallBack checks the result either
        /// way. upData must not be null, which NewCallBack ensures beforehand.
        /// </summary>
        public DataSet GetRecordBillData(IDataBase db, List<RaldalinUpOrderBase> upData, EnumUpOrderType upOderType,
        int shopId, ref string newErpNumber, ref int erpBillCount, out string erpVchType)
        {
            erpBillCount = upData.Count;
            if (erpBillCount <= 1)
            {
                return GetErpBillInfo(db, newErpNumber, upOderType, out erpVchType);
            }

            if (erpBillCount > 0)
            {
                newErpNumber = SetBillNumber(newErpNumber, erpBillCount - 1);
            }

            DataSet erpData = GetErpBillInfo(db, newErpNumber, upOderType, out erpVchType);
            if (erpData == null || erpData.Tables == null || erpData.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到单据相关信息！");
            }

            return erpData;
        }

        /// <summary>
        /// Empty hook called by NewCallBack for third-logistics callbacks only, before
        /// CheckErpOrder. A WMSException thrown from an override would be handled by NewCallBack's
        /// catch blocks.
        /// </summary>
        public virtual void VerifyErpOrder(IDataBase db, int shopId, DataSet erpDataSet, string erpVchType)
        {

        }

        /// <summary>
        /// Empty hook called by NewCallBack for every callback type after the bill data is
        /// validated.
        /// </summary>
        public virtual void CheckErpOrder(IDataBase db, int shopId, DataSet erpDataSet, string erpVchType)
        {

        }

        /// <summary>
        /// Saves a new upload record for a split bill in the not-loaded state. It is typed from
        /// addDataParam, stores the serialized add dataset, and is saved with no items. The
        /// direction comes from addDataParam.OrderInOrOut, so it goes to the same in or out table
        /// as the parent callback.
        /// </summary>
        public virtual void AddUpOrder(IDataBase db, AddDataParam addDataParam, DataSet addDataSet, string setErpNumber, string vchcode)
        {
            /// <summary>
            /// 在写入拆分单据的时候会存在不同进入该方法
            /// </summary>
            /// <param name="db"></param>
            /// <param name="addDataParam"></param>
            /// <param name="addDataSet"></param>
            /// <param name="setErpNumber"></param>
            /// <param name="vchcode"></param>
            /// 
            RaldalinUpOrderBase raldalinEntity = new RaldalinUpOrderBase();
            raldalinEntity.ErpOrderId = vchcode.ToString();
            raldalinEntity.ErpOrderNo = setErpNumber;
            raldalinEntity.ShopId = addDataParam.ShopId;
            raldalinEntity.IsSync = (int)EnumUpState.EnumNoLoad;
            raldalinEntity.Message = "单据回写拆分单据";
            // A missing bill date becomes default(DateTime).
            raldalinEntity.BillCreateTime = addDataParam.ParamCallBack.billDate.ToDateTimeIfNull(default(DateTime));
            raldalinEntity.ErpOrderType = ((int)addDataParam.UpOderType).ToString();
            raldalinEntity.ErpOrderTypeName = EnumHelper.GetMemberDescription<EnumUpOrderType>(addDataParam.UpOderType);
            raldalinEntity.ErpBillOriginalInfo = addDataSet.GetJsonByObj();
            UpdateUpOrder(db, raldalinEntity, null, (int)addDataParam.OrderInOrOut);
        }

        public virtual void UpdateUpOrder(IDataBase db, RaldalinUpOrderBase raldalinUpOrder, List<RaldalinUpOrderItem> raldalinUpOrderItems, int orderType)
        {
            // Only sync_in_callback uses the in-order DAL; every other direction value, including
            // the NewCallBack sentinel, goes to the out-order DAL. The record is copied into the
            // concrete type and stamped with the local current time before saving.
            if (orderType == (int)EnumUpInOrOut.sync_in_callback)
            {
                RaldalinUpInOrderDal raldalinUpInOrderDal = new RaldalinUpInOrderDal();
                RaldalinUpInOrder InOrder = raldalinUpOrder.Copy<RaldalinUpInOrder>();
                InOrder.BillUpdateTime = DateTime.Now;
                raldalinUpInOrderDal.AddRaldalinUpInOrder(db, InOrder, raldalinUpOrderItems);
            }
            else
            {
                RaldalinUpOutOrderDal raldalinUpOutOrderDal = new RaldalinUpOutOrderDal();
                RaldalinUpOutOrder OutOrder = raldalinUpOrder.Copy<RaldalinUpOutOrder>();
                OutOrder.BillUpdateTime = DateTime.Now;
                raldalinUpOutOrderDal.AddRaldalinUpOutOrder(db, OutOrder, raldalinUpOrderItems);
            }
        }

        /// <summary>
        /// 获取DataRow值
        /// </summary>
        /// <param name="row"></param>
        /// <param name="collName">列名</param>
        /// <param name="defaultValue">默认返回值</param>
        /// <returns></returns>
        public static object GetRowValue(DataRow row, string collName, Object defaultValue)
        {
            // A missing column yields defaultValue. A present column returns its stored value,
            // which may be DBNull.Value rather than defaultValue.
            if (!row.Table.Columns.Contains(collName))
            {
                return defaultValue;
            }
            else
            {
                return row[collName];
            }
        }

        /// <summary>
        /// 复制行值
        /// </summary>
        /// <param name="sourceRow">源行</param>
        /// <param name="targetRow">目标行</param>
        public void CopyDataRow(DataRow sourceRow, DataRow targetRow)
        {
            // A null row on either side makes this a no-op.
            if (sourceRow == null || targetRow == null)
            {
                return;
            }

            foreach (DataColumn column in sourceRow.Table.Columns)
            {
                // Only columns that exist by name in both tables are copied; extra target columns
                // keep their values.
                if (targetRow.Table.Columns.Contains(column.ColumnName))
                {
                    targetRow[column.ColumnName] = sourceRow[column.ColumnName];
                }
            }
        }

        /// <summary>
        /// 设置第三方仓配状态方法
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="shopId">站点的ID</param>
        /// <param name="cfg">站点配置</param>
        /// <param name="param">传输的信息体</param>
        /// <returns></returns>
        public virtual bool SetBillStatus(IDataBase db, int shopId, RaldalinConfig cfg, BillStatusParam param)
        {
            // The raw bill type decides the direction through GetOrderType, while the converted
            // type selects the ERP bill type. The config entry must match direction, be enabled,
            // and have the same order code.
            EnumUpOrderType upOrderType = param.BillType.ToEnum(default(EnumUpOrderType));
            EnumUpOrderType enumUpOrderType = upOrderType;
            enumUpOrderType = UpOrderTypeConversion(upOrderType);
            int inOrOut = GetOrderType(upOrderType, true);
            string erpOrderType = GetErpBillType(enumUpOrderType);
            RaldalinUpOrderBillConfig billCfg = cfg.UpOrderBillConfig.Where(x => x.OrderType == inOrOut && x.OrderUsing == true && x.OrderCode == erpOrderType).FirstOrDefault();
            if (billCfg == null)
            {
                throw new WMSException(-2, "未找到单据的配置信息");
            }

            if (billCfg.Condition.IsNullOrEmpty())
            {
                throw new WMSException(-2, "未设置单据的高级配置");
            }

            UpOrderSetup upOrderSetup = billCfg.Condition.ParseFormJson<UpOrderSetup>();
            // WmsStatus names the ERP field that receives the status text; the value "Remark"
            // sends it to the remark instead of a custom field.
            if (upOrderSetup.WmsStatus.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请先设置仓配状态回写单据字段");
            }
            string field36 = upOrderSetup.WmsStatus;
            try
            {
                // When the extension value is "1", outbound orders other than the two excluded
                // types are handed entirely to OutSetErpWarehouseManagementStatus, and the loop
                // below is skipped.
                RaldalinExtConfig configOutSetErpWarehouseManagementStatus = cfg.ExtInfo.Where(p => p.KeyWord == EnumIdentification.OutSetWarehouseManagementStatus.ToString()).FirstOrDefault();
                if (inOrOut == (int)EnumUpInOrOut.sync_out &&
                    enumUpOrderType != EnumUpOrderType.ReplAppropriationOrder &&
                    enumUpOrderType != EnumUpOrderType.TaxKeepingService &&
                    configOutSetErpWarehouseManagementStatus != null && configOutSetErpWarehouseManagementStatus.KeyValue == "1")//特殊逻辑
                {
                    return OutSetErpWarehouseManagementStatus(db, shopId, cfg, param, inOrOut, erpOrderType);
                }

                Dictionary<string, string> customerFields = new Dictionary<string, string>();
                string strRemark = "";
                ParamSaleReceipted paramReceipted = null;
                // Entries with an empty keyword or value, and the SignUrl entry, are skipped. For
                // field "Remark", Picking=A and Driver=B give "拣货员(A) 司机(B) " in strRemark. For
                // any other field X, they give customerFields[X] = "拣货员(A),司机(B)".
                foreach (var item in param.Status)
                {
                    if (item.KeyWord.IsNullOrEmpty() || item.KeyValue.IsNullOrEmpty())
                    {
                        continue;
                    }
                    if (item.KeyWord == "SignUrl")
                    {
                        continue;
                    }
                    // Only outbound sign statuses build a receipt request. If several entries
                    // qualify, the last one wins, and the SignUrl is looked up from the same
                    // status list.
                    if (inOrOut == (int)EnumUpInOrOut.sync_out && (item.KeyValue == "整单签收" || item.KeyValue == "部分签收" || item.KeyValue == "整单拒收"))
                    {
                        paramReceipted = new ParamSaleReceipted();
                        paramReceipted.ERPBillNo = param.BillNo;
                        paramReceipted.OrderTypeCode = enumUpOrderType;
                        paramReceipted.WmsStatus = item.KeyValue;
                        paramReceipted.SignUrl = param.Status.Where(p => p.KeyWord == "SignUrl").FirstOrDefault()?.KeyValue.ToStringIfNull("");
                    }

                    if (field36 == "Remark")
                    {
                        strRemark += GetRemarkInfo(item.KeyWord, item.KeyValue) + " ";
                    }
                    else if (customerFields.ContainsKey(field36))
                    {
                        customerFields[field36] = customerFields[field36] + "," + GetRemarkInfo(item.KeyWord, item.KeyValue);
                    }
                    else
                    {
                        customerFields.Add(field36, GetRemarkInfo(item.KeyWord, item.KeyValue));
                    }
                }

                if (paramReceipted != null && !paramReceipted.WmsStatus.IsNullOrEmpty())
                {
                    // The receipt runs before SetOrderStatus on the same db object. Its exceptions
                    // are logged and do not change the status result.
                    try
                    {
                        SaleReceipted(db, shopId, cfg, paramReceipted);
                    }
                    catch (Exception ex)
                    {
                        writeLog("单据签收：" + shopId, ex);
                    }
                }
                // The returned flag is whatever SetOrderStatus reports.
                return SetOrderStatus(db, param.BillNo, erpOrderType, customerFields, strRemark, cfg.SummaryOrComment);

            }
            catch (WMSException ex)
            {
                // WMS errors keep their code and message; all other exceptions become code -2.
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                throw new WMSException(-2, ex.Message);
            }
        }

        private string GetRemarkInfo(string keyWord, string keyValue)
        {
            string info = "";
            // Four known keywords wrap the value in a role label, for example Driver with B gives
            // "司机(B)". Any other keyword returns the value unchanged.
            switch (keyWord)
            {
                case "Picking":
                    info = "拣货员(" + keyValue + ")";
                    break;
                case "Reviewer":
                    info = "复核员(" + keyValue + ")";
                    break;
                case "Driver":
                    info = "司机(" + keyValue + ")";
                    break;
                case "DeliverMan":
                    info = "送货员(" + keyValue + ")";
                    break;
                default:
                    info = keyValue;
                    break;
            }
            return info;
        }

        /// <summary>
        /// Runs only for inbound types, where GetOrderType returns 1. It is gated by the same
        /// OutSetWarehouseManagementStatus extension keyword that SetBillStatus checks. A missing
        /// or empty setting, or "0", returns an empty string without touching anything.
        /// </summary>
        public string InCallBackSetStatus(IDataBase db, int shopID, ParamCallBack param, EnumUpOrderType upOderType)
        {
            #region 先判断是否是回写入库单上线
            //判断是出库还是入库，出库不应该调用该方法
            if (GetOrderType(upOderType, true) != 1)
            {
                return "";
            }
            //先判断当前站点大地方是入库单上线仓位回写，
            RaldalinExtConfig cfgInCallBackStatusOnLine = param.RaldalinConfig.ExtInfo.Where(p => p.KeyWord == EnumIdentification.OutSetWarehouseManagementStatus.ToString()).FirstOrDefault();
            //未配置入库单仓位回写，直接返回。
            if (cfgInCallBackStatusOnLine == null || cfgInCallBackStatusOnLine.KeyValue.IsNullOrEmpty())
            {
                return "";
            }
            //当前站点不支持入库单仓位回写，直接返回
            if (cfgInCallBackStatusOnLine.KeyValue == "0")
            {
                return "";
            }
            #endregion

            string erpBillNumber = "";

            //参数单号检测
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
            {
                // Both the ERP and WMS bill numbers are required.
                throw new WMSException(-2, "请传入单号信息");
            }

            //转化单据类型
            EnumUpOrderType enumUpOrderType = UpOrderTypeConversion(upOderType);

            //查询上传是否生成
            RaldalinUpOrderBase upOrder = CallBackGetRaldalinUpOrder(shopID, param, enumUpOrderType, EnumUpOrderStatus.AlreadyUploaded);

            //单据查重
            string erpBillNumber1 = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 1);
            // Duplicate check with direction 1. A hit stops the callback with StopCallBack, and
            // nothing is saved here before the throw.
            if (!erpBillNumber1.IsNullOrWhiteSpace())
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpBillNumber1, erpBillNumber1);
            }

            //查询上传是否生成
            RaldalinUpOrderBase ExitBertriceOrderByErpNrb = GetUpOrder(db, param.ERPBillNo, shopID, (int)enumUpOrderType, 1);
            // The upload record must exist; a record already called back with this WMS number
            // stops the callback.
            if (ExitBertriceOrderByErpNrb == null)
            {
                throw new WMSException(-2, "单据没有上载或上载失败，不能进行回调写入！");
            }
            else
            {
                if (!ExitBertriceOrderByErpNrb.CallBackOrderNo.IsNullOrEmpty() && ExitBertriceOrderByErpNrb.CallBackOrderNo.Contains(param.WMSBillNo))
                {
                    throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpBillNumber1, erpBillNumber1);
                }
            }

            try
            {
                // The status write happens in InSetErpWarehouseManagementStatus. Any failure saves
                // its message on upOrder and is rethrown, with non-WMS errors becoming code -2.
                erpBillNumber = InSetErpWarehouseManagementStatus(db, shopID, param);
            }
            catch (WMSException ex)
            {
                //单据回写异常的信息
                upOrder.Message = ex.Message;
                //回写
                UpdateUpOrder(db, upOrder, 1);

                throw new WMSException(ex.ErrorCode, ex.Message, ex.ErpBillCode);
            }
            catch (Exception ex)
            {
                //单据回写异常的信息
                upOrder.Message = ex.Message;
                //回写
                UpdateUpOrder(db, upOrder, 1);
                throw new WMSException(-2, ex.Message);
            }

            // On success the record is marked loaded and stores the original ERP bill number as
            // the new number. The method returns what InSetErpWarehouseManagementStatus produced.
            upOrder.IsSync = (int)EnumUpState.EnumOnLoaded;
            upOrder.CallBackOrderNo = param.WMSBillNo;
            upOrder.CallBackErpNewOrderNo = param.ERPBillNo;

            UpdateUpOrder(db, upOrder, 1);

            return erpBillNumber;
        }
    }
}
