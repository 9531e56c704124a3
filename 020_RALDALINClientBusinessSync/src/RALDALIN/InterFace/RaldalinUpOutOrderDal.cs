/*
 * Stores outbound order headers and their item rows in the RaldalinUpOutOrder and
 * RaldalinUpOrderItem tables, and reads them back by sync state for listing, retry, counting and
 * cancel checks. Saving first looks for an existing header by shop, order type and order number.
 * If one is found, incoming values are merged over the stored ones; if not, a new row is inserted.
 * Item rows follow in separately executed batches of 50. Every method builds its query through the
 * shared IDataBase, whose parameter collection carries over between calls, which is why ClearParam
 * appears before each new statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using System.Text;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Every member except setCallBackOrderNo is virtual, so a subclass can replace any single read
    /// or write while reusing the rest.
    /// </summary>
    public abstract class RaldalinUpOutOrderDal
    {
        #region 调用将此一请示上传到中间表

        /// <summary>
        /// 调用将此一请示上传到中间表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual bool AddRaldalinUpOutOrder(IDataBase db, RaldalinUpOutOrder order)
        {
            // Parameters left on the shared db by an earlier call would otherwise be sent with
            // this lookup, and a repeated name would clash.
            db.ClearParam();            //清除上次查询参数            
            db.AddInParam("QueryErpOrderNo", order.ErpOrderNo ?? "");
            db.AddInParam("QueryErpOrderType", order.ErpOrderType);
            // The incoming ErpOrderNo is compared with both ErpOrderNo and ThirdOrderNo, so a
            // header is found whichever of the two numbers it was stored under; with several
            // matches only the first returned row is used.
            RaldalinUpOutOrder oslOrder = db.GetEntity<RaldalinUpOutOrder>(string.Format("select Top 1 * from RaldalinUpOutOrder where (ErpOrderNo=@QueryErpOrderNo or ThirdOrderNo=@QueryErpOrderNo) and ShopId={0} and ErpOrderType=@QueryErpOrderType", order.ShopId));
            // The lookup parameters are dropped so that the write below is built from a clean
            // collection.
            db.ClearParam();
            string strSql = string.Empty;
            if (oslOrder != null)
            {
                // The retry counter continues from the stored row and is also written back onto
                // the caller's object, for example stored 2 becomes 3.
                order.SyncCount = oslOrder.SyncCount + 1;

                // IsSync, SyncCount, Id and ShopId are formatted into the text and the rest are
                // parameters; ErpOrderNo, ErpOrderType, ShopOrderNo, the ErpUser columns and
                // BillCreateTime are left unchanged on update.
                strSql = string.Format("UPDATE  [RaldalinUpOutOrder] SET [ErpOrderId]=@ErpOrderId,[BillUpdateTime] = @BillUpdateTime," +
         "[UpdateTime] = GETDATE(),[OriginalInfo] =@OriginalInfo,[IsSync] = {0}" +
         ",[SyncCount] ={1},[Message] = @Message,[ReqParam] =@ReqParam," +
         "[Response] = @Response,[ThirdOrderNo]=@ThirdOrderNo" +
         ",[CallBackOrderNo]=@CallBackOrderNo,[CallBackErpNewOrderNo]=@CallBackErpNewOrderNo,ErpBillOriginalInfo=@ErpBillOriginalInfo,ErpOrderState=@ErpOrderState,DataVersion=@DataVersion WHERE Id={2} and ShopId={3}"
     , order.IsSync, order.SyncCount, oslOrder.Id, oslOrder.ShopId);


                // For most columns below, a blank incoming value falls back to the stored one, so
                // a partial update does not erase what an earlier call saved.
                db.AddInParam("ErpOrderId", order.ErpOrderId.IsNullOrEmpty() ? oslOrder.ErpOrderId : order.ErpOrderId);


                // Blank is normalised to "" because setCallBackOrderNo calls Contains with this
                // value, and string.Contains throws on null; "" then keeps the stored list
                // unchanged.
                order.CallBackOrderNo = order.CallBackOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackOrderNo;
                db.AddInParam("CallBackOrderNo", setCallBackOrderNo(oslOrder.CallBackOrderNo, order.CallBackOrderNo));

                order.CallBackErpNewOrderNo = order.CallBackErpNewOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackErpNewOrderNo;
                db.AddInParam("CallBackErpNewOrderNo", setCallBackOrderNo(oslOrder.CallBackErpNewOrderNo, order.CallBackErpNewOrderNo));


                db.AddInParam("ReqParam", order.ReqParam.IsNullOrWhiteSpace() ? oslOrder.ReqParam : order.ReqParam);


                db.AddInParam("Response", order.Response.IsNullOrWhiteSpace() ? oslOrder.Response : order.Response);


                // The merged payload is written back onto the order so that the DataVersion hash
                // below is computed from the value actually saved.
                order.OriginalInfo = order.OriginalInfo.IsNullOrEmpty() ? (oslOrder.OriginalInfo ?? "") : order.OriginalInfo;
                db.AddInParam("OriginalInfo", order.OriginalInfo);


                db.AddInParam("ThirdOrderNo", order.ThirdOrderNo.IsNullOrWhiteSpace() ? oslOrder.ThirdOrderNo : order.ThirdOrderNo);


                // DateTime.MinValue means the caller left the time unset, so the stored time is
                // kept.
                db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? oslOrder.BillUpdateTime.ToDateTimeStr() : order.BillUpdateTime.ToDateTimeStr());


                db.AddInParam("ErpOrderState", order.ErpOrderState.IsNullOrWhiteSpace() ? oslOrder.ErpOrderState : order.ErpOrderState);
                // Only when IsSync is -1 does a blank message keep the stored one; for every other
                // state the incoming message is written as given.
                if (order.IsSync == -1)
                {
                    db.AddInParam("Message", order.Message.IsNullOrWhiteSpace() ? oslOrder.Message : order.Message);
                }
                else
                {
                    db.AddInParam("Message", order.Message);
                }
                db.AddInParam("ErpBillOriginalInfo", order.ErpBillOriginalInfo.IsNullOrWhiteSpace() ? oslOrder.ErpBillOriginalInfo : order.ErpBillOriginalInfo);

                // DataVersion is the MD5 of the saved payload, so it changes whenever the payload
                // does; it stays at the stored value only when both old and new payloads are
                // empty.
                order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? oslOrder.DataVersion : SignHelper.GetMD5(order.OriginalInfo);
                db.AddInParam("DataVersion", order.DataVersion);
            }
            else
            {
                // A new row starts with SyncCount 1 and empty callback lists; BillCreateTime is
                // formatted as a quoted literal using the default DateTime string conversion.
                strSql = "INSERT INTO [RaldalinUpOutOrder] ([ShopId],[ErpOrderId],[ErpOrderNo],[ErpUserCode],[ErpUserName],[ErpOrderType],[ErpOrderTypeName],[BillCreateTime],[BillUpdateTime],[UpdateTime],[CreateTime],[ShopOrderNo],[ThirdOrderNo],[CallBackOrderNo],[CallBackErpNewOrderNo],[OriginalInfo],[IsSync],[SyncCount],[Message],[ReqParam],[Response],[ErpOrderState],[DataVersion]) VALUES("
                     + string.Format("{0},@ErpOrderId,@ErpOrderNo,@ErpUserCode,@ErpUserName,@ErpOrderType,@ErpOrderTypeName,'{1}',@BillUpdateTime,GETDATE(),GETDATE(),@ShopOrderNo,@ThirdOrderNo,'','',@OriginalInfo,{2},1,@Message,@ReqParam,@Response,@ErpOrderState,@DataVersion)"
                   , order.ShopId, order.BillCreateTime, order.IsSync);

                db.AddInParam("ErpOrderId", order.ErpOrderId ?? "");
                db.AddInParam("ErpOrderType", order.ErpOrderType);
                db.AddInParam("ErpOrderTypeName", order.ErpOrderTypeName ?? "");
                db.AddInParam("ErpOrderNo", order.ErpOrderNo);
                db.AddInParam("ErpUserCode", order.ErpUserCode);
                db.AddInParam("ErpUserName", order.ErpUserName);
                db.AddInParam("ShopOrderNo", order.ShopOrderNo);
                db.AddInParam("OriginalInfo", order.OriginalInfo ?? "");
                // "-" is stored in place of a hash when there is no payload to hash.
                order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? "-" : SignHelper.GetMD5(order.OriginalInfo);
                db.AddInParam("DataVersion", order.DataVersion);
                // A null state is stored as "F", the value GetSuccessList filters on when asked
                // for cancellable rows.
                db.AddInParam("ErpOrderState", order.ErpOrderState ?? "F");
                db.AddInParam("ReqParam", order.ReqParam ?? "");
                db.AddInParam("Response", order.Response ?? "");               

                db.AddInParam("ThirdOrderNo", order.ThirdOrderNo ?? "");
                // An unset bill time is replaced by the local current time in yyyy-MM-dd HH:mm:ss
                // form.
                db.AddInParam("BillUpdateTime", (order.BillUpdateTime == DateTime.MinValue ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : order.BillUpdateTime.ToDateTimeStr()));
                db.AddInParam("Message", order.Message);
            }
            // The result of the single insert or update statement is the method's result.
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Merges newNo into the comma-separated list oldNo and returns the list to store. With
        /// oldNo empty, newNo is returned as is. With newNo "" (the normalised blank),
        /// oldNo.Contains("") is true and oldNo comes back unchanged.
        /// </summary>
        public string setCallBackOrderNo(string oldNo, string newNo)
        {
            if (oldNo.IsNullOrEmpty())
            {
                return newNo;
            }
            // Contains is a plain substring test on the whole list: oldNo "A1,B2" with newNo "B2"
            // returns "A1,B2".
            if (oldNo.Contains(newNo))
            {
                return oldNo;
            }
            List<string> list = new List<string>();
            foreach (var item in oldNo.Split(','))
            {
                // Old entries already present in newNo are dropped so they are not listed twice
                // once newNo is appended: oldNo "A1,B2" with newNo "B2,C3" gives "A1,B2,C3".
                if (!newNo.Contains(item))
                {
                    list.Add(item);
                }
            }
            // When every old entry is dropped, the result starts with a comma: oldNo "B2" with
            // newNo "B2,C3" gives ",B2,C3". GetSuccessList trims that comma before display.
            return string.Join(",", list) + "," + newNo;

        }

        #endregion

        #region 调用将此单据的单身记录上传到中间表

        /// <summary>
        /// 调用将此单据的单身记录上传到中间表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="order"></param>
        /// <param name="raldalinUpOrderItem"></param>
        /// <returns></returns>
        public virtual bool AddRaldalinUpOutOrder(IDataBase db, RaldalinUpOutOrder order, List<RaldalinUpOrderItem> raldalinUpOrderItem)
        {
            // Same header lookup as the single-argument overload.
            db.ClearParam();  //清除上次查询参数
            db.AddInParam("QueryErpOrderNo", order.ErpOrderNo ?? "");
            db.AddInParam("QueryErpOrderType", order.ErpOrderType);
            RaldalinUpOutOrder oslOrder = db.GetEntity<RaldalinUpOutOrder>(string.Format("select Top 1 * from RaldalinUpOutOrder where (ErpOrderNo=@QueryErpOrderNo or ThirdOrderNo=@QueryErpOrderNo) and ShopId={0} and ErpOrderType=@QueryErpOrderType", order.ShopId));
            RaldalinUpOrderItem oslOrderItem = null;
            // The first item's keys decide whether any item rows already exist for this order.
            // That single answer makes the whole list either inserts or updates. The lookup
            // parameters are added on top of the header ones without clearing.
            if (raldalinUpOrderItem != null && raldalinUpOrderItem.Count > 0)
            {
                db.AddInParam("ItemErpOrderId", raldalinUpOrderItem[0].ErpOrderId);
                db.AddInParam("ItemErpOrderNo", raldalinUpOrderItem[0].ErpOrderNo);
                db.AddInParam("ItemErpOrderType", raldalinUpOrderItem[0].ErpOrderType);
                oslOrderItem = db.GetEntity<RaldalinUpOrderItem>(string.Format("select Top 1 * from  RaldalinUpOrderItem where ShopId={0} and ErpOrderId=@ItemErpOrderId and ErpOrderNo=@ItemErpOrderNo and ErpOrderType=@ItemErpOrderType", order.ShopId));
            }

            try
            {
                // Both lookups' parameters are removed before the write is built.
                db.ClearParam();
                StringBuilder strSql = new StringBuilder();
                if (oslOrder != null)
                {
                    order.SyncCount = oslOrder.SyncCount + 1;

                    // Unlike the single-argument overload, this update does not touch ErpOrderId.
                    // The remaining merge rules below are the same.
                    strSql.Append(string.Format("UPDATE  [RaldalinUpOutOrder] SET [BillUpdateTime] = @BillUpdateTime," +
             "[UpdateTime] = GETDATE(),[OriginalInfo] =@OriginalInfo,[IsSync] = {0}" +
             ",[SyncCount] ={1},[Message] = @Message,[ReqParam] =@ReqParam," +
             "[Response] = @Response,[ThirdOrderNo]=@ThirdOrderNo" +
             ",[CallBackOrderNo]=@CallBackOrderNo,[CallBackErpNewOrderNo]=@CallBackErpNewOrderNo,ErpBillOriginalInfo=@ErpBillOriginalInfo,ErpOrderState=@ErpOrderState,DataVersion=@DataVersion WHERE Id={2} and ShopId={3};"
         , order.IsSync, order.SyncCount, oslOrder.Id, oslOrder.ShopId));

                    // Blank callback numbers are normalised to "" so setCallBackOrderNo never
                    // receives null.
                    order.CallBackOrderNo = order.CallBackOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackOrderNo;
                    db.AddInParam("CallBackOrderNo", setCallBackOrderNo(oslOrder.CallBackOrderNo, order.CallBackOrderNo));

                    order.CallBackErpNewOrderNo = order.CallBackErpNewOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackErpNewOrderNo;
                    db.AddInParam("CallBackErpNewOrderNo", setCallBackOrderNo(oslOrder.CallBackErpNewOrderNo, order.CallBackErpNewOrderNo));

                    db.AddInParam("ReqParam", order.ReqParam.IsNullOrWhiteSpace() ? oslOrder.ReqParam : order.ReqParam);


                    db.AddInParam("Response", order.Response.IsNullOrWhiteSpace() ? oslOrder.Response : order.Response);


                    // Merged payload kept on the order for the hash at the end of this branch.
                    order.OriginalInfo = order.OriginalInfo.IsNullOrEmpty() ? (oslOrder.OriginalInfo ?? "") : order.OriginalInfo;
                    db.AddInParam("OriginalInfo", order.OriginalInfo);


                    db.AddInParam("ThirdOrderNo", order.ThirdOrderNo.IsNullOrWhiteSpace() ? oslOrder.ThirdOrderNo : order.ThirdOrderNo);


                    db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? oslOrder.BillUpdateTime.ToDateTimeStr() : order.BillUpdateTime.ToDateTimeStr());


                    db.AddInParam("ErpOrderState", order.ErpOrderState.IsNullOrWhiteSpace() ? oslOrder.ErpOrderState : order.ErpOrderState);
                    // As in the other overload, only the -1 state preserves a stored message over
                    // a blank one.
                    if (order.IsSync == -1)
                    {
                        db.AddInParam("Message", order.Message.IsNullOrWhiteSpace() ? oslOrder.Message : order.Message);
                    }
                    else
                    {
                        db.AddInParam("Message", order.Message);
                    }
                    db.AddInParam("ErpBillOriginalInfo", order.ErpBillOriginalInfo.IsNullOrWhiteSpace() ? oslOrder.ErpBillOriginalInfo : order.ErpBillOriginalInfo);

                    order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? oslOrder.DataVersion : SignHelper.GetMD5(order.OriginalInfo);
                    db.AddInParam("DataVersion", order.DataVersion);
                }
                else
                {
                    // Insert values and defaults match the single-argument overload: SyncCount 1,
                    // empty callback lists, "-" hash when there is no payload and "F" state when
                    // none is given.
                    strSql.Append("INSERT INTO [RaldalinUpOutOrder] ([ShopId],[ErpOrderId],[ErpOrderNo],[ErpUserCode],[ErpUserName],[ErpOrderType],[ErpOrderTypeName],"
                    + "[BillCreateTime],[BillUpdateTime],[UpdateTime],[CreateTime],[ShopOrderNo],[ThirdOrderNo],[CallBackOrderNo],"
                    + "[CallBackErpNewOrderNo],[OriginalInfo],[IsSync],[SyncCount],[Message],[ReqParam],[Response],[ErpOrderState],[DataVersion]) VALUES("
                        + string.Format("{0},@ErpOrderId,@ErpOrderNo,@ErpUserCode,@ErpUserName,@ErpOrderType,@ErpOrderTypeName,'{1}',@BillUpdateTime,GETDATE(),GETDATE(),@ShopOrderNo,@ThirdOrderNo,'','',@OriginalInfo,{2},1,@Message,@ReqParam,@Response,@ErpOrderState,@DataVersion);"
                      , order.ShopId, order.BillCreateTime, order.IsSync));

                    db.AddInParam("ErpOrderId", order.ErpOrderId ?? "");
                    db.AddInParam("ErpOrderType", order.ErpOrderType);
                    db.AddInParam("ErpOrderTypeName", order.ErpOrderTypeName ?? "");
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

                    db.AddInParam("ThirdOrderNo", order.ThirdOrderNo ?? "");
                    db.AddInParam("BillUpdateTime", (order.BillUpdateTime == DateTime.MinValue ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : order.BillUpdateTime.ToDateTimeStr()));
                    db.AddInParam("Message", order.Message);
                }

                // The header is executed on its own before any items; if it fails, no item rows
                // are written and false is returned.
                if (!db.ExecSQL(strSql.ToString()))
                    return false;

                // Builder and parameters are reset so the item batches start empty.
                strSql = new StringBuilder();
                db.ClearParam();
                if (raldalinUpOrderItem != null && raldalinUpOrderItem.Count > 0)
                {
                    // Items are sent 50 at a time. For example, 120 items give pages of 50, 50 and
                    // 20, and page 4 is empty and ends the loop.
                    int pageIndex = 1;
                    int pageSize = 50;
                    while (true)//一次执行50条上传中间表语句
                    {
                        var pageData = raldalinUpOrderItem.Skip(((pageIndex - 1) * pageSize)).Take(pageSize);

                        List<RaldalinUpOrderItem> list = pageData == null ? null : pageData.ToList();
                        if (list == null || !list.Any())
                        {
                            break;
                        }
                        // Each batch is written the same way, insert or update, as decided by the
                        // item lookup made before any writes.
                        AddOrUpdateOrderItem(db, list, oslOrderItem == null, strSql);
                        // Each batch is a separate ExecSQL. A failure returns false after earlier
                        // batches have already run, and this method issues no rollback.
                        if (!db.ExecSQL(strSql.ToString()))
                            return false;
                        // Clearing is required because AddOrUpdateOrderItem numbers its parameters
                        // from 0 on every call, so the next batch reuses the same names.
                        db.ClearParam(); strSql = new StringBuilder();
                        pageIndex++;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        public virtual void AddOrUpdateOrderItem(IDataBase db, List<RaldalinUpOrderItem> raldalinUpOrderItem, bool isAdd, StringBuilder strSql)
        {
            int seq = 0;
            if (isAdd)
            {
                foreach (RaldalinUpOrderItem item in raldalinUpOrderItem)
                {
                    // Every placeholder from {1} to {24} receives the same seq; only ShopId is
                    // formatted in as a literal.
                    strSql.Append("INSERT INTO [RaldalinUpOrderItem]([ShopId],[ErpOrderId],[ErpOrderNo],[ErpOrderType],"
    + "[ErpDetailId],[AtypeId],[KtypeId],[CargoId],[PtypeId],[Qty],[SaleQty],[BackQty],"
    + "[Unit],[SaleUnit],[UnitRate],[ProductType],[BatchNumber],[ManufactureDate],[ValidityDate],[SerialNo],"
    + "[OriginalInfo],[AddTime],[UpdateTime],[ErpColorId],[ErpSizeId]) VALUES "
        + string.Format("({0},@ErpOrderId_{1},@ErpOrderNo_{2},@ErpOrderType_{3},@ErpDetailId_{4},@AtypeId_{5},@KtypeId_{6},@CargoId_{7},@PtypeId_{8},@Qty_{9},@SaleQty_{10},@BackQty_{11},@Unit_{12},@SaleUnit_{13},@UnitRate_{14},@ProductType_{15},@BatchNumber_{16},@ManufactureDate_{17},@ValidityDate_{18},@SerialNo_{19},@OriginalInfo_{20},@AddTime_{21},@UpdateTime_{22},@ErpColorId_{23},@ErpSizeId_{24});",
                        item.ShopId, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq, seq)
        );

                    db.AddInParam(string.Format("ErpOrderId_{0}", seq), item.ErpOrderId);
                    db.AddInParam(string.Format("ErpOrderNo_{0}", seq), item.ErpOrderNo);
                    db.AddInParam(string.Format("ErpOrderType_{0}", seq), item.ErpOrderType);
                    db.AddInParam(string.Format("ErpDetailId_{0}", seq), item.ErpDetailId);
                    db.AddInParam(string.Format("AtypeId_{0}", seq), item.AtypeId);
                    db.AddInParam(string.Format("KtypeId_{0}", seq), item.KtypeId);
                    db.AddInParam(string.Format("CargoId_{0}", seq), item.CargoId);
                    db.AddInParam(string.Format("PtypeId_{0}", seq), item.PtypeId);
                    db.AddInParam(string.Format("Qty_{0}", seq), item.Qty);
                    db.AddInParam(string.Format("SaleQty_{0}", seq), item.SaleQty);
                    db.AddInParam(string.Format("BackQty_{0}", seq), item.BackQty);
                    db.AddInParam(string.Format("Unit_{0}", seq), item.Unit);
                    db.AddInParam(string.Format("SaleUnit_{0}", seq), item.SaleUnit);
                    db.AddInParam(string.Format("UnitRate_{0}", seq), item.UnitRate);
                    db.AddInParam(string.Format("ProductType_{0}", seq), item.ProductType);
                    db.AddInParam(string.Format("BatchNumber_{0}", seq), item.BatchNumber);
                    db.AddInParam(string.Format("ManufactureDate_{0}", seq), item.ManufactureDate);
                    db.AddInParam(string.Format("ValidityDate_{0}", seq), item.ValidityDate);
                    db.AddInParam(string.Format("SerialNo_{0}", seq), item.SerialNo);
                    db.AddInParam(string.Format("OriginalInfo_{0}", seq), item.OriginalInfo);
                    db.AddInParam(string.Format("AddTime_{0}", seq), item.AddTime);
                    db.AddInParam(string.Format("UpdateTime_{0}", seq), item.UpdateTime);
                    db.AddInParam(string.Format("ErpColorId_{0}", seq), (item.ErpColorId ?? ""));
                    db.AddInParam(string.Format("ErpSizeId_{0}", seq), (item.ErpSizeId ?? ""));

                    seq++;
                }
            }
            else
            {
                // In update mode only BackQty is increased by the item's value and UpdateTime is
                // set. Rows are matched by each item's own Id and ShopId, and all other item
                // fields are ignored.
                foreach (RaldalinUpOrderItem item in raldalinUpOrderItem)
                {
                    strSql.Append(string.Format("update [RaldalinUpOrderItem] set BackQty=BackQty+@BackQty_{0},UpdateTime=@UpdateTime_{1} where ShopId={2} and Id={3};", seq, seq, item.ShopId, item.Id));

                    db.AddInParam(string.Format("BackQty_{0}", seq), item.BackQty);
                    db.AddInParam(string.Format("UpdateTime_{0}", seq), item.UpdateTime);

                    seq++;
                }
            }
        }


        #region 获取上传成功列表(回写成功还是失败)

        /// <summary>
        /// 获取上传成功列表(回写成功还是失败)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinUpOutOrder>> GetSuccessList(IDataBase db, QueryPageParam pageParam)
        {

            // A result with zero counts and no data is returned when nothing matches.
            PageResult<List<RaldalinUpOutOrder>> resultPage = new PageResult<List<RaldalinUpOutOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string orderNo = pageParam.keyword;
            db.AddInParam("shopId", pageParam.shopId);
            // AddSelect, AddFilter, AddInWhere, PageSize and SortColumnNames accumulate on db and
            // together form the paged query that GetResultToTable runs. IsSync >= 0 is the success
            // side; GetFailList uses < 0.
            db.AddSelect("RaldalinUpOutOrder p ", "p.ID");
            db.AddFilter("p.IsSync>=0");
            db.ColumnNames = " p.*";
            if (!orderNo.IsNullOrWhiteSpace())
            {
                db.AddInParam("orderNo", orderNo);
                db.AddFilter("p.ErpOrderNo like '%'+@orderno+'%'");
            }

            string bgeinTime = null;
            // The dictionary key is spelled "bgeinTime" and must match the caller's key exactly; a
            // missing key leaves the value null and the filter is skipped. dicWhere itself must
            // not be null.
            pageParam.dicWhere.TryGetValue("bgeinTime", out bgeinTime);
            if (!string.IsNullOrEmpty(bgeinTime))
            {

                db.AddInParam("UpdateTime", bgeinTime);
                db.AddFilter("p.UpdateTime >=@UpdateTime");
            }

            string isCancel = null;
            pageParam.dicWhere.TryGetValue("isCancel", out isCancel);
            if (!string.IsNullOrEmpty(isCancel))
            {
                db.AddInParam("isCancel", isCancel);
                // The isCancel value is an upper bound on IsSync and is combined with the "F"
                // state.
                db.AddFilter("p.ErpOrderState='F' and  p.IsSync<@isCancel");
            }
            db.AddInWhere("p.shopId", pageParam.shopId.ToString());
            db.PageSize = pageParam.pageSize;
            db.SortColumnNames = "p.updateTime desc";
            int rows = 0, pageCount = 0;
            // GetResultToTable fills in the total row count and page count for the requested page.
            DataTable dt = db.GetResultToTable(pageParam.pageIndex, out rows, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                return resultPage;
            }
            resultPage.rowCount = rows;
            resultPage.pageCount = pageCount;
            List<RaldalinUpOutOrder> list = dt.ToEntitiyList<RaldalinUpOutOrder>();
            foreach (var item in list)
            {
                // Callback numbers are prefixed to the message for display only; nothing is
                // written back. For example, ",B2,C3" and "ok" become "B2,C3 ok".
                if (!item.CallBackErpNewOrderNo.IsNullOrWhiteSpace())
                {
                    item.Message = item.CallBackErpNewOrderNo?.Trim(',') + " " + item.Message;
                }
            }
            resultPage.data = list;

            return resultPage;
        }

        #endregion

        /// <summary>
        /// 静默上传参数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpBillCode"></param>
        /// <param name="erpOrderCode"></param>
        /// <returns></returns>
        public virtual List<RaldalinUpOutOrder> GetSuccessList(IDataBase db, List<string> erpBillCode, List<string> erpOrderCode = null)
        {
            // Without bill codes, every row with IsSync >= 0 is returned, across all shops.
            string strSql = "select * from RaldalinUpOutOrder where IsSync>=0";

            if (erpBillCode != null && erpBillCode.Count > 0)
            {
                // erpOrderCode values are added to the same ErpOrderNo list, and only when
                // erpBillCode is non-empty.
                strSql += " and ErpOrderNo in (" + erpBillCode.ToJoinSqlString() + (erpOrderCode != null && erpOrderCode.Count > 0 ? "," + erpOrderCode.ToJoinSqlString() : "") + ")";
            }

            return db.GetEntityList<RaldalinUpOutOrder>(strSql);
        }

        /// <summary>
        /// 获取上传失败列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinUpOutOrder>> GetFailList(IDataBase db, QueryPageParam pageParam)
        {
            // Mirrors the paged success list with IsSync < 0. There are no time or cancel filters
            // and no callback prefix.
            PageResult<List<RaldalinUpOutOrder>> resultPage = new PageResult<List<RaldalinUpOutOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string orderNo = pageParam.keyword;
            db.AddInParam("shopId", pageParam.shopId);
            db.AddSelect("RaldalinUpOutOrder p ", "p.ID");
            db.AddFilter("p.IsSync<0");
            db.ColumnNames = " p.*";
            if (!orderNo.IsNullOrWhiteSpace())
            {
                db.AddInParam("orderNo", orderNo);
                db.AddFilter("p.ErpOrderNo like '%'+@orderno+'%'");
            }
            //增加筛选条件
            db.AddInWhere("p.shopId", pageParam.shopId.ToString());
            db.PageSize = pageParam.pageSize;
            db.SortColumnNames = "p.updateTime desc";
            int rows = 0, pageCount = 0;
            DataTable dt = db.GetResultToTable(pageParam.pageIndex, out rows, out pageCount);
            resultPage.rowCount = rows;
            resultPage.pageCount = pageCount;
            List<RaldalinUpOutOrder> list = dt.ToEntitiyList<RaldalinUpOutOrder>();
            resultPage.data = list;

            return resultPage;
        }

        /// <summary>
        /// 单据重新上传
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderNo"></param>
        /// <param name="isAll"></param>
        /// <returns></returns>
        public virtual bool ReloadOutOrder(IDataBase db, int shopId, string orderNo, int isAll = 0)
        {
            // With isAll 0, only failed rows (IsSync < 0) get SyncCount reset to 0. With any other
            // value, every matching row of the shop also gets IsSync -1, so it moves to the fail
            // list.
            string strSql = "update RaldalinUpOutOrder set SyncCount=0" + (isAll == 0 ? "" : ",IsSync=-1") + " where ShopId=@ShopId";

            if (isAll == 0)
            {
                strSql += " and IsSync<0";
            }
            db.AddInParam("ShopId", shopId);
            // Without an order number, the reset applies to all qualifying rows of the shop.
            if (!orderNo.IsNullOrWhiteSpace())
            {
                db.AddInParam("ErpOrderNo", orderNo);
                strSql += " and ErpOrderNo=@ErpOrderNo";
            }
            return db.ExecSQL(strSql);
        }

        public virtual DataTable GetOverviewInfo(IDataBase db, int shopId)
        {
            // Returns one row per distinct IsSync value with its row count. The alias SyncCount is
            // that count, not the table's SyncCount column.
            string strSql = " select IsSync,Count(IsSync) SyncCount from RaldalinUpOutOrder where ShopId=@ShopId group by IsSync";

            db.AddInParam("ShopId", shopId);
            return db.GetDataTable(strSql);
        }

        /// <summary>
        /// 获取网展取消的单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bgeinTime"></param>
        /// <param name="erpBillCode"></param>
        /// <param name="upOrderType"></param>
        /// <returns></returns>
        public virtual List<RaldalinUpOutOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "", string upOrderType = "")
        {
            List<RaldalinUpOutOrder> list = new List<RaldalinUpOutOrder>();
            db.AddInParam("shopId", shopId);
            // The start time is cut to midnight of its date, so any time of day on that date gives
            // the same cutoff.
            db.AddInParam("bgeinTime", bgeinTime.ToString("yyyy-MM-dd") + " 00:00:00");
            // Optional filters are passed to the procedure only when non-empty. Otherwise the
            // parameter is not sent at all.
            if (!erpBillCode.IsNullOrEmpty()) { db.AddInParam("erpBillCode", erpBillCode); }
            if (!upOrderType.IsNullOrEmpty()) { db.AddInParam("upOrderType", upOrderType); }
            db.AddInParam("orderType", 2);//出库单
            DataTable dt = db.GetDataTableByProc("RALDALIN_Upload_CanceOrder");
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }
            list = dt.ToEntitiyList<RaldalinUpOutOrder>();
            return list;
        }

        /// <summary>
        /// The new count is the passed object's CancelCount plus one, for example 2 becomes 3. The
        /// stored value is not read, and the object itself is not updated.
        /// </summary>
        public virtual bool UpdateCancelCount(IDataBase db, RaldalinUpOutOrder order)
        {
            db.ClearParam();
            string strSql = string.Format("UPDATE  [RaldalinUpOutOrder] SET [CancelCount]={0} WHERE Id={1} and ShopId='{2}'", order.CancelCount + 1, order.Id, order.ShopId);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 查询上传成功列表
        /// </summary>
        /// <param name="db"></param>        
        /// <param name="shopId"></param>
        /// <param name="paramUps"></param>
        /// <returns></returns>
        public virtual List<RaldalinUpOutOrder> GetSuccessList(IDataBase db, int shopId, List<ParamUpIsUpdate> paramUps)
        {
            string strSql = "select * from RaldalinUpOutOrder where ShopId=@ShopId and IsSync>=0";
            db.AddInParam("ShopId", shopId);
            // Each column is checked against its own table-valued list. A row therefore matches
            // when its number, third number and type each appear somewhere in paramUps, not
            // necessarily in the same entry. For example, entries (A, T1) and (B, T2) also match a
            // row with A and T2.
            RaldalinTableParamHelper.addRaldalinParamTable(db, paramUps.Select(p => p.erpBillNo).Distinct().ToList(), "ecId", "RaldalinTableParam_ErpOrderNo");
            strSql += " and ErpOrderNo in (select ecId from @RaldalinTableParam_ErpOrderNo)";

            RaldalinTableParamHelper.addRaldalinParamTable(db, paramUps.Select(p => p.thirdOrderNo).Distinct().ToList(), "ecId", "RaldalinTableParam_ThirdOrderNo");
            strSql += " and ThirdOrderNo in (select ecId from @RaldalinTableParam_ThirdOrderNo)";

            // Type codes are converted to EnumUpOrderType and then to their integer text before
            // matching ErpOrderType.
            RaldalinTableParamHelper.addRaldalinParamTable(db, paramUps.Select(p => ((int)p.orderTypeCode.ToEnum<EnumUpOrderType>()).ToString()).Distinct().ToList(), "ecId", "RaldalinTableParam_ErpOrderType");
            strSql += " and ErpOrderType in (select ecId from @RaldalinTableParam_ErpOrderType)";

            DataTable dt = db.GetDataTable(strSql);
            List<RaldalinUpOutOrder> list = new List<RaldalinUpOutOrder>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }

            list = dt.ToList<RaldalinUpOutOrder>(false);

            return list;

        }

        /// <summary>
        /// Parameters are added without clearing, so the db must not already hold these names. The
        /// number matches ErpOrderNo exactly or as a substring of the CallBackErpNewOrderNo list.
        /// </summary>
        public virtual RaldalinUpOutOrder GetRaldalinUpOutOrder(IDataBase db, int shopId, string erpOrderNo, string erpOrderType)
        {
            db.AddInParam("ShopId", shopId);
            db.AddInParam("ErpOrderNo", erpOrderNo ?? "");
            db.AddInParam("ErpOrderType", erpOrderType ?? "");
            return db.GetEntity<RaldalinUpOutOrder>(string.Format("select Top 1 * from RaldalinUpOutOrder where ShopId=@ShopId and (ErpOrderNo=@ErpOrderNo or CallBackErpNewOrderNo like '%'+@ErpOrderNo+'%') and ShopId={0} and ErpOrderType=@ErpOrderType", shopId));
        }

        /// <summary>
        /// 单号组合查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="ERPBillNo"></param>
        /// <param name="ErpOrderType"></param>
        /// <param name="IsSync"></param>
        /// <returns></returns>
        public virtual DataSet GetUpOrderDataSet(IDataBase db, int shopId, string ERPBillNo, int ErpOrderType, int IsSync)
        {
            string ERPBillNo1 = ERPBillNo;
            // Numbers containing "EC" and an underscore are also tried by the part after the first
            // underscore.
            if (ERPBillNo.Contains("EC") && ERPBillNo.Contains("_"))
            {
                // Only the segment after the first underscore is used, so "EC_123_4" yields "123".
                ERPBillNo1 = ERPBillNo.Split('_')[1];
            }
            db.AddInParam("ShopId", shopId);
            db.AddInParam("ERPBillNo", ERPBillNo);
            db.AddInParam("ERPBillNo1", ERPBillNo1);
            // Returns two result sets, the outbound table first and then RaldalinUpInOrder, each
            // with the IsSync of rows at or above the given state.
            return db.GetDataSet($"select IsSync from RaldalinUpOutOrder where ShopId=@ShopId and ErpOrderType={ErpOrderType} and (ErpOrderNo = @ERPBillNo or ErpOrderNo = @ERPBillNo1) and IsSync>={IsSync};select IsSync from RaldalinUpInOrder where ShopId=@ShopId and ErpOrderType={ErpOrderType} and  (ErpOrderNo = @ERPBillNo or ErpOrderNo = @ERPBillNo1) and IsSync>={IsSync}");
        }
    }
}
