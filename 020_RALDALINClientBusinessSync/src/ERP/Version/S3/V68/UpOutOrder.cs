/*
 * Resolves bill codes to ERP BillNumberId values for the out-order sync by searching five ERP bill
 * index tables in one union query.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.S3.V65;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V68
{
    public class UpOutOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V65.UpOutOrder
    {
        /// <summary>
        /// The result has BillNumberId and Number columns; each table match is its own row, so a
        /// code present in two tables appears twice and an unknown code is simply absent.
        /// </summary>
        public override System.Data.DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            db.ClearParam();
            // Bill_OrderIndex rows are matched on code alone, while sale, buy, stock and self-made
            // rows must also have RedWord = 0; the code list is repeated in all five IN clauses.
            string sql = @"select BillNumberId,Billcode as Number from Bill_OrderIndex where Billcode in(" + list.ToJoinSqlString() + @")
                            union all 
                            select BillNumberId,BillCode as Number  from Bill_SaleIndex where RedWord = 0 and BillCode in(" + list.ToJoinSqlString() + @")
                            union all 
                            select BillNumberId,BillCode as Number  from Bill_BuyIndex where RedWord = 0 and BillCode in(" + list.ToJoinSqlString() + @")
                            union all 
                            select BillNumberId,BillCode as Number  from Bill_StockIndex where RedWord = 0 and BillCode in(" + list.ToJoinSqlString() + @") 
                            union all 
                            select BillNumberId,BillCode as Number  from Bill_SelfMadeIndex where RedWord = 0 and BillCode in(" + list.ToJoinSqlString() + @") ";

            return db.GetDataTable(sql);
        }
    }
}
