/*
 * Looks up and deletes rows of RaldalinMultiStorageRelations, keyed by shop and ERP storage ID,
 * through an IDataBase supplied by the caller.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public class RaldalinMultiStorageRelationsDal
    {
        public RaldalinMultiStorageRelations GetRaldalinMultiStorageRelations(IDataBase db, int shopID, string erpStorageID)
        {
            // Both the shop and the ERP storage ID must match. ToEntity maps the returned table to
            // one entity.
            string sql = @"select * from RaldalinMultiStorageRelations where shopId=@shopId and ErpStorageID=@ErpStorageID";
            db.AddInParam("shopId", shopID);
            db.AddInParam("ErpStorageID", erpStorageID);
            return db.GetDataTable(sql).ToEntity<RaldalinMultiStorageRelations>();
        }

        /// <summary>
        /// 删除所有绑定关系
        /// </summary>
        /// <returns></returns>
        public virtual bool DeleteRaldalinStorage(IDataBase db, int shopId)
        {
            // Removes every relation row for the shop, whatever setting it belongs to.
            // ClearMultiDBData, by contrast, also filters by dbInfoId.
            string sql = string.Format(@"
                delete from RaldalinMultiStorageRelations where shopID={0};", shopId);
            return db.ExecSQL(sql);
        }
    }
}
