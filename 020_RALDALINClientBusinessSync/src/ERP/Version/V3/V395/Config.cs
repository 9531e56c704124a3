/*
 * Finds accounting sets on a SQL Server instance and lists stock locations under a parent.
 * GetAccounting opens its own connection to master from the given server and credentials, while
 * GetKtypeInfoListByParID uses the caller's db.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V395
{
    public class Config : A8.Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDataBase(MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));

            // Excludes the system databases and two sample ones, so every other database is
            // probed.
            string cmdText = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";

            DataTable dt = db.GetDataTable(cmdText);

            List<ZTModel> list = new List<ZTModel>();
            ZTModel ztModel;

            StringBuilder sb = new StringBuilder();
            for (int i = 0, len = dt.Rows.Count; i < len; i++)
            {
                sb.Clear();
                // Each database is queried only if it holds a V3ZTinfo object. A database whose
                // query throws is skipped, and one with no row adds nothing. Each database
                // contributes at most the single row GetDataRow returns, with ZT set to the
                // database name.
                sb.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V3ZTinfo' )", dt.Rows[i]["name"].ToString());
                sb.AppendFormat(" select ZTCode,ZTName,'{0}' as ztdb from [{0}]..V3ZTinfo", dt.Rows[i]["name"].ToString());
                sb.AppendLine("");
                DataRow dr;
                try
                {
                    dr = db.GetDataRow(sb.ToString());
                }
                catch (System.Exception)
                {
                    continue;
                }

                if (dr != null)
                {
                    ztModel = new ZTModel();
                    ztModel.ZT = dr["ztdb"].ToString();
                    ztModel.ZTName = dr["ZTName"].ToString();
                    list.Add(ztModel);
                }
            }

            return list;
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // The parameter is registered before the SQL is chosen, so both branches bind @parid,
            // and only non-deleted rows are returned.
            db.AddInParam("parid", parid);
            string strSql = "";
            if (parid != "00000")
            {
                strSql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid ";
            }
            else
            {
                // For "00000", the query also requires a parid other than 'root'.
                strSql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid  and parid!='root'";
            }
            return db.GetEntityList<KtypeInfo>(strSql);
        }
    }
}
