/*
 * Saves and deletes type records by routing each call on the model's shopId, so a model must carry
 * its shop id before it is passed in.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinATypeDal
    {
        public bool Save(IDataBase db, AtypeModel model)
        {
            return FactoryQCTDB.GeRaldalinAtypeDal(model.shopId).Save(db, model);
        }

        public bool delete(IDataBase db, AtypeModel model)
        {
            return FactoryQCTDB.GeRaldalinAtypeDal(model.shopId).delete(db, model);
        }


    }
}
