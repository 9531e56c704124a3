using Newtonsoft.Json;
using RALDALIN.Client.Business.ErpBusiness;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Configuration;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Const;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Logger;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.GJP;
using RALDALIN.Client.Model.GJP.ExpressPrint;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.RaldalinMarket;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryParam.Report;
using RALDALIN.Client.Model.QueryParam.Report.AR;
using RALDALIN.Msg.Push.MqttHttpMsgHandler.Domain;
using RALDALIN.SDK;
using RALDALIN.SDK.RENMETRA.BS.Common.Request;
using RALDALIN.SDK.RENMETRA.Custom;
using RALDALIN.SDK.RENMETRA.HH.Common.Request;
using RALDALIN.SDK.RENMETRA.Stock;
using RALDALIN.SDK.RENMETRA.Sys;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.SymeVia;
using RALDALIN.SDK.BelvaLix.Entities.Response;
using RALDALIN.SDK.BelvaLix.Entities.Response.ExpressOrder;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Entity;
using RALDALIN.SDK.JalveVan.Extension;
using RALDALIN.SDK.JalveVan.Requests.PrintOrder;
using RALDALIN.SDK.JalveVan.Services.PrintOrder;
using RALDALIN.Web.APIClientGet.Entity.Gjp;
using RALDALIN.Web.APIClientGet.ERPSyncAPIClient;
using System;
using System.IO.Compression;
using YYTData = RALDALIN.Client.Model.LANMENEX.YYTData;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    /// <summary>
    /// The report adapter for 20.8 adds nothing to the 20.5 one. All behaviour is inherited.
    /// </summary>
    public class Report : CMSQIIV205.Report
    {
    }
}
