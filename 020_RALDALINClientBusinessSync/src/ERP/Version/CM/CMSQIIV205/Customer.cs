using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 销售客户接口
    /// </summary>
    public class Customer : CMSQIIV200.Customer
    {

    }
}
