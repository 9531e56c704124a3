/*
 * Declares Buy as the IBuy for this ERP version; it adds nothing to what IBuy provides.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88
{
    public class Buy:IBuy
    {
    }
}
