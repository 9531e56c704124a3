/*
 * Holds the head values for a page on an ASP.NET master page and renders them. Title, Keywords and
 * Description are stored as plain strings, and GetHeaderHTML turns them into a title element plus
 * optional meta elements. BodyID is returned already formatted as an id attribute. SelectedMenuUrl
 * and Param are stored, but nothing here reads them.
 */
using System.Web.UI;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 网页页面母版页页面基类
    /// </summary>
    public class BaseWebSiteMasterPage : MasterPage, IWebSiteMasterPage
    {
        string _title;
        string _keywords;
        string _description;
        string _bodyID;
        string _param;

        #region IWebSiteMasterPage 成员

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        public string Keywords
        {
            get { return _keywords; }
            set { _keywords = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public string BodyID
        {
            get
            {
                // A non-empty value such as "home" comes back as id="home", ready to go inside a
                // body tag; a null or empty value is returned unchanged, so the tag gets no
                // attribute.
                if (!ValidationHelper.IsNullOrEmpty(_bodyID))
                {
                    return string.Format("id=\"{0}\"", _bodyID);
                }
                return _bodyID;
            }
            set { _bodyID = value; }
        }

        /// <summary>
        /// 被选中的菜单URL
        /// </summary>
        /// <remarks>
        /// 为了可以自动选中指定菜单，需要配置菜单相关信息
        /// </remarks>
        public string SelectedMenuUrl { get; set; }

        /// <summary>
        /// 传递的额外参数
        /// </summary>
        public string Param
        {
            get
            {
                return _param;
            }
            set
            {
                _param = value;
            }
        }

        public string GetHeaderHTML()
        {
            StringHelper sb = new StringHelper();
            sb.AppendEmptyLine();
            sb.IncreaseIndent();

            // The title element is written even when _title is null or empty, and all values are
            // inserted as given, with no HTML encoding here.
            sb.AppendNewLine("<title>{0}</title>", _title);

            // The keywords and description meta tags are left out when their value is null or
            // empty.
            if (!ValidationHelper.IsNullOrEmpty(_keywords))
            {
                sb.AppendNewLine("<meta name=\"keywords\" content=\"{0}\"/>", _keywords);
            }

            if (!ValidationHelper.IsNullOrEmpty(_description))
            {
                sb.AppendNewLine("<meta name=\"description\" content=\"{0}\"/>", _description);
            }

            return sb.ToString();
        }

        #endregion

    }
}
