namespace RALDALIN.Client.Model.RALDALINClientResult
{
    /// <summary>
    /// 添加erp收款单返回结果集
    /// </summary>
    public class AddErpCollectionBillResult : AddErpBillResultBase
    {
    }
}
