/*
 * Price handling for the V130 layout, which inherits all behaviour from V129.Price and adds
 * nothing of its own.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public class Price : V129.Price
    {
        public Price()
            : base()
        {

        }
    }
}
