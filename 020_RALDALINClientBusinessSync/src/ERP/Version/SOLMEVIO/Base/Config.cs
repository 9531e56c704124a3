/*
 * Reads customer records from the ERP table contact_customer and returns them one page at a time
 * as RaldalinCustomerRelations rows, with optional filters. GetRaldalinCustomerRelations first
 * calls GetProductWhereByDcWhere, which registers its parameters on the same IDataBase object. It
 * then gives the query and paging to that object and copies the row and page counts back onto the
 * caller's query. Because the filter's parameters live on db, the filter must be built before
 * GetResultToTable runs.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SOLMEVIO.Base
{

    /// <summary>
    /// 框架接口实现
    /// </summary>
    public class Config : IConfig
    {

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // 提取客户进WMS信息
            var where = GetProductWhereByDcWhere(db, query.dicWhere);
            // The EcShop columns are constants, so each row has only its ERP side filled. Deleted
            // is 0 when STATE is 1 and 1 for any other value. Rows with an empty CUSTOMER_NAME are
            // always excluded.
            string sql = $@"
                    SELECT 0                     as  ID,
                           0                     as  EcShopStoreID,
                           ''                    as  EcShopStoreNo,
                           ''                    as  EcShopStoreName,
                           0                     as  IsEcDelete,
                           b.CUSTOMER_ID         as ErpBtypeID,
                           b.CUSTOMER_CODE       as ErpBtypeNo,
                           b.CUSTOMER_NAME       as ErpBtypeName,
                           IFNULL(b.address, '') AS address,
                           b.CREATE_TIME         as  CreateTime,
                           if(STATE=1,0,1)       as  Deleted
                    FROM contact_customer b
                    where b.CUSTOMER_NAME<>'' {where}"
                ;

            // The query is wrapped as derived table y so that db can page over it, with
            // y.ErpBtypeID as the second argument.
            db.AddSelect($"({sql})y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            // The total row and page counts come back through the out parameters and are written
            // onto query for the caller.
            DataTable dtDistinct = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dtDistinct.ToEntitiyList<RaldalinCustomerRelations>();
        }
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no filter, so every customer with a non-empty name
            // is listed.
            if ((dicWhere == null) || (!dicWhere.Any()))
            {
                return string.Empty;
            }

            StringBuilder stringBuilder = new StringBuilder();
            string ErpNo;
            if (dicWhere.TryGetValue("ErpNo", out ErpNo)
                && !string.IsNullOrWhiteSpace(ErpNo))
            {
                // ErpNo is matched exactly against CUSTOMER_CODE through a bound parameter.
                db.AddInParam(nameof(ErpNo), $"{ErpNo}");
                stringBuilder.Append(" and b.CUSTOMER_CODE = @ErpNo");
            }

            string ErpName;
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                // The value is wrapped in % for a substring match, so "abc" becomes "%abc%".
                db.AddInParam(nameof(ErpName), $"%{ErpName}%");
                stringBuilder.Append(" and b.CUSTOMER_NAME like @ErpName");
            }
            return stringBuilder.ToString();
        }
    }
}
