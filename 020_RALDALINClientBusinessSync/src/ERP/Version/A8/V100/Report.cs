/*
 * Uses the V993 Report behaviour unchanged for this version, with no members of its own.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.CustomEx;

using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V100
{
    public class Report:V993.Report
    {
    }
}
