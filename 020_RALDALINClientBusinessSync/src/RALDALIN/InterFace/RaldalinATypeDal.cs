/*
 * Keeps one link per shop between a shop-side A record and an ERP-side A record in
 * RaldalinAtypeRelations. Save replaces any link that shares either ID within the shop, and delete
 * drops links by the shop-side ID; both bind named parameters on the passed IDataBase and return
 * ExecSQL's bool.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract class RaldalinATypeDal
    {
        public virtual bool Save(IDataBase db, AtypeModel model)
        {
            // The delete runs before the insert in one batch, so a shop never keeps two rows for
            // the same ERP ID or shop-side ID; e.g. saving ERP 5 with shop-side 9 first drops an
            // old 5↔7 link and an old 3↔9 link.
            string sql = @"
                delete from RaldalinAtypeRelations where (ErpAID=@ErpAID or EcShopAId=@EcShopAId) and shopId=@shopId;
                insert into RaldalinAtypeRelations(shopId,EcShopAId,EcShopANo,EcshopAName,ErpAID,ErpANo,ErpAName,CreateDate,UpdateTime)
                values(@shopId,@EcShopAId,@EcShopANo,@EcshopAName,@ErpAID,@ErpANo,@ErpAName,@CreateDate,@UpdateTime);";
            db.AddInParam("shopId", model.shopId);
            db.AddInParam("EcShopAID", model.EcShopAID);
            db.AddInParam("EcShopANo", model.EcShopANo);
            db.AddInParam("EcshopAName", model.EcShopAName);
            db.AddInParam("ErpAID", model.aRec);
            db.AddInParam("ErpANo", model.aUserCode);
            db.AddInParam("ErpAName", model.aFullname);
            // CreateDate is set to now on every save, because the row is rebuilt rather than
            // updated.
            db.AddInParam("CreateDate", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);

            return db.ExecSQL(sql);
        }
        public virtual bool delete(IDataBase db,AtypeModel model)
        {
            string sql = @"delete from RaldalinAtypeRelations where  EcShopAId=@EcShopAId and shopId=@shopId;";
            db.AddInParam("shopId", model.shopId);
            db.AddInParam("EcShopAID", model.EcShopAID);
            return db.ExecSQL(sql);
        }
    }
}
