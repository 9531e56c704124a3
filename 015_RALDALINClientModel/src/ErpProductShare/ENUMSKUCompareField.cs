/*
 * Numbers three SKU fields, Id, Name and skuId, as 0, 1 and 2.
 */
namespace RALDALIN.Client.Model.ErpProductShare
{
    public enum ENUMSKUCompareField
    {
        //
        // 摘要:
        //     编号
        Id = 0,
        //
        // 摘要:
        //     名称
        Name = 1,
        skuId = 2,
    }
}
