/*
 * Builds request signatures: the four strings are sorted by ordinal order, joined with no
 * separator and hashed with SHA-256, so argument order does not change the signature.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.SDK.SymeVia
{
    /// <summary>
    /// 签名帮助类
    /// </summary>
    public class SymeViaSignHelper
    {
        public static string GetSign(string timestamp, string requestId, string paramStr, string secret)
        {
            List<string> arr = new List<string>() { timestamp, requestId, paramStr, secret };
            // Ordinal order puts the empty body that token requests send ahead of the other three
            // strings.
            arr.Sort(StringComparer.Ordinal);
            string sign = WebHelper.SHA256Encrypt(string.Join("", arr));
            return sign;
        }
    }
}
