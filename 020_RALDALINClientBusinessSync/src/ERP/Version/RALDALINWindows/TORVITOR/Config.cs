/*
 * Reads the customer DBF file from the folder named by the shop's erpFilPath setting and turns
 * each record into a RaldalinCustomerRelations entry for that shop.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.TORVITOR
{
    public class Config : Base.Config
    {
        /// <summary>
        /// 获取客户列表
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // The folder path is looked up under a settings key chosen by the shop id, so each
            // shop can point at its own files.
            var torvitorDataHelper = new TORVITORDataHelper(WebConfigHelper.GetappSettings(query.shopId.ToString(), "erpFilPath"));

            var customers = torvitorDataHelper.ClawsCustomer();

            List<RaldalinCustomerRelations> _RaldalinCustomerRelationsList = new List<RaldalinCustomerRelations>();
            // Each customer record becomes one relation, with no merging, so a repeated STORECODE
            // in the file gives repeated entries. STORECODE fills both ErpBtypeID and ErpBtypeNo,
            // Deleted is 0, and both timestamps are null.
            foreach (var item in customers)
            {
                _RaldalinCustomerRelationsList.Add(new RaldalinCustomerRelations()
                {
                    shopID = query.shopId,
                    ErpBtypeID = item.STORECODE,
                    ErpBtypeName = item.STORENAME,
                    ErpBtypeNo = item.STORECODE,
                    Deleted = 0,
                    Address = item.STOREADDR,
                    ErpUpdateTime = null,
                    CreateTime = null
                });
            }
            return _RaldalinCustomerRelationsList;
        }
    }
}
