using System;
using System.Web;
using System.Data.SqlClient;

using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.GARVENEX
{
    /// <summary>
    /// 获取库存
    /// </summary>
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base.ExtractStock
    {}
}
