/*
 * Records and pages operation-log entries for a shop. AddLog binds the model's fields plus the
 * current local time as createTime, ignoring any createTime on the model, and returns ExecSQL's
 * bool. GetList configures db's paging query: source table and key, sort, filters, column list and
 * page size. It then calls GetResultToTable, which yields the page's rows together with the total
 * row and page counts, and copies these into a PageResult. Because these settings live on db, all
 * of them are applied before GetResultToTable runs.
 */
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using System;
namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    /// <summary>
    /// Writes and pages the operation log kept in raldalin_sys_data.RaldalinOperationlog.
    /// </summary>
    public class RaldalinOperationLogDal : InterFace.RaldalinOperationLogDal
    {
        public override bool AddLog(IDataBase db, RaldalinOperationLog Model)
        {
            var sb = @"insert into raldalin_sys_data.RaldalinOperationlog
                (shopId,keyword,module,createTime,OperationInfo,IP,webPath,rawUrl,reqbody)
           values(@shopId,@keyword,@module,@createTime,@OperationInfo,@IP,@webPath,@rawUrl,@reqbody)";
            db.AddInParam("shopId", Model.shopId);
            db.AddInParam("keyword", Model.keyword);
            db.AddInParam("module", Model.module);
            db.AddInParam("createTime", System.DateTime.Now);
            db.AddInParam("OperationInfo", Model.OperationInfo);
            db.AddInParam("webPath", Model.webPath);
            db.AddInParam("rawUrl", Model.rawUrl);
            db.AddInParam("reqbody", Model.reqbody);
            db.AddInParam("IP", Model.IP);
            return db.ExecSQL(sb);
        }

        public override PageResult<List<RaldalinOperationLog>> GetList(IDataBase db, QueryPageParam param)
        {
            db.AddSelect(" raldalin_sys_data.RaldalinOperationlog  a", "a.Id");
            // Sorting by Id descending puts the highest Ids on page 1.
            db.SortColumnNames = " a.Id desc ";
            // Every list is limited to the requested shop. The keyword filter below is added only
            // when the keyword is non-empty.
            db.AddFilter($" a.shopId={param.shopId} ");
            if (!string.IsNullOrEmpty(param.keyword))
            {
                // One @keyword parameter is matched as a substring of both OperationInfo and
                // keyword, so "sync" matches "resync" and "sync failed".
                db.AddFilter($" (a.OperationInfo like concat('%',@keyword,'%') or a.keyword like  concat('%',@keyword,'%')) ");
                db.AddInParam("keyword", param.keyword);
            }
            // A null dicWhere, or one without a "module" key, adds no module filter.
            if (param.dicWhere != null && param.dicWhere.ContainsKey("module"))
            {
                db.AddWhere($"a.module", param.dicWhere["module"]);
            }

            db.ColumnNames = "Id,shopId,keyword,module,createTime,OperationInfo,IP,webPath,rawUrl,reqbody";
            PageResult<List<RaldalinOperationLog>> ResultPage = new PageResult<List<RaldalinOperationLog>>();
            int RecordCount = 0; int PageCount = 0;
            db.PageSize = param.pageSize;
            var dt = db.GetResultToTable(param.pageIndex, out RecordCount, out PageCount);
            
            ResultPage.data = dt.ToEntitiyList<RaldalinOperationLog>();
            ResultPage.pageCount = PageCount;
            ResultPage.rowCount = RecordCount;
            // pageSize echoes the requested size, not the number of rows in data; the last page
            // can hold fewer.
            ResultPage.pageSize = param.pageSize;
            return ResultPage;
        }
    }
}
