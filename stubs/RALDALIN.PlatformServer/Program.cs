// A stand-in for the shop platform's own API server: the server that 018's CoreAPI (sign-in, a
// user's shops) and RaldalinServiceAPI (what the sync services post and fetch) call. That server
// is not part of this project. Started as
//     mono RALDALIN.PlatformServer.exe <port> [accounts.json]
// it listens on http://127.0.0.1:<port>/ and reads each request as 018's HttpRequestBase sends it:
// url-encoded form fields, "method" naming the call and, with the "is-encrypt: 1" header, the
// "data" field AES-encrypted with the SDK's internal key (EncryptHelper, InternalConst).
// - User.Login, EcShop.GetListByUserId, EcShop.GetUserEcshopByID, User.GetUserByAccessToken and
//   Token.GetAccessToken answer only from the accounts file (default: accounts.json beside this
//   program), written by whoever runs it in the SDK's own shapes: {"users":[RaldalinUserResult with
//   its shops in "RaldalinUserEcshop"]}. What it says is passed on as written, the password left out.
//   BI.Bill.GetDesensitizeData answers the calling shop's ("ecshop") keyword and black lists from its
//   "DesensitizeData" there ({"result":[...],"blackList":[...]}); a shop without them gets empty lists.
// - Every other call that is no Get is appended as one JSON line to requests.jsonl beside the
//   accounts file (without sign, accessToken or password) and answered as accepted (code 0). A Get
//   call (the name after the last dot starts with "Get") answers with what those calls of the same
//   family (the name before it) posted, in the result type the SDK parses for that method; with
//   nothing posted, empty lists. Signs are not checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;

