/*
 * Provides the V3991 Customer2 with no members of its own, so all of its behaviour is inherited
 * unchanged from A8.V991.Customer2.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.Utils;
using System.Data.SqlClient;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Msg.Push;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3991
{
    public  class Customer2 : A8.V991.Customer2
    {

    }
}
