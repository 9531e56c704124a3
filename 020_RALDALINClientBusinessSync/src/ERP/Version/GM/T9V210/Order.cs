/*
 * Builds a ParamOutOrderAdd bill from an ERP sales order or sales return plus a callback listing
 * the lines actually shipped or received. It also lists orders whose ERP receipts cover their
 * total, stops ERP orders, and marks bills as red-reversed. Both bill builders load a DataSet
 * (table 0 header, table 1 lines), then call GetDetialParam before GetIndexParam, because the
 * header step sums the detail list the first step builds. The callback param is shared state: its
 * raldalinConfigErp is set before both steps, and the steps write into its detail lines and the
 * loaded DataRows.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.RENMETRA.ModelParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    /// <summary>
    /// Derives from T9V208.Order and overrides the paid-state query, order stop and red-reversal.
    /// The bill-building steps are virtual or protected virtual, so a subclass can replace one step
    /// without rewriting the whole flow.
    /// </summary>
    public class Order : T9V208.Order
    {
        /// <summary>
        /// Returns at most param.PageSize orders of one shop that are synced but still have
        /// SyncPayState unSync, and whose ERP settlement totals show the order as paid. The result
        /// is always a single page: pageCount is fixed at 1, and rowCount is the number of rows
        /// actually returned.
        /// </summary>
        public override Model.PageResult<List<Model.RaldalinNewOrder>> GetUnSyncOrderPaystate(Infrastructure.DataBase.IDataBase db, Model.QueryParam.QueryOrderParam param)
        {

            // The inner query groups ARSettle rows by the DlyNdx record (draft 2, VchType 11) that
            // carries the order number in UserDefined03. It keeps an order when Total is positive
            // and the five settled parts add up to at least Total. For example, Total 100 with Ini
            // 60 and Cash 40 gives AllTotal 100 and qualifies, while Ini 60 and Cash 30 gives 90
            // and does not. The outer select then applies TOP and the same state and shop filters.
            string sql = string.Format(@"select top {0} orderID,erpOrderNo,issync,SyncPayState,AssignId,parentOrderId 
                            from RaldalinNewOrder 
                            where SyncPayState={1} and issync>0 and shopId={2} 
                            and orderID in (
	                            select orderID from 
	                            (
		                            SELECT b.UserDefined03,b.Vchcode,q.orderID,SUM(a.Total) AS Total,SUM( a.IniTotal + a.SelfTotal + a.CashTotal + a.SettleTotal + a.CancelTotal ) AS AllTotal 
		                            FROM  ARSettle a 
		                            inner join DlyNdx b on a.Vchcode=b.Vchcode and a.Vchtype=b.Vchtype and b.draft=2 and b.VchType=11
		                            inner join RaldalinNewOrder q on q.erpOrderNo=b.UserDefined03 
		                            where q.SyncPayState={3} and q.issync>0 and q.shopId={4}  
		                            GROUP BY b.UserDefined03,b.Vchcode,q.orderID
	                            ) a 
	                            where a.Total>0 and a.AllTotal>=a.Total
                            )"
                                     , param.PageSize
                                     , (int)EnumOrderSyncPayState.unSync
                                     , param.ShopId
                                     , (int)EnumOrderSyncPayState.unSync
                                     , param.ShopId);
            // A blank OrderId leaves the list unfiltered; a given one narrows the page to that
            // single order.
            if (!string.IsNullOrEmpty(param.OrderId))
            {
                // Appended after the IN(...) so it filters the outer RaldalinNewOrder select.
                sql += @"  and OrderId=@orderID ";
                db.AddInParam("orderID", param.OrderId);
            }

            // All other values were formatted into the SQL text; only orderID goes through a
            // parameter.
            DataTable dataTable = db.GetDataTable(sql);
            // Entities are mapped straight from the rows, so any column the query did not select
            // keeps its default on the model.
            return new Model.PageResult<List<Model.RaldalinNewOrder>>()
            {
                pageCount = 1,
                pageSize = param.PageSize,
                data = dataTable.ToEntitiyList<Model.RaldalinNewOrder>(),
                rowCount = dataTable.ToEntitiyList<Model.RaldalinNewOrder>().Count
            };
        }

        /// <summary>
        /// 获取销售订单数据--出库单ParamOutOrderAdd
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="billNumber"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public ParamOutOrderAdd GetParamOutOrderAdd(Infrastructure.DataBase.IDataBase db, ParamCallBack param, Model.RaldalinUpOrderBase raldalinUpOrder, string billNumber, int shopId)
        {
            // Refuses to build the outbound bill a second time when a 销售出库 record with this
            // billNumber already exists, so repeating a callback cannot create a duplicate.
            var dtBillInfo = new WMS().GetOrderInfo(db, billNumber, (int)Model.Enum.EnumBillType.销售出库);
            if (dtBillInfo != null && dtBillInfo.Rows.Count > 0)
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.接口调用出错, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + billNumber);
            }

            // Only orders with draft 2 are loaded, which the inline note marks as audited. An
            // unaudited or unknown number gives an empty header table, which the check below turns
            // into an error.
            var dsDlyndx = GetSaleOrderInfo(db, param.ERPBillNo, 2);//ERP,销售单据草稿为2（已审核）
            if (dsDlyndx == null)
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, "未找到销售订单相关信息或单据未过账！");
            }
            // Table 0 is the order header from DlyNdxOrder. Only its first row is read here and
            // later in GetIndexParam.
            var dtOrder = dsDlyndx.Tables[0];
            if (dtOrder == null || dtOrder.Rows.Count <= 0)
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, "未找到销售订单相关信息或单据未过账！");
            }

            // orderover or userover set to 1 means the order is finished or stopped, so no
            // outbound bill may be written back against it.
            if (dtOrder.Rows[0]["orderover"].ToInt32IfNull(0) == 1)
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.接口调用出错, "销售订单已完成，不能再次回写！");
            }
            if (dtOrder.Rows[0]["userover"].ToInt32IfNull(0) == 1)
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.接口调用出错, "销售订单已终止执行，不能再次回写！");
            }

            // Table 1 holds the order lines that GetDetialParam matches against the callback
            // lines.
            var dtDlyorder = dsDlyndx.Tables[1];
            // Stores the whole loaded DataSet as JSON on the sync record before any row is
            // changed. Later steps overwrite Number, Date and warehouse columns in these rows.
            raldalinUpOrder.ErpBillOriginalInfo = dsDlyndx.GetJsonByObj();

            var buyAdd = new ParamOutOrderAdd();

            // Warehouse settings are resolved from the callback storageNo and the header KTypeID,
            // then stored on param for the detail and header steps to read.
            var paramConfig = new Model.APIParam.ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.erpBillKtypeId = dtOrder.Rows[0]["KTypeID"].ToString();
            param.raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);
            #region Detial
            // Details must be built first: GetIndexParam sums buyAdd.detail for dtotal, and would
            // have no list to sum without this step.
            var errmsg = GetDetialParam(db, buyAdd, dtOrder, dtDlyorder, param, shopId);
            if (!string.IsNullOrEmpty(errmsg))
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, errmsg);
            }
            #endregion

            #region Index
            // billNumber becomes the number of the new bill, and WMSBillNo is passed through for
            // the header.
            errmsg = GetIndexParam(db, buyAdd, dtOrder, param.WMSBillNo, param, billNumber, shopId);
            if (!string.IsNullOrEmpty(errmsg))
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, errmsg);
            }
            #endregion
            return buyAdd;
        }

        /// <summary>
        /// 销售单、退货单信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo">销售单、退货单单号</param>
        /// <param name="draft">单据状态</param>
        /// <returns></returns>
        public virtual DataSet GetSaleOrderInfo(Infrastructure.DataBase.IDataBase db, string ERPBillNo, int draft = 2)
        {
            // Two statements in one batch give the two tables. The header joins warehouse,
            // customer, settlement customer, Mtype, employee and department codes. The settlement
            // pair falls back to the customer itself through isnull when no SettleBtypeId matches.
            // BillTotal is the constant 0 and difatypename is the constant '', so GetIndexParam
            // never takes its difatypename branch for sales orders.
            string sql = @"select  a.*,k.UserCode as KUserCode, k.FullName as KFullName,
											  b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
											  d.UserCode as DUserCode,d.FullName as DFullName,0 BillTotal,'' difatypename,isnull(b1.UserCode,b.UserCode) as SettleUserCode,
											  isnull(b1.FullName,b.FullName) as SettleFullName,m.UserCode as MUserCode,m.FullName as MFullName     
                                      from DlyNdxOrder a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
									  left join Btype b on a.btypeid=b.typeId
                                      left join Btype b1 on b.SettleBtypeId=b1.typeId
                                      left join Mtype m on m.Typeid=a.mtypeid
									  left join Employee e on a.etypeid=e.typeId
									  left join Department d on a.ProjectID=d.typeid
                                      where a.Number=@ERPBillNo and a.draft=@draft;

                                    SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,
									a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,
									a.DiscountTotal,a.Tax,a.TaxPrice, a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BtypeOtherCode,
                                    p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.UnitRate as SaleUnitRate,a.RowNo,k.UserCode as KUserCode,
									k.FullName as KFullName,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,a.detailsign,p.bBlockNo,p.manserialnum,
                                    a.Custom4 as ManufactureDate,p.bCustom4 as IsFactoryDate
                                    FROM BakDlyOrder a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                    LEFT JOIN Stock k ON a.KTypeID= k.typeId
	                                left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId 
	                                left join Dlyndxorder b on a.Vchcode=b.Vchcode
	                                where a.PtypeId=p.typeId AND b.Number=@ERPBillNo and b.draft=@draft
	                                order by a.Vchcode asc ";

            // Parameters left on db by an earlier call would otherwise travel with this query.
            db.ClearParam();
            db.AddInParam("ERPBillNo", ERPBillNo);
            db.AddInParam("draft", draft);

            // The detail statement filters through the joined DlyNdxOrder header by number and
            // draft, and orders lines by Vchcode.
            return db.GetDataSet(sql);
        }

        #region   销售退货入库单
        /// <summary>
        /// 获取销售退货单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public ParamOutOrderAdd GetParamSaleWarehouseAdd(Infrastructure.DataBase.IDataBase db, ParamCallBack param, Model.RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            // Uses the default draft 1, so only submitted returns that are not yet posted are
            // found, and the line table comes from BakDly with the account columns added.
            var dataSet = GetSaleWarehouseInfo(db, param.ERPBillNo);//ERP,查询销售退货单的数据
            if (dataSet == null)
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, "未找到销售单相关信息或单据已过账！");
            }
            var dtDlyndx = dataSet.Tables[0];
            if (dtDlyndx == null || dtDlyndx.Rows.Count <= 0)
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, "未找到销售单相关信息或单据已过账！");
            }
            // Reading draft as a string, a posted header ("2") is refused, because a posted return
            // cannot be written back again.
            if (dtDlyndx.Rows[0]["draft"].ToString() == "2")
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.接口调用出错, "该单据已过账！");
            }
            var dtDlyorder = dataSet.Tables[1];

            raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();


            var buyAdd = new ParamOutOrderAdd();

            // Unlike the outbound flow, the warehouse is taken directly from the return header
            // instead of through GetErpConfig. GetIndexParam copies these codes onto the header
            // row for return bills.
            param.raldalinConfigErp = new Model.RaldalinConfigErp();
            param.raldalinConfigErp.KtypeInfo = new Model.KtypeInfo();
            param.raldalinConfigErp.KtypeInfo.KtypeID = dtDlyndx.Rows[0]["KTypeID"].ToString();
            param.raldalinConfigErp.KtypeInfo.KUserCode = dtDlyndx.Rows[0]["KUserCode"].ToString();
            param.raldalinConfigErp.KtypeInfo.KFullName = dtDlyndx.Rows[0]["KFullName"].ToString();

            #region Detial
            // Detail lines are built before the header for the same reason as in
            // GetParamOutOrderAdd: the header step sums them.
            var errmsg = GetDetialParam(db, buyAdd, dtDlyndx, dtDlyorder, param, shopId);
            if (!string.IsNullOrEmpty(errmsg))
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, errmsg);
            }
            #endregion

            #region Index
            // The return's own ERP number is passed as the new bill number.
            errmsg = GetIndexParam(db, buyAdd, dtDlyndx, param.WMSBillNo, param, param.ERPBillNo, shopId);
            if (!string.IsNullOrEmpty(errmsg))
            {
                throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, errmsg);
            }
            #endregion

            #region 转储单JsonErpData处理
            //1表示详情的b行的款项信息
            var dt1 = dtDlyorder.Select("atypeid<>'' and Qty=0 and PtypeId=''").FirstOrDefault();
            // This must run after GetIndexParam, which resets buyAdd.settle to an empty list. The
            // filter picks a line with an account id but no product and zero quantity. Only the
            // first such line becomes the single settle entry, with its account code, name and
            // total.
            if (dt1 != null)
            {
                buyAdd.settle = new List<ParamSetle>()
                    { new ParamSetle()
                      {   ausercode = dt1["AUserCode"].ToString()
                        , afullname =dt1["AFullName"].ToString()
                        , total = dt1["total"].ToDecimalIfNull()
                        , freedom01 = ""
                        ,freedom02 = ""
                        ,freedom03 = ""
                        ,freedom04 = ""
                        ,freedom05 = ""
                        ,freedom06 = ""
                        ,freedom07 = ""
                        ,freedom08 = ""
                        ,freedom09= ""
                        ,freedom10 = ""
                        ,freedom11= ""
                        ,freedom12 = ""
                        ,freedom13 = ""                    }
                    };
            }
            #endregion

            return buyAdd;
        }

        /// <summary>
        /// 销售退货单数据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <param name="draft">draft 1:提交，2：审核</param>
        /// <returns></returns>
        public virtual DataSet GetSaleWarehouseInfo(Infrastructure.DataBase.IDataBase db, string ERPBillNo, int draft = 1)
        {
            // draft switches the line source: 1 reads BakDly and adds atypeid, AFullName and
            // AUserCode through the atypecw join, any other value reads Dlysale without those
            // columns. Only the draft 1 form gives GetParamSaleWarehouseAdd the columns its settle
            // filter needs. The header adds DifAtypeName from DifAtype matched on record and
            // VchType, which is what makes the billtotal adjustment in GetIndexParam possible.
            string sql = @"select  a.*,k.UserCode as KUserCode, k.FullName as KFullName,
											  b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
											  d.UserCode as DUserCode,d.FullName as DFullName,da.Memo as DifAtypeName,b1.UserCode as SettleUserCode,
											  b1.FullName as SettleFullName,m.UserCode as MUserCode,m.FullName as MFullName
                                      from Dlyndx a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
									  left join Btype b on a.btypeid=b.typeId
                                      left join Btype b1 on a.SettleBtypeId=b1.typeId
                                      left join Mtype m on m.Typeid=a.mtypeid
									  left join Employee e on a.etypeid=e.typeId
									  left join Department d on a.ProjectID=d.typeid
                                      left join DifAtype da on da.Rec=a.DifAtype and da.VchType=a.VchType
                                      where a.Number=@ERPBillNo and a.draft=@draft;

                                    SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo, a.ProDate,a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,
a.DiscountPrice,a.DiscountTotal,a.Tax,a.TaxPrice,a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BtypeOtherCode,
a.DetailSign, p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.UnitRate as SaleUnitRate,a.RowNo,k.UserCode as KUserCode,k.FullName as KFullName,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,p.bBlockNo,p.manserialnum
                                     " + (draft == 1 ? ",a.atypeid,at.FullName as AFullName,at.UserCode as AUserCode" : "") + @",a.Custom4 as ManufactureDate,p.bCustom4 as IsFactoryDate
                                    FROM " + (draft == 1 ? "BakDly" : "Dlysale") + @" a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                    LEFT JOIN Stock k ON a.KTypeID= k.typeId
	                                left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId 
	                                left join Dlyndx b on a.Vchcode=b.Vchcode
                                    " + (draft == 1 ? "left join atypecw at on at.typeId=a.atypeid" : "") + @"  
	                                where b.Number=@ERPBillNo and b.draft=@draft
	                                order by a.Vchcode asc ";

            // Clears any earlier parameters so only ERPBillNo and draft reach this batch.
            db.ClearParam();
            db.AddInParam("ERPBillNo", ERPBillNo);
            db.AddInParam("draft", draft);

            return db.GetDataSet(sql);

        }
        #endregion

        /// <summary>
        /// 入库单生成Index部分参数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="buyAdd"></param>
        /// <param name="dlyndxorder"></param>
        /// <param name="WMSBillNo">采购订单</param>
        /// <param name="param"></param>
        /// <param name="biiNumber">采购入库单单号</param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual string GetIndexParam(Infrastructure.DataBase.IDataBase db, ParamOutOrderAdd buyAdd, DataTable dlyndxorder, string WMSBillNo, ParamCallBack param, string biiNumber, int shopId)
        {
            // Success returns string.Empty. Any other return value is a message that the callers
            // raise as a WMSException.
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1)
            {
                return "未找到采购订单";
            }
            // Only the first header row is used, and it is changed in place, so later reads of
            // this DataTable see the new values.
            var dr = dlyndxorder.Rows[0];

            // The new bill number replaces the source number on the row, and buyAdd.number below
            // reads it back from there.
            dr["Number"] = biiNumber;

            // orderTypeCode falls back to 其他类型 when it does not convert, and then neither of the
            // typed branches below runs.
            var isRed = param.orderTypeCode.ToEnum(Model.Enum.EnumUpOrderType.其他类型) == Model.Enum.EnumUpOrderType.销售退货入库单;
            if (isRed)
            {
                var ktypeInfo = param?.raldalinConfigErp?.KtypeInfo;
                if (ktypeInfo != null)
                {
                    dr["KUserCode"] = ktypeInfo.KUserCode;
                    dr["KFullName"] = ktypeInfo.KFullName;
                }
            }

            // A return takes its source voucher from the return header itself, and its date from
            // the callback billDate, with DateTime.Now passed as the fallback.
            if (isRed)
            {
                buyAdd.sourcevchcode = dr["Vchcode"].ToString();
                buyAdd.sourcevchtype = dr["VchType"].ToString();
                dr["Date"] = param.billDate.ToDateStr(DateTime.Now);
            }
            else if (param.orderTypeCode.ToEnum(Model.Enum.EnumUpOrderType.其他类型) == Model.Enum.EnumUpOrderType.销售出库单)
            {
                // An outbound bill points back to the header's SourceVchcode and SourceVchtype.
                // Its date is chosen by GetBillDate from the config ExtInfo, the callback date and
                // the header's own date.
                buyAdd.sourcevchcode = dr["SourceVchcode"].ToString();
                buyAdd.sourcevchtype = dr["SourceVchtype"].ToString();
                IWMS wms = new WMS();
                dr["Date"] = wms.GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dr["Date"].ToString());
            }
            // For any other type, Date still holds the header's original date.
            buyAdd.date = dr["Date"].ToString();//date必填
            buyAdd.number = dr["Number"].ToString();//单据编码
            // Records the source number, the write-back marker and the callback remark, cut to at
            // most 255 characters.
            buyAdd.summary = OrderImportUtil.SubOrderCommentLength("原单:" + param.ERPBillNo + " 第三方回写生成 " + param.remark, 255);
            buyAdd.busercode = dr["BUserCode"].ToString();
            buyAdd.bfullname = dr["BFullName"].ToString();
            buyAdd.eusercode = dr["EUserCode"].ToString();
            buyAdd.efullname = dr["EFullName"].ToString();
            buyAdd.kusercode = dr["KUserCode"].ToString();
            buyAdd.kfullname = dr["KFullName"].ToString();
            buyAdd.dfullname = dr["DFullName"].ToString();
            buyAdd.dusercode = dr["DUserCode"].ToString();
            buyAdd.inputno = dr["InputNo"].ToString();//制单人

            buyAdd.settlebusercode = dr["SettleUserCode"].ToString();
            buyAdd.settlebfullname = dr["SettleFullName"].ToString();

            // LogOnDate mirrors the chosen bill date.
            buyAdd.billtype = 0;
            //缺货补货
            buyAdd.LogOnDate = dr["Date"].ToString();
            buyAdd.musercode = dr["MUserCode"].ToString() ?? "";
            buyAdd.mfullname = dr["MFullName"].ToString() ?? "";

            //款项列表
            buyAdd.settle = new List<ParamSetle>();

            //单据折扣金额
            buyAdd.dtotal = buyAdd.detail.Sum(p => p.tax_total);
            // The gathering date is derived from the customer id on the header and the bill date
            // just set.
            buyAdd.gatheringdate = GMOrderIndexHelper.GetGatheringDate(db, dr["btypeid"].ToString(), buyAdd.date);

            buyAdd.userdefined01 = dr["UserDefined01"].ToString();
            buyAdd.userdefined02 = dr["UserDefined02"].ToString();
            buyAdd.userdefined03 = dr["UserDefined03"].ToString();
            buyAdd.userdefined04 = dr["UserDefined04"].ToString();
            buyAdd.userdefined05 = dr["UserDefined05"].ToString();
            buyAdd.userdefined06 = dr["UserDefined06"].ToString();
            buyAdd.userdefined07 = dr["UserDefined07"].ToString();
            buyAdd.userdefined08 = dr["UserDefined08"].ToString();
            buyAdd.userdefined09 = dr["UserDefined09"].ToString();
            buyAdd.userdefined10 = dr["UserDefined10"].ToString();
            buyAdd.userdefined11 = dr["UserDefined11"].ToString();
            buyAdd.userdefined12 = dr["UserDefined12"].ToString();
            buyAdd.userdefined13 = dr["UserDefined13"].ToString();
            buyAdd.userdefined14 = dr["UserDefined14"].ToDecimalIfNull();
            buyAdd.userdefined15 = dr["UserDefined15"].ToDecimalIfNull();
            buyAdd.userdefined16 = dr["UserDefined16"].ToDecimalIfNull();

            // Case-insensitive DataTable column lookup lets this read either the difatypename
            // column of the sales order query or the DifAtypeName column of the return query.
            buyAdd.difatypename = dr["difatypename"].ToString().IsNullOrEmpty() ? "" : dr["difatypename"].ToString();
            buyAdd.billtotal = buyAdd.dtotal;
            // With a difference reason present, the header's own gap is taken off the line sum.
            // For example, dtotal 1000, header Total 1000 and billtotal 950 give 1000 - (1000 -
            // 950) = 950. Without a reason, billtotal equals dtotal.
            if (!buyAdd.difatypename.IsNullOrWhiteSpace())
            {
                buyAdd.billtotal = buyAdd.dtotal - (dr["Total"].ToDecimalIfNull() - dr["billtotal"].ToDecimalIfNull());
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取入库单详情ParamOutOrderAddDetail
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dlyndxorder">采购订单数据</param>
        /// <param name="param">参数信息</param>
        /// <param name="shopId">店铺编号</param>
        /// <returns></returns>
        public virtual string GetDetialParam(Infrastructure.DataBase.IDataBase db, ParamOutOrderAdd buyAdd, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int shopId)
        {
            // An empty callback detail list is reported before any lookup is done.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "未找到单据明细";
            }
            var backDetails = param.detail;
            DataRow[] drBakDlyOrder = null;
            DataRow drBakDlyOrder1 = null;
            ParamOutOrderAddDetail buyDetail = null;//采购单详情

            buyAdd.detail = new List<ParamOutOrderAddDetail>();

            var orderTypeCode = param.orderTypeCode.ToEnum(Model.Enum.EnumUpOrderType.其他类型);
            //根据ptypeid查出商品的信息
            var ptypeidList = bakDlyOrder.AsEnumerable().Select(p => p.Field<string>("ptypeid")).ToList();
            //无码商品回写处理
            Model.KtypeInfo cpktypeInfo = null;
            // The goodsStatus check is lower-cased, so "CP" and "cp" both trigger the lookup of
            // the warehouse configured for such goods. cpktypeInfo stays null when no
            // CpBackInStock code is set.
            if (backDetails.Where(p => p.goodsStatus.ToLower() == "cp").Any())
            {
                //获取回写单据类型参数
                var upOrderSetup = new Business.Sync.ERP.Version.GM.T9V210.WMS().GetUpOrderConfig(db, shopId, billtype, (int)Model.Enum.EnumOPType.增加);
                // The upload config is read for the add operation of this shop.
                if (upOrderSetup != null && !string.IsNullOrWhiteSpace(upOrderSetup.CpBackInStock))
                {
                    // Only the first warehouse matching the configured code is kept.
                    cpktypeInfo = SyncFactory.GetConfig(shopId.ToString()).GetKtypeInfoByUserCode(db, new List<string>() { upOrderSetup.CpBackInStock }).FirstOrDefault();
                }
            }
            DataTable dtPtype = new DataTable();

            // Unit rows are fetched 100 product ids per call and merged into dtPtype. For example,
            // 250 ids give pages of 100, 100 and 50, and the fourth page is empty, which ends the
            // loop.
            int pageIndex = 1;
            int pageSize = 100;
            DataTable dtTemp = new DataTable();
            while (true)
            {
                // Duplicate ids from several lines of the same product are not removed, so they
                // are sent again in the id list.
                var ptypes = ptypeidList?.Skip((pageIndex - 1) * pageSize).Take(pageSize)?.ToList();
                if (ptypes == null || !ptypes.Any())
                {
                    break;
                }
                // A page that returns nothing is skipped, and the loop still moves on to the next
                // page.
                dtTemp = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ptypes.ToJoinSqlString());
                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    dtPtype.Merge(dtTemp);
                }
                pageIndex++;
            }

            // Without unit rows no line can be priced, so the whole bill is refused.
            if (dtPtype == null || dtPtype.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }
            //查询仓库
            var paramConfig = new Model.APIParam.ParamConfig();
            paramConfig.shopId = shopId;
            // The same WMS instance serves batch lookup, unit lookup and warehouse resolution for
            // every line.
            var dddwmls = SyncFactory.GetWMS(shopId.ToString());
            var remark = "";
            var goodsIsGift = 0;

            // Each callback line can produce several bill lines, one for each batch returned by
            // GetGoodsBatchInfoList.
            foreach (var backDetail in backDetails)
            {
                drBakDlyOrder = null;
                // The gift flag sets detailsign (1 for gift, 0 otherwise). This is used both when
                // matching by SKU and when zeroing prices further down.
                goodsIsGift = IWMS.GoodsIsGift(backDetail.goodsStatus) ? 1 : 0;

                // The most exact match uses the ERP line id together with the SKU. A line without
                // erpdetailId skips straight to the SKU match.
                if (!string.IsNullOrWhiteSpace(backDetail.erpdetailId))
                {
                    // Values go into a DataTable filter expression inside quotes, so they are
                    // escaped first.
                    drBakDlyOrder = bakDlyOrder.Select("Dlyorder='" + EscapeFilterValue(backDetail.erpdetailId) + "' and skuNo='" + EscapeFilterValue(backDetail.skuNo) + "'");
                }
                if (drBakDlyOrder == null || drBakDlyOrder.Count() <= 0)
                {
                    // Falls back to any ERP line with the same SKU and the same gift flag, so a
                    // gift line never takes a normal line's price.
                    drBakDlyOrder = bakDlyOrder.Select(string.Format("skuNo='{0}'  and detailsign={1}", EscapeFilterValue(backDetail.skuNo), goodsIsGift));
                }
                if (drBakDlyOrder == null || drBakDlyOrder.Count() <= 0)
                {
                    // A SKU absent from the ERP bill is looked up in the product mapping by its
                    // platform number. If that also fails, the whole bill is refused with the SKU
                    // in the message.
                    var raldalinProduct = SyncFactory.GetProduct(shopId.ToString()).GetErpProductByEcNo(db, shopId, new List<string>(){backDetail.skuNo})?.FirstOrDefault();
                    if (raldalinProduct == null)
                    {
                        return "明细中找不到商品编号:" + backDetail.skuNo;
                    }
                    // Extra products are added as zero-priced lines, and productIsUpdate flags
                    // that the bill has lines the ERP bill did not hold.
                    var tempDetail = GetParamOutOrderDetail(db, dddwmls, shopId, raldalinProduct, param, backDetail, cpktypeInfo);
                    buyAdd.detail.AddRange(tempDetail);
                    buyAdd.productIsUpdate = true;
                    continue;
                }
                // Resolves the unit the callback line uses from the merged unit rows of this
                // product.
                var unitRow = new WMS().GetUnit(drBakDlyOrder[0]["ptypeid"].ToString(), dtPtype, new List<ParamCallBackDetail>() { backDetail });
                // Among several candidate rows, the one whose sale unit name equals the callback
                // unit is preferred; otherwise the first candidate is used.
                drBakDlyOrder1 = drBakDlyOrder.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (drBakDlyOrder1 == null)
                {
                    drBakDlyOrder1 = drBakDlyOrder[0];
                }
                // Only a non-blank callback warehouse that differs from the ERP line triggers this
                // lookup.
                if (drBakDlyOrder1["KUserCode"].ToString() != backDetail.storageNo && !string.IsNullOrWhiteSpace(backDetail.storageNo))//如果ERP与回写的仓库不一样
                {
                    //回写仓库
                    paramConfig.storageNo = string.IsNullOrWhiteSpace(backDetail.storageNo) ? drBakDlyOrder1["KUserCode"].ToString() : backDetail.storageNo;
                    // The chosen row's warehouse columns are overwritten in the DataTable. A later
                    // callback line that matches the same row starts from this warehouse.
                    paramConfig.erpBillKtypeId = drBakDlyOrder1["KTypeID"].ToString();
                    //参数中仓库优先
                    var outErpConfig = dddwmls.GetErpConfig(db, paramConfig, param.RaldalinConfig);
                    drBakDlyOrder1["ktypeid"] = outErpConfig?.KtypeInfo?.KtypeID;
                    drBakDlyOrder1["KUserCode"] = outErpConfig?.KtypeInfo?.KUserCode;
                    drBakDlyOrder1["KFullName"] = outErpConfig?.KtypeInfo?.KFullName;
                }

                // Splits the line into batch entries from the chosen row's product and warehouse,
                // the order type and the callback line.
                var goods = dddwmls.GetGoodsBatchInfoList(db, shopId, drBakDlyOrder1, param.orderTypeCode, (int)Model.Enum.EnumBillType.销售出库, backDetail);
                foreach (var good in goods)
                {
                    remark = backDetail.remark;
                    //过期时间
                    if (drBakDlyOrder1["bBlockNo"].ToString() == "1")
                    {
                        // For batch-managed products, a batch quantity that differs from the
                        // callback quantity rewrites the callback line to that quantity with unit
                        // rate 1, and the unit is resolved again. Because backDetail is changed,
                        // the next batch is compared with the new value.
                        if (!good.qty.Equals(backDetail.qty.ToDecimalIfNull()))
                        {
                            backDetail.qty = good.qty.ToString();
                            backDetail.assQty = good.qty.ToString();
                            backDetail.assUnit = backDetail.unit;
                            backDetail.unitRate = "1";
                            unitRow = dddwmls.GetUnit(drBakDlyOrder[0]["ptypeid"].ToString(), dtPtype, new List<ParamCallBackDetail>() { backDetail });
                        }

                        // productIsUpdate stays true once any batch sets it.
                        buyAdd.productIsUpdate = buyAdd.productIsUpdate || good.productIsUpdate;
                    }
                    else
                    {
                        // Products without batch management carry no batch number or expiry date.
                        good.JobNumber = "";
                        good.UsefulEndDate = "";
                    }

                    // The factory date is kept only when the product's IsFactoryDate flag is not
                    // "0".
                    if (drBakDlyOrder1["IsFactoryDate"].ToString() == "0")
                    {
                        good.OutFactoryDate = "";
                    }

                    #region 数量、金额计算
                    // Quantity, unit and all price, discount and tax values come from the callback
                    // line, the ERP row and the resolved unit.
                    var orderTax = GMOrderTaxHelper.GetBackTaxHelper(backDetail, drBakDlyOrder1, unitRow);
                    #endregion

                    // Fields that have no source here are sent as empty strings or zero, and
                    // usedtype is fixed at 1 for written-back lines.
                    buyDetail = new ParamOutOrderAddDetail()
                    {
                        qtyother = 0,        //实际出库大件数
                        blockno = good.JobNumber,        //实际入库物料批号, 需要采购物料进行批次管理
                        custom4 = good.OutFactoryDate,
                        prodate = good.UsefulEndDate,      //保质期
                        detailsign = goodsIsGift,                   //0普通行，1赠品行，2费用局行，实际入库物料区分赠品行，赠品行price、taxPrice改为0，detailsign改为1
                        usedtype = 1,         //标准1，自由2，回写单据使用1
                        pdetail = 0,          //非必须
                        serialno = new List<ParamSerialNo>() { },
                        c1usercode = "",
                        c1fullname = "",
                        c2usercode = "",
                        c2fullname = "",
                        billunit = "",        //主单位
                        custom3 = "",        //交易流水号
                        freedom01 = "",        //自由项11
                        freedom02 = "",        //自由项22..
                        freedom03 = "",
                        freedom04 = "",
                        freedom05 = "",
                        freedom06 = "",
                        freedom07 = "",
                        freedom08 = "",
                        freedom09 = "",
                        freedom10 = "",
                        freedom11 = "",
                        freedom12 = "",
                        freedom13 = "",

                        btypeothercode = "",//其他单位编码

                        comment = OrderImportUtil.SubOrderCommentLength(remark, 255),
                        pusercode = drBakDlyOrder1["skuNo"].ToString(),
                        pfullname = drBakDlyOrder1["skuName"].ToString(),

                        kusercode = drBakDlyOrder1["KUserCode"].ToString(),
                        kfullname = drBakDlyOrder1["KFullName"].ToString(),

                        nunit = orderTax.unitId,
                        qty = orderTax.qty,

                        price = orderTax.Price,
                        total = orderTax.Money,
                        discount = orderTax.disCount,
                        discountprice = orderTax.disPrice,
                        discounttotal = orderTax.disMoney,
                        tax = orderTax.tax,
                        taxprice = orderTax.TaxedPrice,
                        taxtotal = orderTax.TaxTotal,
                        tax_total = orderTax.TaxedMoney,
                        price_unit = orderTax.MPrice,
                        discountprice_unit = orderTax.MdisPrice,
                        taxprice_unit = orderTax.MTaxedPrice
                    };
                    // A return links each line to the ERP return line itself, while an outbound
                    // line links to the source of the order line. Other types keep the defaults.
                    if (orderTypeCode == Model.Enum.EnumUpOrderType.销售退货入库单)
                    {
                        buyDetail.sourcevchcode = drBakDlyOrder1["Vchcode"].ToInt32IfNull(0);//源单类型；收发/调拨单据退货入库单红蓝字使用源单VchCode
                        buyDetail.sourcevchtype = drBakDlyOrder1["VchType"].ToInt32IfNull(0);
                        buyDetail.sourcedlyorder = drBakDlyOrder1["dlyorder"].ToInt32IfNull(0);//红蓝字使用
                    }
                    else if (orderTypeCode == Model.Enum.EnumUpOrderType.销售出库单)
                    {
                        buyDetail.sourcevchcode = drBakDlyOrder1["SourceVchcode"].ToInt32IfNull(0);//源单类型；收发/调拨单据退货入库单红蓝字使用源单VchCode
                        buyDetail.sourcevchtype = drBakDlyOrder1["SourceVchtype"].ToInt32IfNull(0);
                        buyDetail.sourcedlyorder = drBakDlyOrder1["SourceDlyorder"].ToInt32IfNull(0);//红蓝字使用
                    }

                    //退货入库仓库
                    if (orderTypeCode == Model.Enum.EnumUpOrderType.销售退货入库单)
                    {
                        // For returns, the receiving warehouse is the callback one if given,
                        // otherwise the row's warehouse. It is then normalised through
                        // GetErpConfig, and a failed lookup leaves both fields null.
                        buyDetail.kusercode = string.IsNullOrWhiteSpace(backDetail.storageNo) ? drBakDlyOrder1["KUserCode"].ToString() : backDetail.storageNo;
                        paramConfig.storageNo = buyDetail.kusercode;
                        paramConfig.erpBillKtypeId = drBakDlyOrder1["KTypeID"].ToString();
                        var inErpConfig = dddwmls.GetErpConfig(db, paramConfig, param.RaldalinConfig);
                        buyDetail.kusercode = inErpConfig?.KtypeInfo?.KUserCode;
                        buyDetail.kfullname = inErpConfig?.KtypeInfo?.KFullName;
                    }

                    //赠品处理
                    if (buyDetail.detailsign == 1)
                    {
                        // Gift lines keep their quantity but send every money field as 0.
                        buyDetail.price = 0;
                        buyDetail.total = 0;
                        buyDetail.discountprice = 0;
                        buyDetail.discounttotal = 0;
                        buyDetail.taxprice = 0;
                        buyDetail.taxtotal = 0;
                        buyDetail.tax_total = 0;
                        buyDetail.price_unit = 0;
                        buyDetail.discountprice_unit = 0;
                        buyDetail.taxprice_unit = 0;
                    }

                    // Serial numbers are attached only for products whose manserialnum flag is
                    // "1".
                    if (drBakDlyOrder1["manserialnum"].ToString() == "1")
                    {
                        buyDetail.serialno = CMOrderIndexHelper.GetSerialNo(db, (int)Model.Enum.EnumBillType.销售出库, backDetail.serialNo, good);
                        buyAdd.productIsUpdate = buyAdd.productIsUpdate || good.productIsUpdate;
                    }
                    buyAdd.detail.Add(buyDetail);
                }
            }
            // Runs after all lines are added, so the money recalculation sees the complete detail
            // list together with the ERP line table.
            WMS.RecalculateMoney(buyAdd.detail, bakDlyOrder, 0);
            return string.Empty;
        }

        /// <summary>
        /// 转义DataTable筛选表达式中的字符串值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes so a value such as O'Neil stays one literal, 'O''Neil', in a
            // DataTable.Select filter. Null is returned as is, and string concatenation then turns
            // it into an empty literal.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 新品直接添加处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="wMS"></param>
        /// <param name="shopId"></param>
        /// <param name="raldalinProduct"></param>
        /// <param name="param"></param>
        /// <param name="backDetail"></param>
        /// <param name="cpktypeInfo">回写无码商品对应的仓库信息</param>
        /// <returns></returns>
        protected virtual List<ParamOutOrderAddDetail> GetParamOutOrderDetail(Infrastructure.DataBase.IDataBase db, IWMS wMS, int shopId, Model.RaldalinProductRelations raldalinProduct, ParamCallBack param, ParamCallBackDetail backDetail, Model.KtypeInfo cpktypeInfo)
        {
            #region 仓库默认参数
            // The warehouse comes from the callback line, or from the bill-level storageNo when
            // the line has none.
            var paramConfig = new Model.APIParam.ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
            var outErpConfig = wMS.GetErpConfig(db, paramConfig, param.RaldalinConfig);
            #endregion
            // No ERP line exists for this product, so a one-row table with just the batch flag,
            // product id and warehouse id stands in for it in GetGoodsBatchInfoList.
            var drBakDlyOrder1 = new DataTable() { Columns = { "bBlockNo", "PtypeId", "ktypeid" } }.NewRow();

            drBakDlyOrder1["bBlockNo"] = raldalinProduct.IsJobNumber;
            drBakDlyOrder1["PtypeId"] = raldalinProduct.ERPType;
            drBakDlyOrder1["ktypeid"] = outErpConfig?.KtypeInfo?.KtypeID;

            List<ParamOutOrderAddDetail> buyAddDetails = new List<ParamOutOrderAddDetail>();
            var goods = wMS.GetGoodsBatchInfoList(db, shopId, drBakDlyOrder1, param.orderTypeCode, (int)Model.Enum.EnumBillType.销售出库, backDetail);
            var remark = "";
            foreach (var good in goods)
            {
                remark = backDetail.remark;
                //过期时间
                //货批信息
                if (drBakDlyOrder1["bBlockNo"].ToString() == "1")
                {
                    // As in GetDetialParam, a batch quantity that differs from the callback
                    // quantity rewrites the callback line to that quantity with unit rate 1.
                    if (!good.qty.Equals(backDetail.qty.ToDecimalIfNull()))
                    {
                        backDetail.qty = good.qty.ToString();
                        backDetail.assQty = good.qty.ToString();
                        backDetail.assUnit = backDetail.unit;
                        backDetail.unitRate = "1";
                    }
                }
                else
                {
                    // Non-batch products drop batch number and expiry date.
                    good.JobNumber = "";
                    good.UsefulEndDate = "";
                }

                if (raldalinProduct.IsFactoryDate == 0)
                {
                    good.OutFactoryDate = "";
                }

                var buyDetail = new ParamOutOrderAddDetail()
                {
                    qtyother = 0,        //实际出库大件数
                    blockno = good.JobNumber,        //实际入库物料批号, 需要采购物料进行批次管理
                    custom4 = good.OutFactoryDate,
                    prodate = good.UsefulEndDate,      //保质期
                    detailsign = IWMS.GoodsIsGift(backDetail.goodsStatus) ? 1 : 0,                   //0普通行，1赠品行，2费用局行，实际入库物料区分赠品行，赠品行price、taxPrice改为0，detailsign改为1
                    usedtype = 1,         //标准1，自由2，回写单据使用1
                    pdetail = 0,          //非必须
                    serialno = new List<ParamSerialNo>() { },
                    c1usercode = "",
                    c1fullname = "",
                    c2usercode = "",
                    c2fullname = "",
                    billunit = "",        //主单位
                    custom3 = "",        //交易流水号
                    freedom01 = "",        //自由项11
                    freedom02 = "",        //自由项22..
                    freedom03 = "",
                    freedom04 = "",
                    freedom05 = "",
                    freedom06 = "",
                    freedom07 = "",
                    freedom08 = "",
                    freedom09 = "",
                    freedom10 = "",
                    freedom11 = "",
                    freedom12 = "",
                    freedom13 = "",

                    btypeothercode = "",//其他单位编码
                };

                // Each branch compares the callback unit name or rate with the product's base
                // unit, first big unit or second big unit. A matching branch sets nunit to
                // raldalinProduct.unitId.
                if (backDetail.assUnit == raldalinProduct.unit || backDetail.unitRate.ToDecimalIfNull() == 1)
                {
                    buyDetail.nunit = raldalinProduct.unitId;
                }
                else if (backDetail.assUnit == raldalinProduct.bigUnit1 || backDetail.unitRate.ToDecimalIfNull() == raldalinProduct.UnitRate1)
                {
                    buyDetail.nunit = raldalinProduct.unitId;
                }
                else if (backDetail.assUnit == raldalinProduct.bigUnit2 || backDetail.unitRate.ToDecimalIfNull() == raldalinProduct.UnitRate2)
                {
                    buyDetail.nunit = raldalinProduct.unitId;
                }

                // If no unit branch matched, nunit is still unset and the bill is refused with the
                // SKU and unit in the message.
                if (buyDetail.nunit.IsNull())
                {
                    throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, "ERP中找不到商品编号:" + backDetail.skuNo + ",单位:[" + backDetail.unit + "]信息");
                }

                // Marks the comment so such added lines can be recognised, and caps it at 255
                // characters.
                buyDetail.comment = OrderImportUtil.SubOrderCommentLength("回写新增商品 " + remark, 255);
                buyDetail.pusercode = raldalinProduct.ErpProductNo;
                buyDetail.pfullname = raldalinProduct.ErpProductName;

                // The callback line keeps the resolved warehouse code for later use.
                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
                buyDetail.kusercode = backDetail.storageNo;
                // Goods flagged CP go to the configured CP warehouse when one was found; every
                // other line uses the warehouse from outErpConfig.
                if (IWMS.GoodsIsCP(backDetail.goodsStatus) && cpktypeInfo != null)
                {
                    buyDetail.kusercode = cpktypeInfo.KUserCode;
                    buyDetail.kfullname = cpktypeInfo.KFullName;
                }
                else//获取正品仓库
                {
                    buyDetail.kusercode = outErpConfig?.KtypeInfo?.KUserCode;
                    buyDetail.kfullname = outErpConfig?.KtypeInfo?.KFullName;
                }

                // Quantity is taken from the callback, all amounts are zero and discount is 1, so
                // the added line carries no value.
                buyDetail.qty = backDetail.qty.ToDecimalIfNull();
                buyDetail.price = 0;
                buyDetail.total = 0;
                buyDetail.discount = 1;
                buyDetail.discountprice = 0;
                buyDetail.discounttotal = 0;
                buyDetail.tax = 0;
                buyDetail.taxprice = 0;
                buyDetail.taxtotal = 0;
                buyDetail.tax_total = 0;
                buyDetail.price_unit = buyDetail.price;
                buyDetail.discountprice_unit = buyDetail.discountprice;
                buyDetail.taxprice_unit = buyDetail.taxprice;

                // Serial numbers are attached only when the product mapping enables them.
                if (raldalinProduct.IsEnableSerial == "1")
                {
                    buyDetail.serialno = CMOrderIndexHelper.GetSerialNo(db, (int)Model.Enum.EnumBillType.销售出库, backDetail.serialNo, good);
                }
                buyAddDetails.Add(buyDetail);
            }
            return buyAddDetails;
        }

        /// <summary>
        /// 终止订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="wms"></param>
        /// <param name="param"></param>
        /// <param name="inOrOut">1表示入库，2表示出库</param>
        public override void StopBillOrder(Infrastructure.DataBase.IDataBase db, int shopId, IWMS wms, Model.RaldalinUpOrderBase raldalinUpOrder, Model.LANMENEX.StopBillParam param, int inOrOut, Model.Enum.EnumUpOrderType billType)
        {
            // Only WMSException is caught below; other exception types pass through this method
            // unhandled.
            try
            {
                var dtPO = new DataTable();
                var sql = "";
                // An ERP number is matched against DlyNdxorder directly. A platform order id is
                // first translated to its ERP number for this shop.
                switch (param.billNoType)
                {
                    case "ERP"://ERP单号查找
                        sql = "select top 1 * from DlyNdxorder where  Number=@Number and vchtype=@Vchtype";
                        break;
                    case "EC": //三方平台单号查询
                        // The EC lookup goes through RaldalinNewOrder to find the ERP number for a
                        // platform order id. Any other billNoType leaves sql empty.
                        sql = string.Format("select top 1 * from DlyNdxorder where Number=(SELECT top 1 erpOrderNo FROM RaldalinNewOrder where orderID=@Number and shopId={0}) and vchtype=@Vchtype", shopId);
                        break;
                    default:
                        break;
                }
                // Number and Vchtype are bound for either query form, and the voucher type is
                // derived from billType.
                db.AddInParam("Number", param.billNo);
                db.AddInParam("Vchtype", CMOrderIndexHelper.GetErpVchType(billType));
                dtPO = db.GetDataTable(sql);
                // A missing record means the number, the type or the shop filter did not match.
                if (dtPO == null || dtPO.Rows.Count == 0)
                {
                    throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, "未找到" + param.billNo + "订单，请在全程通或ERP中确认单据信息。");
                }
                // A vchCode below 1, including a null read as 0, means no usable record.
                int VchCode = dtPO.Rows[0]["vchCode"].ToInt32IfNull(0);
                if (VchCode < 1)
                {
                    throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, "未找到单据。");
                }
                //是否已被完成或终止
                if (dtPO.Rows[0]["UserOver"].ToInt32IfNull(0) != 0 || dtPO.Rows[0]["OrderOver"].ToInt32IfNull(0) != 0)
                {
                    // An order already stopped or finished is not stopped again.
                    throw new WMSException((int)Model.Enum.EnumErrorWMSCode.接口调用出错, "单据已被终止或完成，请在ERP中确认单据信息。");
                }

                // The stop call runs inside a transaction, so a failed stop rolls back whatever
                // the procedure changed.
                db.BeginTransaction();
                //终止订单
                if (!StopErpDlnNdxOrder(db, VchCode, CMOrderIndexHelper.GetErpVchType(billType).ToInt(0), param))
                {
                    // Throwing here sends control to the catch block, which rolls the transaction
                    // back.
                    throw new WMSException((int)Model.Enum.EnumErrorWMSCode.系统错误, "单据终止失败。");
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // The error code and message are rethrown as a new WMSException for the caller.
                db.RollbackTransaction(); //失败事务回滚
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
        }

        /// <summary>
        /// 逻辑终止订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchCode"></param>
        /// <param name="vchType"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected virtual bool StopErpDlnNdxOrder(Infrastructure.DataBase.IDataBase db, int vchCode, int vchType, Model.LANMENEX.StopBillParam param)
        {
            // Builds a one-record XML list for the procedure. For example, vchCode 123 and billNo
            // XS-1 give <Root><Record RowNo="0" Vchcode="123" Number="XS-1"  /></Root>.
            db.ClearParam();
            string XmlString = string.Format("<Root><Record RowNo=\"0\" Vchcode=\"{0}\" Number=\"{1}\"  /></Root>",
                vchCode, param.billNo);

            // The operator id and mode are fixed: mode 1 is marked inline as a permanent stop
            // rather than a pause.
            db.AddInParam("XmlString", XmlString);
            db.AddInParam("operatorId", "00001"); //admin
            db.AddInParam("aMode", 1); //1永久终止作废，2暂时停止执行
            db.AddInParam("iVchType", vchType);
            db.AddOutParam("count", System.Data.DbType.Int32, 11);

            // The procedure reports how many orders it handled through the count output parameter.
            db.ExecProc("P_JXC_StopOrRestoreOrder");

            //等于1，成功
            if (db.GetOutParamValue<int>("count") == 1)
            {
                // Success needs exactly one handled order. Zero or more than one both return
                // false, and StopBillOrder then throws.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 单据红冲处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="wms"></param>
        /// <param name="cfg"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <param name="inOrOut"></param>
        /// <param name="billType"></param>
        public override void RedBill(Infrastructure.DataBase.IDataBase db, int shopId, IWMS wms, Model.RaldalinConfig cfg, Model.RaldalinUpOrderBase raldalinUpOrder, Model.LANMENEX.StopBillParam param, int inOrOut, Model.Enum.EnumUpOrderType billType)
        {
            // Vchcode is declared outside the try block so the lookup result is available
            // throughout the method.
            int Vchcode = 0;
            try
            {
                var dt = new DataTable();
                var sql = "";
                // Lookup works like StopBillOrder, but against Dlyndx and without TOP, so every
                // row with this number and type is checked.
                switch (param.billNoType)
                {
                    case "ERP"://ERP单号查找
                        sql = "select  * from Dlyndx where  Number=@Number  and vchtype=@Vchtype";
                        break;
                    case "EC": //三方平台单号查询
                        sql = string.Format("select * from Dlyndx where Number=(SELECT top 1 erpOrderNo FROM RaldalinNewOrder where orderID=@Number and shopId={0}) and vchtype=@Vchtype", shopId);
                        break;
                    default:
                        break;
                }
                db.AddInParam("Number", param.billNo);
                db.AddInParam("Vchtype", CMOrderIndexHelper.GetErpVchType(billType));
                // With an unknown billNoType the SQL text is empty.
                dt = db.GetDataTable(sql);

                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, "未找到" + param.billNo + "单据，请在全程通或ERP中确认单据信息。");
                }
                Vchcode = dt.Rows[0]["vchCode"].ToInt32IfNull(0);
                if (Vchcode < 1)
                {
                    throw new WMSException((int)Model.Enum.EnumErrorWMSCode.参数不合法, "未找到单据。");
                }
                // A bill counts as already reversed if any matching row has RedWord 'T' or a
                // summary that contains the third-party reversal phrase.
                if (dt.Select("RedWord='T'").Any() || dt.Select("summary like '%第三方红冲 %'").Any())
                {
                    throw new WMSException((int)Model.Enum.EnumErrorWMSCode.接口调用出错, param.billNo + "单据已红冲，请在ERP中确认单据信息。");
                }

                // Only the summary is changed. The reversal remark and callback remark are put in
                // front of the old summary, and the result is cut to 255 characters.
                db.BeginTransaction();
                string summary = OrderImportUtil.SubOrderCommentLength(strRedBackRemark + param.remark + dt.Rows[0]["summary"].ToString(), 255);
                db.AddInParam("summary", summary);
                // Voucher code and type are formatted into the statement as integers, and only the
                // summary text is bound as a parameter.
                db.ExecSQL(string.Format("Update Dlyndx set summary=@summary Where vchcode={0} and vchtype={1}", Vchcode, CMOrderIndexHelper.GetErpVchType(billType)));
                db.CommitTransaction();
                // The sync record is marked done only after the commit.
                SetRaldalinUpOrderSync(raldalinUpOrder, param, Model.Enum.EnumUpOrderStatus.ERP处理完成);
            }
            catch (WMSException ex)
            {
                // On failure, the transaction is rolled back and the sync record is marked failed
                // before the error is rethrown.
                db.RollbackTransaction();
                SetRaldalinUpOrderSync(raldalinUpOrder, param, Model.Enum.EnumUpOrderStatus.ERP处理失败);
                throw new WMSException(ex.ErrorCode, ex.Message);
            }

        }
    }
}
