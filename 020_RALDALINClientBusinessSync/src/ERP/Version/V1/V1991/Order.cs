using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1991
{
    /// <summary>
    /// 订单格式 A版
    /// </summary>
    public class Order : A8.V991.Order
    {
    }
}
