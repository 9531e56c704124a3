/*
 * Serves a paged branch-organization lookup for the current shop. The "data" request parameter is
 * parsed into STypeQueryParam. The shop ID selects both the SType implementation from SyncFactory
 * and the database from DataBaseHelper. The page comes back as ApiPageResult, trimmed to sid and
 * STypeFullName per row.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.Model.Result;
using RALDALIN.Client.UI;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// 分支机构接口
    /// </summary>
    public class SType : APIBase
    {
        /// <summary>
        /// 分页获取分支机构列表
        /// </summary>
        /// <returns></returns>
        public object GetStypePageList()
        {
            STypeQueryParam get = WebHelper.GetRequestParam("data").ParseFormJson<STypeQueryParam>();
            // A null parse result stops the request with code 3000001 before any database or
            // implementation is resolved.
            if (get == null)
                throw new ApiException(3000001, "请传入data参数信息");
            //分支机构接口实例
            var sTypeIStock = SyncFactory.GetSType(shop.ID.ToString());
            //数据库连接实例
            var db = DataBaseHelper.GetDB(shop.ID.ToString());
            // The client's stypeName becomes the STypeFullName filter, and the paging values pass
            // through unchanged.
            var request = new STypeRequest
            {
                shopId = shop.ID,
                pageIndex = get.pageIndex,
                pageSize = get.pageSize,
                STypeFullName = get.stypeName,
            };
            //分页获取分支机构
            PageResult<List<STypeResult>> result = sTypeIStock.GetSTypePageList(request, db);
            // A null page is treated as a failed lookup rather than an empty one.
            if (result == null) throw new ApiException("获取分支机构分页列表出错");
            // pageIndex and pageSize echo the request, while pageCount and total come from the
            // query result; list stays null when result.data is null.
            return new ApiPageResult<object>
            {
                pageIndex = get.pageIndex,
                pageSize = get.pageSize,
                pageCount = result.pageCount,
                total = result.rowCount,
                list = result.data?.Select(i => (object)new { i.sid, i.STypeFullName }).ToList()
            };
        }
    }
}
