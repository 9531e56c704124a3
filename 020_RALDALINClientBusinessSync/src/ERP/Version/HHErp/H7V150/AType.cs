/*
 * Carries the HH V133 AType into H7V150 unchanged; only an empty parameterless constructor is
 * declared.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class AType : HH.V133.AType
    {
        public AType() { }
    }
}
