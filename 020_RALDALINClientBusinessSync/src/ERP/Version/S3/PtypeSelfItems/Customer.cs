/*
 * Supplies customer data for this variant. GetStoreTypeList takes store types from the remote
 * service rather than the database. GetUnSyncCustomerOrderLastTime lists, page by page, the mapped
 * stores whose latest sales-order date has no tracking row yet, or differs from the tracked time
 * while the tracked state is non-zero.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.S3.V50;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    public class Customer : V50.Customer
    {
        public override List<StoreTypeList> GetStoreTypeList(IDataBase db, RaldalinConfig raldalinConfig)
        {
            var result = new List<StoreTypeList>();
            // The service is built from the config's app secret, access token and shop ID. A null
            // response, result or list at any level yields an empty list.
            var eshopList = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID).GetEcShopPriceType();
            if (eshopList == null || eshopList.result == null || eshopList.result.storeTypeList == null)
            {
                return result;
            }
            result = eshopList.result.storeTypeList;
            return result;
        }
        public override PageResult<List<RaldalinCustomerOrderLastTime>> GetUnSyncCustomerOrderLastTime(IDataBase db, QueryPageParam query)
        {
            // A zero or negative shopId throws ArgumentNullException as well, not only a null
            // query.
            if (query == null || query.shopId <= 0)
                throw new ArgumentNullException();
            //BillType=11：销售订单 
            string sqlBase = @"select 
	                            qr.shopID,
	                            qr.EcShopStoreID,
	                            qr.EcShopStoreNo,
	                            qr.EcShopStoreName,
	                            bill.OrderLastTime
                            from (
	                            select b.BID,max(b.BillDate) as OrderLastTime
	                            from Bill_SaleIndex b
	                            where BillType=11 and b.redword=0 and b.draft=0
	                            group by b.BID
                            ) bill
                            inner join Bas_BType b on bill.bid=b.BID
                            inner join RaldalinCustomerRelations qr on b.Bid=qr.ErpBtypeID
                            left join RaldalinCustomerOrderLastTime q on qr.EcShopStoreID=q.EcShopStoreID and q.ShopId=qr.ShopId
                            where qr.shopID=@ShopId and qr.IsEcDelete=0 and (q.Id is null or (q.[State]<>0 and q.OrderLastTime<>bill.OrderLastTime))";
            // The parameter, the derived table and the page size are all set on db before
            // GetResultToTable runs the paged query.
            db.AddInParam("ShopId", query.shopId);
            // Each customer's newest bill date with redword 0 and draft 0 is compared with its
            // tracking row, and stores with IsEcDelete set are skipped. For example, state 1 with
            // stored time T1 and a newest bill at T2 is returned, but state 0 is never returned
            // once a tracking row exists.
            db.AddSelect(string.Format(@"({0}) y", sqlBase), "y.EcShopStoreID");
            db.PageSize = query.pageSize;
            var sourTable = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            // pageSize is echoed from the query, while the row and page counts come from the
            // paging call.
            return new PageResult<List<RaldalinCustomerOrderLastTime>>
            {
                data = sourTable.ToEntitiyList<RaldalinCustomerOrderLastTime>(),
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount
            };
        }
    }
}
