/*
 * SYREREX V150 AType derives from the HH V133 AType and adds no members.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class AType : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.AType
    {      
    }
}
