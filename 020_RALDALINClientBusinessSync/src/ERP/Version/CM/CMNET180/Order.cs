/*
 * Empty subclass of CMSQIIV180.Order, which passes through to CMSQIIV175.Order and its yyyyMM
 * getPeriod override unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET180
{
    public class Order : CMSQIIV180.Order
    {
       
    }
}
