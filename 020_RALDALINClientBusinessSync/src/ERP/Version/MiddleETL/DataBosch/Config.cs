/*
 * Overrides two Base.Config members for one ERP source. GetAccounting offers no databases, and
 * _BtypeSql reads the Btype rows from BEIM_TRADEUNIT that are not marked stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.DataBosch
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
           // Returns a new empty list without connecting to the server, so no account appears
           // whatever server or credentials are given.
           return new List<ZTModel>();
        }
        protected override string _BtypeSql
        {
            get
            {
                // IDX becomes ErpBtypeID, UNITCODE the number and UNITNAME the name, and rows with
                // STOPUSE other than 0 are excluded. ISNULL turns a missing ADRRESS into an empty
                // string, and the three time columns are always empty strings.
                return @"
                        select 0                        ID,
                               0                        EcShopStoreID,
                               ''                       EcShopStoreNo,
                               ''                       EcShopStoreName,
                               0                        IsEcDelete,
                               b.IDX                    ErpBtypeID,
                               b.UNITCODE            as ErpBtypeNo,
                               b.UNITNAME            as ErpBtypeName,
                               ''                       CreateTime,
                               ''                       ErpCreateTime,
                               ''                       ErpUpdateTime,
                               ISNULL(b.ADRRESS, '') AS address
                        from BEIM_TRADEUNIT b with (NOLOCK)
                        where b.STOPUSE = 0
                    ";
            }
        }
    }
}
