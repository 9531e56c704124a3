/*
 * Inherits all customer behaviour from the V991 Customer2 and adds nothing of its own.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class Customer2 : A8.V991.Customer2
    {

    }
}
