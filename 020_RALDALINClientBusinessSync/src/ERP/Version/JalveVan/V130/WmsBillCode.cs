using RALDALIN.Client.Business.Sync.ERP.Interface;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130

{
    /// <summary>
    /// WMS单据号转账套单据号的类
    /// </summary>
    public class WmsBillCode : IWmsBillCode
    {
        
    }

}
