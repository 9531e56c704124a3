/*
 * Extends BaseHandler with config reads aimed at a specific database of the logged-in shop. Both
 * methods start from DataBaseHelper.GetDB for that shop. GetMultiRaldalinConfig reads from a
 * sub-account database, while GetMasterRaldalinConfig clears MultiDb and reads from the main one.
 */
using System.Web;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.API;
namespace RALDALIN.Client.UI.Utils
{
    /// <summary>
    /// 基础一般处理程序 需要登录
    /// </summary>
    public abstract class MultiBaseHandler : BaseHandler
    {
        /// <summary>
        /// 获取指定账套
        /// </summary>
        /// <param name="dbId">账套编号</param>
        /// <returns></returns>
        protected RaldalinConfig GetMultiRaldalinConfig(int? dbId = null)
        {
            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            //子账套
            MultiDBInfo multiDb = db.MultiDb;
            // Only a positive dbId selects a sub-account explicitly, so null and 0 both mean "use
            // db.MultiDb". The exception is thrown only when that default is also null.
            if (dbId.HasValue && dbId.Value > 0)
            {
                multiDb = db.GetMultiDb(dbId.Value);
            }
            else if (multiDb == null)
            {
                throw new ApiException("子账套信息不能为空");
            }
            RaldalinDal dal = new RaldalinDal();
            return dal.GetRaldalinConfig(multiDb.DB, shopId.ToString());
        }

        /// <summary>
        /// 获取主账套配置
        /// </summary>
        /// <returns></returns>
        protected RaldalinConfig GetMasterRaldalinConfig()
        {
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // Clearing MultiDb on the returned handle makes GetRaldalinConfig run against the main
            // database rather than a sub-account.
            db.MultiDb = null;
            RaldalinDal dal = new RaldalinDal();
            return dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
        }
    }
}
