namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{
    /// <summary>
    /// 订单状态对商城JSON请求异常
    /// </summary>
    public enum SyncOrderDownLoadByNoState
    {
        /// <summary>
        /// 商城没有订单
        /// </summary>
        orderNotExists = 0,

        /// <summary>
        /// 订单已被删除
        /// </summary>
        orderDelete = 1,

        /// <summary>
        /// 正常情况，要增加到订单主表
        /// </summary>
        orderAdd = 2,

        /// <summary>
        /// 订单已下载到本地，未创建销售订单
        /// </summary>
        orderNotSync = 3,

        /// <summary>
        /// 订单已处理，直接抛弃
        /// </summary>
        orderNotAction = 4
    }
}
