/*
 * Price and Price3 declare no members and reuse their base classes unchanged.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    public class Price : CMSQIIV180.Price
    {
    }

    public class Price3 : CM.Base.Price3
    {
    }
}
