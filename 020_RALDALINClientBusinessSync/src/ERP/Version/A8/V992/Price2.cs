/*
 * Declares the V992 Price2 class, which inherits V991.Price2 and adds no behaviour of its own.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class Price2 : V991.Price2
    {
        public Price2()
        {

        }
    }

}
