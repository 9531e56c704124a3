/*
 * Empty subclass; all Order behaviour, including its period, comes from Base.Order.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV165
{
    public class Order : Base.Order
    {


       
      
    }


}
