/*
 * Records, for one store, the time of its latest order and a state code, with text forms of both
 * for display.
 */
using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 会员最后下单时间更新表
    /// </summary>
    public class RaldalinCustomerOrderLastTime : RaldalinBaseModel
    {
        public int EcShopStoreID { get; set; }

        public string EcShopStoreNo { get; set; }

        public string EcShopStoreName { get; set; }

        public DateTime OrderLastTime { get; set; }

        public string OrderLastTimeStr { get {
                // The time uses a 24-hour clock, so a time of 2:05:09 in the afternoon ends in
                // 14:05:09.
                return OrderLastTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        public int State { get; set; }
        public string StateStr
        {
            get
            {
                // Maps the int State to the description of the matching EnumOrderLastTimeState
                // member on every read.
                return Infrastructure.EnumHelper.GetMemberDescription<Model.Enum.EnumOrderLastTimeState>(State);
            }
        }
        public string Message { get; set; }
    }
}
