/*
 * Reads the list of account databases from a SQL Server's master database, and returns one page of
 * ERP customer rows from table AAAAABY shaped as RaldalinCustomerRelations.
 * GetRaldalinCustomerRelations calls GetProductWhereByDcWhere first, which registers query
 * parameters on the same db object and returns a matching WHERE fragment. That fragment is
 * appended to the customer query, which is then paged, and the row and page totals are written
 * back onto the caller's query object.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SINBA.Base
{
    public class Config : IConfig
    {
        /// <summary>
        /// Connects to the "master" database of the given server with the given login, so the
        /// listing does not depend on any one account database.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            string strSQL = "SELECT DBName ZT,DBCaption ZTName  FROM master..XinBaDataBaseBZ";
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master"));
            return db.GetEntityList<ZTModel>(strSQL);

        }

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
           
            string strProductListWhere = GetProductWhereByDcWhere(db, query.dicWhere);

            // The constant 0 and '' columns fill relation fields that the ERP table lacks, so each
            // row maps onto RaldalinCustomerRelations; b.UpdateTimes is exposed as CreateTime.
            // Rows with an empty CodeName are always excluded.
            string orderProducts = @"
                           SELECT 
                            0 ID,
                            0  EcShopStoreID,
                           ''  EcShopStoreNo,
                           ''  EcShopStoreName,
                            0  IsEcDelete,
                            b.IndexID as ErpBtypeID,
                            b.CodeName as ErpBtypeNo,
                            b.LongName as ErpBtypeName,
                            b.address AS address,
                            b.UpdateTimes CreateTime,
                            0  Deleted						 
                            FROM AAAAABY b (NOLOCK)
                            where b.CodeName<>'' " + strProductListWhere;

            // The query goes in as a derived table named y, so the paged select can run over it;
            // y.ErpBtypeID is the column passed along with it.
            db.AddSelect("(" + orderProducts + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;

            int pageCount, rowCount;
            // Parameters added by GetProductWhereByDcWhere were set on this same db object before
            // this call; the row and page totals come back through the out arguments.
            DataTable dtPageData = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            // The totals are stored on the caller's query object, so the caller gets them without
            // a separate return value.
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return dtPageData.ToEntitiyList<RaldalinCustomerRelations>();
        }
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no filter and no parameters.
            if (dicWhere == null || dicWhere.Any() != true)
            {
                return string.Empty;
            }
            string sErpNo = null;
            string sErpName = null;
            StringBuilder sbWhere = new StringBuilder();

            if (dicWhere.TryGetValue("ErpNo", out sErpNo) && string.IsNullOrWhiteSpace(sErpNo) == false)
            {
                db.AddInParam("ErpNo", sErpNo ?? "");
                sbWhere.Append(" and b.CodeName = @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out sErpName) && string.IsNullOrWhiteSpace(sErpName) == false)
            {
                // The % on both sides turns LIKE into a contains match.
                db.AddInParam("ErpName", "%" + sErpName + "%");
                sbWhere.Append(" and b.LongName like @ErpName");
            }
            return sbWhere.ToString();
        }
    }
}
