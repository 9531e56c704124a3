/*
 * Stores and queries outbound upload records per shop, together with their item lines.
 * AddRaldalinUpOutOrder first looks for a row whose ErpOrderNo or ThirdOrderNo equals the incoming
 * ErpOrderNo, with the same ShopId and ErpOrderType. If it finds one, it updates it, raising
 * SyncCount and keeping stored values wherever the incoming field is blank. Otherwise it inserts a
 * row with SyncCount 1. The overload that takes items writes the header first, then passes the
 * items in batches of 50 to AddOrUpdateOrderItem, which only appends SQL and parameters for the
 * caller to run. Every method works through the parameter list of the shared IDataBase, so the
 * write paths clear it before building each statement.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using RALDALIN.SDK;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Business.Sync.Utils;
namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// Data access for outbound upload records in RaldalinUpOutOrder and their lines in
    /// RaldalinUpOrderItem. Rows are always scoped by ShopId. IsSync &gt;= 0 is treated as a
    /// successful upload and IsSync &lt; 0 as a failed one.
    /// </summary>
    public class RaldalinUpOutOrderDal : InterFace.RaldalinUpOutOrderDal
    {
        /// <summary>
        /// Upserts one header row and returns the ExecSQL result. It also changes the passed order:
        /// SyncCount, CallBackOrderNo, CallBackErpNewOrderNo and DataVersion hold the values that
        /// were written.
        /// </summary>
        public override bool AddRaldalinUpOutOrder(IDataBase db, RaldalinUpOutOrder order)
        {
            // Clears leftover parameters from earlier calls on the same db, so the lookup runs
            // only with its own two parameters.
            db.ClearParam();
            db.AddInParam("QueryErpOrderNo", $"{order.ErpOrderNo}");
            db.AddInParam("QueryErpOrderType", $"{order.ErpOrderType}");
            var entity = db.GetEntity<RaldalinUpOutOrder>($"select Top 1 * from raldalin_sys_data..RaldalinUpOutOrder where (ErpOrderNo=@QueryErpOrderNo or ThirdOrderNo=@QueryErpOrderNo) and ShopId={order.ShopId} and ErpOrderType=@QueryErpOrderType");
            // Drops the lookup parameters before the write statement collects its own.
            db.ClearParam();
            string strsql = string.Empty;
            if (entity != null)
            {
                // For example, a stored SyncCount of 3 is written as 4, and the new count stays on
                // the order for the caller.
                order.SyncCount = entity.SyncCount + 1;
                // The row is targeted by the found row's Id and ShopId, so this works the same
                // whether the match came through ErpOrderNo or ThirdOrderNo. IsSync and SyncCount
                // are placed into the text as numbers.
                strsql = $@"UPDATE  raldalin_sys_data..[RaldalinUpOutOrder] SET [ErpOrderId]=@ErpOrderId,[BillUpdateTime] = @BillUpdateTime,[UpdateTime] = GETDATE(),[OriginalInfo] =@OriginalInfo,[IsSync] = {order.IsSync},[SyncCount] ={order.SyncCount},[Message] = @Message,[ReqParam] =@ReqParam,[Response] = @Response,[ThirdOrderNo]=@ThirdOrderNo,[CallBackOrderNo]=@CallBackOrderNo,[CallBackErpNewOrderNo]=@CallBackErpNewOrderNo,ErpBillOriginalInfo=@ErpBillOriginalInfo,ErpOrderState=@ErpOrderState,DataVersion=@DataVersion WHERE Id={entity.Id} and ShopId={entity.ShopId}";
                // An empty incoming ErpOrderId keeps the stored one. The overload that takes items
                // does not touch this column at all.
                db.AddInParam("ErpOrderId", (order.ErpOrderId.IsNullOrEmpty() ? entity.ErpOrderId : order.ErpOrderId));
                // Blank callback numbers become "" before they and the stored value go to
                // setCallBackOrderNo. Its result becomes the column value.
                order.CallBackOrderNo = order.CallBackOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackOrderNo;
                db.AddInParam("CallBackOrderNo", setCallBackOrderNo(entity.CallBackOrderNo, order.CallBackOrderNo));
                order.CallBackErpNewOrderNo = order.CallBackErpNewOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackErpNewOrderNo;
                db.AddInParam("CallBackErpNewOrderNo", setCallBackOrderNo(entity.CallBackErpNewOrderNo, order.CallBackErpNewOrderNo));
                // For ReqParam, Response, OriginalInfo, ThirdOrderNo and ErpOrderState, a blank
                // incoming value keeps the stored one. A retry without new data therefore leaves
                // the earlier request and response text in place.
                db.AddInParam("ReqParam", order.ReqParam.IsNullOrWhiteSpace() ? entity.ReqParam : order.ReqParam);
                db.AddInParam("Response", order.Response.IsNullOrWhiteSpace() ? entity.Response : order.Response);
                db.AddInParam("OriginalInfo", order.OriginalInfo.IsNullOrWhiteSpace() ? entity.OriginalInfo : order.OriginalInfo);
                db.AddInParam("ThirdOrderNo", order.ThirdOrderNo.IsNullOrWhiteSpace() ? entity.ThirdOrderNo : order.ThirdOrderNo);//20220926 出库订单的ThirdOrderNo没有修改的标志
                // Year 1 is what an unset DateTime holds, so in that case the stored bill time is
                // written back instead.
                db.AddInParam("BillUpdateTime", order.BillUpdateTime.Year == 1 ? entity.BillUpdateTime.ToDateTimeStr(DateTime.Now) : order.BillUpdateTime.ToDateTimeStr(DateTime.Now));//对接  判断erp的开始时间  因为下面那个为空会栓掉表
                db.AddInParam("ErpOrderState", order.ErpOrderState.IsNullOrWhiteSpace() ? entity.ErpOrderState : order.ErpOrderState);
                // For a failed status of -1, a blank message keeps the earlier error text. For any
                // other status, the incoming Message is written as given, even when it is blank.
                if (order.IsSync == -1)
                {
                    db.AddInParam("Message", order.Message.IsNullOrWhiteSpace() ? entity.Message : order.Message);
                }
                else
                {
                    db.AddInParam("Message", order.Message);
                }
                db.AddInParam("ErpBillOriginalInfo", order.ErpBillOriginalInfo.IsNullOrWhiteSpace() ? entity.ErpBillOriginalInfo : order.ErpBillOriginalInfo);
                // The hash comes from order.OriginalInfo, which is not merged in this overload. An
                // empty incoming payload keeps the stored DataVersion even though the stored
                // OriginalInfo is rewritten unchanged.
                order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? entity.DataVersion : order.OriginalInfo.GetMD5();
                db.AddInParam("DataVersion", order.DataVersion);
            }
            else
            {
                // A new row starts with SyncCount 1, CreateTime and UpdateTime from the server's
                // GETDATE(), and both callback columns as ''. BillCreateTime is embedded as a
                // quoted literal from the DateTime's default string form.
                strsql = $@"INSERT INTO raldalin_sys_data..[RaldalinUpOutOrder] ([ShopId],[ErpOrderId],[ErpOrderNo],[ErpUserCode],[ErpUserName],[ErpOrderType],[ErpOrderTypeName],[BillCreateTime],[BillUpdateTime],[UpdateTime],[CreateTime],[ShopOrderNo],[ThirdOrderNo],[CallBackOrderNo],[CallBackErpNewOrderNo],[OriginalInfo],[IsSync],[SyncCount],[Message],[ReqParam],[Response],[ErpOrderState],[DataVersion]) VALUES"
                       + $"({order.ShopId},@ErpOrderId,@ErpOrderNo,@ErpUserCode,@ErpUserName,@ErpOrderType,@ErpOrderTypeName,'{order.BillCreateTime}',@BillUpdateTime,GETDATE(),GETDATE(),@ShopOrderNo,@ThirdOrderNo,'','',@OriginalInfo,{order.IsSync},1,@Message,@ReqParam,@Response,@ErpOrderState,@DataVersion)";
                db.AddInParam("ErpOrderId", $"{order.ErpOrderId}");
                db.AddInParam("ErpOrderType", $"{order.ErpOrderType}");
                db.AddInParam("ErpOrderTypeName", $"{order.ErpOrderTypeName}");
                db.AddInParam("ErpOrderNo", order.ErpOrderNo);
                db.AddInParam("ErpUserCode", order.ErpUserCode);
                db.AddInParam("ErpUserName", order.ErpUserName);
                db.AddInParam("ShopOrderNo", order.ShopOrderNo);
                db.AddInParam("OriginalInfo", order.OriginalInfo ?? "");
                // A row without payload gets "-" instead of a hash. Later updates compare against
                // or overwrite this value.
                order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? $"-" : order.OriginalInfo.GetMD5();
                db.AddInParam("DataVersion", order.DataVersion);
                // A null state defaults to "F". The paged GetSuccessList's isCancel filter selects
                // rows whose state is 'F'.
                db.AddInParam("ErpOrderState", (order.ErpOrderState ?? "F"));
                db.AddInParam("ReqParam", (order.ReqParam ?? ""));
                db.AddInParam("Response", (order.Response ?? ""));
                db.AddInParam("ThirdOrderNo", (order.ThirdOrderNo ?? ""));
                // An unset bill time is replaced by the current local time in yyyy-MM-dd HH:mm:ss
                // form.
                db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : order.BillUpdateTime.ToDateTimeStr(DateTime.Now));//对接  判断erp的开始时间  因为下面那个为空会栓掉表
                db.AddInParam("Message", order.Message);
            }
            return db.ExecSQL(strsql);
        }

        /// <summary>
        /// Upserts the header the same way as the single-row overload, then writes the item lines
        /// in batches. Each ExecSQL call is a separate statement here. The method returns false at
        /// the first one that fails and does not itself undo the header or earlier batches.
        /// Exceptions are rethrown unchanged.
        /// </summary>
        public override bool AddRaldalinUpOutOrder(IDataBase db, RaldalinUpOutOrder order, List<RaldalinUpOrderItem> raldalinUpOrderItem)
        {
            db.ClearParam();
            db.AddInParam("QueryErpOrderNo", $"{order.ErpOrderNo}");
            db.AddInParam("QueryErpOrderType", $"{order.ErpOrderType}");
            var entity = db.GetEntity<RaldalinUpOutOrder>($"select Top 1 * from raldalin_sys_data..RaldalinUpOutOrder where (ErpOrderNo=@QueryErpOrderNo or ThirdOrderNo=@QueryErpOrderNo) and ShopId={order.ShopId} and ErpOrderType=@QueryErpOrderType");
            // Stays null when the list is empty or no stored line matches. It then decides that
            // the whole list is inserted rather than updated.
            RaldalinUpOrderItem existName = null;
            if (raldalinUpOrderItem != null && raldalinUpOrderItem.Count > 0)
            {
                // Only the first item's ErpOrderId, ErpOrderNo and ErpOrderType are checked. That
                // single answer is applied to every item in the list.
                db.AddInParam("QueryItemErpOrderId", $"{raldalinUpOrderItem[0].ErpOrderId}");
                db.AddInParam("QueryItemErpOrderNo", $"{raldalinUpOrderItem[0].ErpOrderNo}");
                db.AddInParam("QueryItemErpOrderType", $"{raldalinUpOrderItem[0].ErpOrderType}");
                existName = db.GetEntity<RaldalinUpOrderItem>($"select Top 1 * from raldalin_sys_data..RaldalinUpOrderItem where ShopId={order.ShopId} and ErpOrderId=@QueryItemErpOrderId and ErpOrderNo=@QueryItemErpOrderNo and ErpOrderType=@QueryItemErpOrderType");
            }
            // Clears both lookups' parameters together. They were not cleared between the two
            // queries, but their names do not overlap.
            db.ClearParam();
            try
            {
                // Collects the header statement, which ends in ";", so it runs as a single ExecSQL
                // call.
                StringBuilder lststr = new StringBuilder();
                if (entity != null)
                {
                    order.SyncCount = entity.SyncCount + 1;
                    // Unlike the other overload, this UPDATE leaves ErpOrderId unchanged.
                    lststr.Append($"UPDATE  raldalin_sys_data..[RaldalinUpOutOrder] SET [BillUpdateTime] = @BillUpdateTime,[UpdateTime] = GETDATE(),[OriginalInfo] =@OriginalInfo,[IsSync] = {order.IsSync},[SyncCount] ={order.SyncCount},[Message] = @Message,[ReqParam] =@ReqParam,[Response] = @Response,[ThirdOrderNo]=@ThirdOrderNo,[CallBackOrderNo]=@CallBackOrderNo,[CallBackErpNewOrderNo]=@CallBackErpNewOrderNo,ErpBillOriginalInfo=@ErpBillOriginalInfo,ErpOrderState=@ErpOrderState,DataVersion=@DataVersion WHERE Id={entity.Id} and ShopId={entity.ShopId};");
                    order.CallBackOrderNo = order.CallBackOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackOrderNo;
                    db.AddInParam("CallBackOrderNo", setCallBackOrderNo(entity.CallBackOrderNo, order.CallBackOrderNo));
                    order.CallBackErpNewOrderNo = order.CallBackErpNewOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackErpNewOrderNo;
                    db.AddInParam("CallBackErpNewOrderNo", setCallBackOrderNo(entity.CallBackErpNewOrderNo, order.CallBackErpNewOrderNo));
                    db.AddInParam("ReqParam", order.ReqParam.IsNullOrWhiteSpace() ? entity.ReqParam : order.ReqParam);
                    db.AddInParam("Response", order.Response.IsNullOrWhiteSpace() ? entity.Response : order.Response);
                    // OriginalInfo is written back to the order before hashing, so DataVersion is
                    // computed from the merged value. For example, empty incoming with stored
                    // "abc" hashes "abc". If both are empty, the result is "", which keeps the
                    // stored DataVersion.
                    order.OriginalInfo = order.OriginalInfo.IsNullOrEmpty() ? (entity.OriginalInfo ?? "") : order.OriginalInfo;
                    db.AddInParam("OriginalInfo", order.OriginalInfo);
                    db.AddInParam("ThirdOrderNo", order.ThirdOrderNo.IsNullOrWhiteSpace() ? entity.ThirdOrderNo : order.ThirdOrderNo);//20220926 出库订单的ThirdOrderNo没有修改的标志

                    // Tests for exactly DateTime.MinValue, where the single-row overload tests for
                    // Year == 1.
                    db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? entity.BillUpdateTime.ToDateTimeStr(DateTime.Now) : order.BillUpdateTime.ToDateTimeStr(DateTime.Now));//对接  判断erp的开始时间  因为下面那个为空会栓掉表
                    db.AddInParam("ErpOrderState", order.ErpOrderState.IsNullOrWhiteSpace() ? entity.ErpOrderState : order.ErpOrderState);
                    if (order.IsSync == -1)
                    {
                        db.AddInParam("Message", order.Message.IsNullOrWhiteSpace() ? entity.Message : order.Message);
                    }
                    else
                    {
                        db.AddInParam("Message", order.Message);
                    }
                    db.AddInParam("ErpBillOriginalInfo", order.ErpBillOriginalInfo.IsNullOrWhiteSpace() ? entity.ErpBillOriginalInfo : order.ErpBillOriginalInfo);
                    order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? entity.DataVersion : order.OriginalInfo.GetMD5();
                    db.AddInParam("DataVersion", order.DataVersion);
                }
                else
                {
                    lststr.Append($@"INSERT INTO raldalin_sys_data..[RaldalinUpOutOrder] ([ShopId],[ErpOrderId],[ErpOrderNo],[ErpUserCode],[ErpUserName],[ErpOrderType],[ErpOrderTypeName],[BillCreateTime],[BillUpdateTime],[UpdateTime],[CreateTime],[ShopOrderNo],[ThirdOrderNo],[CallBackOrderNo],[CallBackErpNewOrderNo],[OriginalInfo],[IsSync],[SyncCount],[Message],[ReqParam],[Response],[ErpOrderState],[DataVersion]) VALUES"
                           + $"({order.ShopId},@ErpOrderId,@ErpOrderNo,@ErpUserCode,@ErpUserName,@ErpOrderType,@ErpOrderTypeName,'{order.BillCreateTime}',@BillUpdateTime,GETDATE(),GETDATE(),@ShopOrderNo,@ThirdOrderNo,'','',@OriginalInfo,{order.IsSync},1,@Message,@ReqParam,@Response,@ErpOrderState,@DataVersion);");
                    db.AddInParam("ErpOrderId", $"{order.ErpOrderId}");
                    db.AddInParam("ErpOrderType", $"{order.ErpOrderType}");
                    db.AddInParam("ErpOrderTypeName", $"{order.ErpOrderTypeName}");
                    db.AddInParam("ErpOrderNo", order.ErpOrderNo);
                    db.AddInParam("ErpUserCode", order.ErpUserCode);
                    db.AddInParam("ErpUserName", order.ErpUserName);
                    db.AddInParam("ShopOrderNo", order.ShopOrderNo);
                    db.AddInParam("OriginalInfo", order.OriginalInfo ?? "");
                    order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? $"-" : order.OriginalInfo.GetMD5();
                    db.AddInParam("DataVersion", order.DataVersion);
                    db.AddInParam("ErpOrderState", (order.ErpOrderState ?? "F"));
                    db.AddInParam("ReqParam", (order.ReqParam ?? ""));
                    db.AddInParam("Response", (order.Response ?? ""));
                    db.AddInParam("ThirdOrderNo", (order.ThirdOrderNo ?? ""));
                    db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : order.BillUpdateTime.ToDateTimeStr(DateTime.Now));//对接  判断erp的开始时间  因为下面那个为空会栓掉表
                    db.AddInParam("Message", order.Message);
                }
                // If the header fails, no item SQL is built or run.
                if (!db.ExecSQL(lststr.ToString()))
                    return false;
                // A fresh builder and an empty parameter list let the first batch's _0, _1 ...
                // names be registered without clashing with header parameters.
                lststr = new StringBuilder();
                db.ClearParam();
                //订单明细分批更新
                int Page = 1;//开始页
                // With 120 items, pages 1 to 3 take 50, 50 and 20. Page 4 skips 150 and comes back
                // empty, which ends the loop. One insert batch registers 50 × 24 = 1200
                // parameters, below SQL Server's limit of 2100 per command.
                int Row = 50;//行数
                if (raldalinUpOrderItem != null && raldalinUpOrderItem.Count > 0)
                {
                    while (true)
                    {
                        // Skip and Take past the end yield an empty list rather than null, so the
                        // Any check is what stops the loop.
                        var qctitem = raldalinUpOrderItem.Skip((Page - 1) * Row).Take(Row)?.ToList();
                        if (qctitem == null || !qctitem.Any())
                            break;
                        // Every batch uses the same insert-or-update choice made from the first
                        // item before the header was written.
                        AddOrUpdateOrderItem(db, qctitem, existName == null, lststr);
                        if (!db.ExecSQL(lststr.ToString()))
                            return false;
                        // AddOrUpdateOrderItem restarts its index at 0 on each call, so parameters
                        // must be cleared here or the next batch would repeat names.
                        db.ClearParam();
                        lststr = new StringBuilder();
                        Page++;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Rethrows the caught exception unchanged to the caller.
                throw;
            }
        }

        /// <summary>
        /// Appends one statement per item to strSql and registers its parameters on db, but runs
        /// nothing. The caller executes the text and then clears the parameters. Parameter names
        /// end in an index that starts at 0 on each call. Update mode matches each line by item.Id
        /// and ShopId, so every item must carry the stored row's Id.
        /// </summary>
        public override void AddOrUpdateOrderItem(IDataBase db, List<RaldalinUpOrderItem> raldalinUpOrderItem, bool isAdd, StringBuilder strSql)
        {
            int index = 0;
            if (isAdd)
            {
                foreach (var item in raldalinUpOrderItem)
                {
                    // ShopId is placed into the text directly. All other columns go through
                    // parameters named with the item's index, for example @Qty_0 and @Qty_1 for
                    // the first two items.
                    strSql.Append($@"INSERT INTO raldalin_sys_data..[RaldalinUpOrderItem]([ShopId],[ErpOrderId],[ErpOrderNo],[ErpOrderType],[ErpDetailId],[AtypeId],[KtypeId],[CargoId],[PtypeId],[Qty],[SaleQty],[BackQty],[Unit],[SaleUnit],[UnitRate],[ProductType],[BatchNumber],[ManufactureDate],[ValidityDate],[SerialNo],[OriginalInfo],[AddTime],[UpdateTime],[ErpColorId],[ErpSizeId]) VALUES " +
                      $"({item.ShopId},@ErpOrderId_{index},@ErpOrderNo_{index},@ErpOrderType_{index},@ErpDetailId_{index},@AtypeId_{index},@KtypeId_{index},@CargoId_{index},@PtypeId_{index},@Qty_{index},@SaleQty_{index},@BackQty_{index},@Unit_{index},@SaleUnit_{index},@UnitRate_{index},@ProductType_{index},@BatchNumber_{index},@ManufactureDate_{index},@ValidityDate_{index},@SerialNo_{index},@OriginalInfo_{index},@AddTime_{index},@UpdateTime_{index},@ErpColorId_{index},@ErpSizeId_{index});");
                    db.AddInParam($"ErpOrderId_{index}", item.ErpOrderId);
                    db.AddInParam($"ErpOrderNo_{index}", item.ErpOrderNo);
                    db.AddInParam($"ErpOrderType_{index}", item.ErpOrderType);
                    db.AddInParam($"ErpDetailId_{index}", item.ErpDetailId);
                    db.AddInParam($"AtypeId_{index}", item.AtypeId);
                    db.AddInParam($"KtypeId_{index}", item.KtypeId);
                    db.AddInParam($"CargoId_{index}", item.CargoId);
                    db.AddInParam($"PtypeId_{index}", item.PtypeId);
                    db.AddInParam($"Qty_{index}", item.Qty);
                    db.AddInParam($"SaleQty_{index}", item.SaleQty);
                    db.AddInParam($"BackQty_{index}", item.BackQty);
                    db.AddInParam($"Unit_{index}", item.Unit);
                    db.AddInParam($"SaleUnit_{index}", item.SaleUnit);
                    db.AddInParam($"UnitRate_{index}", item.UnitRate);
                    db.AddInParam($"ProductType_{index}", item.ProductType);
                    db.AddInParam($"BatchNumber_{index}", item.BatchNumber);
                    db.AddInParam($"ManufactureDate_{index}", item.ManufactureDate);
                    db.AddInParam($"ValidityDate_{index}", item.ValidityDate);
                    db.AddInParam($"SerialNo_{index}", item.SerialNo);
                    db.AddInParam($"OriginalInfo_{index}", item.OriginalInfo);
                    db.AddInParam($"AddTime_{index}", item.AddTime);
                    db.AddInParam($"UpdateTime_{index}", item.UpdateTime);
                    // Null colour and size ids become "" before they are stored.
                    db.AddInParam($"ErpColorId_{index}", item.ErpColorId ?? "");
                    db.AddInParam($"ErpSizeId_{index}", item.ErpSizeId ?? "");
                    index++;
                }
            }
            else
            {
                foreach (var item in raldalinUpOrderItem)
                {
                    // Adds the incoming BackQty to the stored value instead of replacing it. A
                    // stored 2 plus an incoming 3 becomes 5, so sending the same line twice counts
                    // it twice. Only BackQty and UpdateTime change.
                    strSql.Append($"update raldalin_sys_data..[RaldalinUpOrderItem] set BackQty=BackQty+@BackQty_{index},UpdateTime=@UpdateTime_{index} where ShopId={item.ShopId} and Id={item.Id};");
                    db.AddInParam($"BackQty_{index}", item.BackQty);
                    db.AddInParam($"UpdateTime_{index}", item.UpdateTime);
                    index++;
                }
            }
        }

        /// <summary>
        /// Returns one page of successful uploads, with IsSync &gt;= 0, for the shop, newest
        /// UpdateTime first. The query is built through the db's select, filter and where helpers.
        /// An optional keyword is matched as a substring of ErpOrderNo. Optional dicWhere keys
        /// "bgeinTime" and "isCancel" add more filters.
        /// </summary>
        public override PageResult<List<RaldalinUpOutOrder>> GetSuccessList(IDataBase db, QueryPageParam pageParam)
        {
            var result = new PageResult<List<RaldalinUpOutOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string keyword = pageParam.keyword;
            db.AddInParam("shopId", pageParam.shopId);
            db.AddSelect($"raldalin_sys_data..RaldalinUpOutOrder p ", "p.ID");
            db.AddFilter($@"p.IsSync>=0");
            db.ColumnNames = " p.*";
            if (!keyword.IsNullOrWhiteSpace())
            {
                db.AddInParam("orderNo", keyword);
                db.AddFilter($"p.ErpOrderNo like '%'+@orderno+'%'");
            }
            string bgeinTime = null;
            // TryGetValue leaves the value null when the key is absent, and the filter is then
            // skipped.
            pageParam.dicWhere.TryGetValue("bgeinTime", out bgeinTime);
            if (!bgeinTime.IsNullOrEmpty())
            {
                db.AddInParam("UpdateTime", bgeinTime);
                db.AddFilter($"p.UpdateTime >=@UpdateTime");
            }
            string isCancel = null;
            pageParam.dicWhere.TryGetValue("isCancel", out isCancel);
            if (!isCancel.IsNullOrEmpty())
            {
                db.AddInParam("isCancel", isCancel);
                // Combined with IsSync >= 0, an isCancel of "1" selects only rows with IsSync 0
                // and state 'F'. A value of "2" selects IsSync 0 or 1.
                db.AddFilter("p.ErpOrderState='F' and  p.IsSync<@isCancel");
            }
            db.AddInWhere("p.shopId", pageParam.shopId.ToString());
            db.PageSize = pageParam.pageSize;
            db.SortColumnNames = "p.updateTime desc";
            int rowCount = 0;
            int pageCont = 0;
            var dt = db.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCont);
            if (dt == null || dt.Rows.Count == 0)
            {
                // An empty page returns the result with zero counts and no data assigned.
                return result;
            }
            result.rowCount = rowCount;
            result.pageCount = pageCont;

            var list = dt.ToEntitiyList<RaldalinUpOutOrder>();
            foreach (RaldalinUpOutOrder item in list)
            {
                if (!item.CallBackErpNewOrderNo.IsNullOrWhiteSpace())
                {
                    // Only the returned objects change; nothing is saved. For example,
                    // CallBackErpNewOrderNo ",A1,A2," and Message "ok" give "A1,A2 ok".
                    item.Message = item.CallBackErpNewOrderNo?.Trim(',') + " " + item.Message;
                }
            }
            result.data = list;
            return result;
        }

        /// <summary>
        /// Selects all successful rows whose ErpOrderNo is in one IN list. The erpOrderCode values
        /// are appended to that same list, and only when erpBillCode has entries. With no bill
        /// codes, every row with IsSync &gt;= 0 is returned. No ShopId condition is applied here.
        /// </summary>
        public override List<RaldalinUpOutOrder> GetSuccessList(IDataBase db, List<string> erpBillCode, List<string> erpOrderCode = null)
        {
            string strsql = $"select * from raldalin_sys_data..RaldalinUpOutOrder where IsSync>=0";
            if (erpBillCode != null && erpBillCode.Count > 0)
            {
                strsql += $" and ErpOrderNo in ({erpBillCode.ToJoinSqlString()}{(erpOrderCode != null && erpOrderCode.Count > 0 ? "," + erpOrderCode.ToJoinSqlString() : "")})";
            }
            return db.GetEntityList<RaldalinUpOutOrder>(strsql);
        }

        /// <summary>
        /// Returns one page of failed uploads, with IsSync &lt; 0, for the shop, newest first. It
        /// supports the keyword substring filter but neither dicWhere filter. The returned table
        /// goes straight to ToEntitiyList without an empty check.
        /// </summary>
        public override PageResult<List<RaldalinUpOutOrder>> GetFailList(IDataBase db, QueryPageParam pageParam)
        {
            var result = new PageResult<List<RaldalinUpOutOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string keyword = pageParam.keyword;
            db.AddInParam("shopId", pageParam.shopId);
            db.AddSelect($"raldalin_sys_data..RaldalinUpOutOrder p ", "p.ID");
            db.AddFilter($@"p.IsSync<0");
            db.ColumnNames = " p.*";
            if (!keyword.IsNullOrWhiteSpace())
            {
                db.AddInParam("orderNo", keyword);
                db.AddFilter($"p.ErpOrderNo like '%'+@orderno+'%'");
            }
            db.AddInWhere("p.shopId", pageParam.shopId.ToString());
            db.PageSize = pageParam.pageSize;
            db.SortColumnNames = "p.updateTime desc";
            int rowCount = 0;
            int pageCont = 0;
            var dt = db.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCont);
            result.rowCount = rowCount;
            result.pageCount = pageCont;
            var list = dt.ToEntitiyList<RaldalinUpOutOrder>();
            result.data = list;
            return result;
        }

        /// <summary>
        /// With isAll 0, SyncCount is reset to 0 only on failed rows (IsSync &lt; 0), which keeps
        /// their status. With any other value, every row of the shop gets SyncCount 0 and IsSync
        /// -1, which marks them all as failed. A non-blank orderNo limits either case to that
        /// ErpOrderNo.
        /// </summary>
        public override bool ReloadOutOrder(IDataBase db, int shopId, string orderNo, int isAll = 0)
        {
            string strsql = $@"update raldalin_sys_data..RaldalinUpOutOrder set SyncCount=0" + (isAll == 0 ? "" : ",IsSync=-1") + " where ShopId=@ShopId";
            if (isAll == 0) { strsql += " and IsSync<0"; }
            db.AddInParam("ShopId", shopId);
            if (!orderNo.IsNullOrWhiteSpace())
            {
                db.AddInParam("ErpOrderNo", orderNo);
                strsql += " and ErpOrderNo=@ErpOrderNo";
            }
            return db.ExecSQL(strsql);
        }

        public override DataTable GetOverviewInfo(IDataBase db, int shopId)
        {
            // Returns one row for each distinct IsSync value. The alias SyncCount holds how many
            // rows have that value; it is not the SyncCount column.
            string strsql = $@"select IsSync,Count(IsSync) SyncCount from raldalin_sys_data..RaldalinUpOutOrder where ShopId=@ShopId group by IsSync";
            db.AddInParam("ShopId", shopId);
            return db.GetDataTable(strsql);
        }

        /// <summary>
        /// Reads cancelled bills through the RALDALIN_Upload_CanceOrder procedure. The database name
        /// comes from the shop's "dbname" app setting.
        /// </summary>
        public override List<RaldalinUpOutOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "",
            string upOrderType = "")
        {
            // The shop's "dbname" setting is passed to the procedure as @dbName.
            var dbName = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
            var list = new List<RaldalinUpOutOrder>();
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", shopId);
            // Only the date part is used: any time on a given day becomes that day's 00:00:00. The
            // orderType parameter is fixed at 2 for this method.
            db.AddInParam("bgeinTime", $"{bgeinTime:yyyy-MM-dd}" + " 00:00:00");
            db.AddInParam("orderType", 2);
            // erpBillCode and upOrderType are added only when given, so the procedure receives
            // just the parameters that were supplied.
            if (!erpBillCode.IsNullOrEmpty())
            {
                db.AddInParam("erpBillCode", erpBillCode);
            }
            if (!upOrderType.IsNullOrEmpty())
            {
                db.AddInParam("upOrderType", upOrderType);
            }
            var dt = db.GetDataTableByProc($"raldalin_sys_data..RALDALIN_Upload_CanceOrder");
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }
            list = dt.ToEntitiyList<RaldalinUpOutOrder>();
            return list;
        }

        /// <summary>
        /// Writes the caller's CancelCount plus one, for example 2 becomes 3. The value comes from
        /// the passed object, not from the stored row, and the object itself is left unchanged.
        /// </summary>
        public override bool UpdateCancelCount(IDataBase db, RaldalinUpOutOrder order)
        {
            db.ClearParam();
            string strsql =
                $@"UPDATE raldalin_sys_data..[RaldalinUpOutOrder] SET [CancelCount]={order.CancelCount + 1} WHERE Id={order.Id} and ShopId='{ order.ShopId}'";
            return db.ExecSQL(strsql);
        }

        /// <summary>
        /// Each of the three sets of values is passed as a table parameter, and a row must match
        /// each set on its own. Pairs are therefore not kept together: bill A with third number Y
        /// matches a request for (A, X) plus (B, Y).
        /// </summary>
        public override List<RaldalinUpOutOrder> GetSuccessList(IDataBase db, int shopId, List<ParamUpIsUpdate> paramUps)
        {
            string strsql = $"select * from raldalin_sys_data..RaldalinUpOutOrder where ShopId=@ShopId and IsSync>=0";
            db.AddInParam("ShopId", shopId);
            db.addRaldalinParamTable(paramUps.Select(p => p.erpBillNo).Distinct().ToList(), "ecId", "RaldalinTableParam_ErpOrderNo");
            strsql += " and ErpOrderNo in (select ecId from @RaldalinTableParam_ErpOrderNo)";
            db.addRaldalinParamTable(paramUps.Select(p => p.thirdOrderNo).Distinct().ToList(), "ecId", "RaldalinTableParam_ThirdOrderNo");
            strsql += " and ThirdOrderNo in (select ecId from @RaldalinTableParam_ThirdOrderNo)";
            // Each orderTypeCode is converted to EnumUpOrderType with SALES_Out passed as the
            // fallback, then compared as its integer text.
            db.addRaldalinParamTable(paramUps.Select(p => ((int)p.orderTypeCode.ToEnum<EnumUpOrderType>(EnumUpOrderType.SALES_Out)).ToString()).Distinct().ToList(), "ecId", "RaldalinTableParam_ErpOrderType");
            strsql += " and ErpOrderType in (select ecId from @RaldalinTableParam_ErpOrderType)";
            DataTable dt = db.GetDataTable(strsql);
            var list = new List<RaldalinUpOutOrder>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }
            list = dt.ToList<RaldalinUpOutOrder>();
            return list;
        }
        /// <summary>
        /// Returns the first row of the shop and type where ErpOrderNo equals the given number or
        /// CallBackErpNewOrderNo contains it as text. A contained match also hits longer numbers,
        /// so "A1" matches a stored "A10". A null number or type becomes "".
        /// </summary>
        public override RaldalinUpOutOrder GetRaldalinUpOutOrder(IDataBase db, int shopId, string erpOrderNo, string erpOrderType)
        {
            db.AddInParam("ShopId", shopId);
            db.AddInParam("QueryErpOrderNo", erpOrderNo ?? "");
            db.AddInParam("QueryErpOrderType", erpOrderType ?? "");
            return db.GetEntity<RaldalinUpOutOrder>($"select Top 1 * from raldalin_sys_data..RaldalinUpOutOrder where ShopId=@ShopId and (ErpOrderNo=@QueryErpOrderNo or CallBackErpNewOrderNo like '%'+@QueryErpOrderNo+'%') and ShopId={shopId} and ErpOrderType=@QueryErpOrderType");
        }
        /// <summary>
        /// Returns two tables in this order: matching rows from RaldalinUpOutOrder, then from
        /// RaldalinUpInOrder. Both use the same shop, type and minimum IsSync.
        /// </summary>
        public override DataSet GetUpOrderDataSet(IDataBase db, int shopId, string ERPBillNo, int ErpOrderType, int IsSync)
        {
            string ERPBillNo1 = ERPBillNo;
            // A number containing both "EC" and "_" is also compared by its second
            // underscore-separated part. For example, "EC_123" is also tried as "123", and
            // "X_EC_9" as "EC".
            if (ERPBillNo.Contains("EC") && ERPBillNo.Contains("_")) ERPBillNo1 = ERPBillNo.Split('_')[1];
            db.AddInParam("ShopId", shopId);
            db.AddInParam("ERPBillNo", ERPBillNo);
            db.AddInParam("ERPBillNo1", ERPBillNo1);
            var result = db.GetDataSet($@"select IsSync from raldalin_sys_data..RaldalinUpOutOrder where ShopId=@ShopId and ErpOrderType={ErpOrderType} and  (ErpOrderNo = @ERPBillNo or ErpOrderNo = @ERPBillNo1) and IsSync>={IsSync};" +
                $"select IsSync from raldalin_sys_data..RaldalinUpInOrder where ShopId=@ShopId and ErpOrderType={ErpOrderType} and  (ErpOrderNo = @ERPBillNo or ErpOrderNo = @ERPBillNo1) and IsSync>={IsSync}");
            return result;
        }
    }
}
