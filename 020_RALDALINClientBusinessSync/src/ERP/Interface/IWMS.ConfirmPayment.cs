using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIParam;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IWMS
    {
        /// <summary>
        /// 确认收款: the WMS confirms a bill's payment; whoever subscribed to confirmPaymentAfterHandler
        /// writes it back. An ERP version that writes the payment itself overrides this.
        /// </summary>
        public virtual void ConfirmPayment(IDataBase db, int shopId, ParamConfirmPayment param)
        {
            CallConfirmPaymentAfterEvent(shopId, param);
        }
    }
}
