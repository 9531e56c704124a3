/*
 * Price sync for C9210, inherited unchanged from CMSQIIV210.Price.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9210
{
    public class Price : CMSQIIV210.Price
    {
    }
}
