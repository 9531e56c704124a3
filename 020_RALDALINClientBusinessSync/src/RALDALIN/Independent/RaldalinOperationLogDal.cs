/*
 * Writes operation-log rows to raldalin_sys_data..RaldalinOperationlog and pages through them,
 * using an IDataBase the caller supplies. AddLog inserts one row and stamps it with the local
 * clock at the moment of the insert. GetList first configures the query on that IDataBase: source,
 * sort, filters, parameters, columns and page size. GetResultToTable then runs the query, and the
 * rows and paging counts are copied into a PageResult.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinOperationLogDal : InterFace.RaldalinOperationLogDal
    {
        public override bool AddLog(IDataBase db, RaldalinOperationLog Model)
        {
            string sql = @"insert into raldalin_sys_data..RaldalinOperationlog
                (shopId,keyword,module,createTime,OperationInfo,IP,webPath,rawUrl,reqbody)
           values(@shopId,@keyword,@module,@createTime,@OperationInfo,@IP,@webPath,@rawUrl,@reqbody)";
            db.AddInParam("shopId", Model.shopId);
            db.AddInParam("keyword", Model.keyword);
            db.AddInParam("module", Model.module);
            // createTime is taken from DateTime.Now and not from Model, so any createTime set on
            // the model is ignored and local time is stored.
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("OperationInfo", Model.OperationInfo);
            db.AddInParam("webPath", Model.webPath);
            db.AddInParam("rawUrl", Model.rawUrl);
            db.AddInParam("reqbody", Model.reqbody);
            db.AddInParam("IP", Model.IP);
            return db.ExecSQL(sql);
        }

        public override PageResult<List<RaldalinOperationLog>> GetList(IDataBase db, QueryPageParam param)
        {
            // The table is given the alias a, and the sort and every filter below refer to columns
            // through that alias.
            db.AddSelect(" raldalin_sys_data..RaldalinOperationlog  a", "a.Id");
            db.SortColumnNames = " a.Id desc ";
            // The shop filter is always added, so results never cover more than one shop.
            db.AddFilter(" a.shopId=@shopId ");
            db.AddInParam("shopId", param.shopId);
            if (!string.IsNullOrEmpty(param.keyword))
            {
                // One filter string joins the two LIKE tests with OR, so the keyword matches as a
                // substring of either column: for example, keyword 'pay' matches OperationInfo
                // 'repayment done'.
                db.AddFilter(" a.OperationInfo like '%'+@keyword+'%' or a.keyword like  '%'+@keyword+'%' ");
                db.AddInParam("keyword", param.keyword);
            }
            // The module filter is added only when dicWhere is non-null and contains a module key.
            // Otherwise no module condition applies.
            if (param.dicWhere != null && param.dicWhere.ContainsKey("module"))
            {
                db.AddWhere("a.module", param.dicWhere["module"]);
            }
            db.ColumnNames = "Id,shopId,keyword,module,createTime,OperationInfo,IP,webPath,rawUrl,reqbody";
            var res = new PageResult<List<RaldalinOperationLog>>();
            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = param.pageSize;
            // pageIndex is passed through unchanged, and the total rowCount and pageCount come
            // back as out values from the same paged call.
            var dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            res.data = dt.ToEntitiyList<RaldalinOperationLog>();
            res.pageCount = pageCount;
            res.rowCount = rowCount;
            // pageSize repeats the requested size, not the number of rows in data, so the last
            // page can hold fewer rows than this value.
            res.pageSize = param.pageSize;
            return res;
        }
    }
}
