using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.Utils
{
    /// <summary>
    /// 操作订单
    /// </summary>
    /// <param name="cfg"></param>
    /// <param name="JobbatchId"></param>
    /// <param name="order"></param>
    /// <returns></returns>
    public delegate string MutexHelperAction(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order);

    /// <summary>
    /// 操作付款单
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="cfg"></param>
    /// <param name="JobbatchId"></param>
    /// <param name="payInfo"></param>
    /// <returns></returns>
    public delegate string MutexHelperAction<T>(RaldalinConfig cfg, int JobbatchId, T payInfo);


    /// <summary>
    /// Same shape as MutexHelperAction&lt;T&gt; with T fixed to PayListItemResult. Each of the
    /// three delegates receives the config and batch id and returns a string.
    /// </summary>
    public delegate string MutexHelperPayAction(RaldalinConfig cfg, int JobbatchId, PayListItemResult payInfo);
}
