/*
 * Exposes a Report type under the CMSQIIV208 namespace that adds and overrides nothing, so code
 * resolving this version's Report gets CMSQIIV205.Report's behaviour unchanged.
 */
using Newtonsoft.Json;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.SymeVia;
using RALDALIN.SDK.JalveVan;
using System;
using System.IO.Compression;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    public class Report : CMSQIIV205.Report
    {
    }
}
