/*
 * Overrides two account-balance queries for this ERP version. Each fills a fixed set of
 * stored-procedure parameters on the shared db object and then runs the procedure. Both default to
 * the current calendar month and let the caller replace the start or the end on its own.
 * _GetBalanceSheet calls P_CW_GetAtypeBalance with exact dates and converts the first result table
 * into a flat list of account nodes filtered by level. _GetAtypeBalance calls
 * P_CW_GetAtypeBalance_CS with yyyyMM periods and returns its table as is.
 */
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using System;
using RALDALIN.Client.Model.LANMENEX;
using System.Web.Configuration;
using RALDALIN.Client.Business.Sync.ERP.Interface;


namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV240
{
    public class Report : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV235.Report
    {
        protected override List<ReportAtypeBaseTree> _GetBalanceSheet(IDataBase db, RaldalinConfig cfg, int level, int showZero, DateTime? start = null, DateTime? end = null)
        {
            var now = DateTime.Now;
            var firstDay = new DateTime(now.Year, now.Month, 1);
            // Despite its name, the value computed below from this date is the last day of the
            // current month: in a 30-day month, the first of the next month minus one day gives
            // the 30th.
            var nextFirstDay = new DateTime(now.Year, now.Month, 1).AddMonths(1);
            var nextFirstDayForMonth = nextFirstDay.AddDays(-1);
            if (start.HasValue)
            {
                firstDay = start.Value;
            }
            if (end.HasValue)
            {
                nextFirstDayForMonth = end.Value;
            }

            //必传参数
            db.AddInParam("BeginAtypeId", "");
            // Every parameter must be added before GetDataSetByProc runs, because the procedure
            // call picks up what has been collected on db.
            db.AddInParam("EndAtypeId", "");
            db.AddInParam("OnlyEndAtype", 0);
            db.AddInParam("BeginAtypeLevel", 1);
            db.AddInParam("EndAtypeLevel", 9);
            db.AddInParam("Currency", 0);
            db.AddInParam("DisplayMode", 0);
            //其他参数
            db.AddInParam("AtypeClassId", "00000");
            db.AddInParam("BeginDate", firstDay.ToString("yyyy-MM-dd"));
            db.AddInParam("EndDate", nextFirstDayForMonth.ToString("yyyy-MM-dd"));
            db.AddInParam("GreaterThanTotal", -1);
            db.AddInParam("LessThanTotal", -1);
            db.AddInParam("IncludeUnAccount", 1);
            db.AddInParam("NotShowNoAccrual", 0);
            // A showZero of 1 turns NotShowNoData off, so accounts with no data are included; any
            // other value hides them.
            db.AddInParam("NotShowNoData", showZero == 1 ? 0 : 1);
            db.AddInParam("ShowAssist", 0);
            db.AddInParam("OperatorID", "00001");


            // The result is null, not an empty list, when the procedure returns no tables or the
            // first table has no rows.
            var dataSet = db.GetDataSetByProc("P_CW_GetAtypeBalance");
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
            {
                return null;
            }
            var dt = dataSet.Tables[0];
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return null;
            }
            // Rows with level 0 or below are always dropped. A positive level also caps the depth,
            // so a level of 2 keeps rows whose Leveal is 1 or 2.
            var rows = dt.Select("leveal>0");
            if (level > 0)
            {
                rows = dt.Select($"leveal>0 and leveal<={level}");
            }

            List<ReportAtypeBaseTree> trees = new List<ReportAtypeBaseTree>();
            foreach (var row in rows)
            {
                if (row == null) continue;
                var name = row["FullName"].ToString();
                if (string.IsNullOrWhiteSpace(name))
                {
                    // An account with a blank full name is shown under its user code instead.
                    name = row["UserCode"].ToString();
                }
                trees.Add(new ReportAtypeBaseTree
                {
                    name = name,
                    level = row["Leveal"].ToInt32IfNull(),
                    atypeId = row["TypeId"].ToString(),
                    total = row["Balance"].ToDecimalIfNull(0),
                });
            }

            return trees;
        }

        protected override DataTable _GetAtypeBalance(IDataBase db, DateTime? start = null, DateTime? end = null)
        {
            var now = DateTime.Now;
            var firstDay = new DateTime(now.Year, now.Month, 1);
            var nextFirstDay = new DateTime(now.Year, now.Month, 1).AddMonths(1);
            var nextFirstDayForMonth = nextFirstDay.AddDays(-1);
            if (start.HasValue)
            {
                firstDay = start.Value;
            }
            if (end.HasValue)
            {
                nextFirstDayForMonth = end.Value;
            }
            // Only the year and month survive the conversion, so any day within a month gives the
            // same six-digit period, and both bounds cover whole months.
            var beginPeriod = firstDay.ToString("yyyyMM").ToInt32IfNullOrEmpty();
            var endPeriod = nextFirstDayForMonth.ToString("yyyyMM").ToInt32IfNullOrEmpty();

            //必传参数
            db.AddInParam("BeginAtypeId", "00000");
            // This variant passes "00000" as both account bounds and -1 as Currency, where the
            // balance-sheet query passes empty strings and 0.
            db.AddInParam("EndAtypeId", "00000");
            db.AddInParam("OnlyEndAtype", 0);
            db.AddInParam("BeginAtypeLevel", 1);
            db.AddInParam("EndAtypeLevel", 9);
            db.AddInParam("Currency", -1);
            db.AddInParam("DisplayMode", 0);
            //其他参数
            db.AddInParam("AtypeClassId", "00000");
            db.AddInParam("BeginPeriod", beginPeriod);
            db.AddInParam("EndPeriod", endPeriod);
            db.AddInParam("GreaterThanTotal", -1);
            db.AddInParam("LessThanTotal", -1);
            db.AddInParam("IncludeUnAccount", 1);
            db.AddInParam("NotShowNoAccrual", 0);
            db.AddInParam("NotShowNoData", 1);
            db.AddInParam("ShowAssist", 0);
            db.AddInParam("OperatorID", "00001");

            // The procedure's table is returned unchanged, and null checks are left to the caller.
            return db.GetDataTableByProc("P_CW_GetAtypeBalance_CS");
        }
    }
}
