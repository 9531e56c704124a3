namespace RALDALIN.Client.Model.RALDALINClientResult
{
    /// <summary>
    /// 添加采购入库单返回结果
    /// </summary>
    public class AddErpBuyBillResult : AddErpBillResultBase
    {
    }

}
