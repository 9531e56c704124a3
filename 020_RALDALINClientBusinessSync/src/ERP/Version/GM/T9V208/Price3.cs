/*
 * Price3 has no members of its own; every call runs the T9V205.Price3 implementation.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    public class Price3 : T9V205.Price3
    {
        
    }
}
