/*
 * Adds two read-only display strings to the upload bill model.
 */
using RALDALIN.Client.Model;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.UI.Models.SELDAZO
{
   public class RaldalinUploadBillViewModel : RaldalinUploadBillModel
    {
        //单个订单的商品信息
        public string BillDetailStr
        {
            get
            {
                // Each detail line becomes skuName, a colon, qty with two decimals and an HTML
                // break, so skuName A with qty 2 gives A:2.00</br>; the lines are joined with
                // ToJoinString(' ').
                return BillDetail.Select(i => i.skuName + ":" + i.qty.ToDecimalIfNull(0).ToString("F2") + "</br>").ToJoinString(' ');
            }
        }

        public string BillCreateTimeStr
        {
            get
            {
                return BillCreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
    }
}
