/*
 * Checks that PushAgain maps an OMS bill type to its ERP bill type before looking up headers.
 * Orders and InOrders override GetErpBillIndex to record the ErpOrderType they are given and to
 * return no headers; nothing else is replaced. The database stays null because the override never
 * touches it. Each test expects PushAgain to throw WMSException after the lookup.
 */
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// Pushing outbound and inbound bills again looks their headers up in the ERP by the ERP bill
    /// type, to which the OMS type codes are mapped first.
    /// </summary>
    public class UpOutOrderTests
    {
        /// <summary>
        /// Stands in for the outbound bill source: it keeps the first order's ErpOrderType and
        /// finds no ERP headers.
        /// </summary>
        private class Orders : IUpOutOrder
        {
            /// <summary>
            /// Set only when GetErpBillIndex runs; it stays null if PushAgain throws before the
            /// lookup.
            /// </summary>
            public string LookedUpType;

            public override List<UploadOutStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders)
            {
                LookedUpType = raldalinUpOutOrders[0].ErpOrderType;
                return new List<UploadOutStock>();
            }
        }

        [Fact]
        public void AReservoirBillIsPushedAgainAsTheErpReservoirType()
        {
            var orders = new Orders();
            // The bill's type code is the OMS reservoir return type, by its enum name.
            var bill = new ParamUpIsUpdate { erpOrderId = "7", orderTypeCode = EnumUpOrderType.OMSTuiReservoir.ToString() };

            Assert.Throws<WMSException>(() => orders.PushAgain(null, 1, new List<ParamUpIsUpdate> { bill }, new RaldalinConfig()));
            // The lookup received the ERP reservoir type, so the mapping ran before
            // GetErpBillIndex was called.
            Assert.Equal(EnumUpOrderType.ErpReservoir.ToString(), orders.LookedUpType);
        }

        /// <summary>
        /// The inbound counterpart of Orders, recording the type of the first inbound order looked
        /// up.
        /// </summary>
        private class InOrders : IUpInOrder
        {
            public string LookedUpType;

            public override List<UploadInStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders)
            {
                LookedUpType = raldalinUpInOrders[0].ErpOrderType;
                return new List<UploadInStock>();
            }
        }

        [Fact]
        public void ARejectedProductionBillIsPushedAgainAsItsErpType()
        {
            var orders = new InOrders();
            // A rejected production bill is expected to be looked up under the production CK type.
            var bill = new ParamUpIsUpdate { erpOrderId = "7", orderTypeCode = EnumUpOrderType.Lllegal_Prodution_Rejected.ToString() };

            Assert.Throws<WMSException>(() => orders.PushAgain(null, 1, new List<ParamUpIsUpdate> { bill }, new RaldalinConfig()));
            Assert.Equal(EnumUpOrderType.Lllegal_Prodution_CK.ToString(), orders.LookedUpType);
        }
    }
}
