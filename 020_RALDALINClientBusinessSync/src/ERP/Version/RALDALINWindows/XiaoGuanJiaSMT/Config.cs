/*
 * Returns one page of customer records from the B_Client table, keeping only rows with
 * isclientorsup = 1. Optional ERP number and name filters come from query.dicWhere. Those filters,
 * and the paging, go through the shared db.MultiDb.DB query object: parameters are added first,
 * then the wrapped select is registered with AddSelect, then GetResultToTable runs it. The result
 * rows are mapped to RaldalinCustomerRelations, and the row and page totals are written back onto
 * the query object.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.XiaoGuanJiaSMT
{
    public class Config : Base.Config
    {
        /// <summary>
        /// 根据查询条件获取往来单位数据
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db,QueryPageParam query)
        {

            // Only rows with isclientorsup = 1 are taken; the shop columns are filled with
            // constants so the rows fit the RaldalinCustomerRelations shape.
            string strSql = @"
                    SELECT 0 as ID,
                    0 as   EcShopStoreID,
                    '' as EcShopStoreNo,
                    '' as EcShopStoreName,
                    0  as IsEcDelete,
                    [cliid] as ErpBtypeID,
                    [clicode] as ErpBtypeNo,
                    [sname] as ErpBtypeName,
                    b.[address] as address,
                    b.[closed] AS Deleted
                     FROM [B_Client] AS b WHERE [isclientorsup] =1 ";

            #region 构建查询条件

            string erpNo = null;
            string erpName = null;
            var dicWhere = query.dicWhere;
            string where = "";
            var dq = db.MultiDb.DB;
            // The ERP number filter is an exact match. It is skipped when the key is absent or the
            // value is blank or whitespace.
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                dq.AddInParam("ErpNo",erpNo??"");
                where += " and b.ErpBtypeNo = @ErpNo";
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                // The name is wrapped in % signs for a substring match, so "ab" becomes "%ab%".
                dq.AddInParam("ErpName",("%" + erpName + "%"??""));
                where += "  and b.ErpBtypeName like @ErpName";
            }

            #endregion




            // The filters use the aliased names such as ErpBtypeNo, which exist only outside the
            // inner select, so the inner select is wrapped and the filters go on the outer query.
            // The "1=1" lets every appended clause start with "and".
            string subQuery = @"
                          select * from (
                            " + strSql + @"
                            )  B WHERE 1=1 " + where;

            dq.AddSelect("(" + subQuery + ")y", "y.ErpBtypeID");
            dq.PageSize = query.pageSize;

            int rowCount; int pageCount;
            var dt = dq.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // The caller reads these totals from the same query object it passed in.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        
    }
}
