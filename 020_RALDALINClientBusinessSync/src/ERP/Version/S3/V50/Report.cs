/*
 * Declares V50 Report as an empty subclass, so every member and all behaviour are inherited
 * unchanged from V20.Report.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Msg.Push;
using RALDALIN.SDK;
using System;
using RALDALIN.Client.Model.QueryParam;
using System.DirectoryServices.AccountManagement;
using RALDALIN.SDK.HH;
using System.Collections.Concurrent;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    public class Report : V20.Report
    {
    }
}
