using System;
using System.Security.AccessControl;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1988
{
    /// <summary>
    /// 职员类接口
    /// </summary>
    public class Stype : A8.V988.SType
    {
    }
}
