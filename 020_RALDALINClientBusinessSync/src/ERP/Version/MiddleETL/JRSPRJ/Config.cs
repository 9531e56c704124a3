/*
 * Finds JRSPRJ ledgers by probing each non-system database on the server for an object whose name
 * starts with jrjp_. It also supplies the customer query over jp_cust. GetAccounting first lists
 * database names. For each one it then runs a short batch that returns a row only when such an
 * object exists. A database that matches becomes a ledger whose key and name are both the database
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JRSPRJ
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw));
            // This exclusion list, unlike the other adapters, does not skip raldalin_sys_data or
            // "bak" names; the jrjp_ probe does the filtering instead.
            string sql = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            DataTable dt = db.GetDataTable(sql);
            List<ZTModel> list = new List<ZTModel>();
            ZTModel model;
            // One builder is reused and cleared for each database to build that database's probe
            // batch.
            StringBuilder sb = new StringBuilder();
            for (int i = 0, count = dt.Rows.Count; i < count; i++)
            {
                string dbName = dt.Rows[i]["name"].ToString();
                sb.Clear();
                // The name goes inside brackets with ']' doubled, and into the SELECT literal with
                // ' doubled. This way a name such as a]b'c stays one identifier and one string. In
                // the LIKE pattern, [_] matches a literal underscore rather than any single
                // character.
                sb.Append("if exists(select * from  [" + dbName.Replace("]", "]]") + "]..sysobjects where name like 'jrjp[_]%' )");
                sb.Append(" select '' as ZTName,'" + dbName.Replace("'", "''") + "' as ztdb");
                sb.AppendLine("");
                DataRow row;
                try
                {
                    // When no jrjp_ object exists, the batch selects nothing, and the null check
                    // below passes the database over.
                    row = db.GetDataRow(sb.ToString());
                }
                catch (System.Exception)
                {
                    // An error on any one database, such as no access to it, skips that database
                    // rather than ending the whole scan.
                    continue;
                }
                if (row != null)
                {
                    model = new ZTModel();
                    model.ZT = row["ztdb"].ToString();
                    model.ZTName = row["ZTName"].ToString();
                    // The probe always returns '' as ZTName, so the database name is used as the
                    // display name.
                    if (string.IsNullOrEmpty(model.ZTName))
                    {
                        model.ZTName = model.ZT;
                    }
                    list.Add(model);
                }
            }
            return list;
        }

        /// <summary>
        /// The three time fields are fixed to '', and a null send address becomes ''. Every jp_cust
        /// row is returned.
        /// </summary>
        protected override string _BtypeSql => @"
              SELECT 
            0 ID,
            0  EcShopStoreID,
            ''  EcShopStoreNo,
            ''  EcShopStoreName,
            0  IsEcDelete,
            b.cCusCode as ErpBtypeID,
            b.cCusCode as ErpBtypeNo,
            b.cCusName as ErpBtypeName,
			'' CreateTime,
			'' ErpCreateTime, 
			'' ErpUpdateTime, 
           ISNULL(cCusSendaddr,'') AS address
           FROM jp_cust  b (NOLOCK) 
                    ";
    }
}
