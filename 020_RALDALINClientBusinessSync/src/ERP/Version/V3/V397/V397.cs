/*
 * Subclasses the A8 V97 sync types under the V3 V397 namespace and overrides only Config.
 * Config.GetAccounting lists the server's user databases from master and probes each one for a
 * V3ZTinfo table, returning one ZTModel for each database that answers. GetKtypeInfoListByParID
 * reads the non-deleted stock rows under one parent id through the caller's database object. The
 * other classes add no members, so they behave exactly like their A8 V97 bases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Data.SqlClient;
using System.Collections.Immutable;
using RALDALIN.SDK.SELDAZO;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V97;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V397
{
    public class Buy : A8.V97.Buy
    {
    }

    public class Config : A8.V97.Config
    {
        public override System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Connects to master because the listing reads master..sysdatabases; later probes
            // reach each database through three-part names on this same connection.
            global::RALDALIN.Client.Infrastructure.DataBase.IDataBase dataBase = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDataBase(global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string text = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            System.Data.DataTable dataTable = dataBase.GetDataTable(text);
            System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel> list = new System.Collections.Generic.List<global::RALDALIN.Client.Model.ZTModel>();
            global::RALDALIN.Client.Model.ZTModel zTModel;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                stringBuilder.Clear();
                // Selects only when that database holds a V3ZTinfo object. The name is bracketed
                // with "]" doubled, so a database named a]b is written [a]]b].
                stringBuilder.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V3ZTinfo' )", dataTable.Rows[i]["name"].ToString().Replace("]", "]]"));
                // Also returns the name as the literal column ztdb, with single quotes doubled, so
                // x'y becomes 'x''y'.
                stringBuilder.AppendFormat(" select ZTCode,ZTName,'{0}' as ztdb from [{1}]..V3ZTinfo", dataTable.Rows[i]["name"].ToString().Replace("'", "''"), dataTable.Rows[i]["name"].ToString().Replace("]", "]]"));
                stringBuilder.AppendLine("");
                System.Data.DataRow dataRow;
                try
                {
                    dataRow = dataBase.GetDataRow(stringBuilder.ToString());
                }
                catch (System.Exception)
                {
                    continue;
                }
                if (dataRow != null)
                {
                    zTModel = new global::RALDALIN.Client.Model.ZTModel();
                    // ZT takes the database name rather than ZTCode; a NULL ZTName becomes an
                    // empty string through DBNull's ToString.
                    zTModel.ZT = dataRow["ztdb"].ToString();
                    zTModel.ZTName = dataRow["ZTName"].ToString();
                    list.Add(zTModel);
                }
            }
            return list;
        }
        public override System.Collections.Generic.List<global::RALDALIN.Client.Model.KtypeInfo> GetKtypeInfoListByParID(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string parid)
        {
            // Binds @parid on db before either query text is chosen, so both branches use the same
            // parameter.
            db.AddInParam("parid", parid);
            string text = "";
            // For "00000" the query adds parid!='root'; any other value uses only the parent
            // filter.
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

    public class Order : A8.V97.Order
    {
    }

    public class OrderM2 : A8.V97.OrderM2
    {
    }

    public class Price : A8.V97.Price
    {
    }

    public class Product : A8.V97.Product
    {
    }

    public class Stock : A8.V97.Stock
    {
    }
}
