/*
 * Subclasses the A8 V98 sync types under the V3 V398 namespace and overrides only Config.
 * GetAccounting finds every user database on the server that has a V3ZTinfo table and returns its
 * name and ZTName as ZTModel entries. GetKtypeInfoListByParID returns the non-deleted stock rows
 * whose parid matches the argument. The remaining classes inherit all of their behaviour
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Collections.Immutable;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V98;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V398
{
   public class Config : A8.V98.Config
   {
       public override System.Collections.Generic.List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Opens master, the database that holds the sysdatabases list; every later probe also
            // runs on this connection.
            global::RALDALIN.Client.Infrastructure.DataBase.IDataBase m_DB = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string sql = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            var dtzt = m_DB.GetDataTable(sql);
            System.Collections.Generic.List<ZTModel> ztList = new System.Collections.Generic.List<ZTModel>();
            ZTModel zt;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The row count is read once into length. Rows are not changed inside the loop, so the
            // bound stays valid.
            for (int i = 0,length= dtzt.Rows.Count; i < length; i++)
            {
                sb.Clear();
                // Doubling "]" keeps a database name valid inside brackets, turning a]b into
                // [a]]b].
                sb.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V3ZTinfo' )", dtzt.Rows[i]["name"].ToString().Replace("]", "]]"));
                // The name is returned as ztdb, with quotes doubled for the string literal.
                sb.AppendFormat(" select ZTCode,ZTName,'{0}' as ztdb from [{1}]..V3ZTinfo", dtzt.Rows[i]["name"].ToString().Replace("'", "''"), dtzt.Rows[i]["name"].ToString().Replace("]", "]]"));
                sb.AppendLine("");
                System.Data.DataRow dr;
                try
                {
                    dr = m_DB.GetDataRow(sb.ToString());
                }
                catch (System.Exception)
                {
                    // Any exception from one database's probe moves on to the next database.
                    continue;
                }
                if (dr != null)
                {
                    zt = new ZTModel();
                    // An empty ZTName from the table is kept as an empty string.
                    zt.ZT = dr["ztdb"].ToString();
                    zt.ZTName = dr["ZTName"].ToString();
                    ztList.Add(zt);
                }
            }
            return ztList;
        }
        public override System.Collections.Generic.List<KtypeInfo> GetKtypeInfoListByParID(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string parid)
        {
            // The @parid value is registered on the caller's db before the query runs.
            db.AddInParam("parid", parid);
            string sql = "";
            // Only "00000" adds the extra parid!='root' condition.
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

    public class Customer2 : A8.V98.Customer2 { }

    public class Order : A8.V98.Order { }

    public class OrderM2 : A8.V98.OrderM2 { }

    public class Price3 : A8.V98.Price3 { }

    public class Price : A8.V98.Price { }

    public class Product2 : A8.V98.Product2 { }

    public class Product : A8.V98.Product { }

    public class Stock : A8.V98.Stock { }
}
