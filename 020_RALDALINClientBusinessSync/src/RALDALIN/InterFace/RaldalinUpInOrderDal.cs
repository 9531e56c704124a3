/*
 * Saves inbound-order headers and their line items to the RaldalinUpInOrder and
 * RaldalinUpOrderItem tables through an IDataBase object, and reads them back for paged lists,
 * status counts, cancel lists and lookups. Each save first looks up an existing row by shop, order
 * type and order number. It then builds either an UPDATE that keeps stored values wherever the
 * incoming field is blank, or an INSERT that fills defaults, and binds most values as named
 * parameters on the shared db object. Those parameters build up on db, so saves clear them before
 * building SQL and again between statement batches. The overload that takes items writes the
 * header first, then sends items in pages of 50, each page as one multi-statement batch. Callback
 * order numbers are kept as comma-separated lists that setCallBackOrderNo merges.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIParam;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 接口文件存储
    /// </summary>
    public abstract class RaldalinUpInOrderDal
    {
        #region 入库单
        /// <summary>
        /// 存储入库单数据
        /// </summary>
        /// <param name="db">数据库操作对象</param>
        /// <param name="order">单据对象</param>
        /// <returns></returns>
        public virtual bool AddRaldalinUpInOrder(IDataBase db, RaldalinUpInOrder order)
        {
            //先清理上次的参数
            db.ClearParam();
            // The incoming ErpOrderNo is matched against both the ErpOrderNo and ThirdOrderNo
            // columns, so a row first stored under its third-party number is still found and
            // updated rather than inserted again. Values are placed into the text through
            // EscapeSql, which doubles single quotes.
            var m = db.GetEntity<RaldalinUpInOrder>(string.Format("select Top 1 * from RaldalinUpInOrder where (ErpOrderNo='{0}' or ThirdOrderNo='{1}') and ShopId={2} and ErpOrderType='{3}'",
                    EscapeSql(order.ErpOrderNo), EscapeSql(order.ErpOrderNo), order.ShopId, EscapeSql(order.ErpOrderType)));
            var strSql = string.Empty;
            //存在单据，更新单据
            if (m != null)
            {
                // The sync counter grows by one from the stored value on every save of an existing
                // row; new rows start at the literal 1 in the INSERT below.
                order.SyncCount = m.SyncCount + 1;
                // Only IsSync, SyncCount, Id and ShopId are formatted into the text; every @name
                // is bound by one of the AddInParam calls in this branch.
                strSql = string.Format("UPDATE  [RaldalinUpInOrder] SET [ErpOrderId]=@ErpOrderId,[BillUpdateTime] = @BillUpdateTime,[UpdateTime] = GETDATE(),[OriginalInfo] =@OriginalInfo,[IsSync] = {0},[SyncCount] ={1},[Message] = @Message,[ReqParam] =@ReqParam,[Response] = @Response,[ThirdOrderNo]=@ThirdOrderNo,[CallBackOrderNo]=@CallBackOrderNo,[CallBackErpNewOrderNo]=@CallBackErpNewOrderNo,ErpBillOriginalInfo=@ErpBillOriginalInfo,ErpOrderState=@ErpOrderState,DataVersion=@DataVersion WHERE Id={2} and ShopId={3}",
                    order.IsSync, order.SyncCount,
                    m.Id, m.ShopId);
                //单据编码变动
                db.AddInParam("ErpOrderId", order.ErpOrderId.IsNullOrEmpty() ? m.ErpOrderId : order.ErpOrderId);
                //入库单3种单号，有单号更新为最新，无单号不更新
                order.CallBackOrderNo = order.CallBackOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackOrderNo;
                // The blank number was first normalised to "" because setCallBackOrderNo calls
                // Contains on it. Contains("") is true, so an empty new number keeps the stored
                // list: old "A1,A2" with new "" stays "A1,A2".
                db.AddInParam("CallBackOrderNo", setCallBackOrderNo(m.CallBackOrderNo, order.CallBackOrderNo));
                order.CallBackErpNewOrderNo = order.CallBackErpNewOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackErpNewOrderNo;
                // The same merge is applied to the second callback number column, with the same
                // blank-to-empty step before it.
                db.AddInParam("CallBackErpNewOrderNo", setCallBackOrderNo(m.CallBackErpNewOrderNo, order.CallBackErpNewOrderNo));
                // A blank incoming value keeps the stored text, and a null stored value becomes
                // "", so a re-save with no request data does not erase what was logged earlier.
                db.AddInParam("ReqParam", order.ReqParam.IsNullOrWhiteSpace() ? m.ReqParam ?? "" : order.ReqParam);
                db.AddInParam("Response", order.Response.IsNullOrWhiteSpace() ? m.Response ?? "" : order.Response);
                db.AddInParam("OriginalInfo", order.OriginalInfo.IsNullOrWhiteSpace() ? m.OriginalInfo ?? "" : order.OriginalInfo);
                // Unlike the neighbouring fields there is no ?? fallback here, so the stored value
                // is bound as it is when the incoming number is blank.
                db.AddInParam("ThirdOrderNo", order.ThirdOrderNo.IsNullOrWhiteSpace() ? m.ThirdOrderNo : order.ThirdOrderNo);
                //明细对账时，原始的value作为修改时间，不是最新时间。时间不一致
                db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? m.BillUpdateTime.ToDateTimeStr(DateTime.Now) : order.BillUpdateTime.ToDateTimeStr(DateTime.Now));
                // The ERP state is overwritten only by a non-blank incoming value; otherwise the
                // stored state, or "", is kept.
                db.AddInParam("ErpOrderState", order.ErpOrderState.IsNullOrWhiteSpace() ? m.ErpOrderState ?? "" : order.ErpOrderState);
                //取消状态如果之前是成功的传回之前的message,这样才不会在MES界面变成其他的状态（变成了成功但是没写到，等)
                if (order.IsSync == -1)
                {
                    // For IsSync -1 a blank incoming message keeps the stored message instead of
                    // clearing it.
                    db.AddInParam("Message", order.Message.IsNullOrWhiteSpace() ? m.Message : order.Message);
                }
                else
                {
                    // For any other IsSync value the incoming message is written as is, even when
                    // it is empty or null.
                    db.AddInParam("Message", order.Message);
                }
                // The raw ERP bill text follows the same keep-if-blank rule as the other text
                // columns.
                db.AddInParam("ErpBillOriginalInfo", order.ErpBillOriginalInfo.IsNullOrWhiteSpace() ? m.ErpBillOriginalInfo ?? "" : order.ErpBillOriginalInfo);
                //计算版本
                order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? m.DataVersion : SignHelper.GetMD5(order.OriginalInfo);
                db.AddInParam("DataVersion", order.DataVersion);
            }
            else
            {
                #region 单据新增的时候，如何单号为空，默认赋值空， 1.创建时间加上2.赋值空属性
                // ShopId, ErpOrderId, ErpOrderType, ErpOrderTypeName, BillCreateTime and IsSync go
                // into the text; ErpOrderId and the type fields pass through EscapeSql. CreateTime
                // and UpdateTime both come from the server clock through GETDATE().
                strSql = string.Format(@"INSERT INTO [RaldalinUpInOrder] ([ShopId],[ErpOrderId],[ErpOrderNo],[ErpUserCode],[ErpUserName],[ErpOrderType],[ErpOrderTypeName],[BillCreateTime],[BillUpdateTime],[UpdateTime],[CreateTime],[ShopOrderNo],[ThirdOrderNo],[CallBackOrderNo],[CallBackErpNewOrderNo],[OriginalInfo],[IsSync],[SyncCount],[Message],[ReqParam],[Response],[ErpOrderState],[DataVersion]) 
                                                    VALUES({0},'{1}',@ErpOrderNo,@ErpUserCode,@ErpUserName,'{2}','{3}','{4}',@BillUpdateTime,GETDATE(),GETDATE(),@ShopOrderNo,@ThirdOrderNo,@CallBackOrderNo,@CallBackErpNewOrderNo,@OriginalInfo,{5},1,@Message,@ReqParam,@Response,@ErpOrderState,@DataVersion)",
                                    order.ShopId, EscapeSql(order.ErpOrderId), EscapeSql(order.ErpOrderType), EscapeSql(order.ErpOrderTypeName), order.BillCreateTime, order.IsSync);
                db.AddInParam("ErpOrderNo", order.ErpOrderNo);
                db.AddInParam("ErpUserCode", order.ErpUserCode);
                db.AddInParam("ErpUserName", order.ErpUserName);
                db.AddInParam("ShopOrderNo", order.ShopOrderNo);
                db.AddInParam("OriginalInfo", order.OriginalInfo ?? "");
                // A new row with no payload gets "-" as its version. A later update that also has
                // no payload keeps that "-" through the carry-over rule in the update branch.
                order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? "-" : SignHelper.GetMD5(order.OriginalInfo);
                db.AddInParam("DataVersion", order.DataVersion);
                // A null ERP state is stored as "F" on insert.
                db.AddInParam("ErpOrderState", order.ErpOrderState ?? "F");
                db.AddInParam("ReqParam", order.ReqParam ?? "");
                db.AddInParam("Response", order.Response ?? "");
                //入库单三种单号
                db.AddInParam("ThirdOrderNo", order.ThirdOrderNo.IsNullOrEmpty() ? "" : order.ThirdOrderNo);
                db.AddInParam("CallBackOrderNo", order.CallBackOrderNo.IsNullOrEmpty() ? "" : order.CallBackOrderNo);
                db.AddInParam("CallBackErpNewOrderNo", order.CallBackErpNewOrderNo.IsNullOrEmpty() ? "" : order.CallBackErpNewOrderNo);
                // With no bill update time, the current local time is stored, formatted as
                // yyyy-MM-dd HH:mm:ss.
                db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : order.BillUpdateTime.ToDateTimeStr(DateTime.Now));
                db.AddInParam("Message", order.Message);
                #endregion
            }
            // The INSERT or UPDATE runs as one statement with the parameters collected above, and
            // its result is returned.
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 设置单号
        /// </summary>
        /// <param name="oldNo"></param>
        /// <param name="newNo"></param>
        /// <returns></returns>
        public string setCallBackErpNewOrderNo(string oldNo, string newNo)
        {
            // An empty stored list simply takes the new number, whatever it is.
            if (oldNo.IsNullOrEmpty())
            {
                return newNo;
            }
            else if (oldNo.Contains(newNo))
            {
                // If the whole new value already appears in the stored list as a substring, the
                // list is returned unchanged.
                return oldNo;
            }
            // Otherwise stored entries found inside the new value are dropped and the new value is
            // appended. Old "A1,A2" with new "A2,A3" keeps "A1" and yields "A1,A2,A3".
            var getNos = new List<string>();
            foreach (var item in oldNo.Split(','))
            {
                if (!newNo.Contains(item))  //隐藏异常，下放去除新的单号
                {
                    getNos.Add(item);
                }
            }
            // Matching is by substring, so old "A1" with new "A10" drops A1 and gives ",A10". The
            // leading comma appears whenever no old entry survives.
            return String.Join(",", getNos) + "," + newNo;
        }
        #endregion

        #region 入库单和单据明细
        /// <summary>
        /// 存储入库单数据
        /// </summary>
        /// <param name="db">数据库操作对象</param>
        /// <param name="order">单据对象</param>
        /// <param name="raldalinUpOrderItem">单据明细</param>
        /// <returns></returns>
        public virtual bool AddRaldalinUpInOrder(IDataBase db, RaldalinUpInOrder order, List<RaldalinUpOrderItem> raldalinUpOrderItem)
        {
            // Clears parameters left on db by any earlier call before this save adds its own.
            db.ClearParam();
            // Uses the same header lookup as the single-order overload: order number or
            // third-party number, plus shop and order type.
            var m = db.GetEntity<RaldalinUpOutOrder>(string.Format("select Top 1 * from RaldalinUpInOrder where (ErpOrderNo='{0}' or ThirdOrderNo='{1}') and ShopId={2} and ErpOrderType='{3}'",
                    EscapeSql(order.ErpOrderNo), EscapeSql(order.ErpOrderNo), order.ShopId, EscapeSql(order.ErpOrderType)));
            // Only the first item's ERP id, number and type are looked up. Whether that one row
            // exists decides, for the whole list, between inserting all items and updating all
            // items.
            RaldalinUpOrderItem item = null;
            if (raldalinUpOrderItem != null && raldalinUpOrderItem.Count > 0)
            {
                // The lookup is skipped for a null or empty list, which leaves item null; the item
                // loop below is skipped anyway in that case.
                item = db.GetEntity<RaldalinUpOrderItem>(string.Format("select Top 1 * from  RaldalinUpOrderItem where ShopId={0} and ErpOrderId='{1}' and ErpOrderNo='{2}' and ErpOrderType='{3}'",
                     order.ShopId, EscapeSql(raldalinUpOrderItem[0].ErpOrderId), EscapeSql(raldalinUpOrderItem[0].ErpOrderNo), EscapeSql(raldalinUpOrderItem[0].ErpOrderType)));
            }
            // Any exception from the header or item writes is rethrown unchanged to the caller.
            try
            {
                // A StringBuilder is used so each statement ends with ';' and batches can be
                // joined into one command.
                var strSql = new StringBuilder();
                //存在单据，更新单据
                if (m != null)
                {
                    order.SyncCount = m.SyncCount + 1;
                    // Unlike the single-order overload, this UPDATE does not set ErpOrderId; all
                    // other columns follow the same keep-if-blank rules.
                    strSql.Append(string.Format("UPDATE  [RaldalinUpInOrder] SET [BillUpdateTime] = @BillUpdateTime,[UpdateTime] = GETDATE(),[OriginalInfo] =@OriginalInfo,[IsSync] = {0},[SyncCount] ={1},[Message] = @Message,[ReqParam] =@ReqParam,[Response] = @Response,[ThirdOrderNo]=@ThirdOrderNo,[CallBackOrderNo]=@CallBackOrderNo,[CallBackErpNewOrderNo]=@CallBackErpNewOrderNo,ErpBillOriginalInfo=@ErpBillOriginalInfo,ErpOrderState=@ErpOrderState,DataVersion=@DataVersion WHERE Id={2} and ShopId={3};",
                    order.IsSync, order.SyncCount,
                    m.Id, m.ShopId));
                    order.CallBackOrderNo = order.CallBackOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackOrderNo;
                    // A null stored list is turned into "" before the merge, which sends it down
                    // the empty branch of setCallBackOrderNo and returns the new number.
                    db.AddInParam("CallBackOrderNo", setCallBackOrderNo(m.CallBackOrderNo ?? "", order.CallBackOrderNo));
                    order.CallBackErpNewOrderNo = order.CallBackErpNewOrderNo.IsNullOrWhiteSpace() ? "" : order.CallBackErpNewOrderNo;
                    // The second callback list is merged the same way, with a null stored value
                    // also turned into "" first.
                    db.AddInParam("CallBackErpNewOrderNo", setCallBackOrderNo(m.CallBackErpNewOrderNo ?? "", order.CallBackErpNewOrderNo));
                    db.AddInParam("ReqParam", order.ReqParam.IsNullOrWhiteSpace() ? m.ReqParam ?? "" : order.ReqParam);
                    db.AddInParam("Response", order.Response.IsNullOrWhiteSpace() ? m.Response ?? "" : order.Response);
                    db.AddInParam("OriginalInfo", order.OriginalInfo.IsNullOrWhiteSpace() ? m.OriginalInfo ?? "" : order.OriginalInfo);
                    db.AddInParam("ThirdOrderNo", order.ThirdOrderNo.IsNullOrWhiteSpace() ? m.ThirdOrderNo : order.ThirdOrderNo);
                    //明细对账时，原始的value作为修改时间，不是最新时间。时间不一致
                    db.AddInParam("BillUpdateTime", order.BillUpdateTime == DateTime.MinValue ? m.BillUpdateTime.ToDateTimeStr(DateTime.Now) : order.BillUpdateTime.ToDateTimeStr(DateTime.Now));
                    db.AddInParam("ErpOrderState", order.ErpOrderState.IsNullOrWhiteSpace() ? m.ErpOrderState ?? "" : order.ErpOrderState);
                    //取消状态如果之前是成功的传回之前的message,这样才不会在MES界面变成其他的状态（变成了成功但是没写到，等)
                    if (order.IsSync == -1)
                    {
                        db.AddInParam("Message", order.Message.IsNullOrWhiteSpace() ? m.Message : order.Message);
                    }
                    else
                    {
                        db.AddInParam("Message", order.Message);
                    }
                    db.AddInParam("ErpBillOriginalInfo", order.ErpBillOriginalInfo.IsNullOrWhiteSpace() ? m.ErpBillOriginalInfo ?? "" : order.ErpBillOriginalInfo);
                    //计算版本
                    order.DataVersion = order.OriginalInfo.IsNullOrEmpty() ? m.DataVersion : SignHelper.GetMD5(order.OriginalInfo);
                    db.AddInParam("DataVersion", order.DataVersion);
                }
                else
                {
                    #region 单据新增的时候，如何单号为空，默认赋值空， 1.创建时间加上2.赋值空属性
                    // The INSERT text matches the one in the single-order overload, with a
                    // trailing ';' added.
                    strSql.Append(string.Format(@"INSERT INTO [RaldalinUpInOrder] ([ShopId],[ErpOrderId],[ErpOrderNo],[ErpUserCode],[ErpUserName],[ErpOrderType],[ErpOrderTypeName],[BillCreateTime],[BillUpdateTime],[UpdateTime],[CreateTime],[ShopOrderNo],[ThirdOrderNo],[CallBackOrderNo],[CallBackErpNewOrderNo],[OriginalInfo],[IsSync],[SyncCount],[Message],[ReqParam],[Response],[ErpOrderState],[DataVersion]) 
                                                    VALUES({0},'{1}',@ErpOrderNo,@ErpUserCode,@ErpUserName,'{2}','{3}','{4}',@BillUpdateTime,GETDATE(),GETDATE(),@ShopOrderNo,@ThirdOrderNo,@CallBackOrderNo,@CallBackErpNewOrderNo,@OriginalInfo,{5},1,@Message,@ReqParam,@Response,@ErpOrderState,@DataVersion);",
                                                order.ShopId, EscapeSql(order.ErpOrderId), EscapeSql(order.ErpOrderType), EscapeSql(order.ErpOrderTypeName), order.BillCreateTime, order.IsSync));
                    db.AddInParam("ErpOrderNo", order.ErpOrderNo);
                    db.AddInParam("ErpUserCode", order.ErpUserCode);
                    db.AddInParam("ErpUserName", order.ErpUserName);
                    db.AddInParam("ShopOrderNo", order.ShopOrderNo);
                    db.AddInParam("OriginalInfo", order.OriginalInfo ?? "");
                    // As in the other overload, a row inserted without a payload gets "-" as its
                    // version.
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
                    #endregion
                }
                // The header is written on its own first. If that fails, the method returns false
                // before touching any item.
                if (!db.ExecSQL(strSql.ToString()))
                    return false;
                // item == null 新增明细
                strSql = new StringBuilder();
                // The header parameters must be cleared here; otherwise they would still be on db
                // and be sent again with the first item batch.
                db.ClearParam();

                //本来如果单据为空 抛弃明细。但服务同事暂时用一个sql批量返回值。无法知道是新增还是更新（期间迭代过，但是后续强烈反馈速度）
                if (raldalinUpOrderItem != null && raldalinUpOrderItem.Count > 0)
                {
                    // Items are sent in pages. Index 1 skips 0 and takes 50, so 120 items give
                    // batches of 50, 50 and 20, and index 4 finds nothing and ends the loop.
                    int index = 1;
                    int pageSize = 50;
                    while (true)
                    {
                        // Skip and Take never return null, so the loop ends through the Any check
                        // once the list is used up.
                        var models = raldalinUpOrderItem.Skip((index - 1) * pageSize).Take(pageSize)?.ToList();
                        if (models == null || !models.Any())
                        {
                            break;
                        }
                        // The batch SQL is appended to strSql and its parameters are added to db.
                        // It inserts the items when no matching item row was found and only adds
                        // to BackQty when one was.
                        AddOrUpdateOrderItem(db, models, item == null, strSql);
                        // A failed batch returns false after the earlier batches and the header
                        // have already run.
                        if (!db.ExecSQL(strSql.ToString()))
                            return false;
                        // Parameter suffixes restart at 0 in every AddOrUpdateOrderItem call, so
                        // both the parameters and the builder must be reset before the next page.
                        db.ClearParam();
                        strSql = new StringBuilder();
                        index++;
                    }
                }

                // True means the header and every item batch reported success; an empty item list
                // still returns true once the header is written.
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 设置单号
        /// </summary>
        /// <param name="oldNo"></param>
        /// <param name="newNo"></param>
        /// <returns></returns>
        public string setCallBackOrderNo(string oldNo, string newNo)
        {
            if (oldNo.IsNullOrEmpty())
            {
                return newNo;
            }
            else if (oldNo.Contains(newNo))
            {
                return oldNo;
            }
            var getNos = new List<string>();
            foreach (var item in oldNo.Split(','))
            {
                if (!newNo.Contains(item))  //隐藏异常，下放去除新的单号
                {
                    getNos.Add(item);
                }
            }
            return String.Join(",", getNos) + "," + newNo;
        }

        /// <summary>
        /// 存储明细
        /// isAdd为true,数据来源于ERP新增， 为false,数据来源于对账，只需要扣除BackQty
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinUpOrderItem"></param>
        /// <param name="isAdd"></param>
        /// <param name="strSql"></param>
        public virtual void AddOrUpdateOrderItem(IDataBase db, List<RaldalinUpOrderItem> raldalinUpOrderItem, bool isAdd, StringBuilder strSql)
        {
            // The counter gives each row its own parameter names within one batch: the first item
            // binds @Qty_0, the second @Qty_1, and so on.
            int i = 0;
            if (isAdd)
            {
                foreach (var item in raldalinUpOrderItem)
                {
                    // Only ShopId is formatted into the text; all 24 other placeholders share the
                    // row's index i and are bound one by one below.
                    strSql.Append("INSERT INTO [RaldalinUpOrderItem]([ShopId],[ErpOrderId],[ErpOrderNo],[ErpOrderType],[ErpDetailId],[AtypeId],[KtypeId],[CargoId],[PtypeId],[Qty],[SaleQty],[BackQty],[Unit],[SaleUnit],[UnitRate],[ProductType],[BatchNumber],[ManufactureDate],[ValidityDate],[SerialNo],[OriginalInfo],[AddTime],[UpdateTime],[ErpColorId],[ErpSizeId]) VALUES " +
                        string.Format("({0},@ErpOrderId_{1},@ErpOrderNo_{2},@ErpOrderType_{3},@ErpDetailId_{4},@AtypeId_{5},@KtypeId_{6},@CargoId_{7},@PtypeId_{8},@Qty_{9},@SaleQty_{10},@BackQty_{11},@Unit_{12},@SaleUnit_{13},@UnitRate_{14},@ProductType_{15},@BatchNumber_{16},@ManufactureDate_{17},@ValidityDate_{18},@SerialNo_{19},@OriginalInfo_{20},@AddTime_{21},@UpdateTime_{22},@ErpColorId_{23},@ErpSizeId_{24});",
                        item.ShopId, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i));
                    db.AddInParam(string.Format("ErpOrderId_{0}", i), item.ErpOrderId);
                    db.AddInParam(string.Format("ErpOrderNo_{0}", i), item.ErpOrderNo);
                    db.AddInParam(string.Format("ErpOrderType_{0}", i), item.ErpOrderType);
                    db.AddInParam(string.Format("ErpDetailId_{0}", i), item.ErpDetailId);
                    db.AddInParam(string.Format("AtypeId_{0}", i), item.AtypeId);
                    db.AddInParam(string.Format("KtypeId_{0}", i), item.KtypeId);
                    db.AddInParam(string.Format("CargoId_{0}", i), item.CargoId);
                    db.AddInParam(string.Format("PtypeId_{0}", i), item.PtypeId);
                    db.AddInParam(string.Format("Qty_{0}", i), item.Qty);
                    db.AddInParam(string.Format("SaleQty_{0}", i), item.SaleQty);
                    db.AddInParam(string.Format("BackQty_{0}", i), item.BackQty);
                    db.AddInParam(string.Format("Unit_{0}", i), item.Unit);
                    db.AddInParam(string.Format("SaleUnit_{0}", i), item.SaleUnit);
                    db.AddInParam(string.Format("UnitRate_{0}", i), item.UnitRate);
                    db.AddInParam(string.Format("ProductType_{0}", i), item.ProductType);
                    db.AddInParam(string.Format("BatchNumber_{0}", i), item.BatchNumber);
                    db.AddInParam(string.Format("ManufactureDate_{0}", i), item.ManufactureDate);
                    db.AddInParam(string.Format("ValidityDate_{0}", i), item.ValidityDate);
                    db.AddInParam(string.Format("SerialNo_{0}", i), item.SerialNo);
                    db.AddInParam(string.Format("OriginalInfo_{0}", i), item.OriginalInfo);
                    db.AddInParam(string.Format("AddTime_{0}", i), item.AddTime);
                    db.AddInParam(string.Format("UpdateTime_{0}", i), item.UpdateTime);
                    // Missing colour and size ids are stored as "" rather than null.
                    db.AddInParam(string.Format("ErpColorId_{0}", i), item.ErpColorId ?? "");
                    db.AddInParam(string.Format("ErpSizeId_{0}", i), item.ErpSizeId ?? "");
                    // The counter advances only after all of a row's parameters are bound, so
                    // every name in a row carries the same suffix.
                    i++;
                }
            }
            else
            {
                foreach (var item in raldalinUpOrderItem)
                {
                    // The reconciliation path adds the incoming BackQty to the stored value
                    // instead of replacing it. Sending the same item twice adds it twice. The row
                    // is found by the incoming item's Id and ShopId.
                    strSql.Append(string.Format("update [RaldalinUpOrderItem] set BackQty=BackQty+@BackQty_{0},UpdateTime=@UpdateTime_{1} where ShopId={2} and Id={3};", i, i, item.ShopId, item.Id));
                    db.AddInParam(string.Format("BackQty_{0}", i), item.BackQty);
                    db.AddInParam(string.Format("UpdateTime_{0}", i), item.UpdateTime);
                    i++;
                }
            }
        }
        #endregion

        /// <summary>
        /// 获取上传成功的记录
        /// </summary>
        /// <param name="db">数据查询对象</param>
        /// <param name="pageParam">查询参数</param>
        /// <returns>上传成功</returns>
        public virtual PageResult<List<RaldalinUpInOrder>> GetSuccessList(IDataBase db, QueryPageParam pageParam)
        {
            // The result starts with zero counts and the requested page size, and it is returned
            // with no data when nothing matches.
            var model = new PageResult<List<RaldalinUpInOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            string orderNo = pageParam.keyword;
            db.AddInParam("shopId", pageParam.shopId);
            // The select, filters and where clauses are put together by db, and the page query is
            // run later by GetResultToTable.
            db.AddSelect("RaldalinUpInOrder p ", "p.ID");
            // Only rows with IsSync of zero or more are listed as successful.
            db.AddFilter("p.IsSync>=0"); //过滤 屏蔽部分已经提交到sqlqueue的单子 导致界面显示001
            db.ColumnNames = " p.*";
            if (!string.IsNullOrWhiteSpace(orderNo))
            {
                db.AddInParam("orderNo", orderNo);
                // The keyword matches any part of ErpOrderNo, for example "123" finds
                // "IN-0012345".
                db.AddFilter("p.ErpOrderNo like '%'+@orderno+'%'");
            }

            #region 版本1.0
            string bgeinTime = null;
            // The dictionary key is "bgeinTime", spelled as here. When it is present, only rows
            // updated at or after that time are kept.
            pageParam.dicWhere.TryGetValue("bgeinTime", out bgeinTime);
            if (!bgeinTime.IsNullOrEmpty())
            {
                db.AddInParam("UpdateTime", bgeinTime);
                db.AddFilter("p.UpdateTime >=@UpdateTime");
            }
            #endregion

            //大于已取消状态
            string isCancel = null;
            pageParam.dicWhere.TryGetValue("isCancel", out isCancel);
            // An isCancel value limits the list to rows whose IsSync is below it.
            if (!isCancel.IsNullOrEmpty())
            {
                db.AddInParam("isCancel", isCancel);
                db.AddFilter("p.IsSync<@isCancel");
            }

            // Restricts the list to the caller's shop; rows come back newest update first, one
            // page at a time.
            db.AddInWhere("p.shopId", pageParam.shopId.ToString());
            db.PageSize = pageParam.pageSize;
            db.SortColumnNames = "p.updateTime desc";
            int recordCount = 0, pageCount = 0;
            // Returns the requested page and reports the total row and page counts through the out
            // parameters.
            var dt = db.GetResultToTable(pageParam.pageIndex, out recordCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            { return model; }
            model.rowCount = recordCount;
            model.pageCount = pageCount;
            var datas = dt.ToEntitiyList<RaldalinUpInOrder>();
            foreach (var item in datas)
            {
                // For display, the callback number list is put in front of the message. Trim(',')
                // removes the commas the merge can leave, so ",B7," with "ok" shows as "B7 ok".
                // Only the returned objects change, not the table.
                if (!item.CallBackErpNewOrderNo.IsNullOrWhiteSpace()) //把压单的单号放在message里面
                {
                    item.Message = item.CallBackErpNewOrderNo?.Trim(',') + " " + item.Message;
                }
            }
            model.data = datas;
            return model;
        }

        /// <summary>
        /// 获取上传失败的记录
        /// </summary>
        /// <param name="db">数据查询对象</param>
        /// <param name="pageParam">查询参数</param>
        /// <returns>上传失败</returns>
        public virtual PageResult<List<RaldalinUpInOrder>> GetFailList(IDataBase db, QueryPageParam pageParam)
        {
            var model = new PageResult<List<RaldalinUpInOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string orderNo = pageParam.keyword;
            db.AddInParam("shopId", pageParam.shopId);
            db.AddSelect("RaldalinUpInOrder p ", "p.ID");
            // Failed rows are those with a negative IsSync, the complement of the success list.
            db.AddFilter("p.IsSync<0");
            db.ColumnNames = " p.*";
            if (!string.IsNullOrWhiteSpace(orderNo))
            {
                db.AddInParam("orderNo", orderNo);

                db.AddFilter("p.ErpOrderNo like '%'+@orderno+'%'");
            }
            db.AddInWhere("p.shopId", pageParam.shopId.ToString());
            db.PageSize = pageParam.pageSize;
            db.SortColumnNames = "p.updateTime desc";
            int recordCount = 0, pageCount = 0;
            // Same paging and ordering as the success list; there is no empty-result early return
            // here.
            var dt = db.GetResultToTable(pageParam.pageIndex, out recordCount, out pageCount);
            model.rowCount = recordCount;
            model.pageCount = pageCount;
            var datas = dt.ToEntitiyList<RaldalinUpInOrder>();
            model.data = datas;
            return model;
        }

        /// <summary>
        /// 重传订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderNo"></param>
        /// <param name="isAll"></param>
        /// <returns></returns>
        public virtual bool ReloadInOrder(IDataBase db, int shopId, string orderNo, int isAll = 0)
        {
            // With isAll 0, only failed rows (IsSync<0) get SyncCount reset to 0. With any other
            // isAll value, every row of the shop, or of the given order number, gets SyncCount 0
            // and IsSync -1. For example, isAll 1 with orderNo "X" marks only X's rows.
            string strSql = "update RaldalinUpInOrder set SyncCount=0" + (isAll == 0 ? "" : ",IsSync=-1") + " where ShopId=@ShopId";
            if (isAll == 0)
            {
                strSql += " and IsSync<0";
            }
            db.AddInParam("ShopId", shopId);
            // Without an order number the reset covers the whole shop.
            if (!string.IsNullOrWhiteSpace(orderNo))
            {
                db.AddInParam("ErpOrderNo", orderNo);
                strSql += " and ErpOrderNo=@ErpOrderNo";
            }
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 获取统计信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual DataTable GetOverviewInfo(IDataBase db, int shopId)
        {
            // Returns one row per IsSync value with its row count. The alias SyncCount here is
            // that count, not the SyncCount column.
            string strSql = "select IsSync,count(IsSync) SyncCount from RaldalinUpInOrder where ShopId=@ShopId group by IsSync";
            db.AddInParam("ShopId", shopId);
            return db.GetDataTable(strSql);
        }

        /// <summary>
        /// 获取已取消单据信息
        /// </summary>
        /// <param name="db">数据库操作对象</param>
        public virtual List<RaldalinUpInOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime,
            string erpBillCode = "", string upOrderType = "")
        {
            List<RaldalinUpInOrder> RaldalinUpInOrders = new List<RaldalinUpInOrder>();
            db.AddInParam("shopId", shopId);
            // The begin time is cut to midnight of its date, so any time of day gives the same
            // lower bound.
            db.AddInParam("bgeinTime", $"{bgeinTime.ToString("yyyy-MM-dd")} 00:00:00");
            db.AddInParam("orderType", 1);//只回传，未做，未传的取消订单，
            // The bill code and order type parameters are added only when given, so the stored
            // procedure receives only the filters that were set.
            if (!erpBillCode.IsNullOrEmpty())
                db.AddInParam("erpBillCode", erpBillCode);
            if (!upOrderType.IsNullOrEmpty())
                db.AddInParam("upOrderType", upOrderType);

            // An empty or null result gives an empty list instead of null.
            DataTable dt = db.GetDataTableByProc("RALDALIN_Upload_CanceOrder");
            if (dt == null || dt.Rows.Count == 0)
            {
                return RaldalinUpInOrders;
            }
            RaldalinUpInOrders = dt.ToEntitiyList<RaldalinUpInOrder>();
            return RaldalinUpInOrders;
        }

        /// <summary>
        /// 更新取消单据次数
        /// </summary>
        /// <param name="db">数据库操作对象</param>
        /// <param name="order">入库单</param>
        public virtual bool UpdateCancelCount(IDataBase db,
            RaldalinUpInOrder order)
        {
            db.ClearParam();
            // The new count is one more than the passed order's CancelCount, not the stored one,
            // so the caller's object should hold the current value.
            string strSql = string.Format("UPDATE  [RaldalinUpInOrder] SET [CancelCount]={0} WHERE Id={1} and ShopId='{2}'",
                (order.CancelCount + 1), order.Id, order.ShopId);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 获取上传的记录
        /// </summary>
        /// <param name="db">数据查询对象</param>
        /// <param name="shopId">货主ID</param>
        /// <param name="paramUps">匹配的单据编码、第三方单据号和单据类型<see cref="EnumUpOrderType"/></param>
        /// <returns>上传成功</returns>
        public virtual List<RaldalinUpInOrder> GetSuccessList(IDataBase db, int shopId, List<ParamUpIsUpdate> paramUps)
        {
            // Each of the three filters below must match; they are AND-ed onto this base query of
            // non-failed rows for the shop.
            string strSql = "select * from RaldalinUpInOrder where ShopId=@ShopId and IsSync>=0";    //显示1011出现  ->没ck该单据
            db.AddInParam("ShopId", shopId);
            // Each filter list is de-duplicated and passed as a table parameter, so any number of
            // order numbers goes into one query.
            RaldalinTableParamHelper.addRaldalinParamTable(db, paramUps.Select(p => p.erpBillNo).Distinct().ToList(), "ecId", "RaldalinTableParam_ErpOrderNo");
            strSql += $" and ErpOrderNo in (select ecId from @RaldalinTableParam_ErpOrderNo)";

            RaldalinTableParamHelper.addRaldalinParamTable(db, paramUps.Select(p => p.thirdOrderNo).Distinct().ToList(), "ecId", "RaldalinTableParam_ThirdOrderNo");
            strSql += $" and ThirdOrderNo in (select ecId from @RaldalinTableParam_ThirdOrderNo)";

            // Each order type code is converted to EnumUpOrderType and then to its integer as
            // text, which is the form compared against ErpOrderType.
            RaldalinTableParamHelper.addRaldalinParamTable(db, paramUps.Select(p => ((int)p.orderTypeCode.ToEnum<EnumUpOrderType>()).ToString()).Distinct().ToList(), "ecId", "RaldalinTableParam_ErpOrderType");
            strSql += $" and ErpOrderType in (select ecId from @RaldalinTableParam_ErpOrderType)";

            DataTable dt = db.GetDataTable(strSql);
            var model = new List<RaldalinUpInOrder>();
            // No rows gives an empty list rather than null.
            if (dt == null || dt.Rows.Count == 0)
            { return model; }
            model = dt.ToList<RaldalinUpInOrder>(false);
            return model;
        }

        /// <summary>
        /// 获取入库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="erpOrderNo">用于判断单号是旧单号还是新单号，
        /// 如果bm_lsh传新单号，一定是第二阶段（红冲） 如果bm_lsh 传旧单号 next_bm_lsh 新单号存在，也是第二阶段（红冲）
        ///  以orderType为准  确认为同一单据。 orderType是erp里面红冲和新增 流程确认的
        /// </param>
        /// <param name="erpOrderType">确认单据类型例如InOrderBlue和InOrderRed</param>
        /// <returns></returns>
        public virtual RaldalinUpInOrder GetRaldalinUpInOrder(IDataBase db, int shopId, string erpOrderNo, string erpOrderType)
        {
            //压单传来的回的不应是 绿色的新单单号  而是 收货回来的单号（前面部分不变），逻辑如下：

            //1)业务批次单号前部分匹配（MES 业务匹配单号和erp单号 全部 或 部分前部分匹配）

            //2)如果需要红冲入库，通过业务批次单号ErpOrderNo与新单号CallBackErpNewOrderNo匹配
            return db.GetEntity<RaldalinUpInOrder>(string.Format("select Top 1 * from RaldalinUpInOrder where (ErpOrderNo='{0}' or CallBackErpNewOrderNo like '%{1}%') and ShopId={2} and ErpOrderType='{3}'",
                       EscapeSql(erpOrderNo), EscapeSql(erpOrderNo), shopId, EscapeSql(erpOrderType)));
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">拼接到SQL中的值</param>
        /// <returns></returns>
        private static string EscapeSql(object value)
        {
            // A null input returns null; otherwise the value's text has each single quote doubled,
            // so A'B becomes A''B, keeping it inside the quoted SQL literal it is formatted into.
            return value?.ToString().Replace("'", "''");
        }
    }
}
