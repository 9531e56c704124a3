/*
 * Subclasses the A8 V986 sync types under the V3 V3986 namespace and overrides only Config.
 * GetAccounting lists the server's user databases from master, probes each for a V3ZTinfo table,
 * and builds one ZTModel for each database that returns a row, falling back to the database name
 * when ZTName is blank. GetKtypeInfoListByParID reads the non-deleted stock rows under one parent
 * id. All other classes are empty subclasses of their A8 V986 counterparts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Collections.Immutable;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V986;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3986
{
    public class ABill : A8.V986.ABill
    {
    }

    public class AType : A8.V986.AType
    {
    }

    public class Buy : A8.V986.Buy
    {
    }

    public class Config : A8.V986.Config
    {
        public override System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Uses master so that sysdatabases can be read; each probe below reaches its target
            // database by a three-part name on this connection.
            global::RALDALIN.Client.Infrastructure.DataBase.IDataBase dataBase = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDataBase(global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string text = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            System.Data.DataTable dataTable = dataBase.GetDataTable(text);
            System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel> list = new System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel>();
            global::RALDALIN.Client.Model.ZTModel zTModel;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                stringBuilder.Clear();
                // The guarded select returns nothing for databases without V3ZTinfo. The "]"
                // doubling writes a]b as [a]]b].
                stringBuilder.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V3ZTinfo' )", dataTable.Rows[i]["name"].ToString().Replace("]", "]]"));
                // The name is also returned as the ztdb literal, with quotes doubled, so x'y
                // becomes 'x''y'.
                stringBuilder.AppendFormat(" select ZTCode,ZTName,'{0}' as ztdb from [{1}]..V3ZTinfo", dataTable.Rows[i]["name"].ToString().Replace("'", "''"), dataTable.Rows[i]["name"].ToString().Replace("]", "]]"));
                stringBuilder.AppendLine("");
                System.Data.DataRow dataRow;
                try
                {
                    dataRow = dataBase.GetDataRow(stringBuilder.ToString());
                }
                catch (System.Exception)
                {
                    // An exception from one database skips it, and the loop continues with the
                    // next.
                    continue;
                }
                if (dataRow != null)
                {
                    zTModel = new global::RALDALIN.Client.Model.ZTModel();
                    // ZT receives the database name from ztdb.
                    zTModel.ZT = dataRow["ztdb"].ToString();
                    zTModel.ZTName = dataRow["ZTName"].ToString();
                    // A NULL ZTName arrives as an empty string. For example, a database named
                    // Acct1 with a blank ZTName is listed with ZTName Acct1.
                    if (string.IsNullOrEmpty(zTModel.ZTName))
                    {
                        zTModel.ZTName = zTModel.ZT;
                    }
                    list.Add(zTModel);
                }
            }
            return list;
        }
        public override System.Collections.Generic.List<global::RALDALIN.Client.Model.KtypeInfo> GetKtypeInfoListByParID(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string parid)
        {
            // The parameter is bound before the branch, so both SQL texts share @parid.
            db.AddInParam("parid", parid);
            string text = "";
            // Only "00000" adds the parid!='root' condition.
            if (parid != "00000")
            {
                text = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid ";
            }
            else
            {
                text = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid  and parid!='root'";
            }
            return db.GetEntityList<global::RALDALIN.Client.Model.KtypeInfo>(text);
        }
    }

    public class Customer : A8.V986.Customer
    {
    }

    public class Customer2 : A8.V986.Customer2
    {
    }

    public class Order : A8.V986.Order
    {
    }

    public class OrderM2 : A8.V986.OrderM2
    {
    }

    public class Price3 : A8.V986.Price3
    {
    }

    public class Price : A8.V986.Price
    {
    }

    public class Product2 : A8.V986.Product2
    {
    }

    public class Product : A8.V986.Product
    {
    }

    public class Stock : A8.V986.Stock
    {
    }

    /// <summary>
    /// Exposes the A8 V986 SType class under the name Stype.
    /// </summary>
    public class Stype : A8.V986.SType
    {
    }
}
