/*
 * Price3 for C9210, inherited unchanged from CMSQIIV210.Price3.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9210
{
    public class Price3 : CMSQIIV210.Price3
    {
    }
}
