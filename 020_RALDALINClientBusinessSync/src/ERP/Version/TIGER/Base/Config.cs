/*
 * Reads TIGER ERP data from the fixed database "tigerzz": the account name for the account picker,
 * and a paged customer list shaped as RaldalinCustomerRelations rows. Customer filters become SQL
 * fragments plus parameters on the same IDataBase that then runs the paged query, so the filter
 * must be built before the query executes.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.TIGER.Base
{
    public class Config : IConfig
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            string sql = $"SELECT top 1 name FROM sys_buyer_info(nolock)";
            // The database name is fixed to "tigerzz", so the single returned account always has
            // ZT "tigerzz"; only its display name comes from sys_buyer_info.
            string dbconn = DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "tigerzz", 30);
            IDataBase db = DataBaseHelper.GetDataBase(dbconn);
            string ztName = db.GetString(sql);
            return new List<ZTModel>()
            {
                new ZTModel(){ZT = "tigerzz",ZTName=ztName}
            };
        }

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Must run before GetResultToTable, because it registers @ErpNo and @ErpName on db and
            // returns the clauses that use them.
            string productWhere = this.GetProductWhereByDcWhere(db, query.dicWhere);
            // The EC-side columns are constant zeros and empty strings; only the ERP columns come
            // from ba_cust_info. Deleted is 0 when display_flag is 1 and 1 otherwise. The filter
            // starts with " and ", hence the 1=1.
            string subunionSql = $@"
                           SELECT 
                            0 ID,
                            0  EcShopStoreID,
                           ''  EcShopStoreNo,
                           ''  EcShopStoreName,
                            0  IsEcDelete,
                            b.cust_no as ErpBtypeID,
                            b.cust_no as ErpBtypeNo,
                            b.cust_name as ErpBtypeName,
                            b.cust_address AS address,
                            b.oper_date CreateTime,
                            CASE WHEN  display_flag=1 THEN 0 ELSE 1 END  Deleted							 
                            FROM ba_cust_info b (NOLOCK)
                            where 1=1 " + productWhere;
            // The query is wrapped as derived table y with y.ErpBtypeID passed to AddSelect, and
            // the page and row counts are written back into query.
            db.AddSelect("(" + subunionSql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            DataTable tb = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return tb.ToEntitiyList<RaldalinCustomerRelations>();
        }

        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Null or empty filters give an empty string, so the query is unfiltered.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            //客户编号/名称
            string ErpNo;
            string ErpName;
            StringBuilder sb = new StringBuilder();
            // Blank values are skipped. For ErpNo "C001" and ErpName "abc" the result is " and
            // b.cust_no = @ErpNo and b.cust_name like @ErpName", with @ErpName bound to "%abc%".
            if (dicWhere.TryGetValue("ErpNo", out ErpNo)
                && !string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", ErpNo ?? "");
                sb.Append(" and b.cust_no = @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName)
                && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sb.Append(" and b.cust_name like @ErpName");
            }
            return sb.ToString();
        }
    }
}
