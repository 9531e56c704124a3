/*
 * Adds nothing of its own; every member comes unchanged from V992's Price2.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class Price2 : ERP.Version.A8.V992.Price2
    {
    }
}
