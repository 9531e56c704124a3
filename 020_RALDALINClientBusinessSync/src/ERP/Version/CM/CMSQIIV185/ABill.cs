/*
 * Declares no members and keeps the base ABill behaviour unchanged.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    public class ABill : Base.ABill
    {


    }
}
