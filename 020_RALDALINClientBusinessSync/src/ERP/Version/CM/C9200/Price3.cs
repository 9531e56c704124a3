/*
 * Empty subclass of CMSQIIV200.Price3; nothing is added or overridden, so every Price3 call here
 * runs the inherited code from that base class.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9200
{
    public class Price3 : CMSQIIV200.Price3
    {
     

    }
}
