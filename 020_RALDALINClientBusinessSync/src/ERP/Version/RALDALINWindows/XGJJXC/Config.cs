/*
 * Lists customer records from the 客户档案 table as RaldalinCustomerRelations rows, one page at a
 * time. A fixed query maps each record onto the relation shape and leaves the e-shop fields zero
 * or empty. Optional ErpNo and ErpName filters are added as parameters. The wrapped query then
 * goes to the paging helper on db.MultiDb.DB, and the total row and page counts are written back
 * onto the query object.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.XGJJXC
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.Config
    {
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Only rows whose 单位性质 equals 客户 are kept, and 编号 supplies both the ERP id and the ERP
            // number.
            var tsql = @"
                    SELECT 0 as ID,
                    0 as   EcShopStoreID,
                    '' as EcShopStoreNo,
                    '' as EcShopStoreName,
                    0  as IsEcDelete,
                    [编号] as ErpBtypeID,
                    [编号] as ErpBtypeNo,
                    [单位名称] as ErpBtypeName,
                    b.[单位地址] as address,
                    0 AS Deleted
                     FROM [客户档案] AS b WHERE [单位性质] ='客户' ";

            var whereparam = query.dicWhere; string erpNo = null, erpName = null;
            var sqlwhere = "";
            if (whereparam.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                // Parameters are registered on the shared DB object before AddSelect and
                // GetResultToTable, which use them; this filter is an exact number match.
                db.MultiDb.DB.AddInParam("ErpNo", (erpNo ?? ""));
                sqlwhere += " and b.ErpBtypeNo = @ErpNo";
            }
            if (whereparam.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                // The name is wrapped for a substring match, so "abc" becomes "%abc%".
                db.MultiDb.DB.AddInParam("ErpName", "%" + erpName + "%");
                sqlwhere += "  and b.ErpBtypeName like @ErpName";
            }

            // The filters name the aliased output columns, so the fixed query is wrapped as a
            // derived table, and 1=1 lets each filter begin with "and".
            var sql = string.Format(@"
                          select * from (
                            {0}
                            )  B WHERE 1=1 {1}", tsql, sqlwhere);

            db.MultiDb.DB.AddSelect(string.Format("({0})y", sql), "y.ErpBtypeID");
            db.MultiDb.DB.PageSize = query.pageSize;
            int recordCount, pageCount;
            var dt = db.MultiDb.DB.GetResultToTable(pageIndex: query.pageIndex, rowCount: out recordCount, pageCount: out pageCount);
            query.rowCount = recordCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }


    }
}
