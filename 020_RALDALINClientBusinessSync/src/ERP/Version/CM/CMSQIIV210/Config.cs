/*
 * Overrides of the inherited config for this ERP version. The accounting list is delegated to the
 * base class, and customers that cannot be downloaded are queried from SQL built by
 * CMCustomerHelper. Numeric custom column titles for a bill type are read from the
 * P_XIWA_LoadVchConfig procedure. The IDataBase object carries state between calls: input
 * parameters added with AddInParam are consumed by the next GetDataTableByProc, and PageSize,
 * AddSelect and SortColumnNames must be set before GetResultToTable reads them.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210 {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.CustomField;
    using global::RALDALIN.Client.Model.QueryParam;

    public class Config : CMSQIIV208.Config {
        /// <summary>
        /// Calls the inherited four-argument overload with the fixed value "21.0" and passes the
        /// server and credentials through unchanged.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw) {
            return this.GetAccounting(dbServer, dbUser, dbPsw, "21.0");
        }

        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query) {
            // The result starts with the requested page index and size, so an early return still
            // echoes the request back with no rows assigned.
            QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations>() { pageindex = query.pageIndex, pagesize = query.pageSize };

            // An empty or whitespace SQL string from the helper means there is nothing to query,
            // so the prefilled result is returned without touching the database.
            string sql = CMCustomerHelper.GetCustomerCanNotSql(db, query, false);
            if (string.IsNullOrWhiteSpace(sql)) {
                return result;
            }
            // The sync-task path runs one query capped at pageSize rows and computes no total, so
            // count is set to pageSize and the result is reported as page 1 of 1; for example,
            // pageSize 50 gives "select top 50 * from (...) y" with count 50 however many rows
            // come back.
            if (query.isSyncTask) {
                string fullSql = string.Format("select top {0} * from ({1}) y", query.pageSize, sql);
                List<RaldalinCustomerRelations> erpCustomerRelations = db.GetDataTable(fullSql).ToEntitiyList<RaldalinCustomerRelations>();
                result.list = erpCustomerRelations;
                result.count = query.pageSize;
                result.pagecount = 1;
                result.pageindex = 1;
            } else {
                // The paged path wraps the helper SQL as derived table y so the selected column
                // and the sort by Reason can refer to it; GetResultToTable then returns the rows
                // of pageIndex together with the total row count and page count as out values.
                db.PageSize = query.pageSize;
                db.AddSelect("(" + sql + ") y", "y.ErpBtypeID");
                db.SortColumnNames = "y.Reason asc";
                int count;
                int pageCount;
                DataTable dt = db.GetResultToTable(query.pageIndex, out count, out pageCount);
                result.list = dt.ToEntitiyList<RaldalinCustomerRelations>();
                result.count = count;
                result.pagecount = pageCount;
            }

            return result;
        }

        /// <summary>
        /// 管家婆商品自定义行标题
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<CustomFieldData> GetQtyCustomFieldData(IDataBase db, string billType, int inOrOut) {
            // Every case loads the voucher layout for billType with nTabType 2 and IsPlugInVchtype
            // 0; only bill type "16" with inOrOut 1 uses nDataArea 1, and every other case uses
            // nDataArea 0.
            List<CustomFieldData> list = new List<CustomFieldData>();
            DataTable dt = null;
            switch (billType) {
                case "16"://采购入库
                    if (inOrOut == 1) {//高级表格
                        // These parameters accumulate on db and are consumed by the following
                        // procedure call, so they must be added immediately before it.
                        db.AddInParam("nTabType", 2);
                        db.AddInParam("nDataArea", 1);
                        db.AddInParam("VchType", billType);
                        db.AddInParam("IsPlugInVchtype", 0);
                        dt = db.GetDataTableByProc("P_XIWA_LoadVchConfig");
                        // A null table or a table with no rows returns the empty list rather than
                        // failing.
                        if (dt == null || dt.Rows.Count == 0) {
                            return list;
                        }
                        // Select() with no filter returns every row of the table in order.
                        DataRow[] rows = dt.Select();
                        foreach (var row in rows) {
                            //显示，数值的自定义列
                            if (row["visible"].ToBoolean(false) && row["Type"].ToString() == "数值") {
                                // Each qualifying row becomes one field, with showName as its
                                // label and columnName as the data column key.
                                CustomFieldData field = new CustomFieldData();
                                field.Label = row["showName"].ToString();
                                field.DataField = row["columnName"].ToString();
                                list.Add(field);
                            }
                        }
                    } else {
                        // Same load as the branch above but with nDataArea 0, which matches the
                        // default case.
                        db.AddInParam("nTabType", 2);
                        db.AddInParam("nDataArea", 0);
                        db.AddInParam("VchType", billType);
                        db.AddInParam("IsPlugInVchtype", 0);
                        dt = db.GetDataTableByProc("P_XIWA_LoadVchConfig");
                        if (dt == null || dt.Rows.Count == 0) {
                            return list;
                        }
                        DataRow[] rows = dt.Select();
                        foreach (var row in rows) {
                            //显示，数值的自定义列
                            if (row["visible"].ToBoolean(false) && row["Type"].ToString() == "数值") {
                                CustomFieldData field = new CustomFieldData();
                                field.Label = row["showName"].ToString();
                                field.DataField = row["columnName"].ToString();
                                list.Add(field);
                            }
                        }
                    }
                    break;
                default:
                    db.AddInParam("nTabType", 2);
                    // Any bill type other than "16" takes this path, including null, which fails
                    // every case label.
                    db.AddInParam("nDataArea", 0);
                    db.AddInParam("VchType", billType);
                    db.AddInParam("IsPlugInVchtype", 0);
                    dt = db.GetDataTableByProc("P_XIWA_LoadVchConfig");
                    if (dt == null || dt.Rows.Count == 0) {
                        return list;
                    }
                    DataRow[] rowss = dt.Select();
                    foreach (var row in rowss) {
                        //显示，数值的自定义列
                        if (row["visible"].ToBoolean(false) && row["Type"].ToString() == "数值") {
                            CustomFieldData field = new CustomFieldData();
                            field.Label = row["showName"].ToString();
                            field.DataField = row["columnName"].ToString();
                            list.Add(field);
                        }
                    }
                    break;
            }
            return list;
        }
    }
}
