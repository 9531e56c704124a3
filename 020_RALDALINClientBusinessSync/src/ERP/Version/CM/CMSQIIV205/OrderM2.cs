using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    //销售订单接口
    public class OrderM2 : CMSQIIV200.OrderM2
    {

    }
}
