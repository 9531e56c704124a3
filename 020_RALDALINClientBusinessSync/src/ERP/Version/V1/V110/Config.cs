/*
 * Finds accounting-set databases on a SQL Server and reads stock entries by parent. GetAccounting
 * opens its own connection to master and lists database names. For each name it runs one batch
 * that returns ZTName and the database name, but only when that database has a V1ZTInfo table.
 * GetKtypeInfoListByParID works on the caller's connection instead.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V110
{
    /// <summary>
    /// 配置类
    /// </summary>
    public class Config : A8.V98.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {

            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // System databases and the two sample databases are left out; every other name is
            // probed.
            string sql = @"select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            DataTable dt = db.GetDataTable(sql);
            List<ZTModel> list = new List<ZTModel>();
            ZTModel model;
            StringBuilder sb = new StringBuilder();
            for (int i = 0, c = dt.Rows.Count; i < c; i++)
            {
                sb.Clear();
                // Doubling ']' keeps the name valid inside brackets, so a]b becomes [a]]b].
                sb.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V1ZTInfo' )", dt.Rows[i]["name"].ToString().Replace("]", "]]"));
                // The literal copy doubles quotes instead, so o'k is written 'o''k' and comes back
                // as ztdb o'k.
                sb.AppendFormat(" select ZTCode,ZTName,'{0}' as ztdb from [{1}]..V1ZTInfo", dt.Rows[i]["name"].ToString().Replace("'", "''"), dt.Rows[i]["name"].ToString().Replace("]", "]]"));
                sb.AppendLine("");
                DataRow dr;
                try
                {
                    dr = db.GetDataRow(sb.ToString());
                }
                catch (System.Exception)
                {
                    // A failure on one database skips only that database.
                    continue;
                }
                if (dr != null)
                {
                    model = new ZTModel
                    {
                        ZT = dr["ztdb"].ToString(),
                        ZTName = dr["ZTName"].ToString()
                    };
                    // A blank ZTName falls back to the database name, so ZT DB1 with no name lists
                    // as DB1.
                    if (string.IsNullOrEmpty(model.ZTName))
                    {
                        model.ZTName = model.ZT;
                    }
                    list.Add(model);
                }
            }
            return list;
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // The parameter is bound before the SQL is chosen, and both queries use @parid.
            db.AddInParam("parid", parid);
            string sql = "";
            // The "00000" parent adds a parid!='root' filter. Both queries select only deleted=0
            // rows, with the columns renamed for KtypeInfo.
            if (parid != "00000")
            {
                sql =
                    @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid ";
            }
            else
            {
                sql =
                    @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid  and parid!='root'";
            }

            return db.GetEntityList<KtypeInfo>(sql);
        }
    }
}
