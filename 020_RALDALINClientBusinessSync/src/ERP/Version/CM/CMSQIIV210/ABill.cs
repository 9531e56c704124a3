/*
 * Gives CMSQIIV210 an ABill that adds nothing and reuses CMSQIIV208's ABill as is.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
  public class ABill : Version.CM.CMSQIIV208.ABill
  {
    public ABill()
      : base()
    {
    }
  }
}
