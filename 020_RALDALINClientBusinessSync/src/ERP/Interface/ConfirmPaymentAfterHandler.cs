using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    #region 订单回写对应事件
    /// <summary>
    /// 付款单回写中的事件
    /// </summary>
    /// <param name="shopId"></param>
    /// <param name="paramConfirmPayment"></param>
    public delegate void ConfirmPaymentAfterHandler(int shopId,ParamConfirmPayment paramConfirmPayment);

    #endregion
}
