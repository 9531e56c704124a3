using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1994
{
    /// <summary>
    /// 收付款单
    /// </summary>
    public class ABill : A8.V994.ABill
    {
    }
}
