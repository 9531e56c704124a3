/*
 * Subclass of CM.Base.Report for this namespace, adding no members.
 */
using System;

using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9205
{
    public class Report : CM.Base.Report
    {
        
    }
}
