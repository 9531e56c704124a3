using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130

{
    /// <summary>
    /// 提物单类
    /// </summary>
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120.ExtractOrder
    {
      
    }
}
