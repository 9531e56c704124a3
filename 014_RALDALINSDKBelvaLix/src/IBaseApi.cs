using System.Security.Cryptography;
using System.Web;

using Newtonsoft.Json;

using RALDALIN.SDK.BelvaLix.Enum;
using RALDALIN.SDK.BelvaLix.Param;
using RALDALIN.SDK.BelvaLix.Model;

namespace RALDALIN.SDK.BelvaLix
{
    /// <summary>
    ///     定义调用外部接口的操作
    /// </summary>
    public interface IBaseApi
    {
        /// <summary>
        /// 推送数据到外部接口的方法.
        /// </summary>
        /// <typeparam name="T">推送外部接口的参数类型</typeparam>
        /// <typeparam name="T2">推送外部接口的实际类型</typeparam>
        /// <param name="request">推送外部接口的参数</param>
        /// <param name="interfaceType">推送外部接口的实际类型</param>
        /// <param name="shopId">推送外部接口的参数</param>
        /// <returns></returns>
        T2 BasePush<T, T2>(T request, string interfaceType, string shopId);

        /// <summary>
        /// Pushes the goods.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="shopId">The shop identifier.</param>
        /// <returns>Model.IBasePageApiResult{Model.GoodsResult}.</returns>
        IBasePageApiResult<GoodsResult> PushGoods(GoodsRequest request, string shopId);

        /// <summary>
        /// Pushes the order.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="shopId">The shop identifier.</param>
        /// <returns>Model.IBaseApiResult.</returns>
        IBaseApiResult PushOrder(OrderRequest request, string shopId);

        /// <summary>
        /// Cancels the order.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="shopId">The shop identifier.</param>
        /// <returns>Model.IBaseApiResult.</returns>
        IBaseApiResult CancelOrder(OrderStatesRequest request, string shopId);

        /// <summary>
        /// Pushes the return order.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="shopId">The shop identifier.</param>
        /// <returns>Model.IBaseApiResult.</returns>
        IBaseApiResult PushReturnOrder(ReturnOrderRequest request, string shopId);

        /// <summary>
        /// Finds the state of the order.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="shopId">The shop identifier.</param>
        /// <returns>Model.OrderStatusResult.</returns>
        OrderStatusResult FindOrderStatus(OrderStatesRequest request, string shopId);
    }
}
