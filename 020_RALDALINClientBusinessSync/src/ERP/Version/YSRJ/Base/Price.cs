/*
 * Declares the price type for this ERP version; it derives from IPrice and adds no members.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base
{
    public class Price : IPrice
    {
    }
}
