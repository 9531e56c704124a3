/*
 * V127 config is the HH Base Config unchanged; Online128 Config builds on it and overrides
 * GetAccounting.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V127
{
    public class Config : ERP.Version.HH.Base.Config
    {
    }




}
