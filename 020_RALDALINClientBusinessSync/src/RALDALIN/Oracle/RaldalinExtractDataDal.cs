/*
 * Maintains a shop's Oracle extract tables. It inserts and updates share-warning rows in pages of
 * ten. It resets the sync status of extracted orders and stock, and moves rows marked deleted back
 * to the no-share-needed status. It also deletes old share logs and a shop's extracted stock. Most
 * statements are built as text with the DBName table prefix. User-supplied values are bound as
 * named ':' parameters through db.AddInParam before a single db.ExecSQL call. The three paging
 * methods run all their pages inside one transaction opened on db.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ErpProductShare;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Oracle
{
    public class RaldalinExtractDataDal : IRaldalinExtractDataDal
    {
        /// <summary>
        /// Adds nothing of its own: the base implementation runs unchanged with the same arguments.
        /// </summary>
        public override void SyncWarningProducts(IDataBase db, List<RaldalinExtractProductShareWarning> warningProducts)
        {
            base.SyncWarningProducts(db, warningProducts);
        }

        /// <summary>
        /// Inserts the rows ten at a time, sending one INSERT ... SELECT ... FROM DUAL union all
        /// ... statement per page. With 23 rows, page 1 takes indexes 0-9, page 2 takes 10-19 and
        /// page 3 takes 20-22. Page 4 is empty and ends the loop, so an empty list only opens and
        /// commits the transaction.
        /// </summary>
        protected override void BatchInserWarningData(IDataBase db, List<RaldalinExtractProductShareWarning> needInsertList)
        {
            // All pages share one transaction, so any failing page rolls back the pages already
            // inserted; the exception then goes on to the caller.
            db.BeginTransaction();
            int page = 1;
            const int pageSize = 10;
            try
            {
                while (true)
                {
                    var dataList = needInsertList.Skip((page - 1) * pageSize).Take(pageSize).ToList();
                    if (dataList == null || !dataList.Any())
                    {
                        break;
                    }
                    // A single opTime per page feeds both CreateTime and UpdateTime of every row
                    // in that page, so rows of one page share one timestamp.
                    db.AddInParam("opTime", DateTime.Now);
                    StringBuilder sql = new StringBuilder("insert into " + DBName + "RaldalinExtractProductShareWarning(ShopId,ErpProductId,ErpProductNo,ErpProductName," +
                        "ShareRuleType,ShareRemark,WarningType,WarningRemark,IsNoticeAgent,IsNoticeBrand,IsIgnore,CreateTime,UpdateTime)");
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        var warningProduct = dataList[i];
                        // Parameter names carry the row's index within the page (ShopId0 to
                        // ShopId9). These match the :ShopId{i} placeholders in that row's SELECT,
                        // so the same names recur on every page.
                        db.AddInParam(string.Format("ShopId{0}", i), warningProduct.ShopId);
                        db.AddInParam(string.Format("ErpProductId{0}", i), warningProduct.ErpProductId);
                        db.AddInParam(string.Format("ErpProductNo{0}", i), warningProduct.ErpProductNo);
                        db.AddInParam(string.Format("ErpProductName{0}", i), warningProduct.ErpProductName);
                        db.AddInParam(string.Format("ShareRuleType{0}", i), warningProduct.ShareRuleType);
                        db.AddInParam(string.Format("ShareRemark{0}", i), warningProduct.ShareRemark);
                        db.AddInParam(string.Format("WarningType{0}", i), warningProduct.WarningType);
                        db.AddInParam(string.Format("WarningRemark{0}", i), warningProduct.WarningRemark);
                        // Each row becomes a SELECT of its bound values, with IsNoticeAgent,
                        // IsNoticeBrand and IsIgnore fixed at 0. For two rows the text reads
                        // SELECT :ShopId0,... FROM DUAL union all SELECT :ShopId1,... FROM DUAL
                        // union all.
                        sql.Append(string.Format("select  :ShopId{0},:ErpProductId{1},:ErpProductNo{2},:ErpProductName{3},:ShareRuleType{4},:ShareRemark{5},:WarningType{6},:WarningRemark{7},0,0,0,:opTime,:opTime FROM DUAL union all ", i, i, i, i, i, i, i, i));

                    }
                    // TrimEnd is given the same separator that every SELECT ends with, so the
                    // executed statement stops at the last FROM DUAL.
                    db.ExecSQL(sql.TrimEnd(" union all ").ToString());
                    page++;
                }
                db.CommitTransaction();
            }
            catch
            {
                db.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Updates existing warning rows by Id, ten per page, sending each page as one anonymous
        /// PL/SQL block of UPDATE statements. Besides the new product, share and warning values, it
        /// resets IsNoticeAgent, IsNoticeBrand and IsIgnore to 0. It also writes WarningCount and
        /// stamps UpdateTime. All pages share one transaction, and a failure on any page rolls back
        /// every page.
        /// </summary>
        protected override void NeedWaningTypeChangeUpdateList(IDataBase db, List<RaldalinExtractProductShareWarning> needWaningTypeChangeUpdateList)
        {
            db.BeginTransaction();
            int page = 1;
            const int pageSize = 10;
            try
            {
                while (true)
                {
                    var dataList = needWaningTypeChangeUpdateList.Skip((page - 1) * pageSize).Take(pageSize).ToList();
                    if (dataList == null || !dataList.Any())
                    {
                        break;
                    }
                    StringBuilder sql = new StringBuilder();
                    db.AddInParam("opTime", DateTime.Now);
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        var warningProduct = dataList[i];
                        db.AddInParam(string.Format("ErpProductId{0}", i), warningProduct.ErpProductId);
                        db.AddInParam(string.Format("ErpProductNo{0}", i), warningProduct.ErpProductNo);
                        db.AddInParam(string.Format("ErpProductName{0}", i), warningProduct.ErpProductName);
                        db.AddInParam(string.Format("ShareRuleType{0}", i), warningProduct.ShareRuleType);
                        db.AddInParam(string.Format("ShareRemark{0}", i), warningProduct.ShareRemark);
                        db.AddInParam(string.Format("WarningType{0}", i), warningProduct.WarningType);
                        db.AddInParam(string.Format("WarningRemark{0}", i), warningProduct.WarningRemark);
                        db.AddInParam(string.Format("WarningCount{0}", i), warningProduct.WarningCount);
                        // Id is formatted into the text as a literal, while every other changed
                        // value comes from the row's indexed parameters. Each statement ends with
                        // ';' because it runs inside the PL/SQL block.
                        sql.AppendLine(string.Format(@"UPDATE {0}RaldalinExtractProductShareWarning SET ErpProductNo = :ErpProductNo{1},ErpProductName=:ErpProductName{2},ShareRuleType=:ShareRuleType{3},
                                    ShareRemark=:ShareRemark{4},WarningType=:WarningType{5},WarningRemark=:WarningRemark{6},IsNoticeAgent=0,IsNoticeBrand=0,IsIgnore=0,WarningCount=:WarningCount{7},
                                    UpdateTime=:opTime WHERE Id={8};", DBName, i, i, i, i, i, i, i, warningProduct.Id));
                    }
                    // Wrapping the page's statements in begin ... end lets a single ExecSQL call
                    // run up to ten UPDATEs.
                    db.ExecSQL(" begin " + sql.ToString() + " end ; ");
                    page++;
                }
                db.CommitTransaction();
            }
            catch
            {
                db.RollbackTransaction();
            }
        }

        /// <summary>
        /// Uses the same paging, transaction and block form as the method above. It leaves
        /// WarningType and the three notice and ignore flags unchanged, changing only product
        /// number and name, share rule, remarks, WarningCount and UpdateTime.
        /// </summary>
        protected override void OperateUpdateList(IDataBase db, List<RaldalinExtractProductShareWarning> needUpdateList)
        {
            db.BeginTransaction();
            int page = 1;
            const int pageSize = 10;
            try
            {
                while (true)
                {
                    var dataList = needUpdateList.Skip((page - 1) * pageSize).Take(pageSize).ToList();
                    if (dataList == null || !dataList.Any())
                    {
                        break;
                    }
                    StringBuilder sql = new StringBuilder();
                    db.AddInParam("opTime", DateTime.Now);
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        var warningProduct = dataList[i];
                        db.AddInParam(string.Format("ErpProductId{0}", i), warningProduct.ErpProductId);
                        db.AddInParam(string.Format("ErpProductNo{0}", i), warningProduct.ErpProductNo);
                        db.AddInParam(string.Format("ErpProductName{0}", i), warningProduct.ErpProductName);
                        db.AddInParam(string.Format("ShareRuleType{0}", i), warningProduct.ShareRuleType);
                        db.AddInParam(string.Format("ShareRemark{0}", i), warningProduct.ShareRemark);
                        db.AddInParam(string.Format("WarningRemark{0}", i), warningProduct.WarningRemark);
                        db.AddInParam(string.Format("WarningCount{0}", i), warningProduct.WarningCount);
                        // Here Id is also written as a literal, and WarningCount takes the count
                        // carried on the row object.
                        sql.AppendLine(string.Format(@"UPDATE {0}RaldalinExtractProductShareWarning SET ErpProductNo = :ErpProductNo{1},ErpProductName=:ErpProductName{2},WarningRemark=:WarningRemark{3},ShareRuleType=:ShareRuleType{4},ShareRemark=:ShareRemark{5},WarningCount=:WarningCount{6},UpdateTime=:opTime WHERE Id={7};", DBName, i, i, i, i, i, i, warningProduct.Id));

                    }
                    db.ExecSQL(" BEGIN " + sql.ToString() + " END; ");
                    
                    page++;
                }
                db.CommitTransaction();
            }
            catch
            {
                db.RollbackTransaction();
            }
        }


        #region 重新抽取

        /// <summary>
        /// Sets ISSYNC to the given status for a shop's orders whose ISSYNC differs from it. The
        /// rows are narrowed either by a comma-separated order number list or by a bill date range,
        /// and order numbers win when both are given. With neither, it returns false without
        /// running SQL; otherwise it returns what db.ExecSQL returns.
        /// </summary>
        protected override bool ExtractDataRedoOrder(IDataBase db, ErpExtractRedoParam param, RaldalinConfig cfg, EnumErpBillSyncExtractStatus erpBillSyncExtractStatus)
        {
            // The DAL obtained here is used only to save the extraction start time on the
            // date-range path.
            var bll = FactoryQCTDB.GetRaldalinDal(param.shopId);

            string sql = string.Format(@" UPDATE  {0}RaldalinExtractOrder SET ISSYNC={1}  WHERE  ShopId={2} and  ISSYNC<>{3}  ", DBName, (int)erpBillSyncExtractStatus, param.shopId, (int)erpBillSyncExtractStatus);

            string limitSql = "";

            if (!string.IsNullOrEmpty(param.limitParam.erpOrderNo))
            {
                // For the input "A,B" the loop binds ErpOrderNo0=A and ErpOrderNo1=B, producing
                // AND ErpOrderNo IN (:ErpOrderNo0,:ErpOrderNo1). The bill type and share filters
                // are not applied on this path.
                string[] orders = param.limitParam.erpOrderNo.Split(new char[] { ',' });

                var erppNoList = new List<string>();
                var index = 0;
                foreach (var order in orders)
                {
                    var erpOrderNo = String.Format(":ErpOrderNo{0}", index);
                    erppNoList.Add(erpOrderNo);
                    db.AddInParam(String.Format("ErpOrderNo{0}", index), order);
                    index++;
                }
                limitSql += " AND  ErpOrderNo IN (" + string.Join(@",", erppNoList) + ")";
                sql = sql + limitSql;
                return db.ExecSQL(sql);

            }
            else if (!string.IsNullOrEmpty(param.limitParam.billDateStartTime) && !string.IsNullOrEmpty(param.limitParam.billDateEndTime))
            {
                // Both bounds are bound as text and converted by TO_DATE, so they must match the
                // yyyy-mm-dd hh24:mi:ss form. BETWEEN includes both ends.
                limitSql = limitSql + " and ( BillDate BETWEEN TO_DATE(:billDateStartTime, 'yyyy-mm-dd hh24:mi:ss')" +
                              " AND TO_DATE(:billDateEndTime, 'yyyy-mm-dd hh24:mi:ss'))";
                if (param.billType != null)
                {
                    // Compares the bill type's description text with the OrderType column.
                    limitSql = limitSql + " and OrderType='" + param.billType.Value.ToDescription() + "' ";
                }
                // When the requested start is earlier than the configured extraction start, the
                // requested start is saved as the shop's ExtractOrderStartTime setting.
                // DateTime.Parse throws if the start string cannot be parsed, before any SQL runs.
                if (cfg.ExtractOrderStartTime > DateTime.Parse(param.limitParam.billDateStartTime))
                {
                    bll.SaveExtConfig(db, new RaldalinExtConfig()
                    {
                        ShopId = param.shopId,
                        ext1 = "",
                        KeyWord = EnumIdentification.ExtractOrderStartTime.ToString(),
                        KeyValue = param.limitParam.billDateStartTime,
                        KeyDesc = "抽数开始时间"
                    });
                }
                //只操作非共享的订单
                if (param.isLoadNoShareData)
                {
                    limitSql += " AND ShareStatus in (0,2)";
                }
                sql = sql + limitSql;
                // The parameters are added after the text is assembled; only their names have to
                // match the placeholders.
                db.AddInParam("billDateStartTime", param.limitParam.billDateStartTime);
                db.AddInParam("billDateEndTime", param.limitParam.billDateEndTime);
                return db.ExecSQL(sql);
            }
            return false;
        }
        #endregion

        #region  清除（重新抽取）
        /// <summary>
        /// Sets IsSync to -1 for a shop's stock rows whose IsSync is 0 or more. A product number
        /// list takes precedence and skips the warehouse and share filters. Otherwise an optional
        /// warehouse filter and an optional share filter apply. Unlike the order methods, it still
        /// runs when no product number or warehouse is given and then resets every matching row of
        /// the shop.
        /// </summary>
        protected override bool ExtractDataRedoStock(IDataBase db, ErpExtractRedoParam param)
        {
            string sql = string.Format(" UPDATE {0}RaldalinExtractStock SET IsSync=-1   WHERE  ShopId={1} AND IsSync>=0 ", DBName, param.shopId);
            string limitSql = "";
            if (!string.IsNullOrEmpty(param.limitParam.erpProductNo))
            {
                // Each comma-separated product number gets its own parameter: erpProductNo0,
                // erpProductNo1 and so on, matched by :erpProductNo{index} in the IN list.
                string[] erpProductNos = param.limitParam.erpProductNo.Split(new char[] { ',' });
                List<string> erppNoList = new List<string>();
                int index = 0;
                foreach (var erpProductNo in erpProductNos)
                {
                    string newErpProudctNo = String.Format(":erpProductNo{0}", index);
                    erppNoList.Add(newErpProudctNo);
                    db.AddInParam(String.Format("erpProductNo{0}", index), erpProductNo);
                    index++;
                }
                limitSql += " AND  ErpProductNo IN (" + string.Join(@",", erppNoList) + ")";
                sql = sql + limitSql;
                return db.ExecSQL(sql);

            }
            else if (!string.IsNullOrEmpty(param.limitParam.wareHouseNo))
            {
                limitSql += " and WarehouseNo = :wareHouseNo ";
                db.AddInParam("wareHouseNo", param.limitParam.wareHouseNo);
            }
            if (param.isLoadNoShareData)
            {
                limitSql += @"  AND ShareStatus in (0,2)";
            }
            sql = sql + limitSql;

            return db.ExecSQL(sql);
        }

        #endregion

        #region 补充缺失数据
        /// <summary>
        /// Moves a shop's stock rows from MarkDeleted to NoNeedShare, narrowed by product numbers
        /// or else by warehouse. With neither filter it updates every MarkDeleted row of the shop.
        /// No share-status filter is applied here.
        /// </summary>
        protected override bool MarkDeletedDataToNormarlStock(IDataBase db, ErpExtractRedoParam param)
        {
            string updateIsSuncSql = string.Format(" UPDATE {0}RaldalinExtractStock SET IsSync={1}   WHERE  ShopId={2} AND IsSync= {3} ", DBName, (int)EnumErpBillSyncExtractStatus.NoNeedShare, param.shopId, (int)EnumErpBillSyncExtractStatus.MarkDeleted);
            string limitSql = "";
            if (!string.IsNullOrEmpty(param.limitParam.erpProductNo))
            {
                string[] erpProductNos = param.limitParam.erpProductNo.Split(new char[] { ',' });
                List<string> erppNoList = new List<string>();
                int index = 0;
                foreach (var erpProductNo in erpProductNos)
                {
                    string newErpProudctNo = String.Format(":erpProductNo{0}", index);
                    erppNoList.Add(newErpProudctNo);
                    db.AddInParam(String.Format("erpProductNo{0}", index), erpProductNo);
                    index++;
                }
                limitSql += " AND  ErpProductNo IN (" + string.Join(@",", erppNoList) + ")";
                updateIsSuncSql = updateIsSuncSql + limitSql;
                return db.ExecSQL(updateIsSuncSql);

            }
            else if (!string.IsNullOrEmpty(param.limitParam.wareHouseNo))
            {
                limitSql += " and WarehouseNo = :wareHouseNo ";
                db.AddInParam("wareHouseNo", param.limitParam.wareHouseNo);
            }
            updateIsSuncSql = updateIsSuncSql + limitSql;
            return db.ExecSQL(updateIsSuncSql);
        }

        /// <summary>
        /// Order counterpart of the stock method above: it moves orders from MarkDeleted to
        /// NoNeedShare. It filters by order numbers, or else by bill date range with optional bill
        /// type and share filters. It returns false without running SQL when neither filter is
        /// given.
        /// </summary>
        protected override bool MarkDeletedDataToNormarlOrder(IDataBase db, ErpExtractRedoParam param)
        {
            FactoryQCTDB.GetRaldalinDal(param.shopId);
            string sql = string.Format(" UPDATE  {0}RaldalinExtractOrder SET ISSYNC={1}  WHERE  ShopId={2} and  ISSYNC = {3} ", DBName, (int)EnumErpBillSyncExtractStatus.NoNeedShare, param.shopId, (int)EnumErpBillSyncExtractStatus.MarkDeleted);
            string limitSql = "";

            if (!string.IsNullOrEmpty(param.limitParam.erpOrderNo))
            {
                string[] orders = param.limitParam.erpOrderNo.Split(new char[] { ',' });

                var erppNoList = new List<string>();
                var index = 0;
                foreach (var order in orders)
                {
                    var erpOrderNo = String.Format(":ErpOrderNo{0}", index);
                    erppNoList.Add(erpOrderNo);
                    db.AddInParam(String.Format("ErpOrderNo{0}", index), order);
                    index++;
                }
                limitSql += " AND  ErpOrderNo IN (" + string.Join(@",", erppNoList) + ")";
                sql = sql + limitSql;
                return db.ExecSQL(sql);

            }
            else if (!string.IsNullOrEmpty(param.limitParam.billDateStartTime) && !string.IsNullOrEmpty(param.limitParam.billDateEndTime))
            {
                limitSql = limitSql + " and ( BillDate BETWEEN TO_DATE(:billDateStartTime, 'yyyy-mm-dd hh24:mi:ss')" +
                              " AND TO_DATE(:billDateEndTime, 'yyyy-mm-dd hh24:mi:ss') )";
                if (param.billType != null)
                {
                    limitSql = limitSql + " and OrderType='" + param.billType.Value.ToDescription() + "' ";
                }

                //只操作非共享的订单
                if (param.isLoadNoShareData)
                {
                    limitSql += " AND ShareStatus in (0,2)";
                }
                sql = sql + limitSql;
                db.AddInParam("billDateStartTime", param.limitParam.billDateStartTime);
                db.AddInParam("billDateEndTime", param.limitParam.billDateEndTime);
                return db.ExecSQL(sql);
            }
            return false;
        }
        #endregion

        #region  清除共享日志
        /// <summary>
        /// Deletes stock, order and order item share log rows created before midnight 65 days ago.
        /// The three deletes sit in one PL/SQL block, so they go to the database in a single
        /// ExecSQL call.
        /// </summary>
        public override void ClearShareLog(IDataBase db)
        {
            string sql;
            string sinceDate;
            DateTime preDate = DateTime.Now;
            // Dropping the time of day first makes the cutoff the same for every run during one
            // day.
            preDate = preDate.Date;
            preDate = preDate.AddDays(-65);
            sinceDate = preDate.ToString("yyyy-MM-dd");

            // The cutoff is formatted as yyyy-MM-dd. TO_DATE with the longer mask treats the
            // missing time as 00:00:00, so rows from exactly that day are kept.
            sql = @"
                                BEGIN
                                delete   from RaldalinExtractStockShareLog where CREATETIME< to_date('" + sinceDate + @"' , 'yyyy-mm-dd hh24:mi:ss');
                                delete   from RaldalinExtractOrderShareLog where CREATETIME< to_date('" + sinceDate + @"' , 'yyyy-mm-dd hh24:mi:ss');
                                delete   from RaldalinExtractOrderItemShareLog where CREATETIME< to_date('" + sinceDate + @"' , 'yyyy-mm-dd hh24:mi:ss');    
                                END;
                            ";

            db.ExecSQL(sql);
        }
        #endregion

        /// <summary>
        /// Deletes every extracted stock row of the configured shop together with that shop's stock
        /// share log, both in one PL/SQL block.
        /// </summary>
        internal override void ClearExtractStockForFullRedo(IDataBase db, RaldalinConfig cfg)
        {
            string sql = string.Format(@"
                         begin
                         delete from RaldalinExtractStock where shopId={0};
                         delete from RaldalinExtractStockShareLog where shopId={1};
                         end;
                    ", cfg.shopID, cfg.shopID);
            db.ExecSQL(sql);
        }

        
    }
}
