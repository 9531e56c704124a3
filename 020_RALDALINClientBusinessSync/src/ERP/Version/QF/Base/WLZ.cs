/*
 * Builds a paged list of account rows for one btypeId. A stored procedure returns the detail rows,
 * which are paged in memory and then refilled with date, bill type name and amounts read from the
 * matching table rows. GetWLYE then supplies the summary totals for the same result. Bill type
 * codes become names through a dictionary that is built once and kept in a static field.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    /// <summary>
    /// 往来账
    /// </summary>
    public class WLZ : IWLZ
    {
        #region BillTypeName

        /// <summary>
        /// Null until BillTypeName is first read; after that it holds the single dictionary that
        /// every WLZ instance shares, because the field is static.
        /// </summary>
        private static Dictionary<string, string> _BillTypeName;
        #endregion
        /// <summary>
        /// 获取往来账 - 应收
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns>往来账实体类</returns>
        public override BTypeWLZByUserApiPageResult<Model.QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            // Passes startTime, endTime and btypeId in that order as quoted arguments. A null
            // value makes EscapeSql return null, which concatenates as nothing, so that argument
            // arrives as ''.
            string sql = "exec RALDALIN_Gp_YsYfQueryMx '" + EscapeSql(model.startTime) + "','" + EscapeSql(model.endTime) + "','" + EscapeSql(model.btypeId) + "'";
            DataTable dt = db.GetDataTable(sql);
            List<Model.QCTWLZSaleAccountModel> list = new List<Model.QCTWLZSaleAccountModel>();
            string billTypeId = "";
            BTypeWLZByUserApiPageResult<Model.QCTWLZSaleAccountModel> result;

            if (dt != null && dt.Rows.Count > 0)
            {
                // The whole table is mapped before paging, so the loop below touches only the rows
                // of the requested page.
                list = dt.ToList<Model.QCTWLZSaleAccountModel>(false);
                int rowIndex = pageHelper.getStart(model.pageIndex, model.pageSize);
                list = list.Skip(rowIndex).Take(model.pageSize).ToList();
                foreach (var row in list)
                {
                    // This matches the paged row back to its source row by position, since the
                    // list keeps the table's row order, so each row reads its own values.
                    DataRow dataRow = dt.Rows[rowIndex++];
                    if (dataRow != null)
                    {
                        // DateTime.Now is the fallback given to ToDateTimeIfNull, and the date is
                        // formatted as yyyy-MM-dd.
                        row.BillDate = dataRow["BillDate"]?.ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                        row.JSState = "";
                        billTypeId = dataRow["BillType"].ToString();
                        // A code that is not in BillTypeName comes back as 其它 instead of throwing.
                        row.billType = GetBillTypeName(billTypeId);
                        row.TotalMoney = dataRow["totalmoney"].ToString().ToDecimalIfNull();
                        row.NoCompleteTotal = dataRow["IncTotal"].ToString().ToDecimalIfNull();
                    }
                }

            }
            result = new BTypeWLZByUserApiPageResult<Model.QCTWLZSaleAccountModel>();
            result.list = list;
            result.pageSize = model.pageSize;
            result.pageIndex = model.pageIndex;
            // The total counts all rows before paging, so the caller can work out the page count.
            // When GetDataTable returned no table, the total is 0.
            result.total = dt != null ? dt.Rows.Count : 0;
            // The summary query runs even when the detail table is null or empty.
            DataTable dtYE = GetWLYE(db, model);
            if (dtYE != null && dtYE.Rows.Count > 0)
            {
                // Only the first summary row is read: artotal feeds both currentMoney and
                // noCompleteTotal, and yrtotal feeds balance, each kept to 2 decimal places. If
                // the query returns no rows, these fields keep their defaults.
                result.currentMoney = dtYE.Rows[0]["artotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                result.noCompleteTotal = dtYE.Rows[0]["artotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                result.balance = dtYE.Rows[0]["yrtotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
            }

            return result;
        }
        /// <summary>
        /// 查询往来账余额
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual DataTable GetWLYE(IDataBase db, WLZQueryParam model)
        {
            // Arguments are ParID, two empty strings, btypeId, the literal 98 and three defaults.
            // The method is virtual, so a derived class can replace this query.
            string sql = "exec RALDALIN_Gp_qrWl '" + EscapeSql(model.ParID) + "','','','" + EscapeSql(model.btypeId) + "',98,default,default,default";
            return db.GetDataTable(sql);
        }
        /// <summary>
        /// Filled on first access and cached afterwards. Keys are codes as strings, which matches
        /// the text read from the BillType column.
        /// </summary>
        public Dictionary<string, string> BillTypeName
        {
            get
            {
                if (_BillTypeName != null)
                    return _BillTypeName;
                _BillTypeName = new Dictionary<string, string>();
                _BillTypeName.Add("4", "收款单");
                _BillTypeName.Add("66", "付款单");
                _BillTypeName.Add("34", "采购入库单");
                _BillTypeName.Add("209", "采购退补单");
                _BillTypeName.Add("6", "采购退货单");
                _BillTypeName.Add("208", "采购退货退补单");
                _BillTypeName.Add("11", "销售单");
                _BillTypeName.Add("207", "销售退补单");
                _BillTypeName.Add("45", "销售退货单");
                _BillTypeName.Add("210", "销售退货退补单");
                _BillTypeName.Add("706", "门店收货入库单");
                _BillTypeName.Add("708", "门店退货出库单");
                _BillTypeName.Add("115", "应收减少");
                _BillTypeName.Add("116", "应收增加");
                _BillTypeName.Add("129", "应付减少");
                _BillTypeName.Add("128", "应付增加");
                return _BillTypeName;
            }
        }

        protected string GetBillTypeName(string billTypeId)
        {
            if (!BillTypeName.ContainsKey(billTypeId))
                return "其它";
            return BillTypeName[billTypeId];
        }

        /// <summary>
        /// 转义字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(object value)
        {
            // Each single quote is doubled so the value stays inside its quoted SQL literal, for
            // example a'b becomes a''b; null input returns null.
            return value?.ToString().Replace("'", "''");
        }
    }
}
