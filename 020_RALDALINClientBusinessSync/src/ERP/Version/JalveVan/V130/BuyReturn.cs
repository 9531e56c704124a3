using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
    /// <summary>
    /// 采购退货单
    /// </summary>
    public class BuyReturn : V120.BuyReturn
    {
    }
}
