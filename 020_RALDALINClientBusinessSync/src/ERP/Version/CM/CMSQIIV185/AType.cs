/*
 * Declares no members and keeps the base AType behaviour unchanged.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    public class AType : Base.AType
    {
    }
}
