/*
 * Writes and reads SQLite share-log tables for stock, order headers and order items, and can mark
 * a share warning as ignored. Both AddShareLog overloads cut their input into batches of 10 rows
 * and send one multi-row INSERT per batch. In each INSERT, every field is bound as a parameter
 * whose name carries the row's position in the batch, and each placeholder in the SQL text is
 * prefixed with splitChar. Table names are formed by putting the inherited dbName in front. The
 * paged query joins order headers to their item rows and to qctextractorder, filters by shop plus
 * optional keys from the query, and leaves sorting and paging to the db object.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Sqlite
{
    public class RaldalinProductShareLogDal : InterFace.IRaldalinProductShareLogDal
    {
        /// <summary>
        /// Prefix written before every parameter name in the SQL text, while the names given to
        /// AddInParam have no prefix. For example, '@' + 'id' in the SQL text pairs with the
        /// parameter added as 'id'.
        /// </summary>
        protected override string splitChar { get { return "@"; } }
        /// <summary>
        /// Marks one warning row as ignored by appending '|' and a fixed note to WarningRemark with
        /// SQLite's || operator and setting IsIgnore to 1. The row is picked by the bound Id and by
        /// shopId, an int written straight into the SQL. In SQLite, || yields NULL when
        /// WarningRemark is NULL. Returns whatever db.ExecSQL returns.
        /// </summary>
        public override bool IgloreWarning(IDataBase db, RaldalinExtractProductShareWarning  handlerOperateObj, int shopId)
        {
            db.AddInParam("id", handlerOperateObj.Id);
            string sql = string.Format("update {0}RaldalinExtractProductShareWarning set WarningRemark=WarningRemark||'|'||'手动设置忽略',IsIgnore=1 where id={1}id and shopid={2}", dbName, splitChar, shopId);
            return db.ExecSQL(sql);
        }
        public override void AddShareLog(IDataBase db, List<RaldalinExtractStockShareLog> orderSharelog)
        {
            // An empty list writes nothing. A null list makes Any throw ArgumentNullException
            // before the try block, so that exception reaches the caller.
            if (orderSharelog.Any())
            {
                // index is 1-based, so batch n takes rows (n-1)*10 through n*10-1. For example, 23
                // rows give batches of 10, 10 and 3, and the fourth call, Skip(30), is empty and
                // ends the loop.
                int index = 1;
                int pageSize = 10;
                // Any exception from a batch is swallowed by the empty catch and ends the loop.
                // Batches already executed are not undone here, and later batches are not
                // attempted.
                try
                {
                    while (true)
                    {
                        var taskJob = orderSharelog.Skip((index - 1) * pageSize).Take(pageSize).ToList();
                        if (!(taskJob != null && taskJob.Any()))
                        {
                            break;
                        }
                        // The column order here has to match the order of placeholders in the
                        // tuple appended for each row.
                        StringBuilder strDetailBuilder = new StringBuilder("insert into " + dbName + "RaldalinExtractStockShareLog(ShopId,WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,UnitName,Qty,ShareStatus,ShareRuleType,ShareRemark,WarningRemark,OriginalInfo,DataVersion,CreateTime) values");
                        for (int i = 0; i < taskJob.Count; i++)
                        {
                            var k = taskJob[i];
                            // Parameter names end in the row's position i inside the batch (0 to
                            // 9), so the same names come back in every batch. Each batch adds its
                            // own parameters under those names before its ExecSQL.
                            db.AddInParam(string.Format("ShopId{0}", i), k.ShopId);
                            db.AddInParam(string.Format("WarehouseId{0}", i), k.WarehouseId);
                            db.AddInParam(string.Format("WarehouseNo{0}", i), k.WarehouseNo);
                            db.AddInParam(string.Format("WarehouseName{0}", i), k.WarehouseName);
                            db.AddInParam(string.Format("ErpProductId{0}", i), k.ErpProductId);
                            db.AddInParam(string.Format("ErpProductNo{0}", i), k.ErpProductNo);
                            db.AddInParam(string.Format("ErpProductName{0}", i), k.ErpProductName);

                            db.AddInParam(string.Format("UnitName{0}", i), k.UnitName);
                            db.AddInParam(string.Format("Qty{0}", i), k.Qty);
                            db.AddInParam(string.Format("ShareStatus{0}", i), k.ShareStatus);
                            db.AddInParam(string.Format("ShareRuleType{0}", i), k.ShareRuleType);

                            db.AddInParam(string.Format("ShareRemark{0}", i), k.ShareRemark);
                            // A null or empty WarningRemark is stored as '-'.
                            db.AddInParam(string.Format("WarningRemark{0}", i), string.IsNullOrEmpty(k.WarningRemark) ? "-" : k.WarningRemark);
                            // OriginalInfo is bound as '-' for every row rather than taken from
                            // the item.
                            db.AddInParam(string.Format("OriginalInfo{0}", i), "-");
                            db.AddInParam(string.Format("DataVersion{0}", i), k.DataVersion);

                            // Each tuple holds 15 placeholders in the column order above, then
                            // CreateTime as a quoted literal of local DateTime.Now with
                            // milliseconds, computed per row, followed by a comma.
                            strDetailBuilder.Append(@" (" + splitChar
                                + "ShopId" + i + "," + splitChar
                                + "WarehouseId" + i + "," + splitChar
                                + "WarehouseNo" + i + "," + splitChar
                                + "WarehouseName" + i + "," + splitChar
                                + "ErpProductId" + i + "," + splitChar
                                + "ErpProductNo" + i + "," + splitChar
                                + "ErpProductName" + i + ","
                                + splitChar + "UnitName" + i + "," + splitChar
                                + "Qty" + i + "," + splitChar
                                + "ShareStatus" + i + "," + splitChar
                                + "ShareRuleType" + i + "," + splitChar
                                + "ShareRemark" + i + "," + splitChar
                                + "WarningRemark" + i + "," + splitChar
                                + "OriginalInfo" + i + "," + splitChar
                                + "DataVersion" + i + "," + string.Format("'{0:yyyy-MM-dd HH:mm:ss.fff}'", System.DateTime.Now) + "),");

                        }
                        // TrimEnd(",") is applied so the statement does not end with the comma
                        // after the last tuple. ExecSQL runs once per batch of up to 10 rows.
                        db.ExecSQL(strDetailBuilder.TrimEnd(",").ToString());

                        index++;
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Writes the order header logs first and the item logs second, each in batches of 10
        /// inside its own try. A failure while writing headers therefore does not stop the item
        /// rows from being tried. An empty list skips only its own part. A null header list throws
        /// from Any before anything is written, and a null item list throws after the headers are
        /// written.
        /// </summary>
        public override void AddShareLog(IDataBase db, List<RaldalinExtractOrderShareLog> orderSharelog, List<RaldalinExtractOrderItemShareLog> orderShareItemlog)
        {
            #region 主表
            if (orderSharelog.Any())
            {
                int index = 1;
                int pageSize = 10;
                try
                {
                    while (true)
                    {
                        var taskJob = orderSharelog.Skip((index - 1) * pageSize).Take(pageSize).ToList();
                        if (!(taskJob != null && taskJob.Any()))
                        {
                            break;
                        }
                        StringBuilder strDetailBuilder = new StringBuilder("insert into " + dbName + "RaldalinExtractOrderShareLog(ShopId,IndexId,OrderType,ErpOrderId,ErpOrderNo,ShareStatus,OriginalInfo,DataVersion,CreateTime)VALUES");
                        for (int i = 0; i < taskJob.Count; i++)
                        {
                            var k = taskJob[i];
                            // When a header's OriginalInfo is longer than 4000 characters, it is
                            // replaced with a fixed note on the caller's object. The value bound
                            // for the column is '-' in every case.
                            if (k.OriginalInfo != null && k.OriginalInfo.Length > 4000)
                            {
                                k.OriginalInfo = "字符串长度过长";
                            }
                            db.AddInParam(string.Format("ShopId{0}", i), k.ShopId);
                            db.AddInParam(string.Format("IndexId{0}", i), k.IndexId);
                            db.AddInParam(string.Format("OrderType{0}", i), k.OrderType);
                            db.AddInParam(string.Format("ErpOrderId{0}", i), k.ErpOrderId);
                            db.AddInParam(string.Format("ErpOrderNo{0}", i), k.ErpOrderNo);
                            db.AddInParam(string.Format("ShareStatus{0}", i), k.ShareStatus);
                            db.AddInParam(string.Format("OriginalInfo{0}", i), "-");
                            db.AddInParam(string.Format("DataVersion{0}", i), k.DataVersion);
                            // Eight placeholders plus the CreateTime literal, matching the nine
                            // columns listed above.
                            strDetailBuilder.Append(@" (" + splitChar + "ShopId" + i + "," + splitChar
                            + "IndexId" + i + "," + splitChar 
                            + "OrderType" + i + "," + splitChar 
                            + "ErpOrderId" + i + "," + splitChar 
                            + "ErpOrderNo" + i + "," + splitChar 
                            + "ShareStatus" + i + "," + splitChar 
                            + "OriginalInfo" + i + "," + splitChar 
                            + "DataVersion" + i + "," + string.Format("'{0:yyyy-MM-dd HH:mm:ss.fff}'", System.DateTime.Now) + "),");
                        }
                        db.ExecSQL(strDetailBuilder.TrimEnd(",").ToString());

                        index++;
                    }
                }
                catch (Exception ex1)
                {
                }
            }
            #endregion
            #region  子表
            // Item rows follow the same batching and swallow-on-failure rule as the headers. They
            // link to headers only through ShopId and IndexId, which the paged query joins on.
            if (orderShareItemlog.Any())
            {
                int index = 1;
                int pageSize = 10;
                try
                {
                    while (true)
                    {
                        var taskJob = orderShareItemlog.Skip((index - 1) * pageSize).Take(pageSize).ToList();
                        if (!(taskJob != null && taskJob.Any()))
                        {
                            break;
                        }
                        // Unlike the stock and header logs, the item table gets neither
                        // DataVersion nor OriginalInfo. The eleven placeholders plus the
                        // CreateTime literal fill its twelve columns.
                        StringBuilder strDetailBuilder = new StringBuilder("insert into " + dbName + "RaldalinExtractOrderItemShareLog(ShopId,IndexId,ErpProductId,ErpProductNo,ErpProductName ,UnitName,Qty,ShareStatus,ShareRuleType,ShareRemark,WarningRemark,CreateTime)VALUES");
                        for (int i = 0; i < taskJob.Count; i++)
                        {
                            var k = taskJob[i];
                            db.AddInParam(string.Format("ShopId{0}", i), k.ShopId);
                            db.AddInParam(string.Format("IndexId{0}", i), k.IndexId);
                            db.AddInParam(string.Format("ErpProductId{0}", i), k.ErpProductId);
                            db.AddInParam(string.Format("ErpProductNo{0}", i), k.ErpProductNo);
                            db.AddInParam(string.Format("ErpProductName{0}", i), k.ErpProductName);

                            db.AddInParam(string.Format("UnitName{0}", i), k.UnitName);
                            db.AddInParam(string.Format("Qty{0}", i), k.Qty);
                            db.AddInParam(string.Format("ShareStatus{0}", i), k.ShareStatus);
                            db.AddInParam(string.Format("ShareRuleType{0}", i), k.ShareRuleType);

                            db.AddInParam(string.Format("ShareRemark{0}", i), k.ShareRemark);
                            db.AddInParam(string.Format("WarningRemark{0}", i), string.IsNullOrEmpty(k.WarningRemark) ? "-" : k.WarningRemark);

                            strDetailBuilder.Append(@" (" + splitChar + "ShopId" + i + "," + splitChar 
                            + "IndexId" + i + "," + splitChar 
                            + "ErpProductId" + i 
                            + "," + splitChar + "ErpProductNo" + i + "," + splitChar 
                            + "ErpProductName" + i + "," + splitChar 
                            + "UnitName" + i + "," + splitChar 
                            + "Qty" + i + "," + splitChar 
                            + "ShareStatus" + i + "," + splitChar 
                            + "ShareRuleType" + i + "," + splitChar 
                            + "ShareRemark" + i + "," + splitChar 
                            + "WarningRemark" + i + "," + string.Format("'{0:yyyy-MM-dd HH:mm:ss.fff}' ", System.DateTime.Now) + "),");

                        }
                        db.ExecSQL(strDetailBuilder.TrimEnd(",").ToString());

                        index++;
                    }
                }
                catch (Exception ex2)
                {

                }
            }
            #endregion
        }

        /// <summary>
        /// Returns one page of item-level rows, so a header appears once for each matching item.
        /// isSync and Response come from qctextractorder when a row there matches on shop, order
        /// id, order number and order type, and are null otherwise. shopId is written into the SQL
        /// as an int, while every other filter value is bound as a parameter.
        /// </summary>
        public override PageResult<List<RaldalinExtractOrderItemAllShareLog>> GetRaldalinExractOrderAllShareLog(IDataBase db, QueryPageParam query)
        {
            var sWhere = string.Format(" A.ShopId={0}", query.shopId);

            db.PageSize = query.pageSize;
            string keyOrderInfo = "";
            if (query.dicWhere != null && query.dicWhere.ContainsKey("keyOrderInfo"))
            {
                // keyOrderInfo is trimmed and then matched exactly against either ErpOrderNo or
                // ErpOrderId through a single parameter.
                keyOrderInfo = query.dicWhere["keyOrderInfo"].ToStringIfNull("").Trim();
            }
            if (!string.IsNullOrEmpty(keyOrderInfo))
            {
                sWhere += " and (A.ErpOrderNo = " + splitChar + "ErpOrderNo or A.ErpOrderId=" + splitChar + "ErpOrderNo )";
                db.AddInParam("ErpOrderNo", keyOrderInfo.Trim());
            }
            // keyword matches the product number or id exactly, or the product name as a
            // substring. For example, 'abc' binds '%abc%' for the LIKE.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                sWhere += string.Format(" and (B.ErpProductNo = " + splitChar + "ErpProductNo OR B.ErpProductId = " + splitChar + "ErpProductNo OR B.ErpProductName like " + splitChar + "ErpProductName)", query.keyword.Trim());
                db.AddInParam("ErpProductNo", query.keyword.Trim());
                db.AddInParam("ErpProductName", "%" + query.keyword.Trim() + "%");
            }
            // The time and status filters apply only when their key is present with a non-empty
            // value, and both time bounds are inclusive. sTime and eTime go through
            // Convert.ToDateTime, which throws FormatException on text it cannot parse.
            if (query.dicWhere.Keys.Contains("sTime") && !string.IsNullOrEmpty(query.dicWhere["sTime"].ToString()))
            {
                sWhere += " and A.CreateTime >= " + splitChar + "sTime";
                db.AddInParam("sTime", Convert.ToDateTime(query.dicWhere["sTime"].ToString()));
            }
            if (query.dicWhere.Keys.Contains("eTime") && !string.IsNullOrEmpty(query.dicWhere["eTime"].ToString()))
            {
                sWhere += " and A.CreateTime <= " + splitChar + "eTime";
                db.AddInParam("eTime", Convert.ToDateTime(query.dicWhere["eTime"].ToString()));
            }
            if (query.dicWhere.Keys.Contains("shareStatus") && !string.IsNullOrEmpty(query.dicWhere["shareStatus"].ToString()))
            {
                sWhere += " and A.ShareStatus = " + splitChar + "shareStatus";
                db.AddInParam("shareStatus", query.dicWhere["shareStatus"].ToString());
            }

            // B.id is aliased as detailId so the outer query can sort and page on item rows. The
            // whole join is wrapped as subquery A for AddSelect.
            var sql = @" 
                SELECT  b.id detailId,A.Id,A.IndexId,A.OrderType,A.ErpOrderId,A.ErpOrderNo,A.CreateTime,
                B.ErpProductId,B.ErpProductNo,B.ErpProductName,B.UnitName,B.Qty,B.ShareRuleType,
                B.ShareRemark,B.WarningRemark,B.ShareStatus,C.isSync,C.Response
                FROM "+dbName+ "RaldalinExtractOrderShareLog a " +
                @"INNER JOIN " + dbName+ "RaldalinExtractOrderItemShareLog  B  ON  A.shopid=B.shopid AND A.indexid=B.indexId "+
                @"LEFT JOIN " + dbName+ @"qctextractorder C  ON A.SHOPID=C.SHOPID AND A.erpOrderId=C.erpOrderId AND
			A.erpOrderNO=c.erpOrderNo AND A.OrderType=C.OrderType "+
                @"WHERE " + sWhere + " ";
            // Sorts by item id, descending.
            db.SortColumnNames = "detailId desc";

            db.PageSize = query.pageSize;
            db.AddSelect("(" + sql + ") A", "detailId");

            int rowCount;
            int pageCount;
            // rowCount and pageCount come back from the paging call, and the result's pageSize
            // repeats the requested size.
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<RaldalinExtractOrderItemAllShareLog>>()
            {
                data = dt.ToEntitiyList<RaldalinExtractOrderItemAllShareLog>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = query.pageSize
            };
        }
    }
}
