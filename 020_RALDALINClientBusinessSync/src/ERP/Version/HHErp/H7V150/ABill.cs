/*
 * Uses the HH V150 ABill as is for H7V150. The class body is empty, so the default constructor and
 * all behaviour come from the base.
 */
using System;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class ABill : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V150.ABill
    {

    }
}
