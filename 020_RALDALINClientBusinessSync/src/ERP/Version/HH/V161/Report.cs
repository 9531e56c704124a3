/*
 * Overrides two report queries so they call version-specific stored procedures, each fed the
 * current period read through V133.OrderM2 first. The balance sheet maps the first result table to
 * tree rows. The business status takes three single values from three tables and splits a fourth
 * table of amounts by code and column into income and outlay figures.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V161
{
    public class Report : V133.Report
    {
        protected override List<ReportAtypeBaseTree> _GetBalanceSheet(IDataBase db, RaldalinConfig cfg, ReportGetBalanceSheet param)
        {
            string period = new V133.OrderM2().GetPeriod(db);
            // level and showZero are passed through unchanged, next to the period, as inputs to
            // the procedure.
            db.AddInParam("level", param.level);
            db.AddInParam("showZero", param.showZero);
            db.AddInParam("period", period);
            DataSet ds = db.GetDataSetByProc("Raldalin_Report_GetBalanceSheet161");

            // A missing or empty result set yields null rather than an empty list, so callers must
            // check for null.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
                return null;

            return ds.Tables[0].ToEntitiyList<ReportAtypeBaseTree>();
        }

        public override ReportGetBusinessStatusResult GetBusinessStatus(IDataBase db, RaldalinConfig cfg, ReportGetBusinessStatus param)
        {
            // ecCusIds is turned into a list of ERP customer ids before the query, and the other
            // filter arguments are left null or empty.
            string erpBtypeIds = GetErpBtypeIdList(db, cfg, null, null, param.ecCusIds, "", true);
            string period = new V133.OrderM2().GetPeriod(db);
            db.AddInParam("erpBtypeIds", erpBtypeIds);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", period);

            DataSet ds = db.GetDataSetByProc("Raldalin_Report_GetBusinessStatus161");
            // Exactly four tables are required and any other count returns null. Tables 0 to 2
            // each give one value from their first row and first column.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 4)
                return null;

            return new ReportGetBusinessStatusResult
            {
                buyCustomerCount = ds.Tables[0].Rows[0][0].ToInt32IfNull(),
                billCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(),
                billTotal = ds.Tables[2].Rows[0][0].ToDecimalIfNull(),
                incomeMonth = _getBusinessMoney(ds.Tables[3], "00003", "months"),
                incomeTotal = _getBusinessMoney(ds.Tables[3], "00003", "total"),
                outlayMonth = _getBusinessMoney(ds.Tables[3], "00004", "months"),
                outlayTotal = _getBusinessMoney(ds.Tables[3], "00004", "total"),
            };
        }
    }
}
