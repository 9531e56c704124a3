/*
 * Collects page URLs into a dictionary keyed by absolute URL and writes them out as numbered XML
 * sitemap files, plus one index file that lists those files. Every AddSiteMapURL overload fills in
 * defaults and ends in the SiteMapURL overload. That overload makes relative URLs absolute against
 * the base URL, ignores repeats, and flushes a file once 48000 entries are pending.
 * GenerateSiteMap is the closing call: it flushes what is left into one more numbered file, writes
 * sitemap.xml listing the file names recorded so far, and logs the running total. The pending
 * dictionary, the file-name list and the counter are the state these calls share.
 */
using System.Collections.Generic;
using System.Xml;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 站点地图辅助类
    /// </summary>
    public class SiteMapHelper
    {
        public SiteMapHelper(string siteBaseURL)
        {
            _urls = new Dictionary<string, SiteMapURL>();
            _sitemapFileNames = new List<string>();
            log = LogHelper.GetLogger();
            _count = 0;

            if (!ValidationHelper.IsNullOrEmpty(siteBaseURL))
            {
                siteBaseURL = siteBaseURL.Replace("\\", "/");
                if (!siteBaseURL.StartsWith("http"))
                {
                    siteBaseURL = "http://" + siteBaseURL;
                }
            }

            _siteBaseURL = siteBaseURL;
        }


        /// <summary>
        /// Entries waiting to be written, keyed by their absolute URL so the same address is stored
        /// once per batch; it is emptied after each numbered file is saved.
        /// </summary>
        private Dictionary<string, SiteMapURL> _urls;

        private string _siteBaseURL;
        /// <summary>
        /// Names of the numbered files written since the last index file; its count also picks the
        /// number of the next file.
        /// </summary>
        private List<string> _sitemapFileNames;
        ILog log;
        /// <summary>
        /// Running total of URLs already written to files, increased at each flush, so Count does
        /// not include entries still pending in _urls.
        /// </summary>
        private int _count;
        public int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// 增加站点地图URL
        /// </summary>
        /// <param name="url"></param>
        public void AddSiteMapURL(SiteMapURL url)
        {
            // A null entry or an empty URL is dropped without logging.
            if (ValidationHelper.IsNullOrEmpty(url) || ValidationHelper.IsNullOrEmpty(url.URL))
            {
                return;
            }

            if (!url.URL.StartsWith("http"))
            {
                if (ValidationHelper.IsNullOrEmpty(_siteBaseURL))
                {
                    // Without a base URL a relative entry cannot be made absolute, so a warning is
                    // logged and the entry is discarded.
                    log.Caption = "创建站点地图出错";
                    log.Content.AppendNewLine("错误原因： 站点基网址未设置！");
                    log.Content.AppendNewLine("传入的每个URL如果是相对根路径，则必须设置站点基网址！");
                    log.Content.AppendNewLine("如果未设置站点基网址，则传入的每个URL必须是以http开头的完整路径。");
                    log.Content.AppendNewLine("url: {0}", url.URL);
                    log.WriteTraceLog(LogType.Warning);
                    return;
                }

                url.URL = StringHelper.JoinURL(_siteBaseURL, url.URL);
            }

            // The first entry for a URL wins; a later one with the same key but other date,
            // frequency or priority is ignored.
            if (!_urls.ContainsKey(url.URL))
            {
                _urls.Add(url.URL, url);
            }

            // Once 48000 entries are pending they are written to the next numbered file and the
            // dictionary is emptied, which keeps every file at or below that size.
            if (_urls.Count >= 48000)
            {
                GenerateSiteMapFile();
            }
        }
        /// <summary>
        /// 增加站点地图URL
        /// </summary>
        /// <param name="url"></param>
        public void AddSiteMapURL(string url, string lastUpdateTime, SiteMapChangeFrequency changeFrequency, double priority)
        {
            // Builds the entry that the other string overloads funnel into; their defaults are
            // today's date as "yyyy-MM-dd", monthly frequency and priority 0.5.
            SiteMapURL info = new SiteMapURL();
            info.URL = url;
            info.LastUpdateTime = lastUpdateTime;
            info.ChangeFrequency = changeFrequency;
            info.Priority = priority;

            AddSiteMapURL(info);
        }
        /// <summary>
        /// 增加站点地图URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="lastUpdateTime"></param>
        /// <param name="changeFrequency"></param>
        public void AddSiteMapURL(string url, string lastUpdateTime, SiteMapChangeFrequency changeFrequency)
        {
            AddSiteMapURL(url, lastUpdateTime, changeFrequency, 0.50);
        }
        /// <summary>
        /// 增加站点地图URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="lastUpdateTime"></param>
        public void AddSiteMapURL(string url, string lastUpdateTime)
        {
            AddSiteMapURL(url, lastUpdateTime, SiteMapChangeFrequency.monthly);
        }
        /// <summary>
        /// 增加站点地图URL
        /// </summary>
        /// <param name="url"></param>
        public void AddSiteMapURL(string url)
        {
            AddSiteMapURL(url, System.DateTime.Now.ToString("yyyy-MM-dd"));
        }
        /// <summary>
        /// 增加站点地图URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="priority"></param>
        public void AddSiteMapURL(string url, double priority)
        {
            AddSiteMapURL(url, System.DateTime.Now.ToString("yyyy-MM-dd"), SiteMapChangeFrequency.monthly, priority);
        }

        public void GenerateSiteMap()
        {
            // The base URL is required here because each loc entry in the index is built from it.
            if (ValidationHelper.IsNullOrEmpty(_siteBaseURL))
            {
                log.Caption = "创建站点地图出错";
                log.Content.AppendNewLine("错误原因： 站点基网址未设置！");
                log.WriteTraceLog(LogType.Warning);
                return;
            }

            // Order matters: the last flush must register its file name before the index file
            // lists the names.
            GenerateSiteMapFile();
            GenerateSiteMapIndexFile();

            log.Caption = "生成站点地图成功";
            // _count now covers every batch flushed during this run, including the automatic
            // flushes at 48000 entries.
            log.Content.AppendNewLine("共生成 {0} 个URL", _count);
            log.WriteTraceLog();
        }

        private void GenerateSiteMapFile()
        {
            // An empty batch creates no file, so when no URL was ever added no numbered file is
            // written and the index step finds no names either.
            if(_urls.Count <= 0)
            {
                return;
            }

            // CreateSiteMapXML both creates the empty file on disk and records its name for the
            // index, so it runs once per flush.
            XmlHelper xml = new XmlHelper(CreateSiteMapXML());
            xml.EnabledCache = false;
            CreateSiteMapURL(xml);
            xml.Save();

            // The total is updated and the batch cleared only after the file is saved.
            _count += _urls.Count;
            _urls.Clear();
        }
        /// <summary>
        /// 创建sitemap.xml文件
        /// </summary>
        /// <returns></returns>
        private string CreateSiteMapXML()
        {
            string strFileName = string.Empty;

            // Files are numbered from the current list size, so the first is sitemap1.xml and the
            // second sitemap2.xml. Because the list is cleared after the index is written, a later
            // GenerateSiteMap starts again at sitemap1.xml.
            int i = _sitemapFileNames.Count + 1;
            strFileName = "sitemap" + i.ToString() + ".xml";
            _sitemapFileNames.Add(strFileName);

            // "~/" is resolved by SysHelper.GetPhysicalPath; the file is created with a urlset
            // root carrying the sitemaps.org 0.9 namespace attribute.
            string filePath = SysHelper.GetPhysicalPath("~/" + strFileName);
            string nameSpace = "xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\"";
            XmlHelper.CreateXMLFile(filePath, "urlset", new string[] { nameSpace });
            return filePath;
            
        }
        /// <summary>
        /// 创建各个URL节点
        /// </summary>
        /// <param name="xml"></param>
        private void CreateSiteMapURL(XmlHelper xml)
        {
            // Each pending entry becomes one url element with loc, lastmod, changefreq and
            // priority children. changefreq is the enum member name, and priority is shown with
            // one decimal place, so 0.5 gives "0.5" and 1 gives "1.0".
            foreach(KeyValuePair<string, SiteMapURL> kvp in _urls)
            {
                XmlNode node = xml.CreateNode("url");
                xml.CreateNode(XmlNodeType.Element, "loc", node).InnerText = kvp.Value.URL;
                xml.CreateNode(XmlNodeType.Element, "lastmod", node).InnerText = kvp.Value.LastUpdateTime;
                xml.CreateNode(XmlNodeType.Element, "changefreq", node).InnerText = EnumHelper.GetMemberName<SiteMapChangeFrequency>(kvp.Value.ChangeFrequency);
                xml.CreateNode(XmlNodeType.Element, "priority", node).InnerText = kvp.Value.Priority.ToString("#0.0");
            }
            
        }

        private void GenerateSiteMapIndexFile()
        {
            // With no numbered files recorded there is nothing to index, and no sitemap.xml is
            // written.
            if(_sitemapFileNames.Count <= 0)
            {
                return;
            }

            XmlHelper xml = new XmlHelper(CreateSiteMapIndexXML());
            xml.EnabledCache = false;
            CreateSiteMap(xml);
            // The names have already been written into the document by CreateSiteMap, so clearing
            // the list before Save does not change the output.
            _sitemapFileNames.Clear();
            xml.Save();
        }
        /// <summary>
        /// 创建sitemap.xml文件
        /// </summary>
        /// <returns></returns>
        private string CreateSiteMapIndexXML()
        {
            // The index always uses the fixed name sitemap.xml with a sitemapindex root in the
            // same namespace.
            string strFileName = "sitemap.xml";
            string filePath = SysHelper.GetPhysicalPath("~/" + strFileName);
            string nameSpace = "xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\"";
            XmlHelper.CreateXMLFile(filePath, "sitemapindex", new string[] { nameSpace });
            return filePath;
        }
        /// <summary>
        /// 创建各个站点地图节点
        /// </summary>
        /// <param name="xml"></param>
        private void CreateSiteMap(XmlHelper xml)
        {
            // Each recorded file gets a sitemap element whose loc is the base URL joined with the
            // file name, lowercased by JoinURL, and whose lastmod is today's date.
            foreach (string fileName in _sitemapFileNames )
            {
                XmlNode node = xml.CreateNode("sitemap");
                xml.CreateNode(XmlNodeType.Element, "loc", node).InnerText = StringHelper.JoinURL(_siteBaseURL, fileName);
                xml.CreateNode(XmlNodeType.Element, "lastmod", node).InnerText = System.DateTime.Now.ToString("yyyy-MM-dd");
            }

        }



    }
}
