/*
 * Base customer type for this ERP family; its body is empty, so all customer behaviour is
 * inherited from the ICustomer type it derives from.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Interface.ICustomer
    {

    }
}
