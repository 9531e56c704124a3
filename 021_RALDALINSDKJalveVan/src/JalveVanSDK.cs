using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.SDK.JalveVan
{
    /// <summary>
    /// Login of the older T+ client: an ERP user, its password and account set, and the login date.
    /// </summary>
    public class Credentials
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string AccountNumber { get; set; }
        public string LoginDate { get; set; }
    }

    /// <summary>
    /// A call the ERP refused: Code is the ERP's error code (e.g. EXSM0004 when the user is still logged in),
    /// ResponseBody the body it answered with; both are null when no answer came.
    /// </summary>
    public class RestException : Exception
    {
        public string Code { get; private set; }
        public string ResponseBody { get; private set; }

        public RestException(string code, string message, string responseBody) : base(message)
        {
            Code = code;
            ResponseBody = responseBody;
        }
    }

    /// <summary>
    /// The older T+ client, signed in with an ERP user rather than an app key: GetToken logs in, ReLogin
    /// logs in again over a session that is still open, Call posts a JSON body to {apiUrl}/{path}
    /// (e.g. "saleOrder/Create") with the token, and a refusal comes back as a RestException.
    /// </summary>
    public class JalveVanSDK
    {
        private readonly string apiUrl;
        private readonly Credentials credentials;

        public string Token { get; private set; }

        public JalveVanSDK(string apiUrl, Credentials credentials)
        {
            this.apiUrl = (apiUrl ?? "").TrimEnd('/');
            this.credentials = credentials;
        }

        public void GetToken()
        {
            Token = Login("Authorization");
        }

        public void ReLogin()
        {
            Token = Login("Authorization/ReLogin");
        }

        public void Call(string path, object param)
        {
            Send(path, param.GetJsonByObj());
        }

        public T Call<T>(string path, string json)
        {
            string body = Send(path, json);
            if (typeof(T) == typeof(string))
            {
                return (T)(object)body;
            }
            return body.ParseFormJson<T>();
        }

        private string Login(string path)
        {
            string body = Send(path, credentials.GetJsonByObj());
            return (string)JObject.Parse(body)["access_token"];
        }

        private string Send(string path, string json)
        {
            var req = (HttpWebRequest)WebRequest.Create(apiUrl + "/" + path.TrimStart('/'));
            req.Method = "POST";
            req.ContentType = "application/json";
            req.Timeout = 60000;
            if (!string.IsNullOrEmpty(Token))
            {
                req.Headers["Authorization"] = Token;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(json ?? "");
            try
            {
                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    throw new RestException(null, ex.Message, null);
                }
                string text;
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    text = reader.ReadToEnd();
                }
                string code = null, message = ex.Message;
                try
                {
                    var err = JObject.Parse(text);
                    code = (string)err["code"];
                    message = (string)err["message"] ?? message;
                }
                catch (Newtonsoft.Json.JsonException)
                {
                }
                throw new RestException(code, message, text);
            }
        }
    }
}
