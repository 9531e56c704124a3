/*
 * Gives CMSQIIV210 an AType that adds nothing and reuses CMSQIIV208's AType as is.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
  public class AType : Version.CM.CMSQIIV208.AType
  {
    public AType()
      : base()
    {
    }
  }
}
