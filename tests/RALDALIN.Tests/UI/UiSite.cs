using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using Xunit;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// (The program reads the same setting under several spellings, so each is written.)
    /// The web UI's handlers run here as the site would run them: the site root is the folder that
    /// holds App_Data (WebConfigHelper.GetAppDataConfigPath), each shop has its settings in
    /// App_Data/User/&lt;shop&gt;/Web.config and its sync database in a SQLite file made by
    /// DBScriptInitHelper, and every request gets an HttpContext of its own with a session.
    /// </summary>
    internal static class UiSite
    {
        internal static readonly string AppData = WebConfigHelper.GetAppDataConfigPath();
        internal static readonly string Root = Directory.GetParent(AppData).FullName + "/";
        private static readonly object Lock = new object();
        private static readonly HashSet<int> Ready = new HashSet<int>();
        private static bool started;

        /// <summary>Request for a page of the site, mapped onto Root like the web server maps it.</summary>
        private class Request : SimpleWorkerRequest
        {
            private readonly byte[] body;
            private readonly string[][] headers;
            public Request(string page, string query, TextWriter output, string json, string[][] headers) : base("/", Root, page, query, output)
            {
                body = json == null ? null : System.Text.Encoding.UTF8.GetBytes(json);
                this.headers = headers ?? new string[0][];
            }
            public override string MapPath(string virtualPath) => Path.Combine(Root, virtualPath.TrimStart('/'));
            public override string GetHttpVerbName() => body == null ? "GET" : "POST";
            public override string GetKnownRequestHeader(int index) =>
                body == null ? null
                : index == HeaderContentType ? "application/json"
                : index == HeaderContentLength ? body.Length.ToString() : null;
            public override string[][] GetUnknownRequestHeaders() => headers;
            public override string GetUnknownRequestHeader(string name) => headers.FirstOrDefault(h => string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase))?[1];
            public override byte[] GetPreloadedEntityBody() => body;
            public override bool IsEntireEntityBodyIsPreloaded() => true;
        }

        /// <summary>A shop whose ERP and sync database are one SQLite file (made once a test run).</summary>
        internal static string Shop(int shopId)
        {
            var dbFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ui-" + shopId + ".db");
            lock (Lock)
            {
                if (Ready.Contains(shopId)) return dbFile;
                ShipScripts();
                if (File.Exists(dbFile)) File.Delete(dbFile);
                File.WriteAllBytes(dbFile, new byte[0]);
                var settings = new Dictionary<string, string>
                {
                    ["erpType"] = "JiRun", ["erptype"] = "JiRun", ["Version"] = "JiRun.Base",
                    ["erpDBType"] = "Sqlite", ["erpdbType"] = "Sqlite", ["erpdbtype"] = "Sqlite",
                    ["dbServer"] = dbFile, ["dbserver"] = dbFile, ["dbUser"] = "", ["dbPsw"] = "", ["dbpsw"] = "",
                    ["dbname"] = "", ["dbName"] = "",
                };
                var dir = Path.Combine(AppData, "User", shopId.ToString());
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "Web.config"),
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n"
                    + string.Concat(settings.Select(k => $"    <add key=\"{k.Key}\" value=\"{k.Value}\" />\n"))
                    + "  </appSettings>\n  <connectionStrings>\n"
                    + $"    <add name=\"SyncToolDB\" connectionString=\"{DataFactory.GetConnStr(dbFile, "", "", "", FactoryDBType.Sqlite)}\" />\n"
                    + "  </connectionStrings>\n</configuration>\n");
                string message = null; bool ok = false;
                var init = new DBScriptInitHelper(shopId, null);
                init.ExecSqlEvent += (msg, done) => { message = msg; ok = done; };
                init.SetDB(true, dbFile, "", "", "");
                Assert.True(ok && message == "", message);
                Ready.Add(shopId);
            }
            return dbFile;
        }

        /// <summary>A shop as the set-up leaves it: its row in RaldalinConfig (the handlers' GetRaldalinConfig).</summary>
        internal static IDataBase ConfiguredShop(int shopId)
        {
            Shop(shopId);
            var db = DataBaseHelper.GetDB(shopId.ToString());
            if (db.GetInt32($"select count(*) from RaldalinConfig where shopID={shopId}") == 0)
                db.ExecSQL($"insert into RaldalinConfig(shopID, shopName, Authority, extCfg, ecshopType, isSyncOrder, isSyncProduct, isSyncCustomer, isSyncBuy, isSyncStorage) values ({shopId}, 'sqlite shop', '{{}}', '{{}}', 0, 0, 0, 0, 0, 0)");
            return db;
        }

        private static void ShipScripts()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "020_RALDALINClientBusinessSync")))
                dir = dir.Parent;
            Assert.NotNull(dir);
            var scripts = Path.Combine(dir.FullName, "020_RALDALINClientBusinessSync", "src", "MyDBHelper", "App_Data");
            Directory.CreateDirectory(AppData);
            foreach (var f in Directory.GetFiles(scripts, "*.sql"))
                File.Copy(f, Path.Combine(AppData, Path.GetFileName(f)), true);
        }

        /// <summary>
        /// Runs one request for <paramref name="page"/> through <paramref name="handler"/> (a POST of
        /// <paramref name="json"/> when given); with a shop the session holds a logged-in user who chose
        /// that shop; <paramref name="prepare"/> runs inside the request before the handler. Returns what
        /// the handler wrote.
        /// </summary>
        internal static string Run(IHttpHandler handler, string page, string query, int? shopId, string json = null, string[] header = null, Action prepare = null)
        {
            lock (Lock)
            {
                // What Global.asax's Application_Start does: the site's own SQLite tables (login
                // cache, export state) in App_Data/raldalin.db.
                if (!started) { Directory.CreateDirectory(AppData); new RaldalinSysInitHelper().init(); started = true; }
            }
            AppDomain.CurrentDomain.SetData(".appPath", Root);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            var output = new StringWriter();
            var context = new HttpContext(new Request(page.TrimStart('/'), query, output, json, header == null ? null : new[] { header }));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("ui-test",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
                HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            try
            {
                if (shopId.HasValue)
                {
                    LoginUser.setLoginInfo(new RaldalinUserResult { ID = 7, UserName = "tester", appId = "app-7", appsercet = "secret-7" });
                    LoginUser.setLoginShop(new RaldalinUserEcshopResult { ID = shopId.Value, UserID = 7, EcshopName = "shop " + shopId, EcshopAuthorityText = "{}" });
                }
                prepare?.Invoke();
                handler.ProcessRequest(context);
                context.Response.Flush();
                return output.ToString();
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
