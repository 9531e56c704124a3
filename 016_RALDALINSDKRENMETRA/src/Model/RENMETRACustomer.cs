using RALDALIN.SDK.RENMETRA.ModelParam;

namespace RALDALIN.SDK.RENMETRA.Model
{
    /// <summary>
    /// 客户档案查询结果：与客户新增的字段相同
    /// </summary>
    public class RENMETRACustomer : ParamCustomerAdd
    {
    }
}
