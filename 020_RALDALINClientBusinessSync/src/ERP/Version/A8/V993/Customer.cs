using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 客户档案
    /// </summary>
    public class Customer : V992.Customer
    {

    }
}