namespace RALDALIN.PlatformServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: RALDALIN.PlatformServer.exe <port> [accounts.json]");
                return 2;
            }
            string accounts = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
            using (var server = new PlatformApiServer(port, accounts))
            {
                Console.WriteLine("platform stand-in on {0}, accounts {1}, requests {2}", server.Url, server.AccountsPath, server.RequestsPath);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }

    public sealed class PlatformApiServer : IDisposable
    {
        // Fields of the request envelope, not of what a call posts.
        static readonly string[] Envelope = { "method", "sign", "timestamp", "format", "version", "accesstoken", "ecshop" };

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Type> resultTypes = ResultTypes();
        public readonly string Url, AccountsPath, RequestsPath;

        public PlatformApiServer(int port, string accountsPath)
        {
            AccountsPath = Path.GetFullPath(accountsPath);
            RequestsPath = Path.Combine(Path.GetDirectoryName(AccountsPath), "requests.jsonl");
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                string answer;
                try { answer = Answer(ctx.Request).ToString(Formatting.None); }
                catch (Exception ex) { answer = Result(500, ex.Message).ToString(Formatting.None); }
                var bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        JObject Answer(HttpListenerRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var form = System.Web.HttpUtility.ParseQueryString(request.Url.Query);
            form.Add(System.Web.HttpUtility.ParseQueryString(body));
            var fields = new JObject();
            foreach (string key in form.Keys)
                if (key != null) fields[key] = Parse(form[key]);
            if (request.Headers["is-encrypt"] == "1" && fields["data"] != null)
                fields["data"] = Parse(EncryptHelper.DecryptAES((string)fields["data"], InternalConst.InternalSign, InternalConst.RaldalinClientAppId, CipherMode.CBC));
            string method = (string)fields["method"] ?? "";

            var users = ((JArray)JObject.Parse(File.ReadAllText(AccountsPath))["users"] ?? new JArray()).Cast<JObject>().ToList();
            var shops = users.SelectMany(u => (u["RaldalinUserEcshop"] as JArray ?? new JArray()).Cast<JObject>());
            switch (method)
            {
                case "User.Login":
                    var login = fields["data"] as JObject ?? new JObject();
                    var user = users.FirstOrDefault(u => (string)u["UserName"] == (string)login["UserName"] && (string)u["Password"] == (string)login["Password"]);
                    return user == null ? Result(1, "用户名或密码错误") : Result(0, "", WithoutPassword(user));
                case "User.GetUserByAccessToken":
                    var owner = users.FirstOrDefault(u => !string.IsNullOrEmpty((string)u["AccessToken"]) && (string)u["AccessToken"] == (string)fields["AccessToken"]);
                    return owner == null ? Result(1, "用户不存在") : Result(0, "", WithoutPassword(owner));
                case "Token.GetAccessToken":
                    var app = users.FirstOrDefault(u => !string.IsNullOrEmpty((string)u["appId"]) && (string)u["appId"] == (string)fields["AppID"]);
                    return app == null ? Result(1, "AppID不存在") : Result(0, "", new JObject { ["newAccessToken"] = app["AccessToken"] });
                case "EcShop.GetListByUserId":
                    var of = users.FirstOrDefault(u => (string)u["ID"] == (string)fields["userid"]);
                    return Result(0, "", of?["RaldalinUserEcshop"] ?? new JArray());
                case "EcShop.GetUserEcshopByID":
                    var shop = shops.FirstOrDefault(s => (string)s["ID"] == (string)fields["id"]);
                    return shop == null ? Result(1, "商城不存在") : Result(0, "", shop);
                case "BI.Bill.GetDesensitizeData":
                    var kept = shops.FirstOrDefault(s => (string)s["ID"] == (string)fields["ecshop"])?["DesensitizeData"] as JObject;
                    if (kept == null) break;
                    var lists = Result(0, "", kept["result"]);
                    lists["blackList"] = kept["blackList"];
                    return lists;
            }

            if (IsGet(method))
            {
                var type = resultTypes.ContainsKey(method) ? resultTypes[method] : null;
                var answer = Result(0, "", Shape(type, Posted(Family(method))));
                // Lists the type holds beside its result are given empty: nothing is posted to them.
                foreach (var list in type?.GetProperties().Where(p => p.Name != "result" && IsList(p.PropertyType)) ?? new PropertyInfo[0])
                    answer[list.Name] = new JArray();
                return answer;
            }
            var record = new JObject { ["time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["method"] = method, ["fields"] = fields };
            fields.Remove("sign");
            fields.Remove("accessToken");
            (fields["data"] as JObject)?.Remove("Password");
            lock (this) File.AppendAllText(RequestsPath, record.ToString(Formatting.None) + "\n");
            return Result(0, "");
        }

        static JObject Result(int code, string message, JToken result = null)
        {
            var answer = new JObject { ["code"] = code, ["message"] = message };
            if (result != null) answer["result"] = result;
            return answer;
        }

        static JObject WithoutPassword(JObject user)
        {
            var copy = (JObject)user.DeepClone();
            copy.Remove("Password");
            return copy;
        }

        static JToken Parse(string value)
        {
            var text = (value ?? "").Trim();
            if (text.StartsWith("{") || text.StartsWith("["))
                try { return JToken.Parse(text); } catch (JsonException) { }
            return value;
        }

        static string Family(string method)
        {
            int dot = method.LastIndexOf('.');
            return dot < 0 ? method : method.Substring(0, dot);
        }

        static bool IsGet(string method)
        {
            return method.Substring(method.LastIndexOf('.') + 1).StartsWith("Get", StringComparison.OrdinalIgnoreCase);
        }

        // What the calls of a family that are no Gets posted, oldest first: the one field a call
        // posted (each element if it is a list), or all its fields together.
        List<JToken> Posted(string family)
        {
            var items = new List<JToken>();
            if (!File.Exists(RequestsPath)) return items;
            lock (this)
                foreach (var line in File.ReadAllLines(RequestsPath))
                {
                    var record = JObject.Parse(line);
                    var method = (string)record["method"];
                    if (Family(method) != family || IsGet(method)) continue;
                    var posted = ((JObject)record["fields"]).Properties().Where(p => !Envelope.Contains(p.Name.ToLower())).ToList();
                    if (posted.Count == 1 && posted[0].Value is JArray list) items.AddRange(list);
                    else if (posted.Count == 1) items.Add(posted[0].Value);
                    else if (posted.Count > 1) items.Add(new JObject(posted.Select(p => new JProperty(p.Name, p.Value))));
                }
            return items;
        }

        // The items in the shape of the "result" member of the type the SDK parses: a list as the
        // list, a page (a type with a total and a list) with the items in its lists, one record
        // or a text as the last item (with no such item, a type of lists alone with them empty);
        // only items that read as the list's element or the record go in; null leaves the result out.
        static JToken Shape(Type answerType, List<JToken> items)
        {
            var member = answerType?.GetProperties().Where(p => p.Name == "result").OrderBy(p => p.DeclaringType == answerType ? 0 : 1).FirstOrDefault();
            if (answerType != null && member == null) return null;
            var type = member?.PropertyType ?? typeof(object);
            if (type == typeof(string))
                return items.Count == 0 ? null : items.Last().Type == JTokenType.String ? items.Last() : items.Last().ToString(Formatting.None);
            if (type == typeof(object) || IsList(type))
                return new JArray(items.Where(i => Fits(i, Element(type))));
            if (type.IsValueType)
                return null;
            var lists = type.GetProperties().Where(p => IsList(p.PropertyType)).ToList();
            if (lists.Count > 0 && type.GetProperties().Any(p => p.Name.Equals("total", StringComparison.OrdinalIgnoreCase)))
                return new JObject(lists.Select(p => new JProperty(p.Name, new JArray(items.Where(i => Fits(i, Element(p.PropertyType)))))));
            return items.LastOrDefault(i => Fits(i, type)) ?? (lists.Count > 0 && lists.Count == type.GetProperties().Length
                ? new JObject(lists.Select(p => new JProperty(p.Name, new JArray()))) : null);
        }

        static bool IsList(Type type)
        {
            return type != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(type);
        }

        static Type Element(Type list)
        {
            return list.IsArray ? list.GetElementType() : list.IsGenericType ? list.GetGenericArguments()[0] : typeof(object);
        }

        // An item reads as the type: a record sharing at least one member name with it, or a value.
        static bool Fits(JToken item, Type type)
        {
            if (type == typeof(object)) return true;
            var record = item as JObject;
            if (record != null && !record.Properties().Any(p => type.GetProperties().Any(q => q.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase))))
                return false;
            try { item.ToObject(type); return true; }
            catch (Exception) { return false; }
        }

        // The type each method name is submitted for (SumbitToServer<T>), read from the SDK's own
        // methods: the string after ldstr "method" up to the next generic call.
        static Dictionary<string, Type> ResultTypes()
        {
            var map = new Dictionary<string, Type>();
            foreach (var api in new[] { typeof(CoreAPI), typeof(RaldalinServiceAPI) })
                foreach (var m in api.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    var il = m.GetMethodBody()?.GetILAsByteArray();
                    if (il == null) continue;
                    string pending = null;
                    for (int i = 0; i + 9 < il.Length; i++)
                    {
                        int token = BitConverter.ToInt32(il, i + 1);
                        if (il[i] == 0x72 && token >> 24 == 0x70 && il[i + 5] == 0x72 && String(m.Module, token) == "method")
                            pending = String(m.Module, BitConverter.ToInt32(il, i + 6)) ?? pending;
                        else if ((il[i] == 0x28 || il[i] == 0x6F) && token >> 24 == 0x2B && pending != null)
                        {
                            MethodBase callee = null;
                            try { callee = m.Module.ResolveMethod(token); } catch (ArgumentException) { }
                            if (callee == null || callee.Name != "SumbitToServer") continue;
                            if (!map.ContainsKey(pending)) map[pending] = callee.GetGenericArguments()[0];
                            pending = null;
                        }
                    }
                }
            return map;
        }

        static string String(Module module, int token)
        {
            try { return token >> 24 == 0x70 ? module.ResolveString(token) : null; } catch (ArgumentException) { return null; }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
