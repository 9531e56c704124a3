/*
 * Inherits all behavior of CMSQIIV205.WMS unchanged; the class declares no fields, methods or
 * overrides.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using Newtonsoft.Json;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Result;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    public class WMS : CMSQIIV205.WMS
    {
    }
}
