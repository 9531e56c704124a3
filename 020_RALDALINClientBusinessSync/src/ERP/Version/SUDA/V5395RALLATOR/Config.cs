/*
 * Lists the ERP account sets for the SUDA V5395RALLATOR version and supplies its business-partner
 * query. GetAccounting connects to the server's master database and finds the first user database
 * whose name contains "sdaccset". It then reads that database's ACCSET table and builds one
 * ZTModel per row. _BtypeSql maps crm_trader rows onto the partner columns the base MiddleETL
 * config expects.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Collections.Generic;
using System.Data;
namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.V5395RALLATOR
{
    public class Config : MiddleETL.Base.Config
    {
        /// <summary>
        /// 获取ERP账套信息
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // The connection targets the master database, because the account-set database name is
            // not yet known.
            IDataBase tdb = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string existsDbSql = @"SELECT  name
                    FROM master..sysdatabases
                    WHERE name NOT IN ('master', 'model', 'msdb', 'tempdb')";
            DataTable dt = tdb.GetDataTable(existsDbSql);
            // A server with no user databases yields an empty list before any account-set lookup
            // is made.
            if (dt == null || dt.Rows.Count <= 0)
                return new List<ZTModel>();
            string sdaDataName = "sdaccset";
            string erpName = "";
            foreach (DataRow item in dt.Rows)
            {
                string dbName = item["name"].ToString();
                // The match is case-insensitive because the search text is lowercase. For example,
                // "ABC_SdAccSet" matches and gives erpName "ABC", the part before the first
                // underscore.
                if (dbName.ToLower().Contains(sdaDataName))
                {
                    sdaDataName = dbName;
                    erpName = sdaDataName.Split('_')[0];
                    break;
                }
            }
            // Any closing bracket in the database name is doubled so the name stays inside its
            // bracket quoting. If no database matched, the literal "sdaccset" is queried and
            // erpName stays empty.
            string existsAccountingTable = $"SELECT [name],[CORPNAME] FROM [{sdaDataName.Replace("]", "]]")}].[dbo].[ACCSET]";
            DataTable accTable = tdb.GetDataTable(existsAccountingTable);
            List<ZTModel> accs = new List<ZTModel>();
            for (int i = 0, j = accTable.Rows.Count; i < j; i++)
            {
                // ZT joins the ERP prefix and the account-set name with an underscore. For
                // example, erpName "ABC" and name "001" give "ABC_001".
                ZTModel acc = new ZTModel()
                {
                    ZT = string.Format("{0}_{1}", erpName, accTable.Rows[i]["name"]),
                    ZTName = accTable.Rows[i]["CORPNAME"].ToString()
                };
                accs.Add(acc);
            }
            return accs;
        }

        /// <summary>
        /// The e-commerce store fields are fixed at zero or empty. The trader's shipto becomes
        /// address, and closed becomes Deleted.
        /// </summary>
        protected override string _BtypeSql
        {
            get
            {
                return @"
		 SELECT 
           0 ID,
           0  EcShopStoreID,
           ''  EcShopStoreNo,
           ''  EcShopStoreName,
           0  IsEcDelete,
           b.id as ErpBtypeID,
           b.code as ErpBtypeNo,
           b.fullname as ErpBtypeName,
           b.shipto  address,
		   closed  Deleted
           FROM crm_trader b (NOLOCK) 
        ";
            }
        }
    }
}
