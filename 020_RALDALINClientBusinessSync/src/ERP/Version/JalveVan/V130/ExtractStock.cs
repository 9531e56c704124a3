using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130

{
    /// <summary>
    /// 提货获取即时库存类
    /// </summary>
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120.ExtractStock

    {
        
    }
}
