/*
 * Reads a shop's extracted order and stock rows, and empties the shop's extracted stock data
 * before a full recompute. Each reader first registers its named parameters on the IDataBase it is
 * given, then runs a query whose text refers to them, so the parameters must be added before
 * GetEntityList is called.
 */
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.DataBase;


namespace RALDALIN.Client.Business.Sync.RALDALIN.FireBird
{
    public class RaldalinExtractDataDal : IRaldalinExtractDataDal
    {
        #region 方法

        #region 上传

        #region 普通产品
        /// <summary>
        /// 获取提取订单数据集合
        /// </summary>
        /// <param name="db"></param>
        /// <param name="queryParam"></param>
        /// <returns></returns>
        public override List<RaldalinExtractOrder> GetUploadOrders(IDataBase db, ErpTriggerCheckDataParam queryParam)
        {

            db.AddInParam("startTime", queryParam.startTime);
            db.AddInParam("endTime", queryParam.endTime);
            db.AddInParam("shopId", queryParam.shopId);

            // BETWEEN includes both ends, so an order whose billupdatetime equals startTime or
            // endTime is returned. Only ErpOrderId, OrderType, ErpOrderNo and DataVersion are
            // read.
            string sqlSelect = @"SELECT  ErpOrderId,OrderType,ErpOrderNo,DataVersion FROM QCTEXTRACTORDER 
                                where shopId=@shopId and  billupdatetime  between @startTime and @endTime";
            return db.GetEntityList<RaldalinExtractOrder>(sqlSelect);
        }

        /// <summary>
        /// 获取提取库存数据集合
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinExtractStock> GetUploadStocks(IDataBase db, string shopId)
        {
            db.AddInParam("shopId", shopId);
            // DBName, inherited from the base class, is placed in front of the table name.
            string sqlSelect = @"SELECT  WarehouseId,WarehouseNo,ErpProductId,ErpProductNo,Qty FROM " + DBName + "RaldalinExtractStock WHERE shopId=@shopId";
            return db.GetEntityList<RaldalinExtractStock>(sqlSelect);
        }
        #endregion


        #endregion

        #region 用于共享库存垃圾分享记录
        public override void ClearShareLog(IDataBase db)
        {

        }
        #endregion


        #region 为上传效率做重算前 清理原数据
        internal override void ClearExtractStockForFullRedo(IDataBase db, RaldalinConfig cfg)
        {
            // Both deletes are limited by shop alone, so every extracted stock row and every
            // share-log row of cfg.shopID is removed. The shop ID is written into the SQL text
            // rather than passed as a parameter.
            string sql = string.Format(" delete from {0}RaldalinExtractStock where shopId={1}", DBName, cfg.shopID);
            db.ExecSQL(sql);

            sql = string.Format(" delete from {0}RaldalinExtractStockShareLog where shopId={1}", DBName, cfg.shopID);
            db.ExecSQL(sql);
        }
        #endregion

        #endregion 方法
    }
}
