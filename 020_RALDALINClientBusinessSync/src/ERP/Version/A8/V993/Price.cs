using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 下载商品价格 
    /// </summary>
    public class Price : ERP.Version.A8.V992.Price
    {
    }
}
