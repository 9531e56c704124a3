using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    /// <summary>
    /// GM products: the shared IProduct logic with GM's price-type columns.
    /// </summary>
    public class Product : IProduct
    {
        private Dictionary<int, string> _priceTypeTest;

        /// <summary>
        /// Price type to price column, the same columns the GM price sync reads (Price.PriceTypeFiledName).
        /// </summary>
        public Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                    _priceTypeTest = new Price().PriceTypeFiledName;
                return _priceTypeTest;
            }
        }

        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }
    }
}
