/*
 * Backs the shop-setup page and holds the rule for which ERP types and versions a user may choose.
 * bind loads the shop named by sid, checks that it belongs to the logged-in user and builds the
 * allowed ERP list. When the shop already has a Web.config, it also fills the saved database
 * server, user, password and ERP type for the markup. getSupportErp filters the list from
 * SuppportErpHelper by the IsLanmeNex whitelist, the extract feature and the shop's multi-database
 * permission.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using System.IO;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
namespace RALDALIN.Client.UI.UI.shop
{
    public partial class SetShop : BasePage
    {
        protected RaldalinUserEcshopResult shopModel;
        protected List<SupportErp> suppport;
        protected bool haveExtrace;
        protected void Page_Load(object sender, EventArgs e)
        {
            bind();
        }
        private void bind()
        {
            // 获取shopID
            int sid = WebHelper.GetRequestParam("sid").ToInt(LoginUser.getLoginShopId, int.MinValue, int.MaxValue);
            CoreAPI RALDALINServiceApi = new CoreAPI();
            shopModel = RALDALINServiceApi.GetUserEcshopByID(sid);
            if (shopModel == null || shopModel.UserID != LoginUser.getInfo.ID)
            {
                WebHelper.ResponseWrite("", true);
            }
            suppport = getSupportErp(shopModel.haveYYErp, LoginUser.haveExtrace);
            haveExtrace = LoginUser.haveExtrace;
            string webConfigPath = HttpContext.Current.Server.MapPath("~/App_Data/User/" + sid.ToString() + "/Web.config");
            if (!File.Exists(webConfigPath))
                return;
            dbServer = DataBaseHelper.GetDecodeStrByShopId(sid, "dbServer");
            dbUser = DataBaseHelper.GetDecodeStrByShopId(sid, "dbUser");
            // The decoded password is re-encoded as Base64 before it reaches the page field.
            dbPsw = EncryptHelper.EncodeBase64(DataBaseHelper.GetDecodeStrByShopId(sid, "dbPsw"));
            sltType = WebConfigHelper.GetAppSetting(webConfigPath, "erptype");
        }

        protected string dbServer = "";
        protected string dbUser = "";
        protected string dbPsw = "";
        protected string sltType = "";


        /// <summary>
        /// 获取支持得ERP（非原有得sqlerp）
        /// </summary>
        /// <param name="haveYYErp"></param>
        /// <returns></returns>
        public List<SupportErp> getSupportErp(int haveYYErp)
        {
            // The single-argument form filters as if the extract feature were absent.
            return getSupportErp(haveYYErp, false);
        }
        public List<SupportErp> getSupportErp(int haveYYErp, bool haveExtract)
        {
            var model = LoginUser.GetLoginShop?.EcshopAuthorityText.ParseFormJson<Authority>();
            // haveMultiDB is false when there is no login shop, when the authority JSON parses to
            // null, or when isOpenMultiDb is null.
            var haveMultiDB = model != null ? (model.isOpenMultiDb == null ? false : model.isOpenMultiDb.ToBoolean()) : false;
            var suppport = SuppportErpHelper.SuppportErp;
            // Any positive haveYYErp returns the list with no filtering at all.
            if (haveYYErp > 0)
            {
                //yy版把全部显示
                return suppport;
            }
            // Walks backwards so RemoveAt never shifts an entry not yet visited: with three
            // entries, removing index 2 leaves indexes 0 and 1 in place for the next steps.
            // Entries are removed from, and returned in, the list object obtained from
            // SuppportErpHelper.SuppportErp.
            for (int i = suppport.Count - 1; i > -1; i--)
            {
                if (!IsLanmeNex(suppport[i].erpType))
                {
                    suppport.RemoveAt(i);
                    continue;
                }
                // A null onlyExtract counts as false, so such types are kept for every user.
                if ((suppport[i].onlyExtract == null ? false : suppport[i].onlyExtract.ToBoolean()) && !haveExtract)
                {
                    suppport.RemoveAt(i);
                    continue;
                }
                if (!haveMultiDB)
                {
                    // Without multi-database permission only versions not marked multi remain; the
                    // extract check below then runs on that reduced list.
                    suppport[i].version = getOnlySigleVersion(suppport[i].version);
                }
                if (!haveExtract)
                {
                    suppport[i].version.RemoveAll(x => (x.onlyExtract == null ? false : x.onlyExtract.ToBoolean()));
                }

            }
            return suppport;
        }
        /// <summary>
        /// 去掉multi=1 的版本
        /// </summary>
        /// <param name="verson"></param>
        /// <returns></returns>
        public List<SupportErpVersion> getOnlySigleVersion(List<SupportErpVersion> verson)
        {
            // Returns a new list; a null multi counts as false, so that version is kept.
            return verson.FindAll(x => x.multi==null?true:!x.multi.ToBoolean()).ToList();
        }
        /// <summary>
        /// 旺店通 金蝶 用友的erp都可显示
        /// </summary>
        /// <param name="erpType"></param>
        /// <returns></returns>
        public bool IsLanmeNex(string erpType)
        {
            // erpType is converted with EnumErpType.ALL as the fallback argument, and ALL is
            // accepted below; any enum member not listed returns false.
            var model = erpType.ToEnum(EnumErpType.ALL);
            switch (model)
            {
                case EnumErpType.ALL:
                case EnumErpType.A8GF:
                case EnumErpType.A8GFNC:
                case EnumErpType.A8:
                case EnumErpType.V1:
                case EnumErpType.V3:
                case EnumErpType.V3Cloud:
                case EnumErpType.K3:
                case EnumErpType.K3Cloud:
                case EnumErpType.KIS:
                case EnumErpType.KIS9:
                case EnumErpType.KIS11:
                case EnumErpType.KIS12:
                case EnumErpType.KISCloud:
                case EnumErpType.KingdeeClw:
                case EnumErpType.SqlErpClw:
                case EnumErpType.SqlErp:
                case EnumErpType.ISales9:
                case EnumErpType.ISales:
                case EnumErpType.JuShuiTanSTPLAppId:
                case EnumErpType.WDT:
                case EnumErpType.Cloudt100:
                    return true;
            }
            return false;
        }
    }
}
