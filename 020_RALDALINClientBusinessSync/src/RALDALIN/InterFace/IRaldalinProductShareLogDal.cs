/*
 * Builds and runs the SQL behind the share-log screens and the manual share-rule changes. Four
 * paged readers filter the order, order-item, warning and stock logs by shop and by optional
 * criteria. One call marks a warning ignored, and one transaction clears and re-adds a product
 * selection, rewrites a log row's remark and can flag the source order. Two AddShareLog overloads
 * bulk-insert log rows in batches of ten. Every method works through the IDataBase it is given and
 * adds named parameters to it before running a statement, so parameters, page size and sort
 * settings build up on that object in call order, while table names carry the dbName prefix and
 * parameter references use splitChar.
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

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Holds no state beyond the two overridable properties, so each call depends only on the
    /// IDataBase and arguments passed in.
    /// </summary>
    public class IRaldalinProductShareLogDal
    {
        /// <summary>
        /// Prefix joined directly in front of every table name in this class; a derived class can
        /// override it to qualify all tables at once.
        /// </summary>
        protected virtual string dbName
        {
            get { return ""; }
        }

        protected virtual string splitChar
        {
            get
            {
                return "@";
            }
        }

        /// <summary>
        /// 查询分享单据日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractOrderShareLog>> GetRaldalinExractOrderShareLog(IDataBase db, QueryPageParam query)
        {
            // The shop filter is formatted into the SQL as a number; every later condition is
            // appended with " and " and bound by name, so each name added to db must match the
            // name written after splitChar.
            string strWhere = string.Format(" ShopId={0}", query.shopId);

            db.PageSize = query.pageSize;
            // The keyword is an exact match on ErpOrderNo only; a keyword of only spaces is
            // ignored because IsNullOrWhiteSpace is used.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                strWhere = strWhere + " and ErpOrderNo = " + splitChar + "ErpOrderNo";
                db.AddInParam("ErpOrderNo", query.keyword ?? "");
            }
            // Date bounds are inclusive at both ends; a non-empty value that DateTime.Parse cannot
            // read throws FormatException before any query runs.
            if (query.dicWhere.Keys.Contains("sTime") && !string.IsNullOrEmpty(query.dicWhere["sTime"].ToString()))
            {
                strWhere = strWhere + " and CreateTime >= " + splitChar + "sTime";
                db.AddInParam("sTime", DateTime.Parse(query.dicWhere["sTime"].ToString()));
            }
            if (query.dicWhere.Keys.Contains("eTime") && !string.IsNullOrEmpty(query.dicWhere["eTime"].ToString()))
            {
                strWhere = strWhere + " and CreateTime <= " + splitChar + "eTime";
                db.AddInParam("eTime", DateTime.Parse(query.dicWhere["eTime"].ToString()));
            }
            // shareStatus is bound as a string and compared to ShareStatus as given.
            if (query.dicWhere.Keys.Contains("shareStatus") && !string.IsNullOrEmpty(query.dicWhere["shareStatus"].ToString()))
            {
                strWhere = strWhere + " and ShareStatus = " + splitChar + "shareStatus";
                db.AddInParam("shareStatus", query.dicWhere["shareStatus"].ToString());
            }

            // AddSelect wraps this select as a derived table, so its column list decides which
            // RaldalinExtractOrderShareLog properties ToEntitiyList can fill.
            string strSql = @" select Id,IndexId,OrderType,ErpOrderId,ErpOrderNo,ShareStatus,CreateTime
                     from " + dbName + "RaldalinExtractOrderShareLog a  WHERE " + strWhere + " ";

            // Sort, page size and source must all be set on db before GetResultToTable, which
            // pages by query.pageIndex and reports the total rows and pages through the out
            // arguments.
            db.SortColumnNames = "a.createTime desc";

            db.PageSize = query.pageSize;
            // A.CreateTime is passed as the key column for the paged select.
            db.AddSelect("(" + strSql + ") A", "A.CreateTime");

            int rowCount;
            int pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            // pageSize is copied from the request, not counted from the result, so the last page
            // can hold fewer rows than pageSize.
            PageResult<List<RaldalinExtractOrderShareLog>> pageData = new PageResult<List<RaldalinExtractOrderShareLog>>
            {
                data = dt.ToEntitiyList<RaldalinExtractOrderShareLog>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = query.pageSize
            };
            return pageData;
        }

        /// <summary>
        /// 查询分享单据日志明细(以每个单据每个商品为最小粒度查询)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractOrderItemAllShareLog>> GetRaldalinExractOrderAllShareLog(IDataBase db, QueryPageParam query)
        {
            // Conditions are qualified with A and B because the query joins the header log, the
            // item log and the order table; the shop is matched on the header.
            string strWhere = string.Format(" A.ShopId={0}", query.shopId);

            db.PageSize = query.pageSize;
            string keyOrderInfo = "";
            if (query.dicWhere != null&&query.dicWhere.ContainsKey("keyOrderInfo"))
            {
                // keyOrderInfo is read from dicWhere and trimmed, and it counts as absent when
                // empty.
                keyOrderInfo = query.dicWhere["keyOrderInfo"].ToStringIfNull("").Trim();
            }

            
            if (!string.IsNullOrEmpty(keyOrderInfo))
            {
                // One parameter serves both columns, so "1001" finds a header whose ErpOrderNo is
                // 1001 or whose ErpOrderId is 1001.
                strWhere = strWhere + " and (A.ErpOrderNo = " + splitChar + "ErpOrderNo or A.ErpOrderId=" + splitChar + "ErpOrderNo )";
                db.AddInParam("ErpOrderNo", keyOrderInfo.Trim() ?? "");
            }
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword hits an item when it equals ErpProductNo or ErpProductId, or when it
                // occurs in ErpProductName; the name parameter gets % on both sides, so "ab"
                // becomes "%ab%".
                strWhere += string.Format(" and (B.ErpProductNo = " + splitChar + "ErpProductNo OR B.ErpProductId = " + splitChar + "ErpProductNo OR B.ErpProductName like " + splitChar + "ErpProductName)", query.keyword.Trim());
                db.AddInParam("ErpProductNo", query.keyword.Trim() ?? "");
                db.AddInParam("ErpProductName", "%" + query.keyword.Trim() + "%");
            }
            // The time and shareStatus filters test the header row (A.CreateTime, A.ShareStatus),
            // although the select returns the item's B.ShareStatus.
            if (query.dicWhere.Keys.Contains("sTime") && !string.IsNullOrEmpty(query.dicWhere["sTime"].ToString()))
            {
                strWhere = strWhere + " and A.CreateTime >= " + splitChar + "sTime";
                db.AddInParam("sTime", DateTime.Parse(query.dicWhere["sTime"].ToString()));
            }
            if (query.dicWhere.Keys.Contains("eTime") && !string.IsNullOrEmpty(query.dicWhere["eTime"].ToString()))
            {
                strWhere = strWhere + " and A.CreateTime <= " + splitChar + "eTime";
                db.AddInParam("eTime", DateTime.Parse(query.dicWhere["eTime"].ToString()));
            }
            if (query.dicWhere.Keys.Contains("shareStatus") && !string.IsNullOrEmpty(query.dicWhere["shareStatus"].ToString()))
            {
                strWhere = strWhere + " and A.ShareStatus = " + splitChar + "shareStatus";
                db.AddInParam("shareStatus", query.dicWhere["shareStatus"].ToString());
            }

            // The INNER JOIN on shop and IndexId yields one row per item, so a header without item
            // rows is not returned. The LEFT JOIN to qctextractorder matches on shop, order id,
            // order number and order type, and it leaves isSync and Response null when no order
            // matches.
            string strSql =
                @" 
                SELECT  b.id detailId,A.Id,A.IndexId,A.OrderType,A.ErpOrderId,A.ErpOrderNo,A.CreateTime,
                B.ErpProductId,B.ErpProductNo,B.ErpProductName,B.UnitName,B.Qty,B.ShareRuleType,
                B.ShareRemark,B.WarningRemark,B.ShareStatus,C.isSync,C.Response
                FROM " + dbName + @"RaldalinExtractOrderShareLog a WITH (NOLOCK)
                INNER JOIN " + dbName + @"RaldalinExtractOrderItemShareLog  B WITH (NOLOCK) ON  A.shopid=B.shopid AND A.indexid=B.indexId
                LEFT JOIN " + dbName + @"qctextractorder C WITH(NOLOCK) ON A.SHOPID=C.SHOPID AND A.erpOrderId=C.erpOrderId AND
			A.erpOrderNO=c.erpOrderNo AND A.OrderType=C.OrderType
                WHERE " + strWhere + " ";

            // Rows are ordered by the item row id (detailId, taken from B.id), newest item first.
            db.SortColumnNames = "detailId desc";

            db.PageSize = query.pageSize;
            // detailId is also the paging key, so it must stay unique per row of the derived
            // table.
            db.AddSelect("(" + strSql + ") A", "detailId");

            int rowCount;
            int pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            PageResult<List<RaldalinExtractOrderItemAllShareLog>> pageData = new PageResult<List<RaldalinExtractOrderItemAllShareLog>>
            {
                data = dt.ToEntitiyList<RaldalinExtractOrderItemAllShareLog>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = query.pageSize
            };
            return pageData;
        }

        /// <summary>
        /// 查询分享单据日志明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractOrderItemShareLog>> GetShareBillDetailLog(IDataBase db, QueryPageParam query)
        {
            // Lists the item rows of one bill: the keyword is an exact ErpProductNo match, and
            // indexId selects the header the items belong to.
            string strWhere = string.Format(" ShopId={0}", query.shopId);

            db.PageSize = query.pageSize;
            if (!string.IsNullOrWhiteSpace(query.keyword))

            {
                strWhere = strWhere + " and ErpProductNo = " + splitChar + "ErpProductNo";
                db.AddInParam("ErpProductNo", query.keyword ?? "");
            }
            // The dictionary key is "indexId", but the bound parameter and the SQL reference are
            // both "IndexId".
            if (query.dicWhere.Keys.Contains("indexId") && !string.IsNullOrEmpty(query.dicWhere["indexId"].ToString()))
            {
                strWhere = strWhere + " and IndexId = " + splitChar + "IndexId";
                db.AddInParam("IndexId", query.dicWhere["indexId"].ToString());
            }
            if (query.dicWhere.Keys.Contains("shareStatus") && !string.IsNullOrEmpty(query.dicWhere["shareStatus"].ToString()))
            {
                strWhere = strWhere + " and ShareStatus = " + splitChar + "shareStatus";
                db.AddInParam("shareStatus", query.dicWhere["shareStatus"].ToString());
            }

            // select * passes every column of the item log to the paged select, and ToEntitiyList
            // maps them onto RaldalinExtractOrderItemShareLog.
            string strSql = @" select *
                     from " + dbName + "qctextractorderitemsharelog a  WHERE " + strWhere;

            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.createTime desc";
            // Newest created rows come first; A.ID is the paging key.
            db.AddSelect("(" + strSql + ") A", "A.ID");
            int rowCount;
            int pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            PageResult<List<RaldalinExtractOrderItemShareLog>> pageData = new PageResult<List<RaldalinExtractOrderItemShareLog>>
            {
                data = dt.ToEntitiyList<RaldalinExtractOrderItemShareLog>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = query.pageSize
            };
            return pageData;
        }

        /// <summary>
        /// 预警sku日志记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractProductShareWarning>> GetShareProductWaringLog(IDataBase db, QueryPageParam query)
        {
            // Warnings are filtered on UpdateTime instead of CreateTime, while the sort below uses
            // createTime.
            string strWhere = string.Format(" ShopId={0}", query.shopId);

            db.PageSize = query.pageSize;
            if (query.dicWhere.Keys.Contains("sTime") && !string.IsNullOrEmpty(query.dicWhere["sTime"].ToString()))
            {
                strWhere = strWhere + " and UpdateTime >= " + splitChar + "sTime";
                db.AddInParam("sTime", DateTime.Parse(query.dicWhere["sTime"].ToString()));
            }
            if (query.dicWhere.Keys.Contains("eTime") && !string.IsNullOrEmpty(query.dicWhere["eTime"].ToString()))
            {
                strWhere = strWhere + " and UpdateTime <= " + splitChar + "eTime";
                db.AddInParam("eTime", DateTime.Parse(query.dicWhere["eTime"].ToString()));
            }
            // ShareRuleType works as a two-way switch, not an equality test: "3" converts to 3 and
            // keeps rows with ShareRuleType > 0, while "0", or any value that converts to 0 or
            // less, keeps rows with ShareRuleType = 0. No parameter is bound because the SQL text
            // is fixed.
            if (query.dicWhere.Keys.Contains("ShareRuleType") && !string.IsNullOrEmpty(query.dicWhere["ShareRuleType"].ToString()))
            {
                if (query.dicWhere["ShareRuleType"].ToString().ToInt32IfNull(0) > 0)
                {
                    strWhere = strWhere + @" and ShareRuleType > 0";
                }
                else
                {
                    strWhere = strWhere + @" and ShareRuleType = 0";
                }
            }
            // The bound value is the dictionary value itself, not its string form.
            if (query.dicWhere.Keys.Contains("ErpProductNo") && !string.IsNullOrEmpty(query.dicWhere["ErpProductNo"].ToString()))
            {
                strWhere = strWhere + " and ErpProductNo  = " + splitChar + "ErpProductNo";
                db.AddInParam("ErpProductNo", query.dicWhere["ErpProductNo"] ?? "");
            }
            // A substring match on the product name; the % signs are added in C# before binding.
            if (query.dicWhere.Keys.Contains("ErpProductName") && !string.IsNullOrEmpty(query.dicWhere["ErpProductName"].ToString()))
            {
                strWhere = strWhere + " and ErpProductName  like " + splitChar + "ErpProductName";
                db.AddInParam("ErpProductName", "%" + query.dicWhere["ErpProductName"] + "%");
            }
            // Here the check is IsNullOrEmpty, so a keyword of spaces still applies. The %
            // wrapping is done in SQL by joining '%' to the parameter, so the keyword matches
            // ErpProductNo exactly or ErpProductName as a substring.
            if (!string.IsNullOrEmpty(query.keyword))
            {
                strWhere = strWhere + " and (ErpProductNo  = " + splitChar + "keyword or ErpProductName  like  '%'+" + splitChar + "keyword+'%' )";
                db.AddInParam("keyword", query.keyword ?? "");
            }

            string strSql = @" select * from " + dbName + "qctextractproductsharewarning a  WHERE " + strWhere + " ";

            // Newest created warnings come first; A.id is the paging key.
            db.SortColumnNames = "a.createTime desc";
            db.AddSelect("(" + strSql + ") A", "A.id");

            int rowCount;
            int pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            PageResult<List<RaldalinExtractProductShareWarning>> pageData = new PageResult<List<RaldalinExtractProductShareWarning>>
            {
                data = dt.ToEntitiyList<RaldalinExtractProductShareWarning>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = query.pageSize
            };
            return pageData;
        }

        /// <summary>
        /// 查询库存分享日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractStockShareLog>> GetShareStockLog(IDataBase db, QueryPageParam query)
        {
            string strWhere = string.Format(" ShopId={0}", query.shopId);

            db.PageSize = query.pageSize;
            // A single keyword parameter is tested against four columns: an exact match on
            // WarehouseNo or ErpProductNo, and a substring match on WarehouseName or
            // ErpProductName.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                strWhere = strWhere + " and (WarehouseNo  = " + splitChar + "keyword or WarehouseName  like  '%'+" + splitChar + "keyword+'%'  or ErpProductNo=" + splitChar + @"keyword or  ErpProductName like  '%'+" + splitChar + "keyword+'%' )";
                db.AddInParam("keyword", query.keyword ?? "");
            }
            if (query.dicWhere.Keys.Contains("sTime") && !string.IsNullOrEmpty(query.dicWhere["sTime"].ToString()))
            {
                strWhere = strWhere + " and CreateTime >= " + splitChar + "sTime";
                db.AddInParam("sTime", DateTime.Parse(query.dicWhere["sTime"].ToString()));
            }
            if (query.dicWhere.Keys.Contains("eTime") && !string.IsNullOrEmpty(query.dicWhere["eTime"].ToString()))
            {
                strWhere = strWhere + " and CreateTime <= " + splitChar + "eTime";
                db.AddInParam("eTime", DateTime.Parse(query.dicWhere["eTime"].ToString()));
            }
            // This method looks up the key "ShareStatus", while the order-log readers look up
            // "shareStatus".
            if (query.dicWhere.Keys.Contains("ShareStatus") && !string.IsNullOrEmpty(query.dicWhere["ShareStatus"].ToString()))
            {
                strWhere = strWhere + " and ShareStatus = " + splitChar + "ShareStatus";
                db.AddInParam("ShareStatus", query.dicWhere["ShareStatus"].ToString());
            }
            // The dictionary key is "wareHouseName", but the bound parameter is "WarehouseName",
            // wrapped in % for a substring match.
            if (query.dicWhere.Keys.Contains("wareHouseName") && !string.IsNullOrEmpty(query.dicWhere["wareHouseName"].ToString()))
            {
                strWhere = strWhere + " and WarehouseName  like " + splitChar + "WarehouseName";
                db.AddInParam("WarehouseName", "%" + query.dicWhere["wareHouseName"] + "%");
            }
            if (query.dicWhere.Keys.Contains("ErpProductNo") && !string.IsNullOrEmpty(query.dicWhere["ErpProductNo"].ToString()))
            {
                strWhere = strWhere + " and ErpProductNo  = " + splitChar + "ErpProductNo";
                db.AddInParam("ErpProductNo", query.dicWhere["ErpProductNo"] ?? "");
            }
            if (query.dicWhere.Keys.Contains("ErpProductName") && !string.IsNullOrEmpty(query.dicWhere["ErpProductName"].ToString()))
            {
                strWhere = strWhere + " and ErpProductName  like " + splitChar + "ErpProductName";
                db.AddInParam("ErpProductName", "%" + query.dicWhere["ErpProductName"] + "%");
            }
            // With an explicit column list, only these columns reach RaldalinExtractStockShareLog.
            string strSql = @" select Id,ShopId,WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,
                    UnitName,Qty,ShareStatus,ShareRuleType,ShareRemark,WarningRemark,DataVersion,CreateTime  from " + dbName + "qctextractstocksharelog a  WHERE " + strWhere;

            db.SortColumnNames = "a.createTime desc";
            db.AddSelect("(" + strSql + ") A", "A.id");

            int rowCount;
            int pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            PageResult<List<RaldalinExtractStockShareLog>> pageData = new PageResult<List<RaldalinExtractStockShareLog>>
            {
                data = dt.ToEntitiyList<RaldalinExtractStockShareLog>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = query.pageSize
            };
            return pageData;
        }

        /// <summary>
        /// 忽略预警
        /// </summary>
        /// <param name="db"></param>
        /// <param name="handlerOperateObj"></param>
        /// <returns></returns>
        public virtual bool IgloreWarning(IDataBase db, RaldalinExtractProductShareWarning handlerOperateObj, int shopId)
        {
            // The row must match both the bound id and the shop id formatted into the text, so an
            // id that belongs to another shop changes nothing.
            db.AddInParam("id", handlerOperateObj.Id);
            // WarningRemark keeps its text and gains a '|' separator plus a fixed note, and
            // IsIgnore is set to 1.
            var strSql = string.Format(@"update {0}RaldalinExtractProductShareWarning set WarningRemark=WarningRemark+'|'+'手动设置忽略',IsIgnore=1 where id={1}id and shopid={2}", dbName, splitChar, shopId);

            // Returns what ExecSQL reports for the update.
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 保存手动操作
        /// </summary>
        /// <param name="db"></param>
        /// <param name="product2Dal"></param>
        /// <param name="shopId"></param>
        /// <param name="configJson"></param>
        /// <param name="handlerOperateObj"></param>
        /// <param name="IpAddress"></param>
        /// <returns></returns>
        public virtual ErpShareProductRules SaveHandleShareConfigChange(IDataBase db, IRaldalinExtractProduct product2Dal, int shopId, string configJson, HandChangeShareConfigDto handlerOperateObj, string IpAddress)
        {
            // Empty rule JSON stops the call before any transaction starts.
            if (string.IsNullOrEmpty(configJson))
            {
                throw new Exception("未设置数据分享个规则，不执行当前操作");
            }

            // The parsed rules are changed and returned but not saved by this method; the caller
            // receives the updated object.
            ErpShareProductRules configJsonObj = configJson.ParseFormJson<ErpShareProductRules>();

            try
            {
                // The selection delete, selection insert, remark update and optional order update
                // share one transaction; any exception rolls them back together and is then
                // rethrown.
                db.BeginTransaction();

                // When the rules already restrict to a product list, only this product's selection
                // row with the same IsIncludeReverse is deleted before it is re-added, so the
                // product ends with one row for that flag. Otherwise every selection row of the
                // shop with that flag is cleared and IsCheckProductArray is switched on, so the
                // shop's list for that flag then holds only this product.
                if (configJsonObj.IsCheckProductArray)
                {
                    db.AddInParam("ErpProductId", handlerOperateObj.BillItem.ErpProductId);
                    db.AddInParam("ShopId", shopId);

                    // IsIncludeReverse is formatted into the text, while ShopId and ErpProductId
                    // are bound parameters.
                    string strSql = string.Format(@"DELETE  FROM {0}qctextractproductselect WHERE ShopId={1}ShopId AND ErpProductId={2}ErpProductId and IsIncludeReverse={3}", dbName, splitChar, splitChar, handlerOperateObj.IsIncludeReverse);
                    db.ExecSQL(strSql);
                }
                else
                {
                    db.AddInParam("ShopId", shopId);

                    string strSql = string.Format(@"DELETE  FROM {0}qctextractproductselect WHERE ShopId={1}ShopId and IsIncludeReverse={2}", dbName, splitChar, handlerOperateObj.IsIncludeReverse);
                    db.ExecSQL(strSql);

                    configJsonObj.IsCheckProductArray = true;
                }

                // Uses the same db, so it runs while the transaction is open and its writes are
                // committed or rolled back with the steps here.
                AddNewProductToSelect(db, product2Dal, shopId, handlerOperateObj, IpAddress);

                //不管单据或是库存，都把当前单据状态修改为稍后分享
                if (handlerOperateObj.IsOperatCurrentBill)
                {
                    // The order row is updated only when the change is to apply to the current
                    // bill; the shop id is formatted into the text and IndexId is bound.
                    db.AddInParam("IndexId", handlerOperateObj.BillItem.IndexId);
                    // The subquery has to return at most one ErpOrderId for this IndexId. More
                    // than one row makes SQL Server raise an error, which rolls back the whole
                    // save. Only ErpOrderId and ShopId are matched.
                    string strSql = @"UPDATE " + dbName + @"qctextractorder SET IsSync=-1
                            WHERE ShopId=" + shopId + @" AND ErpOrderId=(SELECT ErpOrderId FROM " + dbName + @"qctextractordersharelog WHERE IndexId=" + splitChar + @"IndexId)
                           ";

                    db.ExecSQL(strSql);
                }

                db.CommitTransaction();
            }
            catch (Exception ex)
            {
                // The rollback comes before the rethrow, so a failed call leaves none of the steps
                // above applied.
                db.RollbackTransaction();
                throw ex;
            }

            // After commit, the SKU rule list on the returned object is replaced with an empty
            // list, so the rules handed back carry no per-SKU entries.
            configJsonObj.SKUShareRuleList = new List<ShareRuleSKU>();
            return configJsonObj;
        }

        /// <summary>
        /// Records the log row's product as a manual selection (OperateType 2, with the caller's IP
        /// address in Remark), then writes a note into the ShareRemark of the log row it came from.
        /// SaveHandleShareConfigChange calls it inside its transaction; called on its own, its two
        /// writes share no transaction.
        /// </summary>
        public virtual void AddNewProductToSelect(IDataBase db, IRaldalinExtractProduct product2Dal, int shopId, HandChangeShareConfigDto handlerOperateObj, string IpAddress)
        {
            product2Dal.AddRaldalinSyncProduct(db, shopId, new RaldalinProductSelectInfo()
            {
                Prec = handlerOperateObj.BillItem.ErpProductId,
                PUserCode = handlerOperateObj.BillItem.ErpProductNo,
                PFullName = handlerOperateObj.BillItem.ErpProductName,
                OperateTime = DateTime.Now,
                IsIncludeReverse = handlerOperateObj.IsIncludeReverse,
                Remark = IpAddress + ",手动设置",
                OperateType = 2
            });

            string strTable;
            string strTableNm;
            // OperateFrom picks the table the row id belongs to: 1 is the order-item log, 2 the
            // stock log and 3 the warning table. Any other value throws after the selection row
            // has been added, and in SaveHandleShareConfigChange the catch rolls that row back.
            switch (handlerOperateObj.OperateFrom)
            {
                case 1:
                    strTable = "qctextractorderitemsharelog";
                    strTableNm = "单据";
                    break;
                case 2:
                    strTable = "qctextractstocksharelog";
                    strTableNm = "库存";
                    break;
                case 3:
                    strTable = "qctextractproductsharewarning";
                    strTableNm = "数据";
                    break;
                default:
                    throw new Exception("未知操作来源");
            }

            // The remark is also stored on BillItem, so the caller sees it. Example:
            // IsIncludeReverse 1, IsOperatCurrentBill false and OperateFrom 2 give
            // "|已手动设置不分享,仅影响以后同步的库存"; any IsIncludeReverse other than 1 gives the 分享 wording.
            handlerOperateObj.BillItem.ShareRemark = "|已手动设置" + (handlerOperateObj.IsIncludeReverse == 1 ? "不分享" : "分享") + "," + (handlerOperateObj.IsOperatCurrentBill ? "当前单据稍后更新" : "仅影响以后同步的" + strTableNm);

            db.AddInParam("ShareRemark", handlerOperateObj.BillItem.ShareRemark);
            db.AddInParam("id", handlerOperateObj.BillItem.Id);

            // The update matches on ID alone and replaces the column's value instead of appending
            // to it.
            string strSql = "UPDATE " + dbName + strTable + " SET ShareRemark=" + splitChar + "ShareRemark WHERE ID=" + splitChar + "id";
            db.ExecSQL(strSql);
        }

        /// <summary>
        /// 增加单据分享日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderSharelog"></param>
        /// <param name="orderShareItemlog"></param>
        public virtual void AddShareLog(IDataBase db, List<RaldalinExtractOrderShareLog> orderSharelog, List<RaldalinExtractOrderItemShareLog> orderShareItemlog)
        {
            // Both lists must be non-null because Any() is called on them; an empty list skips its
            // block. Headers and items are written in two separate transactions, so one set can be
            // committed while the other is rolled back.
            if (orderSharelog.Any())
            {
                //分页批量处理，sql拼接太长执行会异常
                db.BeginTransaction();
                // Rows go in pages of ten, one INSERT … SELECT … UNION ALL statement per page.
                // Example: 23 headers give pages of 10, 10 and 3, and the fourth Skip(30) returns
                // nothing and ends the loop.
                int pageIndex = 1;
                int pageSize = 10;
                try
                {
                    while (true)
                    {
                        var pageList = orderSharelog.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                        if (pageList == null || !pageList.Any())
                        {
                            break;
                        }
                        // One opTime is bound per page, so every row in a page gets the same
                        // CreateTime, and different pages may differ.
                        db.AddInParam("opTime", DateTime.Now);

                        // The column order in this INSERT list must match the order of values in
                        // each select appended below.
                        StringBuilder strSql = new StringBuilder(@"insert into " + dbName + "RaldalinExtractOrderShareLog(ShopId,IndexId,OrderType,ErpOrderId,ErpOrderNo,ShareStatus,OriginalInfo,DataVersion,CreateTime)");
                        for (int i = 0; i < pageList.Count; i++)
                        {
                            var shareLog = pageList[i];
                            // Parameter names end in the row's position within the page (ShopId0
                            // to ShopId9), so the same names come back on every page.
                            db.AddInParam(string.Format("ShopId{0}", i), shareLog.ShopId);
                            db.AddInParam(string.Format("IndexId{0}", i), shareLog.IndexId);
                            db.AddInParam(string.Format("OrderType{0}", i), shareLog.OrderType);
                            db.AddInParam(string.Format("ErpOrderId{0}", i), shareLog.ErpOrderId);
                            db.AddInParam(string.Format("ErpOrderNo{0}", i), shareLog.ErpOrderNo);
                            db.AddInParam(string.Format("ShareStatus{0}", i), shareLog.ShareStatus);
                            // OriginalInfo is stored as "-" for every header row.
                            db.AddInParam(string.Format("OriginalInfo{0}", i), "-");
                            db.AddInParam(string.Format("DataVersion{0}", i), shareLog.DataVersion);
                            // Each row appends " select @ShopId0,…,@opTime union all " with
                            // splitChar before every name; the format arguments alternate
                            // splitChar and i, and the last one, {16}, is the splitChar before
                            // opTime.
                            strSql.Append(string.Format(" select {0}ShopId{1},{2}IndexId{3},{4}OrderType{5},{6}ErpOrderId{7},{8}ErpOrderNo{9},{10}ShareStatus{11},{12}OriginalInfo{13},{14}DataVersion{15},{16}opTime union all ", splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar));
                        }
                        // TrimEnd removes the trailing " union all " left by the last row before
                        // the statement runs.
                        db.ExecSQL(strSql.TrimEnd(" union all ").ToString());

                        pageIndex++;
                    }

                    db.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // A failure rolls back every header page written so far; nothing is rethrown,
                    // and the method goes on to the items.
                    db.RollbackTransaction();
                }
            }

            // Item rows use the same paging, but their table takes no OriginalInfo or DataVersion
            // column.
            if (orderShareItemlog.Any())
            {
                //分页批量处理，sql拼接太长执行会异常
                db.BeginTransaction();
                int pageIndex = 1;
                int pageSize = 10;
                try
                {
                    while (true)
                    {
                        var pageList = orderShareItemlog.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                        if (pageList == null || !pageList.Any())
                        {
                            break;
                        }
                        // The column order here must match the value order in each select appended
                        // below.
                        StringBuilder strSql = new StringBuilder(@"insert into " + dbName + "RaldalinExtractOrderItemShareLog(ShopId,IndexId,ErpProductId,ErpProductNo,ErpProductName ,UnitName,Qty,ShareStatus,ShareRuleType,ShareRemark,WarningRemark,CreateTime)");
                        db.AddInParam("opTime", DateTime.Now);

                        for (int i = 0; i < pageList.Count; i++)
                        {
                            var shareLog = pageList[i];
                            db.AddInParam(string.Format("ShopId{0}", i), shareLog.ShopId);
                            db.AddInParam(string.Format("IndexId{0}", i), shareLog.IndexId);

                            db.AddInParam(string.Format("ErpProductId{0}", i), shareLog.ErpProductId);
                            db.AddInParam(string.Format("ErpProductNo{0}", i), shareLog.ErpProductNo);

                            db.AddInParam(string.Format("ErpProductName{0}", i), shareLog.ErpProductName);
                            db.AddInParam(string.Format("UnitName{0}", i), shareLog.UnitName);

                            db.AddInParam(string.Format("Qty{0}", i), shareLog.Qty);
                            db.AddInParam(string.Format("ShareStatus{0}", i), shareLog.ShareStatus);

                            db.AddInParam(string.Format("ShareRuleType{0}", i), shareLog.ShareRuleType);
                            db.AddInParam(string.Format("ShareRemark{0}", i), shareLog.ShareRemark);

                            db.AddInParam(string.Format("WarningRemark{0}", i), shareLog.WarningRemark);

                            // This loop appends "union  all" with two spaces, and the TrimEnd
                            // below uses the same spacing, so the two strings must stay identical.
                            strSql.Append(string.Format(" select {0}ShopId{1},{2}IndexId{3},{4}ErpProductId{5},{6}ErpProductNo{7},{8}ErpProductName{9},{10}UnitName{11},{12}Qty{13},{14}ShareStatus{15},{16}ShareRuleType{17},{18}ShareRemark{19},{20}WarningRemark{21},{22}opTime union  all ", splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar));
                        }

                        db.ExecSQL(strSql.TrimEnd(" union  all ").ToString());

                        pageIndex++;
                    }

                    db.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // A failure rolls back all item pages of this call; nothing is rethrown.
                    db.RollbackTransaction();
                }
            }
        }

        /// <summary>
        /// Stock-log overload: the same ten-row paging in one transaction as the order logs, with
        /// warehouse columns added and OriginalInfo set to "-".
        /// </summary>
        public virtual void AddShareLog(IDataBase db, List<RaldalinExtractStockShareLog> orderSharelog)
        {
            if (orderSharelog.Any())
            {
                //分页批量处理，sql拼接太长执行会异常
                db.BeginTransaction();
                int pageIndex = 1;
                int pageSize = 10;
                try
                {
                    while (true)
                    {
                        var pageList = orderSharelog.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                        if (pageList == null || !pageList.Any())
                        {
                            break;
                        }
                        db.AddInParam("opTime", DateTime.Now);
                        // The column order in this INSERT list must match the value order built
                        // from the two Format calls below.
                        StringBuilder strSql = new StringBuilder(@"insert into " + dbName + "RaldalinExtractStockShareLog(ShopId,WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,UnitName,Qty,ShareStatus,ShareRuleType,ShareRemark,WarningRemark,OriginalInfo,DataVersion,CreateTime)");
                        for (int i = 0; i < pageList.Count; i++)
                        {
                            var shareLog = pageList[i];
                            db.AddInParam(string.Format("ShopId{0}", i), shareLog.ShopId);
                            db.AddInParam(string.Format("WarehouseId{0}", i), shareLog.WarehouseId);
                            db.AddInParam(string.Format("WarehouseNo{0}", i), shareLog.WarehouseNo);

                            db.AddInParam(string.Format("WarehouseName{0}", i), shareLog.WarehouseName);
                            db.AddInParam(string.Format("ErpProductId{0}", i), shareLog.ErpProductId);
                            db.AddInParam(string.Format("ErpProductNo{0}", i), shareLog.ErpProductNo);

                            db.AddInParam(string.Format("ErpProductName{0}", i), shareLog.ErpProductName);
                            db.AddInParam(string.Format("UnitName{0}", i), shareLog.UnitName);

                            db.AddInParam(string.Format("Qty{0}", i), shareLog.Qty);
                            db.AddInParam(string.Format("ShareStatus{0}", i), shareLog.ShareStatus);

                            db.AddInParam(string.Format("ShareRuleType{0}", i), shareLog.ShareRuleType);
                            db.AddInParam(string.Format("ShareRemark{0}", i), shareLog.ShareRemark);

                            db.AddInParam(string.Format("WarningRemark{0}", i), shareLog.WarningRemark);
                            db.AddInParam(string.Format("OriginalInfo{0}", i), "-");

                            db.AddInParam(string.Format("DataVersion{0}", i), shareLog.DataVersion);
                            // The select list is built from two Format calls because it has more
                            // columns; placeholders alternate splitChar and i, and the second call
                            // ends with the splitChar before opTime.
                            strSql.Append(string.Format(" select  {0}ShopId{1},{2}WarehouseId{3},{4}WarehouseNo{5},{6}WarehouseName{7},{8}ErpProductId{9},{10}ErpProductNo{11},{12}ErpProductName{13},", splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i) + string.Format(@"{0}UnitName{1},{2}Qty{3},{4}ShareStatus{5},{6}ShareRuleType{7},{8}ShareRemark{9},{10}WarningRemark{11},{12}OriginalInfo{13},{14}DataVersion{15},{16}opTime union all ", splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar, i, splitChar));
                        }
                        db.ExecSQL(strSql.TrimEnd(" union all ").ToString());

                        pageIndex++;
                    }

                    db.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // A failure rolls back every page of this call; nothing is rethrown.
                    db.RollbackTransaction();
                }
            }
        }
    }
}
