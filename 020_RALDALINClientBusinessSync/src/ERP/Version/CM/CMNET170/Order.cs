/*
 * Empty subclass of CMSQIIV170.Order, so it inherits that class's getPeriod, which returns the
 * current month as yyyyMM.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET170
{
    public class Order : CMSQIIV170.Order
    {
     
    }


}
