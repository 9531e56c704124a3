/*
 * Oracle storage for a shop's selected ERP products, plus a call that flags recent orders for
 * re-extraction. Values are registered on the shared db object with AddInParam before the SQL that
 * names them runs. That SQL refers to each one as ":" plus its name. AddRaldalinSyncProduct
 * replaces the selection inside one transaction, inserting in pages of 10 rows.
 * AddRaldalinSyncProducts sends anonymous PL/SQL blocks that hold an optional delete and then an
 * insert. TriggerExtractUnShareBill sets IsSync to -1 on orders within the last 45 days, either
 * for the whole shop or only for orders touching the named products.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using System.Linq;
using System.Text;
using Unity;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.ErpProductShare;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Oracle
{
    public class RaldalinExtractProduct: IRaldalinExtractProduct
    {
        /// <summary>
        /// ":" is Oracle's bind-variable marker, so a parameter named Prec0 appears in the SQL as
        /// ":Prec0".
        /// </summary>
        protected override string splitChar
        {
            get { return ":"; }
        }

        /// <summary>
        /// 商品选择插入（批量）
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, List<RaldalinProductSelectInfo> ptypeInfos)
        {
            // Page k covers items k*10 through k*10+9. With 23 items, pages 0, 1 and 2 hold 10, 10
            // and 3 rows, and page 3 comes back empty and ends the loop.
            int startpage = 0;//开始页  
            int pagesize = 10;//每页显示记录数
            // The transaction is opened before the delete so that the old rows are removed and the
            // new rows inserted as one unit.
            db.BeginTransaction();
            try
            {
                #region 清除原有数据
                // The old rows are matched by the incoming Prec values. IsIncludeReverse comes
                // from the first item only, and falls back to 0 when there is none.
                DeleteRaldalinSyncProduct(db, shopId, ptypeInfos.Select(n=>n.Prec).ToJoinSqlString(),ptypeInfos?.FirstOrDefault()?.IsIncludeReverse??0);
                #endregion
                while (true)
                {
                    // ToList never returns null, so in practice only the Any test stops the loop.
                    List<RaldalinProductSelectInfo> nextSKUs = ptypeInfos.Skip(startpage * pagesize).Take(pagesize).ToList();//取出当前页数据
                    if (!(nextSKUs != null && nextSKUs.Any()))
                    {
                        break;
                    }

                    StringBuilder trySql;
                    trySql = new StringBuilder(); ;

                    // One operateTime value is bound per page and shared by every row on that
                    // page.
                    db.AddInParam("operateTime", DateTime.Now);
                    for (int j = 0; j < nextSKUs.Count; j++)
                    {
                        var nextSKU = nextSKUs[j];
                        // The INSERT header is written only once per page, in front of the first
                        // SELECT.
                        if (string.IsNullOrEmpty(trySql.ToString()))
                        {
                            trySql.Append("insert into  "+DBName+ "RaldalinExtractProductSelect(ErpProductId, ErpProductNo, ErpProductName, ShopId, OperateTime,OperateType,Remark,IsIncludeReverse)");
                        }
                        //上传
                        db.AddInParam(String.Format("PUserCode{0}", j), nextSKU.PUserCode);
                        // Parameter names restart at 0 on every page, so each page binds the same
                        // names Prec0..Prec9 again.
                        db.AddInParam(String.Format("Prec{0}", j), nextSKU.Prec);
                        db.AddInParam(String.Format("shopId{0}", j), shopId);
                        db.AddInParam(String.Format("PFullName{0}", j), nextSKU.PFullName);
                        db.AddInParam(String.Format("OperateType{0}", j), nextSKU.OperateType);
                        db.AddInParam(String.Format("Remark{0}", j), nextSKU.Remark);
                        db.AddInParam(String.Format("IsIncludeReverse{0}", j), nextSKU.IsIncludeReverse);
                        
                        // Each row becomes "SELECT ... FROM DUAL", and the rows are joined with
                        // UNION ALL to form a multi-row INSERT ... SELECT. By column position,
                        // Prec feeds ErpProductId and PUserCode feeds ErpProductNo.
                        trySql.Append($" select " +
                            $" {splitChar}Prec{j}," +
                            $" {splitChar}PUserCode{j}," +
                            $" {splitChar}PFullName{j} ," +
                            $"{splitChar}shopId{j}," +
                            $"{splitChar}operateTime," +
                            $"{splitChar}OperateType{j}," +
                            $"{splitChar}Remark{j}," +
                            $"{splitChar}IsIncludeReverse{j} " +
                            $"FROM DUAL union all ");

                    }
                    // The trailing " union all " is cut off so the statement ends on the last
                    // SELECT.
                    var insertSql = trySql.TrimEnd(" union all ").ToString();
                    var taskInsert = db.ExecSQL(insertSql);
                    if(!taskInsert)
                    {
                        // A failed page rolls back everything done so far, the delete included,
                        // and reports failure.
                        db.RollbackTransaction();
                        return false;

                    }

                
                    startpage++;
                }
                // The commit happens only after every page has been inserted. An empty list still
                // runs the delete and commits it.
                db.CommitTransaction();
            }
             catch (Exception )
            {
                db.RollbackTransaction();
                // An exception is rolled back and reports failure.
                return false;
            }
            return true;
        }
        /// <summary>
        ///  商品选择插入（批量）
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="productInfos"></param>
        /// <param name="isClearUpload">只需清空后再上传</param>
        /// <returns></returns>
        public override bool AddRaldalinSyncProducts(IDataBase db, int shopId, List<ShareProdutInfo> productInfos, bool isClearUpload)
        {
            var strSql = new StringBuilder();
            var strSql1 = new StringBuilder();
            // The reverse flag is taken from the first product and placed in the SQL as literal
            // text.
            var isIncludeReverse = productInfos.FirstOrDefault()?.IsIncludeReverse;
            
            // In clear mode, the delete removes every selection the shop has under that flag.
            // Otherwise the text is left open at "in(" so that each chunk can close it with its
            // own Prec binds.
            var deleteSql = isClearUpload ? $"delete from {DBName}RaldalinExtractProductSelect where shopId={shopId} AND isIncludeReverse={isIncludeReverse}  " : $"delete from {DBName}RaldalinExtractProductSelect where shopId={shopId} AND isIncludeReverse={isIncludeReverse}  and ErpProductId in(";
            var fix = "insert into  " + DBName + "RaldalinExtractProductSelect(ErpProductId, ErpProductNo, ErpProductName, ShopId, OperateTime,OperateType,Remark,IsIncludeReverse)";
            int count = 100;//设置执行记录条数

            // The full clear runs once, before any insert, and deleteSql is then emptied so the
            // chunks do not repeat it.
            if (isClearUpload)
            {
                db.ExecSQL(deleteSql);
                deleteSql = "";
            }
            for (int i = 0, n = productInfos.Count; i < n; i++)
            {
                var nextSKU = productInfos[i];
                //上传
                db.AddInParam(String.Format("PUserCode{0}", i), nextSKU.ErpProductCode);
                db.AddInParam(String.Format("Prec{0}", i), nextSKU.ProductId);
                db.AddInParam(String.Format("PFullName{0}", i), nextSKU.ErpProductName);

                #region 拼接条件
                if (!isClearUpload)
                {
                    // Collects ":Prec{i}," entries for this chunk's delete list.
                    strSql1.Append($"{splitChar}Prec{i},");
                }
                #endregion

                // ShopId is written inline, OperateType is fixed at 1, and Remark at '批量导入'.
                strSql.Append($" select " +
                    $" {splitChar}Prec{i}," +
                    $" {splitChar}PUserCode{i}," +
                    $" {splitChar}PFullName{i} ," +
                    $"{shopId}," +
                    $"{splitChar}operateTime,1,'批量导入',{isIncludeReverse} " +
                    $" from dual union all");
                // A chunk is flushed when i is a multiple of 100 or is the last index. For 250
                // items, flushes happen at i = 0, 100, 200 and 249, sending 1, 100, 100 and 49
                // rows.
                if (i % count == 0 || i == n - 1)
                {
                    db.AddInParam("operateTime", DateTime.Now);
                    // Each flush wraps the chunk's optional delete and its insert in a "begin ...
                    // end;" block. Parameter names use the running index i, so they stay distinct
                    // across chunks.
                    db.ExecSQL($"begin \r\n{(isClearUpload?"":deleteSql + strSql1.TrimEnd(",").ToString() + $");\r\n")}" + fix + strSql.TrimEnd("union all").ToString() + $";\r\n end ;");

                    //执行完毕，重新清空
                    strSql.Clear();
                    // Clearing both builders starts the next chunk's SQL from nothing. The db
                    // parameters themselves are left untouched here.
                    strSql1.Clear();

                }
            }
            
            // The method reports true no matter what ExecSQL returned.
            return true;
        }
        public override void TriggerExtractUnShareBill(IDataBase db,int shopId, List<string> erpProductNames)
        {
            // The mask supplies only the date, so the window starts at midnight 45 days before
            // today.
            var dateFormat = "TO_DATE('{0:yyyy-MM-dd}', 'yyyy-mm-dd hh24:mi:ss')"; ;
            var startDate = string.Format(dateFormat, DateTime.Now.Date.AddDays(-45));
            var message = "手动设置为删除状态，重新抽取";
            // Targets orders for this shop whose ShareStatus is 0 or 2, whose BillDate falls
            // within the window and whose IsSync is at least 0. Each is set to IsSync = -1 with
            // the message above.
            var strQuery = $@"   
                        UPDATE {DBName}RaldalinExtractOrder SET IsSync=-1,Message='{message}' WHERE 
                        ShopId={shopId} AND ShareStatus in (0,2) AND BillDate>={startDate}  and IsSync>=0";

            //清空的商品项超过50条，执行全部清空
            if (erpProductNames.Count >= 50)
            {
                db.ExecSQL(strQuery);
            }
            else
            {
                //条件商品项快照
                var proNameInParams = new List<string>();
                for (var i = 0; i < erpProductNames.Count; i++)
                {
                    // Empty names are skipped, which leaves gaps in the numbering: ["A", "", "B"]
                    // binds p0 and p2.
                    if (!string.IsNullOrEmpty(erpProductNames[i]))
                    {
                        db.AddInParam($"p{i}", erpProductNames[i]);
                        // The marker here comes from GetParameterPrefix, not from splitChar.
                        proNameInParams.Add($"{db.GetParameterPrefix()}p{i}");
                    }
                }

                // Only orders that have a share log created within the window, and an item line
                // whose erpProductName is in the list, are flagged.
                strQuery = $@"   
                        UPDATE {DBName}RaldalinExtractOrder SET IsSync=-1,Message='{message}' WHERE 
                         ErpOrderId in ( 
                                                select distinct a.ErpOrderId from {DBName}RaldalinExtractOrderShareLog a
                                                inner join {DBName}RaldalinExtractOrderItemShareLog b on a.IndexId=b.IndexId 
                                                WHERE b.erpProductName IN ({string.Join(",", proNameInParams)}) and A.CREATETIME>={startDate}
                                        )  AND 
                        ShopId={shopId} AND ShareStatus in (0,2) AND BillDate>={startDate}  and IsSync>=0
                ";
                db.ExecSQL(strQuery);
            }
        }
    }





}
