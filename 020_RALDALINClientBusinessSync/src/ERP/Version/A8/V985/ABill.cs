/*
 * Declares the ABill type for ERP release V985 as a plain subclass of Base.ABill with no members,
 * so every call runs inherited behaviour.
 */
using System;
using System.Data.Common;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using NLog;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    #region 基础
    public class ABill : Base.ABill
    {
        
    }
    #endregion

}
