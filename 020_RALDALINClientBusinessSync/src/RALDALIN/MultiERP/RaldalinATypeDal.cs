/*
 * Redirects AtypeModel saves and deletes from the given database to db.MultiDb.DB, throwing
 * BusinessException with code -1 when MultiDb or its DB is null.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    public class RaldalinATypeDal : InterFace.RaldalinATypeDal
    {
        public override bool Save(IDataBase db, AtypeModel model)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }

            // The base class receives the inner database, not db itself.
            return base.Save(db.MultiDb.DB, model);
        }

        public override bool delete(IDataBase db, AtypeModel model)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            // Delete follows the same redirect as Save.
            return base.delete(db.MultiDb.DB, model);
        }
    }
}
