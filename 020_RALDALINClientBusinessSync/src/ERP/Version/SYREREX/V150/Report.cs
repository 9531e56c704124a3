/*
 * Declares Report for this version. It inherits every member from HH.V133.Report and defines no
 * members of its own.
 */
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using HHReport=RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Report;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class Report : HHReport
    {

    }
}
