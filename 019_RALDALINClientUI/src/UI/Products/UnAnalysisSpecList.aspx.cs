/*
 * Sets isCfg for the markup by reading the price-type dictionary from the shop's product sync
 * object. isCfg is true only when that dictionary contains both the configured PriceType and the
 * configured MktPriceType. If either key is absent it stays false.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.UI.UI.master;
using RALDALIN.Client.UI.Utils;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.Products
{
    /// <summary>
    /// 工厂品牌款名称自动辨识功能
    /// </summary>
    public class UnAnalysisSpecList : BasePage
    {
        protected bool isCfg = false;

        protected void Page_Load(object sender, EventArgs e)
        {
            //是否配置了商品的软硬价格
            var p_dic = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString()).GetPriceTypeTest();
            isCfg= p_dic.ContainsKey(raldalinConfig.PriceType) && p_dic.ContainsKey(raldalinConfig.MktPriceType);
        }
    }
}
