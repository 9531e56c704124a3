/*
 * Declares the bill-code type for this ERP version; its body contains no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    using global::RALDALIN.Client.Business.Sync.CustomEx;
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using System;

    public class WmsBillCode : IWmsBillCode
    {

    }

}
