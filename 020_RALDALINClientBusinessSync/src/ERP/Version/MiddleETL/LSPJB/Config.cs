/*
 * Overrides only the trading-unit query of the base configuration, reading units from the btype
 * table.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.LSPJB
{
    public class Config : Base.Config
    {
        #region 往来单位
        /// <summary>
        /// 往来单位
        /// </summary>
        protected override string _BtypeSql
        {
            get
            {
                // Only rows with Rec > 0 and soncount = 0 are returned; Rec is the ID, UserCode
                // the number, and the deleted flag is passed through as Deleted.
                return @"
                             SELECT 
                                0 ID,
                                0  EcShopStoreID,
                                ''  EcShopStoreNo,
                                ''  EcShopStoreName,
                                0  IsEcDelete,
                                b.Rec as ErpBtypeID,
                                b.UserCode as ErpBtypeNo,
                                b.FullName as ErpBtypeName,
                                b.Address AS address,       
                                deleted  Deleted							 
                                FROM btype b (NOLOCK)
                                where b.Rec > 0 and b.soncount = 0 
                    ";
            }
        } 
        #endregion 往来单位
    }
}
