namespace RALDALIN.Client.Model.RALDALINClientResult
{
    /// <summary>
    /// 添加qct付款单返回结果集
    /// </summary>
    public class AddErpPaymentBillResult : AddErpBillResultBase
    {
    }
}
