/*
 * Holds the request entry point and shared API plumbing. API.Load splits the method parameter,
 * validates the caller's shop under a static lock, dispatches the second and third segments to
 * Factory.Invoke and writes the result. Results are wrapped as {code, data}, except two redo
 * result types that are sent bare. APIBase resolves the user from an access token through the
 * application cache, falling back to CoreAPI, and picks the shop from the ecshop parameter. It
 * also offers config loading, paging limits and text filtering. ApiException carries a numeric
 * code and a message built from a code table through String.Format.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.IO;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// Handles each request in Load. The user and shopId members it uses come from
    /// SecurityCertificateApiBase.
    /// </summary>
    public class API : SecurityCertificateApiBase
    {
        /// <summary>
        /// Static lock, so within one process all requests through this class run one at a time,
        /// including the ERP connection check and the invoked method.
        /// </summary>
        private static object _lockAPIObj = new object();
        public override void Load()
        {
            var method = WebHelper.GetRequestParam("method");
            // Example: "a.ABill.Save" yields pars[1] "ABill" and pars[2] "Save". The first segment
            // and any segments after the third are ignored, and fewer than three are rejected.
            var pars = method.Split('.');
            if (pars.Length < 3)
                throw new ApiException("不支持接口类型:" + method);
            lock (_lockAPIObj)
            {
                // Validation runs inside the lock and before dispatch, so a failed shop check
                // throws before any method is invoked.
                ValidateShop();
                var res = Factory.Invoke(pars[1], pars[2]);
                var type = res.GetType();
                //取消外层嵌套
                if (type == typeof(ExtractRedoResult) || type == typeof(RequestRedoResult))
                {
                    // The two redo result types are written without the {code, data} wrapper.
                    ResponseObj(res);
                    return;
                }
                else
                {
                    // Code 0 matches the success entry of the ApiException table.
                    var result = new
                    {
                        code = 0,
                        data = res
                    };
                    ResponseObj(result);
                }
            }
        }

        public void ValidateShop()
        {

            var ecshop = WebHelper.GetRequestParam("ecshop");
            // A user without shops fails with code 4 before the ecshop parameter is looked at.
            if (user.RaldalinUserEcshop == null || user.RaldalinUserEcshop.Count == 0)
                throw new ApiException(4);
            RaldalinUserEcshopResult shopinfo = null;
            // An empty ecshop selects the first shop. Otherwise the value converted by
            // ToInt32IfNull(-1) must equal a shop ID, or code 5 is thrown.
            if (string.IsNullOrEmpty(ecshop))
            {
                shopinfo = user.RaldalinUserEcshop[0];
            }
            else
            {
                shopinfo = user.RaldalinUserEcshop.Find(x => x.ID == ecshop.ToInt32IfNull(-1));
            }
            if (shopinfo == null)
                throw new ApiException(5);

            //接口开通验证

            if (!isValidateShopConfig)
                return;
            // Each shop has its own Web.config under App_Data/User/{shop ID}. If that file is
            // absent, the ERP is treated as not enabled for the shop.
            var configFile = "~/App_Data/User/" + shopinfo.ID + "/Web.config";
            configFile = HttpContext.Current.Server.MapPath(configFile);

            if (!File.Exists(configFile))
                throw new ApiException("ERP接口暂未开通");
            //检测账套配置
            string dataSource = DataBaseHelper.GetDecodeStrByShopId(shopinfo.ID, "dbServer");
            string dbuser = DataBaseHelper.GetDecodeStrByShopId(shopinfo.ID, "dbUser");
            string dbpwd = DataBaseHelper.GetDecodeStrByShopId(shopinfo.ID, "dbPsw");
            // The ERP database type comes from the erpdbtype setting, with sqlserver passed to
            // ToEnum as the fallback.
            var erpDBType = WebConfigHelper.GetAppSetting(configFile, "erpdbtype").ToEnum(FactoryDBType.sqlserver);

            // The checks run in order: empty server name, then empty decoded connection string,
            // then a live connection test. The first one to fail decides the message.
            if (string.IsNullOrEmpty(dataSource))
            {
                throw new ApiException("ERP接口正在配置中还未开放");
            }

            if (string.IsNullOrEmpty(DataBaseHelper.GetDecodeConnStrByShopId(shopinfo.ID)))
            {
                throw new ApiException("ERP接口正在配置账套中还未开放");
            }

            string _erpDb = WebConfigHelper.GetAppSetting(configFile, "dbname");
            // The database name comes from the shop's Web.config, while the server and credentials
            // come from the decoded shop settings.
            if (!DataBaseHelper.ValidateConn(dataSource, dbuser, dbpwd,_erpDb, erpDBType))
                throw new ApiException("ERP无法连接");
            // shopId is set only after every check passes. For shop-module calls, the early return
            // leaves it unset here.
            shopId = shopinfo.ID;

        }

        /// <summary>
        /// Virtual so that subclasses can change which calls skip the ERP checks. Here a second
        /// method segment equal to "shop", in any case, skips them.
        /// </summary>
        protected virtual bool isValidateShopConfig
        {
            get
            {
                var method = WebHelper.GetRequestParam("method");
                var pars = method.Split('.');
                if (pars[1].ToLower() == "shop")
                    return false;
                return true;
            }
        }
    }
    /// <summary>
    /// Caches the resolved user and shop per instance, so repeated property reads within one
    /// request reuse them.
    /// </summary>
    public class APIBase
    {
        private RaldalinUserResult _user;
        /// <summary>
        /// 独立获取
        /// </summary>
        /// <returns></returns>
        public RaldalinUserResult GetUserByCacheToken(string accessTokenstr)
        {
            // The cache is checked first, keyed by the token. A miss or an ID below 1 falls
            // through to CoreAPI. The lock check also applies to cached users, and an empty token
            // gives code 4.
            if (!string.IsNullOrEmpty(accessTokenstr))
            {
                RaldalinUserResult user = Get<RaldalinUserResult>(accessTokenstr);
                if (user == null || user.ID < 1)
                {
                    // The null-conditional means a null response from CoreAPI also ends in code 3.
                    user = new CoreAPI().GetUserByAccessToken(accessTokenstr)?.result;
                    if (user == null || user.ID < 1)
                        throw new ApiException(3);
                    // Only users with an ID of at least 1 are cached, under the raw token string, for
                    // ten minutes, so a revoked token or a lock is seen again after that.
                    Set<RaldalinUserResult>(accessTokenstr, user);
                }

                //用户是否锁定
                if (user.IsLocked == 1)
                {
                    // Code 7 has no entry in DefindedError, so the message becomes the
                    // unknown-exception text.
                    throw new ApiException(7);
                }
                return user;
            }
            else
                throw new ApiException(4);
        }


        private RaldalinUserEcshopResult _shop;
        /// <summary>
        /// Resolves lazily from the accessToken parameter and memoizes the result. A failed
        /// resolution throws and leaves _user null.
        /// </summary>
        public RaldalinUserResult User
        {
            get
            {
                if (_user != null)
                    return _user;
                string accessTokenstr = WebHelper.GetRequestParam("accessToken");
                var user = GetUserByCacheToken(accessTokenstr);
                _user = user;
                return _user;
            }
        }
        /// <summary>
        /// Returns null when the user has no shops or when ecshop matches no ID, whereas
        /// ValidateShop throws in those cases. A null result is not memoized, so each read retries.
        /// </summary>
        public RaldalinUserEcshopResult shop
        {
            get
            {
                if (_shop != null)
                    return _shop;
                string ecshop = WebHelper.GetRequestParam("ecshop"); //为空则默认传第一个网店仓库
                if (User.RaldalinUserEcshop == null || User.RaldalinUserEcshop.Count == 0)
                    return null;
                if (string.IsNullOrEmpty(ecshop))
                {
                    _shop = User.RaldalinUserEcshop[0];
                    return _shop;

                }
                _shop = User.RaldalinUserEcshop.Find(x => x.ID == ecshop.ToInt32IfNull(-1));
                return _shop;
            }
        }

        /// <summary>
        /// Public static, so the same lock is shared by every APIBase instance and subclass.
        /// </summary>
        public static object _lockobj = new object();
        /// <summary>
        /// 读取缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public T Get<T>(string key)
        {
            // The cache is shared by all requests, so reads and writes go through one static lock.
            lock (_lockobj)
            {
                //先取应用程序缓存
                if (HttpContext.Current.Cache[key] != null)
                    return (T)HttpContext.Current.Cache[key];
                // A missing key yields default(T), which is null for reference types. A cached
                // value of another type makes the cast throw InvalidCastException.
                return default(T);
            }
        }
        /// <summary>
        /// 设置缓存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public bool Set<T>(string key, T value)
        {
            lock (_lockobj)
            {
                //应用程序缓存保存，10分钟后过期
                HttpContext.Current.Cache.Insert(key, value, null, DateTime.Now.AddSeconds(600), System.Web.Caching.Cache.NoSlidingExpiration);
                return true;
            }
        }

        /// <summary>
        /// Loads from the database of the shop resolved for the current request.
        /// </summary>
        protected RaldalinConfig GetRaldalinConfig()
        {
            return GetRaldalinConfig(shop.ID);
        }
        protected RaldalinConfig GetRaldalinConfig(int shopId)
        {
            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal ppl = new RaldalinDal();
            return ppl.GetRaldalinConfig(db, shopId.ToString());
        }
        protected void CheckParamPage(BasePageRequest param)
        {
            // Example: pageIndex 0 becomes 1. A pageSize of 500 or 0 becomes 200, while 50 is
            // kept.
            param.pageIndex = param.pageIndex <= 0 ? 1 : param.pageIndex;
            param.pageSize = param.pageSize <= 0 || param.pageSize > 200 ? 200 : param.pageSize;
        }
        /// <summary>
        /// 过滤认为输入特殊字符
        /// </summary>
        /// <param name="addr"></param>
        /// <returns></returns>
        public string FilterSpecialCharacters(string addr)
        {
            // Emoji are stripped first, then entities are decoded, then tags are removed, so
            // encoded tags like &lt;b&gt; are decoded before tag stripping.
            return FilterHTMLTag(DecodeNCR(FilterEmoji(addr)));
        }

        /// <summary>
        /// 过滤表情符号
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string FilterEmoji(string str)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            //过滤四字节字符
            return System.Text.RegularExpressions.Regex.Replace(str, @"\p{Cs}", "");
        }
        /// <summary>
        /// html 实体转成特殊字符
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string DecodeNCR(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            // Null or empty input is returned unchanged, and any other input is decoded by
            // HttpUtility.HtmlDecode.
            return System.Web.HttpUtility.HtmlDecode(str);
        }

        /// <summary>
        /// 过滤html
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public string FilterHTMLTag(string html)
        {
            // Unlike the other two filters, null or whitespace-only input becomes an empty string.
            if (string.IsNullOrWhiteSpace(html))
                return string.Empty;

            // These named entities are replaced before any tag removal, and &nbsp; is dropped
            // rather than turned into a space.
            html = html
                .Replace("&nbsp;", "")
                .Replace("&mdash;", "—")
                .Replace("&ldquo;", "“")
                .Replace("&rdquo;", "”")
                .Replace("&quot;", "\"")
                .Replace("&middot;", "·")
                .Replace("&hellip;", "...")
                .Replace("&lsquo;", "‘")
                .Replace("&rsquo;", "’");

            // Script elements are removed with their content first, then any remaining
            // angle-bracketed text is removed as a tag.
            html = RegexHelper.Replace(html, @"<script[^>]*?>.*?</script>", "");
            html = RegexHelper.Replace(html, @"<(.[^>]*)>", "");
            // A line break followed by whitespace is removed together with that whitespace.
            html = RegexHelper.Replace(html, @"([\r\n])[\s]+", "");
            html = RegexHelper.Replace(html, @"-->", "");
            html = RegexHelper.Replace(html, @"<!--.*", "");

            // Entities decoded here appear after tag stripping, so the stray angle brackets are
            // removed again below. Example: "&lt;b&gt;" becomes "<b>" and then "b".
            html = RegexHelper.Replace(html, @"&(quot|#34);", "\"");
            html = RegexHelper.Replace(html, @"&(amp|#38);", "&");
            html = RegexHelper.Replace(html, @"&(lt|#60);", "<");
            html = RegexHelper.Replace(html, @"&(gt|#62);", ">");
            html = RegexHelper.Replace(html, @"&(iexcl|#161);", "¡");
            html = RegexHelper.Replace(html, @"&(cent|#162);", "¢");
            html = RegexHelper.Replace(html, @"&(pound|#163);", "£");
            html = RegexHelper.Replace(html, @"&(copy|#169);", "©");
            // Numeric entities not listed above are dropped, with or without the trailing
            // semicolon.
            html = RegexHelper.Replace(html, @"&#(\d+);", "");

            html = RegexHelper.Replace(html, @"&#(\d+)", "");
            html = RegexHelper.Replace(html, @"<", "");
            html = RegexHelper.Replace(html, @">", "");
            html = RegexHelper.Replace(html, @"\r\n", "");
            return html;
        }
    }
    /// <summary>
    /// Carries an ErrorCode alongside the formatted message. Codes map to message templates through
    /// DefindedError.
    /// </summary>
    public class ApiException : Exception
    {
        protected Dictionary<int, string> _defindedError;
        /// <summary>
        /// 错误代码
        /// </summary>
        public int ErrorCode { get; protected set; }

        public ApiException() { }
        /// <summary>
        /// 自定义异常
        /// </summary>
        /// <param name="msg">错误信息</param>
        public ApiException(string msg) : this(-1, msg) { }
        /// <summary>
        /// Example: code 4 takes the code-4 template, formatted with an empty string, which has no
        /// placeholder, so the text is used as is.
        /// </summary>
        public ApiException(int errorCode) : this(errorCode, "") { }
        /// <summary>
        /// The template is read from a fresh ApiException instance, so it always comes from this
        /// class's table. A code not in the table gives the unknown-exception text.
        /// </summary>
        public ApiException(int errorCode, params object[] args) : this(new ApiException().DefindedError.ContainsKey(errorCode) ? new ApiException().DefindedError[errorCode] : "未知异常", args)
        {
            ErrorCode = errorCode;
        }
        public ApiException(int errorCode, string msg) : this(new ApiException().DefindedError.ContainsKey(errorCode) ? new ApiException().DefindedError[errorCode] : "未知异常", msg)
        {
            ErrorCode = errorCode;
        }
        /// <summary>
        /// The first argument is the format template. A template with braces that are not valid
        /// placeholders makes String.Format throw FormatException.
        /// </summary>
        public ApiException(string message, string msg) : base(String.Format(message, msg))
        { }
        public ApiException(string message, params object[] arge) : base(String.Format(message, arge))
        { }

        /// <summary>
        /// Uses the same lookup and formatting as the constructors but returns the text instead of
        /// throwing.
        /// </summary>
        public string GetValue(int key, params object[] args)
        {
            return String.Format(DefindedError.ContainsKey(key) ? DefindedError[key] : "未知异常", args);
        }
        /// <summary>
        /// 定义异常
        /// </summary>
        public virtual Dictionary<int, string> DefindedError
        {
            get
            {
                // The table is built lazily once per instance.
                if (_defindedError == null)
                {
                    _defindedError = new Dictionary<int, string>()
                    {
                        {-10000000,"不支持的接口类型，请联系管理员" },
                        {-1,"错误信息：{0}" },
                        {0,"成功" },
                        {1,"签名错误" },
                        {2, "appid或者appSecerct错误" },
                        {3, "access_token 无效" },
                        {4, "没有网店信息" },
                        {5, "ecshop参数不正确" },
                        {3000000, "ERP服务不支持调用" },
                        {3000001, "缺少参数" },
                        {88887777, "未配置账套信息" },
                        {88888888, "账号未登录" },
                        {88889999, "数据库账套未配置或没有权限" },
                        {5000001, "客户已关闭数据分享，请联系客户开启客户数据分享" },
                        {1000, "调用太频繁,请稍后再请求" },
                        {2000, "单据正在处理中,请稍后再请求" }

                    };

                }
                return _defindedError;
            }
        }
        /// <summary>
        /// 按照指定的类型获取数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public T GetDataValue<T>(string key)
        {
            // Reads from Exception.Data. A blank key throws, and a missing or null entry yields
            // default(T).
            if (String.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }
            if (!Data.Contains(key) || Data[key] == null)
            {
                return default(T);
            }
            // For string the stored value is cast directly, so a non-string value throws. Any
            // other T is parsed from the value's ToString as JSON.
            if (typeof(T) == typeof(string))
            {
                return (T)Data[key];
            }
            return Data[key].ToString().ParseFormJson<T>();
        }
    }
}
