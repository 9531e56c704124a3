/*
 * Maps a list of bill codes to ERP bill ids by looking them up across five ERP bill index tables
 * at once.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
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
using System.Data;
using System.Linq;


namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V68
{
    public class UpInOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V65.UpInOrder
    {
        /// <summary>
        /// Returns one row per match with columns BillNumberId and Number; a code present in more
        /// than one table yields more than one row, and a code found nowhere yields none.
        /// </summary>
        public override System.Data.DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            db.ClearParam();
            // The same code list is spliced into each IN clause; order-index rows are taken
            // regardless of RedWord, while the other four tables keep only RedWord = 0 rows.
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
