/*
 * Stores and reads upload records for inbound ERP orders in the RaldalinUpInOrder table, with
 * their line items in RaldalinUpOrderItem, through an IDataBase helper. That helper collects named
 * parameters, filters, paging and sort settings before it executes. The upsert methods find an
 * existing header by order number, shop and order type, then build either an UPDATE that merges
 * new values over stored ones or an INSERT. The overload that takes items writes the header first
 * and then the items in batches of 50 through AddOrUpdateOrderItem. The remaining methods page
 * through successful (IsSync>=0) and failed (IsSync<0) records, reset sync counters, count records
 * per status, fetch cancel candidates from a stored procedure and look up single records.
 * Parameters live on the shared db object, so the upsert methods call ClearParam first, while the
 * other methods add to whatever parameters are already there.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    using global::RALDALIN.Client.Business.Sync.Utils;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extends;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIParam;
    using global::RALDALIN.Client.Model.Enum;
    using global::RALDALIN.Client.Model.QueryParam;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Concrete data access class for inbound upload orders. It overrides the abstract members
    /// declared in the InterFace namespace.
    /// </summary>
    public class RaldalinUpInOrderDal : global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinUpInOrderDal
    {
        /// <summary>
        /// Upserts one order header and returns the result of ExecSQL. The caller's order object is
        /// also changed: SyncCount, DataVersion and the callback numbers are written back to it.
        /// </summary>
        public override bool AddRaldalinUpInOrder(IDataBase db, RaldalinUpInOrder order)
        {
            // The Query* lookup parameters are not cleared after the lookup, so they are still
            // present when the final statement runs. The Query prefix keeps their names apart from
            // the statement's own parameters.
            db.ClearParam();
            // A null ErpOrderNo becomes "", so the lookup then matches rows whose ErpOrderNo or
            // ThirdOrderNo is empty.
            db.AddInParam("QueryErpOrderNo", order.ErpOrderNo ?? "");
            db.AddInParam("QueryErpOrderType", $"{order.ErpOrderType}");
            // Matching on either ErpOrderNo or ThirdOrderNo finds a record whether the incoming
            // number was stored as the ERP number or as the third-party number. Top 1 returns a
            // single row even if several match.
            RaldalinUpInOrder entity = db.GetEntity<RaldalinUpInOrder>($"select Top 1 * from {"raldalin_sys_data.."}RaldalinUpInOrder where (ErpOrderNo=@QueryErpOrderNo or ThirdOrderNo=@QueryErpOrderNo) and ShopId={order.ShopId} and ErpOrderType=@QueryErpOrderType");
            string format = string.Empty;
            if (entity != null)
            {
                // Each re-upload counts one more sync. A stored SyncCount of 3 becomes 4, and an
                // insert starts at 1.
                order.SyncCount = entity.SyncCount + 1;
                // IsSync and SyncCount are interpolated as numbers. The row is targeted by the
                // stored Id and ShopId, not by the order number.
                format = $"UPDATE  {"raldalin_sys_data.."}[RaldalinUpInOrder] SET [ErpOrderId]=@ErpOrderId,[BillUpdateTime] = @BillUpdateTime,[UpdateTime] = GETDATE(),[OriginalInfo] =@OriginalInfo,[IsSync] = {order.IsSync},[SyncCount] ={order.SyncCount},[Message] = @Message,[ReqParam] =@ReqParam,[Response] = @Response,[ThirdOrderNo]=@ThirdOrderNo,[CallBackOrderNo]=@CallBackOrderNo,[CallBackErpNewOrderNo]=@CallBackErpNewOrderNo,ErpBillOriginalInfo=@ErpBillOriginalInfo,ErpOrderState=@ErpOrderState,[DataVersion]=@DataVersion WHERE Id={entity.Id} and ShopId={entity.ShopId}";
                // An ErpOrderId that is null or empty keeps the stored id.
                db.AddInParam("ErpOrderId", order.ErpOrderId.IsNullOrEmpty() ? entity.ErpOrderId : order.ErpOrderId);
                // Blank callback numbers are turned into "" on the order itself before they go to
                // setCallBackOrderNo together with the stored value, and that method's result is
                // what gets written.
                order.CallBackOrderNo = order.CallBackOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackOrderNo;
                db.AddInParam("CallBackOrderNo", setCallBackOrderNo(entity.CallBackOrderNo, order.CallBackOrderNo)); //回传ERP单号赋值
                order.CallBackErpNewOrderNo = order.CallBackErpNewOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackErpNewOrderNo;
                db.AddInParam("CallBackErpNewOrderNo", setCallBackOrderNo(entity.CallBackErpNewOrderNo, order.CallBackErpNewOrderNo)); //回传ERP单号赋值
                // Merge rule used for most columns here: a non-blank incoming value wins,
                // otherwise the stored value, otherwise "". For example, Response " " with a
                // stored "ok" writes "ok".
                db.AddInParam("ReqParam", order.ReqParam.IsNullOrWhiteSpace() ? entity.ReqParam ?? "" : order.ReqParam);
                db.AddInParam("Response", order.Response.IsNullOrWhiteSpace() ? entity.Response ?? "" : order.Response);
                db.AddInParam("OriginalInfo", order.OriginalInfo.IsNullOrWhiteSpace() ? entity.OriginalInfo ?? "" : order.OriginalInfo);
                // Unlike the columns around it, there is no "" fallback, so a null stored
                // ThirdOrderNo is passed on as null.
                db.AddInParam("ThirdOrderNo", order.ThirdOrderNo.IsNullOrWhiteSpace() ? entity.ThirdOrderNo : order.ThirdOrderNo);
                // DateTime.MinValue means the bill update time was not supplied. In that case the
                // stored value is formatted instead, with DateTime.Now given to ToDateTimeStr.
                db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? entity.BillUpdateTime.ToDateTimeStr(DateTime.Now) : order.BillUpdateTime.ToDateTimeStr(DateTime.Now));
                db.AddInParam("ErpOrderState", order.ErpOrderState.IsNullOrWhiteSpace() ? entity.ErpOrderState ?? "" : order.ErpOrderState);
                // For IsSync -1, a blank incoming message keeps the stored error text. For any
                // other status the incoming Message is written even when blank, which clears an
                // earlier error.
                if (order.IsSync == -1)
                {//错误消息不覆盖
                    db.AddInParam("Message", order.Message.IsNullOrWhiteSpace() ? entity.Message : order.Message);
                }
                else
                {
                    db.AddInParam("Message", order.Message);
                }
                db.AddInParam("ErpBillOriginalInfo", order.ErpBillOriginalInfo.IsNullOrWhiteSpace() ? entity.ErpBillOriginalInfo ?? "" : order.ErpBillOriginalInfo);
                // DataVersion is the MD5 of OriginalInfo when one is supplied, otherwise the
                // stored version. The value is also set on the order object.
                order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? entity.DataVersion : SignHelper.GetMD5(order.OriginalInfo);
                db.AddInParam("DataVersion", order.DataVersion);
            }
            else
            {
                // A new row starts with SyncCount 1, empty callback columns, and both UpdateTime
                // and CreateTime set to the server's GETDATE(). BillCreateTime is inserted as a
                // quoted literal in DateTime's default string form, not as a parameter.
                format = "INSERT INTO raldalin_sys_data..[RaldalinUpInOrder] ([ShopId],[ErpOrderId],[ErpOrderNo],[ErpUserCode],[ErpUserName],[ErpOrderType],[ErpOrderTypeName],[BillCreateTime],[BillUpdateTime],[UpdateTime],[CreateTime],[ShopOrderNo],[ThirdOrderNo],[CallBackOrderNo],[CallBackErpNewOrderNo],[OriginalInfo],[IsSync],[SyncCount],[Message],[ReqParam],[Response],[ErpOrderState],[DataVersion]) VALUES" + $"({order.ShopId},@ErpOrderId,@ErpOrderNo,@ErpUserCode,@ErpUserName,@ErpOrderType,@ErpOrderTypeName,'{order.BillCreateTime}',@BillUpdateTime,GETDATE(),GETDATE(),@ShopOrderNo,@ThirdOrderNo,'','',@OriginalInfo,{order.IsSync},1,@Message,@ReqParam,@Response,@ErpOrderState,@DataVersion)";
                db.AddInParam("ErpOrderId", order.ErpOrderId ?? "");
                db.AddInParam("ErpOrderType", $"{order.ErpOrderType}");
                db.AddInParam("ErpOrderTypeName", $"{order.ErpOrderTypeName}");
                db.AddInParam("ErpOrderNo", order.ErpOrderNo);
                db.AddInParam("ErpUserCode", order.ErpUserCode);
                db.AddInParam("ErpUserName", order.ErpUserName);
                db.AddInParam("ShopOrderNo", order.ShopOrderNo);
                db.AddInParam("OriginalInfo", order.OriginalInfo ?? "");
                // "-" is stored as the version when there is no OriginalInfo.
                order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? "-" : SignHelper.GetMD5(order.OriginalInfo);
                db.AddInParam("DataVersion", order.DataVersion);
                // On insert a missing state defaults to "F", whereas the update path falls back to
                // the stored state or "".
                db.AddInParam("ErpOrderState", order.ErpOrderState ?? "F");
                db.AddInParam("ReqParam", order.ReqParam ?? "");
                db.AddInParam("Response", order.Response ?? "");
                db.AddInParam("ThirdOrderNo", order.ThirdOrderNo.IsNullOrEmpty() ? "" : order.ThirdOrderNo);
                db.AddInParam("CallBackOrderNo", order.CallBackOrderNo.IsNullOrEmpty() ? "" : order.CallBackOrderNo);
                db.AddInParam("CallBackErpNewOrderNo", order.CallBackErpNewOrderNo.IsNullOrEmpty() ? "" : order.CallBackErpNewOrderNo);
                // With no bill update time, the current local time is written as "yyyy-MM-dd
                // HH:mm:ss".
                db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : order.BillUpdateTime.ToDateTimeStr(DateTime.Now));
                db.AddInParam("Message", order.Message);
            }
            return db.ExecSQL(format);
        }

        /// <summary>
        /// Upserts the header the same way as the overload above, then writes the items. It returns
        /// false as soon as the header or any item batch fails.
        /// </summary>
        public override bool AddRaldalinUpInOrder(IDataBase db, RaldalinUpInOrder order, List<RaldalinUpOrderItem> raldalinUpOrderItem)
        {
            db.ClearParam();
            db.AddInParam("QueryErpOrderNo", order.ErpOrderNo ?? "");
            db.AddInParam("QueryErpOrderType", $"{order.ErpOrderType}");
            RaldalinUpOutOrder entity = db.GetEntity<RaldalinUpOutOrder>($"select Top 1 * from {"raldalin_sys_data.."}RaldalinUpInOrder where (ErpOrderNo=@QueryErpOrderNo or ThirdOrderNo=@QueryErpOrderNo) and ShopId={order.ShopId} and ErpOrderType=@QueryErpOrderType");
            RaldalinUpOrderItem item = null;
            // Only the first item is looked up. Whether a matching item row exists decides whether
            // every item is inserted or updated.
            if ((raldalinUpOrderItem != null) && (raldalinUpOrderItem.Count > 0))
            {
                db.AddInParam("QueryItemErpOrderId", $"{raldalinUpOrderItem[0].ErpOrderId}");
                db.AddInParam("QueryItemErpOrderNo", $"{raldalinUpOrderItem[0].ErpOrderNo}");
                db.AddInParam("QueryItemErpOrderType", $"{raldalinUpOrderItem[0].ErpOrderType}");
                // These item lookup parameters, like the header lookup parameters, are still in
                // the parameter set when the header statement executes.
                item = db.GetEntity<RaldalinUpOrderItem>($"select Top 1 * from  {"raldalin_sys_data.."}RaldalinUpOrderItem where ShopId={order.ShopId} and ErpOrderId=@QueryItemErpOrderId and ErpOrderNo=@QueryItemErpOrderNo and ErpOrderType=@QueryItemErpOrderType");
            }
            try
            {
                StringBuilder strSql = new StringBuilder();
                if (entity != null)
                {
                    order.SyncCount = entity.SyncCount + 1;
                    // This UPDATE does not touch ErpOrderId, unlike the single-header overload.
                    strSql.Append($"UPDATE  {"raldalin_sys_data.."}[RaldalinUpInOrder] SET [BillUpdateTime] = @BillUpdateTime,[UpdateTime] = GETDATE(),[OriginalInfo] =@OriginalInfo,[IsSync] = {order.IsSync},[SyncCount] ={order.SyncCount},[Message] = @Message,[ReqParam] =@ReqParam,[Response] = @Response,[ThirdOrderNo]=@ThirdOrderNo,[CallBackOrderNo]=@CallBackOrderNo,[CallBackErpNewOrderNo]=@CallBackErpNewOrderNo,ErpBillOriginalInfo=@ErpBillOriginalInfo,ErpOrderState=@ErpOrderState,DataVersion=@DataVersion WHERE Id={entity.Id} and ShopId={entity.ShopId};");
                    // The callback columns are merged exactly as in the single-header overload.
                    order.CallBackOrderNo = order.CallBackOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackOrderNo;
                    db.AddInParam("CallBackOrderNo", setCallBackOrderNo(entity.CallBackOrderNo, order.CallBackOrderNo)); //回传ERP单号赋值
                    order.CallBackErpNewOrderNo = order.CallBackErpNewOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackErpNewOrderNo;
                    db.AddInParam("CallBackErpNewOrderNo", setCallBackOrderNo(entity.CallBackErpNewOrderNo, order.CallBackErpNewOrderNo)); //回传ERP单号赋值
                    db.AddInParam("ReqParam", order.ReqParam.IsNullOrWhiteSpace() ? entity.ReqParam ?? "" : order.ReqParam);
                    db.AddInParam("Response", order.Response.IsNullOrWhiteSpace() ? entity.Response ?? "" : order.Response);
                    db.AddInParam("OriginalInfo", order.OriginalInfo.IsNullOrWhiteSpace() ? entity.OriginalInfo ?? "" : order.OriginalInfo);
                    db.AddInParam("ThirdOrderNo", order.ThirdOrderNo.IsNullOrWhiteSpace() ? entity.ThirdOrderNo : order.ThirdOrderNo);
                    db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? entity.BillUpdateTime.ToDateTimeStr(DateTime.Now) : order.BillUpdateTime.ToDateTimeStr(DateTime.Now));
                    db.AddInParam("ErpOrderState", order.ErpOrderState.IsNullOrWhiteSpace() ? entity.ErpOrderState ?? "" : order.ErpOrderState);
                    if (order.IsSync == -1)
                    {//错误消息不覆盖
                        db.AddInParam("Message", order.Message.IsNullOrWhiteSpace() ? entity.Message : order.Message);
                    }
                    else
                    {
                        db.AddInParam("Message", order.Message);
                    }
                    db.AddInParam("ErpBillOriginalInfo", order.ErpBillOriginalInfo.IsNullOrWhiteSpace() ? entity.ErpBillOriginalInfo ?? "" : order.ErpBillOriginalInfo);
                    order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? entity.DataVersion : SignHelper.GetMD5(order.OriginalInfo);
                    db.AddInParam("DataVersion", order.DataVersion);
                }
                else
                {
                    // This INSERT takes the callback numbers from parameters rather than writing
                    // '' literals.
                    strSql.Append($"INSERT INTO {"raldalin_sys_data.."}[RaldalinUpInOrder] ([ShopId],[ErpOrderId],[ErpOrderNo],[ErpUserCode],[ErpUserName],[ErpOrderType],[ErpOrderTypeName],[BillCreateTime],[BillUpdateTime],[UpdateTime],[CreateTime],[ShopOrderNo],[ThirdOrderNo],[CallBackOrderNo],[CallBackErpNewOrderNo],[OriginalInfo],[IsSync],[SyncCount],[Message],[ReqParam],[Response],[ErpOrderState],[DataVersion]) VALUES({order.ShopId},@ErpOrderId,@ErpOrderNo,@ErpUserCode,@ErpUserName,@ErpOrderType,@ErpOrderTypeName,'{order.BillCreateTime}',@BillUpdateTime,GETDATE(),GETDATE(),@ShopOrderNo,@ThirdOrderNo,@CallBackOrderNo,@CallBackErpNewOrderNo,@OriginalInfo,{order.IsSync},1,@Message,@ReqParam,@Response,@ErpOrderState,@DataVersion);");
                    db.AddInParam("ErpOrderId", order.ErpOrderId ?? "");
                    db.AddInParam("ErpOrderType", $"{order.ErpOrderType}");
                    db.AddInParam("ErpOrderTypeName", $"{order.ErpOrderTypeName}");
                    db.AddInParam("ErpOrderNo", order.ErpOrderNo);
                    db.AddInParam("ErpUserCode", order.ErpUserCode);
                    db.AddInParam("ErpUserName", order.ErpUserName);
                    db.AddInParam("ShopOrderNo", order.ShopOrderNo);
                    db.AddInParam("OriginalInfo", order.OriginalInfo ?? "");
                    order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? "-" : SignHelper.GetMD5(order.OriginalInfo);
                    db.AddInParam("DataVersion", order.DataVersion);
                    db.AddInParam("ErpOrderState", order.ErpOrderState ?? "F");
                    db.AddInParam("ReqParam", order.ReqParam ?? "");
                    db.AddInParam("Response", order.Response ?? "");
                    db.AddInParam("ThirdOrderNo", order.ThirdOrderNo.IsNullOrEmpty() ? "" : order.ThirdOrderNo);
                    db.AddInParam("CallBackOrderNo", order.CallBackOrderNo.IsNullOrEmpty() ? "" : order.CallBackOrderNo);
                    db.AddInParam("CallBackErpNewOrderNo", order.CallBackErpNewOrderNo.IsNullOrEmpty() ? "" : order.CallBackErpNewOrderNo);
                    db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : order.BillUpdateTime.ToDateTimeStr(DateTime.Now));
                    db.AddInParam("Message", order.Message);
                }
                // If the header write fails, false is returned before any item is written.
                if (!db.ExecSQL(strSql.ToString()))
                    return false;
                strSql = new StringBuilder();
                // Parameters are cleared so that each batch's indexed names (ErpOrderId_0,
                // ErpOrderId_1, ...) start from a clean set.
                db.ClearParam();
                if ((raldalinUpOrderItem != null) && (raldalinUpOrderItem.Count > 0))
                {
                    // The items are sent in pages of 50. For example, 120 items give pages of 50,
                    // 50 and 20; page 4 is empty and ends the loop, so three statements are
                    // executed.
                    int pageIndex = 1;
                    int pageSize = 50;
                    while (true)
                    {
                        var source = from p in raldalinUpOrderItem.Skip((pageIndex - 1) * pageSize).Take(pageSize) select p;
                        var list = source.ToList<RaldalinUpOrderItem>();
                        // The loop ends on the first empty page. ToList does not return null, so
                        // the emptiness check is what stops it.
                        if ((list == null) || !list.Any<RaldalinUpOrderItem>())
                        {
                            break;
                        }
                        // Passing item == null applies the single insert-or-update decision, made
                        // from the first item, to every batch.
                        AddOrUpdateOrderItem(db, list, item == null, strSql);
                        // When a batch fails, the batches already executed remain in the database
                        // and false is returned.
                        if (!db.ExecSQL(strSql.ToString()))
                            return false;
                        db.ClearParam();
                        strSql = new StringBuilder();
                        pageIndex += 1;
                    }
                }
                // True means the header and every batch succeeded, or that no items were given.
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Appends one statement per item to strSql and adds matching parameters suffixed _0, _1,
        /// and so on. The index restarts at 0 on each call, so the caller must clear parameters
        /// between calls to avoid name collisions. The caller also executes the statements.
        /// </summary>
        public override void AddOrUpdateOrderItem(IDataBase db, List<RaldalinUpOrderItem> raldalinUpOrderItem, bool isAdd, StringBuilder strSql)
        {
            int index = 0;
            if (isAdd)
            {
                foreach (RaldalinUpOrderItem item in raldalinUpOrderItem)
                {
                    // ShopId is interpolated. Every other value is a parameter suffixed with the
                    // item's position in this batch.
                    strSql.Append("INSERT INTO raldalin_sys_data..[RaldalinUpOrderItem]([ShopId],[ErpOrderId],[ErpOrderNo],[ErpOrderType],[ErpDetailId],[AtypeId],[KtypeId],[CargoId],[PtypeId],[Qty],[SaleQty],[BackQty],[Unit],[SaleUnit],[UnitRate],[ProductType],[BatchNumber],[ManufactureDate],[ValidityDate],[SerialNo],[OriginalInfo],[AddTime],[UpdateTime],[ErpColorId],[ErpSizeId]) VALUES " + $"({item.ShopId},@ErpOrderId_{index},@ErpOrderNo_{index},@ErpOrderType_{index},@ErpDetailId_{index},@AtypeId_{index},@KtypeId_{index},@CargoId_{index},@PtypeId_{index},@Qty_{index},@SaleQty_{index},@BackQty_{index},@Unit_{index},@SaleUnit_{index},@UnitRate_{index},@ProductType_{index},@BatchNumber_{index},@ManufactureDate_{index},@ValidityDate_{index},@SerialNo_{index},@OriginalInfo_{index},@AddTime_{index},@UpdateTime_{index},@ErpColorId_{index},@ErpSizeId_{index});");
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
                    db.AddInParam($"ErpColorId_{index}", item.ErpColorId ?? "");
                    db.AddInParam($"ErpSizeId_{index}", item.ErpSizeId ?? "");
                    index++;
                }
            }
            else
            {
                foreach (RaldalinUpOrderItem item2 in raldalinUpOrderItem)
                {
                    // BackQty is added to the stored quantity, not replaced: a stored 2 plus an
                    // item value of 3 gives 5. Rows are matched by each item's own Id and ShopId,
                    // so the items need their Id filled in.
                    strSql.Append($"update {"raldalin_sys_data.."}[RaldalinUpOrderItem] set BackQty=BackQty+@BackQty_{index},UpdateTime=@UpdateTime_{index} where ShopId={item2.ShopId} and Id={item2.Id};");
                    db.AddInParam($"BackQty_{index}", item2.BackQty);
                    db.AddInParam($"UpdateTime_{index}", item2.UpdateTime);
                    index++;
                }
            }
        }

        /// <summary>
        /// Returns one page of successful records (IsSync&gt;=0) for a shop, newest UpdateTime
        /// first. Optional filters are a keyword on the order number, a start time and an upper
        /// IsSync bound.
        /// </summary>
        public override PageResult<List<RaldalinUpInOrder>> GetSuccessList(IDataBase db, QueryPageParam pageParam)
        {
            var result = new PageResult<List<RaldalinUpInOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string keyword = pageParam.keyword;
            db.AddInParam("shopId", pageParam.shopId);
            // p.ID is passed along with the table to AddSelect, and the page is fetched with all
            // columns (p.*).
            db.AddSelect($"raldalin_sys_data..RaldalinUpInOrder p ", "p.ID");
            db.AddFilter("p.IsSync>=0");
            db.ColumnNames = " p.*";
            if (!keyword.IsNullOrWhiteSpace())
            {
                db.AddInParam("orderNo", keyword);
                // The keyword is a substring match on ErpOrderNo.
                db.AddFilter("p.ErpOrderNo like '%'+@orderno+'%'");
            }
            string timespan = null;
            // The dictionary key is spelled "bgeinTime". Only records updated at or after that
            // time are returned.
            pageParam.dicWhere.TryGetValue("bgeinTime", out timespan);
            if (!timespan.IsNullOrEmpty())
            {
                db.AddInParam("UpdateTime", timespan);
                db.AddFilter("p.UpdateTime >=@UpdateTime");
            }
            string isCancel = null;
            pageParam.dicWhere.TryGetValue("isCancel", out isCancel);
            int cancelValue;
            // A numeric isCancel adds an upper bound on IsSync. With "2", together with IsSync>=0,
            // only statuses 0 and 1 remain. Non-numeric values are ignored.
            if (!isCancel.IsNullOrEmpty() && int.TryParse(isCancel, out cancelValue))
            {
                db.AddFilter("p.IsSync<"+cancelValue);
            }
            db.AddInWhere("p.shopId", pageParam.shopId.ToString());
            db.PageSize = pageParam.pageSize;
            db.SortColumnNames = "p.updateTime desc";
            int rowCount = 0;
            int pageCount = 0;
            // Returns the requested page and fills in the total row and page counts.
            var dt = db.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            //填充
            if (dt == null || dt.Rows.Count == 0)
            {
                // With no rows, rowCount and pageCount stay 0 and data is left unset.
                return result;
            }
            result.rowCount = rowCount;
            result.pageCount = pageCount;
            List<RaldalinUpInOrder> list = dt.ToEntitiyList<RaldalinUpInOrder>();
            foreach (var info in list) {
                // For display only, the stored new ERP numbers are put in front of the message.
                // For example, ",A01," with "done" becomes "A01 done". Nothing is saved back.
                if (!info.CallBackErpNewOrderNo.IsNullOrWhiteSpace()) {
                    info.Message = info.CallBackErpNewOrderNo?.Trim(',') + " " + info.Message;
                }
            }
            result.data = list;
            return result;
        }
        /// <summary>
        /// Returns one page of failed records (IsSync&lt;0) for a shop, newest first, with only the
        /// keyword filter. The table is converted without an empty check.
        /// </summary>
        public override PageResult<List<RaldalinUpInOrder>> GetFailList(IDataBase db, QueryPageParam pageParam)
        {
            var result = new PageResult<List<RaldalinUpInOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string keyword = pageParam.keyword;
            db.AddInParam("shopId", pageParam.shopId);
            db.AddSelect($"raldalin_sys_data..RaldalinUpInOrder p ", "p.ID");
            db.AddFilter("p.IsSync<0");
            db.ColumnNames = " p.*";
            if (!keyword.IsNullOrWhiteSpace())
            {
                db.AddInParam("orderNo", keyword);
                db.AddFilter("p.ErpOrderNo like '%'+@orderno+'%'");
            }
            db.AddInWhere("p.shopId", pageParam.shopId.ToString());
            db.PageSize = pageParam.pageSize;
            db.SortColumnNames = "p.updateTime desc";
            int rowCount = 0;
            int pageCount = 0;
            var dt = db.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            result.rowCount = rowCount;
            result.pageCount = pageCount;
            List<RaldalinUpInOrder> list = dt.ToEntitiyList<RaldalinUpInOrder>();
            result.data = list;
            return result;
        }
        /// <summary>
        /// With isAll 0, only failed rows have SyncCount reset to 0. Otherwise every row of the
        /// shop gets SyncCount 0 and IsSync -1. A non-blank orderNo limits the change to that
        /// ErpOrderNo.
        /// </summary>
        public override bool ReloadInOrder(IDataBase db, int shopId, string orderNo, int isAll = 0)
        {
            string sbSql = "update raldalin_sys_data..RaldalinUpInOrder set SyncCount=0" + (isAll == 0 ? "" : ",IsSync=-1") + " where ShopId=@ShopId";
            if (isAll == 0)
            {
                sbSql += " and IsSync<0";
            }
            db.AddInParam("ShopId", shopId);
            if (!orderNo.IsNullOrWhiteSpace())
            {
                db.AddInParam("ErpOrderNo", orderNo);
                sbSql += " and ErpOrderNo=@ErpOrderNo";
            }
            return db.ExecSQL(sbSql);
        }
        public override DataTable GetOverviewInfo(IDataBase db, int shopId)
        {
            // Returns one row per IsSync value with the number of records in that status. The
            // count column is named SyncCount.
            string sql = "select IsSync,count(IsSync) SyncCount from  raldalin_sys_data..RaldalinUpInOrder where ShopId=@ShopId group by IsSync";
            db.AddInParam("ShopId", shopId);
            return db.GetDataTable(sql);
        }
        public override List<RaldalinUpInOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "", string upOrderType = "")
        {
            // The database name comes from app settings keyed by the shop id as a string and is
            // handed to the procedure as a parameter.
            string dbName = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
            List<RaldalinUpInOrder> resultList = new List<RaldalinUpInOrder>();
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", shopId);
            // Only the date part is kept, so a time of 15:30 becomes 00:00:00 on the same day.
            db.AddInParam("bgeinTime", bgeinTime.ToString("yyyy-MM-dd") + " 00:00:00");
            db.AddInParam("orderType", 1); //1.入库 2.出库
            // The optional filters are added only when supplied, so the procedure receives only
            // the parameters the caller gave.
            if (!erpBillCode.IsNullOrEmpty()){
                db.AddInParam("erpBillCode", erpBillCode);
            }
            if (!upOrderType.IsNullOrEmpty())
            {
                db.AddInParam("upOrderType", upOrderType);
            }
            // The stored procedure picks the records to cancel. Its rows are mapped to
            // RaldalinUpInOrder, and an empty list is returned when there are none.
            var dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Upload_CanceOrder");
            if (dt == null || dt.Rows.Count == 0) return resultList;
            resultList = dt.ToEntitiyList<RaldalinUpInOrder>(); //返回一个需要取消的集合
            return resultList;
        }
        /// <summary>
        /// Writes CancelCount+1 computed from the in-memory order, not an increment in SQL. An
        /// order holding 2 writes 3, and the order object keeps 2. ShopId is compared as a quoted
        /// literal.
        /// </summary>
        public override bool UpdateCancelCount(IDataBase db,RaldalinUpInOrder order) {
            db.ClearParam();
            string sql = string.Format("UPDATE {0}[RaldalinUpInOrder] SET [CancelCount]={1} WHERE Id={2} and ShopId='{3}'",
               "raldalin_sys_data..",
               order.CancelCount+1,
               order.Id,
               order.ShopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Finds successful records whose ErpOrderNo, ThirdOrderNo and ErpOrderType each appear in
        /// their own distinct list built from paramUps. The three conditions are independent, so a
        /// row can match values taken from different entries.
        /// </summary>
        public override List<RaldalinUpInOrder> GetSuccessList(IDataBase db, int shopId, List<ParamUpIsUpdate> paramUps) {
            string sql = "select * from raldalin_sys_data..RaldalinUpInOrder where ShopId=@ShopId and IsSync>=0";
            db.AddInParam("ShopId", shopId);
            RaldalinTableParamHelper.addRaldalinParamTable(db, paramUps.Select(p => p.erpBillNo).Distinct().ToList(), "ecId", "RaldalinTableParam_ErpOrderNo");
            sql += $" and ErpOrderNo in (select ecId from @RaldalinTableParam_ErpOrderNo)";
            RaldalinTableParamHelper.addRaldalinParamTable(db, paramUps.Select(p => p.thirdOrderNo).Distinct().ToList(), "ecId", "RaldalinTableParam_ThirdOrderNo");
            sql += $" and ThirdOrderNo in (select ecId from @RaldalinTableParam_ThirdOrderNo)";
            // Each orderTypeCode is converted to EnumUpOrderType, falling back to none, and its
            // integer value is sent as text to match ErpOrderType.
            RaldalinTableParamHelper.addRaldalinParamTable(db, paramUps.Select(p => ((int)p.orderTypeCode.ToEnum<EnumUpOrderType>(EnumUpOrderType.none)).ToString()).Distinct().ToList(), "ecId", "RaldalinTableParam_ErpOrderType");
            sql += $" and ErpOrderType in (select ecId from @RaldalinTableParam_ErpOrderType)";
            var dt = db.GetDataTable(sql);
            List<RaldalinUpInOrder> resultList = new List<RaldalinUpInOrder>();
            if (dt == null || dt.Rows.Count == 0) return resultList;
            resultList = dt.ToList<RaldalinUpInOrder>(false);
            return resultList;
        }
        /// <summary>
        /// Returns one record for the shop and order type whose ErpOrderNo equals the number, or
        /// whose CallBackErpNewOrderNo contains it as a substring. A null number or type becomes
        /// "".
        /// </summary>
        public override RaldalinUpInOrder GetRaldalinUpInOrder(IDataBase db, int shopId, string erpOrderNo, string erpOrderType)
        {
            db.AddInParam("QueryErpOrderNo", erpOrderNo ?? "");
            db.AddInParam("QueryErpOrderType", erpOrderType ?? "");
            return db.GetEntity<RaldalinUpInOrder>($"select Top 1 * from {"raldalin_sys_data.."}RaldalinUpInOrder where (ErpOrderNo=@QueryErpOrderNo or CallBackErpNewOrderNo like '%'+@QueryErpOrderNo+'%') and ShopId={shopId} and ErpOrderType=@QueryErpOrderType");
        }
    }
}
