/*
 * Reuses the CMSQIIV210 Report behavior with no account set redirection.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class Report : CMSQIIV210.Report
    {

    }
}
