/*
 * Converts between JSON text and objects through extension methods; reading uses
 * DataContractJsonSerializer while writing uses JavaScriptSerializer, so a round trip relies on
 * both mapping member names alike.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web.Script.Serialization;

namespace RALDALIN.Message
{
    public static class RaldalinTool
    {
        /// <summary>
        /// Null or empty input and any exception all return default(T), which is null for classes,
        /// so callers cannot tell these cases apart.
        /// </summary>
        public static T ParseFormJson<T>(this string szJson)
        {
            try
            {
                if (string.IsNullOrEmpty(szJson))
                {
                    return default (T);
                }
                T t = Activator.CreateInstance<T>();
                using (MemoryStream mStream = new MemoryStream(Encoding.UTF8.GetBytes(szJson)))
                {
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(mStream);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public static string GetJsonByObj(this object obj)
        {
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            return serializer.Serialize(obj);
        }
    }
}
