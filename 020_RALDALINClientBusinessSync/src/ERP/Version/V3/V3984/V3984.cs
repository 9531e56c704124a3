/*
 * Subclasses the A8 V984 sync types under the V3 V3984 namespace and overrides only Config.
 * GetAccounting connects to master, lists every database except the system and sample ones, and
 * runs a guarded select against each database's V3ZTinfo table. Each database that returns a row
 * becomes one ZTModel holding the database name and ZTName. GetKtypeInfoListByParID fetches the
 * live stock rows under one parent. AType, Buy, Customer2 and the other classes add nothing to
 * their A8 V984 bases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Collections.Immutable;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V984;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3984
{
    public class AType : A8.V984.AType
    {
    }

    public class Buy : A8.V984.Buy
    {
    }

    public class Config : A8.V984.Config
    {
        public override System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Builds the connection to master from the caller's credentials, and all per-database
            // probes below reuse it.
            global::RALDALIN.Client.Infrastructure.DataBase.IDataBase dataBase = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDataBase(global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // The excluded names are master, model, msdb, tempdb, northwind and pubs. Every other
            // database is probed.
            string text = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            System.Data.DataTable dataTable = dataBase.GetDataTable(text);
            System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel> list = new System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel>();
            global::RALDALIN.Client.Model.ZTModel zTModel;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                stringBuilder.Clear();
                // The IF EXISTS guard means a database without V3ZTinfo returns no row instead of
                // raising an error. The "]" doubling keeps the bracketed name intact.
                stringBuilder.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V3ZTinfo' )", dataTable.Rows[i]["name"].ToString().Replace("]", "]]"));
                // Quote doubling lets a name such as x'y appear as the literal 'x''y' in the ztdb
                // column.
                stringBuilder.AppendFormat(" select ZTCode,ZTName,'{0}' as ztdb from [{1}]..V3ZTinfo", dataTable.Rows[i]["name"].ToString().Replace("'", "''"), dataTable.Rows[i]["name"].ToString().Replace("]", "]]"));
                stringBuilder.AppendLine("");
                System.Data.DataRow dataRow;
                try
                {
                    dataRow = dataBase.GetDataRow(stringBuilder.ToString());
                }
                catch (System.Exception)
                {
                    // Errors from a single probe are swallowed, so an unreadable database simply
                    // drops out of the result.
                    continue;
                }
                if (dataRow != null)
                {
                    zTModel = new global::RALDALIN.Client.Model.ZTModel();
                    // ZT stores the database name carried in ztdb.
                    zTModel.ZT = dataRow["ztdb"].ToString();
                    // A NULL ZTName is stored as an empty string.
                    zTModel.ZTName = dataRow["ZTName"].ToString();
                    list.Add(zTModel);
                }
            }
            return list;
        }
        public override System.Collections.Generic.List<global::RALDALIN.Client.Model.KtypeInfo> GetKtypeInfoListByParID(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string parid)
        {
            // The parameter is added before the SQL is picked, and both texts refer to @parid.
            db.AddInParam("parid", parid);
            string str = "";
            // A parid of "00000" also filters out rows whose parid is 'root'.
            if (parid != "00000")
            {
                str = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid ";
            }
            else
            {
                str = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid  and parid!='root'";
            }
            return db.GetEntityList<global::RALDALIN.Client.Model.KtypeInfo>(str);
        }
    }

    public class Customer2 : A8.V984.Customer2
    {
    }

    public class Order : A8.V984.Order
    {
    }

    public class OrderM2 : A8.V984.OrderM2
    {
    }

    public class Price3 : A8.V984.Price3
    {
    }

    public class Price : A8.V984.Price
    {
    }

    public class Product2 : A8.V984.Product2
    {
    }

    public class Product : A8.V984.Product
    {
    }

    public class Stock : A8.V984.Stock
    {
    }
}
