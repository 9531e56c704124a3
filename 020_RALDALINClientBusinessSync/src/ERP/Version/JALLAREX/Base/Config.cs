/*
 * Serves a paged list of customer records, which are VDR_CTM_INFO rows with ISVDR_CTM = '1',
 * mapped to RaldalinCustomerRelations, with optional contains-filters on code and name. The filter
 * builder registers its parameters on the same IDataBase before the paged query runs, so both must
 * use one db instance. The query object carries paging in and row and page counts back out. The
 * accounting lookup returns nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JALLAREX.Base
{
    public class Config : Interface.IConfig
    {
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, Model.QueryParam.QueryPageParam query)
        {
            string strWhere = GetProductWhereByDcWhere(db, query.dicWhere);

            string strsql = @"
                            select 
                                b.ID as ErpBtypeID,
                                b.CODE as ErpBtypeNo,
                                b.NAME as ErpBtypeName,
	                            b.ADDRESS
                            from VDR_CTM_INFO b
                            where b.ISVDR_CTM = '1' " + strWhere;
            // The filter fragments begin with " and ", so they extend the fixed WHERE clause. The
            // whole query is wrapped as subquery y and paged on y.ErpBtypeID.
            db.AddSelect("(" + strsql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            var dtRes = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dtRes.ToEntitiyList<RaldalinCustomerRelations>();

        }
        /// <summary>
        /// Returns empty for a null or empty dictionary, and ignores blank values and keys other
        /// than ErpNo and ErpName. Example: {ErpNo: "A1"} registers ErpNo = "%A1%" and returns "
        /// and b.CODE like :ErpNo".
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            StringBuilder strWhere = new StringBuilder();

            string erpKucunSearchInputERPno = string.Empty;
            if (dicWhere.TryGetValue("ErpNo", out erpKucunSearchInputERPno) && !string.IsNullOrWhiteSpace(erpKucunSearchInputERPno))
            {
                db.AddInParam("ErpNo", "%" + erpKucunSearchInputERPno + "%");
                strWhere.Append(" and b.CODE like :ErpNo");
            }
            string erpKucunSearchInputQuanPin = string.Empty;
            if (dicWhere.TryGetValue("ErpName", out erpKucunSearchInputQuanPin) && !string.IsNullOrWhiteSpace(erpKucunSearchInputQuanPin))
            {
                db.AddInParam("ErpName", "%" + erpKucunSearchInputQuanPin + "%");
                strWhere.Append(" and b.NAME like :ErpName");
            }
            return strWhere.ToString();
        }

        /// <summary>
        /// Ignores its arguments and always returns an empty list.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return new List<ZTModel>(); 
        }
    }
}
