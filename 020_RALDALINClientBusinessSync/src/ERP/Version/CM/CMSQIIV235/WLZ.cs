/*
 * Builds one page of a customer's receivable detail statement, plus summary amounts, for the sales
 * ledger view. GetSaleAccountList runs a paged stored procedure whose first table holds the page
 * rows and whose second table holds the outstanding total. It reads the total row count from an
 * output parameter and then clears the parameter list. After that it calls the inherited GetWLZ on
 * the same database object for the receivable and prepaid figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV235
{
    /// <summary>
    /// 崇文商启进销存v2.3.5，往来账相关版本号
    /// </summary>
    public class WLZ : Sync.ERP.Version.CM.CMSQIIV228.WLZ
    {
        #region 往来账

        #region 销售往来账
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {

            BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>
            {
                pageIndex = model.pageIndex,
                pageSize = model.pageSize
            };

            db.AddInParam("erpBtypeId", model.btypeId);
            db.AddInParam("startTime", model.startTime);
            db.AddInParam("endTime", model.endTime);
            db.AddInParam("pageIndex", model.pageIndex);
            db.AddInParam("pageSize", model.pageSize);
            // The total row count comes back through this output parameter and is read only after
            // the procedure has run.
            db.AddOutParam("pageTotal", DbType.Int32, 1000);
            DataSet ds = db.GetDataSetByProc("RALDALIN_P_Inf_CurrentStatement_ReceiveDetail");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                // Getting no result set at all is treated as a failure, not as an empty page.
                throw new CustomReportException("获取【应用中心-往来报表-应收汇总表-应收明细表】失败");
            }
            int total = db.GetOutParamValue<int>("PageTotal");
            // Clearing after the output value is read keeps these paging parameters from carrying
            // into the GetWLZ call below.
            db.ClearParam();
            DataTable dt = ds.Tables[0]; //分页查询
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                result.list = new List<QCTWLZSaleAccountModel>();
            }
            else
            {
                result.list = dt.ToEntitiyList<QCTWLZSaleAccountModel>();
            }
            result.total = total;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            // The first row of the second result table supplies the amount still outstanding.
            result.currentMoney = ds.Tables[1].Rows[0]["NoCompleteTotal"].ToDecimalIfNull(); //往来账数据

            DataTable dt2 = GetWLZ(db, model);
            if (dt2 != null && dt2.Rows != null && dt2.Rows.Count > 0)
            {
                string ARTagName = "ARTotal";

                string PreTagName = "PreTotal";
                // Nat-prefixed columns are preferred when the returned table has them; otherwise
                // the plain ARTotal and PreTotal columns are read. If that table is empty,
                // noCompleteTotal and balance keep their defaults.
                if (dt2.Columns.Contains("NatARTotal"))
                {
                    ARTagName = "NatARTotal";
                }
                if (dt2.Columns.Contains("NatPreTotal"))
                {
                    PreTagName = "NatPreTotal";
                }
                result.noCompleteTotal = dt2.Rows[0][ARTagName].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                result.balance = dt2.Rows[0][PreTagName].ToDecimalIfNull().ToKeepDecimalPlaces(2);
            }
            return result;
        }
        #endregion

        #endregion

    }
}
