using System.IO;
using System.Xml.Serialization;

namespace RALDALIN.Client.Business.Sync.MyDBHelper
{
    /// <summary>
    /// 对象与本地XML文件的序列化
    /// </summary>
    public static class SerializeHelper
    {
        public static void SerializeToXML<T>(T obj, string path)
        {
            // Missing folders are created. A bare file name has no directory part and is written
            // to the working directory.
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // FileMode.Create truncates an existing file, so a shorter document leaves no old
            // bytes behind.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
            }
        }

        /// <summary>
        /// 文件不存在时返回默认值
        /// </summary>
        public static T DeSerializeFromXML<T>(string path)
        {
            // A missing file gives default(T), which is null for reference types. A malformed file
            // still throws.
            if (!File.Exists(path))
            {
                return default(T);
            }
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
