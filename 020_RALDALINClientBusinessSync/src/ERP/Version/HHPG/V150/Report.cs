/*
 * Reuses the HH.V133 Report behaviour for this version without changes.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class Report : HH.V133.Report
    {
    }
}
