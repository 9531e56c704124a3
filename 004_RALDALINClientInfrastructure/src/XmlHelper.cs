/*
 * Reads and edits one XML file through XPath, and offers static helpers that load a file or work
 * on a given node. Instance methods that take an XPath or add under the root first call
 * CreateRootElement. With caching on, that call takes the document from CacheHelper under the file
 * path; otherwise it loads the document from disk. It then points _rootElement at the document's
 * root. Edits change only the in-memory document until Save writes _xml back to the path. Most
 * methods write failures to the trace log and return null, an empty string or nothing, instead of
 * throwing.
 */
using System;
using System.Xml;
using System.Security.Permissions;
using System.Xml.Linq;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// Xml操作类
    /// </summary>
    public class XmlHelper
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// <param name="xmlFilePath">物理路径</param>
        /// </summary>
        public XmlHelper(string xmlFilePath)
        {
            _filePath = xmlFilePath;
        }
        #endregion

        #region 属性

        /// <summary>
        /// Static, so loads from disk are serialized across all instances and paths, not just
        /// within one helper.
        /// </summary>
        private static readonly object _sync = new object();
        /// <summary>
        /// The document that the last CreateRootElement call produced; Save writes this one.
        /// </summary>
        private XmlDocument _xml = null;
        private XmlElement _rootElement = null;
        private string _filePath = string.Empty;
        /// <summary>
        /// On by default. When off, each CreateRootElement call replaces _xml with a new load from
        /// disk, so nodes returned by an earlier call belong to a document that Save will not
        /// write.
        /// </summary>
        private bool _enabledCache = true;

        /// <summary>
        /// 根节点
        /// </summary>
        public XmlElement RootNode
        {
            get
            {
                // The root is fetched again on every read, so it reflects the cache or the file at
                // that moment.
                CreateRootElement();
                return _rootElement;
            }
        }

        /// <summary>
        /// 子节点
        /// </summary>
        public XmlNodeList ChildNodes
        {
            get
            {
                CreateRootElement();
                return _rootElement.ChildNodes;
            }
        }

        /// <summary>
        /// 是否启用缓存机制
        /// </summary>
        public bool EnabledCache
        {
            get { return _enabledCache; }
            set { _enabledCache = value; }
        }
        #endregion


        #region 私有方法

        /// <summary>
        /// 创建XmlElement对象
        /// </summary>
        private void CreateRootElement()
        {
            try
            {
                if (_enabledCache && CacheHelper.Contains(_filePath))
                {
                    _xml = CacheHelper.GetCache<XmlDocument>(_filePath);
                }
                else
                {
                    lock (_sync)
                    {
                        // A new document replaces _xml even when the file is missing; it then
                        // stays empty and is not cached, so the next call tries the disk again.
                        _xml = new XmlDocument();
                        _xml.XmlResolver = null;

                        if (FileHelper.ExistFile(_filePath))
                        {
                            _xml.Load(_filePath);
                            if (_enabledCache)
                            {
                                // The document is cached under its file path only after a
                                // successful load.
                                CacheHelper.SetCache<XmlDocument>(_filePath, _xml, _filePath);
                            }
                        }
                    }
                }

                // _rootElement changes only when this check passes; otherwise it keeps the root
                // from an earlier call, or null.
                if (!ValidationHelper.IsNullOrEmpty(_xml))
                {
                    _rootElement = _xml.DocumentElement;
                }
            }
            catch (Exception ex)
            {
                // A failed load is logged and not rethrown, so callers go on with whatever
                // _rootElement already held.
                ILog log = LogHelper.GetLogger();
                log.Caption = "创建XML的根节点失败！";
                log.Content.AppendNewLine("原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);
            }

        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 根据xmlPath查询指定节点
        /// </summary>
        /// <param name="xPath">xPath</param>
        public XmlNode GetNode(string xPath)
        {
            CreateRootElement();
            // The XPath is evaluated from the root element: "item" finds a child of the root, and
            // "/root/item" also works because it starts at the document.
            return GetNode(_rootElement, xPath);
        }
        /// <summary>
        /// 使用命名空间路径
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="prefix"></param>
        /// <param name="namespaceURI"></param>
        /// <returns></returns>
        public XmlNode GetNode(string xPath, string prefix, string namespaceURI)
        {
            CreateRootElement();
            // The manager binds prefix to namespaceURI on the document's name table, so the XPath
            // must write namespaced names with that prefix, for example "p:item" after binding
            // "p".
            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(_xml.NameTable);
            xmlnsManager.AddNamespace(prefix, namespaceURI);
            return GetNode(_rootElement, xPath, xmlnsManager);
        }
        /// <summary>
        /// 根据xmlPath获取节点的Value
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public string GetValue(string xPath)
        {
            // node.Value is null for an element, so the XPath should select a text or attribute
            // node, such as "item/text()" or "item/@id", to return text.
            return GetValue(GetNode(xPath));
        }
        /// <summary>
        /// 根据xmlPath获取节点属性Value
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="attributeName">属性名称</param>
        /// <returns></returns>
        public string GetAttributeValue(string xPath, string attributeName)
        {
            return GetAttributeValue(GetNode(xPath), attributeName);
        }

        /// <summary>
        /// 创建子节点,子节点类型是Element （默认类型）
        /// </summary>
        /// <param name="nodeName">子节点名称</param>
        /// <returns>子节点</returns>
        public XmlNode CreateNode(string nodeName)
        {
            // In this chain the second string is a parent XPath, not a prefix, and an empty one
            // means the root element.
            return CreateNode(nodeName, string.Empty);
        }
        /// <summary>
        /// 创建子节点
        /// </summary>
        /// <param name="nodeType">子节点类型</param>
        /// <param name="nodeName">子节点名称</param>
        /// <returns>子节点</returns>
        public XmlNode CreateNode(XmlNodeType nodeType, string nodeName)
        {
            // Creates a node of any type directly under the root element.
            return CreateNode(nodeType, nodeName, string.Empty, string.Empty);
        }
        /// <summary>
        /// 在指定节点下创建子节点,子节点类型是Element （默认类型）
        /// </summary>
        /// <param name="nodeName">子节点名</param>
        /// <param name="parentNodeXPath">父节点xPath</param>
        /// <returns>子节点</returns>
        public XmlNode CreateNode(string nodeName, string parentNodeXPath)
        {
            return CreateNode(nodeName, parentNodeXPath, string.Empty);
        }
        /// <summary>
        /// 在指定节点下创建子节点,子节点类型是Element （默认类型）
        /// 使用命名空间路径
        /// </summary>
        /// <param name="nodeName">子节点名</param>
        /// <param name="parentNodeXPath">父节点xPath</param>
        /// <param name="prefix"></param>
        /// <returns>子节点</returns>
        public XmlNode CreateNode(string nodeName, string parentNodeXPath, string prefix)
        {
            return CreateNode(XmlNodeType.Element, nodeName, parentNodeXPath, prefix);
        }
        /// <summary>
        /// 在指定节点下创建指定类型的子节点
        /// </summary>
        /// <param name="nodeType">子节点类型</param>
        /// <param name="nodeName">子节点名</param>
        /// <param name="parentNodeXPath">父节点xPath</param>
        /// <returns>子节点</returns>
        public XmlNode CreateNode(XmlNodeType nodeType, string nodeName, string parentNodeXPath, string prefix)
        {
            CreateRootElement();
            XmlNode parentNode;

            // An empty parent XPath puts the new node straight under the root element.
            if (ValidationHelper.IsNullOrEmpty(parentNodeXPath))//是否为空
            {
                parentNode = _rootElement;
            }
            else
            {
                // When the root declares a namespace, the parent XPath is resolved with prefix
                // bound to it, so the path must use that prefix.
                if (!ValidationHelper.IsNullOrEmpty(_xml.DocumentElement.NamespaceURI))//是否存在命名空间
                {
                    parentNode = GetNode(parentNodeXPath, prefix, _xml.DocumentElement.NamespaceURI);
                }
                else
                {
                    parentNode = GetNode(parentNodeXPath);
                }
            }
            return CreateNode(nodeType, nodeName, parentNode);
        }

        /// <summary>
        /// 在指定节点下创建指定类型的子节点
        /// </summary>
        /// <param name="nodeType">子节点类型</param>
        /// <param name="nodeName">子节点名</param>
        /// <param name="parentNode">父节点</param>
        /// <returns>子节点</returns>
        public XmlNode CreateNode(XmlNodeType nodeType, string nodeName, XmlNode parentNode)
        {
            try
            {
                CreateRootElement();
                XmlNode node;
                // The node must come from the document that owns the parent, because AppendChild
                // rejects nodes from another document; a document passed as the parent has no
                // OwnerDocument, so it is used itself.
                XmlDocument doc = parentNode as XmlDocument ?? parentNode.OwnerDocument;

                // Taking the root's namespace keeps a new element in the root's default namespace
                // instead of having it written with xmlns=""; a document without a root element
                // throws here, and the method logs the error and returns null.
                if (!ValidationHelper.IsNullOrEmpty(doc.DocumentElement.NamespaceURI))//是否存在命名空间
                {
                    node = doc.CreateNode(nodeType, nodeName, doc.DocumentElement.NamespaceURI);
                }
                else
                {
                    node = doc.CreateNode(nodeType, nodeName, string.Empty);
                }

                // A null parent, for example from an XPath that matched nothing, throws and
                // is logged; the method returns null.
                return parentNode.AppendChild(node);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "创建节点失败！";
                log.Content.AppendNewLine("节点名: {0}", nodeName);
                log.Content.AppendNewLine("原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);

                return null;
            }
        }

        /// <summary>
        /// 创建节点属性
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="parentNode">节点</param>
        public XmlNode CreateAttribute(string name, XmlNode parentNode)
        {
            try
            {
                // The attribute comes from the node's own document, which an uncached reload of
                // _xml may have replaced since the node was made.
                XmlAttribute attr = parentNode.OwnerDocument.CreateAttribute(name);
                // Appending replaces an existing attribute of the same name rather than adding a
                // second one; a node without an attribute collection, such as a text node, fails
                // into the catch and returns null.
                return parentNode.Attributes.Append(attr);

            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "创建属性失败！";
                log.Content.AppendNewLine("属性名: {0}", name);
                log.Content.AppendNewLine("原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);

                return null;
            }
        }
        /// <summary>
        /// 创建属性
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="value">属性值</param>
        /// <param name="parentNode">节点</param>
        public void CreateAttribute(string name, string value, XmlNode parentNode)
        {
            try
            {
                XmlAttribute attr = parentNode.OwnerDocument.CreateAttribute(name);
                attr.Value = value;

                // Same rules as the overload above, but a failure is only logged and nothing is
                // returned to show it.
                parentNode.Attributes.Append(attr);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "创建属性失败！";
                log.Content.AppendNewLine("属性名: {0}", name);
                log.Content.AppendNewLine("属性值: {0}", value);
                log.Content.AppendNewLine("原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);
            }
        }

        /// <summary>
        /// 修改节点Value
        /// </summary>
        /// <param name="xPath">节点xPath</param>
        /// <param name="value">value</param>    
        public void UpdateNodeValue(string xPath, string value)
        {
            XmlNode node = GetNode(xPath);

            if (!ValidationHelper.IsNullOrEmpty(node))
            {
                // Value can be set only on nodes that carry text, such as text or attribute nodes;
                // an element throws here, and with no catch in this method the exception reaches
                // the caller.
                node.Value = value;
            }

        }

        /// <summary>
        /// 修改节点属性值
        /// </summary>
        /// <param name="xPath">节点xPath</param>
        /// <param name="attributeName">属性名称</param>
        /// <param name="value">值</param>
        public void UpdateAttributeValue(string xPath, string attributeName, string value)
        {
            try
            {
                XmlNode node = GetNode(xPath);

                if (!ValidationHelper.IsNullOrEmpty(node))
                {
                    // The attribute must already exist: for a missing one the indexer returns
                    // null, the assignment throws, and the failure is logged without the attribute
                    // being created.
                    node.Attributes[attributeName].Value = value;
                }

            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "修改节点属性值失败！";
                log.Content.AppendNewLine("xPath: {0}", xPath);
                log.Content.AppendNewLine("属性名: {0}", attributeName);
                log.Content.AppendNewLine("属性值: {0}", value);
                log.Content.AppendNewLine("原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);
            }
        }
        /// <summary>
        /// 加载XmlNode节点
        /// </summary>
        /// <param name="xmlNode"></param>
        public void AppendNode(XmlNode xmlNode)
        {
            CreateRootElement();

            // ImportNode makes a deep copy owned by _xml, so nodes from any other document can be
            // added and the caller's node is left untouched.
            XmlNode node = _xml.ImportNode(xmlNode, true);
            _rootElement.AppendChild(node);
        }

        /// <summary>
        /// 删除节点
        /// </summary>
        /// <param name="xPath">节点xPath</param>
        public void RemoveNode(string xPath)
        {
            try
            {
                // No match gives a null node, which throws on the next line; the catch logs it and
                // nothing is removed.
                XmlNode node = GetNode(xPath);
                //获取该元素的父元素
                XmlNode parentNode = node.ParentNode;
                //删除节点自己
                parentNode.RemoveChild(node);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "删除节点失败!";
                log.Content.AppendNewLine("xPath: {0}", xPath);
                log.Content.AppendNewLine("原因：");                
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);
            }

        }

        public void RemoveAttribute(string xPath, string attributeName)
        {
            XmlNode node = GetNode(xPath);
            // An unmatched XPath passes null on, and the overload below logs the resulting
            // failure.
            RemoveAttribute(node, attributeName);
        }
        /// <summary>
        /// 删除属性
        /// </summary>
        /// <param name="node"></param>
        /// <param name="attributeName"></param>
        public void RemoveAttribute(XmlNode node, string attributeName)
        {
            try
            {
                XmlAttribute attribute = node.Attributes[attributeName];
                node.Attributes.Remove(attribute);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "删除节点属性失败!";
                log.Content.AppendNewLine("属性名: {0}", attributeName);
                log.Content.AppendNewLine("原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);
            }
        }
        /// <summary>
        /// 保存Xml
        /// </summary>
        public void Save()
        {
            try
            {
                if (!ValidationHelper.IsNullOrEmpty(_xml))
                {
                    // Writes whichever document _xml holds now; nothing reaches the file before
                    // this call.
                    _xml.Save(_filePath);
                }

            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "保存XML文件失败!";
                log.Content.AppendNewLine("原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);
            }
        }

        /// <summary>
        /// 是否xml文件
        /// </summary>
        /// <param name="xmlStr"></param>
        /// <param name="xDocument">输出XDocument</param>
        /// <returns></returns>
        public static bool TryParse(string xmlStr, out XDocument xDocument)
        {
            xDocument = null;
            // Null or empty input returns false without parsing.
            if (string.IsNullOrEmpty(xmlStr)) return false;

            try
            {
                xDocument = XDocument.Parse(xmlStr);
                return true;
            }
            catch (XmlException)
            {
                // Malformed text returns false and leaves xDocument null; for example "<a/>"
                // parses and "<a>" does not.
                return false;
            }
            catch (Exception ex)
            {
                // Any exception other than an XmlException is passed on to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// 创建xml文件
        /// </summary>
        /// <param name="xmlFilePath">xmlFilePath</param>
        /// <param name="rootNodeName">rootNodeName</param>   
        /// <param name="xmlNamespaces">xmlNamespaces</param>
        /// <returns></returns>
        public static void CreateXMLFile(string xmlFilePath, string rootNodeName, params string[] xmlNamespaces)
        {
            if (FileHelper.ExistFile(xmlFilePath))
            {
                // An existing file is never overwritten, even if its root differs from
                // rootNodeName.
                return;
            }

            StringHelper str = new StringHelper();
            str.AppendNewLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            if (xmlNamespaces.Length > 0)
            {
                // Each namespace string is written verbatim inside the start tag, so it must be a
                // complete declaration such as xmlns:p="...".
                str.Append("<{0} ", rootNodeName);
                foreach (var xmlNamespace in xmlNamespaces)
                {
                    str.AppendNewLine(xmlNamespace);
                }

                str.Append(">");
            }
            else
            {
                // Without namespaces the file holds the declaration and an empty root element, for
                // example <root> and </root> for rootNodeName "root".
                str.AppendNewLine("<{0}>", rootNodeName);
            }

            str.AppendNewLine("</{0}>", rootNodeName);

            // The file is written as UTF-8, matching the encoding named in the declaration.
            FileHelper.CreateFile(xmlFilePath, str.ToString(), System.Text.Encoding.GetEncoding("utf-8"));
        }

        #endregion

        #region 静态方法

        /// <summary>
        /// 创建XML的根节点
        /// </summary>
        /// <param name="xmlFilePath">xml文件路径</param>
        /// <param name="isAbsolute">该参数表示 xmlFilePath 是否是绝对路径</param>
        /// <returns>根节点</returns>
        public static XmlElement CreateRootElement(string xmlFilePath, bool isAbsolute = false)
        {
            try
            {
                string path = xmlFilePath;
                if (!isAbsolute)//是否为绝对路径
                {
                    // isAbsolute defaults to false, so a caller that passes only the path has it
                    // mapped through SysHelper.GetPhysicalPath first.
                    path = SysHelper.GetPhysicalPath(xmlFilePath);
                }

                // Each call loads a fresh document with no cache and no link to any helper
                // instance, so editing its nodes changes nothing on disk.
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.Load(path);

                return xml.DocumentElement;
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "创建XML的根节点失败！";
                log.Content.AppendNewLine("原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);

                return null;
            }

        }

        /// <summary>
        /// 获取节点
        /// </summary>
        /// <param name="xmlFilePath">xml文件路径</param>
        /// <param name="xPath">xPath</param>
        /// <returns></returns>
        public static XmlNode GetNode(string xmlFilePath, string xPath)
        {
            // From an instance, a call with two strings binds to this static overload and loads a
            // file instead of the instance's document; the path is treated as relative.
            return GetNode(CreateRootElement(xmlFilePath), xPath);
        }

        /// <summary>
        /// 获取节点
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public static XmlNode GetNode(XmlNode parentNode, string xPath)
        {
            try
            {
                // Besides a failed match, null also comes back when the parent fails this check,
                // or when the XPath is invalid, which is logged.
                if (!ValidationHelper.IsNullOrEmpty(parentNode))
                {
                    //获取节点
                    return parentNode.SelectSingleNode(xPath);
                }

                return null;
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "获取节点失败!";
                log.Content.AppendNewLine("xPath:{0}", xPath);
                log.Content.AppendNewLine("原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);

                return null;
            }
        }

        /// <summary>
        /// 使用命名空间
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="xPath"></param>
        /// <param name="nsmgr"></param>
        /// <returns></returns>
        public static XmlNode GetNode(XmlNode parentNode, string xPath, XmlNamespaceManager nsmgr)
        {
            try
            {
                // Same outcomes as the overload above; an XPath prefix not bound in nsmgr also
                // throws and is logged.
                if (!ValidationHelper.IsNullOrEmpty(parentNode))
                {
                    //获取节点
                    return parentNode.SelectSingleNode(xPath, nsmgr);
                }

                return null;
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "获取节点失败!";
                log.Content.AppendNewLine("xPath:{0}", xPath);
                log.Content.AppendNewLine("原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);

                return null;
            }
        }

        /// <summary>
        /// 获取节点的Value
        /// </summary>
        /// <param name="xmlFilePath"></param>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public static string GetValue(string xmlFilePath, string xPath)
        {
            // The path is mapped as in GetNode(string, string), and the node's Value is returned,
            // so an element gives null.
            return GetValue(GetNode(xmlFilePath, xPath));
        }

        /// <summary>
        /// 获取节点值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns> 
        public static string GetValue(XmlNode node)
        {
            if (!ValidationHelper.IsNullOrEmpty(node))
            {
                return node.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取属性值
        /// </summary>
        /// <param name="xmlFilePath"></param>
        /// <param name="xPath"></param>
        /// <param name="attributeName">属性名称</param>
        /// <returns></returns>
        public static string GetAttributeValue(string xmlFilePath, string xPath, string attributeName)
        {
            return GetAttributeValue(GetNode(xmlFilePath, xPath), attributeName);
        }

        /// <summary>
        /// 获取属性值
        /// </summary>
        /// <param name="node"></param>
        /// <param name="attributeName">属性名称</param>
        /// <returns></returns>
        public static string GetAttributeValue(XmlNode node, string attributeName)
        {
            try
            {
                if (!ValidationHelper.IsNullOrEmpty(node))
                {
                    XmlAttribute attribute = node.Attributes[attributeName];
                    if (!ValidationHelper.IsNullOrEmpty(attribute))
                    {
                        // The value is trimmed, so " a " reads as "a"; a missing node or attribute
                        // gives an empty string, and so does a node without an attribute
                        // collection, through the catch.
                        return attribute.Value.Trim();
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "获取XML节点的属性值失败！";
                log.Content.AppendNewLine("属性名:{0}", attributeName);
                log.Content.AppendNewLine("原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);

                return string.Empty;
            }
        }

        /// <summary>
        /// 获取子节点
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="childNodeName">默认子节点名称</param>        
        /// <returns></returns>
        public static XmlNode GetChildNode(XmlNode parentNode, string childNodeName)
        {
            // Only direct children are scanned and the first match wins; names are compared
            // trimmed and lower-cased, so "Item " matches <item>, and a null parentNode throws
            // because there is no catch.
            foreach (XmlNode node in parentNode)
            {
                //判断注释与元素是否默认子节点类型
                if (node.NodeType != XmlNodeType.Comment
                    && node.Name.ToLower().Trim() == childNodeName.ToLower().Trim())
                {
                    return node;
                }
            }

            return null;
        }
        #endregion
    }
}
