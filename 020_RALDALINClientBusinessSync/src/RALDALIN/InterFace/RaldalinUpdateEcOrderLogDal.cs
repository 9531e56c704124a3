/*
 * Writes and checks rows in RaldalinUpdateEcOrderLog, a log of updates sent back for ERP orders,
 * keyed by shop, ERP order number and an update tag.
 */
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

using RALDALIN.Client.Infrastructure.Extension;


namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract class RaldalinUpdateEcOrderLogDal
    {
        /// <summary>
        /// 添加订单日志,可包含插入更新跟回写日志
        /// </summary>
        /// <param name="item">RaldalinUpdateEcOrderLog</param>
        /// <returns>true: 成功 ,false : 失败</returns>
        public virtual bool AddRaldalinUpdateEcOrderLog(IDataBase db, RaldalinUpdateEcOrderLog item)
        {
            // The insert has no column list, so the seven values must follow the table's column
            // order exactly.
            string sql = "insert into RaldalinUpdateEcOrderLog values(@ShopId,@OrderId,@ErpOrderNo,@UpdateTag,@Response,@OriginalInfo,@Status);";
            db.AddInParam("ShopId", item.ShopId);
            // Null strings are stored as empty strings, so lookups on these columns compare
            // against "" rather than NULL.
            db.AddInParam("OrderId", item.OrderId ?? "");
            db.AddInParam("ErpOrderNo", item.ErpOrderNo ?? "");
            db.AddInParam("UpdateTag", item.UpdateTag ?? "");
            db.AddInParam("Response", item.Response ?? "");
            db.AddInParam("OriginalInfo", item.OriginalInfo ?? "");
            db.AddInParam("Status", item.Status);

            db.ExecSQL(sql);
            // The result of ExecSQL is not checked, so the method returns true whatever the
            // database reports.
            return true;
        }


        /// <summary>
        /// 检查更新日志是否已存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="erpOrderNo"></param>
        /// <param name="updateTag"></param>
        /// <returns></returns>
        public virtual bool CheckRaldalinUpdateEcOrderLogExists(IDataBase db, int shopId, string erpOrderNo, string updateTag)
        {
            // Only rows with Status 1 count. A tag logged with any other status reads as not
            // existing, so the caller can repeat that update.
            string sql = "select * from RaldalinUpdateEcOrderLog where shopid=@ShopId and erpOrderNo=@ErpOrderNo and updateTag=@UpdateTag and Status=1";
            db.AddInParam("ShopId", shopId);
            db.AddInParam("OrderId", erpOrderNo);
            db.AddInParam("ErpOrderNo", erpOrderNo);
            db.AddInParam("UpdateTag", updateTag);


            if (db.GetDataRow(sql) != null)
            {
                return true;
            }
            return false;
        }
    }
}
