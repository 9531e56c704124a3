/*
 * Response shapes: ResultBase carries a string code and message. ResultBase<T> adds a typed
 * payload under both result and data. TokenResult keeps every token field as a string.
 */
namespace RALDALIN.SDK.JalveVan.Model
{
    public class ResultBase
    {
        public string code { get; set; }

        public string message { get; set; }
    }

    public class ResultBase<T> : ResultBase
    {
        public T result { get; set; }

        /// <summary>
        /// Both result and data have type T, so callers may need to check both properties.
        /// </summary>
        public T data { get; set; }
    }

    public class TokenResult
    {
        public string access_token { get; set; }

        /// <summary>
        /// expires_in is a string, so arithmetic on it needs parsing first.
        /// </summary>
        public string expires_in { get; set; }

        public string refresh_token { get; set; }

        public string refresh_expires_in { get; set; }

        public string scope { get; set; }

        public string user_id { get; set; }

        public string org_id { get; set; }

        public string app_name { get; set; }

        public string sid { get; set; }

        public string user_auth_permanent_code { get; set; }
    }
}
