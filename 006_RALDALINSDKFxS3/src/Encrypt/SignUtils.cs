using System.Collections.Generic;
using System.Text;

namespace RALDALIN.SDK.FxS3.Encrypt
{
    /// <summary>
    /// Builds the text that the 2.0 request signature covers.
    /// </summary>
    public static class SignUtils
    {
        /// <summary>
        /// Pairs sorted by key with the default string comparer, blank keys or values dropped,
        /// joined as key=value with '&amp;'.
        /// </summary>
        public static string GetSignContent(IDictionary<string, string> parameters)
        {
            StringBuilder query = new StringBuilder();
            foreach (var item in new SortedDictionary<string, string>(parameters))
            {
                if (!string.IsNullOrWhiteSpace(item.Key) && !string.IsNullOrWhiteSpace(item.Value))
                {
                    query.Append(string.Format("{0}={1}&", item.Key, item.Value));
                }
            }
            return query.Length == 0 ? string.Empty : query.ToString(0, query.Length - 1);
        }
    }
}
