/*
 * Builds the list of account sets for SUDA Pro3000 from a SQL Server instance. It connects to
 * master and lists the databases other than the four system ones. It takes the first whose
 * lower-cased name contains sdaccset and turns each row of that database's ACCSET table into a
 * ZTModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Pro3000
{
   public class Config : Version.SUDA.Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            //1.获取帐套信息
            var db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));

            var sql = @"SELECT  name
                    FROM master..sysdatabases
                    WHERE name NOT IN ('master', 'model', 'msdb', 'tempdb')";
            var table = db.GetDataTable(sql);
            // A null or empty database list returns an empty list before any ACCSET query runs.
            if (table == null || table.Rows.Count <= 0) return new List<ZTModel>();
            var tdefaultStr = "sdaccset";
            var tgystr = "";
            foreach (DataRow row in table.Rows)
            {
                var search = row["name"].ToString();
                if (search.ToLower().Contains(tdefaultStr))
                {
                    tdefaultStr = search;
                    // Only the part before the first underscore is kept as the prefix; a name
                    // without an underscore is kept whole.
                    tgystr = tdefaultStr.Split('_')[0];
                    break;
                }
            }

            var sql2 = @"SELECT [ACCSETNAME],[CORPNAME] FROM [" + tdefaultStr + "].[dbo].[ACCSET]";
            var dt = db.GetDataTable(sql2);
            var ztList = new List<ZTModel>();
            for (int i = 0, j = dt.Rows.Count; i < j; i++)
            {
                // Each account set becomes a ZT of the form prefix_ACCSETNAME, for example
                // ABC_002, with CORPNAME as its display name.
                var zt = new ZTModel()
                {
                    ZT = string.Format("{0}_{1}", tgystr, dt.Rows[i]["ACCSETNAME"]),
                    ZTName = dt.Rows[i]["CORPNAME"].ToString()
                };
                ztList.Add(zt);
            }
            return ztList;
        }
    }
}
