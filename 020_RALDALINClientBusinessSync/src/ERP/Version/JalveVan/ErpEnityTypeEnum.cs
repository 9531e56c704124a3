/*
 * Internal numeric codes, from 1, for ERP product, customer, system and warehouse entities.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan
{
    internal enum ErpEnityTypeEnum
    {
        product = 1,   //产品，统一用此类型
        customer = 2,
        system = 3,
        warehouse = 4    // 仓库，统一用此类型
    }       
}
