using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// Per-shop facade for logistics print barcodes. The methods are virtual so they can be
    /// overridden.
    /// </summary>
    public class RaldalinWmsBillCodeDal
    {
        /// <summary>
        /// 添加wms的打印条码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="wmsBll"></param>
        public virtual void SavWmsBillCode(IDataBase db, RaldalinWmsBillCode wmsBll)
        {
            // A missing barcode or a ShopId of 0 cannot pick a shop implementation, so the call
            // returns without saving or reporting anything.
            if (wmsBll == null || wmsBll.ShopId == 0)
            {
                return;
            }
            FactoryQCTDB.GetRaldalinWmsBillCodeDal(wmsBll.ShopId).SavWmsBillCode(db, wmsBll);
        }

        /// <summary>
        /// 获取未同步的打印条码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual List<RaldalinWmsBillCode> GetSyncWmsBillCodes(IDataBase db, int shopId)
        {
            // Returns the shop's barcodes that have not yet been synced back.
            return FactoryQCTDB.GetRaldalinWmsBillCodeDal(shopId).GetSyncWmsBillCodes(db, shopId);
        }

        /// <summary>
        /// 分页获取交接单的打印条码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinWmsBillCode>> GetSyncWmsBillCodes(IDataBase db, QueryPageParam pageParam)
        {
            // The shop comes from pageParam.shopId. The paging values pass through unchanged.
            return FactoryQCTDB.GetRaldalinWmsBillCodeDal(pageParam.shopId).GetSyncWmsBillCodes(db, pageParam);
        }

        /// <summary>
        /// 反写是否已回传标识
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="listCode"></param>
        /// <param name="dicTms"></param>
        /// <param name="isSync"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool UpdateSyncWmsBillCodes(IDataBase db, int shopId, List<RaldalinWmsBillCode> listCode, Dictionary<string, string> dicTms, int isSync, string message = "")
        {
            // Writes isSync and message onto the listed barcodes. dicTms is forwarded as is, and
            // message defaults to empty.
            return FactoryQCTDB.GetRaldalinWmsBillCodeDal(shopId).UpdateSyncWmsBillCodes(db, shopId, listCode, dicTms, isSync, message);
        }

        /// <summary>
        /// 获取打印物流单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="sourceShopId"></param>
        /// <param name="ecOrderNo"></param>
        /// <param name="erpOrderNo"></param>
        /// <returns></returns>
        public virtual List<RaldalinWmsBillCode> GetListWmsBill(IDataBase db, int shopId, int sourceShopId, List<string> ecOrderNo, List<string> erpOrderNo)
        {
            // The shop used to choose the implementation is shopId. sourceShopId and both
            // order-number lists only travel on as filters.
            return FactoryQCTDB.GetRaldalinWmsBillCodeDal(shopId).GetListWmsBill(db, shopId, sourceShopId, ecOrderNo, erpOrderNo);
        }
    }
}
