/*
 * Adds no members to the V210 report handler, so every report call for this version runs the V210
 * code.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    public class Report : CMSQIIV210.Report
    {

    }
}
