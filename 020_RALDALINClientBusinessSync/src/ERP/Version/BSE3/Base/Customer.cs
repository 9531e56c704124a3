/*
 * Declares the BSE3 Customer type as an ICustomer with an empty body, so it defines no members or
 * behaviour of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Runtime.CompilerServices;

namespace RALDALIN.Client.Business.Sync.ERP.Version.BSE3.Base
{
    public class Customer : ICustomer
    {
    }
}
