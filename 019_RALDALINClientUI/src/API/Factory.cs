/*
 * Dispatches an API call by class and method name. The class is looked up by name in the
 * RALDALIN.Client.UI assembly, under the API namespace for Invoke and under the UI root for
 * InvokeStartBase. A new instance is created, and its public instance method is found ignoring
 * case and invoked. InvokeStartBase also enforces CheckLoginAttribute and binds a JSON string to
 * the method's single parameter. Classes whose CacheStaticAttribute is open get non-null results
 * cached with lifetime 600, keyed on shop, class, method and an MD5 of the raw data parameter,
 * unless isDebug is set.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using RALDALIN.Client.UI.Models.MiniApi;
using RALDALIN.Client.Infrastructure.Extension;
using System.Web;

namespace RALDALIN.Client.UI.API
{
    public static class Factory
    {
        public static object Invoke(string className, string method)
        {
            Type type = GetInstance(className);

            // Activator requires a public parameterless constructor, and each call gets its own
            // instance.
            object instance = Activator.CreateInstance(type);

            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

            // IgnoreCase lets "redo" match Redo. If two public overloads share the name, GetMethod
            // throws AmbiguousMatchException.
            MethodInfo mInfo = type.GetMethod(method, flags);

            if (mInfo == null)
                throw new ApiException("不支持接口类型：" + className + "." + method);

            object result = null;

            bool isCache = _getIsOpenCache(type);

            // Building the key throws when the instance has no shop or the request has no data
            // parameter, so a cached class cannot serve such requests.
            if (isCache)
                result = CacheManager.GetCache<object>(_getCacheKey(type, mInfo, instance));
            // A cached null looks like a miss, and null results are not stored, so a method
            // returning null runs on every call.
            if (result == null)
            {
                result = mInfo.Invoke(instance, null);
                if (result != null && isCache)
                    CacheManager.SetCache<object>(_getCacheKey(type, mInfo, instance), result, 600d);
            }
            return result;
        }

        /// <summary>
        /// restful多资源多操作
        /// </summary>
        /// <param name="className"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static object InvokeStartBase(string className, string method, string jsonParam)
        {
            // The name is relative to the UI root, so "API.Extract" resolves to
            // RALDALIN.Client.UI.API.Extract.
            Type type = GetInstanceFromBase(className);
            // 判断是否需要登录
            CheckLogin(type);

            // Login is checked before any instance is created, so constructors of protected
            // classes do not run for anonymous callers.
            object instance = Activator.CreateInstance(type);

            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

            MethodInfo mInfo = type.GetMethod(method, flags);

            if (mInfo == null)
                throw new ApiException("不支持接口类型：" + className + "." + method);

            object result = null;

            bool isCache = _getIsOpenCache(type);

            // The cache key depends on the request's data parameter, not on jsonParam. Two calls
            // with the same data but different jsonParam therefore share an entry.
            if (isCache)
                result = CacheManager.GetCache<object>(_getCacheKey(type, mInfo, instance));

            // 接口参数，只能有一个参数
            var pInfo = mInfo.GetParameters();
            // Methods with zero or one parameter are accepted; any more are refused.
            if (pInfo.Length > 1)
            {
                throw new ApiException("不支持接口类型");
            }


            object paramValue = null;
            if (!string.IsNullOrEmpty(jsonParam))
            {
                // The JSON is converted to the declared type of the single parameter.
                paramValue = ConvertHelper.JsonToObject(jsonParam, pInfo[0].ParameterType);
            }


            if (result == null)
            {

                // An empty jsonParam, or one that converts to null, leads to a call with no
                // arguments.
                if (paramValue == null)
                {
                    result = mInfo.Invoke(instance, null);
                }
                else
                {
                    result = mInfo.Invoke(instance, new object[] { paramValue });
                }
                if (result != null && isCache)
                    CacheManager.SetCache<object>(_getCacheKey(type, mInfo, instance), result, 600d);
            }
            return result;
        }

        private static void CheckLogin(Type type)
        {
            // Only types carrying CheckLoginAttribute themselves (inherit is false) require a
            // login; all others are public.
            if (!type.GetCustomAttributes(typeof(CheckLoginAttribute), false).Any())
            {
                return;   // 公共接口，无需验证登录
            }

            // A login shop ID of 0 is treated as no valid session.
            if (LoginUser.getLoginShopId == 0)
            {
                throw new ApiException("登录凭证信息已过期,请重新登录");
            }
        }


        static string _getCacheKey(Type t, MethodInfo mInfo, object instance)
        {
            // An instance not derived from APIBase, or one without a shop, yields 0 and is
            // rejected.
            int shopid = ((instance as APIBase)?.shop?.ID).GetValueOrDefault();
            if (shopid <= 0)
            {
                throw new ApiException("shopid不存在，接口类型：" + t.Name + "." + mInfo.Name);
            }
            string reqData = WebHelper.GetRequestParam("data");
            if (string.IsNullOrWhiteSpace(reqData))
            {
                throw new ApiException("无data参数，接口类型：" + t.Name + "." + mInfo.Name);
            }
            // For example, shop 12 calling Extract.GetUploadInfo gives "12_Extract_GetUploadInfo_"
            // followed by the MD5 of the data string.
            return string.Format("{0}_{1}_{2}_{3}", shopid, t.Name, mInfo.Name, SignHelper.GetMD5(reqData));
        }
        static bool _getIsOpenCache(Type t)
        {

            // The isDebug request flag bypasses both reading and writing the cache.
            if (WebHelper.GetRequestParam("isDebug").ToBool())
            {  //调试模式暂不开启缓存
                return false;
            }


            bool isOpenCache = false;
            object[] cacheStaticAttr = t.GetCustomAttributes(typeof(CacheStaticAttribute), false);
            if (cacheStaticAttr != null && cacheStaticAttr.Any())
                isOpenCache = (cacheStaticAttr[0] as CacheStaticAttribute).IsOpen;

            return isOpenCache;
        }
        static Type GetInstance(string className)
        {
            string tName = GetFullName(className);
            Assembly asmIns = Assembly.Load("RALDALIN.Client.UI");
            // The lookup ignores case and throws from GetType itself when the name is unknown.
            Type type = asmIns.GetType(tName, true, true);
            if (type == null)
            {
                throw new ApiException(5, string.Format("不支持接口类型：{0}", className));
            }
            return type;
        }

        static Type GetInstanceFromBase(string className)
        {
            string tName = GetBaseName(className);
            Assembly asmIns = Assembly.Load("RALDALIN.Client.UI");
            Type type = asmIns.GetType(tName, true, true);
            if (type == null)
            {
                throw new ApiException(5, string.Format("不支持接口类型：{0}", className));
            }
            return type;
        }

        private static string GetFullName(string className)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("RALDALIN.Client.UI.API.");
            sb.Append(className);
            return sb.ToString();
        }

        private static string GetBaseName(string className)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("RALDALIN.Client.UI.");
            sb.Append(className);
            return sb.ToString();
        }
    }
}
