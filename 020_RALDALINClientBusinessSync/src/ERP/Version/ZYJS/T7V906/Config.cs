/*
 * Sends this version's GetCustomerCanNot straight to CustomerHelper.GetCustomerCanNot. It passes
 * every argument through unchanged, including the out rowCount, and adds an empty string as the
 * final argument.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;
using System.Dynamic;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    public class Config:Base.Config
    {
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The empty final argument is the only value this override supplies; any filtering and
            // paging happen inside the helper.
            return CustomerHelper.GetCustomerCanNot(db, ErpCustomerNo, ErpCustomerName, ReasonType, shopID, pageCurrent, pageSize, out rowCount, "");
        }
    }
}
