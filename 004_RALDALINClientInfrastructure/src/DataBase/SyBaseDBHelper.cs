/*
 * Connects to a Sybase ASE server through the provider registered as Sybase.Data.AseClient, and
 * overrides the connection check.
 */
using System;
using System.Data;
using System.Data.Common;


namespace RALDALIN.Client.Infrastructure.DataBase
{
    public class SyBaseDBHelper : DbHelper
    {
        private DbConnection _con;
        public SyBaseDBHelper(string conStr)
        {
            this.ConStr = conStr;
        }

        protected override System.Data.Common.DbProviderFactory CreateProviderFactory()
        {
            return DbProviderFactories.GetFactory("Sybase.Data.AseClient");
        }

        public override bool CheckConnection()
        {
            bool result = false;
            try
            {
                string conStr = this.GetConnectionString();
                // The connection opened here is disposed when the block ends. The result is true
                // only if the connection reached the Open state, and any exception is logged with
                // its message and gives false.
                using (_con = this.CreateConnection(conStr))
                {
                    _con.Open();
                    if (ConnectionState.Open == _con.State)
                        result = true;
                }
            }
            catch (Exception ex)
            {
                var log = RALDALIN.Client.Infrastructure.LogHelper.GetLogger();
                log.Caption = "数据库链接CheckConnection()";
                log.Content.AppendNewLine("err:"+ex.Message);
                log.WriteLog(LogType.Trace);
            }
            return result;
        }
    }
}
