/*
 * Deserializes the row elements of one named table in an XML file into a list of typed objects.
 * The file is loaded fresh on each call and the rows under the table with the matching code are
 * selected. Each row's outer XML is then deserialized on its own with one serializer built for T,
 * and a missing table or a table without rows gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.Model
{
    public class XmlHelper
    {
        private static readonly object obj = new object();

        /// <summary>
        /// 从XML文档中反序列化多个特定节点
        /// </summary>
        /// <param name="filePath">XML文件的路径</param>
        /// <param name="attributeValue">要反序列化的table节点的code属性值</param>
        public static List<T> DeserializeXmlNodes<T>(string filePath, string attributeValue)
        {
            // The static lock lets only one thread load and parse a file at a time, across all
            // element types.
            lock (obj)
            {
                List<T> result = new List<T>();

                // 加载XML文档
                XmlDocument xmlDocument = new XmlDocument();
                // A null resolver stops the document from fetching external resources such as DTDs
                // while loading.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(filePath);

                // 使用XPath选择所有符合条件的节点
                XmlNodeList nodes = xmlDocument.SelectNodes($"/data/table[@code=\"{attributeValue}\"]/row");

                // 检查是否找到了节点
                if (nodes == null || nodes.Count == 0)
                {
                    // A table with no rows yields an empty list.
                    return result;
                }

                XmlSerializer serializer = new XmlSerializer(typeof(T));

                // 遍历找到的所有节点，并将它们反序列化为List<T>
                foreach (XmlNode node in nodes)
                {
                    using (StringReader stringReader = new StringReader(node.OuterXml))
                    {
                        result.Add((T)serializer.Deserialize(stringReader));
                    }
                }

                return result;
            }
        }

    }
}
