/*
 * Gives the inherited Product2 logic the same price-type map as the sibling Product class, built
 * on first read and then cached.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    public class Product2 : Base.Product2
    {
        private Dictionary<int, string> _PriceType;
        protected override Dictionary<int, string> PriceType
        {
            get
            {
                // A Product is created just to read its PriceTypeTest; later reads return the
                // cached reference.
                if (_PriceType == null)
                {
                    _PriceType = new Product().PriceTypeTest;
                }
                return _PriceType;
            }
        }
    }
}
