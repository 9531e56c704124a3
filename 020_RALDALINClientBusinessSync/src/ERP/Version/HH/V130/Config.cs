using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// 核果-V1.30-特殊配置
    /// </summary>
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V129.Config
    {
    }
}
