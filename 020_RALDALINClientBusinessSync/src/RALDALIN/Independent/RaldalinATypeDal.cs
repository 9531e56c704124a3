/*
 * Stores the mapping between a shop-side account (EcShopA fields) and an ERP account (the model's
 * aRec, aUserCode and aFullname) in RaldalinAtypeRelations, scoped by shop. Save replaces any
 * relation that already uses either identifier, and delete removes the relation for one shop-side
 * identifier.
 */
using System;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinATypeDal:global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinATypeDal
    {
        /// <summary>
        /// 删除关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override bool delete(IDataBase db, AtypeModel model)
        {
            StringBuilder builder = new StringBuilder();
            // The match uses only the shop-side Id and shop, so a relation is removed whatever ERP
            // account it points to.
            builder.Append(@"delete from raldalin_sys_data..RaldalinAtypeRelations where  EcShopAId=@EcShopAId and shopId=@shopId;");
            db.AddInParam("shopId", model.shopId);
            db.AddInParam("EcShopAID", model.EcShopAID);
            return db.ExecSQL(builder.ToString());
        }


        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override bool Save(IDataBase db, AtypeModel model)
        {
            StringBuilder builder = new StringBuilder();
            // Deleting on either key first keeps each ERP Id and each shop-side Id in at most one
            // relation per shop. For example, saving shop Id 7 with ERP Id 9 removes any row for
            // shop Id 7 and any row for ERP Id 9 before the insert.
            builder.Append(@"
delete from raldalin_sys_data..RaldalinAtypeRelations where (ErpAID=@ErpAID or EcShopAId=@EcShopAId) and shopId=@shopId;
insert into raldalin_sys_data..RaldalinAtypeRelations(shopId,EcShopAId,EcShopANo,EcshopAName,ErpAID,ErpANo,ErpAName,CreateDate,UpdateTime)
values(@shopId,@EcShopAId,@EcShopANo,@EcshopAName,@ErpAID,@ErpANo,@ErpAName,@CreateDate,@UpdateTime);");

            db.AddInParam("shopId", model.shopId);
            db.AddInParam("EcShopAID", model.EcShopAID);
            db.AddInParam("EcShopANo", model.EcShopANo);
            db.AddInParam("EcshopAName", model.EcShopAName);
            // The ERP columns are filled from aRec, aUserCode and aFullname, in that order.
            db.AddInParam("ErpAID", model.aRec);
            db.AddInParam("ErpANo", model.aUserCode);
            db.AddInParam("ErpAName", model.aFullname);
            db.AddInParam("CreateDate", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            return db.ExecSQL(builder.ToString());
        }
    }
}
