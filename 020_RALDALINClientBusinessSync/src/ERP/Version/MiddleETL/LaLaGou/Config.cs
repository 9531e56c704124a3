/*
 * Supplies the LaLaGou business-unit query to the shared MiddleETL Config base; the account-set
 * lookup is left to the base class.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.LaLaGou
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        protected override string _BtypeSql
        {
            get
            {
                // kh_code<>'' drops customers with an empty code. Because comparing NULL yields
                // unknown, it also drops those with a NULL code. The query adds a constant Deleted
                // column of 0.
                return @"
                             SELECT 
                              0 ID,
                              0  EcShopStoreID,
                              ''  EcShopStoreNo,
                              ''  EcShopStoreName,
                              0  IsEcDelete,
                              b.kh_code as ErpBtypeID,
                              b.kh_code as ErpBtypeNo,
                              b.kh_desc as ErpBtypeName,
                              b.lxdz AS address,       
                              0  Deleted											 
                           FROM base_khb b (NOLOCK)
                           where b.kh_code<>''
                    ";
            }
        }
    }
}
