/*
 * Holds one sitemap entry: its address, last-modified text, change frequency and priority. Its
 * accessors normalise values: backslashes in the URL become slashes, an empty last-modified value
 * reads as today's date, and a priority outside 0 to 1 reads as 0.5.
 */
namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 站点地图网址
    /// </summary>
    public class SiteMapURL
    {
        public SiteMapURL()
        {
        }

        private string _url;
        /// <summary>
        /// 网址(必须)
        /// </summary>
        public string URL
        {
            get { return _url; }
            set 
            {
                // Null or empty values are stored unchanged; AddSiteMapURL later skips such
                // entries.
                if (!ValidationHelper.IsNullOrEmpty(value))
                {
                    value = value.Replace(@"\", @"/");
                }
                _url = value;
            }
        }

        private string _lastUpdateTime;
        /// <summary>
        /// 该网址上次更新时间
        /// </summary>
        public string LastUpdateTime
        {
            get 
            {
                // The default is written into the field on first read, so every later read returns
                // that same date string.
                if (ValidationHelper.IsNullOrEmpty(_lastUpdateTime))
                {
                    _lastUpdateTime = System.DateTime.Now.ToString("yyyy-MM-dd");
                }
                return _lastUpdateTime; 
            }
            set { _lastUpdateTime = value; }
        }

        /// <summary>
        /// Entries start as monthly unless a caller sets another frequency.
        /// </summary>
        private SiteMapChangeFrequency _changeFrequency = SiteMapChangeFrequency.monthly;
        /// <summary>
        /// 该网址的更改频率
        /// </summary>
        public SiteMapChangeFrequency ChangeFrequency
        {
            get { return _changeFrequency; }
            set { _changeFrequency = value; }
        }

        private double _priority = 0.5;
        /// <summary>
        /// 相对于其他网址的优先权（0.0至1.0），默认为0.5
        /// </summary>
        public double Priority
        {
            get 
            {
                // The boundaries 0 and 1 are kept; a value such as 1.5 or -0.2 is overwritten with
                // 0.5 when read, so the XML never shows it.
                if (_priority > 1 || _priority < 0)
                {
                    _priority = 0.5;
                }
                return _priority; 
            }
            set { _priority = value; }
        }

        
    }
}
