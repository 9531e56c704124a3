/*
 * Fetches the next batch of orders for one shop that still need syncing, each joined to its ERP
 * sale bill for warehouse, mapped shop storage and waybill code.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.S3.V53;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V68
{
    /// <summary>
    /// 将list批处理大小修改为500
    /// </summary>
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V53.Order
    {
        /// <summary>
        /// Returns at most 500 rows, newest Id first; an order is due when issync is 0 or 2,
        /// faileCount is under 6 and NextSyncTime is at or before the local time now.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db,int shopId)
        {
            string getMinTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // Filtering on b in WHERE drops orders with no matching sale bill; EcShopStorageID is
            // 0 without a storage relation.
            string sql = string.Format(@"select * from ( select  top 500  a.orderID,a.erpOrderNo,a.issync,a.AssignId,a.parentOrderId,k.typeId as storageID,
                            " +
       "isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.Kid and shopID=a.shopID),0) as EcShopStorageID,\r\n                            " +
       "b.waybillcode as ErpWaybillcode" +

       @"
                            from  RaldalinNewOrder a 
                            left join Bill_SaleIndex b on ( a.erpOrderNo=b.BillCode)
                            left join Bas_Stock  k  on k.KID=b.KOutID
                            where (a.issync=0 or a.issync=2) 
                            and b.BillType=11 and b.redword=0 and b.draft=0  and a.shopId={0}
                            AND a.faileCount<6 AND a.NextSyncTime<='{1}'
                            order by a.Id desc) t2", shopId, getMinTime);

            return db.GetEntityList<RaldalinNewOrder>(sql);

        }
    }
}
