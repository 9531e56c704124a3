using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130

{
    /// <summary>
    /// 账户插入供应商或者客户
    /// </summary>
    public class Customer2 : global::RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120.Customer2
    {
    }
}
