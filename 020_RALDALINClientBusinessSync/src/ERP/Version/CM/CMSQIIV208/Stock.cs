using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    /// <summary>
    /// 库存接口
    /// </summary>
    public class Stock : CMSQIIV205.Stock
    {

    }
}
