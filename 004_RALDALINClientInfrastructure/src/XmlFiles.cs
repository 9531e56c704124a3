/*
 * Loads an XML file into a document as soon as it is constructed and reads the document by XPath.
 * The class is itself the XmlDocument, so every document method is available; the stored file name
 * is not used after loading, and changing it neither reloads nor saves.
 */
using System.Xml;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// Xml操作类
    /// </summary>
    public class XmlFiles:XmlDocument
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="xmlFile"></param>
        public XmlFiles(string xmlFile)
            : base()
        {
            XmlFileName = xmlFile;

            // With no resolver, external DTDs and entities are not fetched during Load.
            XmlResolver = null;
            Load(xmlFile);

        }
        #endregion

        private string _xmlFileName;

        public string XmlFileName
        {
            get { return _xmlFileName; }
            set { _xmlFileName = value; }
        }

        /// <summary>
        /// 根据xPath获取Node
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public XmlNode FindNode(string xPath)
        {
            return this.SelectSingleNode(xPath);
        }
        /// <summary>
        /// 根据xPath获取值
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public string GetNodeValue(string xPath)
        {
            // The XPath must match, because a null result is dereferenced; InnerText joins the
            // text of the node's descendants.
            return this.SelectSingleNode(xPath).InnerText;
        }
        /// <summary>
        /// 获取节点所有子节点
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public XmlNodeList GetNodeList(string xPath)
        {
            // This also needs a match, and the list includes text and comment children, not only
            // elements.
            return this.SelectSingleNode(xPath).ChildNodes;
        }


    }
}
