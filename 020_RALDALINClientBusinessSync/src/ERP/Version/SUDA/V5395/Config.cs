/*
 * Configures the SUDA 5395 version on the MiddleETL base rather than the SUDA base. GetAccounting
 * follows the same master-database lookup as the other SUDA configs but reads the account-set name
 * from the ACCSET name column. _BtypeSql supplies the customer query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.V5395
{
    /// <summary>
    /// 5395 配置
    /// </summary>
    public class Config : Version.MiddleETL.Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            //1.获取帐套信息
            var db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));

            var sql = @"SELECT  name
                    FROM master..sysdatabases
                    WHERE name NOT IN ('master', 'model', 'msdb', 'tempdb')";
            var table = db.GetDataTable(sql);
            if (table == null || table.Rows.Count <= 0) return new List<ZTModel>();
            var tdefaultStr = "sdaccset";
            var tgystr = "";
            foreach (DataRow row in table.Rows)
            {
                var search = row["name"].ToString();
                // The first database whose lower-cased name contains sdaccset is used, and its
                // text before the first underscore becomes the ZT prefix.
                if (search.ToLower().Contains(tdefaultStr))
                {
                    tdefaultStr = search;
                    tgystr = tdefaultStr.Split('_')[0];
                    break;
                }
            }

            // This version reads [name] rather than ACCSETNAME, so prefix ABC and name 01 give ZT
            // ABC_01.
            var sql2 = @"SELECT [name],[CORPNAME] FROM [" + tdefaultStr + "].[dbo].[ACCSET]";
            var dt = db.GetDataTable(sql2);
            var ztList = new List<ZTModel>();
            for (int i = 0, j = dt.Rows.Count; i < j; i++)
            {
                var zt = new ZTModel()
                {
                    ZT = string.Format("{0}_{1}", tgystr, dt.Rows[i]["name"]),
                    ZTName = dt.Rows[i]["CORPNAME"].ToString()
                };
                ztList.Add(zt);
            }
            return ztList;
        }

        /// <summary>
        /// 组装客户Sql 以供使用
        /// </summary>
        protected override string _BtypeSql
        {
            get
            {
                // Customers come from crm_trader with the ERP id, code and full name, shipto as
                // the address and closed as Deleted. The ID and EcShopStore columns are constant
                // zeros or empty strings.
                return @"
		 SELECT 
           0 ID,
           0  EcShopStoreID,
           ''  EcShopStoreNo,
           ''  EcShopStoreName,
           0  IsEcDelete,
           b.id as ErpBtypeID,
           b.code as ErpBtypeNo,
           b.fullname as ErpBtypeName,
           b.shipto  address,
		   closed  Deleted
           FROM crm_trader b (NOLOCK) 
        ";
            }
        }
    }
}
