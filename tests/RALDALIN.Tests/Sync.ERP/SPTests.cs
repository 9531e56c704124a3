using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model;
using Xunit;
using SP = RALDALIN.Client.Business.Sync.ERP.Version.SP;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// SP sells a dish in flavours: ProductSPHelper turns the product's flavour rows into one SKU
    /// a flavour (number "product-flavour code", name "product[flavour]"), the first row of a
    /// flavour listed under several barcodes winning.
    /// </summary>
    public class SPTests
    {
        [Fact]
        public void FlavourRowsBecomeOneSkuAFlavour()
        {
            var t = new DataTable();
            foreach (var c in new[] { "kwrec", "kwusercode", "kwfullname", "ErpKwBarCode" }) t.Columns.Add(c);
            t.Rows.Add("1", "01", "Mint", "690001");
            t.Rows.Add("1", "01", "Mint", "690002");
            t.Rows.Add("2", "02", "Lemon", "690003");
            var product = new RaldalinProductRelations { ErpProductID = "9", ErpProductNo = "T100", ErpProductName = "Tea" };

            var helper = typeof(SP.V132.Price).Assembly.GetType(typeof(SP.V132.Price).Namespace + ".ProductSPHelper");

            var skus = (List<RaldalinProductRelationsDetail>)helper.GetMethod("GetSkuInfo").Invoke(null, new object[] { product, t.Select() });

            Assert.Equal(new[] { "T100-01", "T100-02" }, skus.Select(s => s.EcShopSkuNo));
            Assert.Equal(new[] { "Tea[Mint]", "Tea[Lemon]" }, skus.Select(s => s.EcShopSkuName));
            Assert.Equal(new[] { "690001", "690003" }, skus.Select(s => s.ErpKwBarCode));
            Assert.Equal("2", skus[1].attr[0].attrValId);
            var attrs = (List<RaldalinProductskuAttributes>)helper.GetMethod("GetSkuAttrs").Invoke(null, new object[] { t.Select() });
            Assert.Equal(2, attrs[0].vals.Count);
        }

        /// <summary>Unit matching off and a product with no unit rows: the line keeps its own quantity in the base unit.</summary>
        [Fact]
        public void ProductWithoutUnitRowsTakesTheBaseUnit()
        {
            var unit = new SP.V132.Order().GetPtypeUnit(null, new RaldalinConfig(), null, "9", new RALDALIN.Client.Model.APIResult.OrderDetailResult { qty = "3" });

            Assert.Equal("0", unit.unitId);
            Assert.Equal(3, unit.qty);
        }
    }
}
