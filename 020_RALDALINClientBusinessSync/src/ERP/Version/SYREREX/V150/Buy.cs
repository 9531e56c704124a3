/*
 * Declares the SYREREX V150 Buy as a member-less subclass of the HH V133 Buy.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class Buy : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Buy
    {
    }

}
