/*
 * Overrides two Base.Config members for one ERP source: GetAccounting lists the databases on a SQL
 * Server that can be chosen as accounts, and _BtypeSql reads branch rows from bd_branch_info as
 * Btype records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HBGYLGLYXGS
{
    /// <summary>
    /// ERP配置对接
    /// </summary>
    public class Config: Base.Config
    {
        /// <summary>
        /// 获取ERP账套
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Opens a connection to the master database on the given server with the given user
            // and password.
            var _dataBase = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // Reads sys.databases and excludes only the four system databases, so every other
            // database on the server is offered.
            string _query = @"SELECT name AS ZT,name AS ZTName
                           FROM sys.databases where name not in ('master','model','msdb','tempdb')";

            // Loads the rows into a DataTable first, then maps each ZT/ZTName pair onto a ZTModel.
            return _dataBase.GetDataTable(_query).ToEntitiyList<ZTModel>();
        }
        protected override string _BtypeSql
        {
            get
            {
                // id is ErpBtypeID, branch_no the number and branch_name the name, and ISNULL
                // turns a missing address into an empty string. Rows whose branch_no is empty are
                // excluded, and so are rows where it is NULL, because NULL != '' is not true.
                return @"
                            select 0                     as ID,
                                   0                     as EcShopStoreID,
                                   ''                    as EcShopStoreNo,
                                   ''                    as EcShopStoreName,
                                   0                     as IsEcDelete,
                                   b.id                  as ErpBtypeID,
                                   b.branch_no           as ErpBtypeNo,
                                   b.branch_name         as ErpBtypeName,
                                   ''                    as CreateTime,
                                   ''                    as ErpCreateTime,
                                   ''                    as ErpUpdateTime,
                                   ISNULL(b.address, '') as address
                            from dbo.bd_branch_info b with (NOLOCK)
                            where b.branch_no != ''
                    ";
            }
        }
    }
}
