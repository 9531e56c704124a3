/*
 * Inherits all report behavior from the C9208 Report class unchanged; only a public parameterless
 * constructor is declared, with no overrides.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using Newtonsoft.Json;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9210
{
    /// <summary>
    /// 商品销售汇总表
    /// </summary>
    public class Report : C9208.Report
    {
#region 构造函数
        public Report() { }
#endregion   

    }

}
