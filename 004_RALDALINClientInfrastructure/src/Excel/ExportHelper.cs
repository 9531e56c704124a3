/*
 * Provides names and locations for generated export files inside the web application's
 * ExcelDownLoad folder, keeps per-shop export state in CacheSQLiteHelper under a shop id and
 * keyword, and removes finished .xls files.
 */
using System;
using System.IO;
using System.Web;

namespace RALDALIN.Client.Infrastructure.Excel
{
    public class ExportHelper
    {
        public const string EXCEL_DOWNLOAD_FOLDER = "ExcelDownLoad";

        private static ExportHelper _instance;
        public static ExportHelper Instance
        {
            get
            {
                if (null == _instance)
                {
                    _instance = new ExportHelper();
                }
                return _instance;
            }
        }

        public string GetExportFileName(string suffix = null)
        {
            // The name is the local time to the second plus a zero-padded number from 0 to 9998; a
            // random 7, for example, becomes 0007.
            var name = $"{DateTime.Now.ToString("yyyyMMddHHmmss")}{new Random().Next(0, 9999).ToString("D4")}";
            if (string.IsNullOrWhiteSpace(suffix))
            {
                name += ".xls";
            }
            else
            {
                // Leading dots are trimmed, so both "xlsx" and ".xlsx" give a single dot before
                // the suffix.
                name = name + "." + suffix.TrimStart('.');
            }
            return name;
        }

        public string GetFilePhysicsPath(HttpContext context, string name)
        {
            var applicationPath = context.Request.ApplicationPath;
            // The folder sits under the application's physical root and is created on first use.
            var downLoadFolder = Path.Combine(context.Server.MapPath(applicationPath), EXCEL_DOWNLOAD_FOLDER);
            if (!Directory.Exists(downLoadFolder))
            {
                Directory.CreateDirectory(downLoadFolder);
            }
            return Path.Combine(downLoadFolder, name);
        }

        public string GetFileRelativeUrl(HttpContext context, string name)
        {
            var applicationPath = context.Request.ApplicationPath;
            // Trimming the trailing slash keeps a root application path "/" from producing a
            // double slash.
            return $"{applicationPath.TrimEnd('/')}/{EXCEL_DOWNLOAD_FOLDER}/{name}";
        }


        public T GetExportResult<T>(int shopId, string keyword) where T : class
        {
            var state = CacheSQLiteHelper.Instance.Get<T>(shopId, keyword);
            if (null == state)
            {
                // When the cache has nothing for this key a new T from its parameterless
                // constructor is returned, so callers always get an object.
                state = Activator.CreateInstance<T>();
            }
            return state;
        }

        public void SetExportResult<T>(int shopId, string keyword, T state)
        {
            try
            {
                // Any failure while storing is swallowed and the caller gets no signal.
                CacheSQLiteHelper.Instance.Set<T>(shopId, keyword, state);
            }
            catch (Exception ex)
            {
            }
        }

        public void DeleteExportResult(int shopId, string keyword)
        {
            CacheSQLiteHelper.Instance.Delete(shopId, keyword);
        }


        public void DeleteExportFile(string filePath)
        {
            // Only existing files whose name ends exactly in .xls are deleted; other extensions,
            // including .xlsx, are left alone, and a failed delete is ignored.
            if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath) && (filePath.Substring(filePath.LastIndexOf('.'))) == ".xls")
            {
                try
                {
                    File.Delete(filePath);
                }
                catch { }
            }
        }
    }
}
