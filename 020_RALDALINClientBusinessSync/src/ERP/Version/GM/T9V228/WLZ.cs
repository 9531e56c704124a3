/*
 * Serves customer account statements for this version. GetSaleAccountList runs the
 * p_XIWA_ReaccountQuery procedure as the operator that GetOperatorID finds, turns the rows into
 * bill entries plus a running-total figure, and pages them in memory. It then adds receivable and
 * prepaid totals from GetWLZ. GetWLZ, GetQM and GetWLZPageList are passed to a new
 * CM.CMSQIIV228.WLZ on each call.
 */
using Newtonsoft.Json;
using RALDALIN.Client.Business.Sync.ERP.Version.GM;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V175;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V228
{
    public class WLZ : T9V210.WLZ
    {
        /// <summary>
        /// Uses the first login user flagged ismanager=1; with no such row, or a blank etypeid, it
        /// returns "00001".
        /// </summary>
        protected string GetOperatorID(IDataBase db)
        {
            //从DB获取 
            string sql = $"select top 1 etypeid from T_GBL_LoginUser where ismanager=1";
            var etypeid = db.GetString(sql);
            if (!string.IsNullOrWhiteSpace(etypeid))
            {
                return etypeid;
            }
            return "00001";
        }

        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            var operatorId = GetOperatorID(db);
            // The employee filter is passed empty, and the procedure is asked for one page of up
            // to 5000 rows starting at index 0; paging for the caller happens later in memory.
            db.AddInParam("szBTypeID", model.btypeId);
            db.AddInParam("szETypeID", "");
            db.AddInParam("szBeginDate", model.startTime);
            db.AddInParam("szEndDate", model.endTime);
            db.AddInParam("OperatorID", operatorId);
            db.AddInParam("szshowbill", 0);
            db.AddInParam("IsPaging", 1);
            db.AddInParam("PageIndex", 0);
            db.AddInParam("PageSize", 5000);
            db.AddOutParam("PageTotal", System.Data.DbType.Int32, 1000);
            var dataView = db.GetDataTableByProc("p_XIWA_ReaccountQuery");

            // PageTotal is read before ClearParam; clearing afterwards keeps these parameters out
            // of the GetWLZ call on the same db below.
            var rTotal = db.GetOutParamValue<int>("PageTotal");
            db.ClearParam();

            BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> vApiResult = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            List<QCTWLZSaleAccountModel> billLists = new List<QCTWLZSaleAccountModel>();
            // Walks rows from last to first, so billLists holds them in the reverse of the
            // procedure's order.
            for (var i = dataView.Rows.Count - 1; i >= 0; i--)
            {
                var dr = dataView.Rows[i];
                QCTWLZSaleAccountModel ui = new QCTWLZSaleAccountModel();
                ui.BillCode = dr["number"].ToString();
                ui.TotalMoney = dr["total"].ToString().ToDecimalIfNull();
                // The row whose vchname is "合计" only supplies currentMoney, rounded to 2 places,
                // and is never added to the list.
                if (dr["vchname"].ToString() == "合计")
                {
                    vApiResult.currentMoney = dr["NoTotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                }
                else if (ui.TotalMoney == 0 || dr["vchname"].ToString() == "")
                {
                    // Rows with a zero total or an empty vchname are dropped.
                    continue;
                }
                else
                {
                    // An empty OrderDate stays empty; otherwise it is parsed, with DateTime.Now
                    // passed as the fallback, and written as yyyy-MM-dd.
                    ui.BillDate = string.IsNullOrEmpty(dr["OrderDate"].ToString()) ? "" : dr["OrderDate"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                    ui.billType = GetBillTypeName(dr["vchtype"].ToString());
                    ui.NoCompleteTotal = dr["NoTotal"].ToString().ToDecimalIfNull();
                    billLists.Add(ui);
                }
            }

            // pageIndex is 1-based: page 2 with pageSize 20 skips 20 kept rows and takes the next
            // 20, and a page past the end yields an empty list.
            vApiResult.list = billLists.Skip((model.pageIndex - 1) * model.pageSize).Take(model.pageSize).ToList();
            vApiResult.pageCount = pageHelper.getPageCount(billLists.Count, model.pageSize);
            vApiResult.pageSize = model.pageSize;
            vApiResult.pageIndex = model.pageIndex;

            // Receivable and prepaid totals come from the first row of GetWLZ; when it has no rows
            // both keep their defaults.
            var bGetWLZ = GetWLZ(db, model);
            if (bGetWLZ != null && bGetWLZ.Rows.Count > 0)
            {
                vApiResult.noCompleteTotal = bGetWLZ.Rows[0]["ARTotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2); // 总应收款
                vApiResult.balance = bGetWLZ.Rows[0]["PreTotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
            }
            // total counts every kept row, not just the rows on the current page.
            vApiResult.total = billLists.Count;
            return vApiResult;
        }

        /// <summary>
        /// Handled entirely by the CM.CMSQIIV228 implementation, as are GetWLZ and GetQM below,
        /// each with a new instance per call.
        /// </summary>
        public override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZPageList(IDataBase db, RaldalinConfig raldalinConfig, BTypeWLZQueryParam query)
        {
            return new CM.CMSQIIV228.WLZ().GetWLZPageList(db, raldalinConfig, query);
        }

        public override DataTable GetWLZ(IDataBase db, WLZQueryParam model)
        {
            return new CM.CMSQIIV228.WLZ().GetWLZ(db, model);
        }
        public override DataTable GetQM(IDataBase db, WLZQueryParam model)
        {
            return new CM.CMSQIIV228.WLZ().GetQM(db, model);
        }

    }
}
