/*
 * Empty subclass of Base.OrderM2; every member is inherited and nothing here changes it.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV165
{
    public class OrderM2 : Base.OrderM2
    {
      
    }
}
