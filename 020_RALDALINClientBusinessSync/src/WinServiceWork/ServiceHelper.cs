/*
 * Works out the Windows service name and executable file name for a shop. It uses a per-shop name
 * when the shop's standAlone setting is "1" and a shared default name otherwise.
 */
using System;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.WinServiceWork
{
    public class ServiceHelper
    {

        /// <summary>
        /// 为此店铺生成服务名称
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static string getServiceName(int shopId,bool alone=false)
        {
            // alone=true skips the config lookup and always yields the per-shop name, for example
            // "RaldalinClientService-v7-12" for shop 12.
            if (alone)
            {
                return string.Format("RaldalinClientService-v7-{0}", shopId);
            }

            if (WebConfigHelper.GetAppSetting(WebConfigHelper.GetWebConfigPath(shopId.ToString()), "standAlone") != "1")
            {
                return GetDefaultServiceName();
            }

            return string.Format("RaldalinClientService-v7-{0}", shopId);
        }

        /// <summary>
        /// 获取服务文件名
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static string getServiceFileName(int shopId)
        {

            if (WebConfigHelper.GetAppSetting(WebConfigHelper.GetWebConfigPath(shopId.ToString()),"standAlone")!="1")
            {
                return "RALDALIN.Client.Service.exe";
            }

            // For shop 12 this gives "RALDALIN.Client.Service12.exe".
            return string.Format("RALDALIN.Client.Service{0}.exe", shopId);
        }


        public static string GetDefaultServiceName()
        {
            // A site-level syncServiceName overrides the built-in default name.
            string tmpServiceName = WebConfigHelper.GetSiteAppSetting("syncServiceName");

            if (!String.IsNullOrEmpty(tmpServiceName))
            {
                return tmpServiceName;
            }

            return "RaldalinClientService-v7";
        }

    }
}
