/*
 * Carries the values of one log entry from the logger to the writers that store or send it. The
 * constructor creates the three text builders and sets the type to Information, so a new instance
 * can be appended to and turned into strings straight away. The class is marked both for binary
 * serialization and as a data contract. Under the data contract only members tagged DataMember are
 * carried, which leaves out TracePath.
 */
using System;
using System.Runtime.Serialization;

namespace RALDALIN.Client.Infrastructure.Log
{
    /// <summary>
    /// 日志参数
    /// </summary>
    [Serializable]
    [DataContract]
    public class LogParams
    {

        #region construct

        /// <summary>
        /// 构造函数
        /// </summary>
        public LogParams()
        {
            // Content, SQL and SqlParams start as empty builders rather than null, because
            // DBWriter calls ToString on all three and EmailWriter on Content without checking
            // them.
            _content = new StringHelper();
            _sql = new StringHelper();
            _sqlParams = new StringHelper();
            // The field is set directly, so the setter's mapping of values above 100 does not run
            // here.
            _logType = LogType.Information;
        }
        #endregion

        #region implement

        /// <summary>
        /// Caption starts empty while the other strings start null, so a writer can use it as an
        /// email subject or column value without a null check.
        /// </summary>
        private string _caption = string.Empty;
        private StringHelper _content;
        private StringHelper _sql;
        private StringHelper _sqlParams;
        private LogType _logType;
        private string _userCode;
        private string _userName;
        private string _fullName;
        private string _ip;
        private string _url;
        private string _tracePath;
        /// <summary>
        /// 标题
        /// </summary>
        [DataMember]
        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }
        /// <summary>
        /// 内容
        /// </summary>
        [DataMember]
        public StringHelper Content
        {
            get { return _content; }
            set { _content = value; }
        }
        /// <summary>
        /// SQL
        /// </summary>
        [DataMember]
        public StringHelper SQL
        {
            get { return _sql; }
            set { _sql = value; }
        }
        /// <summary>
        /// SQL参数
        /// </summary>
        [DataMember]
        public StringHelper SqlParams
        {
            get { return _sqlParams; }
            set { _sqlParams = value; }
        }
        /// <summary>
        /// 日志类型
        /// </summary>
        [DataMember]
        public LogType LogType
        {
            get { return _logType; }
            // A program's own name for a type (LogType.Info is 401) is recorded as the type it
            // stands for (Information, 4).
            set { _logType = (int)value > 100 ? (LogType)((int)value / 100) : value; }
        }
        /// <summary>
        /// 用户代码
        /// </summary>
        [DataMember]
        public string UserCode
        {
            get { return _userCode; }
            set { _userCode = value; }
        }
        /// <summary>
        /// 用户名
        /// </summary>
        [DataMember]
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        /// <summary>
        /// 姓名
        /// </summary>
        [DataMember]
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }
        /// <summary>
        /// IP
        /// </summary>
        [DataMember]
        public string IP
        {
            get { return _ip; }
            set { _ip = value; }
        }
        /// <summary>
        /// Url
        /// </summary>
        [DataMember]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        /// <summary>
        /// 错误日志存储路径
        /// </summary>
        public string TracePath
        {
            // TracePath has no DataMember attribute, so the data contract serializer drops it;
            // binary serialization still keeps the field.
            get { return _tracePath; }
            set { _tracePath = value; }
        }
        #endregion
    }
}
