using Xunit;
using P = RALDALIN.Client.UI.UI;

namespace RALDALIN.Tests.UI
{
    /// <summary>Customers and suppliers: relations the user sets by hand are kept in the sync database.</summary>
    public class CustomerHandlerTests
    {
        [Fact]
        public void SetSupplierRelations_replaces_the_suppliers_earlier_relation()
        {
            var db = UiSite.ConfiguredShop(93431);
            foreach (var ec in new[] { "S1", "S2" })
                Assert.Equal("{\"flag\":true}", UiSite.Run(new P.User.ajax(), "/UI/User/ajax.ashx",
                    "mth=SetSupplierRelations&ErpBtypeID=B7&ErpBtypeNo=b7&ErpBtypeName=acme&EcShopSupplierID=" + ec, 93431));
            Assert.Equal("S2", db.GetString("select group_concat(EcShopSupplierID) from RaldalinSupplierRelations where shopID=93431"));
        }
    }
}
