/*
 * Loads a shop's SQL generation settings from an encrypted file and caches them per shop id. The
 * file is c:/qctetl/{shopid}raldalin.sec. It is decrypted with DES, using the shop's appsercet
 * setting as the key, and the result is parsed as JSON into a SqlGennerParam.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Raldalin.DESEncrypt;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETLSelfDefined
{
    public class GetSqlHelper
    {

        static string sqlbasePath = "c:/qctetl/";
        /// <summary>
        /// A thread-safe per-shop cache. Nothing in this class removes entries, so an edited file
        /// is not read again for a shop that is already cached.
        /// </summary>
        private static readonly ConcurrentDictionary<int, SqlGennerParam> _sqlparams = new ConcurrentDictionary<int, SqlGennerParam>();

        public static SqlGennerParam GetSqlParam(int shopid)
        {
            //得到解密密钥
            string appsercet = WebConfigHelper.GetappSettings(shopid.ToString(), "appsercet");
            //得到文件路径
            var fileName = string.Format("{0}raldalin.sec", shopid);
            // Once cached, the stored parameters are returned for that shop id.
            SqlGennerParam cached;
            if (_sqlparams.TryGetValue(shopid, out cached) && cached != null)
            {
                return cached;
            }
            // For example, shop 12 reads c:/qctetl/12raldalin.sec.
            string fullpath = Path.Combine(sqlbasePath, fileName);
            if (!File.Exists(fullpath))
            {
                // A missing file yields null and nothing is cached, so the file is looked for
                // again on the next call.
                return null;
            }

            var content=File.ReadAllText(fullpath);
            var param=DESEncrypt.Decrypt(content,appsercet).ParseFormJson<SqlGennerParam>();
            // Only a non-null parse result is cached; a null result leads to the file being read
            // and decrypted again next time.
            if (param != null)
            {
                _sqlparams[shopid] = param;
            }
            
            return param;
        }
    }
}
