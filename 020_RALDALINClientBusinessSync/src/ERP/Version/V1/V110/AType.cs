using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V110
{
    /// <summary>
    /// 账户类
    /// </summary>
    public class AType : A8.V98.AType
    {
    }
}
