namespace RALDALIN.Client.Model.RALDALINClientResult
{
    /// <summary>
    /// 添加采购退单返回结果集
    /// </summary>
    public class AddErpBuyReturnResult : AddErpBillResultBase
    {    
    }
}
