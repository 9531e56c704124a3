using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary> 
    /// 获取余额调整记录返回结果
    /// </summary>
    public class BalanceDetailResult
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public string billCode { get; set; }
        /// <summary>
        /// 单据日期
        /// </summary>
        public string billDate { get; set; }
        /// <summary>
        /// 1原始充值，2余额支付，3店内退款
        /// </summary>
        public string billType { get; set; }
        /// <summary>
        /// 余额
        /// </summary>
        public decimal balance { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 是否为草稿
        /// </summary>
        public bool isDraft { get; set; }
    }

    /// <see cref="DapperAPI2.Area.APISYSRedoStatus.Controllers.RedoStatusController.GetFullRedoStatus"/>
    public class GetFullRedoStatusParam
    {
        /// <summary>
        /// 查询状态，1待重做库存，2待重做批发抵扣权益卡，3待抵扣余额，4待抵扣积分、优惠券，5待重做零售会员,6重做零售单失败,7审核零售订单,8营业日结,9日结佣金
        /// </summary>
        public int queryStatus { get; set; }
    }

    /// <summary>
    /// 根据单据查询重置状态实体,Erp服务端仅GetFullRedoStatus实现此类
    /// </summary>
    /// <see cref="DapperAPI2.Area.APISYSRedoStatus.Controllers.RedoStatusController.GetFullRedoStatus"/>
    public class FullRedoStatusForBillResult : RALDALIN.Client.Model.LANMENEX.FullRedoStatus
    {
        /// <summary>
        /// 重置历史
        /// </summary>
        public List<RALDALIN.Client.Model.LANMENEX.FullRedoStatus> historys { get; set; }
    }
}
