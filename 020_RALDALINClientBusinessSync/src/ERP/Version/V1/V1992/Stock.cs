using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1992
{
    /// <summary>
    /// 仓库类接口
    /// </summary>
    public class Stock : A8.V992.Stock
    {
    }
}
