/*
 * Customer account statement queries for this ERP version. GetSaleAccountList runs a detail stored
 * procedure, pages the result in memory and refines each item from its source row. It then adds
 * balances from GetWLYE, which runs a second procedure. Every value put into SQL text passes
 * through ToSqlText first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;



namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    public class WLZ : Sync.ERP.Version.QF.QFIII92.WLZ
    {
        /// <summary>
        /// 往来账查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            // The start time, end time and btype ID go into the statement as quoted literals.
            var sql = $"exec RALDALIN_Gp_YsYfQueryMx '{ToSqlText(model.startTime)}','{ToSqlText(model.endTime)}','{ToSqlText(model.btypeId)}'";
            var dt = db.GetDataTable(sql);
            List<QCTWLZSaleAccountModel> list = new List<QCTWLZSaleAccountModel>();
            var BillType = "";
            if (dt != null && dt.Rows.Count > 0)
            {
                // All rows are mapped, then only the requested page is kept with Skip and Take.
                // The total below still counts every row.
                list = dt.ToList<QCTWLZSaleAccountModel>().Skip(model.pageIndex.getStart(model.pageSize)).Take(model.pageSize).ToList();
                foreach (var item in list)
                {
                    // Takes the first row with the same BillCode. If several rows share a code,
                    // each item with that code gets that first row's date, type and totals.
                    var rows = dt.Select("BillCode='" + item.BillCode + "'").First();
                    if (rows != null)
                    {
                        // A date that can't be read falls back to the current time and is
                        // formatted as yyyy-MM-dd.
                        item.BillDate = rows["BillDate"]?.ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                        item.JSState = "";
                        BillType = rows["BillType"].ToString();
                        item.billType = GetBillTypeName(BillType);
                        item.TotalMoney = rows["totalmoney"].ToString().ToDecimalIfNull();
                        item.NoCompleteTotal = rows["IncTotal"].ToString().ToDecimalIfNull();
                    }
                }
            }
            var result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            result.list = list;
            result.pageSize = model.pageSize;
            result.pageIndex = model.pageIndex;
            result.total = dt.Rows.Count;
            var dtwl = GetWLYE(db, model);
            if (dtwl != null && dtwl.Rows.Count > 0)
            {
                // Current money and the incomplete total both come from artotal, and the balance
                // from yrtotal, each kept to 2 decimal places. If GetWLYE returns no rows, they
                // keep their defaults.
                result.currentMoney = dtwl.Rows[0]["artotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                result.noCompleteTotal = dtwl.Rows[0]["artotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                result.balance = dtwl.Rows[0]["yrtotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
            }

            return result;
        }
        /// <summary>
        /// 往来余额
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override DataTable GetWLYE(IDataBase db, WLZQueryParam model)
        {
            // Calls the balance procedure with the btype ID, two empty strings, 1 and the default
            // for the last argument.
            var sql = $@"exec RALDALIN_Gp_qrWl '{ToSqlText(model.btypeId)}','','',1,default";
            var dt = db.GetDataTable(sql);
            return dt;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its SQL literal, e.g. a'b becomes a''b. A
        /// null value becomes empty text.
        /// </summary>
        private static string ToSqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
