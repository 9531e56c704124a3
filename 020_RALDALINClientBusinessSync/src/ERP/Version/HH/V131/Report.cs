/*
 * Exposes the Base Report class under V131 with no changes, skipping V130.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class Report : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.Base.Report
    {

    }
}
