/*
 * Supplies SAPBO settings to the shared MiddleETL Config base: account sets come from the
 * CompanyDBs table and business units from OCRD.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.SAPBO
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // The brackets are needed because the database name contains a dot. Unlike the other
            // account-set queries here, ZT holds Name while ZTName holds CompanyName.
            var sql = @" SELECT Name ZT,CompanyName ZTName FROM  [SLDModel.SLDData]..CompanyDBs";


            return DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30)).GetEntityList<ZTModel>(sql);
        }

        protected override string _BtypeSql
        {
            get
            {
                return @"
		 SELECT 
           0 ID,
           0  EcShopStoreID,
           ''  EcShopStoreNo,
           ''  EcShopStoreName,
           0  IsEcDelete,
           b.CardCode as ErpBtypeID,
           b.CardCode as ErpBtypeNo,
           b.CardName as ErpBtypeName,
           b.address
           FROM dbo.OCRD b (NOLOCK) 
        ";
            }
        }
    }
}
