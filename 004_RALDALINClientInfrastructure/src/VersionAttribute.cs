using System;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 标注类所适用的 ERP 版本号
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class VersionAttribute : Attribute
    {
        public VersionAttribute(string version)
        {
            // Stored as given; the string is not parsed or checked.
            Version = version;
        }

        /// <summary>
        /// 版本号，如 "3.9.9.4"
        /// </summary>
        public string Version { get; }
    }
}
