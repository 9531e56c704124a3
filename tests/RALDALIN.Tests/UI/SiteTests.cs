using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.PlatformServer;
using RALDALIN.Tests.Infrastructure.DataBase;
using Xunit;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// The web UI (019) as a running site: its folder 019_RALDALINClientUI/src (markup, Web.config,
    /// app_data/, bin/) copied to a folder of the test's own, with what README's install steps add (app_data/BaseInfo.xml
    /// from the build, the sync database's scripts in App_Data), served by fastcgi-mono-server4 behind
    /// nginx on free loopback ports, with the platform stand-in on a third port in the site's Web.config.
    /// README's example shop keeps its ERP and sync tables in the PostgreSQL schema <see cref="Schema"/>
    /// of the test database, made empty here and dropped after.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        public readonly string Url, Root;
        public const string Schema = "h26r_site";
        public static readonly string PgServer = Settings.PgHost + ";Search Path=" + Schema;
        public readonly IDataBase Db = DataFactory.CreateDataBase(DataFactory.GetPGSQLConnStr(PgServer, Settings.PgUser, Settings.PgPassword, Settings.PgDb), "", FactoryDBType.PostgreSQL);
        public static readonly string Source = FindSource();
        readonly string dir = Path.Combine(Path.GetTempPath(), "raldalin-site-" + Guid.NewGuid().ToString("N"));
        readonly PlatformApiServer platform;
        readonly Process fastCgi, nginx;

        static string FindSource()
        {
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (d != null && !Directory.Exists(Path.Combine(d.FullName, "019_RALDALINClientUI")))
                d = d.Parent;
            return Path.Combine(d.FullName, "019_RALDALINClientUI", "src");
        }

        static void CopyTree(string from, string to, Func<string, bool> take)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var rel = file.Substring(from.Length).TrimStart('/');
                if (!take(rel)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(to, rel)));
                File.Copy(file, Path.Combine(to, rel), true);
            }
        }

        public SiteFixture()
        {
            Root = Path.Combine(dir, "web");
            var skip = new[] { "obj/", "App_Data/", "Log/" };
            CopyTree(Source, Root, rel => !rel.EndsWith(".cs") && !skip.Any(rel.StartsWith));
            CopyTree(Path.Combine(Source, "bin", "app_data"), Path.Combine(Root, "app_data"), rel => true);
            var scripts = Path.Combine(Directory.GetParent(Source).Parent.FullName, "020_RALDALINClientBusinessSync", "src", "MyDBHelper", "App_Data");
            CopyTree(scripts, Path.Combine(Root, "App_Data"), rel => rel.EndsWith(".sql"));

            var accounts = Path.Combine(dir, "accounts.json");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json"), accounts);
            platform = new PlatformApiServer(Loopback.FreePort(), accounts);
            var webConfig = Path.Combine(Root, "Web.config");
            File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("http://127.0.0.1:18018/", platform.Url));

            Db.ExecSQL($"drop schema if exists {Schema} cascade; create schema {Schema};");

            int cgiPort = Loopback.FreePort(), port = Loopback.FreePort();
            var fastCgiStart = new ProcessStartInfo("mono", $"/usr/lib/mono/4.5/fastcgi-mono-server4.exe /socket=tcp:127.0.0.1:{cgiPort} /root={Root} /applications=/:.")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // Mono restarts a site whenever a Web.config below it changes, App_Data's included.
            fastCgiStart.EnvironmentVariables["MONO_MANAGED_WATCHER"] = "disabled";
            fastCgi = Process.Start(fastCgiStart);
            fastCgi.OutputDataReceived += (s, e) => { };
            fastCgi.ErrorDataReceived += (s, e) => { };
            fastCgi.BeginOutputReadLine();
            fastCgi.BeginErrorReadLine();

            var prefix = Path.Combine(dir, "nginx");
            foreach (var d in new[] { "conf", "logs", "temp" }) Directory.CreateDirectory(Path.Combine(prefix, d));
            File.WriteAllText(Path.Combine(prefix, "conf", "nginx.conf"),
                "worker_processes 1;\nerror_log logs/error.log;\npid logs/nginx.pid;\nevents { worker_connections 64; }\n"
                + "http {\n  access_log off;\n  client_body_temp_path temp/client_body;\n  fastcgi_temp_path temp/fastcgi;\n"
                + "  proxy_temp_path temp/proxy;\n  scgi_temp_path temp/scgi;\n  uwsgi_temp_path temp/uwsgi;\n"
                + $"  server {{\n    listen 127.0.0.1:{port};\n    location / {{\n      fastcgi_pass 127.0.0.1:{cgiPort};\n"
                + "      include /etc/nginx/fastcgi_params;\n"
                + "      fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;\n      fastcgi_param PATH_INFO \"\";\n    }\n  }\n}\n");
            nginx = Process.Start(new ProcessStartInfo("/usr/sbin/nginx", $"-p {prefix}/ -c conf/nginx.conf -g \"daemon off;\"") { UseShellExecute = false });

            Url = "http://127.0.0.1:" + port + "/";
            for (int i = 0; i < 120; i++)
            {
                Thread.Sleep(500);
                try { if (Get("Login.aspx", null).Item1 == 200) return; } catch (WebException) { }
            }
            Dispose();
            throw new TimeoutException("the site did not answer on " + Url);
        }

        /// <summary>Status, Location and body of one request (a POST of the form when given), redirects not followed.</summary>
        public Tuple<int, string, string> Get(string path, CookieContainer cookies, string form = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path.TrimStart('/'));
            request.Proxy = null;
            request.AllowAutoRedirect = false;
            request.Timeout = 120000;
            request.CookieContainer = cookies ?? new CookieContainer();
            if (form != null)
            {
                var bytes = Encoding.UTF8.GetBytes(form);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var s = request.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return Tuple.Create((int)response.StatusCode, response.Headers["Location"], reader.ReadToEnd());
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + nginx.Id).WaitForExit();
            nginx.WaitForExit(10000);
            try { fastCgi.Kill(); } catch (InvalidOperationException) { }
            fastCgi.WaitForExit(10000);
            platform.Dispose();
            Db.ExecSQL($"drop schema if exists {Schema} cascade");
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        readonly SiteFixture site;
        public SiteTests(SiteFixture site) { this.site = site; }

        /// <summary>The markup file that names each class in its directive (Inherits= or Class=), by class.</summary>
        static readonly Dictionary<string, string> Markup = Directory.GetFiles(SiteFixture.Source, "*.as?x", SearchOption.AllDirectories)
            .Select(f => new { f, m = Regex.Match(File.ReadAllText(f), "<%@\\s*(?:Page|WebHandler)[^>]*?\\b(?:Inherits|Class)=\"([^\"]+)\"") })
            .Where(x => x.m.Success)
            .ToDictionary(x => x.m.Groups[1].Value, x => x.f.Substring(SiteFixture.Source.Length));

        /// <summary>Every page and handler class of 019's build (the base classes in Utils left out).</summary>
        public static IEnumerable<object[]> PagesAndHandlers() =>
            typeof(RALDALIN.Client.UI.Global).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && (typeof(System.Web.UI.Page).IsAssignableFrom(t) || typeof(IHttpHandler).IsAssignableFrom(t) && !typeof(HttpApplication).IsAssignableFrom(t)))
                .Where(t => t.Namespace != "RALDALIN.Client.UI.Utils")
                .OrderBy(t => t.FullName)
                .Select(t => new object[] { t.FullName });

        /// <summary>
        /// Each page and handler has its markup file and answers through the running site without a
        /// compilation or server error; without a login that is the page's own answer or the way to
        /// the login page.
        /// </summary>
        [Theory]
        [MemberData(nameof(PagesAndHandlers))]
        public void Every_page_and_handler_answers_without_an_error(string type)
        {
            Assert.True(Markup.ContainsKey(type), "no .aspx/.ashx names " + type);
            var answer = site.Get(Markup[type], null);
            Assert.True(answer.Item1 < 400, Markup[type] + " answered " + answer.Item1 + ": " + answer.Item3.Substring(0, Math.Min(2000, answer.Item3.Length)));
        }

        /// <summary>
        /// README's example shop, set up as README does it: Login.aspx signs the user in at the platform
        /// (its stand-in) and lists their shops; /API/API.ashx x.Shop.Config, signed with the user's token
        /// and app secret, saves the shop's ERP (HHPG.V150 on PostgreSQL, the server encoded for the
        /// version's Config.GetDBInfoByEncodeStr); then choosing the shop leads home, InitDB.aspx makes the
        /// sync tables, and with the ERP's stock table the basic settings page and the warehouse list
        /// answer from that database, as do the shop-setup pages, the menu after them and the other settings views.
        /// </summary>
        [Fact]
        public void The_README_shop_is_set_up_and_answers_from_its_database()
        {
            var cookies = new CookieContainer();
            Func<string, string> psw = p => HttpUtility.UrlEncode(HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(p))));
            Assert.DoesNotContain("\"code\":0", site.Get("Login.aspx", cookies, "username=demo&psw=" + psw("nope")).Item3);
            var login = site.Get("Login.aspx", cookies, "username=demo&psw=" + psw("demo123"));
            Assert.Equal("{\"code\":0,\"shopList\":[{\"id\":2001,\"name\":\"Demo shop\"},{\"id\":2002,\"name\":\"Extract shop\"}]}", login.Item3);

            var server = Encoding.UTF8.GetBytes($"{{\"InnerAddress\":\"{SiteFixture.PgServer}\",\"DbUser\":\"{Settings.PgUser}\",\"Password\":\"{Settings.PgPassword}\"}}");
            var aes = new RijndaelManaged { Key = Encoding.UTF8.GetBytes("YOUR_AES_KEY_PLACEHOLDER_32CHARS"), IV = Encoding.UTF8.GetBytes("YOUR_AES_IV_HERE") };
            var data = $"{{\"ErpType\":\"PostgreSQL\",\"erpVersion\":\"HHPG.V150\",\"DBAddr\":\"{Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(server, 0, server.Length))}\",\"DBName\":\"{Settings.PgDb}\"}}";
            var sign = SignHelper.Sign(new[] { "method=x.Shop.Config", "accesstoken=demo-access-token", "data=" + data }, "demo-app-secret-key");
            var config = site.Get("API/API.ashx", null, "method=x.Shop.Config&accessToken=demo-access-token&data=" + HttpUtility.UrlEncode(data) + "&Sign=" + sign);
            Assert.Equal("{\"code\":0,\"data\":\"配置成功\"}", config.Item3);

            Assert.Equal("{\"code\":0,\"home\":\"/\"}", site.Get("Login.aspx", cookies, "mth=setshop&shop=2001").Item3);
            Assert.Contains("setNumber('启动相关服务中...')", site.Get("UI/shop/InitDB.aspx?db=" + Settings.PgDb, cookies).Item3);

            site.Db.ExecSQL("create table stock (ktypeid varchar(25), kusercode varchar(26), kfullname varchar(66), ksonnum int default 0, parid varchar(25), krec int, deleted int default 0);"
                + "insert into stock (ktypeid, kusercode, kfullname, parid, krec) values ('0000100001', 'K01', 'Main store', '00000', 1);");
            Assert.Equal("{\"code\":0,\"result\":1}", site.Get("UI/Handler/SetUp.ashx", cookies, "mth=SaveBillConfig&Krec=1").Item3);
            Assert.Contains("id=\"ktypeid\" type=\"text\" value=\"Main store\"", site.Get("UI/shop/BasicSetting.aspx", cookies).Item3);
            Assert.Contains("\"KFullName\":\"Main store\"", site.Get("UI/SelectType/ajax.ashx?mth=Ktype", cookies).Item3);

            // The shop-setup pages keep every ERP type for the sample's shops (haveYYErp), so the menu
            // still finds the shop's; the other settings views answer too.
            Assert.Equal(200, site.Get("UI/shop/SetShop.aspx", cookies).Item1);
            Assert.Equal(200, site.Get("UI/shop/Selectdb.aspx", cookies).Item1);
            Assert.StartsWith("{\"code\":0", site.Get("UI/Handler/Home.ashx?mth=GetMenu", cookies).Item3);
            Assert.Equal(200, site.Get("UI/shop/BasicSettingHHNew.aspx", cookies).Item1);
            Assert.Equal(200, site.Get("UI/shop/BasicSettingSP.aspx", cookies).Item1);
        }

        /// <summary>sso.aspx takes a signed sign-on link while it is fresh and refuses it once it is old.</summary>
        [Fact]
        public void An_old_sign_on_link_is_refused()
        {
            Func<long, string> open = stamp => site.Get($"sso.aspx?clientId=c-1&timeSpan={stamp}&shopId=2001&sign="
                + RALDALIN.SDK.SignHelper.GetMD5(RALDALIN.SDK.SignHelper.getSignStr(new[] { "clientid=c-1", "timespan=" + stamp, "shopid=2001" }, "YOUR_SSO_SIGN_KEY")), null).Item3;
            var now = DateTimeOffset.Now.ToUnixTimeSeconds();
            Assert.NotEqual("非法操作", open(now));
            Assert.Equal("非法操作", open(now - 3600));
        }

        /// <summary>Choosing a shop again keeps the new session's token in the site's local login cache (App_Data/raldalin.db).</summary>
        [Fact]
        public void Choosing_a_shop_again_updates_the_local_login_cache()
        {
            var cookies = new CookieContainer();
            site.Get("Login.aspx", cookies, "username=demo&psw=" + HttpUtility.UrlEncode(HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes("demo123")))));
            site.Get("Login.aspx", cookies, "mth=setshop&shop=2002");
            site.Get("Login.aspx", cookies, "mth=setshop&shop=2002");
            var token = cookies.GetCookies(new Uri(site.Url))["raldalin_session"].Value;
            var cache = new SQLiteHelper(DataFactory.GetConnStr(Path.Combine(site.Root, "App_Data", "raldalin.db"), "", "", "", FactoryDBType.SQLite));
            Assert.Equal(token, cache.GetDataTable("select token from user where userId=1001 and isAdmin=0").Rows[0]["token"].ToString());
        }
    }
}
