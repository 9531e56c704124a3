/*
 * Declares the V992 Stock class, which inherits V991.Stock and only chains to its constructor.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class Stock : V991.Stock
    {
        public Stock():base()
        {
        }

    }
}
