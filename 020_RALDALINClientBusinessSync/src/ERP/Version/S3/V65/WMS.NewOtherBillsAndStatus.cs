/*
 * Turns WMS callback data into other-in and other-out bills for the S3 ERP, submits other-out
 * bills, and writes remarks and custom fields back onto existing ERP bills. The public other-out
 * entry point picks a bill number, rejects numbers already in use and loads the ERP configuration
 * into param.raldalinConfigErp. It then calls the builder overload, which reads that configuration
 * throughout, so the configuration must be loaded first. Each builder maps every WMS detail line
 * to an ERP product and unit and adds up money and quantity totals. The status method finds the
 * bill, assembles one SQL batch of custom-field and remark statements, and runs it with shared
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
	/// <summary>
	/// WMS接口
	/// </summary>
	public partial class WMS : IWMS
	{
		/// <summary>
		/// Builds the other-in bill from param.detail without touching the ERP. It expects
		/// param.raldalinConfigErp to be filled already and throws WMSException -2 on the first SKU
		/// that has no ERP product mapping, so one unmapped line aborts the whole bill.
		/// </summary>
		public virtual FxERPS3OtherBillIndex AddOtherInBill(IDataBase db, int shopID, string erpNumber, ParamAddCallBack param)
		{
			List<ParamCallBackDetail> details = param.detail;

			FxERPS3OtherBillIndex saleOrder = new FxERPS3OtherBillIndex();
			saleOrder.BillCode = erpNumber;
			saleOrder.EID = param.raldalinConfigErp.EtypeInfo.Erec;
			saleOrder.EFullName = param.raldalinConfigErp.EtypeInfo.DFullName;
			saleOrder.BillType = OtherInOrderVchtype;
			saleOrder.SID = param.raldalinConfigErp.KtypeInfo.SId;
			saleOrder.SFullName = param.raldalinConfigErp.KtypeInfo.StypeName;
			saleOrder.KInID = param.raldalinConfigErp.KtypeInfo.Krec;
			saleOrder.KInFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
			saleOrder.BillDate = param.billDate;
			saleOrder.Maker = param.raldalinConfigErp.EtypeInfo.Erec;
			saleOrder.MakerName = param.raldalinConfigErp.EtypeInfo.DFullName;

			saleOrder.DID = param.raldalinConfigErp.EtypeInfo.Did;
			saleOrder.DFullName = param.raldalinConfigErp.EtypeInfo.DFullName;

			// The keys cross over: the dictionary's "Comment" value goes into Explain and its
			// "Summary" value into Comment. The WMS remark is prefixed with strBackRemark before
			// it is split.
			Dictionary<string, string> dicComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, "", "");
			saleOrder.Explain = dicComment["Comment"];
			saleOrder.Comment = dicComment["Summary"];

			saleOrder.BID = param.raldalinConfigErp.BtypeInfo.Brec;
			saleOrder.BFullName = param.raldalinConfigErp.BtypeInfo.BFullName;
			saleOrder.DealBID = param.raldalinConfigErp.BtypeInfo.Brec;
			saleOrder.DealBName = param.raldalinConfigErp.BtypeInfo.BFullName;

			// Passing 1 makes the procedure query use the INTYPE category; the first matching full
			// name, or "" when there is none, becomes the bill's in/out type.
			string type = GetOtherInOuTtype(db, 1, param.raldalinConfigErp.KtypeInfo.StypeID, param.raldalinConfigErp.EtypeInfo.EtypeID);
			saleOrder.OtherInOutType = type;

			saleOrder.MultAType = "";
			saleOrder.Details = new List<FxERPS3OtherBillDetail>();

			bool isWriteDate = IsSetDate(param.RaldalinConfig.ExtInfo);
			IProduct service = SyncFactory.GetProduct(shopID.ToString());

			int index = 1;
			foreach (var item in details)
			{
				// Each detail line runs its own product lookup by SKU, and only the first mapping
				// returned is used.
				var amlist = service.GetErpProductByEcNo(db, shopID, new List<string>() { item.skuNo });
				RaldalinProductRelations am = amlist == null ? null : amlist.FirstOrDefault();
				if (am == null)
				{
					throw new WMSException(-2, "ERP中找不到商品编号:" + item.skuNo);
				}

				// The ERP product id is wrapped in single quotes because the unit query receives
				// it as a literal list.
				var unitT = service.GetProductUnitByPtypeId(db, "'" + am.ERPType + "'");
				var unitS = GetUnit(am.ERPType, unitT, new List<ParamCallBackDetail> { item });
				// Products with IsJobNumber 1 have their batch data checked through CheckBatch
				// before the line is built.
				if (am.IsJobNumber == 1)
				{
					CheckBatch(db, param.raldalinConfigErp, item, am.ERPType.ToInt32IfNull(), SaleBilltype.ToInt32IfNull());
				}

				var helper = new IxsaVanS3PriceHelper();
				setHelper(item, helper);

				helper.NMTaxPrice = helper.MTaxPrice = item.mTaxedPrice.ToDecimalIfNull();

				helper.MUID = unitS["UnitsId"].ToString();
				// A missing unit rate defaults to 1, so the line is read in the base unit.
				helper.MUnitRate = unitS["UnitRate"].ToDecimalIfNull(1);
				// The unit row with RateType=1 supplies the auxiliary unit. For example, Qty 24
				// with UnitRate 12 gives nQty 2. A rate of zero or less is skipped to avoid
				// dividing by zero, which leaves nQty and nUnitID as setHelper set them.
				var ordinary = unitT.Select("RateType=1").FirstOrDefault();
				if (ordinary != null)
				{
					helper.nUnitRate = ordinary["UnitRate"].ToDecimalIfNull();
					if (helper.nUnitRate > 0)
					{
						helper.nQty = helper.Qty / helper.nUnitRate;
						helper.nUnitID = ordinary["UnitsId"].ToInt32IfNull();
					}
				}

				var orderItem = new FxERPS3OtherBillDetail();
				// Row indexes start at 1 and increase per detail line in input order.
				orderItem.__RowIndex = index;
				index++;
				orderItem.SID = param.raldalinConfigErp.KtypeInfo.SId;
				orderItem.KID = param.raldalinConfigErp.KtypeInfo.Krec;
				orderItem.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
				// A warehouse with no cargo location is sent as "0".
				orderItem.CargoID = param.raldalinConfigErp.KtypeInfo.CargoId ?? "0";
				orderItem.CargoFullName = "";
				orderItem.PID = am.ERPType;
				orderItem.CostingMethod = "0";
				orderItem.UserCode = am.ErpProductNo;
				orderItem.FullName = am.ErpProductName;
				orderItem.Qty = helper.Qty;
				orderItem.MQty = helper.MQty;
                orderItem.Total = helper.Total;
				orderItem.Price = helper.Price;
				orderItem.MPrice = helper.MPrice;
				orderItem.MUID = helper.MUID;
				orderItem.MUnitRate = helper.MUnitRate;
				orderItem.MUnitMsg = "";
				// Batch-managed products always carry the batch number and dates. Other products
				// get the dates only when IsSetDate allows it, and always get an empty batch
				// number.
				if (am.IsJobNumber == 1)
				{
					orderItem.GoodsNumber = item.batchNumber;
					orderItem.ProduceDate = item.manufactureDate;
					orderItem.ValidDate = item.validityDate;
				}
				else
				{
					orderItem.GoodsNumber = "";
					orderItem.ProduceDate = isWriteDate ? item.manufactureDate : "";
					orderItem.ValidDate = isWriteDate ? item.validityDate : "";
				}
				// Line remarks are cut to at most 255 characters.
				orderItem.Remarks = OrderImportUtil.SubOrderCommentLength(item.remark, 255);
				orderItem.UID = am.unitId.ToString();
				orderItem.FloatUID = helper.nUnitID.ToString();
				orderItem.FloatUnitMsg = "";
				orderItem.FloatUnit = "";
				orderItem.FloatQty = helper.nQty.ToString();
				orderItem.FloatUnitRate = helper.nUnitRate.ToString();
                orderItem.IsInputCostPrice = "1";
                orderItem.InputCostPrice = "0";
                orderItem.GoodsCostPrice = "0";
                orderItem.IsIni = "1";
                orderItem.IfSerial = "0";
				saleOrder.Details.Add(orderItem);
				// The totals are kept as strings and parsed again on each pass. For example, line
				// totals 10 and 15.5 give TotalMoney "25.5".
				saleOrder.TotalMoney = (saleOrder.TotalMoney.ToDecimalIfNull() + orderItem.Total).ToString();
				saleOrder.TotalQty = (saleOrder.TotalQty.ToDecimalIfNull() + orderItem.Qty).ToString();
			}

			return saleOrder;
		}


		/// <summary>
		/// 添加出库单
		/// </summary>
		public override string AddOtherOutBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
		{
			// A caller-supplied ERP bill number wins; otherwise a number is generated from the WMS
			// bill number.
			string newERPBillNum = param.ERPBillNo;
			if (newERPBillNum.IsNullOrEmpty())
			{
				newERPBillNum = GetBillNumber(db, shopId, param.WMSBillNo);
			}

			//检查单据否已生成
			DataSet ds = GetBillIndex(db, newERPBillNum, OtherOutOrderVchtype);
			if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
			{
				throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + newERPBillNum, newERPBillNum);
			}

			ParamConfig paramCon = new ParamConfig();
			paramCon.shopId = shopId;

			paramCon.storageNo = param.storageNo;
			paramCon.empNo = param.empNo;
			paramCon.userNo = param.userNo;
			paramCon.userName = param.userName;

			// This must run before the builder call, because the builder dereferences
			// param.raldalinConfigErp for every header and line field.
			param.raldalinConfigErp = GetErpConfig(db, paramCon, param.RaldalinConfig);

			try
			{
				#region 组装对象

				FxERPS3OtherBillIndex saleOrder = AddOtherOutBill(db, shopId, newERPBillNum, param);
				// Only isDraft "2" switches drafting on. The header and every line then get Draft
				// false, and the flag is also handed to the API call.
				bool isDraft = param.isDraft == "2";
				if (isDraft)
				{
					saleOrder.Draft = false;
					saleOrder.Details.ForEach(p => p.Draft = saleOrder.Draft);
				}

				#endregion

				FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = ToS3APIOtherOutBill(db, shopId, saleOrder, isDraft);
				// On an API error, the first error message is stored on raldalinUpOrder and IsSync
				// is set to 3 before throwing, so the caller can persist the failure state.
				if (result.Errors != null && result.Errors.Count > 0)
				{
					raldalinUpOrder.Message = result.Errors[0].ErrorMessage;
					raldalinUpOrder.IsSync = 3;
					throw new WMSException(result.Code, "单据回调失败。" + result.Errors[0].ErrorMessage);
				}

				// A successful response with BillNumberid 0 counts as failure and takes the same
				// recording path, using the result's own message.
				if (result.Result.BillNumberid == 0)
				{
					raldalinUpOrder.Message = result.Result.Message;
					raldalinUpOrder.IsSync = 3;
					throw new WMSException(result.Code, "单据回调失败。" + result.Result.Message);
				}
			}
			catch (WMSException e)
			{
				throw e;
			}
			catch (Exception ex)
			{
				throw ex;
			}

			// The callback and new ERP numbers are recorded only after the bill was accepted;
			// every failure path above leaves them untouched.
			raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
			raldalinUpOrder.CallBackErpNewOrderNo = newERPBillNum;
			return newERPBillNum;

		}


		/// <summary>
		/// 其他出库单
		/// </summary>
		public virtual FxERPS3OtherBillIndex AddOtherOutBill(IDataBase db, int shopID, string erpNumber, ParamAddCallBack param)
		{
			// Mirrors the other-in builder, except that the warehouse fills the KOut fields, the
			// type lookup uses 2, and SkipVirtualStock and SkipCostPrice are set explicitly to
			// false.
			List<ParamCallBackDetail> details = param.detail;

			var saleOrder = new FxERPS3OtherBillIndex();
			saleOrder.BillCode = erpNumber;
			saleOrder.EID = param.raldalinConfigErp.EtypeInfo.Erec;
			saleOrder.EFullName = param.raldalinConfigErp.EtypeInfo.DFullName;
			saleOrder.BillType = OtherOutOrderVchtype;
			saleOrder.SID = param.raldalinConfigErp.KtypeInfo.SId;
			saleOrder.SFullName = param.raldalinConfigErp.KtypeInfo.StypeName;
			saleOrder.KOutID = param.raldalinConfigErp.KtypeInfo.Krec;
			saleOrder.KOutFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
			saleOrder.BillDate = param.billDate;
			saleOrder.Maker = param.raldalinConfigErp.EtypeInfo.Erec;
			saleOrder.MakerName = param.raldalinConfigErp.EtypeInfo.DFullName;

			saleOrder.DID = param.raldalinConfigErp.EtypeInfo.Did;
			saleOrder.DFullName = param.raldalinConfigErp.EtypeInfo.DFullName;

			Dictionary<string, string> dicComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, "", "");
			saleOrder.Explain = dicComment["Comment"];
			saleOrder.Comment = dicComment["Summary"];

			saleOrder.BID = param.raldalinConfigErp.BtypeInfo.Brec;
			saleOrder.BFullName = param.raldalinConfigErp.BtypeInfo.BFullName;
			saleOrder.DealBID = param.raldalinConfigErp.BtypeInfo.Brec;
			saleOrder.DealBName = param.raldalinConfigErp.BtypeInfo.BFullName;

			// Passing 2 selects the OUTTYPE category.
			string type = GetOtherInOuTtype(db, 2, param.raldalinConfigErp.KtypeInfo.StypeID, param.raldalinConfigErp.EtypeInfo.EtypeID);
			saleOrder.OtherInOutType = type;

			saleOrder.MultAType = "";
			saleOrder.Details = new List<FxERPS3OtherBillDetail>();
			saleOrder.SkipVirtualStock = false;
			saleOrder.SkipCostPrice = false;

			bool isWriteDate = IsSetDate(param.RaldalinConfig.ExtInfo);
			IProduct service = SyncFactory.GetProduct(shopID.ToString());

			int index = 1;
			foreach (var item in details)
			{
				var amlist = service.GetErpProductByEcNo(db, shopID, new List<string>() { item.skuNo });
				RaldalinProductRelations am = amlist == null ? null : amlist.FirstOrDefault();
				if (am == null)
				{
					throw new WMSException(-2, "ERP中找不到商品编号:" + item.skuNo);
				}

				var unitT = service.GetProductUnitByPtypeId(db, "'" + am.ERPType + "'");
				var unitS = GetUnit(am.ERPType, unitT, new List<ParamCallBackDetail> { item });
				if (am.IsJobNumber == 1)
				{
					CheckBatch(db, param.raldalinConfigErp, item, am.ERPType.ToInt32IfNull(), SaleBilltype.ToInt32IfNull());
				}

				var helper = new IxsaVanS3PriceHelper();
				setHelper(item, helper);

				helper.NMTaxPrice = helper.MTaxPrice = item.mTaxedPrice.ToDecimalIfNull();

				helper.MUID = unitS["UnitsId"].ToString();
				helper.MUnitRate = unitS["UnitRate"].ToDecimalIfNull(1);
				var ordinary = unitT.Select("RateType=1").FirstOrDefault();
				if (ordinary != null)
				{
					helper.nUnitRate = ordinary["UnitRate"].ToDecimalIfNull();
					if (helper.nUnitRate > 0)
					{
						helper.nQty = helper.Qty / helper.nUnitRate;
						helper.nUnitID = ordinary["UnitsId"].ToInt32IfNull();
					}
				}

				var orderItem = new FxERPS3OtherBillDetail();
				orderItem.__RowIndex = index;
				index++;
				orderItem.SID = param.raldalinConfigErp.KtypeInfo.SId;
				orderItem.KID = param.raldalinConfigErp.KtypeInfo.Krec;
				orderItem.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
				orderItem.CargoID = param.raldalinConfigErp.KtypeInfo.CargoId ?? "0";
				orderItem.CargoFullName = "";
				orderItem.PID = am.ERPType;
				orderItem.CostingMethod = "0";
				orderItem.UserCode = am.ErpProductNo;
				orderItem.FullName = am.ErpProductName;
				orderItem.Qty = helper.Qty;
				orderItem.MQty = helper.MQty;
				orderItem.Total = helper.Total;
				orderItem.Price = helper.Price;
				orderItem.MPrice = helper.MPrice;
				orderItem.MUID = helper.MUID;
				orderItem.MUnitRate = helper.MUnitRate;
				orderItem.MUnitMsg = "";
				if (am.IsJobNumber == 1)
				{
					orderItem.GoodsNumber = item.batchNumber;
					orderItem.ProduceDate = item.manufactureDate;
					orderItem.ValidDate = item.validityDate;
				}
				else
				{
					orderItem.GoodsNumber = "";
					orderItem.ProduceDate = isWriteDate ? item.manufactureDate : "";
					orderItem.ValidDate = isWriteDate ? item.validityDate : "";
				}
				orderItem.Remarks = OrderImportUtil.SubOrderCommentLength(item.remark, 255);
				orderItem.UID = am.unitId.ToString();
				orderItem.FloatUID = helper.nUnitID.ToString();
				orderItem.FloatUnitMsg = "";
				orderItem.FloatUnit = "";
				orderItem.FloatQty = helper.nQty.ToString();
				orderItem.FloatUnitRate = helper.nUnitRate.ToString();
                orderItem.IsInputCostPrice = "1";
                orderItem.InputCostPrice = "0";
                orderItem.GoodsCostPrice = "0";
                orderItem.IsIni = "1";
                orderItem.IfSerial = "0";
				saleOrder.Details.Add(orderItem);
				saleOrder.TotalMoney = (saleOrder.TotalMoney.ToDecimalIfNull() + orderItem.Total).ToString();
				saleOrder.TotalQty = (saleOrder.TotalQty.ToDecimalIfNull() + orderItem.Qty).ToString();
			}

			return saleOrder;
		}

		/// <summary>
		/// Calls the stored procedure with an empty search term and returns the fullname of the
		/// first row, or "" when the procedure returns nothing. Any value other than 1 for inOrOut
		/// is treated as out.
		/// </summary>
		public virtual string GetOtherInOuTtype(IDataBase db, int inOrOut, string stypeid, string operatorId)
		{
			db.AddInParam("Serch", "");
			db.AddInParam("BillType", inOrOut == 1 ? "INTYPE" : "OUTTYPE");
			db.AddInParam("stypeid", stypeid);
			db.AddInParam("OperatorId", operatorId);
			var dt = db.GetDataTableByProc("Qp_Web_OtherBillOperation");
			if (dt == null || dt.Rows.Count == 0)
			{
				return "";
			}
			else
			{
				return dt.Rows[0]["fullname"].ToString();
			}
		}

		/// <summary>
		/// Returns the result of one batched SQL execution. The batch may hold an insert or update
		/// on the bill's custom-field table plus an update of Comment and Explain on the bill's
		/// index table.
		/// </summary>
		public override bool SetOrderStatus(IDataBase db, string billNo, string erpOrderType, Dictionary<string, string> customerFields, string strRemark,int summaryOrComment)
		{
			string tableName = "Dlyndx";
			string sql = "";
			DataTable dt = null;  //单据
			int intBillId;    

			//采购订单301、销售订单300
			if (erpOrderType == BuyOrderBilltype.ToString() || erpOrderType == SaleOrderBilltype.ToString())
			{
				sql = "select top 1 * from Bill_OrderIndex where  Billcode=@Number and Billtype=@Vchtype";
				db.AddInParam("Number", billNo);
				db.AddInParam("Vchtype", erpOrderType);
				dt = db.GetDataTable(sql);
				// The table name is set by hand because tableName is later taken from dt.TableName
				// to build the remark update.
				dt.TableName = "Bill_OrderIndex";
			}
			else
			{
				DataSet ds = GetBillIndex(db, billNo, erpOrderType);
				if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
				{
					throw new WMSException(-2, "未找到单据。");
				}
				dt = ds.Tables[0];

			}

			if (dt == null || dt.Rows.Count == 0)
			{
				throw new WMSException(-2, "未找到单据[" + billNo + "]的信息");
			}

			intBillId = dt.Rows[0]["BillNumberId"].ToInt32IfNull();
			// This replaces the "Dlyndx" default with the table the bill was actually found in.
			tableName = dt.TableName;
			// The lookup parameters are cleared so they are not sent again with the statements
			// built below.
			db.ClearParam();
			sql = string.Empty;


			if (customerFields != null && customerFields.Count > 0)
			{
				// Sys_BillName maps the bill type to the name of its custom-field table. Without a
				// row there, custom fields cannot be written and the method throws.
				sql = "select top 1 * from Sys_BillName where  Billtype=@Billtype";
				db.AddInParam("Billtype", erpOrderType);
				DataTable dtName = db.GetDataTable(sql);
				db.ClearParam();
				if (dtName == null || dtName.Rows.Count == 0)
				{
					throw new WMSException(-2, "未找到自定义表配置信息");
				}
				string strUserTable = dtName.Rows[0]["UserDefineIndexTable"].ToString();


				sql = string.Format("select top 1 * from {0} where  BillNumberId={1}  and BillType=@Billtype", strUserTable, dt.Rows[0]["billNumberId"]);
				db.AddInParam("Billtype", erpOrderType);
				DataTable dtUser = db.GetDataTable(sql);
				db.ClearParam();
				// Every requested key must be an existing column. A null result rejects the first
				// key, so no statement is built for unknown fields.
				foreach (var item in customerFields)
				{
					if (dtUser == null || !dtUser.Columns.Contains(item.Key))
					{
						throw new WMSException(-2, "自定义表中不存在字段[" + item.Key + "]");
					}
				}
				// With no custom row yet, an INSERT is built and the "strField" placeholder is
				// swapped for the column list. For example, fields A and B give "INSERT INTO T
				// ([BillNumberId],[BillType],A,B) VALUES (id,@Billtype,@A,@B);".
				if (dtUser == null || dtUser.Rows.Count == 0)
				{
					string strField = "";
					sql = string.Format("INSERT INTO {0} ([BillNumberId],[BillType]strField) VALUES ({1},@Billtype", strUserTable, dt.Rows[0]["billNumberId"]);
					if (customerFields.Count > 0)
					{
						foreach (var item in customerFields)
						{
							strField += "," + item.Key;
							sql += ",@" + item.Key;
							db.AddInParam(item.Key, OrderImportUtil.SubOrderCommentLength(item.Value, 255));
						}
					}
					sql = sql.Replace("strField", strField);
					sql += ");";
				}
				else
				{
					// With an existing row, each new value is appended after the current one with
					// ";" and cut to 255 characters. For example, "old" plus "new" becomes
					// "old;new". An empty current value is simply replaced.
					sql = "update " + strUserTable + " set ";
					string strTemp = "";
					foreach (var item in customerFields)
					{
						strTemp = dtUser.Rows[0][item.Key].ToString();
						sql += item.Key + "=@" + item.Key + ",";
						db.AddInParam(item.Key, OrderImportUtil.SubOrderCommentLength(strTemp.IsNullOrEmpty() ? item.Value : strTemp + ";" + item.Value, 255));
					}
					sql = sql.TrimEnd(',');
					sql += " where BillNumberId=@BillNumberId and Billtype=@Billtype;";

				}
			}

			// A non-empty remark is merged with the bill's current Comment and Explain through
			// GetSummaryOrComment, and the update is appended to the same batch.
			if (!strRemark.IsNullOrEmpty())
			{
				sql += "update " + tableName + " set Comment=@Comment,Explain=@Explain where BillNumberId=@BillNumberId and Billtype=@Billtype;";
				var summaryComment = GetSummaryOrComment(summaryOrComment, strRemark, dt.Rows[0]["Comment"].ToString(), dt.Rows[0]["Explain"].ToString());
				db.AddInParam("Comment", summaryComment["Summary"]);
				db.AddInParam("Explain", summaryComment["Comment"]);
			}


			// When there are neither custom fields nor a remark, the method throws instead of
			// running an empty statement.
			if (sql.IsNullOrEmpty())
			{
				throw new WMSException(-2, "单据[" + billNo + "]没有信息需要设置");
			}
			// BillNumberId and Billtype are added once at the end and shared by every statement in
			// the batch. This is why the earlier blocks clear their own lookup parameters.
			db.AddInParam("BillNumberId", intBillId);
			db.AddInParam("Billtype", erpOrderType);
			return db.ExecSQL(sql);
		}
	}
}
