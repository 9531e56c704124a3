using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.Request;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    /// <summary>
    ///　数据同步　销售帐
    /// </summary>
    public class ABill : V989.ABill
    {
    }
}
