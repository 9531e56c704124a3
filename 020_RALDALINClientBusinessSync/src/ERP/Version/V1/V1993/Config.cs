/*
 * Config overrides two lookups for V1993, both built on ad-hoc SQL. GetAccounting opens its own
 * connection to master from the given server credentials. It then probes every user database for a
 * V1ZTInfo table. GetKtypeInfoListByParID instead uses the caller's IDataBase, binding its
 * parameter there before querying the stock table.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1993
{
    public class Config : A8.V993.Config
    {
        /// <summary>
        /// Returns one ZTModel per database, other than master, model, msdb, tempdb, northwind and
        /// pubs, whose V1ZTInfo query yields a row.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            var db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            var sql = @"select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            DataTable dataTable = db.GetDataTable(sql);
            var list = new List<ZTModel>();
            ZTModel zt = new ZTModel();
            StringBuilder SqlStr = new StringBuilder();
            for (int i = 0, length = dataTable.Rows.Count; i < length; i++)
            {
                SqlStr.Clear();
                var dbName = dataTable.Rows[i]["name"].ToString();
                // Escaping example: a database named a]b'c is read as [a]]b'c]..V1ZTInfo and
                // reported as the literal 'a]b''c'.
                SqlStr.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V1ZTInfo' )", dbName.Replace("]", "]]"));
                SqlStr.AppendFormat(" select ZTCode,ZTName,'{1}' as ztdb from [{0}]..V1ZTInfo", dbName.Replace("]", "]]"), dbName.Replace("'", "''"));
                SqlStr.AppendLine("");
                DataRow dr;
                try
                {
                    dr = db.GetDataRow(SqlStr.ToString());
                }
                catch (System.Exception)
                {
                    // Any exception from one database skips only that database, so the scan
                    // continues.
                    continue;
                }
                // A null row adds nothing, so each database contributes at most one entry; an
                // empty ZTName falls back to the database name.
                if (dr != null)
                {
                    zt = new ZTModel();
                    zt.ZT = dr["ztdb"].ToString();
                    zt.ZTName = dr["ZTName"].ToString();
                    if (string.IsNullOrEmpty(zt.ZTName))
                    {
                        zt.ZTName = zt.ZT;
                    }
                    list.Add(zt);
                }
            }

            return list;
        }

        public override System.Collections.Generic.List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // Both query variants use @parid and return only rows with deleted=0.
            db.AddInParam("parid", parid);
            string sql = "";

            // Only the "00000" parent gets the extra parid!='root' condition.
            if (parid != "00000")
            {
                sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid ";
            }
            else
            {
                sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid  and parid!='root'";
            }

            return db.GetEntityList<KtypeInfo>(sql);
        }
    }
}
