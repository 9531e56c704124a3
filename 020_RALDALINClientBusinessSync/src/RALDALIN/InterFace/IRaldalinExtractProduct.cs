/*
 * Maintains the RaldalinExtractProductSelect table, which is the per-shop list of ERP products
 * chosen for upload, and marks extracted orders and stock for re-extraction. Every method works on
 * an IDataBase supplied by the caller. Each value is registered with AddInParam and then
 * referenced in the SQL text as splitChar plus the same name, so every AddInParam must come before
 * the ExecSQL or query that uses it. Selection rows are scoped by ShopId and IsIncludeReverse, and
 * the bulk adds delete matching product ids before inserting so that products are replaced. Table
 * names take the DBName prefix, which subclasses can override.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 要上传商品
    /// </summary>
    public class IRaldalinExtractProduct
    {
        /// <summary>
        /// Prepended directly to every table name in the SQL built here; the empty default leaves
        /// names unqualified, and an override must include any separator it needs.
        /// </summary>
        protected virtual string DBName { get { return ""; } }
        protected virtual string splitChar { get { return "@"; } }
        /// <summary>
        /// 添加需要上传的商品--先删除
        /// </summary>
        /// <returns></returns>
        public virtual bool AddRaldalinSyncProduct(IDataBase db, int shopId, List<RaldalinProductSelectInfo> ptypeInfos)
        {
            // Rows are inserted ten per statement; for 25 products the loop below runs three times
            // with 10, 10 and 5 rows, then stops when Skip returns an empty list.
            int pageIndex = 0, pageSize = 10;
            // One transaction covers the delete and every insert page, so a failed page also
            // undoes the delete.
            db.BeginTransaction();

            try
            {
                //删除[重要]
                var deleteIdParams = new List<string>();
                // Each product's Prec is bound as DelPrec{j}, giving an IN list such as
                // @DelPrec0,@DelPrec1,@DelPrec2 for three products; the DelPrec names stay apart
                // from the Prec{i} names used by the inserts.
                for (int j = 0; j < ptypeInfos.Count; j++)
                {
                    db.AddInParam(string.Format("DelPrec{0}", j), ptypeInfos[j].Prec);
                    deleteIdParams.Add(string.Format("{0}DelPrec{1}", splitChar, j));
                }
                // The first product's IsIncludeReverse decides which rows are deleted for all of
                // them, so the list is expected to share one value; a missing first item gives 0.
                DeleteRaldalinSyncProduct(db, shopId, string.Join(",", deleteIdParams), ptypeInfos?.FirstOrDefault()?.IsIncludeReverse ?? 0);
                List<RaldalinProductSelectInfo> showPtype;
                while ((showPtype = ptypeInfos.Skip(pageIndex * pageSize).Take(pageSize).ToList()) != null && showPtype.Any())
                {
                    StringBuilder strSql = new StringBuilder();
                    // All rows of one page share a single operateTime value, taken once per page.
                    db.AddInParam("operateTime", DateTime.Now);
                    for (int i = 0; i < showPtype.Count; i++)
                    {
                        RaldalinProductSelectInfo productInfo = showPtype[i];
                        // The INSERT header is written only before the first row, because strSql
                        // is created afresh for each page.
                        if (string.IsNullOrEmpty(strSql.ToString()))
                        {
                            strSql.Append("insert into  " + DBName + "RaldalinExtractProductSelect(ErpProductId, ErpProductNo, ErpProductName, ShopId, OperateTime,OperateType,Remark,IsIncludeReverse)");
                        }
                        // Parameter indexes restart at 0 on every page, so the names Prec0 to
                        // Prec9 are reused by each page's statement.
                        db.AddInParam(string.Format("PUserCode{0}", i), productInfo.PUserCode);
                        db.AddInParam(string.Format("Prec{0}", i), productInfo.Prec);
                        db.AddInParam(string.Format("shopId{0}", i), shopId);
                        db.AddInParam(string.Format("PFullName{0}", i), productInfo.PFullName);
                        db.AddInParam(string.Format("OperateType{0}", i), productInfo.OperateType);
                        db.AddInParam(string.Format("Remark{0}", i), productInfo.Remark);
                        db.AddInParam(string.Format("IsIncludeReverse{0}", i), productInfo.IsIncludeReverse);
                        // Each row becomes a SELECT of placeholders joined by UNION ALL, forming
                        // INSERT ... SELECT row0 UNION ALL SELECT row1 ... The values map in order
                        // to ErpProductId, ErpProductNo and ErpProductName, so Prec fills
                        // ErpProductId and PUserCode fills ErpProductNo.
                        strSql.Append(string.Format(" select  {0}Prec{1}, {2}PUserCode{3}, {4}PFullName{5} ,{6}shopId{7},{8}operateTime,{9}OperateType{10},{11}Remark{12},{13}IsIncludeReverse{14} union all ",
                        splitChar, i, splitChar, i, splitChar, i, splitChar, i,
                         splitChar, splitChar, i,
                         splitChar, i,
                         splitChar, i));
                    }
                    // The trailing " union all" is trimmed before execution. On failure the
                    // transaction is rolled back and false is returned.
                    if (!db.ExecSQL(strSql.TrimEnd(" union all ").ToString()))
                    {
                        db.RollbackTransaction();
                        return false;
                    }
                    pageIndex++;
                }

                db.CommitTransaction();

            }
            catch (Exception e)
            {
                // An exception anywhere, including in the delete, rolls back the whole batch and
                // is reported only as false.
                db.RollbackTransaction();
                return false;
            }
            // Returns true only when every page was inserted and the transaction committed.
            return true;
        }
        /// <summary>
        /// 添加需要上传的商品
        /// </summary>
        /// <returns></returns>
        public virtual bool AddRaldalinSyncProduct(IDataBase db, int shopId, RaldalinProductSelectInfo productInfo)
        {
            StringBuilder strSql = new StringBuilder();
            // Inserts a single row with a VALUES clause; there is no transaction and no delete
            // beforehand.
            strSql.Append("insert into  " + DBName + "RaldalinExtractProductSelect(ErpProductId, ErpProductNo, ErpProductName, ShopId, OperateTime,OperateType,Remark,IsIncludeReverse) values ");
            db.AddInParam("PUserCode", productInfo.PUserCode);
            db.AddInParam("Prec", productInfo.Prec);
            db.AddInParam("shopId", shopId);
            db.AddInParam("PFullName", productInfo.PFullName);
            db.AddInParam("OperateType", productInfo.OperateType);
            db.AddInParam("Remark", productInfo.Remark);
            db.AddInParam("IsIncludeReverse", productInfo.IsIncludeReverse);

            db.AddInParam("operateTime", DateTime.Now);
            // Uses the same column mapping as the bulk insert: Prec goes to ErpProductId and
            // PUserCode to ErpProductNo.
            strSql.Append("(" + splitChar + "Prec, " + splitChar + "PUserCode, " + splitChar + "PFullName ," + splitChar + "shopId," + splitChar + "operateTime," + splitChar + "OperateType," + splitChar + "Remark," + splitChar + "IsIncludeReverse)");

            return db.ExecSQL(strSql.TrimEnd(",").ToString()).ToInt32IfNull(0) > 0;
        }
        /// <summary>
        /// 删除一批要上传的商品
        /// </summary>
        /// <param name="pIds">prec,</param>
        /// <returns></returns>
        public virtual bool DeleteRaldalinSyncProduct(IDataBase db, int shopId, string pIds,int IsIncludeReverse)
        {
            // pIds is written into the IN clause as given, so it must already be SQL text, such as
            // the placeholder list built by AddRaldalinSyncProduct with its parameters added
            // beforehand; shopId and IsIncludeReverse are inlined as numbers.
            string strSql = string.Format("delete from {0}RaldalinExtractProductSelect where shopId = {1} and ErpProductId in ({2}) and IsIncludeReverse={3}",
                DBName, shopId, pIds, IsIncludeReverse);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 添加要上传的商品----使用外部传来的ShareProdutInfo类
        /// </summary>
        /// <param name="shopId">店铺Id</param>
        /// <returns></returns>
        public virtual bool AddRaldalinSyncProducts(IDataBase db, int shopId, List<global::RALDALIN.Client.Model.ErpProductShare.ShareProdutInfo> productInfos, bool isClearUpload)
        {
            StringBuilder strSql = new StringBuilder();
            StringBuilder pTypeIdSql = new StringBuilder();
            // The first item's IsIncludeReverse is used both for the delete and for every inserted
            // row.
            int? IsIncludeReverse = productInfos.FirstOrDefault()?.IsIncludeReverse;
            //删除[重要]
            string strSql1 = isClearUpload ?
                string.Format("delete from {0}RaldalinExtractProductSelect where shopId={1} AND isIncludeReverse={2}", DBName, shopId, IsIncludeReverse)
                : string.Format("delete from {0}RaldalinExtractProductSelect where shopId={1} AND isIncludeReverse={2} and ErpProductId in(", DBName, shopId, IsIncludeReverse);

            string insert1 = "insert into  " + DBName + "RaldalinExtractProductSelect(ErpProductId, ErpProductNo, ErpProductName, ShopId, OperateTime,OperateType,Remark,IsIncludeReverse)";
            int splitCount = 100;
            // The full clear runs once before any insert, and strSql1 is emptied because the batch
            // statements no longer need it.
            if (isClearUpload)
            {
                db.ExecSQL(strSql1);
                strSql1 = "";
            }
            for (int i = 0, l = productInfos.Count; i < l; i++)
            {
                global::RALDALIN.Client.Model.ErpProductShare.ShareProdutInfo productInfo = productInfos[i];
                // Parameter names use the index over the whole list, so the names stay distinct
                // across batches.
                db.AddInParam(string.Format("PUserCode{0}", i), productInfo.ErpProductCode);
                db.AddInParam(string.Format("Prec{0}", i), productInfo.ProductId);
                db.AddInParam(string.Format("PFullName{0}", i), productInfo.ErpProductName);
                if (!isClearUpload)
                {
                    pTypeIdSql.Append(string.Format("{0}Prec{1},", splitChar, i));
                }
                // OperateType 1 and Remark '批量导入' are written as literals, as are shopId and
                // IsIncludeReverse; only the product fields and operateTime are parameters.
                strSql.Append(string.Format(" select  {0}Prec{1}, {2}PUserCode{3}, {4}PFullName{5} ,{6},{7}operateTime,1,'批量导入',{8}  union all",
                splitChar, i, splitChar, i, splitChar, i, shopId, splitChar,IsIncludeReverse
                ));
                // A batch runs when i is a multiple of 100 or is the last item. For 250 items the
                // statements hold row 0, rows 1–100, rows 101–200 and rows 201–249, since 0 % 100
                // is 0.
                if ((i % splitCount == 0) || i == (l - 1))
                {
                    db.AddInParam("operateTime", DateTime.Now);
                    // Without isClearUpload the text is a delete for exactly this batch's Prec
                    // placeholders, a semicolon, and then the insert, all sent in one ExecSQL
                    // call.
                    string strsql11 = (isClearUpload ? "" : strSql1 + pTypeIdSql.TrimEnd(",").ToString() + ");") + insert1 + strSql.TrimEnd("union all").ToString();
                    db.ExecSQL(strsql11);
                    strSql.Clear();
                    pTypeIdSql.Clear();
                }
            }

            // The result is true once the loop ends; the values returned by the ExecSQL calls are
            // not examined.
            return true;
        }
        /// <summary>
        /// 获取要分享商品列表
        /// </summary>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinProductSelectInfo>> GetRaldalinSyncProductList(IDataBase db, QueryPageParam query)
        {
            db.AddInParam("shopId", query.shopId);
            string strSql = @"select 
                ID, erpProductId as PtypeID, erpProductNo as PUserCode, ErpProductName as PFullName, shopId , OperateTime,OperateType,Remark
                from " + DBName + @"RaldalinExtractProductSelect 
                where shopId=" + splitChar + "shopId ";

            // The IsIncludeReverse filter is read from dicWhere and inlined, with -1 passed to
            // ToInt32IfNull as the fallback.
            strSql += string.Format(" and IsIncludeReverse={0} ", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // A keyword matches product names that contain it, or a product number equal to
                // it.
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("ErpProductNo", query.keyword);
                strSql += " and (ErpProductName like " + splitChar + "ErpProductName or erpProductNo=" + splitChar + "ErpProductNo)";
            }
            db.PageSize = query.pageSize;
            // The filtered query becomes the derived table y, and paging runs over it with
            // y.PtypeID passed to AddSelect and db.PageSize set just above.
            db.AddSelect("(" + strSql + ")y", "y.PtypeID");



            int pageCount, rowCount;
            // rowCount and pageCount come back through out parameters in this order and are copied
            // into the result with the requested page size.
            var dtList = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<RaldalinProductSelectInfo>>
            {
                data = dtList.ToEntitiyList<RaldalinProductSelectInfo>(),
                rowCount = rowCount,
                pageSize = query.pageSize,
                pageCount = pageCount
            };
        }

        public virtual List<string> GetRaldalinSyncProductListCheckedProductIds(IDataBase db, QueryPageParam query)
        {
            // Returns each distinct selected ErpProductId for the shop and flag as a string,
            // without paging; an empty table gives an empty list.
            string strSql = string.Format("SELECT  distinct ErpProductId from {0}RaldalinExtractProductSelect where shopId = {1}ShopId and  IsIncludeReverse ={2}"
                , DBName, splitChar, query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            db.AddInParam("ShopId", query.shopId);
            var dt = db.GetDataTable(strSql);
            var productIds = new List<string>();
            foreach (System.Data.DataRow item in dt.Rows)
            {
                productIds.Add(item["ErpProductId"].ToString());
            }

            return productIds;
        }

        public virtual void TriggerExtractUnShareBill(IDataBase db, int shopId, List<string> erpProductNames)
        {
            const string queryFormateDate = "{0:yyyy-MM-dd}";
            // Only orders whose BillDate is within 45 days before today are reset; the cutoff is
            // written into the SQL as a yyyy-MM-dd literal.
            var date = string.Format(queryFormateDate, DateTime.Now.Date.AddDays(-45));
            string msg = "手动设置为删除状态，重新抽取";
            // A reset sets IsSync to -1 with the message, for the shop's orders whose ShareStatus
            // is 0 or 2 and whose IsSync is not already negative.
            string sql = $@"   
                        UPDATE {DBName}RaldalinExtractOrder SET IsSync=-1,Message='{msg}' WHERE 
                        ShopId={shopId} AND ShareStatus in (0,2) AND BillDate>='{date}'  and IsSync>=0";
            //如果商品个数比较多大于50个，则不按商品名称过滤了，直接按条件过滤
            if (erpProductNames.Count >= 50)
            {
                // With 50 or more names every qualifying order of the shop is reset; 49 names
                // still take the name-filtered path.
                db.ExecSQL(sql);
                return;
            }
            var paramSqls = new List<string>();
            //按商品名称过滤
            for (var i = 0; i < erpProductNames.Count; i++)
            {
                // Empty names are skipped but keep their index, so the parameters can run p0, p2
                // with no p1.
                if (string.IsNullOrEmpty(erpProductNames[i])) continue;
                db.AddInParam($"p{i}", erpProductNames[i]);
                // The placeholder text is prefix + "p{i}", matching the parameter added as
                // "p{i}"; binding depends on GetParameterPrefix returning the prefix that
                // AddInParam's names expect.
                paramSqls.Add($"{db.GetParameterPrefix()}p{i}");
            }
            // An order is kept only if a share log row created in the same 45-day window has an
            // item whose erpProductName is in the list; the outer shop, status, date and IsSync
            // conditions still apply.
            sql = $@"   
                        UPDATE {DBName}RaldalinExtractOrder SET IsSync=-1,Message='{msg}' WHERE 
                         ErpOrderId in ( 
                                                select distinct a.ErpOrderId from {DBName}RaldalinExtractOrderShareLog a
                                                inner join {DBName}RaldalinExtractOrderItemShareLog b on a.IndexId=b.IndexId 
                                                WHERE b.erpProductName IN ({string.Join(",", paramSqls)}) and A.CREATETIME>='{date}'
                                        )  AND 
                        ShopId={shopId} AND ShareStatus in (0,2) AND BillDate>='{date}'  and IsSync>=0;
                ";
            db.ExecSQL(sql);
        }

        public virtual void TriggerExtractUnShareStock(IDataBase db, int shopId, List<string> erpProductNames)
        {
            string msg = "手动设置为删除状态，重新抽取";
            string sql = $" " +
                $"UPDATE {DBName}RaldalinExtractStock " +
                $"SET IsSync=-1,Message='{msg}' " +
                $"WHERE ShopId={shopId} AND ShareStatus IN (0,2) and IsSync>=0";
            // The stock threshold differs from the order one: 100 names are still filtered by
            // name, 101 reset every qualifying stock row of the shop, and no date limit applies
            // here.
            if (erpProductNames.Count > 100)
            {
                db.ExecSQL(sql);
                return;
            }
            var paramSqls = new List<string>();
            for (var i = 0; i < erpProductNames.Count; i++)
            {
                if (string.IsNullOrEmpty(erpProductNames[i])) continue;
                db.AddInParam($"p{i}", erpProductNames[i]);
                paramSqls.Add($"{db.GetParameterPrefix()}p{i}");
            }
            // The name filter is appended to the shared WHERE clause, so the shop, status and
            // IsSync conditions stay in force.
            sql = $"{sql} and ErpProductName IN ({string.Join(",", paramSqls)})";
            db.ExecSQL(sql);
        }
    }
}
