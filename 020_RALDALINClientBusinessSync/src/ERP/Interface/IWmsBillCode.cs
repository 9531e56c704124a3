/*
 * Base class for recording and syncing the link between a store order, its ERP outbound bill and
 * the third-party logistics number. AddRaldalinWmsBillCode builds a RaldalinWmsBillCode from an
 * outbound order and saves it. The query methods return unsynced rows, either for one shop or by
 * page. UpdateSyncWmsBillCodes then marks rows with a sync state and message. All storage goes
 * through a new RaldalinWmsBillCodeDal instance on each call, using the IDataBase the caller
 * passes in.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract class IWmsBillCode
    {
        /// <summary>
        /// 新增对应关系，用于同步回传物流单号给宜搭
        /// </summary>
        public virtual void AddRaldalinWmsBillCode(IDataBase db, RaldalinConfig cfg, RaldalinUpOutOrder outStock)
        {
            // Nothing is saved unless there is an outbound order with both a store order number
            // and a third-party number, since those keys form the link.
            if (outStock == null || outStock.ShopOrderNo.IsNullOrEmpty() || outStock.ThirdOrderNo.IsNullOrEmpty()) return;
  
            RaldalinWmsBillCode billCode = new RaldalinWmsBillCode();
            billCode.ShopId = cfg.shopID;
            billCode.SourceShopId = outStock.SourceShopId;
            billCode.EcOrderNo = outStock.ShopOrderNo;
            billCode.ErpOrderNo = outStock.ErpOrderNo;
            billCode.ErpBillType = outStock.ErpOrderTypeName;
            // The third-party number fills both WmsBillCode and TMSBillCode.
            billCode.WmsBillCode = outStock.ThirdOrderNo;
            // Goes through the virtual GetTMSName, so an override changes the saved logistics
            // name.
            billCode.TMSName = GetTMSName(cfg, outStock);
            billCode.TMSBillCode = outStock.ThirdOrderNo;
            new RaldalinWmsBillCodeDal().SavWmsBillCode(db, billCode);

        }
        
        /// <summary>
        /// 获取物流名称
        /// </summary>
        public virtual string GetTMSName(RaldalinConfig cfg,RaldalinUpOutOrder outStock)
        {
            string shipperName = "";
            // Only ecshopType 17 and 19 map to a fixed shipper name; any other type yields an
            // empty string.
            switch (cfg.ecshopType)
            {
                case 17:
                    shipperName = "KMC";
                    break;
                case 19:
                    shipperName = "安得OTP";
                    break;
            }
            return shipperName;
        }

        /// <summary>
        /// 查询出对应关系（未同步）
        /// </summary>
        public virtual List<RaldalinWmsBillCode> GetSyncRaldalinWmsBillCodes(IDataBase db, RaldalinConfig cfg)
        {
            return new RaldalinWmsBillCodeDal().GetSyncWmsBillCodes(db, cfg.shopID);
        }

        /// <summary>
        /// 分页查询出对应关系（未同步）
        /// </summary>
        public virtual PageResult<List<RaldalinWmsBillCode>> GetSyncRaldalinWmsBillCodes(IDataBase db, QueryPageParam pageParam)
        {
            // Paged variant; shop filtering and paging come from pageParam instead of cfg.
            return new RaldalinWmsBillCodeDal().GetSyncWmsBillCodes(db, pageParam);
        }

        /// <summary>
        /// 更新对应关系为已同步
        /// </summary>
        public virtual bool UpdateSyncWmsBillCodes(IDataBase db, RaldalinConfig cfg, List<RaldalinWmsBillCode> listCode, Dictionary<string, string> dicTms, int isSync, string message)
        {
            // isSync and message are stored as given, and dicTms is passed through to the data
            // layer alongside the rows.
            return new RaldalinWmsBillCodeDal().UpdateSyncWmsBillCodes(db, cfg.shopID, listCode, dicTms, isSync, message);
        }

        /// <summary>
        /// 查询数据库中是否存在
        /// </summary>
        public virtual List<RaldalinWmsBillCode> GetListWmsBill(IDataBase db, int shopId, int sourceShopId, List<string> ecOrderNo, List<string> erpOrderNo)
        {
            // The caller passes the shop, source shop and order-number lists; the result is what
            // already exists in the database.
            return new RaldalinWmsBillCodeDal().GetListWmsBill(db, shopId, sourceShopId, ecOrderNo, erpOrderNo);
        }




    }
}
