using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Config;
using System.Transactions;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    /// <summary>
    /// 报表 GM ERP v9.2.15 多账套
    /// </summary>
    public class Report : GM.T9V210.Report
    {
    }
}
