/*
 * Looks up a storage relation by ERP storage ID through the DAL chosen for the shop.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinMultiStorageRelationsFactory
    {
        public RaldalinMultiStorageRelations GetRaldalinMultiStorageRelations(IDataBase db, int shopID, string erpStorageID)
        {
            return FactoryQCTDB.GetRaldalinMultiStorageRelationsDal(shopID).GetRaldalinMultiStorageRelations(db, shopID, erpStorageID);
        }
    }
}
