/*
 * V130 product handling, taking all its behaviour unchanged from V129.Product.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public class Product : V129.Product
    {
        public Product()
            : base()
        {

        }
    }
}
