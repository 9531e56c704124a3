using System.Web;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using Xunit;
using P = RALDALIN.Client.UI.UI;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// Products, stock and prices: the handlers' actions that keep the shop's choices and relations
    /// in its SQLite sync database.
    /// </summary>
    public class ProductHandlerTests
    {
        /// <summary>
        /// The ?. gives null when the shop has no row for the key.
        /// </summary>
        private static string Ext(IDataBase db, int shopId, string key) => new RaldalinDal().GetRaldalinExtConfig(db, shopId, key)?.KeyValue;

        /// <summary>
        /// Each handler gets its own shop, so their SQLite databases never share rows.
        /// </summary>
        public static TheoryData<IHttpHandler, int> ProductHandlers => new TheoryData<IHttpHandler, int>
        {
            { new P.Products.ajax(), 93411 }, { new P.Products.MultiAjax(), 93412 },
        };

        [Theory]
        [MemberData(nameof(ProductHandlers))]
        public void TriggerUpdateProduct_marks_that_products_relation_for_the_next_update(IHttpHandler handler, int shopId)
        {
            var db = UiSite.ConfiguredShop(shopId);
            // P2 is left untouched to show the mark reaches only the named product.
            db.ExecSQL($"insert into RaldalinProductRelations(ErpProductID, ErpProductNo, shopID) values('P1', 'N1', {shopId}), ('P2', 'N2', {shopId})");

            Assert.Equal("{\"result\":1}", UiSite.Run(handler, "/UI/Products/ajax.ashx", "mth=TriggerUpdateProduct&ErpProductID=P1", shopId));

            // ProductUpdateTime '-1' is the mark; group_concat over it must yield P1 alone.
            Assert.Equal("P1", db.GetString($"select group_concat(ErpProductID) from RaldalinProductRelations where shopID={shopId} and ProductUpdateTime='-1'"));
        }

        [Theory]
        [InlineData(93413, "ExcludeStockQtyKIds")]   // Stock/Ajax
        [InlineData(93414, "AssociatedDepots")]      // Stock/MultiAjax
        public void AddExcludeStockQty_adds_the_store_to_the_shops_list_once(int shopId, string key)
        {
            var db = UiSite.ConfiguredShop(shopId);
            // A fresh handler for every request, as each page request would get.
            IHttpHandler Handler() => key == "AssociatedDepots" ? (IHttpHandler)new P.Stock.MultiAjax() : new P.Stock.Ajax();
            // Store 3 is added twice; the list must keep it once, in first-seen order.
            foreach (var kid in new[] { "3", "5", "3" })
                Assert.StartsWith("{\"code\":0,", UiSite.Run(Handler(), "/UI/Stock/Ajax.ashx", "mth=AddExcludeStockQty&kid=" + kid, shopId));
            Assert.Equal("3,5", Ext(db, shopId, key));
        }

        [Fact]
        public void SpecAjax_keeps_the_spec_analysis_type_falling_back_to_three_levels()
        {
            var db = UiSite.ConfiguredShop(93415);
            // An unknown type is stored as Level_3.
            UiSite.Run(new P.Products.SpecAjax(), "/UI/Products/SpecAjax.ashx", "mth=SetproductSpecAutoAnlysisType&AnlysisType=nonsense", 93415);
            Assert.Equal("Level_3", Ext(db, 93415, "productSpecAutoAnlysisType"));
        }

        [Fact]
        public void Price_relation_is_stored_for_the_shop()
        {
            var db = UiSite.ConfiguredShop(93416);
            Assert.Equal("{\"isSuccess\":true}", UiSite.Run(new P.Price.Ajax(), "/UI/Price/Ajax.ashx",
                "mth=SetPriceRelations&ErpPriceID=2&ErpPriceCode=p2&ErpPriceOldName=retail&ErpPriceNewName=retail&EcshopPriceID=9&EcshopPriceName=shop", 93416));
            Assert.Equal(9, db.GetInt32("select EcshopPriceID from RaldalinPriceRelations where shopID=93416 and ErpPriceID=2"));
        }

        [Fact]
        public void Price_trace_reupload_is_refused_when_the_months_resets_are_used()
        {
            var db = UiSite.ConfiguredShop(93418);
            // The month's reset count is 0, stamped with the current yyyy-MM so it counts as this
            // month's.
            db.ExecSQL($"insert into RaldalinExtConfig(KEYWORD, KEYVALUE, KEYDESC, SHOPID) values('ReSetPriceTraceTimes', '0', '{System.DateTime.Now:yyyy-MM}', 93418)");
            Assert.StartsWith("{\"isSuccess\":0,", UiSite.Run(new P.Price.Ajax(), "/UI/Price/Ajax.ashx", "mth=ReDoPriceTrace", 93418));
            // A refused request must leave the count as it was.
            Assert.Equal("0", Ext(db, 93418, "ReSetPriceTraceTimes"));
        }

        [Fact]
        public void ProductShare_lists_the_chosen_products_of_the_asked_kind()
        {
            var db = UiSite.ConfiguredShop(93417);
            // Only P1 is both included in reverse and matches "tea"; P2 fails the first test, P3
            // the second.
            db.ExecSQL("insert into RaldalinExtractProductSelect(ErpProductId, ErpProductNo, ErpProductName, IsIncludeReverse, ShopId) values('P1', 'n1', 'green tea', '1', 93417), ('P2', 'n2', 'black tea', '0', 93417), ('P3', 'n3', 'coffee', '1', 93417)");

            var json = UiSite.Run(new P.ProductShare.Ajax(), "/UI/ProductShare/Ajax.ashx", "mth=GetRaldalinExtactSelectProductListChecked&IsIncludeReverse=1&KeyWrod=tea", 93417);

            Assert.StartsWith("{\"rowCount\":1,", json);
            Assert.Contains("\"PtypeID\":\"P1\"", json);
        }
    }
}
