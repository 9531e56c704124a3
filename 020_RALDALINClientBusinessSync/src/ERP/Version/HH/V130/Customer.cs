/*
 * Declares the V130 Customer as an empty subclass of the V129 Customer, so V130 uses the V129
 * customer behaviour unchanged; none of the imported namespaces are referenced here.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V129;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public class Customer : HH.V129.Customer
    { 
    }
}
