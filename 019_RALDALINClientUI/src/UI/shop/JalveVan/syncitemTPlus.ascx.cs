/*
 * User control that shows a RaldalinConfig's sync switches as checkboxes. The hosting page assigns
 * raldalinConfig, and optionally authority and IsUpgrade, before this control's Load. bindData
 * then copies each flag across; it reads raldalinConfig without a null check, so the host must
 * assign it first. Boolean flags are copied as they are, and numeric ones become checked or
 * unchecked through a comparison. The extension checkboxes are set only when extCfg exists. Of the
 * three public fields, bindData reads only raldalinConfig.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.shop.JalveVan
{
    public partial class syncitemTPlus : UserControl
    {
        /// <summary>
        /// Stays true unless the host assigns it.
        /// </summary>
        public bool IsUpgrade=true;
        /// <summary>
        /// Set by the host; bindData does not read it.
        /// </summary>
        public Authority authority;
        public RaldalinConfig raldalinConfig;
        /// <summary>
        /// Rebinds on every request, postbacks included, so the checkboxes always show the stored
        /// config.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bindData();
        }

        /// <summary>
        /// 绑定通用同步信息
        /// </summary>
        protected void bindData()
        {
            
            // Each if/else pair has the same effect as assigning the flag directly, as is done
            // further down for the wave-order and supplier flags.
            if (raldalinConfig.isSyncOrder)
            {
                isSyncOrder.Checked = true;
            }
            else
            {
                isSyncOrder.Checked = false;
            }
            // isSyncProduct is numeric: 0 or below unchecks the box, and any positive value such
            // as 1 or 2 checks it.
            if (raldalinConfig.isSyncProduct > 0)
            {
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

            // The numeric customer flag uses the same positive-means-on rule; the update and
            // delete customer flags are plain booleans.
            if (raldalinConfig.isSyncCustomer > 0)
            {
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
            // The wave-order and purchase flags are copied directly.
            isSyncWaveOrder.Checked = raldalinConfig.isSyncWaveOrder;
            isSyncBuy.Checked = raldalinConfig.isSyncBuy;
            if (raldalinConfig.isSyncOrderCallBack)
            {
                isSyncOrderCallBack.Checked = true;
            }
            else
            {
                isSyncOrderCallBack.Checked = false;
            }
            if (raldalinConfig.isSyncStock)
            {
                isSyncStock.Checked = true;
            }
            else
            {
                isSyncStock.Checked = false;
            }
            // The supplier, employee and product price flags are plain booleans copied straight
            // across.
            isSyncSupplier.Checked = raldalinConfig.isSyncSupplier;
            isSyncUpdateSupplier.Checked = raldalinConfig.isSyncUpdateSupplier;
            isSyncDeleteSupplier.Checked = raldalinConfig.isSyncDeleteSupplier;
            isSyncEmployee.Checked = raldalinConfig.isSyncEmployee;
            isSyncDeleteEmployee.Checked = raldalinConfig.isSyncDeleteEmployee;
            isSyncUpdateEmployee.Checked = raldalinConfig.isSyncUpdateEmployee;
            isSyncProductPrice.Checked = raldalinConfig.isSyncProductPrice;
            isSyncProductBasePrice.Checked = raldalinConfig.isSyncProductBasePrice;
            
            // Without extCfg, the cancel, returned-order and price-trace boxes keep whatever state
            // they already have.
            if (raldalinConfig.extCfg != null)
            {
                // Cancel and price trace are numeric and count as on only when exactly 1, unlike
                // the above-zero rule used for product and customer; a value of 2 leaves them
                // unchecked.
                isSyncCancel.Checked = raldalinConfig.extCfg.isSyncCancel == 1 ? true : false;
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
                
                isSyncPriceTrace.Checked = raldalinConfig.extCfg.isSyncPriceTrace == 1 ? true : false;
            }
        }
        
    }
}
