/*
 * Page base class that, in OnPreInit, ensures a login and a nonzero shop id, sends the user to
 * setup when the shop's database settings are incomplete, and records an operation log.
 * BaseHandler reuses checkSettingPage and toSettingPage through a new BasePage instance, in JSON
 * mode. Config properties load lazily from the shop's database, once per page instance. Price
 * flags depend on the LoginUser type checks. CacheStaticHelper keeps a process-wide string
 * dictionary, storing values as text or JSON, and CacheStaticAttribute carries an on/off flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using RALDALIN.Client.Business;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.UI.API;

namespace RALDALIN.Client.UI.Utils
{
    /// <summary>
    /// 通用Page基类
    /// </summary>
    public class BasePage : System.Web.UI.Page
    {
        protected override void OnPreInit(EventArgs e)
        {
            if (LoginUser.getInfo == null)
            {
                // toLogin ends the response when the login cannot be restored. When it can be
                // restored, execution continues to the shop-id check.
                toLogin();
            }
            if (LoginUser.getLoginShopId == 0)
            {
                // A restored login with shop id 0 leads to a second restore attempt, which either
                // ends the response or returns.
                toLogin();
            }
            if (!checkSettingPage())
            {
                // Only the setup pages and setup ajax methods listed in checkSettingPage skip the
                // database checks.
                toSettingPage();
            }
            RaldalinOperationHelper.recordOperatLog();
            base.OnPreInit(e);
        }

        RaldalinConfig _raldalinConfig;
        public RaldalinConfig raldalinConfig
        {
            get
            {
                // A null load result is not cached, so the next read queries again.
                if (_raldalinConfig != null)
                {
                    return _raldalinConfig;
                }

                var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                RaldalinDal regDal = new RaldalinDal();
                _raldalinConfig = regDal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
                
                return _raldalinConfig;
            }
            set { _raldalinConfig = value; }
        }
        List<RaldalinExtConfig> _raldalinExtConfigList;
        /// <summary>
        /// 彩盒，大底，鞋盒
        /// </summary>
        public List<RaldalinExtConfig> RaldalinExtConfigList
        {
            get
            {
                if (_raldalinExtConfigList != null)
                {
                    return _raldalinExtConfigList;
                }
       
                var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                RaldalinDal regDal = new RaldalinDal();
                _raldalinExtConfigList = regDal.GetRaldalinExtConfigList(db, Convert.ToInt32(LoginUser.getLoginShopId));
                return _raldalinExtConfigList;
            }
            set { _raldalinExtConfigList = value; }
        }

        /// <summary>
        /// 设置页面检测
        /// </summary>
        /// <returns></returns>
        public bool checkSettingPage()
        {
            // Comparison is by lowercased path. For ajax.ashx only certain mth values pass, e.g.
            // mth=SetDB lowercases to "setdb" and passes, while other methods on the same path are
            // checked.
            string path = WebHelper.RequestPath;
            if (path.ToLower()== "/ui/shop/ajax.ashx")
            {
                string mth = WebHelper.GetRequestParam("mth").ToLower();
                if (mth == "siteconfig" || mth == "setdb" || mth == "getzt" || mth == "upgrade" || mth== "checksqlitedb")
                {
                    return true;
                }
            }
            if (path.ToLower() == "/ui/shop/setshop.aspx")
            {
                return true;
            }
            if (path.ToLower() == "/ui/shop/selectdb.aspx")
            {
                return true;
            }
            if (path.ToLower() == "/ui/changeshop.aspx")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 打回设置页面
        /// </summary>
        public void toSettingPage( bool showJson =false)
        {
            // The checks run in order: the per-shop Web.config exists, dbServer is non-empty, the
            // decoded connection string is non-empty, and a live connection succeeds. In page
            // mode, a Redirect ends the response at the first failure.
            int shopId = LoginUser.getLoginShopId;
            // For shop 12 this maps ~/App_Data/User/12/Web.config to a physical path.
            string path = "~/App_Data/User/" + shopId + "/Web.config";
            path = HttpContext.Current.Server.MapPath(path);
            if (!File.Exists(path))
            {
                if (showJson)
                {
                    throw new ApiException(88889999);  
                }
                else
                {
                    Response.Redirect("/UI/shop/SetShop.aspx");
                }
            }
            //检测数据库是否链接成功
            string dbServer =DataBaseHelper.GetDecodeStrByShopId(shopId,"dbServer");
            string dbUser = DataBaseHelper.GetDecodeStrByShopId(shopId, "dbUser");
            string dbPsw = DataBaseHelper.GetDecodeStrByShopId(shopId,"dbPsw");
                        
            if (string.IsNullOrEmpty(dbServer))
            {
                if (showJson)
                {
                    throw new ApiException(88889999);  
                }
                else
                {
                    Response.Redirect("/UI/shop/SetShop.aspx");
                }
            }
            
            if (string.IsNullOrEmpty(DataBaseHelper.GetDecodeConnStrByShopId(shopId)))
            {
                if (showJson)
                {
                    // A config with a server but no decoded connection string gets its own code
                    // 88887777 and goes to database selection rather than to SetShop. The other
                    // failures use 88889999.
                    throw new ApiException(88887777);
                }
                else
                {
                    Response.Redirect("/UI/shop/Selectdb.aspx"); 
                }
            }

            string dbName = WebConfigHelper.GetAppSetting(path,"dbName");
            // A missing or unparsable erpdbtype falls back to FactoryDBType.MSSQL before
            // ValidateConn checks the named database.
            FactoryDBType erpType = WebConfigHelper.GetAppSetting(path, "erpdbtype").ToEnum(FactoryDBType.MSSQL);
            //检测帐套是否存在
            if (!DataBaseHelper.ValidateConn(dbServer, dbUser, dbPsw, dbName,erpType))
            {
                if (showJson)
                {
                    throw new ApiException(88889999);
                }
                else
                {
                    // The response is replaced with a message naming dbName and a script that
                    // moves the top frame to SetShop.aspx after 3000 ms, and then ends.
                    HttpContext.Current.Response.Clear();
                    HttpContext.Current.Response.Write("<div style='text-align:center;font-size:16px; width:100%; padding:30px 0px;'>数据库连接错误！或您没有数据库【"+ dbName+"】的权限，请联系您的ERP实施人员进行设置</div><script>setTimeout(function(){top.location.href='/UI/shop/SetShop.aspx'},3000)</script>");
                    HttpContext.Current.Response.End();
                }
            }    
        }

        /// <summary>
        /// 重新登录,如果登录失败则跳往登录页面
        /// </summary>
        private void toLogin()
        {
            if (LoginUser.ReSetLoginInfo())
            {
                return;
            }
            // Navigating the top frame matters when the page is loaded inside an iframe.
            // Response.End stops the page lifecycle here.
            Response.Write("<script>top.location.href='/Login.aspx'</script>");
            Response.End();
        }

        /// <summary>
        /// 获取当前店铺的系统配置
        /// </summary>
        protected RaldalinConfig GetRaldalinConfig()
        {
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal regDal = new RaldalinDal();
            return regDal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());

        }

        /// <summary>
        /// 是否启用了批发价
        /// </summary>
        /// <returns></returns>
        public bool getIsPrice()
        {
            // True only for the listed LoginUser type checks. Any other type reports no wholesale
            // price.
            if (LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsA8() || LoginUser.IsCM() || LoginUser.IsHH() || LoginUser.IsYY() || LoginUser.IsGM() || LoginUser.IsQF() || LoginUser.IsFZ() || LoginUser.IsQP() || LoginUser.IsD9())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否启用了吊牌价
        /// </summary>
        /// <returns></returns>
        public bool getIsMktPrice()
        {
            if (LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsA8() || LoginUser.IsQF() || LoginUser.IsQP() || LoginUser.IsHH() || LoginUser.IsD9())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否启用了成本价
        /// </summary>
        /// <returns></returns>
        public bool getIsCostPrice()
        {
            if (LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsA8() || LoginUser.IsCM() || LoginUser.IsYY() || LoginUser.IsGM() || LoginUser.IsQF() || LoginUser.IsQP() || LoginUser.IsD9())
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 获取价格信息
        /// </summary>
        public System.Web.UI.WebControls.ListItem[] GetPriceTest(IProduct product) {
            // A new database handle for the logged-in shop is obtained on each call and passed
            // with the product to PriceHelper.
            return PriceHelper.GetPriceFields(DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString()), product);
        }
       
    }

    /// <summary>
    /// 缓存帮助类
    /// </summary>
    public class CacheStaticHelper
    {
        /// <summary>
        /// Static, so entries are shared by every request in the application domain until removed.
        /// Every value is held as a string.
        /// </summary>
        private static ConcurrentDictionary<string, string> _dic = new ConcurrentDictionary<string, string>();
       
        /// <summary>
        /// 设置数据
        /// </summary>
        public static bool SetCache<T>(string key, T value)
        {
            // A blank key or null value returns false. Once past this check the method returns
            // true, even when an exception was caught and logged.
            if (string.IsNullOrWhiteSpace(key) || value == null)
            {
                return false;
            }
            try
            {
                string strValue;
                // Value types and strings are stored by ToString (e.g. SetCache("n", 5) stores
                // "5"); other types are stored as JSON.
                if (typeof(T).IsValueType || typeof(T) == typeof(string))//值类型，或字符串直接获取
                {
                    strValue = value.ToString();
                }
                else//转换为json字符串保存
                {
                  strValue = value.GetJsonByObj(); 
                }

                // Whether the key is new or already present, it ends up holding strValue.
                _dic.AddOrUpdate(key,strValue,(k,v)=>
                    {
                        _dic[k] = v;
                        return strValue;
                    });
            }catch(Exception ex)
            {
                var log = LogHelper.GetLogger();
                log.Caption = "设置静态缓存字典失败";
                log.Content.AppendNewLine(string.Format("key:{0},value:{1}",key,value));
                log.WriteTraceLog(ex);
            }
            return true;
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        public static T GetCache<T>(string key)
        {
            // A blank key, a missing entry, a blank stored string or a caught conversion error all
            // yield default(T), e.g. 0 for int.
            T result = default(T);
            if (string.IsNullOrWhiteSpace(key))
            {
                return result;
            }
            try
            {
                string  strValue;
                if (_dic.TryGetValue(key, out strValue) && !string.IsNullOrWhiteSpace(strValue))
                {
                    if (typeof(T).IsValueType || typeof(T) == typeof(string))
                    {
                        // This is the reverse of SetCache's ToString path, e.g. "5" read as int
                        // gives 5.
                        result = ConvertHelper.ConvertToValue<T>(strValue);
                    }else
                    {
                        result = strValue.ParseFormJson<T>();
                    }
                }
            }
            catch(Exception ex)
            {
                var log = LogHelper.GetLogger();
                log.Caption = "获取静态缓存字典失败";
                log.Content.AppendNewLine("key:"+key);
                log.WriteTraceLog(ex);
            }
            return result;
        }
        /// <summary>
        /// 移除指定项
        /// </summary>
        public static bool RemoveCache(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }
            string strValue;
            // Returns true only when the key existed and was removed.
            return _dic.TryRemove(key,out strValue);
        }
        /// <summary>
        /// 清空全部
        /// </summary>
        public static void RemoveAll()
        {
            _dic.Clear();
        }
    }
    /// <summary>
    /// 属性 缓存设置
    /// </summary>
    public class CacheStaticAttribute:Attribute
    {
        /// <summary>
        /// Set once by the constructor and exposed read-only through IsOpen.
        /// </summary>
        bool _isOpen;
        public bool IsOpen { get { return _isOpen; } }
        public CacheStaticAttribute(bool isOpen)
        {
            _isOpen = isOpen;
        }
    }
}
