/*
 * Customer at this version is an empty subclass of T9V205.Customer, so every method resolves to
 * the T9V205 code or to whatever that class inherits.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    public class Customer : T9V205.Customer
    {

    }
}
