/*
 * Overrides two lookups of A8.V992.Config. GetAccounting opens its own connection to the master
 * database of the given server and lists every database except master, model, msdb, tempdb,
 * northwind and pubs. Each of those databases that holds a V3ZTinfo table becomes a ZTModel whose
 * ZT is the database name. GetKtypeInfoListByParID uses the caller's IDataBase to read the
 * non-deleted stock rows under one parent id, aliasing their columns to KtypeInfo's names.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3992
{
    public class Config : A8.V992.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw) {
            var db = MyDBHelper.DataBaseHelper.GetDataBase(MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string sql = @"select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            var dbs = db.GetDataTable(sql);
            List<ZTModel> list = new List<ZTModel>();
            ZTModel ztModel;
            var sb = new StringBuilder();
            for (int i = 0, cnt = dbs.Rows.Count; i < cnt; i++) {
                sb.Clear();
                string dbName = dbs.Rows[i]["name"].ToString();
                // One batch is built per database. Brackets are doubled for the identifier and
                // quotes for the literal, so a name like a]b'c becomes [a]]b'c] and 'a]b''c'. The
                // if exists guard makes a database without V3ZTinfo produce no result set.
                sb.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V3ZTinfo' )", dbName.Replace("]", "]]"));
                sb.AppendFormat(" select ZTCode,ZTName,'{1}' as ztdb from [{0}]..V3ZTinfo", dbName.Replace("]", "]]"), dbName.Replace("'", "''"));
                sb.AppendLine("");
                System.Data.DataRow dr;
                try {
                    dr = db.GetDataRow(sb.ToString());
                }
                catch (System.Exception) {
                    // Any failure while querying one database skips that database, and the scan
                    // goes on.
                    continue;
                }
                if (dr != null) {
                    ztModel = new ZTModel();
                    ztModel.ZT = dr["ztdb"].ToString();
                    ztModel.ZTName = dr["ZTName"].ToString();
                    // A blank ZTName falls back to the database name.
                    if (string.IsNullOrEmpty(ztModel.ZTName)) {
                        ztModel.ZTName = ztModel.ZT;
                    }
                    list.Add(ztModel);
                }
            }
            return list;
        }

        /// <summary> 获取库房信息 </summary>
        /// <param name="parid">部门id</param>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid) {

            db.AddInParam("parid", parid);
            String sql = "";
            if (parid != "00000") {
                sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid ";
            }
            else {
                sql = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid  and parid!='root'";
            }
            return db.GetEntityList<KtypeInfo>(sql);
        }
    }
}
