/*
 * JSON helpers written as extension methods. ParseFormJson reads UTF-8 JSON through
 * DataContractJsonSerializer, and GetJsonByObj writes JSON through JavaScriptSerializer. UdpServer
 * uses the first to decode incoming datagrams and the second to encode outgoing messages.
 */
using System;
using System.Text;
using System.IO;
using System.Web;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;

namespace RALDALIN.Socket
{
    /// <summary>  
    /// Json类  
    /// </summary>  
    public static class Tool
    {
        /// <summary>  
        /// 返回对象  
        /// </summary>  
        /// <typeparam name="T"></typeparam>  
        /// <param name="szJson"></param>  
        /// <returns></returns>  
        public static T ParseFormJson<T>(this string szJson)
        {
            T obj;
            try
            {
                // A null or empty string, like any parse failure below, yields default(T), which
                // is null for classes, so callers must check for null.
                if (string.IsNullOrEmpty(szJson))
                {
                    return default(T);
                }
                // Activator.CreateInstance<T> needs a parameterless constructor; a type without
                // one throws here, and the catch turns that into default(T).
                T t0 = Activator.CreateInstance<T>();
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(szJson)))
                {
                    obj = (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
                }
            }
            catch (System.Exception ex)
            {
                return default(T);
            }
            return obj;
        }


        public static string GetJsonByObj(this object obj)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Serialize(obj);
        }
    }
}
