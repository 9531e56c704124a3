namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// 供应商信息添加：供应商与客户同为往来单位，字段相同
    /// </summary>
    public class ParamSupplierAdd : ParamCustomerAdd
    {
    }
}
