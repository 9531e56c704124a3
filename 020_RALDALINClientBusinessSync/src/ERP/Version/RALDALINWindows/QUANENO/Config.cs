/*
 * Turns the rows returned by QUANENODataHelper.ClawsCustomer for the shop into customer relations,
 * using each row's STORECODE as both the ERP id and number, with its STORENAME and STOREADDR,
 * Deleted set to 0 and both times left null.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUANENO
{
    public class Config : Base.Config
    {
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            var result = QUANENODataHelper.ClawsCustomer(query.shopId);
            var item = new List<RaldalinCustomerRelations>();
            // Each element is cast to QUANENODataTableRow, and an empty result gives an empty
            // list.
            foreach (QUANENODataTableRow customer in result)
            {
                item.Add(new RaldalinCustomerRelations()
                {
                    shopID = query.shopId,
                    ErpBtypeID = customer.STORECODE,
                    ErpBtypeName = customer.STORENAME,
                    ErpBtypeNo = customer.STORECODE,
                    Deleted = 0,
                    Address = customer.STOREADDR,
                    ErpUpdateTime = null,
                    CreateTime = null
                });
            }
            return item;
        }
    }
}
