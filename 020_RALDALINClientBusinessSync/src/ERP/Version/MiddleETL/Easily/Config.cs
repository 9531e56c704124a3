/*
 * Adapts the base configuration to the Easily ERP database layout. Accounting databases are listed
 * by name from master..sysdatabases. Customers come from TB_CUSTOMER, with columns renamed to the
 * aliases the base class filters and pages on.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Easily
{
    public class Config : Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Databases are excluded by name rather than by ID. Besides the system and sample
            // databases, this also removes raldalin_sys_data, the sync database itself.
            string sql = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data')";
            return DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master")).GetEntityList<ZTModel>(sql);
        }

        protected override string _BtypeSql
        {
            get
            {
                // FC_NO becomes ErpBtypeID and FC_ID becomes ErpBtypeNo, so an ErpNo filter
                // matches FC_ID. Style 121 cut to VARCHAR(19) gives "yyyy-mm-dd hh:mi:ss" with the
                // milliseconds dropped.
                return @"
                     SELECT 
                         0 ID,
                         0  EcShopStoreID,
                         ''  EcShopStoreNo,
                         ''  EcShopStoreName,
                         0  IsEcDelete,
                         b.FC_NO as ErpBtypeID,
                         b.FC_ID as ErpBtypeNo,
                         b.FC_name as ErpBtypeName,
						 CONVERT(  VARCHAR(19),B.FC_CREATE_TIME ,121) CreateTime,
						CONVERT(  VARCHAR(19),B.FC_CREATE_TIME ,121) ErpCreateTime, 
						CONVERT(  VARCHAR(19),B.FC_UPDATE_TIME ,121) ErpUpdateTime, 
                        ISNULL(FC_ADDRESS,'') AS address
                        FROM TB_CUSTOMER  b (NOLOCK) 
                    ";
            }
        }
    }
}
