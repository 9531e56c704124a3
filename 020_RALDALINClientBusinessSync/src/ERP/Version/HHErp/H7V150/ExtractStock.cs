/*
 * Carries the HH V133 ExtractStock into H7V150 unchanged; only an empty parameterless constructor
 * is declared here.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class ExtractStock : HH.V133.ExtractStock
    {
        public ExtractStock() { }
    }
}
