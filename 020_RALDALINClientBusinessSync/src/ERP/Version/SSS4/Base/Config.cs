/*
 * Reads SSS4 ERP data for setup screens: it lists the databases on a server that can serve as
 * accounts, and it pages through customer records from d_Utype. GetRaldalinCustomerRelations gets
 * its filter from GetProductWhereByDcWhere, which returns SQL text and also registers parameters
 * on the same db object. The filter must therefore be built before AddSelect and GetResultToTable
 * run the paged query. Shop-side columns come back as constants, and only the ERP side is filled.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using QueryParam = RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SSS4.Base
{
    public class Config : IConfig
    {

        #region 基础查询
        /// <summary>
        /// Lists the databases on the server that can serve as accounts. It connects to master with
        /// a timeout of 30 and skips the system databases and raldalin_sys_data.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            var sql = "SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'msdb', 'tempdb','raldalin_sys_data')";
            var conStr2 = DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30);
            var db = DataBaseHelper.GetDataBase(conStr2);
            var lst = db.GetEntityList<ZTModel>(sql);
            return lst;
        }
        #endregion
        /// <summary>
        /// 客户关系
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryParam.QueryPageParam query)
        {
            // The filter is built first because it adds @ErpNo and @ErpName to db, and the paged
            // query below needs them.
            string whr = GetProductWhereByDcWhere(db, query.dicWhere);
            // Only leaf rows (soncount=0) are returned. The shop-side columns are constants, so
            // every field of the entity still maps.
            var strSql = $@"
                          SELECT 
                           0 ID,
                           0  EcShopStoreID,
                          ''  EcShopStoreNo,
                          ''  EcShopStoreName,
                           0  IsEcDelete,
                           b.Id as ErpBtypeID,
                           b.personCode as ErpBtypeNo,
                           b.fullname as ErpBtypeName,
                           b.address AS address,
                           b.deleted  Deleted							 
                           FROM d_Utype b (NOLOCK)
                            where B.soncount=0 {whr}
                        ";

            // The query becomes derived table y, and y.ErpBtypeID is passed to the paging call as
            // the key column.
            db.AddSelect("(" + strSql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out pageCount, out rowCount);
            query.rowCount = pageCount;
            query.pageCount = rowCount;

            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary gives no filter and adds no parameters.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            string ErpNo;
            string ErpName;
            StringBuilder whr = new StringBuilder();
            // ErpNo is an exact match on personCode. A blank or whitespace value is ignored.
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", ErpNo ?? "");
                whr.Append(" and b.personCode = @ErpNo");
            }

            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                // ErpName is wrapped in % for a contains match, so "Li" becomes "%Li%".
                db.AddInParam("ErpName", "%" + ErpName + "%");
                whr.Append(" and b.fullname like @ErpName");
            }

            // Each clause starts with " and", so the result is appended to an existing where
            // condition. It is empty when neither key has a value.
            return whr.ToString();
        }


    }
}
