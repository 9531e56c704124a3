using Newtonsoft.Json;

namespace RALDALIN.SDK.BelvaLix.Param
{
    /// <summary>
    /// 易BaseERP：“网上销售”的商品信息增量参数定义
    /// </summary>
    public class GoodsPriceRequest
    {
    }
}
