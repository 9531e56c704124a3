using System;
using System.Web;
using System.Data.SqlClient;

using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base
{
    /// <summary>
    /// 获取库存
    /// </summary>
    public partial class ExtractStock : IExtractStock
    {
    }
}
