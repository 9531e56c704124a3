/*
 * V992 report class that inherits everything from the base A8 report and adds nothing.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class Report : A8.Base.Report
    {
        public Report()
            : base()
        {
        }
    }
}
