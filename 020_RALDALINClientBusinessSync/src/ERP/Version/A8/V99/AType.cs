using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    /// <summary>
    ///　数据同步　销售类型
    /// </summary>
    public class AType : V989.AType
    {
    }
}
