using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Business.Sync.Order.Function.OrderDownload;
using RALDALIN.Client.Business.Sync.Product.Function.ProductAttribute;
using RALDALIN.Client.Business.Sync.Supplier;
using RALDALIN.Client.Business.Sync.Common;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Order;
using RALDALIN.Client.Model.ErpOrder;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    /// <summary>
    /// Reuses HH.V133.Buy unchanged; none of the imported namespaces are used here.
    /// </summary>
    public class Buy : HH.V133.Buy
    {
        public Buy() { }
    }
}
