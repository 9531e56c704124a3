/*
 * Custom report for this version takes all behavior from Base.Report; only a public parameterless
 * constructor is declared.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using Newtonsoft.Json;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 自定义报表
    /// </summary>
    public class Report : Base.Report
    {
#region 构造函数
        public Report() { }
#endregion

    }

}
