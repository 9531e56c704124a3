using RALDALIN.SDK.RENMETRA.ModelParam;

namespace RALDALIN.SDK.RENMETRA.Model
{
    /// <summary>
    /// 商品档案查询结果：与商品新增的字段相同
    /// </summary>
    public class RENMETRAProduct : ParamProductAdd
    {
    }
}
