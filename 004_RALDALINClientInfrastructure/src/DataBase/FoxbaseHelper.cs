/*
 * Connects to FoxPro-style data through the OLE DB factory and declares that paging is not
 * supported. CheckConnection opens one connection from the configured string and returns true if
 * it reaches the Open state. Any error is logged as a trace entry and the method returns false.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    public class FoxbaseHelper : DbHelper
    {
        DbConnection _con = null;
        public override bool IsSupportPaging
        {
            get { return false; }
        }

        public FoxbaseHelper(string conStr)
        {
            ConStr = conStr;
        }

        protected override DbProviderFactory CreateProviderFactory()
        {
            return OleDbFactory.Instance;
        }

        public override bool CheckConnection()
        {
            bool isOk = false;
            try
            {
                string conStr = GetConnectionString();

                using (_con = CreateConnection(conStr))
                {
                    _con.Open();

                    if (ConnectionState.Open == _con.State)
                    {
                        isOk = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "数据库链接CheckConnection()";
                log.Content.AppendNewLine("err:" + ex.Message);
                log.WriteLog(LogType.Trace);
            }

            return isOk;

        }

    }
}
