/*
 * Product2 for C9210, inherited unchanged from CMSQIIV210.Product2.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9210
{
    public class Product2 : CMSQIIV210.Product2
    {
    }
}
