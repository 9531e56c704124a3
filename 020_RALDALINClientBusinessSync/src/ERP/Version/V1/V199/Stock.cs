using System;
using RALDALIN.Client.Business.Sync.ErpHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.ErpCode;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V199
{
    /// <summary>
    /// 仓库类接口
    /// </summary>
    public class Stock : A8.V99.Stock
    {
    }
}
