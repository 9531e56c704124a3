/*
 * Shows a shop's sync options as checkboxes. The hosting page assigns raldalinConfig, authority
 * and IsUpgrade during its own load, and this control's Page_Load runs afterwards and copies each
 * flag into its checkbox. Boolean flags map directly. The numeric product and customer flags count
 * as on when above zero, and the numeric extCfg flags count as on only when equal to 1. The
 * control only reads the config and never writes it back.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.UI.UI.shop.AlneRix
{
    public partial class syncitem : System.Web.UI.UserControl
    {
        /// <summary>
        /// Defaults to true; the settings pages overwrite it with raldalinConfig.IsUpgrade before
        /// the control binds.
        /// </summary>
        public bool IsUpgrade = true;
        /// <summary>
        /// Assigned by the hosting page from the parsed authority JSON; bindData does not read it.
        /// </summary>
        public Authority authority;
        public RaldalinConfig raldalinConfig;
        protected void Page_Load(object sender, EventArgs e)
        {
            bindData();
        }
        /// <summary>
        /// Binds each checkbox to its config flag; raldalinConfig must be set by the hosting page
        /// before this runs or it throws.
        /// </summary>
        protected void bindData()
        {
            // Each flag before the extCfg block sets Checked in both directions, so any state the
            // checkbox got from markup or view state is overwritten.
            if (raldalinConfig.isSyncOrder)
            {
                //订单
                isSyncOrder.Checked = true;
            }
            else
            {
                isSyncOrder.Checked = false;
            }
            //商品
            if (raldalinConfig.isSyncProduct > 0)
            {
                // isSyncProduct is numeric: any value above 0 checks the box, so 1 and 2 both give
                // true, while 0 or a negative value clears it.
                isSyncProduct.Checked = true;
            }
            else
            {
                isSyncProduct.Checked = false;
            }
            if (raldalinConfig.isSyncUpdateProduct)
            {
                isSyncUpdateProduct.Checked = true;
            }
            else
            {
                isSyncUpdateProduct.Checked = false;
            }
            if (raldalinConfig.isSyncDeleteProduct)
            {
                isSyncDeleteProduct.Checked = true;
            }
            else
            {
                isSyncDeleteProduct.Checked = false;
            }
            if (raldalinConfig.isSyncStorage)
            {
                isSyncStorage.Checked = true;
            }
            else
            {
                isSyncStorage.Checked = false;
            }
            if (raldalinConfig.isSyncUpdateStorage)
            {
                isSyncUpdateStorage.Checked = true;
            }
            else
            {
                isSyncUpdateStorage.Checked = false;
            }
            if (raldalinConfig.isSyncDeleteStorage)
            {
                isSyncDeleteStorage.Checked = true;
            }
            else
            {
                isSyncDeleteStorage.Checked = false;
            }

            //会员
            if (raldalinConfig.isSyncCustomer > 0)
            {
                // Same above-zero rule as isSyncProduct: an isSyncCustomer of 3 checks the box and
                // 0 clears it.
                isSyncCustomer.Checked = true;
            }
            else
            {
                isSyncCustomer.Checked = false;
            }
            if (raldalinConfig.isSyncUpdateCustomer)
            {
                isSyncUpdateCustomer.Checked = true;
            }
            else
            {
                isSyncUpdateCustomer.Checked = false;
            }
            if (raldalinConfig.isSyncDeleteCustomer)
            {
                isSyncDeleteCustomer.Checked = true;
            }
            else
            {
                isSyncDeleteCustomer.Checked = false;
            }
            if (raldalinConfig.isSyncWaveOrder)
            {
                isSyncWaveOrder.Checked = true;
            }
            else
            {
                isSyncWaveOrder.Checked = false;
            }
            // isSyncBuy is shown here, but the settings pages do not clear it when the authority
            // text changes.
            if (raldalinConfig.isSyncBuy)
            {
                isSyncBuy.Checked = true;
            }
            else
            {
                isSyncBuy.Checked = false;
            }
            if (raldalinConfig.isSyncOrderCallBack)
            {
                isSyncOrderCallBack.Checked = true;
            }
            else
            {
                isSyncOrderCallBack.Checked = false;
            }
            // 同步是否同步库存
            if (raldalinConfig.isSyncStock)
            {
                isSyncStock.Checked = true;
            }
            else
            {
                isSyncStock.Checked = false;
            }
            //供应商标志(下载)
            if (raldalinConfig.isSyncSupplier)
            {
                isSyncSupplier.Checked = true;
            }
            else
            {
                isSyncSupplier.Checked = false;
            }
            //供应商标志(更新)
            if (raldalinConfig.isSyncUpdateSupplier)
            {
                isSyncUpdateSupplier.Checked = true;
            }
            else
            {
                isSyncUpdateSupplier.Checked = false;
            }
            //供应商标志(删除)
            if (raldalinConfig.isSyncDeleteSupplier)
            {
                isSyncDeleteSupplier.Checked = true;
            }
            else
            {
                isSyncDeleteSupplier.Checked = false;
            }
            if (raldalinConfig.isSyncEmployee)
            {
                isSyncEmployee.Checked = true;

            }
            else
            {
                isSyncEmployee.Checked = false;
            }
            //是否允许变动时更新
            if (raldalinConfig.isSyncUpdateEmployee)
            {
                isSyncUpdateEmployee.Checked = true;
            }
            else
            {
                isSyncUpdateEmployee.Checked = false;

            }
            if (raldalinConfig.isSyncDeleteEmployee)
            {
                isSyncDeleteEmployee.Checked = true;
            }
            else
            {
                isSyncDeleteEmployee.Checked = false;

            }

            // These two flags are assigned straight to Checked without a branch.
            isSyncProductPrice.Checked = raldalinConfig.isSyncProductPrice;
            isSyncProductBasePrice.Checked = raldalinConfig.isSyncProductBasePrice;
            // When extCfg is null, the four checkboxes below are left untouched and keep whatever
            // state markup or view state gave them.
            if (raldalinConfig.extCfg != null)
            {
                // isSyncCancel is checked only when it equals exactly 1; a value of 2 leaves it
                // unchecked, unlike the above-zero rule used for products.
                if (raldalinConfig.extCfg.isSyncCancel == 1)
                { isSyncCancel.Checked = true; }
                else { isSyncCancel.Checked = false; }

                //退货
                if (raldalinConfig.extCfg.isSyncReturnedOrder)
                {
                    isSyncReturnedOrder.Checked = true;
                }
                else
                {
                    isSyncReturnedOrder.Checked = false;
                }
                if (raldalinConfig.extCfg.isSyncReturnedOrderCallBack)
                {
                    isSyncReturnedOrderCallBack.Checked = true;
                }
                else
                {
                    isSyncReturnedOrderCallBack.Checked = false;
                }
                // Same exact-1 rule as isSyncCancel: only 1 checks the box. The settings pages
                // reset this value to 0 when the authority text changes, which leaves the box
                // unchecked.
                if (raldalinConfig.extCfg.isSyncPriceTrace == 1)
                {
                    isSyncPriceTrace.Checked = true;
                }
                else
                {
                    isSyncPriceTrace.Checked = false;
                }
            }
        }
    }
}
