/*
 * Overrides two lookups of the A8.V99 Config for this version. GetAccounting opens the master
 * database with the given credentials and lists the other databases. For each one that holds a
 * V3ZTinfo table, it turns the returned row into a ZTModel. GetKtypeInfoListByParID returns the
 * non-deleted stock rows under one parent, with the columns renamed to KtypeInfo's property names.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Request;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V399
{
    [Export(typeof(ERP.Interface.IConfig))]
    public class Config :A8.V99.Config
    {
        /// <summary>
        /// 转换账套
        /// </summary>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            var masterDb = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // The named system and sample databases are skipped, and every other database is
            // probed.
            string dbsql = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            var dt = masterDb.GetDataTable(dbsql);
            var Ztlist = new List<ZTModel>();
            ZTModel model;
            var sb = new StringBuilder();
            for (int i = 0, l = dt.Rows.Count; i < l; i++)
            {
                sb.Clear();
                // The if exists guard makes the batch return nothing when the database has no
                // V3ZTinfo table. GetDataRow then gives null, and that database is left out.
                sb.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V3ZTinfo' )", dt.Rows[i]["name"].ToString());
                sb.AppendFormat(" select ZTCode,ZTName,'{0}' as ztdb from [{0}]..V3ZTinfo", dt.Rows[i]["name"].ToString());
                sb.AppendLine("");
                System.Data.DataRow row;
                try
                {
                    row = masterDb.GetDataRow(sb.ToString());//获取账套当前账套
                }
                catch (System.Exception)
                {
                    // If the probe for one database throws, that database is skipped and the loop
                    // goes on to the next.
                    continue;
                }
                if (row != null)
                {
                    model = new ZTModel();
                    model.ZT = row["ztdb"].ToString();
                    model.ZTName = row["ZTName"].ToString();
                    // An empty ZTName falls back to the database name, so a database sales_db with
                    // a blank name is listed as sales_db.
                    if (string.IsNullOrEmpty(model.ZTName))
                    {
                        model.ZTName = model.ZT;
                    }
                    Ztlist.Add(model);
                }

            }
            return Ztlist;
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid",parid);
            string strSQL = "";
            // Both queries bind parid as a parameter and return only rows with deleted=0.
            if (parid != "00000") {
                strSQL = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid ";
            } else {
                strSQL = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid  and parid!='root'";
            }
            return db.GetEntityList<KtypeInfo>(strSQL);
        }
    }
}
