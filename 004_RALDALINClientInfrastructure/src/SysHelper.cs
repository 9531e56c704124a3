using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web.Hosting;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 系统辅助类
    /// </summary>
    public static class SysHelper
    {
        /// <summary>
        /// 换行符
        /// </summary>
        public static string NewLine
        {
            get { return Environment.NewLine; }
        }

        /// <summary>
        /// 新的全局唯一标识
        /// </summary>
        public static Guid NewGUID
        {
            get { return Guid.NewGuid(); }
        }

        /// <summary>
        /// 获取物理路径：绝对路径原样返回；"~/" 开头或相对的路径在网站中按站点根目录映射，
        /// 在其他程序中按程序的基目录映射。"/" 和 "\" 都当作目录分隔符。
        /// </summary>
        /// <param name="path">路径</param>
        public static string GetPhysicalPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return AppDomain.CurrentDomain.BaseDirectory;

            string normalized = path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);

            // A rooted path that is not application-relative is already physical.
            if (!path.StartsWith("~") && Path.IsPathRooted(normalized))
                return normalized;

            if (HostingEnvironment.IsHosted)
                return HostingEnvironment.MapPath("~/" + path.Replace('\\', '/').TrimStart('~').TrimStart('/'));

            // The leading "~" and separators are removed so Path.Combine does not treat the rest
            // as rooted.
            string relative = normalized.TrimStart('~').TrimStart(Path.DirectorySeparatorChar);
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative);
        }

        /// <summary>
        /// 用系统关联的程序打开文件或目录
        /// </summary>
        /// <param name="path">文件或目录路径</param>
        public static void StartProcess(string path)
        {
            // Uses the shell file association. Throws Win32Exception when the file is missing or
            // no program is associated with it.
            Process.Start(path);
        }

        /// <summary>
        /// 深复制对象：实现 ICloneable 的调用其 Clone，其余通过二进制序列化复制（类型需可序列化）
        /// </summary>
        public static T Clone<T>(T obj)
        {
            if (obj == null)
                return default(T);

            ICloneable cloneable = obj as ICloneable;
            // The depth of the copy then depends on that type's Clone.
            if (cloneable != null)
                return (T)cloneable.Clone();

            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                // Rewinds the stream so Deserialize starts at the bytes just written.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
