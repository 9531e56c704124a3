/*
 * Declares Product2 for this version. It inherits all behaviour from HH.V133.Product2 and adds no
 * members.
 */
using RALDALIN.Client.Infrastructure.Extension;
using HHProduct2 = RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Product2;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class Product2 : HHProduct2
    {

    }
}
