/*
 * Supplies the JYPFB SQL to the shared MiddleETL Config base: account sets are read from a central
 * table instead of the server's database list, and business units come from T_bm_kh.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JYPFB
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Both columns get the same value; id 5 gives 'jy_ty_e_5'. VARCHAR(11) is wide enough
            // for any int, including the minus sign of a negative one.
            var sql = @"
                       SELECT  'jy_ty_e_'+CAST(id AS VARCHAR(11)) AS ZT, 'jy_ty_e_'+CAST(id AS VARCHAR(11)) AS  ZTName FROM jy_ty_e_sys..dwmc";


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
           b.Bm as ErpBtypeID,
           b.Bm as ErpBtypeNo,
           b.mc as ErpBtypeName,
           b.address
           FROM T_bm_kh b (NOLOCK) 
        ";
            }
        }
    }
}
