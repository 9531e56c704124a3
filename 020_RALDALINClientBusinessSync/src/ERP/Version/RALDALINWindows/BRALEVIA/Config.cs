/*
 * Builds the customer relation list for one shop from the BRALEVIA export file. It looks up the
 * shop's configured file path, reads the store table rows from that file, and turns each row into
 * one customer record.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;



namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRALEVIA
{
    /// <summary>
    /// 同步配置类
    /// </summary>
    public class Config : Base.Config
    {
        /// <summary>
        /// Reads the store rows for the shop in the query; the database handle is not used.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // The file path is looked up with the shop id as text and the key erpFilPath.
            BRALEVIADataHelper helper = new BRALEVIADataHelper(WebConfigHelper.GetappSettings(query.shopId.ToString(), "erpFilPath") );
            var list = helper.ClawsCustomer();
            List<RaldalinCustomerRelations> storeList = new List<RaldalinCustomerRelations>();

            foreach (var u in list)
            {
                // The store code fills both the ERP id and the number, Deleted is 0, and both
                // times stay null.
                storeList.Add(new RaldalinCustomerRelations()
                {
                    shopID = query.shopId,//店铺
                    ErpBtypeID = u.STORECODE,//总公司id
                    ErpBtypeName = u.STORENAME, //客户名称
                    ErpBtypeNo = u.STORECODE,//客户编号
                    Deleted = 0,//删除状态
                    Address = u.STOREADDR,//地址
                    ErpUpdateTime = null,//默认修改时间
                    CreateTime = null,

                });
            }

            // An export with no store rows gives an empty list, not null.
            return storeList;
        }
    }
}
