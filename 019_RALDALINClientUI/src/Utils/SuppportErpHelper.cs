/*
 * Supplies the list of supported ERPs from the application cache, parsing app_data/SupportErp.xml
 * and storing the result under a fixed key on a miss; the lock makes concurrent callers wait, so
 * only one of them performs the load.
 */
using System.Collections.Generic;
using System.Web;

namespace RALDALIN.Client.UI.Utils
{
    /// <summary>
    /// erp相关
    /// </summary>
    public class SuppportErpHelper
    {
        private static object _obj = new object();
        public static List<Model.SupportErp> SuppportErp
        {
            get
            {
                lock (_obj) {
                    string key = "RALDALIN_SupportErp_Cache";
                    var data = Infrastructure.CacheHelper.GetCache<List<Model.SupportErp>>(key);
                    if (data == null) {
                        string filePath = Infrastructure.SysHelper.GetPhysicalPath("~/app_data/SupportErp.xml");
                        data = Infrastructure.Extension.StringExtension.PareFormXMLByPath<List<Model.SupportErp>>(filePath, true);
                        Infrastructure.CacheHelper.SetCache(key, data, filePath);
                    }
                    // Callers get an empty list rather than null when the file yields nothing.
                    if (data == null) {
                        return new List<Model.SupportErp>() { };
                    }
                    return data;
                }
            }
        }
    }
}
