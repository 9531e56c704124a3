using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    /// <summary>
    /// 采购.
    /// </summary>
    public class Buy : V989.Buy
    {
    }
}
