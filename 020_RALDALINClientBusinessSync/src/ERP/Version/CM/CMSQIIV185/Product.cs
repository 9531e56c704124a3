/*
 * Product and Product2 add nothing, so this version uses the inherited CMSQIIV180 and CM base
 * product code as is.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    public class Product : CMSQIIV180.Product
    {
    }

    public class Product2 : CM.Base.Product2
    {
    }
}
