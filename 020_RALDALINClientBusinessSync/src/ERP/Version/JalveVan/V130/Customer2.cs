using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Project.I69;
using RALDALIN.Client.Model.RaldalinSync;
using RALDALIN.Client.Model.U8API;
using RALDALIN.Client.Model.U8API.Response;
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
