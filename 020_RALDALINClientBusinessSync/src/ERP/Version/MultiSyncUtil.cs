/*
 * Declares a class with only an empty public parameterless constructor and no fields or methods,
 * so creating it does nothing.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    public class MultiSyncUtil
    {
        public MultiSyncUtil()
        {
        }
    }
}
