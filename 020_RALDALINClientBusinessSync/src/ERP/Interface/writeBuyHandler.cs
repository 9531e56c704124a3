using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    #region 订单回写对应事件
    /// <summary>
    /// 采购单回写中的事件
    /// </summary>
    /// <param name="cfg"></param>
    /// <param name="info"></param>
    /// <param name="result"></param>
    public delegate void writeBuyHandler(RaldalinConfig cfg, BuyIndexResult info, AddErpBuyBillResult result);

    #endregion
}
