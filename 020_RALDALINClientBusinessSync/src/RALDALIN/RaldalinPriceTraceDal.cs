using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// 同步商品价格
    /// </summary>
    public class RaldalinPriceTraceDal
    {
        /// <summary>
        /// 批量添加价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Add(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            // The single model is handed on as is; any batching happens in the backend.
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopID).Add(db, shopID, model);
        }

        /// <summary>
        /// 批量添加价格(纺织)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool FZAdd(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            // This is a separate backend entry for textile-type prices, used instead of Add for
            // those shops.
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopID).FZAdd(db, shopID, model);
        }


        /// <summary>
        /// 更新价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Update(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopID).Update(db, shopID, model);
        }

        /// <summary>
        /// 分页获取价格列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="shopID"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <returns></returns>
        public QueryListResult<RaldalinPriceTrace> GetList(IDataBase db, Dictionary<string, string> param, int shopID, int pageSize, int pageCurrent)
        {
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopID).GetList(db, param, shopID, pageSize, pageCurrent);
        }


        /// <summary>
        /// 删除数据表：RALDALIN_PriceTrace
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool DeleteRaldalinPriceTrace(IDataBase db, int shopId)
        {
            // This clears the price-trace rows for this shop through its backend.
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).DeleteRaldalinPriceTrace(db, shopId);
        }

        /// <summary>
        /// 清空 数据表：RALDALIN_PreSalePrice 信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool DeleteRaldalinPreSalePrice(IDataBase db, int shopId)
        {
            // This empties the presale price rows for the shop, whereas the method below removes
            // only the failed uploads.
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).DeleteRaldalinPreSalePrice(db, shopId);
        }

        /// <summary>
        /// 清除 数据表：RALDALIN_PreSalePrice 上传失败的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool ClearRaldalinPreSalePriceUploadFail(IDataBase db, int shopId)
        {
            // Only rows whose upload failed are removed, so pending and uploaded rows stay.
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).ClearRaldalinPreSalePriceUploadFail(db, shopId);
        }

        /// <summary>
        /// 更新数据表【RALDALIN_PriceTrace】的同步时间
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool UpdateRaldalinBasePriceTime(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).UpdateRaldalinBasePriceTime(db, shopId);
        }


        /// <summary>
        /// 重置价格表qct_PriceTrace  IsDeal 由-2更为0 准备上传
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool ResetRaldalinFailBasePrice(IDataBase db, int shopId)
        {
            // The summary says this moves IsDeal from -2 back to 0 so the rows upload again; the
            // change itself is done in the backend.
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).ResetRaldalinFailBasePrice(db, shopId);
        }

        /// <summary>
        /// 获取 ERP 端客户端可以直接使用的 价格跟踪商户 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public QueryListResult<BtypeInfo> GetRaldalinSyncCustomerPriceTrackList(IDataBase db, int shopId, int pageIndex, int pageSize, string keyword)
        {
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).GetRaldalinSyncCustomerPriceTrackList(db, shopId, pageIndex, pageSize, keyword);
        }
        /// <summary>
        /// 添加客户端 价格跟踪商户
        /// </summary>
        public bool AddRaldalinSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            // bIds is a single string of customer IDs passed unchanged; its format is set by the
            // backend.
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).AddRaldalinSyncCustomerPriceTrack(db, shopId, bIds);
        }

        /// <summary>
        ///删除 客户端 价格跟踪商户
        /// </summary>
        public bool DeleteRaldalinSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).DeleteRaldalinSyncCustomerPriceTrack(db, shopId, bIds);
        }

        /// <summary>
        ///取得PriceTrace中的最大时间
        /// </summary>
        public long GetPriceTraceMaxTime(IDataBase db, int shopId)
        {
            // The maximum time is returned as a long, not a DateTime, so callers must read it in
            // the backend's time unit.
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).GetPriceTraceMaxTime(db, shopId);
        }


        /// <summary>
        /// 重做价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool ReDoPriceTrace(IDataBase db,int shopId)
        {
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).ReDoPriceTrace(db, shopId);
        }

        /// <summary>
        /// 重做异常价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool ReDoFailPriceTrace(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).ReDoFailPriceTrace(db, shopId);
        }

        public List<RaldalinPriceTrace> CompareModify(IDataBase db, int shopId, List<RaldalinPriceTrace> list)
        {
            // The backend returns a list built from the one given; how it compares the rows is
            // decided there.
            return FactoryQCTDB.GetRaldalinPriceTraceDal(shopId).CompareModify(db, shopId, list);
        }
    }
}
