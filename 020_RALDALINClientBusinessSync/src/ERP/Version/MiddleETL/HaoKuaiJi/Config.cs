/*
 * Supplies the HaoKuaiJi version of the base Config with two things. The first is a query that
 * lists the databases on a SQL Server instance as selectable account sets. The second is the SQL
 * text for partner (client) records, which the base class reads through the _BtypeSql property.
 * GetAccounting connects with the given server credentials and turns each row into a ZTModel. The
 * partner query fills the store-related columns with constants, so only the ERP-side fields carry
 * data.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HaoKuaiJi
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        /// <summary>
        /// 查询会计账套
        /// </summary>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // The three-argument connection string is used here, with no database named; the query
            // below names master.. explicitly, so its rows come from the server catalogue
            // whichever database is current.
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw));

            // Each remaining database becomes one account set, and its name serves as both code
            // and display name; the system and sample databases listed are left out.
            var sql = @" SELECT name AS ZT,name AS ZTName
                            FROM master..sysdatabases  where name not in ('master','model','msdb','tempdb','Northwind','pubs')";
            return db.GetDataTable(sql).ToEntitiyList<ZTModel>();
        }

        /// <summary>
        /// Only clients with USEDFLAG = 1 are returned, and clientid fills both ErpBtypeID and
        /// ErpBtypeNo. The LEFT JOIN keeps clients that have no area row, and ISNULL turns their
        /// address into an empty string.
        /// </summary>
        protected override string _BtypeSql
        {
            get
            {
                return @"
                        select  0                     as ID,
                                0                     as EcShopStoreID,
                                ''                    as EcShopStoreNo,
                                ''                    as EcShopStoreName,
                                0                     as IsEcDelete,
                                b.clientid            as ErpBtypeID,
                                b.clientid            as ErpBtypeNo,
                                b.Clientqc            AS ErpBtypeName,
                                ''                    as CreateTime,
                                ''                    as ErpCreateTime,
                                ''                    as ErpUpdateTime,
                                ISNULL(c.areaname, '') as address
                        from dbo.client b with (NOLOCK)
                        LEFT JOIN dbo.area c WITH(NOLOCK) ON b.areaid=c.areaid
                        where b.USEDFLAG = 1
                    ";
            }
        }
    }
}
