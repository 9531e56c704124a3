using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    #region 订单回写对应事件
    /// <summary>
    /// 订单回写中的事件
    /// </summary>
    /// <param name="cfg"></param>
    /// <param name="info"></param>
    /// <param name="isSuccess"></param>
    public delegate void writeOrderHandler(RaldalinConfig cfg, OrderIndexResult info, bool isSuccess);

    #endregion
}
