using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 价格下载接口 v3
    /// </summary>
    public class Price3 : ERP.Version.A8.V992.Price3
    {
    }
}
