/*
 * Supplies the raldalin_sys_data.. prefix as dbName for the inherited stock data access.
 */
using System.Data.Common;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinExtractStockDal : InterFace.RaldalinExtractStockDal
    {
        protected override string dbName => "raldalin_sys_data..";
    }
}
