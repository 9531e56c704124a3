/*
 * Reuses the inherited YunV70 customer sync unchanged for this version, because the class declares
 * no members of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV80
{
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70.Customer
    {
    }
}
