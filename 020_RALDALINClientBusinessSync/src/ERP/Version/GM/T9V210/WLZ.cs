using RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    /// <summary>
    /// T9系列版本（本地部署）
    /// </summary>
    public class WLZ : T9V208.WLZ
{
}
}
