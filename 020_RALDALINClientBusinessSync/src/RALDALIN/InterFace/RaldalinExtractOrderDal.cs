using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 数据访问类:RaldalinExtractOrder(抽取的ERP单据)
    /// </summary>
    public abstract class RaldalinExtractOrderDal
    {
        /// <summary>
        /// 表名前缀(系统库)
        /// </summary>
        protected virtual string dbName => "";

        /// <summary>
        /// GETDATE() is SQL Server syntax, so subclasses for other databases override it.
        /// </summary>
        protected virtual string getTimeFunction => "GETDATE()";

        /// <summary>
        /// 按 ErpOrderId、OrderType、ErpOrderNo、ShopId 新增或更新，extractOrder 为更新前已存在的记录
        /// </summary>
        public virtual bool AddRaldalinExtractOrder(IDataBase db, RaldalinExtractOrder order, out RaldalinExtractOrder extractOrder)
        {
            db.AddInParam("OrderType", order.OrderType ?? "");
            db.AddInParam("ErpOrderId", order.ErpOrderId ?? "");
            db.AddInParam("ErpOrderNo", order.ErpOrderNo ?? "");
            db.AddInParam("ShopId", order.ShopId);
            // extractOrder is null when no record matches the four keys, and that selects the
            // insert path below.
            extractOrder = db.GetEntity<RaldalinExtractOrder>($"select * from {dbName}RaldalinExtractOrder where ErpOrderId=@ErpOrderId and OrderType=@OrderType and ErpOrderNo=@ErpOrderNo and ShopId=@ShopId");
            // Request text over 4000 characters is replaced with a placeholder rather than cut to
            // fit.
            if (order.ReqParam != null && order.ReqParam.Length > 4000)
            {
                order.ReqParam = ".......(字符串长度过长，无法存储)";
            }
            if (order.ShareStatus == 1)
            {
                order.OriginalInfo = "-";//分享成功不用存储原始数据
            }
            // These columns are written on both insert and update. Key and creation columns are
            // added only on insert, so they never change after the first save.
            var values = new Dictionary<string, object>
            {
                { "OrderState", order.OrderState ?? "" },
                { "BillUpdateTime", order.BillUpdateTime.ToDateTimeIfNull(order.BillCreateTime.ToDateTimeIfNull(DateTime.Now)) },
                { "OriginalInfo", order.OriginalInfo ?? "" },
                { "IsSync", order.IsSync },
                { "SyncCount", extractOrder != null ? extractOrder.SyncCount + 1 : 1 },
                { "Message", order.Message ?? "" },
                { "ReqParam", order.ReqParam ?? "" },
                { "Response", order.Response ?? "" },
                { "BillDate", order.BillDate.ToDateTimeIfNull(DateTime.Now) },
                { "DetailQty", order.DetailQty },
                { "DetailSkuCount", order.DetailSkuCount },
                { "DetailRowCount", order.DetailRowCount },
                { "DetailTotal", order.DetailTotal },
                { "ShareStatus", order.ShareStatus },
                { "SharedDetailQty", order.SharedDetailQty },
                { "SharedDetailTotal", order.SharedDetailTotal },
                { "SharedSkuCount", order.SharedSkuCount },
                { "SharedDetailRowCount", order.SharedDetailRowCount },
                { "UnShareBrandQty", order.UnShareBrandQty },
                { "UnShareBrandTotal", order.UnShareBrandTotal },
                { "UnShareBrandSkuCount", order.UnShareBrandSkuCount },
                { "UnShareBrandRowCount", order.UnShareBrandRowCount },
                { "SharedUnBrandQty", order.SharedUnBrandQty },
                { "SharedUnBrandTotal", order.SharedUnBrandTotal },
                { "SharedUnBrandSkuCount", order.SharedUnBrandSkuCount },
                { "SharedUnBrandRowCount", order.SharedUnBrandRowCount },
            };
            // Copied back so the caller sees the stored count.
            order.SyncCount = (int)values["SyncCount"];
            string sql;
            if (extractOrder != null)
            {
                // The columns come from the dictionary keys, and each name doubles as its
                // parameter name, for example "OrderState=@OrderState".
                sql = $"update {dbName}RaldalinExtractOrder set " + string.Join(",", values.Keys.Select(k => k + "=@" + k))
                    + $",UpdateTime={getTimeFunction} where Id=@Id and ShopId=@ShopId";
                db.AddInParam("Id", extractOrder.Id);
                db.AddInParam("ShopId", extractOrder.ShopId);
            }
            else
            {
                values["ShopId"] = order.ShopId;
                values["ErpOrderId"] = order.ErpOrderId ?? "";
                values["ErpOrderNo"] = order.ErpOrderNo ?? "";
                values["ErpUserCode"] = order.ErpUserCode ?? "";
                values["ErpUserName"] = order.ErpUserName ?? "";
                values["OrderType"] = order.OrderType ?? "";
                values["BillCreateTime"] = order.BillCreateTime.ToDateTimeIfNull(DateTime.Now);
                values["EcOrderNo"] = order.EcOrderNo ?? "";
                values["EcUserCode"] = order.EcUserCode ?? "";
                values["EcUserName"] = order.EcUserName ?? "";
                sql = $"insert into {dbName}RaldalinExtractOrder(" + string.Join(",", values.Keys) + ",UpdateTime,CreateTime) values("
                    + string.Join(",", values.Keys.Select(k => "@" + k)) + $",{getTimeFunction},{getTimeFunction})";
            }
            foreach (var item in values)
            {
                db.AddInParam(item.Key, item.Value);
            }
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Same save without returning the record that existed before it.
        /// </summary>
        public virtual bool AddRaldalinExtractOrder(IDataBase db, RaldalinExtractOrder order)
        {
            RaldalinExtractOrder extractOrder;
            return AddRaldalinExtractOrder(db, order, out extractOrder);
        }

        /// <summary>
        /// 最后一次抽取单据的修改时间，没有记录时返回 defaultDateTime
        /// </summary>
        public virtual DateTime GetLastUpdateTime(IDataBase db, int shopId, DateTime defaultDateTime)
        {
            db.AddInParam("ShopId", shopId);
            // With no rows, max() returns NULL, so defaultDateTime is used.
            var value = db.ExecSQLReturnObj($"select max(BillUpdateTime) from {dbName}RaldalinExtractOrder where ShopId=@ShopId");
            return value.ToDateTimeIfNull(defaultDateTime);
        }

        /// <summary>
        /// ERP已删除的单据标记为 IsSync=-1
        /// </summary>
        public virtual bool DeleteRaldalinExtractOrderInfo(IDataBase db, int shopId, List<RaldalinExtractDeleteOrderInfo> deleInfos)
        {
            // A null or empty list returns false without running SQL, which avoids an empty "()"
            // condition.
            if (deleInfos == null || !deleInfos.Any())
            {
                return false;
            }
            // The prefix comes from db rather than a fixed "@", so the statement follows the
            // provider in use.
            var paramFix = db.GetParameterPrefix();
            var where = new List<string>();
            int index = 0;
            foreach (var item in deleInfos)
            {
                // A non-zero Id matches by Id; otherwise an entry matches on ErpOrderId plus
                // OrderType. The index keeps parameter names unique, so an item with Id 7 followed
                // by one without gives "Id=@Id0 or (ErpOrderId=@ErpOrderId1 and
                // OrderType=@OrderType1)".
                if (item.Id.HasValue && item.Id.Value != 0)
                {
                    db.AddInParam("Id" + index, item.Id.Value);
                    where.Add($"Id={paramFix}Id{index}");
                }
                else
                {
                    db.AddInParam("ErpOrderId" + index, item.ErpOrderId ?? "");
                    db.AddInParam("OrderType" + index, item.ErpOrderType ?? "");
                    where.Add($"(ErpOrderId={paramFix}ErpOrderId{index} and OrderType={paramFix}OrderType{index})");
                }
                index++;
            }
            db.AddInParam("ShopId", shopId);
            // The OR list is parenthesized so the ShopId condition applies to every entry.
            return db.ExecSQL($"update {dbName}RaldalinExtractOrder set IsSync=-1,UpdateTime={getTimeFunction} where ShopId={paramFix}ShopId and (" + string.Join(" or ", where) + ")");
        }
    }
}
