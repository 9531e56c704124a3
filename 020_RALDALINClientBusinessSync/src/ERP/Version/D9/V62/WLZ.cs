/*
 * Builds the account statement for one business unit from two stored procedures: UP_MF_ARAPDetail
 * supplies the bill rows of the page, and UP_MF_ARAPSummary supplies the balances.
 * GetSaleAccountList maps each detail row and labels its bill type through a static table that is
 * built on first use. It sums the unsettled amounts of the page, then calls GetWLYE on the same
 * database object to fill in the balance fields. GetList runs no query and returns an empty page.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    [Export(typeof(ERP.Interface.IWLZ))]
    public class WLZ : ERP.Interface.IWLZ
    {
        /// <summary>
        /// Returns an empty page that repeats the requested size and index.
        /// </summary>
        public override PageListModleEntity GetList(IDataBase db, WLZQueryParam model)
        {
            return new PageListModleEntity() {
                list = null,
                pageCount = 0,
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0
            };
        }
        /// <summary>
        /// Static, so the table is built on the first read of BillTypeName and then shared by every
        /// instance.
        /// </summary>
        private static Dictionary<string, string> _BillTypeName;
        public Dictionary<string, string> BillTypeName
        {
            get
            {
                if(_BillTypeName == null)
                {
                    _BillTypeName = new Dictionary<string, string>();
                    _BillTypeName.Add("200", "采购");
                    _BillTypeName.Add("201", "采购");
                    _BillTypeName.Add("202", "退货");
                    _BillTypeName.Add("401", "收款");
                    _BillTypeName.Add("402", "付款");
                }
                return _BillTypeName;
            }
        }
        /// <summary>
        /// Codes missing from the table, such as 300, come back as 其它.
        /// </summary>
        protected string GetBillTypeName(string billTypeId)
        {
            if (!BillTypeName.ContainsKey(billTypeId))
                return "其它";
            else
                return BillTypeName[billTypeId];
        }
        public virtual DataTable GetWLYE(IDataBase db,WLZQueryParam model)
        {
            // A null btypeId is bound as an empty string. The summary call always asks for page 1
            // with 20 rows.
            db.AddInParam("BTypeID", (object)model.btypeId ?? string.Empty);
            string sql = "exec UP_MF_ARAPSummary @PageNo=1,@PageSize=20,@BTypeID=@BTypeID,@AreaID=N'',@SumParam=1,@SumLevel=6,@OrderStr=N'BTypeCode',@OperatorID=1,@SumOrNot=1";

            return  db.GetDataTable(sql);
        }
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            // A null id or date is bound as an empty string.
            db.AddInParam("BTypeID", (object)model.btypeId ?? string.Empty);
            db.AddInParam("StartDate", (object)model.startTime ?? string.Empty);
            db.AddInParam("EndDate", (object)model.endTime ?? string.Empty);
            // The detail call reads the requested page; a pageIndex below 1 reads the first page.
            db.AddInParam("PageNo", model.pageIndex < 1 ? 1 : model.pageIndex);
            db.AddInParam("PageSize", model.pageSize);
            var sql = @"exec UP_MF_ARAPDetail @PageNo=@PageNo,@PageSize=@PageSize,@BTypeID=@BTypeID,@IsShowRed=0,
                                                  @StartDate=@StartDate,@EndDate=@EndDate,@IsHistory=0";
            var dataTable = db.GetDataTable(sql);
            var listWLZ = new List<QCTWLZSaleAccountModel>();
            QCTWLZSaleAccountModel wlzModel = null;
            decimal currentBalanceTotal = 0;
            foreach(DataRow dr in dataTable.Rows)
            {
                wlzModel = new QCTWLZSaleAccountModel();
                // The unsettled amount is AJ minus AD, with 0 passed as the fallback for each. For
                // example, AJ 100 and AD 40 give 60 and 未结算, while equal values give 0 and 已结算.
                var noCompleteTotal = dr["AJ"].ToString().ToDecimalIfNull(0) - dr["AD"].ToString().ToDecimalIfNull(0);
                wlzModel.BillCode = dr["BillCode"].ToString();
                wlzModel.TotalMoney = dr["AJ"].ToString().ToDecimalIfNull(0);
                // The date is written as yyyy-MM-dd, with DateTime.Now passed as the fallback for
                // parsing.
                wlzModel.BillDate = dr["billDate"]?.ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                wlzModel.JSState = noCompleteTotal == 0 ? "已结算" : "未结算";
                wlzModel.billType = GetBillTypeName(dr["BillTypeID"].ToString());
                wlzModel.NoCompleteTotal = noCompleteTotal;
                // This total covers only the rows of the current page.
                currentBalanceTotal += wlzModel.NoCompleteTotal;
                listWLZ.Add(wlzModel);
            }

            // pageCount and total are set to 0 here.
            var result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>() {
                list = listWLZ,
                pageCount = 0,
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0
            };
            // Rounded to two decimal places by ToKeepDecimalPlaces.
            result.currentMoney = currentBalanceTotal.ToKeepDecimalPlaces(2, false);
            var WLYE = this.GetWLYE(db, model);
            // Only the first summary row is read. If there are no rows, noCompleteTotal and
            // balance keep their initial values.
            if (WLYE != null && WLYE.Rows.Count > 0)
            {
                result.noCompleteTotal = WLYE.Rows[0]["ARBalance"].ToDecimalIfNull(0).ToKeepDecimalPlaces(2, false);
                result.balance = WLYE.Rows[0]["BRBalance"].ToDecimalIfNull(0).ToKeepDecimalPlaces(2, false);
            }
            return result;
        }
    }
}
