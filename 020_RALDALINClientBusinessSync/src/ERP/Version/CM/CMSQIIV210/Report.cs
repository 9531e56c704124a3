/*
 * Gives CMSQIIV210 a Report that adds nothing and reuses CMSQIIV208's Report as is.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
  public class Report  : Version.CM.CMSQIIV208.Report
  {
    public Report()
      : base()
    {
    }
  }
}
