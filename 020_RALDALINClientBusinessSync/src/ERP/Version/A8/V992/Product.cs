/*
 * Declares the V992 Product class, which inherits V991.Product and adds no behaviour of its own.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class Product : V991.Product
    {
        public Product()
        {

        }
    }

}
