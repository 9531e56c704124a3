/*
 * Overrides three configuration lookups from the A8 V993 base. GetAccounting connects to master
 * with the given credentials, probes every user database and keeps those holding a V3ZTinfo table,
 * returning each as a ZTModel. GetKtypeInfoListByParID returns the non-deleted stock rows under
 * one parent, and GetCustomFieldData returns the visible custom and display columns configured for
 * a bill type as label and field-name pairs.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3993
{
    public class Config : ERP.Version.A8.V993.Config
    {
        /// <summary>
        /// 账套信息
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            string connStr = DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30);

            IDataBase db = DataBaseHelper.GetDataBase(connStr);

            // System databases and the listed sample databases are skipped before any per-database
            // probe.
            string sql = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";

            DataTable dt = db.GetDataTable(sql);

            List<ZTModel> list = new List<ZTModel>();

            ZTModel model;
            // One builder is reused and cleared on each pass to assemble that database's probe
            // batch.
            StringBuilder sb = new StringBuilder();
            for (int i = 0, count = dt.Rows.Count; i < count; i++)
            {
                sb.Clear();
                string dbName = dt.Rows[i]["name"].ToString();
                // Names are escaped by doubling ] for the bracketed identifier and doubling ' for
                // the string literal; e.g. a database named a]b is addressed as [a]]b].
                sb.AppendFormat("if exists(select * from  [{0}]..sysobjects where name ='V3ZTinfo' )", dbName.Replace("]", "]]"));
                sb.AppendFormat(" select ZTCode,ZTName,'{1}' as ztdb from [{0}]..V3ZTinfo", dbName.Replace("]", "]]"), dbName.Replace("'", "''"));
                sb.AppendLine("");
                DataRow row;
                try
                {
                    // Any exception from one database's probe is swallowed and the loop moves on
                    // to the next database.
                    row = db.GetDataRow(sb.ToString());
                }
                catch (System.Exception)
                {
                    continue;
                }
                // When no row comes back the database is left out; an empty ZTName falls back to
                // the database name.
                if (row != null)
                {
                    model = new ZTModel();
                    model.ZT = row["ztdb"].ToString();
                    model.ZTName = row["ZTName"].ToString();
                    if (string.IsNullOrEmpty(model.ZTName)) model.ZTName = model.ZT;
                    list.Add(model);
                }
            }
            return list;
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // The parent id is bound once before either branch; both queries return only
            // non-deleted stock rows whose parid equals it, and for 00000 the SQL also carries
            // parid!='root'.
            db.AddInParam("parid", parid);
            string sql = string.Empty;
            if (parid != "00000")
            {
                sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid ";
            }
            else
            {
                sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid  and parid!='root'";
            }
            return db.GetEntityList<KtypeInfo>(sql);
        }

        public override List<CustomFieldData> GetCustomFieldData(IDataBase db, string billType)
        {
            List<CustomFieldData> list = new List<CustomFieldData>();
            db.AddInParam("billtype", billType);

            // The first half lists visible custom columns for the bill type; the second lists
            // visible display columns, and when billtype is 305, display columns whose BaseInfo is
            // one of the listed kinds are kept out of join c.
            var sql = @" SELECT 0 AS isdisplay,a.id AS CustomColumnId,0 AS CustomDisColumnId,ISNULL(b.Label,a.Comment) AS Label,a.Comment AS sysdiyname,ISNULL(b.IsVisible,0)AS IsVisible,ISNULL(b.IsRequired,0) AS  IsRequired,'' AS baseinfocolumn,a.ColumnName  FROM Custom_Column a  LEFT JOIN Custom_Column_BillIndex b ON b.CustomColumnId=a.id   AND  b.BillType=@billtype  where ISNULL(b.IsVisible,0)=1 UNION ALL SELECT  1 AS isdisplay,a.id AS CustomColumnId, b.CustomDisColumnId AS CustomDisColumnId,ISNULL(b.Label,a.Comment) AS Label,a.Comment AS sysdiyname, ISNULL(b.IsVisible,0) AS IsVisible,0 AS  IsRequired,c.Comment AS baseinfocolumn,a.OrderName ColumnName FROM Custom_DisplayColumnOrder a LEFT JOIN Custom_DisplayColumn_BillIndex b ON a.id=b.orderid AND  b.BillType=@billtype LEFT JOIN (SELECT * FROM  Custom_DisplayColumn  WHERE (@billtype<>305  OR  BaseInfo NOT IN('employee','stype','btype','Stock','dbtype')) ) c  ON b.CustomDisColumnId=c.id where ISNULL(b.IsVisible,0)=1";
            DataTable dt = db.GetDataTable(sql);
            // No table or no rows gives an empty list rather than null.
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }
            var rows = dt.Select();
            foreach (DataRow row in rows)
            {
                if (row != null)
                {
                    // Each row becomes its label plus its column name suffixed with _head, e.g.
                    // ColumnName Memo yields DataField Memo_head.
                    var model = new CustomFieldData
                    {
                         Label = row["Label"].ToString(),
                         DataField = row["ColumnName"].ToString() + "_head",
                    };
                    list.Add(model);
                }
            }
            return list;
        }
    }
}
