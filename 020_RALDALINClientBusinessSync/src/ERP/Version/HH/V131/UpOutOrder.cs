/*
 * Exposes the V130 UpOutOrder class unchanged under V131; every call resolves to V130.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class UpOutOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V130.UpOutOrder
    {
       
    }
}
