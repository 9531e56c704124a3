/*
 * Builds asset summaries from the account balance table that the P_CW_GetAtypeBalance_CS stored
 * procedure returns. _GetAtypeBalance sets the procedure's parameters on the shared database
 * object for a period that defaults to the current calendar month. Both public methods then pick
 * rows by account FullName and read their Balance column. GetAssetDistribution uses the caller's
 * time range, while GetImportantAsset always uses the current month. A null or empty table yields
 * a result object with none of its fields assigned.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using System;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V235
{
    public class Report : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Report
    {
        /// <summary>
        /// 获取科目余额表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private DataTable _GetAtypeBalance(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, DateTime? start = null, DateTime? end = null)
        {
            var now = DateTime.Now;
            DateTime StartTime = new DateTime(now.Year, now.Month, 1);
            // The default end is the month's last day: the 1st plus one month minus one day, so a
            // 30-day month ends on the 30th.
            DateTime EndTime = new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1);
            if (start != null)
            {
                StartTime = start.Value;
            }
            if (end != null)
            {
                EndTime = end.Value;
            }
            // Periods are passed as year * 100 + month, so only the year and month of each bound
            // matter. Any two days in the same month give the same period, and a failed conversion
            // gives 0.
            int StartMonth = StartTime.ToString("yyyyMM").ToInt32IfNullOrEmpty(0);
            int EndMonth = EndTime.ToString("yyyyMM").ToInt32IfNullOrEmpty(0);
            // Every parameter is added to the db instance before GetDataTableByProc runs, and the
            // procedure call at the end receives them by name.
            db.AddInParam("BeginAtypeId", "00000");//开始科目ID
            db.AddInParam("EndAtypeId", "00000");//结束科目Id
            db.AddInParam("OnlyEndAtype", 0);//只查询结束科目（0 查询全部子级科目 1 仅显示结束科目 ）
            db.AddInParam("BeginAtypeLevel", 1);//开始科目级别
            db.AddInParam("EndAtypeLevel", 9);//结束科目级别
            db.AddInParam("Currency", -1);//币种类型ID
            db.AddInParam("DisplayMode", 0);//金额显示方式(0 自动  1 按万元显示 2 按元显示  3 按当前币种显示)
            db.AddInParam("AtypeClassId", "00000");//科目级别(00000 无级别  00001 会计6要素 00002 现金流项目 00003 往来单位分类)
            db.AddInParam("BeginPeriod", StartMonth);//开始期
            db.AddInParam("EndPeriod", EndMonth);//结束期
            db.AddInParam("GreaterThanTotal", -1);//合计大于
            db.AddInParam("LessThanTotal", -1);//合计小于
            db.AddInParam("IncludeUnAccount", 1);//包含未记账凭证(0 不包含 1 包含)
            db.AddInParam("NotShowNoAccrual", 0);//不显示无发生额科目(0 显示 1 不显示  当金额发生方式为按年按月时启用此功能)
            db.AddInParam("NotShowNoData", 1);//不显示数据全为0的行(0 显示 1 不显示)
            db.AddInParam("OperatorID", "00001");//操作员Id
            return db.GetDataTableByProc("P_CW_GetAtypeBalance_CS");
        }

        /// <summary>
        /// 获取资产分布明细 库存成本 应收账款 现金和存款
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetAssetDistributionResult GetAssetDistribution(IDataBase db, RaldalinConfig cfg, ReportGetAssetDistribution param)
        {
            ReportGetAssetDistributionResult result = new ReportGetAssetDistributionResult();
            // When a time string converts to null, that bound keeps the current-month default set
            // in _GetAtypeBalance.
            DataTable dataTable = _GetAtypeBalance(db, start: param.startTime.ToDateTimeIfNullOrEmpty(), end: param.endTime.ToDateTimeIfNullOrEmpty());
            if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
            {
                return result;
            }
            //库存成本
            decimal stockAmount = 0;
            //应收金额
            decimal ARTotal = 0;
            //银行存款和现金存款
            decimal cashDeposit = 0;
            //采用科目名称定位（可能存在问题）
            DataRow[] dataRowsKc = dataTable.Select("FullName = '库存商品'");
            DataRow[] dataRowsYsYf = dataTable.Select("FullName = '应收账款'");
            DataRow[] dataRowsXj = dataTable.Select("FullName = '库存现金'");
            DataRow[] dataRowsBk = dataTable.Select("FullName = '银行存款'");
            // Each account is found by exact FullName. When several rows share a name, only the
            // first row's Balance is used. A missing row leaves that total at 0.
            if (dataRowsKc != null && dataRowsKc.Length > 0)
            {
                stockAmount = dataRowsKc[0]["Balance"].ToDecimalIfNull(0);//余额
            }
            if (dataRowsYsYf != null && dataRowsYsYf.Length > 0)
            {
                ARTotal = dataRowsYsYf[0]["Balance"].ToDecimalIfNull(0);//余额
            }
            if (dataRowsXj != null && dataRowsXj.Length > 0)
            {
                // Cash is the sum of the cash-on-hand and bank-deposit balances. A null Balance
                // adds 0.
                cashDeposit += dataRowsXj[0]["Balance"].ToDecimalIfNull(0);//余额
            }
            if (dataRowsBk != null && dataRowsBk.Length > 0)
            {
                cashDeposit += dataRowsBk[0]["Balance"].ToDecimalIfNull(0);//余额
            }
            //赋值
            result.stockAmount = stockAmount;
            // Balances are copied exactly as the procedure returns them, with no sign change or
            // rounding.
            result.ARTotal = ARTotal;
            result.cashDeposit = cashDeposit;
            return result;
        }

        /// <summary>
        /// 获取重要资产明细 库存成本 应收账款 应付账款 现金和存款
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override ReportGetImportantAssetResult GetImportantAsset(IDataBase db, RaldalinConfig cfg)
        {
            ReportGetImportantAssetResult result = new ReportGetImportantAssetResult();
            // No range is passed, so this report always covers the current month.
            DataTable dataTable = _GetAtypeBalance(db);
            if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
            {
                return result;
            }
            //库存成本
            decimal stockBalance = 0;
            //应收金额
            decimal customerOweTotal = 0;
            //应付金额
            decimal supplierOweTotal = 0;
            //银行存款和现金存款
            decimal moneyBalance = 0;
            //采用科目名称定位（可能存在问题）
            DataRow[] dataRowsKc = dataTable.Select("FullName = '库存商品'");
            DataRow[] dataRowsYs = dataTable.Select("FullName = '应收账款'");
            // Unlike GetAssetDistribution, this method also reads the payables account and reports
            // it as supplierOwe.
            DataRow[] dataRowsYf = dataTable.Select("FullName = '应付账款'");
            DataRow[] dataRowsXj = dataTable.Select("FullName = '库存现金'");
            DataRow[] dataRowsBk = dataTable.Select("FullName = '银行存款'");
            if (dataRowsKc != null && dataRowsKc.Length > 0)
            {
                stockBalance = dataRowsKc[0]["Balance"].ToDecimalIfNull(0);//余额
            }
            if (dataRowsYs != null && dataRowsYs.Length > 0)
            {
                customerOweTotal = dataRowsYs[0]["Balance"].ToDecimalIfNull(0);//余额
            }
            if (dataRowsYf != null && dataRowsYf.Length > 0)
            {
                supplierOweTotal = dataRowsYf[0]["Balance"].ToDecimalIfNull(0);//余额
            }
            if (dataRowsXj != null && dataRowsXj.Length > 0)
            {
                moneyBalance += dataRowsXj[0]["Balance"].ToDecimalIfNull(0);//余额
            }
            if (dataRowsBk != null && dataRowsBk.Length > 0)
            {
                moneyBalance += dataRowsBk[0]["Balance"].ToDecimalIfNull(0);//余额
            }
            //赋值
            result.moneyBalance = moneyBalance;
            result.stockBalance = stockBalance;
            // Receivables go to customerOwe and payables to supplierOwe, each taken as the raw
            // Balance value.
            result.customerOwe = customerOweTotal;
            result.supplierOwe = supplierOweTotal;
            return result;
        }
    }
}
