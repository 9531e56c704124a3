/*
 * Writes stock and order share-log rows to Oracle tables, marks a share warning as ignored, and
 * reads order share history one page at a time. Every statement puts the inherited dbName before
 * its table names and writes each bind placeholder as splitChar plus a name, so a parameter bound
 * as "id" appears as ":id". The insert methods cut their lists into pages of ten and send each
 * page as one INSERT ... SELECT ... FROM DUAL UNION ALL statement. All pages of one list share a
 * single transaction, which is rolled back on any exception without rethrowing. The query method
 * binds each optional filter by name on the same db before asking it for the page.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.QueryParam;

#endregion

namespace RALDALIN.Client.Business.Sync.RALDALIN.Oracle
{
    public class RaldalinProductShareLogDal : IRaldalinProductShareLogDal
    {
        /// <summary>
        /// Oracle bind-variable prefix used in every SQL string below; names given to db.AddInParam
        /// carry no prefix, so AddInParam("id") pairs with ":id" in the text.
        /// </summary>
        protected override string splitChar
        {
            get { return ":"; }
        }

        /// <summary>
        /// Appends "|" and a fixed note to WarningRemark and sets IsIgnore=1 for the row with this
        /// id in this shop; Oracle's || treats a NULL remark as empty, so a null remark becomes
        /// just "|" plus the note. Returns what db.ExecSQL reports.
        /// </summary>
        public override bool IgloreWarning(IDataBase db, RaldalinExtractProductShareWarning handlerOperateObj, int shopId)
        {
            // Only id is bound; shopId is an int and goes straight into the SQL text.
            db.AddInParam("id", handlerOperateObj.Id);
            var sql =
                $"update {dbName}RaldalinExtractProductShareWarning set WarningRemark=WarningRemark||'|'||'手动设置忽略',IsIgnore=1 where id={splitChar}id and shopid={shopId}";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加库存操作记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderSharelog"></param>
        public override void AddShareLog(IDataBase db, List<RaldalinExtractStockShareLog> orderSharelog)
        {
            // An empty list does nothing: no transaction is opened and no statement runs.
            if (orderSharelog.Any())
            {
                db.BeginTransaction();
                int pageIndex = 1;
                // With ten rows per page and fifteen bound columns per row, one statement carries
                // at most 150 parameters.
                int pageSize = 10;
                try
                {
                    while (true)
                    {
                        // With 23 logs, page 1 takes items 0–9, page 2 takes 10–19, page 3 takes
                        // 20–22, and page 4 skips 30 and gets an empty list, which ends the loop.
                        var data =
                            orderSharelog.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                        if (data == null || !data.Any()) break;
                        // CreateTime is not bound; each SELECT supplies SYSDATE, the database
                        // server's clock.
                        var strBuilder = new StringBuilder(
                            $"insert into {dbName}RaldalinExtractStockShareLog(ShopId,WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,UnitName,Qty,ShareStatus,ShareRuleType,ShareRemark,WarningRemark,OriginalInfo,DataVersion,CreateTime)");
                        for (int i = 0; i < data.Count; i++)
                        {
                            var item = data[i];

                            // Parameter names carry the row's index within the page (0–9), so rows
                            // in one statement never share a name while later pages reuse the same
                            // names.
                            db.AddInParam($"ShopId{i}", item.ShopId);
                            // Text columns get "-" in place of null or empty text, as the
                            // WarningRemark binding spells out, since Oracle would store an empty
                            // string as NULL.
                            db.AddInParam($"WarehouseId{i}", item.WarehouseId.IfNullOrEmpty("-"));
                            db.AddInParam($"WarehouseNo{i}", item.WarehouseNo.IfNullOrEmpty("-"));
                            db.AddInParam($"WarehouseName{i}", item.WarehouseName.IfNullOrEmpty("-"));
                            db.AddInParam($"ErpProductId{i}", item.ErpProductId.IfNullOrEmpty("-"));
                            db.AddInParam($"ErpProductNo{i}", item.ErpProductNo.IfNullOrEmpty("-"));
                            db.AddInParam($"ErpProductName{i}", item.ErpProductName.IfNullOrEmpty("-"));
                            db.AddInParam($"UnitName{i}", item.UnitName.IfNullOrEmpty("-"));
                            db.AddInParam($"Qty{i}", item.Qty);
                            db.AddInParam($"ShareStatus{i}", item.ShareStatus);
                            db.AddInParam($"ShareRuleType{i}", item.ShareRuleType);
                            db.AddInParam($"ShareRemark{i}", item.ShareRemark.IfNullOrEmpty("-"));
                            db.AddInParam($"WarningRemark{i}", string.IsNullOrEmpty(item.WarningRemark) ? "-" : item.WarningRemark);
                            // OriginalInfo is always written as "-"; the item's own value is not
                            // bound.
                            db.AddInParam($"OriginalInfo{i}", "-");
                            db.AddInParam($"DataVersion{i}", item.DataVersion.IfNullOrEmpty("-"));

                            // Each row becomes "select :ShopId{i},...,SYSDATE FROM DUAL union all
                            // ", so two rows read "insert into ...(...) select ... FROM DUAL union
                            // all select ... FROM DUAL" once the trailing separator is cut.
                            strBuilder.Append(
                                $" select  {splitChar}ShopId{i},{splitChar}WarehouseId{i},{splitChar}WarehouseNo{i},{splitChar}WarehouseName{i},{splitChar}ErpProductId{i},{splitChar}ErpProductNo{i},{splitChar}ErpProductName{i}," +
                                $"{splitChar}UnitName{i},{splitChar}Qty{i},{splitChar}ShareStatus{i},{splitChar}ShareRuleType{i},{splitChar}ShareRemark{i},{splitChar}WarningRemark{i},{splitChar}OriginalInfo{i},{splitChar}DataVersion{i},SYSDATE FROM DUAL union all ");
                        }
                        // TrimEnd drops the last " union all " so the statement ends at FROM DUAL;
                        // its argument must match the appended separator character for character.
                        db.ExecSQL(strBuilder.TrimEnd(" union all ").ToString());
                        pageIndex++;
                    }
                    // Commit runs only after every page has been written, so all pages of this
                    // call are saved together.
                    db.CommitTransaction();
                }
                catch
                {
                    // An exception from any page rolls back the whole call's transaction and is
                    // not rethrown, so the caller gets no sign that nothing was saved.
                    db.RollbackTransaction();
                }
            }
        }

        /// <summary>
        /// 添加单据操作记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderSharelog"></param>
        /// <param name="orderShareItemlog"></param>
        public override void AddShareLog(IDataBase db, List<RaldalinExtractOrderShareLog> orderSharelog,
            List<RaldalinExtractOrderItemShareLog> orderShareItemlog)
        {
            // Header logs and item logs go in two separate transactions; a failure in the headers
            // rolls back only the headers, and the items are still attempted.
            if (orderSharelog.Any())
            {
                db.BeginTransaction();
                int pageIndex = 1;
                int pageSize = 10;
                try
                {
                    while (true)
                    {
                        var data =
                            orderSharelog.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                        if (data == null || !data.Any()) break;
                        var strBuilder = new StringBuilder(
                            $"insert into {dbName}RaldalinExtractOrderShareLog(ShopId,IndexId,OrderType,ErpOrderId,ErpOrderNo,ShareStatus,OriginalInfo,DataVersion,CreateTime)");
                        for (int i = 0; i < data.Count; i++)
                        {
                            var item = data[i];
                            // An OriginalInfo longer than 4000 characters is replaced by a fixed
                            // message on the caller's object; the insert still binds "-" for this
                            // column either way.
                            if (item.OriginalInfo != null && item.OriginalInfo.Length > 4000)
                            {
                                item.OriginalInfo = "字符串长度过长";
                            }
                            // Eight parameters per row, suffixed by the row's index in the page,
                            // e.g. ShopId0 to ShopId9 for a full page.
                            db.AddInParam($"ShopId{i}", item.ShopId);
                            db.AddInParam($"IndexId{i}", item.IndexId);
                            db.AddInParam($"OrderType{i}", item.OrderType.IfNullOrEmpty("-"));
                            db.AddInParam($"ErpOrderId{i}", item.ErpOrderId.IfNullOrEmpty("-"));
                            db.AddInParam($"ErpOrderNo{i}", item.ErpOrderNo.IfNullOrEmpty("-"));
                            db.AddInParam($"ShareStatus{i}", item.ShareStatus);
                            db.AddInParam($"OriginalInfo{i}", "-");
                            db.AddInParam($"DataVersion{i}", item.DataVersion.IfNullOrEmpty("-"));
                            // Same INSERT ... SELECT ... FROM DUAL UNION ALL shape as the stock
                            // log, with SYSDATE as CreateTime.
                            strBuilder.Append(
                                $" select {splitChar}ShopId{i},{splitChar}IndexId{i},{splitChar}OrderType{i},{splitChar}ErpOrderId{i},{splitChar}ErpOrderNo{i},{splitChar}ShareStatus{i},{splitChar}OriginalInfo{i},{splitChar}DataVersion{i},SYSDATE FROM DUAL union all ");
                        }
                        db.ExecSQL(strBuilder.TrimEnd(" union all ").ToString());
                        pageIndex++;
                    }
                    db.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // The exception is swallowed after rollback, and execution continues to the
                    // item logs.
                    db.RollbackTransaction();
                }
            }

            // Items are paged on their own; an item is tied to its header only by ShopId and
            // IndexId, not by sharing a statement or transaction.
            if (orderShareItemlog.Any())
            {
                db.BeginTransaction();
                int pageIndex = 1;
                int pageSize = 10;
                try
                {
                    while (true)
                    {
                        var data =
                            orderShareItemlog.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                        if (data == null || !data.Any()) break;
                        // Twelve columns per row: eleven bound values plus SYSDATE for CreateTime.
                        var strBuilder = new StringBuilder(
                            $"insert into {dbName}RaldalinExtractOrderItemShareLog(ShopId,IndexId,ErpProductId,ErpProductNo,ErpProductName ,UnitName,Qty,ShareStatus,ShareRuleType,ShareRemark,WarningRemark,CreateTime)");
                        for (int i = 0; i < data.Count; i++)
                        {
                            var item = data[i];
                            db.AddInParam($"ShopId{i}", item.ShopId);
                            db.AddInParam($"IndexId{i}", item.IndexId);
                            db.AddInParam($"ErpProductId{i}", item.ErpProductId.IfNullOrEmpty("-"));
                            db.AddInParam($"ErpProductNo{i}", item.ErpProductNo.IfNullOrEmpty("-"));
                            db.AddInParam($"ErpProductName{i}", item.ErpProductName.IfNullOrEmpty("-"));
                            db.AddInParam($"UnitName{i}", item.UnitName.IfNullOrEmpty("-"));
                            db.AddInParam($"Qty{i}", item.Qty);
                            db.AddInParam($"ShareStatus{i}", item.ShareStatus);
                            db.AddInParam($"ShareRuleType{i}", item.ShareRuleType);
                            db.AddInParam($"ShareRemark{i}", item.ShareRemark.IfNullOrEmpty("-"));
                            db.AddInParam($"WarningRemark{i}", string.IsNullOrEmpty(item.WarningRemark) ? "-" : item.WarningRemark);
                            // This separator has two spaces between "union" and "all", and the
                            // TrimEnd below passes the same two-space text; changing one without
                            // the other leaves a dangling union in the SQL.
                            strBuilder.Append(
                                $" select {splitChar}ShopId{i},{splitChar}IndexId{i},{splitChar}ErpProductId{i},{splitChar}ErpProductNo{i},{splitChar}ErpProductName{i},{splitChar}UnitName{i},{splitChar}Qty{i},{splitChar}ShareStatus{i},{splitChar}ShareRuleType{i},{splitChar}ShareRemark{i},{splitChar}WarningRemark{i},SYSDATE FROM DUAL union  all ");
                        }
                        db.ExecSQL(strBuilder.TrimEnd(" union  all ").ToString());
                        pageIndex++;
                    }
                    db.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // Rolls back the item transaction and swallows the exception, so the method
                    // returns normally.
                    db.RollbackTransaction();
                }
            }
        }

        /// <summary>
        /// 获取单据同步记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrderItemAllShareLog>> GetRaldalinExractOrderAllShareLog(IDataBase db,
            QueryPageParam query)
        {
            // The shop filter is always present, with shopId written into the SQL text; each
            // optional filter below is appended with " and " and bound by name on db.
            var sqlCondition = $" A.ShopId={query.shopId}";
            db.PageSize = query.pageSize;

            var keyOrderInfo = "";

            // keyOrderInfo is trimmed and matched exactly against either the ERP order number or
            // the ERP order id, both through the one ErpOrderNo parameter.
            if (query.dicWhere != null && query.dicWhere.ContainsKey("keyOrderInfo"))
            {
                keyOrderInfo = query.dicWhere["keyOrderInfo"].ToStringIfNull("").Trim();
            }
            if (!string.IsNullOrEmpty(keyOrderInfo))
            {
                sqlCondition += $" and (A.ErpOrderNo = {splitChar}ErpOrderNo or A.ErpOrderId={splitChar}ErpOrderNo )";
                db.AddInParam("ErpOrderNo", keyOrderInfo.Trim());
            }

            // keyword matches product number or id exactly, or product name anywhere: keyword
            // "abc" binds ErpProductName as "%abc%".
            if (!string.IsNullOrWhiteSpace(query.keyword)) //单据关键字
            {
                sqlCondition += $" and (B.ErpProductNo = {splitChar}ErpProductNo OR B.ErpProductId = {splitChar}ErpProductNo OR B.ErpProductName like {splitChar}ErpProductName)";
                db.AddInParam("ErpProductNo", query.keyword.Trim());
                db.AddInParam("ErpProductName", "%" + query.keyword.Trim() + "%");
            }
            // sTime and eTime apply only when present and non-empty and are parsed with
            // DateTime.Parse, which raises FormatException on text it cannot read; both bounds are
            // inclusive.
            if (query.dicWhere.Keys.Contains("sTime") && !string.IsNullOrEmpty(query.dicWhere["sTime"].ToString()))
            {
                sqlCondition += $" and A.CreateTime >= {splitChar}sTime";
                db.AddInParam("sTime", DateTime.Parse(query.dicWhere["sTime"].ToString()));
            }
            if (query.dicWhere.Keys.Contains("eTime") && !string.IsNullOrEmpty(query.dicWhere["eTime"].ToString()))
            {
                sqlCondition += $" and A.CreateTime <= {splitChar}eTime";              
                db.AddInParam("eTime", DateTime.Parse(query.dicWhere["eTime"].ToString()));
            }
            // shareStatus is bound as the dictionary value's string and compared with the header's
            // ShareStatus.
            if (query.dicWhere.Keys.Contains("shareStatus") && !string.IsNullOrEmpty(query.dicWhere["shareStatus"].ToString()))
            {
                sqlCondition += $" and A.ShareStatus = {splitChar}shareStatus";
                db.AddInParam("shareStatus", query.dicWhere["shareStatus"].ToString());
            }
            // Yields one row per item log: headers A join their items B on ShopId and IndexId, and
            // a left join to qctextractorder C on shop, order id, order number and order type adds
            // isSync and Response, which stay null when no extracted order matches.
            var sql = $@" 
                SELECT  b.id detailId,A.Id,A.IndexId,A.OrderType,A.ErpOrderId,A.ErpOrderNo,A.CreateTime,
                B.ErpProductId,B.ErpProductNo,B.ErpProductName,B.UnitName,B.Qty,B.ShareRuleType,
                B.ShareRemark,B.WarningRemark,B.ShareStatus,C.isSync,C.Response
                FROM {dbName}RaldalinExtractOrderShareLog a
                INNER JOIN {dbName}RaldalinExtractOrderItemShareLog  B  ON  A.shopid=B.shopid AND A.indexid=B.indexId
                LEFT JOIN {dbName}qctextractorder C  ON A.SHOPID=C.SHOPID AND A.erpOrderId=C.erpOrderId AND
			A.erpOrderNO=c.erpOrderNo AND A.OrderType=C.OrderType
                WHERE {sqlCondition} ";
            // The query is wrapped as a derived table aliased A so paging can sort on detailId,
            // the item log id, highest first.
            db.SortColumnNames = "detailId desc";
            db.PageSize = query.pageSize;
            db.AddSelect($"({sql}) A", "detailId");

            // Returns the requested page as a table and reports total rows and pages through the
            // out values.
            var dt =
                db.GetResultToTable(query.pageIndex, out var rowCount, out var pageCount);
            // Rows map to RaldalinExtractOrderItemAllShareLog by column name; pageSize echoes the
            // request.
            var result = new PageResult<List<RaldalinExtractOrderItemAllShareLog>>
            {
                data = dt.ToEntitiyList<RaldalinExtractOrderItemAllShareLog>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = query.pageSize
            };

            return result;
        }
    }
}
