/*
 * Reads account balances for a month range through a stored procedure and turns selected account
 * rows into dashboard asset figures. Both public overrides call _GetAtypeBalance, which fills the
 * database parameter list and runs the procedure. They then pick rows from the returned table by
 * the FullName column. GetAssetDistribution passes the request's start and end times, while
 * GetImportantAsset always uses the current calendar month. Each figure comes from the first
 * matching row's Balance, and cash is the sum of the cash-on-hand and bank-deposit rows.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV235
{
    /// <summary>
    /// 崇文商启进销存v2.3.5，业务功能实现类
    /// </summary>
    public class Report : Sync.ERP.Version.CM.CMSQIIV215.Report
    {
        #region 自定义方法

        /// <summary>
        /// 获取账户余额
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        protected virtual DataTable _GetAtypeBalance(IDataBase db, DateTime? start = null, DateTime? end = null)
        {
            // The defaults cover the current calendar month, from its first day to the day before
            // the first of next month, so a 30-day month spans day 1 through day 30.
            DateTime now = DateTime.Now;
            DateTime startTime = new DateTime(now.Year, now.Month, 1);
            DateTime endTime = new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1); //默认当月
            // Each bound is overridden on its own, so passing only start keeps the month-end
            // default for the end.
            if (start != null)
            {
                startTime = start.Value;
            }
            if (end != null)
            {
                endTime = end.Value;
            }
            // Only year and month reach the procedure and the day is dropped; for example, any
            // date in March of year Y formats as yyyyMM and becomes Y*100+3.
            int beginPeriod = startTime.ToString("yyyyMM").ToInt32IfNullOrEmpty(0);
            int endPeriod = endTime.ToString("yyyyMM").ToInt32IfNullOrEmpty(0);
            // The remaining inputs are fixed for every call, and only the two periods vary.
            db.AddInParam("BeginAtypeId", "00000");
            db.AddInParam("EndAtypeId", "00000");
            db.AddInParam("OnlyEndAtype", 0);
            db.AddInParam("BeginAtypeLevel", 1);
            db.AddInParam("EndAtypeLevel", 9);
            db.AddInParam("Currency", -1);
            db.AddInParam("DisplayMode", 0);
            db.AddInParam("AtypeClassId", "00000");
            db.AddInParam("BeginPeriod", beginPeriod);
            db.AddInParam("EndPeriod", endPeriod);
            db.AddInParam("GreaterThanTotal", -1);
            db.AddInParam("LessThanTotal", -1);
            db.AddInParam("IncludeUnAccount", 1);
            db.AddInParam("NotShowNoAccrual", 0);
            db.AddInParam("NotShowNoData", 1);
            db.AddInParam("OperatorID", "00001");
            // Both overrides expect the returned rows to carry FullName and Balance columns.
            return db.GetDataTableByProc("P_CW_GetAtypeBalance_CS");
        }
        #endregion

        #region 实时报表重置接口实现

        public override ReportGetAssetDistributionResult GetAssetDistribution(IDataBase db, RaldalinConfig cfg, ReportGetAssetDistribution param)
        {

            ReportGetAssetDistributionResult result = new ReportGetAssetDistributionResult();
            // When a conversion yields null, that bound falls back to the current-month default in
            // _GetAtypeBalance.
            DataTable dt = _GetAtypeBalance(db, param.startTime.ToDateTimeIfNullOrEmpty(), param.endTime.ToDateTimeIfNullOrEmpty());
            // An empty or missing table returns a result whose three figures keep their default
            // values.
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return result;
            }
            decimal stockAmount = 0; //库存
            decimal ARTotal = 0; //应收账款
            decimal cashDeposit = 0;//货币资金
            // Rows are matched by exact account full name. When several rows match, only the first
            // is used, and a missing account leaves its figure at zero.
            DataRow[] stockAmountRows = dt.Select("FullName = '库存商品'");
            DataRow[] ARTotalRows = dt.Select("FullName = '应收账款'");
            DataRow[] cashDepositRows1 = dt.Select("FullName = '库存现金'");
            DataRow[] cashDepositRows2 = dt.Select("FullName = '银行存款'");

            if (stockAmountRows != null && stockAmountRows.Length > 0)
            {
                stockAmount = stockAmountRows[0]["Balance"].ToDecimalIfNull();
            }
            if (ARTotalRows != null && ARTotalRows.Length > 0)
            {
                ARTotal = ARTotalRows[0]["Balance"].ToDecimalIfNull();
            }
            // Cash is accumulated from two accounts, so cash on hand of 1,200 plus bank deposits
            // of 8,800 gives 10,000. Either account can be absent without affecting the other.
            if (cashDepositRows1 != null && cashDepositRows1.Length > 0)
            {
                cashDeposit += cashDepositRows1[0]["Balance"].ToDecimalIfNull();
            }
            if (cashDepositRows2 != null && cashDepositRows2.Length > 0)
            {
                cashDeposit += cashDepositRows2[0]["Balance"].ToDecimalIfNull();
            }
            result.stockAmount = stockAmount;
            result.ARTotal = ARTotal;
            result.cashDeposit = cashDeposit;
            return result;
        }

        public override ReportGetImportantAssetResult GetImportantAsset(IDataBase db, RaldalinConfig cfg)
        {
            ReportGetImportantAssetResult result = new ReportGetImportantAssetResult();
            // No range is passed, so these figures always reflect the current calendar month, and
            // cfg is not read.
            DataTable dt = _GetAtypeBalance(db);
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return result;
            }
            decimal stockBalance = 0; //库存
            decimal customerOwe = 0; //应收账款
            decimal supplierOwe = 0;//应付账款
            decimal moneyBalance = 0;//货币资金
            DataRow[] stockAmountRows = dt.Select("FullName = '库存商品'");
            DataRow[] ARTotalRows = dt.Select("FullName = '应收账款'");
            // Unlike GetAssetDistribution, this also reads the accounts-payable row, giving the
            // amount owed to suppliers.
            DataRow[] APTotalRows = dt.Select("FullName = '应付账款'");
            DataRow[] cashDepositRows1 = dt.Select("FullName = '库存现金'");
            DataRow[] cashDepositRows2 = dt.Select("FullName = '银行存款'");
            if (stockAmountRows != null && stockAmountRows.Length > 0)
            {
                stockBalance = stockAmountRows[0]["Balance"].ToDecimalIfNull();
            }
            if (ARTotalRows != null && ARTotalRows.Length > 0)
            {
                customerOwe = ARTotalRows[0]["Balance"].ToDecimalIfNull();
            }
            if (APTotalRows != null && APTotalRows.Length > 0)
            {
                supplierOwe = APTotalRows[0]["Balance"].ToDecimalIfNull();
            }
            if (cashDepositRows1 != null && cashDepositRows1.Length > 0)
            {
                moneyBalance += cashDepositRows1[0]["Balance"].ToDecimalIfNull();
            }
            if (cashDepositRows2 != null && cashDepositRows2.Length > 0)
            {
                moneyBalance += cashDepositRows2[0]["Balance"].ToDecimalIfNull();
            }
            result.moneyBalance = moneyBalance;
            result.stockBalance = stockBalance;
            result.customerOwe = customerOwe;
            result.supplierOwe = supplierOwe;
            return result;
        }
        #endregion
    }
}
