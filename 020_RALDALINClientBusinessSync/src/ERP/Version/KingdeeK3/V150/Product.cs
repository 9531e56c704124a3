/*
 * Reuses the V141 product logic unchanged for V150, adding no members.
 */
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V150
{
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141.Product
    {
       
    }
}
