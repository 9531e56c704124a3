/*
 * Exposes the YunSMBV80 customer logic under the YunSMBV90 namespace, inheriting everything and
 * adding or overriding no members.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    public class Customer : YunSMBV80.Customer
    {

    }
}
