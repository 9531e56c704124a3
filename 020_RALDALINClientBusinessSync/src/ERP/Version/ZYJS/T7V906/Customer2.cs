/*
 * Builds one page of customer relation records for the configured shop. It limits CustomerHelper's
 * query to clients inside categories selected for that shop and wraps the rows with paging totals.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    public class Customer2 : Base.Customer2
    {
     
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            // A client qualifies when a selected erpCustomerId equals its class_id or is a prefix
            // of its parent_id, so "000001" covers parent_id "000001000003". The clause refers to
            // alias b, which the helper's query has to provide.
            string filter = $" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.class_id or erpCustomerId=LEFT(b.parent_id,len(erpCustomerId)) ) and shopId={cfg.shopID})";
            int total;
            var list = CustomerHelper.GetCustomerCanNot(db, ErpCustomerNo, ErpCustomerName, ReasonType, cfg.shopID, pageCurrent, pageSize, out total, filter);
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = list,
                count = total,
                pagecount = pageHelper.getPageCount(total, pageSize),
                pageindex = pageCurrent,
                pagesize = pageSize
            };

        }
    }
}
