/*
 * Subclasses the A8 V989 sync types under the V3 V3989 namespace and overrides only Config.
 * GetAccounting reads the database list from master, runs a guarded V3ZTinfo select in each user
 * database, and returns one ZTModel for every database that yields a row, naming it after the
 * database when ZTName is blank. GetKtypeInfoListByParID returns the non-deleted stock rows under
 * one parent id. Customer, Order, WLZ and the remaining classes are empty subclasses of the A8
 * V989 types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Collections.Immutable;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V989;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3989
{
    public class ABill : A8.V989.ABill
    {
    }

    public class AType : A8.V989.AType
    {
    }

    public class Customer : A8.V989.Customer
    {
    }

    public class Customer2 : A8.V989.Customer2
    {
    }

    public class OrderM2 : A8.V989.OrderM2
    {
    }

    public class Price3 : A8.V989.Price3
    {
    }

    public class Product2 : A8.V989.Product2
    {
    }

    /// <summary>
    /// Exposes the A8 V989 SType class under the name Stype.
    /// </summary>
    public class Stype : A8.V989.SType
    {
    }

    public class Buy : A8.V989.Buy
    {
    }

    public class Config : A8.V989.Config
    {
        public override System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Connects to master, which holds sysdatabases; each database is then reached by a
            // three-part name on this connection.
            global::RALDALIN.Client.Infrastructure.DataBase.IDataBase dataBase = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDataBase(global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // The listing skips master, model, msdb, tempdb, northwind and pubs.
            string text = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            System.Data.DataTable dataTable = dataBase.GetDataTable(text);
            System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel> list = new System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel>();
            global::RALDALIN.Client.Model.ZTModel zTModel;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                stringBuilder.Clear();
                // The select runs only where V3ZTinfo exists. Doubling "]" turns a]b into [a]]b].
                stringBuilder.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V3ZTinfo' )", dataTable.Rows[i]["name"].ToString().Replace("]", "]]"));
                // The name comes back as ztdb, with quotes doubled, so x'y is written 'x''y'.
                stringBuilder.AppendFormat(" select ZTCode,ZTName,'{0}' as ztdb from [{1}]..V3ZTinfo", dataTable.Rows[i]["name"].ToString().Replace("'", "''"), dataTable.Rows[i]["name"].ToString().Replace("]", "]]"));
                stringBuilder.AppendLine("");
                System.Data.DataRow dataRow;
                try
                {
                    dataRow = dataBase.GetDataRow(stringBuilder.ToString());
                }
                catch (System.Exception)
                {
                    // A failing probe leaves that database out and does not abort the listing.
                    continue;
                }
                if (dataRow != null)
                {
                    zTModel = new global::RALDALIN.Client.Model.ZTModel();
                    // The database name, taken from ztdb, becomes ZT.
                    zTModel.ZT = dataRow["ztdb"].ToString();
                    zTModel.ZTName = dataRow["ZTName"].ToString();
                    // A NULL ZTName arrives as an empty string, so a database Acct1 with no ZTName
                    // is listed as Acct1.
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
            // Registers @parid on the caller's db before the query is chosen.
            db.AddInParam("parid", parid);
            string text = "";
            // For "00000" the query adds parid!='root'; every other value uses only the parent
            // match.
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

    public class Order : A8.V989.Order
    {
    }

    public class Price : A8.V989.Price
    {
    }

    public class Product : A8.V989.Product
    {
    }

    public class Stock : A8.V989.Stock
    {
    }

    public class WLZ : A8.V989.WLZ
    {
    }
}
