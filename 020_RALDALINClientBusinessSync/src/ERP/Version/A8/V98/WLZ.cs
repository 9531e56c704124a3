/*
 * Overrides the V97 WLZ account-statement queries with calls to three accounts-receivable and
 * payable procedures in the ERP database. GetList runs the detail procedure and maps each row to a
 * QCTWLZModel, turning the opening and closing balance rows into labelled entries. GetQM runs the
 * tree procedure for today only, and GetYCK runs the list procedure for today only. Each returns
 * the procedure output for the given STypeId and BTypeId.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V97;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
    public class WLZ : V97.WLZ
    {
        public override PageListModleEntity GetList(IDataBase db, global::RALDALIN.Client.Model.QueryParam.WLZQueryParam model)
        {
            // Operator id and the remaining flags below are fixed; only the dates and the two type
            // ids come from the caller.
            db.AddInParam("OperatorId", "00001");
            db.AddInParam("StartDate", model.startTime);
            db.AddInParam("EndDate", model.endTime);
            db.AddInParam("STypeId", model.StypeId);
            db.AddInParam("BTypeId", model.btypeId);
            db.AddInParam("Cid", "0");
            db.AddInParam("IsDetail", "True");
            // Bill types included in the detail, passed to the procedure as one comma-separated
            // string.
            db.AddInParam("BillType", "215,11,45,160,141,34,6,161,145,116,115,128,129,4,189,66,190,148,150,149,151,450,36,93,84,85,159,167,168,170,172,181,312,213,212,305,423,424,426");
            db.AddInParam("WhichDetail", "B");
            db.AddInParam("IsShowAll", "1");
            db.AddInParam("queryinvoice", "0");
            db.AddInParam("IsAccountDate", "0");
            db.AddInParam("QueryAccountDate", "0");
            db.AddInParam("isLoginHit", "0");
            // The placeholders are listed in the same order as the parameters added above, and
            // each name must match an added parameter.
            string sql = "exec Web_QueryArApAuditAccountDetail @OperatorId,@StartDate,@EndDate,@STypeId,@BTypeId,@Cid,@IsDetail,@BillType,@WhichDetail,@IsShowAll,@queryinvoice,@IsAccountDate,@QueryAccountDate,@isLoginHit;";
            var _dt = db.GetDataTable(sql);

            List<QCTWLZModel> list = new List<QCTWLZModel>();
            QCTWLZModel entity;
            // Rows are walked from last to first, so the list comes out in the reverse of the
            // procedure's row order.
            for (int i = _dt.Rows.Count - 1; i >= 0; i--)
            {
                DataRow row = _dt.Rows[i];
                entity = new QCTWLZModel();
                entity.BillNo = row["BillCode"].ToString();
                entity.BillMoney = row["BillToTal"].ToString().ToDecimalIfNull();
                // An empty billDate stays empty; any other value is parsed and reformatted as
                // yyyy-MM-dd.
                entity.BillDate = string.IsNullOrEmpty(row["billDate"].ToString()) ? "" : row["billDate"].ToString().ToDateTimeIfNull().ToString("yyyy-MM-dd");
                entity.YYJE = row["PREFERENCEMoney"].ToString().ToDecimalIfNull();
                entity.WLYE = row["ARToTal"].ToString().ToDecimalIfNull();

                // BillType -1 marks the opening-balance row (labelled 期初) and -10 marks the
                // closing-balance row (labelled 期末); for these the date is cleared and BillMoney
                // is set to the balance in ARToTal.
                if (row["BillType"].ToString() == "-1" || row["BillType"].ToString() == "-10")
                {
                    entity.BillNo = row["BillType"].ToString() == "-10" ? "期末" : "期初";
                    entity.BillDate = "";
                    entity.BillMoney = entity.WLYE;
                }
                list.Add(entity);
            }
            // Every row is returned in one list; total and pageCount are fixed at 0 and only
            // pageSize and pageIndex are echoed from the request.
            return new PageListModleEntity() { list = list, pageCount = 0, pageSize = model.pageSize, pageIndex = model.pageIndex, total = 0 };
        }
        public override DataTable GetQM(IDataBase db, global::RALDALIN.Client.Model.QueryParam.WLZQueryParam model)
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            db.AddInParam("STypeId", model.StypeId);
            db.AddInParam("BTypeId", model.btypeId);
            // Today's date is written into the SQL text as both start and end, while the two type
            // ids are bound as parameters.
            string sql = "exec Web_QueryArApAuditAccountTree '00001','" + date + "','" + date + "',@STypeId,@BTypeId,0,'0';";
            return db.GetDataTable(sql);
        }

        public override DataTable GetYCK(IDataBase db, global::RALDALIN.Client.Model.QueryParam.WLZQueryParam model)
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            db.AddInParam("STypeId", model.StypeId);
            db.AddInParam("BTypeId", model.btypeId);
            // Named arguments request page 1 with 14 rows per page, and the zero-showing flags are
            // set to 1.
            string sql = @"exec Web_QueryYsYfCxList @OperatorId='00001',@StartDate='" + date + @"',
                @EndDate='" + date + @"',@STypeId=@STypeId,@BTypeId=@BTypeId,@DTypeId='',@ETypeId='',
                @PageRows=14,@GoPageNo=1,@UserCode='',@FullName='',@bCount=10,@bPageNo=1,@IsSum=0,
                @ShowZero=1,@ShowBtypeZero=1";
            return db.GetDataTable(sql);
        }
    }
}
