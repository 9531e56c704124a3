using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1988
{
    /// <summary>
    /// 客户资料接口
    /// </summary>
    public class Customer : A8.V988.Customer
    {
    }
}
