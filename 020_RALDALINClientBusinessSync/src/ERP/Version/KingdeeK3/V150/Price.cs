/*
 * Reuses the V141 price logic unchanged for V150, adding no members.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V150
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141.Price
    {    

    }
}
