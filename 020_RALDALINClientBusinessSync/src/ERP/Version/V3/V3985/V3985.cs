/*
 * Subclasses the A8 V985 sync types under the V3 V3985 namespace and overrides only Config.
 * GetAccounting walks the server's user databases from master and keeps each one whose guarded
 * V3ZTinfo select returns a row, mapping that row to a ZTModel. GetKtypeInfoListByParID returns
 * the non-deleted stock rows under a given parent id through the caller's database object. ABill,
 * AType, Customer, Stype and the other classes are empty subclasses, so all of their logic comes
 * from the A8 V985 bases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Collections.Immutable;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V985;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3985
{
    public class ABill : A8.V985.ABill
    {
    }

    public class AType : A8.V985.AType
    {
    }

    public class Buy : A8.V985.Buy
    {
    }

    public class Config : A8.V985.Config
    {
        public override System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Starts from master because that database lists the others; later queries address
            // each database by name on this connection.
            global::RALDALIN.Client.Infrastructure.DataBase.IDataBase dataBase = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDataBase(global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string text = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            System.Data.DataTable dataTable = dataBase.GetDataTable(text);
            System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel> list = new System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel>();
            global::RALDALIN.Client.Model.ZTModel zTModel;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            // Each pass clears the shared builder and runs a single probe, so the probes for
            // separate databases never mix.
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                stringBuilder.Clear();
                // The select is skipped when the database lacks a V3ZTinfo object. Doubling "]"
                // turns a]b into [a]]b].
                stringBuilder.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V3ZTinfo' )", dataTable.Rows[i]["name"].ToString().Replace("]", "]]"));
                // The database name is returned as the ztdb literal, with single quotes doubled.
                stringBuilder.AppendFormat(" select ZTCode,ZTName,'{0}' as ztdb from [{1}]..V3ZTinfo", dataTable.Rows[i]["name"].ToString().Replace("'", "''"), dataTable.Rows[i]["name"].ToString().Replace("]", "]]"));
                stringBuilder.AppendLine("");
                System.Data.DataRow dataRow;
                try
                {
                    dataRow = dataBase.GetDataRow(stringBuilder.ToString());
                }
                catch (System.Exception)
                {
                    // A probe that throws costs only its own database and does not stop the loop.
                    continue;
                }
                if (dataRow != null)
                {
                    zTModel = new global::RALDALIN.Client.Model.ZTModel();
                    // The database name goes into ZT; ZTCode is selected but not read.
                    zTModel.ZT = dataRow["ztdb"].ToString();
                    // If ZTName is NULL it is stored as an empty string.
                    zTModel.ZTName = dataRow["ZTName"].ToString();
                    list.Add(zTModel);
                }
            }
            return list;
        }
        public override System.Collections.Generic.List<global::RALDALIN.Client.Model.KtypeInfo> GetKtypeInfoListByParID(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string parid)
        {
            // Binds @parid first; the query text chosen afterwards references it.
            db.AddInParam("parid", parid);
            string text = "";
            // The value "00000" gets an extra parid!='root' filter.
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

    public class Customer : A8.V985.Customer
    {
    }

    public class Customer2 : A8.V985.Customer2
    {
    }

    public class Order : A8.V985.Order
    {
    }

    public class OrderM2 : A8.V985.OrderM2
    {
    }

    public class Price3 : A8.V985.Price3
    {
    }

    public class Price : A8.V985.Price
    {
    }

    public class Product2 : A8.V985.Product2
    {
    }

    public class Product : A8.V985.Product
    {
    }

    public class Stock : A8.V985.Stock
    {
    }

    /// <summary>
    /// Exposes the A8 V985 SType class under the name Stype.
    /// </summary>
    public class Stype : A8.V985.SType
    {
    }
}
