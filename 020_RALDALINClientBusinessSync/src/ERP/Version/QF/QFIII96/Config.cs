/*
 * Lists the accounting sets of a QF III server by connecting to its master database and reading
 * the ZtDb table in QFMASTER. Each row becomes one ZTModel, with dbname as ZT and ztname as
 * ZTName; an empty table gives an empty list. It overrides the QFIII95 version of GetAccounting.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII96
{
    public class Config : QFIII95.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string sql = "SELECT [ztid],[dbname],[ztname] FROM [QFMASTER].[dbo].[ZtDb]";
            DataTable dsAccounting = db.GetDataTable(sql);
            List<ZTModel> ZTList = new List<ZTModel>();
            ZTModel model;
            for (int i = 0; i < dsAccounting.Rows.Count; i++)
            {
                // ZT holds the database name, not the ztid column, so callers receive names they
                // can connect to.
                model = new ZTModel { ZT = dsAccounting.Rows[i]["dbname"].ToString(), ZTName = dsAccounting.Rows[i]["ztname"].ToString() };
                ZTList.Add(model);
            }
            return ZTList;
        }
    }
}
