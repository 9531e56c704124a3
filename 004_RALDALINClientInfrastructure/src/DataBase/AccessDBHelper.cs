using System.Data.Common;
using System.Data.OleDb;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// Access（Jet OLE DB）数据库操作类，不支持分页
    /// </summary>
    public class AccessDBHelper : DbHelper
    {
        /// <summary>
        /// This is always false; the helper offers no paged queries.
        /// </summary>
        public override bool IsSupportPaging
        {
            get { return false; }
        }

        public AccessDBHelper(string conStr)
        {
            ConStr = conStr;
        }

        /// <summary>
        /// OleDb supplies the connection and command types for Jet.
        /// </summary>
        protected override DbProviderFactory CreateProviderFactory()
        {
            return OleDbFactory.Instance;
        }
    }
}
