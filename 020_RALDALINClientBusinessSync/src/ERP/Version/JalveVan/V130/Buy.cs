using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
    /// <summary>
    /// 采购入库单
    /// 采购单
    /// </summary>
    public class Buy : V120.Buy
    {
    }
}
