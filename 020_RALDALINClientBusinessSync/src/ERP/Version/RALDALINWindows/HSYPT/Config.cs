/*
 * Builds a shop's customer relation list from the store records returned by HSYPTDataHelper, using
 * the store code as both ID and number, and returns one page of it with the paging totals computed
 * in memory.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT
{
    public class Config : Base.Config
    {
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            var shopId = query.shopId;
            var stores = Model.HSYPTDataHelper.GetStores(shopId.ToString());

            var list = new List<RaldalinCustomerRelations>();
            foreach (var store in stores)
            {
                list.Add(new RaldalinCustomerRelations()
                {
                    shopID = query.shopId,
                    ErpBtypeID = store.STORECODE,
                    ErpBtypeName = store.STORENAME,
                    ErpBtypeNo = store.STORECODE,
                    Deleted = 0,
                    Address = store.STOREADDR,
                    ErpBtypeTel = store.TEL,
                    ErpUpdateTime = null,
                    CreateTime = null,
                });

            }
            query.rowCount = list.Count;
            // Page count is the row count divided by pageSize, rounded up: 23 stores with pageSize
            // 10 give 2.3, so 3 pages. pageSize must not be zero.
            query.pageCount = Math.Ceiling(((decimal)list.Count / query.pageSize) * 1).ToInt32IfNull(1);

            // Page 3 of that example skips 20 entries and returns the last 3.
            return list.Skip((query.pageIndex - 1) * query.pageSize).Take(query.pageSize).ToList();
        }

    }
}
