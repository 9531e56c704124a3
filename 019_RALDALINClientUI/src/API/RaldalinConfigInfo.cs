/*
 * Saves a shop's extended key/value settings. SetConfig parses the "data" parameter as a JSON list
 * of settings and copies each entry's KeyWord and KeyValue under the authenticated shop's ID. It
 * then hands the whole list to RaldalinDal.SaveExtConfig against that shop's own database.
 */
using System.Collections.Generic;
using System.Dynamic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.UI.API
{
    public class RaldalinConfigInfo : APIBase
    {
        /// <summary>
        /// 设置店铺配置信息
        /// </summary>
        /// <returns></returns>
        public object SetConfig()
        {
            string data = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(data))
            {
                // A missing or empty "data" parameter fails before any parsing happens.
                throw new ApiException("请提供API接入参数");
            }

            List<RaldalinExtConfig> list = data.ParseFormJson<List<RaldalinExtConfig>>();
            // Both a failed parse (null) and an empty array are rejected, so SaveExtConfig always
            // receives at least one entry.
            if (list == null || list.Count == 0)
            {
                throw new ApiException("输入参数格式错误");
            }

            int shopId = this.shop.ID;

            // Fresh objects are built so that ShopId always comes from this.shop, whatever ShopId
            // the caller put in the JSON; only KeyWord and KeyValue are taken from the input.
            List<RaldalinExtConfig> m_lis = new List<RaldalinExtConfig>();
            foreach (var item in list)
            {
                RaldalinExtConfig m_obj = new RaldalinExtConfig();
                m_obj.ShopId = shopId;
                m_obj.KeyWord = item.KeyWord;
                m_obj.KeyValue = item.KeyValue;
                m_lis.Add(m_obj);
            }

            IDataBase raldalinIdb = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            raldalinDal.SaveExtConfig(raldalinIdb, m_lis);
            return "设置成功";
        }

    }
}
