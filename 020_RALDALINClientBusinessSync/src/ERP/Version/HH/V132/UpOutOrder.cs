/*
 * Reuses V131.UpOutOrder unchanged as the V132 UpOutOrder class, declaring no members of its own.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V132
{
    public class UpOutOrder : V131.UpOutOrder
    {
    }
}
