/*
 * Declares the V993 report type as a plain subclass of the V992 one with no members of its own, so
 * every behaviour comes from the base class.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using log4net;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class Report : V992.Report
    {
    }
}
