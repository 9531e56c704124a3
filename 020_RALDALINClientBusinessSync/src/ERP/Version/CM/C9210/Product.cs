/*
 * Product sync for C9210, inherited unchanged from CMSQIIV210.Product.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9210
{
    public class Product : CMSQIIV210.Product
    {
    }
}
