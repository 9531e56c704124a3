/*
 * Supplies customer relations for this ERP variant from the stored ERP user list of the shop
 * rather than from a database query; the db argument is not read.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.Config
    {
        #region 客户数据导出
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Users are looked up by the shop id as a string; no other query field is used.
            List<ErpUserInfo> infos = ReadDataHelper.GetErpUsers(query.shopId.ToString());
            List<RaldalinCustomerRelations> raldalinCustomerRelations = new List<RaldalinCustomerRelations>();

            return infos.Select(N =>
            {
                // Each user becomes one relation whose id, number and name are all its
                // ErpUserName; a null address or phone becomes "" and every entry has Deleted set
                // to 0.
                return new RaldalinCustomerRelations
                {
                    Address = N.Address ?? "",
                    ErpBtypeID = N.ErpUserName,
                    ErpBtypeNo = N.ErpUserName,
                    ErpBtypeName = N.ErpUserName,
                    Deleted = 0,
                    ErpBtypeTel = N.connectTel ?? ""
                };
            }).ToList();
        }
        #endregion

    }
}
