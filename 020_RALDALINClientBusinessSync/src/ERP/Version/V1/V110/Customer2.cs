using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V110
{
    /// <summary>
    /// 客户接口
    /// </summary>
    public class Customer2 : A8.V98.Customer2
    {
    }
}
