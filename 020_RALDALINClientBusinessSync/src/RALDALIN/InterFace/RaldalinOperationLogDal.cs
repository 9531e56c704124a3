/*
 * Writes and reads entries in RaldalinOperationlog through an IDataBase passed in by the caller.
 * The short AddLog overload builds a model and hands it to the full overload, which binds every
 * column and stamps the creation time. GetList pages the shop's entries newest first, with
 * optional keyword and module filters. GetLogByReqBody fetches one entry by matching the stored
 * request body.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Declared abstract, so it can only be used through a derived class.
    /// </summary>
    public abstract class RaldalinOperationLogDal
    {
        public bool AddLog(IDataBase db, int shopId, string keyword, string module, string OperationInfo, string ip)
        {
            // webPath, rawUrl and reqbody are not set here, so they keep their defaults on the new
            // model and are stored that way.
            return this.AddLog(db, new RaldalinOperationLog
            {
                shopId = shopId,
                keyword = keyword,
                module = module,
                OperationInfo = OperationInfo,
                IP = ip
            });
        }

        public virtual bool AddLog(IDataBase db, RaldalinOperationLog Model)
        {

            string sql = @"insert into RaldalinOperationlog
                (shopId,keyword,module,createTime,OperationInfo,IP,webPath,rawUrl,reqbody)
           values(@shopId,@keyword,@module,@createTime,@OperationInfo,@IP,@webPath,@rawUrl,@reqbody)";

            db.AddInParam("shopId", Model.shopId);
            db.AddInParam("keyword", Model.keyword);
            db.AddInParam("module", Model.module);
            // createTime comes from the local clock at insert time; any value already on the model
            // is ignored.
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("OperationInfo", Model.OperationInfo);
            db.AddInParam("webPath", Model.webPath);
            db.AddInParam("rawUrl", Model.rawUrl);
            db.AddInParam("reqbody", Model.reqbody);
            db.AddInParam("IP", Model.IP);

            return db.ExecSQL(sql);
        }



        /// <summary>
        /// ERP日志获取
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinOperationLog>> GetList(IDataBase db, QueryPageParam param)
        {

            // Pages over the log table aliased as a, sorted by a.Id descending, so the most
            // recently inserted entries come first.
            db.AddSelect(" RaldalinOperationlog  a", "a.Id");
            db.SortColumnNames = " a.Id desc ";
            db.AddFilter(string.Format(" a.shopId={0} ", param.shopId));
            if (!string.IsNullOrEmpty(param.keyword))
            {
                // One bound @keyword parameter matches as a substring of either OperationInfo or
                // keyword. An empty keyword adds no filter.
                db.AddFilter(" a.OperationInfo like '%'+@keyword+'%' or a.keyword like  '%'+@keyword+'%' ");
                db.AddInParam("keyword", param.keyword);
            }
            string modele;
            // The module filter applies only when dicWhere exists, has a module key, and that
            // value is not blank.
            if (param.dicWhere != null && param.dicWhere.TryGetValue("module", out modele))
            {
                if (!string.IsNullOrWhiteSpace(modele))
                {
                    db.AddWhere("a.module", param.dicWhere["module"]);
                }
            }

            db.ColumnNames = @"Id,shopId,keyword,module,createTime,OperationInfo,IP,webPath,rawUrl,reqbody";

            PageResult<List<RaldalinOperationLog>> data = new PageResult<List<RaldalinOperationLog>>();
            int totalrecords = 0;
            int pageCount = 0;
            db.PageSize = param.pageSize;
            var re = db.GetResultToTable(param.pageIndex, out totalrecords, out pageCount);

            data.data = re.ToEntitiyList<RaldalinOperationLog>();
            data.pageCount = pageCount;
            data.rowCount = totalrecords;
            data.pageSize = param.pageSize;
            return data;
        }
        /// <summary>
        /// 获取推单日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="reqbody"></param>
        /// <returns></returns>
        public virtual RaldalinOperationLog GetLogByReqBody(IDataBase db, int shopId, string reqbody)
        {
            // reqbody is used as a LIKE pattern exactly as given, so a caller who wants a partial
            // match must add its own % wildcards.
            string sql = @" select * from RaldalinOperationlog where shopid=@shopId and reqbody like @reqbody ";
            db.AddInParam("shopId", shopId);
            db.AddInParam("reqbody", reqbody);
            return db.GetDataRow(sql).ToEntity<RaldalinOperationLog>();
        }

    }
}
