/*
 * Empty subclass of CMSQIIV200.OrderM2; every member is inherited, so this namespace behaves
 * exactly like that base.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9200
{
    public class OrderM2 : CMSQIIV200.OrderM2
    {

    }
}
