/*
 * Report for version C9208 reuses the C9205 Report behavior with no changes.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9208
{
    public class Report : C9205.Report
    {
    }
}
