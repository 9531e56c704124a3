namespace RALDALIN.Client.Model.RALDALINClientResult
{
    /// <summary>
    /// 添加移库单结果
    /// </summary>
    public class AddErpMoveBillResult : AddErpBillResultBase
    {
    }
}
